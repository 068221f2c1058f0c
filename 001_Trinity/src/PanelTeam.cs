/*
 * Shows one team's roster in a lobby by filling an array of teammate panels from messenger events.
 * While enabled, it listens for players added to or removed from a team, for joining a lobby room,
 * and for a broadcast that replaces the panel array. Events whose team number differs from
 * teamNumber are ignored. A new player takes the first slot whose player is null, and a leaving
 * player frees the slot holding an equal player. Each of these changes ends in UpdateEmptyStatus,
 * which toggles the hideWhenEmpty objects.
 */
using UnityEngine;

public class PanelTeam : PanelUtility
{
    public PanelTeammate[] teammatePanels;
    public GameObject[] hideWhenEmpty;

    public UIButton leaveTeamButton;

    public int teamNumber;

    /// <summary>
    /// Guards the listener registration so repeated OnEnable or OnDisable calls neither add nor
    /// remove the listeners twice, and the base methods run only on a real state change.
    /// </summary>
    protected bool isEnabled = false;
    protected bool allowTeammateGaps = true;

    public PanelTeam() {}

    public override void OnEnable()
    {
        if (!isEnabled)
        {
            isEnabled = true;

            Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
            Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);
            Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
            Messenger<int, PanelTeammate[]>.AddListener(gameObject, "AddTeammatePanels", OnAddTeammatePanels);

            base.OnEnable();
        }
    }

    public override void OnDisable()
    {
        if (isEnabled)
        {
            isEnabled = false;

            Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
            Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);
            Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
            Messenger<int, PanelTeammate[]>.RemoveListener(gameObject, "AddTeammatePanels", OnAddTeammatePanels);

            base.OnDisable();
        }
    }

    // Use this for initialization
    public override void Start()
    {
        bool isInLobby = false;
        // Listeners write their answer through the ref argument; if none replies, isInLobby stays
        // false and the panel is left untouched.
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);

        if (isInLobby)
        {
            // Start runs after OnEnable, so a panel created after the lobby was joined still sets
            // up its slots as if it had received the join event.
            OnJoinedLobbyRoom(ref isInLobby);
        }
    }

    public void OnPlayerAddedToTeam(ref NetworkLobby_Client.PlayerInfo newPlayerInfo, ref int partySize)
    {
        if (newPlayerInfo.TeamRelative == teamNumber)
        {
            for (int n = 0; n < teammatePanels.Length; ++n)
            {
                // The player goes into the first free slot only; if every slot already holds a
                // player, the event changes nothing.
                if (teammatePanels[n].myPlayer == null)
                {
                    teammatePanels[n].myPlayer = newPlayerInfo;
                    if (teammatePanels[n].gameObject.activeSelf == false)
                    {
                        teammatePanels[n].gameObject.SetActive(true);
                    }

                    teammatePanels[n].RefreshControls();

                    UpdateEmptyStatus();

                    break;
                }
            }
        }
    }

    public void OnPlayerRemovedFromTeam(ref NetworkLobby_Client.PlayerInfo playerInfo, ref int size)
    {
        if (playerInfo.TeamRelative == teamNumber)
        {
            for (int n = 0; n < teammatePanels.Length; ++n)
            {
                // The player is found by comparing with == against each slot's stored player.
                if (playerInfo == teammatePanels[n].myPlayer)
                {
                    teammatePanels[n].myPlayer = null;
                    // The slot is activated even while it is being cleared, so it shows as an
                    // empty seat instead of disappearing.
                    if (teammatePanels[n].gameObject.activeSelf == false)
                    {
                        teammatePanels[n].gameObject.SetActive(true);
                    }
                    teammatePanels[n].RefreshControls();

                    UpdateEmptyStatus();

                    break;
                }
            }
        }
    }

    public void OnJoinedLobbyRoom(ref bool joinedLobby)
    {
        allowTeammateGaps = true;
        ShowEmptySlots(true);
        ShowLeaveTeamButton(false);

        // A true argument brings the panel in with cleared slots; false dismisses it.
        UpdatePanelState(joinedLobby);
    }

    private void OnAddTeammatePanels(ref int team, ref PanelTeammate[] myTeamPanels)
    {
        if (teamNumber == team)
        {
            // The whole array is swapped in, and the panels previously held are not reset here.
            teammatePanels = myTeamPanels;
        }
    }

    protected void UpdatePanelState(bool bringInPanels)
    {
        if (bringInPanels)
        {
            m_MyUIPanel.BringIn();

            for (int n = 0; n < teammatePanels.Length; ++n)
            {
                // Bringing the panel in clears every slot's player, so the roster is rebuilt only
                // from later add events.
                teammatePanels[n].myPlayer = null;
                if (teammatePanels[n].gameObject.activeSelf == false)
                {
                    teammatePanels[n].gameObject.SetActive(true);
                }
                teammatePanels[n].RefreshControls();
            }
        }
        else
        {
            m_MyUIPanel.Dismiss();

            for (int n = 0; n < teammatePanels.Length; ++n)
            {
                teammatePanels[n].myPlayer = null;
            }
        }

        UpdateEmptyStatus();
    }

    protected void ShowEmptySlots(bool show)
    {
        for( int n = 0; n < teammatePanels.Length; ++n)
        {
            // Panels that are inactive in the hierarchy keep their current empty-slot display.
            if (teammatePanels[n].gameObject.activeInHierarchy)
            {
                teammatePanels[n].ShowEmptySlots(show);
            }
        }

        UpdateEmptyStatus();
    }

    protected void ShowLeaveTeamButton(bool show)
    {
        if ( null != leaveTeamButton)
        {
            leaveTeamButton.Hide(!show);
        }
    }

    protected void OnLeaveTeam()
    {
        Messenger.BroadcastToAllListeners("RequestLeaveParty");
    }

    protected void UpdateEmptyStatus()
    {
        // The flag stays true only when no slot holds a player and, outside offline mode, no slot
        // is showing empty slots. For example, offline with all slots null, it stays true and
        // every hideWhenEmpty object is deactivated.
        bool showEmptySlots = true;

        for( int n = 0; n < teammatePanels.Length; ++n)
        {
            if (teammatePanels[n].myPlayer != null || 
                (OfflineManager.IsOfflineMode() == false && teammatePanels[n].IsShowingEmptySlots() == true))
            {
                showEmptySlots = false;
                break;
            }
        }

        for( int n = 0; n < hideWhenEmpty.Length; ++n)
        {
            // Null entries in hideWhenEmpty are skipped.
            if (null != hideWhenEmpty[n])
            {
                hideWhenEmpty[n].SetActive(!showEmptySlots);
            }
        }
    }


}
