/*
 * Shows this button only outside the lobby room and, when pressed, opens the matching combo pack
 * offer. Its lobby flag is requested at Start and then updated from joined-lobby messages. Each
 * change shows or hides the whole object tree.
 */
using UnityEngine;

public class ButtonShowComboSplash : MonoBehaviour
{
    protected bool m_InLobbyRoom = false;

#region Event Handling
    public void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }

    public void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }

    void Start()
    {
                // m_InLobbyRoom stays false if no listener answers, so the button starts shown.
                Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref m_InLobbyRoom);
        UpdateLobbyVisibility();
    }

    void ShowButton()
    {
        Utilities.HideAllRecursively(gameObject, false);
    }

    void HideButton()
    {
        Utilities.HideAllRecursively(gameObject, true);
    }

    void ButtonPressed()
    {
        QuavaVoAPIModels.UserRecord userInfo = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userInfo);
        // The checks run in order. An available video wins. A premium user who already has the
        // beta season pack gets the bundles shop, and one without it gets the pack offer. Anyone
        // else, including when no user info came back, gets the combo pack splash.
        if (JavaScriptCommunicator.VideosAvailable())
        {
            JavaScriptCommunicator.ShowVideo();
        }
        else if (userInfo != null && userInfo.PremiumUser && QuavaVoAPIUtilities.GetHasOption(SurfaceItems.s_BetaSeasonComboPack))
        {
            Messenger.BroadcastToAllListeners("ShowBundlesShopPage");
        }
        else if (userInfo != null && userInfo.PremiumUser && !QuavaVoAPIUtilities.GetHasOption(SurfaceItems.s_BetaSeasonComboPack))
        {
            Messenger.BroadcastToAllListeners("RequestShowBetaSeasonComboPack"); 
        }
        else
        {
            Messenger.BroadcastToAllListeners("RequestShowSplashForComboPack");
        }
    }

    void OnJoinedLobbyRoom(ref bool joinedLobby)
    {
        // Only a real change in lobby state triggers a show or hide.
        if (m_InLobbyRoom != joinedLobby)
        {
            m_InLobbyRoom = joinedLobby;
            UpdateLobbyVisibility();
        }
    }
#endregion Event Handling

    void UpdateLobbyVisibility()
    {
        if (!m_InLobbyRoom)
        {
            ShowButton();
        }
        else
        {
            HideButton();
        }
    }
}
