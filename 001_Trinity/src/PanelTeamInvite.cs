/*
 * Drives the party invite screen: it lists the other party members and enables, hides or recolours
 * the mode, bots, leave and description controls. Messenger events keep a small state of in team,
 * leader, in queue with queue type, party size and maximum party size. The state handlers call
 * UpdateTeamState only when one of these values changes, and UpdateTeamState recomputes every
 * control from that state alone. Awake wires button callbacks by method name, and Reset runs at
 * Start and on each bring-in. The button handlers do not change the state themselves; they
 * broadcast requests such as leaving the party or showing the map vote panel.
 */
using UnityEngine;

public class PanelTeamInvite : PanelUtility
{
    public UIScrollList		        m_ScrollListCurrentTeam;
    public SendRequestItem          m_CurrentTeamItemPrefab;
    public SendRequestItem          m_FriendsItemPrefab;
    
    public FriendItemListGenerator  m_FriendItemList;

    public UIRadioBtn               m_GameMode_Pvp;
    public UIRadioBtn               m_GameMode_Coop;
    public UIStateToggleBtn         m_ToggleBots;

    public UIButton                 m_BtnLeaveParty;

    public UITextField              m_EditFilter;
    public SpriteText               m_EditFilterLabel;

    public SpriteText               m_DescriptionLeader;
    public SpriteText               m_DescriptionNotLeader;

    public GameObject               m_InstructionsQueue;
    public GameObject               m_InstructionsFullTeam;
    public GameObject               m_InstructionsGameModeNoTeam;
    public GameObject               m_InstructionsGameModeLeaderOnly;

    public GameObject               m_ModeSelectBlock;
    public GameObject               m_ModeFixedBlock;
    public SpriteText               m_SelectedGameMode_Pvp;
    public SpriteText               m_SelectedGameMode_Coop;

    /// <summary>
    /// Colour for the leave button's label while leaving is not possible; the active colour is read
    /// from the label itself in Awake.
    /// </summary>
    public Color                    m_LeaveTeamDisabledColor;
    protected Color                 m_LeaveTeamActiveColor;
    protected SpriteText            m_LeaveTeamText;

    protected bool                  m_InTeam = false;
    protected bool                  m_IsTeamLeader = false;
    protected bool                  m_InQueue = false;
    /// <summary>
    /// Not cleared when the queue is cancelled or a lobby room is joined, so the selected-mode
    /// labels keep following the last queue type.
    /// </summary>
    protected NetworkLobbyBase.MatchTypes   m_CurrentQueueType;
    protected int                   m_CurrentPartySize = 0;
    /// <summary>
    /// Stays at 5 until a ShowPartyInvite event supplies a different maximum.
    /// </summary>
    protected int                   m_MaxPartySize = 5;

    public PanelTeamInvite() {}

