/*
 * Pressing sends OnLeaverHide true; UserPressedExit then loads the startup scene.
 */
using UnityEngine;

public class UserPressedBanMe : MonoBehaviour {

    public void OnPress()
    {
        bool didpress = true;
        Messenger<bool>.BroadcastToAllListeners("OnLeaverHide", ref didpress);
    }
}
