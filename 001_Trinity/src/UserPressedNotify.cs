/*
 * On press, broadcasts whether match notification is on, meaning any toggle state above zero.
 */
using UnityEngine;

public class UserPressedNotify : MonoBehaviour
{

    UIStateToggleBtn mButton = null;

	// Use this for initialization
	public void Awake () 
    {
       mButton = this.GetComponent<UIStateToggleBtn>();
	}

    public void OnPress()
    {
        bool notify = mButton.StateNum > 0;
        Messenger<bool>.BroadcastToAllListeners("SetNotifyMatch", ref notify);
    }
}