    public override void Awake()
    {
        base.Awake();

        if (null != m_BtnLeaveParty)
        {
            m_BtnLeaveParty.scriptWithMethodToInvoke = this;
            // These controls call back by method name, so renaming OnBtnLeaveParty, OnGameModePvp
            // or OnGameModeCoop silently breaks the wiring.
            m_BtnLeaveParty.methodToInvoke = "OnBtnLeaveParty";

            m_LeaveTeamText = m_BtnLeaveParty.GetComponentInChildren<SpriteText>();
            if (null != m_LeaveTeamText)
            {
                // The label's starting colour is captured here, before UpdateTeamState first
                // recolours it in Start's Reset, and is reused as the enabled colour.
                m_LeaveTeamActiveColor = m_LeaveTeamText.Color;
            }
        }

        if (null != m_EditFilter)
        {
            m_EditFilter.AddValueChangedDelegate(OnFilterTextChanged);
        }

        if (null != m_GameMode_Pvp)
        {
            m_GameMode_Pvp.scriptWithMethodToInvoke = this;
            m_GameMode_Pvp.methodToInvoke = "OnGameModePvp";
        }

        if (null != m_GameMode_Coop)
        {
            m_GameMode_Coop.scriptWithMethodToInvoke = this;
            m_GameMode_Coop.methodToInvoke = "OnGameModeCoop";
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
        Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger.AddListener(gameObject, MsgKeys.JoinedLobbyQueue, OnJoinedLobbyQueue);
        Messenger.AddListener(gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
        Messenger<bool, bool>.AddListener(gameObject, "PartyCreate", OnPartyCreate);
        Messenger<int>.AddListener(gameObject, "ShowPartyInvite", OnShowPartyInvite);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
        Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger.RemoveListener(gameObject, MsgKeys.JoinedLobbyQueue, OnJoinedLobbyQueue);
        Messenger.RemoveListener(gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
        Messenger<bool, bool>.RemoveListener(gameObject, "PartyCreate", OnPartyCreate);
        Messenger<int>.RemoveListener(gameObject, "ShowPartyInvite", OnShowPartyInvite);
    }

    public override void Start()
    {
        base.Start();
        // Reset runs before the lobby check, so the controls start from the default state even if
        // no event arrives.
        Reset();

        bool isInLobby = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);

        if (isInLobby)
        {
            OnJoinedLobbyRoom(ref isInLobby);
        }

        GameObject objRef = gameObject;
        // Sends this panel's GameObject by ref with the party info request.
        Messenger<GameObject>.BroadcastToAllListeners("RequestPartyInfo", ref objRef);
    }

    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);
        // Each bring-in recomputes the controls and clears the friend filter text.
        Reset();
    }

    public void OnPlayerAddedToTeam(ref NetworkLobby_Client.PlayerInfo newPlayerInfo, ref int partySize)
    {
        // The local player is never listed, and a row is added only when both the list and the row
        // prefab are assigned.
        if (!newPlayerInfo.IsLocalPlayer &&
            null != m_ScrollListCurrentTeam &&
            null != m_CurrentTeamItemPrefab)
        {
            SendRequestItem item = Object.Instantiate(m_CurrentTeamItemPrefab) as SendRequestItem;
            item.SetFromPlayerInfo(newPlayerInfo);
            item.SetCloseButtonDelegate(OnCancelTeamMember);

            m_ScrollListCurrentTeam.AddItem(item.gameObject);
        }

        // Only a change in size updates the controls. For example, sizes 2 then 3 trigger an
        // update, but a second event reporting 3 does not.
        if (m_CurrentPartySize != partySize)
        {
            m_CurrentPartySize = partySize;
            UpdateTeamState();
        }
    }

    public void OnPlayerRemovedFromTeam(ref NetworkLobby_Client.PlayerInfo playerInfo, ref int partySize)
    {
        if (!playerInfo.IsLocalPlayer &&
            null != m_ScrollListCurrentTeam)
        {
            // The list is searched by player ID, and the loop stops after the first removal so
            // that shifting indices are never walked.
            for (int n = 0; n < m_ScrollListCurrentTeam.Count; ++n)
            {
                IUIListObject obj = m_ScrollListCurrentTeam.GetItem(n);
                SendRequestItem item = obj.gameObject.GetComponent<SendRequestItem>();

                if (null != item &&
                    item.GetPlayerInfo().ID == playerInfo.ID)
                {
                    m_ScrollListCurrentTeam.RemoveItem(n, true);
                    break;
                }
            }
        }

        if (m_CurrentPartySize != partySize)
        {
            m_CurrentPartySize = partySize;
            UpdateTeamState();
        }
    }

    public void OnJoinedLobbyRoom(ref bool joinedLobby)
    {
        // Joining a room clears both the queue and team flags. The leader flag is kept but has no
        // effect while out of a team.
        if (m_InQueue || m_InTeam)
        {
            m_InQueue = false;
            m_InTeam = false;

            UpdateTeamState();
        }
    }

    public void OnJoinedLobbyQueue()
    {
        // The current type is the default, so if no listener writes a queue type, only entering
        // the queue triggers an update.
        NetworkLobbyBase.MatchTypes currentQueueType = m_CurrentQueueType;
        Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners("GetCurrentQueueType", ref currentQueueType);

        if (!m_InQueue || 
            m_CurrentQueueType != currentQueueType)
        {
            m_InQueue = true;
            m_CurrentQueueType = currentQueueType;

            UpdateTeamState();
        }
    }

