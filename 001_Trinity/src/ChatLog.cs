using UnityEngine;
using QuavaVo.Localization;

public class ChatLog : MonoBehaviour
{
	public UIScrollList m_ChatScrollList = null;
    public UIScrollList m_NotifyScrollList = null;
    public float m_NotifyLineFadeDelay = 5.0f;
	public ChatLineContainer chatLineContainerPrefab = null;
	public SpriteText m_PlayersInLobbyLabel = null;
	public SpriteText m_PlayersInMatchesLabel = null;
    public SpriteText m_PlayersTotalLabel = null;
    public SpriteText m_PlayersIdleLabel = null;
    public SpriteText m_PlayersQueuedLabel = null;
    public SpriteText m_PlayersInRoomsLabel = null;
    public SpriteText m_PlayersSinglePlayerLabel = null;
    public SpriteText m_PlayersMultiplayerLabel = null;
    public GameObject languageFilterButton = null;
    public UIStateToggleBtn m_ToggleIgnoreTeam = null;
    public UIStateToggleBtn m_ToggleProfanityFilter = null;
    public int m_MaxTextQueue = 50;
    public bool m_AutoResizeText = true;

	private bool isShowingAllLines = false;
	private bool chatInputHasFocus = false;

    private long localAccountID = -1;
    private float m_defaultCharacterSize = 6.5f;
    private float m_characterSize = 6.5f;
    
    void Awake()
    {
        if( null != chatLineContainerPrefab )
        {
            m_defaultCharacterSize = m_characterSize = chatLineContainerPrefab.GetTextCharacterSize();
        }
    }
    
    void OnEnable()
	{
        Messenger<ChatEntry>.AddListener(this.gameObject, MsgKeys.LogChatEntryLine, OnLogChatEntryLine);
        Messenger<string>.AddListener(this.gameObject, MsgKeys.ChatInputEntered, OnChatInputEntered);
        Messenger<bool>.AddListener(this.gameObject, MsgKeys.ChatInputHasFocus, OnChatInputHasFocus);
        Messenger<float, float>.AddListener(this.gameObject, "ScreenResolutionChanged", OnScreenResolutionChanged);
		Messenger<int, int, int, int, int>.AddListener(this.gameObject, "NumInLobbyUpdated", OnNumInLobbyUpdated);
        Messenger<bool>.AddListener(this.gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedRoom);
		//Listeners
        Messenger<string, long, string, string>.AddListener(this.gameObject, "EndAPI:SetExternalInfo", OnSetApiSettings); // need to wait for localAccountID
        Messenger.AddListener(this.gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
	}
    
	void OnDisable()
	{
        Messenger<ChatEntry>.RemoveListener(this.gameObject, MsgKeys.LogChatEntryLine, OnLogChatEntryLine);
        Messenger<string>.RemoveListener(this.gameObject, MsgKeys.ChatInputEntered, OnChatInputEntered);
        Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.ChatInputHasFocus, OnChatInputHasFocus);
        Messenger<float, float>.RemoveListener(this.gameObject, "ScreenResolutionChanged", OnScreenResolutionChanged);
		Messenger<int, int, int, int, int>.RemoveListener(this.gameObject, "NumInLobbyUpdated", OnNumInLobbyUpdated);
        Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedRoom);
		Messenger<string, long, string, string>.RemoveListener(this.gameObject, "EndAPI:SetExternalInfo", OnSetApiSettings); // need to wait for localAccountID
        Messenger.RemoveListener(this.gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
	}
	
	void Start()
	{
		Messenger<long>.BroadcastToAllListeners("EndAPI:GetLocalAccountID", ref localAccountID);
        
        UpdateToggles();
    }
	
	void Update()
	{
        CheckForMouseOver();
	}

    void ChatExpandButtonPressed()
	{
        m_ChatScrollList.ScrollPosition = 0.0f;
        Invoke( "RepositionScrollListItems", 0.4f ); // Wait until animation ends
    }

    void CheckForMouseOver()
	{
		if( !chatInputHasFocus && null != collider && null != m_ChatScrollList && null != m_ChatScrollList.renderCamera )
		{
            Vector3 mouseInput = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
            Ray ray = m_ChatScrollList.renderCamera.ScreenPointToRay( mouseInput );
            RaycastHit hit;
            bool didHit = collider.Raycast(ray, out hit, Mathf.Infinity );
			
			if( !isShowingAllLines )
			{
				if( didHit )
				{
					OnUnFadeAllMessages();
				}
			}
			else if( !didHit )
			{
				OnHideAllMessages();
			}
		}
	}

