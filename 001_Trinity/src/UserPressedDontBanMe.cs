/*
 * Pressing sends OnLeaverHide false; UserPressedExit then only dismisses its leaver menu.
 */
using UnityEngine;

public class UserPressedDontBanMe : MonoBehaviour {

    public void OnPress()
    {
        bool didpress = false;
        Messenger<bool>.BroadcastToAllListeners("OnLeaverHide", ref didpress);
    }
}