    public void OnCancelledLobbyQueue()
    {
        if (m_InQueue)
        {
            m_InQueue = false;
            UpdateTeamState();
        }
    }

    public void OnPartyCreate(ref bool joinedParty, ref bool partyLeader)
    {
        if (m_InTeam != joinedParty ||
            m_IsTeamLeader != partyLeader)
        {
            m_InTeam = joinedParty;
            m_IsTeamLeader = partyLeader;

            UpdateTeamState();
        }
    }

    public void OnShowPartyInvite(ref int maxPartySize)
    {
        if (m_MaxPartySize != maxPartySize)
        {
            m_MaxPartySize = maxPartySize;
            UpdateTeamState();
        }
    }
        
    private void Reset()
    {
        UpdateTeamState();

        if (null != m_EditFilter &&
            m_EditFilter.Text != string.Empty)
        {
            // The text is cleared only when it is not already empty.
            m_EditFilter.Text = string.Empty;
        }
    }

    private void UpdateTeamState()
    {
        // A team is full only while in one. For example, in a team with 5 of 5 members it is full,
        // while outside a team it is never full whatever the size.
        bool teamFull = m_InTeam && (m_CurrentPartySize >= m_MaxPartySize);

        if (null != m_ScrollListCurrentTeam &&
            m_InTeam == false)
        {
            // Leaving the team empties the member list; rows are not removed one by one in that
            // case.
            m_ScrollListCurrentTeam.ClearList(true);
        }

        if (null != m_FriendItemList)
        {
            m_FriendItemList.SetListEmptyState(m_InQueue);
        }

        if (null != m_InstructionsQueue)
        {
            m_InstructionsQueue.SetActive(m_InQueue);
        }

        if (null != m_InstructionsFullTeam)
        {
            m_InstructionsFullTeam.SetActive(teamFull && !m_InQueue);
        }

        if (null != m_InstructionsGameModeNoTeam)
        {
            m_InstructionsGameModeNoTeam.SetActive(!m_InTeam);
        }

        if (null != m_InstructionsGameModeLeaderOnly)
        {
            m_InstructionsGameModeLeaderOnly.SetActive(m_InTeam && !m_IsTeamLeader && !m_InQueue);
        }

        if (null != m_GameMode_Pvp)
        {
            // Anyone who is not leading a team has both mode buttons and the bots toggle cleared,
            // and these are enabled only for a leader who is not queued.
            if (!m_InTeam || !m_IsTeamLeader)
            {
                m_GameMode_Pvp.Value = false;
            }
            m_GameMode_Pvp.controlIsEnabled = (m_InTeam && m_IsTeamLeader && !m_InQueue);
            HasTooltip hasTooltip = m_GameMode_Pvp.GetComponent<HasTooltip>();
            if (null != hasTooltip)
            {
                hasTooltip.enabled = m_GameMode_Pvp.controlIsEnabled;
            }
        }

        if (null != m_GameMode_Coop)
        {
            if (!m_InTeam || !m_IsTeamLeader)
            {
                m_GameMode_Coop.Value = false;
            }
            m_GameMode_Coop.controlIsEnabled = (m_InTeam && m_IsTeamLeader && !m_InQueue);
            HasTooltip hasTooltip = m_GameMode_Coop.GetComponent<HasTooltip>();
            if (null != hasTooltip)
            {
                hasTooltip.enabled = m_GameMode_Coop.controlIsEnabled;
            }
        }

        if (null != m_ToggleBots)
        {
            if (!m_InTeam || !m_IsTeamLeader)
            {
                // State 0 is the state that OnGameModeCoop treats as team only.
                m_ToggleBots.SetToggleState(0);
            }
            m_ToggleBots.controlIsEnabled = (m_InTeam && m_IsTeamLeader && !m_InQueue);
        }

        if (null != m_BtnLeaveParty)
        {
            m_BtnLeaveParty.controlIsEnabled = (m_InTeam && !m_InQueue);
        }

        if (null != m_LeaveTeamText)
        {
            // The colour follows the same condition as the button's enabled flag, so the label
            // dims exactly when leaving is unavailable.
            m_LeaveTeamText.Color = (m_InTeam && !m_InQueue) ? m_LeaveTeamActiveColor : m_LeaveTeamDisabledColor;
        }

        if (null != m_DescriptionLeader)
        {
            // Outside a queue, exactly one description is shown: the leader text when out of a
            // team or when leading, and the other text for a non-leader member. While queued, both
            // are hidden.
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_DescriptionLeader.gameObject,
                                                                (m_InTeam && !m_IsTeamLeader) || m_InQueue);
        }

