using UnityEngine;

/// <summary>
/// Handles an enable event broadcast by the lobby system to let us know what state to put the UI panel(s) in.
/// </summary>
public class ShowPanelInLobby : PanelUtility
{
    /// <summary>
    /// Guards the listener set, so repeated OnEnable or OnDisable calls add or remove each listener
    /// only once, and the base hooks run once per change.
    /// </summary>
    protected bool isEnabled;
    
    public override void OnEnable()
    {
        if (!isEnabled)
        {
            isEnabled = true;
            
            Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
            Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
            Messenger<bool, bool, float>.AddListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
            base.OnEnable();
        }
    }

    public override void OnDisable()
    {
        if (isEnabled)
        {
            isEnabled = false;

            Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
            Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
            Messenger<bool, bool, float>.RemoveListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
            base.OnDisable();

        }
    }

    public override void Start()
    {
        bool isInLobby = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
        if (isInLobby)
        {
            // since the OnEnable() function is called before Start() is called on the first frame this component is ever
            // activated, and OnEnable calls code that broadcasts messages this one registers for, we might have missed an
            // important message and no current way of knowing it.  Starting off by asking the system for the current state
            // should allow us to sync up with the system.
            OnJoinedLobbyRoom(ref isInLobby);
        }
    }
    
    public void OnJoinedLobbyRoom(ref bool joinedLobby)
    {
        UpdatePanelState(joinedLobby);
    }
    
    /// <summary>
    /// Joining the pre-room and joining the lobby room drive the same panels. A false from either
    /// one dismisses them.
    /// </summary>
    public void OnJoinedPreRoom(ref bool joinedPreRoom)
    {
        UpdatePanelState(joinedPreRoom);
    }

    /// <summary>
    /// Only an active countdown that reports imminent launch closes the panels. Nothing here
    /// reopens them; a later join message has to do that.
    /// </summary>
    public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
    {
        if (Active)
        {
            if (ImminentLaunch)
            {
                // close the panel
                UpdatePanelState(false);
            }
        }
    }

    /// <summary>
    /// m_IsVisible gates both directions, so BringIn or Dismiss is never sent to a panel that is
    /// already in that state.
    /// </summary>
    protected void UpdatePanelState(bool bringInPanels)
    {
        if (bringInPanels)
        {
            // only bring in if not currently visible
            if (!m_IsVisible)
            {
                m_MyUIPanel.BringIn();
            }
        }
        else
        {
            // only dismiss if currently visible
            if (m_IsVisible)
            {
                m_MyUIPanel.Dismiss();
            }
        }
    }

}