    void LogChatLine( ChatEntry newChatLine )
	{
        if (newChatLine.LanguageCode == Locale.zz ||
            newChatLine.LanguageCode == Locale.xx ||
            newChatLine.LanguageCode == LocalizationManager.CurrentChatLocale )
        {
            ChatLineContainer newLine = UnityEngine.Object.Instantiate(chatLineContainerPrefab) as ChatLineContainer;
            newLine.SetText(newChatLine);
            if (m_AutoResizeText)
            {
                newLine.SetTextCharacterSize(m_characterSize);
            }

            m_ChatScrollList.InsertItem( newLine, 0 );

            Vector3 pos = newLine.transform.position;
            pos.z -= -0.1f;
            newLine.transform.position = pos;

            if(m_ChatScrollList.Count > m_MaxTextQueue)
            {
                m_ChatScrollList.RemoveItem(m_ChatScrollList.Count - 1);
            }

            // Restoring scroll position fixes chat scroll position when resizing.
            float scrollPosition = m_ChatScrollList.ScrollPosition;
            if( m_ChatScrollList.ScrollPosition != 0.0f )
            {
                m_ChatScrollList.ScrollPosition = scrollPosition;
            }
        }
	}

    void LogNotificationLine(ChatEntry newChatLine)
    {
        ChatLineContainer newLine = UnityEngine.Object.Instantiate(chatLineContainerPrefab) as ChatLineContainer;
        newLine.SetText(newChatLine);
        if (m_AutoResizeText)
        {
            newLine.SetTextCharacterSize(m_characterSize);
        }

        m_NotifyScrollList.InsertItem(newLine, 0);
        
        // Always scroll to the bottom for notifications
        m_NotifyScrollList.ScrollPosition = 0;
        
        // Set the message to fade
        newLine.FadeAndRemove(m_NotifyLineFadeDelay);
    }

    void RepositionScrollListItems()
    {
        // Reset the camera and re-calculate the clipping rect
        BroadcastMessage( "UpdateCamera" );
        m_ChatScrollList.CalcClippingRect();
        if( null != m_NotifyScrollList )
            m_NotifyScrollList.CalcClippingRect();
        
        // Re-position the ScrollList
        m_ChatScrollList.RepositionItems();
        if( null != m_NotifyScrollList )
            m_NotifyScrollList.RepositionItems();
    }

    void UpdateToggles()
    {
        if( null != m_ToggleIgnoreTeam )
        {
            int toggleState = (GlobalSettings.GetIgnoreTeamInvites() ? 1 : 0);
            m_ToggleIgnoreTeam.defaultState = toggleState;
            m_ToggleIgnoreTeam.SetToggleState( toggleState );
        }
        if( null != m_ToggleProfanityFilter )
        {
            int toggleState = (GlobalSettings.GetProfanityFilterEnabled() ? 1 : 0);
            m_ToggleProfanityFilter.defaultState = toggleState;
            m_ToggleProfanityFilter.SetToggleState( toggleState );
        }
    }

    void OnLogChatEntryLine(ref ChatEntry newChatLine)
    {
        if( null == m_NotifyScrollList ) // Cannot separate out 'Notifications'
        {
            LogChatLine( newChatLine );
        }
        else
        {
            switch( newChatLine.Type )
            {
            case ChatManager.MessageType.NOTIFICATION_GENERAL:
            case ChatManager.MessageType.NOTIFICATION_PLAYER_DEATH:
            case ChatManager.MessageType.NOTIFICATION_SYSTEM:
            case ChatManager.MessageType.NOTIFICATION_TEAM_REQUEST:
            case ChatManager.MessageType.NOTIFICATION_REWARD:
                LogNotificationLine(newChatLine);
                break;
            default:
                LogChatLine(newChatLine);
                break;
            }
        }
    }
    