        if (null != m_DescriptionNotLeader)
        {
            Utilities.HideParentAndChildrenButtonsSpritesAndText(m_DescriptionNotLeader.gameObject,
                                                                !m_InTeam || m_IsTeamLeader || m_InQueue);
        }

        if (null != m_ModeSelectBlock)
        {
            // The two blocks are complementary: the fixed-mode block shows only when in a team and
            // queued, and the selection block shows in every other case.
            bool showModeSelectButtons = (!m_InTeam || !m_InQueue);
            m_ModeSelectBlock.SetActive(showModeSelectButtons);
        }

        if (null != m_ModeFixedBlock)
        {
            bool showModeFixed = m_InTeam && m_InQueue;
            m_ModeFixedBlock.SetActive(showModeFixed);
        }

        bool isPvP = false;
        bool isCoop = false;

        // Queue types not listed here hide both selected-mode labels.
        switch (m_CurrentQueueType)
        {
            case NetworkLobbyBase.MatchTypes.PVP:
            case NetworkLobbyBase.MatchTypes.PVP_WITH_AI:
                isPvP = true;
                break;
            
            case NetworkLobbyBase.MatchTypes.COOP:
            case NetworkLobbyBase.MatchTypes.COOP_WITH_AI:
            case NetworkLobbyBase.MatchTypes.COOP_TEAM_ONLY:
                isCoop = true;
                break;
            default:
                break;
        }

        if (null != m_SelectedGameMode_Pvp)
        {
            m_SelectedGameMode_Pvp.Hide(!isPvP);
        }
        if (null != m_SelectedGameMode_Coop)
        {
            m_SelectedGameMode_Coop.Hide(!isCoop);
        }
    }

    private void RecheckFilter()
    {
        if (null != m_FriendItemList &&
            null != m_EditFilter)
        {
            m_FriendItemList.SetFilter(m_EditFilter.Text);
        }
    }

    private void OnBtnLeaveParty()
    {
        Messenger.BroadcastToAllListeners("RequestLeaveParty");
    }

    private void OnGameModePvp()
    {
        if (m_IsTeamLeader)
        {
            string msg = "MPModePVPConfirmed";
            bool isTeamChange = true;
            // Only the leader can request a mode; the string is a message key passed by ref
            // together with a team-change flag.
            Messenger<bool, string>.BroadcastToAllListeners("ShowMapVotePanel", ref isTeamChange, ref msg);
        }
    }

    private void OnGameModeCoop()
    {
        if (m_IsTeamLeader)
        {
            string msg = "MPModeCOOPConfirmed";
            if (null != m_ToggleBots &&
                m_ToggleBots.StateNum == 0)
            {
                msg = "MPModeCOOPTeamOnlyConfirmed";
            }

            bool isTeamChange = true;
            Messenger<bool, string>.BroadcastToAllListeners("ShowMapVotePanel", ref isTeamChange, ref msg);
        }
    }

    private void OnFilterTextChanged(IUIObject obj)
    {
        if (null != m_EditFilter &&
            obj == (IUIObject)m_EditFilter)
        {
            if (null != m_EditFilterLabel)
            {
                // The label is shown only while the filter is empty, and every accepted change
                // reapplies the filter to the friend list.
                m_EditFilterLabel.Hide(!string.IsNullOrEmpty(m_EditFilter.Text));
            }
            RecheckFilter();
        }
    }

    private void OnCancelTeamMember(SendRequestItem item)
    {
    }


}
