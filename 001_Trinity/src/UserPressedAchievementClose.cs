/*
 * Broadcasts CloseAchievement to all listeners when the button is pressed.
 */
using UnityEngine;

public class UserPressedAchievementClose : MonoBehaviour
{
    public void OnPress()
    {
        Messenger.BroadcastToAllListeners("CloseAchievement");
    }
}