    void OnChatInputEntered(ref string textInput)
	{
#if (UNITY_EDITOR)
        if ( uLink.Network.status == uLink.NetworkStatus.Disconnected )
        {
            bool isConnectedToLobby = false;
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref isConnectedToLobby);

            if( !isConnectedToLobby )
            {
                bool bIsSlashCommand = false;
                Messenger<string, bool>.BroadcastToAllListeners("CheckClientSlashCommand", ref textInput, ref bIsSlashCommand );

                if( !bIsSlashCommand )
                {
                    ChatEntry newChatEntry = new ChatEntry();
                    newChatEntry.Name = string.Empty;
                    newChatEntry.EndID = localAccountID;
                    newChatEntry.Text = textInput;
                    newChatEntry.Type = ChatManager.MessageType.CHAT_GLOBAL;

                    // Chat should be handled within the GUI.
                    OnLogChatEntryLine(ref newChatEntry);
                }
            }
        }
#endif
	}

	private void OnChatInputHasFocus(ref bool hasFocus)
	{
		if( chatInputHasFocus != hasFocus )
		{
			chatInputHasFocus = hasFocus;
			
			if( chatInputHasFocus )
			{
				OnUnFadeAllMessages();
			}
		}
	}

	private void OnUnFadeAllMessages()
	{
		if( null != m_ChatScrollList )
		{
			Messenger.Broadcast(m_ChatScrollList.gameObject, MsgKeys.UnFadeAllMessages);
            isShowingAllLines = true;
		}
	}

	private void OnHideAllMessages()
	{
		if( null != m_ChatScrollList )
		{
			Messenger.Broadcast(m_ChatScrollList.gameObject, MsgKeys.HideAllMessages);
            isShowingAllLines = false;
        }
	}

    private void OnScreenResolutionChanged(ref float newX, ref float newY)
    {
        // Set text size smaller as the screen height increases.
        // Use a lerp value to move fast towards max scale, but then take it easy towards the end.
        float lerp = Mathf.Max( 768.0f / Mathf.Max( newY, 1.0f ), 1.0f );
        lerp = 1.0f + ( lerp - 1.0f ) * 0.5f;
        float newCharacterSize = lerp * m_defaultCharacterSize;
        if( Mathf.Approximately( m_characterSize, newCharacterSize ) )
        {
            return;
        }
        m_characterSize = newCharacterSize;
        
        // Resize text.
        if (m_AutoResizeText)
        {
            {
                ChatLineContainer[] someText = m_ChatScrollList.GetComponentsInChildren<ChatLineContainer>( true );
                for( int index=0; index<someText.Length; ++index )
                {
                    someText[index].SetTextCharacterSize(m_characterSize);
                }
            }
            if( null != m_NotifyScrollList )
            {
                ChatLineContainer[] someText = m_NotifyScrollList.GetComponentsInChildren<ChatLineContainer>( true );
                for( int index=0; index<someText.Length; ++index )
                {
                    someText[index].SetTextCharacterSize(m_characterSize);
                }
            }
            
            // Update hitboxes
            {
                UIListItemContainer[] newContainers = m_ChatScrollList.GetComponentsInChildren<UIListItemContainer>( true );
                for( int index=0; index<newContainers.Length; ++index )
                {
                    newContainers[index].FindOuterEdges();
                }
            }
            if( null != m_NotifyScrollList )
            {
                UIListItemContainer[] newContainers = m_NotifyScrollList.GetComponentsInChildren<UIListItemContainer>( true );
                for( int index=0; index<newContainers.Length; ++index )
                {
                    newContainers[index].FindOuterEdges();
                }
            }

            // Fix positioning.
            m_ChatScrollList.RepositionItems();
            if( null != m_NotifyScrollList )
                m_NotifyScrollList.RepositionItems();
        }
    }
	
	private void OnNumInLobbyUpdated(ref int numIdle, ref int numQueued, ref int numInRooms, ref int numInMatches, ref int numInSolo )
	{
        string playersInLobby = ( numIdle + numQueued + numInSolo ).ToString();
        string playersInMatch = ( numInRooms + numInMatches ).ToString();
        string playersTotal = ( numIdle + numQueued + numInRooms + numInMatches + numInSolo ).ToString();

        if ( numIdle == -1 )
        {
            playersInLobby = "?";
            playersInMatch = "?";
            playersTotal = "?";
        }

		if( null != m_PlayersInLobbyLabel )
		{
			m_PlayersInLobbyLabel.Text = playersInLobby.ToString();
		}
		if( null != m_PlayersInMatchesLabel )
		{
			m_PlayersInMatchesLabel.Text = playersInMatch.ToString();
		}
        if (null != m_PlayersTotalLabel)
		{
			m_PlayersTotalLabel.Text = playersTotal.ToString();
		}

        if ( null != m_PlayersIdleLabel )
        {
            m_PlayersIdleLabel.Text = (numIdle == -1) ? "?" : numIdle.ToString();
        }

        if ( null != m_PlayersQueuedLabel )
        {
            m_PlayersQueuedLabel.Text = (numIdle == -1) ? "?" : numQueued.ToString();
        }

        if ( null != m_PlayersInRoomsLabel )
        {
            m_PlayersInRoomsLabel.Text = (numIdle == -1) ? "?" : numInRooms.ToString();
        }

        if (null != m_PlayersSinglePlayerLabel)
        {
            m_PlayersSinglePlayerLabel.Text = (numIdle == -1) ? "?" : numInSolo.ToString();
        }

        if (null != m_PlayersMultiplayerLabel)
        {
            m_PlayersMultiplayerLabel.Text = (numIdle == -1) ? "?" : numInMatches.ToString();
        }
	}

    private void OnJoinedRoom(ref bool joinedRoom)
    {
        if( joinedRoom )
        {
            languageFilterButton.SetActive( false );
        }
        else
        {
            languageFilterButton.SetActive( true );
        }
    }

	private void OnSetApiSettings(ref string host, ref long endAccountID, ref string userToken, ref string lang)
	{
		localAccountID = endAccountID;
	}

    private void OnLoadUserInfo()
    {
        Invoke( "UpdateToggles", 0.0f ); // Wait until next frame so settings are guaranteed to be loaded
    }

    private void OnToggleIgnoreTeamInvites()
    {
        GlobalSettings.ToggleIgnoreTeamInvites();
        GlobalSettings.Save();
        UpdateToggles();
    }

    private void OnToggleProfanityFilter()
    {
        GlobalSettings.ToggleProfanityFilterEnabled();
        GlobalSettings.Save();
        UpdateToggles();
    }
}
