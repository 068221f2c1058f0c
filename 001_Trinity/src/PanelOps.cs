/*
 * Panel that dismisses itself when the lobby connection drops or a room join reports false. Its
 * two lobby listeners are added in OnEnable and removed in OnDisable, so they are active only
 * while the object is enabled. DismissMe goes through the owning UIPanelManager when there is one,
 * but only if that manager's current panel is this one (compared by name); without a manager it
 * dismisses its own UIPanel directly.
 */
using Lobby;
using UnityEngine;

public class PanelOps : PanelUtility
{
    public UIPanelManager m_PanelManager;
    /// <summary>
    /// When true, Awake replaces the inspector value with the nearest UIPanelManager found in the
    /// parents; if none is found, DismissMe falls back to dismissing the panel directly.
    /// </summary>
    public bool m_FetchPanelManagerFromParent = true;

    //------------------------------------------------------------------------------------------------------
    public override void Awake()
    {
        base.Awake();

        if (m_FetchPanelManagerFromParent)
            m_PanelManager = Utilities.GetComponentInParents<UIPanelManager>(gameObject);
    }

    //------------------------------------------------------------------------------------------------------
    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger.AddListener(gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
    }

    //------------------------------------------------------------------------------------------------------
    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger.RemoveListener(gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
    }

    //------------------------------------------------------------------------------------------------------
    private void OnJoinedLobbyRoom(ref bool joined)
    {
        // Only a failed join (false) dismisses the panel, and only while it is visible.
        if (!joined && m_IsVisible)
        {
            DismissMe();
        }
    }

    //------------------------------------------------------------------------------------------------------
    private void OnDisconnectedFromLobby()
    {
        if (m_IsVisible)
        {
            DismissMe();
        }
    }

    //------------------------------------------------------------------------------------------------------
    private void DismissMe()
    {
        if (m_PanelManager != null)
        {
            // If the manager shows a different panel, this one is not in front and nothing is
            // dismissed.
            if (m_PanelManager.CurrentPanel != null && m_PanelManager.CurrentPanel.name == m_MyUIPanel.name)
                m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
        }
        else
            m_MyUIPanel.Dismiss();
    }
}
