/*
 * On press, asks listeners to show the Options menu of the main menu.
 */
using UnityEngine;

public class UserPressedOptions : MonoBehaviour
{
    public void OnPress()
    {
        MainMenuManager.Menu currentMenu = MainMenuManager.Menu.Options;
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref currentMenu);
    }
}
