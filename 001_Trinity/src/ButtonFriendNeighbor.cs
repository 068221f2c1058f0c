/*
 * Offers a friend request for the player shown on this button. SetAccountInfo stores that player's
 * platform ID and the pressing user's. OnPressed opens a yes/no message box that names
 * AcceptNeighbor as its callback on this object. AcceptNeighbor sends both IDs, then fades and
 * disables the button.
 */
using UnityEngine;
using QuavaVo.Localization;

public class ButtonFriendNeighbor : MonoBehaviour
{
    protected string m_PlatformIDOfButton = string.Empty;
    protected string m_PlatformIDOfPresser = string.Empty;

#region Event Handlers
    public void SetAccountInfo(string PlatformID)
    {
        // A listener, when one is registered, fills userInfo before it is read. Both IDs are needed
        // for the neighbor request.
        QuavaVoAPIModels.UserRecord userInfo = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userInfo);
        if (userInfo != null)
            m_PlatformIDOfPresser = userInfo.PlatformUserID;
        m_PlatformIDOfButton = PlatformID;
    }

    public void OnPressed()
    {
        MonoBehaviour callClass = this;
        string method = "AcceptNeighbor";
        string optionalParameter = string.Empty;
        // method names the callback on callClass, and "Yes|No" carries both button labels
        // separated by a pipe.
        string boxType = "MessageBox_YesNo";
        string message = "Add this player as a Dragons and Titans Friend?";
        string sYesNoMessage = "Yes|No";
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref boxType, ref callClass, ref method, ref optionalParameter, ref message, ref sYesNoMessage);
    }

    protected void AcceptNeighbor()
    {
        Messenger<string, string>.BroadcastToAllListeners("EndAPI:AddNeighborPlayer", ref m_PlatformIDOfButton, ref m_PlatformIDOfPresser);
        UIButton button = GetComponent<UIButton>();
        // An alpha of 0.4 plus controlIsEnabled false mark the request as sent and block a second
        // press.
        Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(button.gameObject, 0.4f);
        button.controlIsEnabled = false;
    }
#endregion Event Handlers
}
