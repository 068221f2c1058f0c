/*
 * On destruction, broadcasts its own GameObject to all DestroyedMissionObject listeners. The
 * object is passed by ref through a local.
 */
using UnityEngine;

public class TutorialDestroyBroadcast : MonoBehaviour
{
    public void OnDestroy()
    {
        GameObject go = gameObject;
        Messenger<GameObject>.BroadcastToAllListeners(MsgKeys.DestroyedMissionObject, ref go);
    }
}
