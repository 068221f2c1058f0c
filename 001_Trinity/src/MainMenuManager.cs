using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;
using System;
using QuavaVo.UI;

public class MainMenuManager : MonoBehaviour
{
	[Serializable]
	public class PanelEntry
	{
		public string label;							// playfab label
		public UIPanel scenePanel;					// if scene already has it, use this, otherwise
		public UIPanel prefabPanel;					// use a prefab
		public Transform parentInScene;				// and instantiate it under here

		/// <summary>
		/// OnDisplayMenu lets MAIN_PANEL entries replace each other and stacks POPUP entries in
		/// m_OpenedPopups.
		/// </summary>
		public enum Type
		{
			MAIN_PANEL,
			POPUP
		}
		public Type type = Type.POPUP;

		/// <summary>
		/// The prefab is instantiated on first access and the clone is cached in scenePanel, so
		/// later reads reuse it. Unity's null check also treats a destroyed panel as null, so a
		/// destroyed one is replaced by a fresh clone. With neither panel set, the result is null.
		/// </summary>
		public UIPanel ScenePanel 
		{
			get
			{
				if(scenePanel == null && prefabPanel != null)
				{
					// best compromise between quick editor reaction, memory lifetime, instantiation speed
					scenePanel = (UIPanel)UIPanel.Instantiate(prefabPanel);
					if(parentInScene != null)
					{
						// Setting transform.parent keeps the clone's world position, not its local
						// offset.
						scenePanel.transform.parent = parentInScene;
					}
				}
				return scenePanel;
			}
			set { scenePanel = value; }
		}

	}

	[Serializable]
	public class MenuTabPointers
	{
		public UIPanelTab m_PlayMenuTab = null;
		public UIPanelTab m_TechMenuTab = null;
		public UIPanelTab m_LordMenuTab = null;
		public UIPanelTab m_ShopMenuTab = null;
		public UIPanelTab m_DailyMenuTab = null;
		public UIPanelTab m_ForgeMenuTab = null;
		public UIPanelTab m_StatsMenuTab = null;
		public UIPanelTab m_InboxMenuTab = null;
		public UIPanelTab m_TeamMenuTab = null;
		public UIPanelTab m_ChatMenuTab = null;

		public UIPanelTab[] ToArray()
		{
			UIPanelTab[] tabs = new UIPanelTab[]
			{
				m_PlayMenuTab, m_TechMenuTab, m_LordMenuTab, m_ShopMenuTab,
				m_DailyMenuTab, m_ForgeMenuTab, m_StatsMenuTab, m_InboxMenuTab,
				m_TeamMenuTab, m_ChatMenuTab
			};
			return tabs;
		}
	}

	// the default panel will always be None and be index 0
	// this enumeration states the index in the UIPanelArray
	public enum Menu
	{
		/// <summary>
		/// Each value is the index of its entry in m_UIPanels, which the inspector stores by
		/// position. Inserting or reordering a value moves every later menu onto another entry's
		/// panel, so add new values at the end. None must stay 0 because PanelIndexByName returns
		/// it for "not found".
		/// </summary>
		None = 0,
		Main,
		Play,
		Multiplayer,
		Singleplayer,
		Tech,
		Options,
		CharacterSelect,
		TutorialWelcome,
		SubMenu,
		Back,
		CreateTeam,
		PvP,
		Coop,
		TeamCoop,
		AdvTutorialComplete,
		Lord,
		Shop,
		Daily,
		Forge,
		News,
		Stats,
		Inbox,
		BasicTutorialComplete,
		Team,
		Chat,
		Adventure,
		Battle,
		SendRequest,
		RequestEndorsement,
		Leaver,
		NonPremiumSaleSplash,
		PowerHeadsUp,
		MissionDialog,
		SurfaceCollectUnclaimed,
		SurfaceCombineRunes,
		SurfaceDragonBuckSpecial,
		SurfaceMasteryBuy,
		SurfaceMasteryBuySkin,
		SurfaceMasteryOneTimeOffer,
		SurfaceNewRotation,
		ShipDetails,
		Currencies,
		BoostSelector,
		UseWarmark,
		Act,
		ActDetails,
		Purchase,
		LevelUp,
		RewardsClaimed,
		Dragons,
		Weapons,
		Alchemist,
		WarkMarks,
		Dragonbucks,
		AdvTutorialWelcome,
		LobbyTeamFriendly,
		LobbyTeamEnemy,
		JenguSpecials,
		LobbyClock,
		Bundles,
		LoadBasicTutorial,
		OpSelect,
		BoostSelect,
		LoadingBattle,
		LoadingAdventure,
		MapVote,
		NewItems,
		ShipDetailRollover,
		WeaponDetailRollover,
		ChatOptions,
		ChatOptionsAdmin,
		MessageBoxYesNo,
		MessageBoxAdminMessage,
		ActIntro,
		CombinePanel,
		PurchaseWeaponPack,
		PurchaseDragonPack,
		MessageBoxSellItem,
		MessageBoxSmeltItem,
		RuneStore,
		AvatarsMobile,
		RebindControls,
		MessageBoxControls,
		TitanPassSurface,
		HomeScreen,
	}

	public enum ShowAtStart
	{
		NEVER,
		ALWAYS,
		IF_NEW
	}

	// in inspector
	public SpriteText m_PlayerNameField = null;
	public SpriteText m_CurrentBangField = null;
	public SpriteText m_FirstWinField = null;
	public UIPanelManager m_PanelManagerMainMenu = null;
	public MenuTabPointers m_MenuTabs = new MenuTabPointers();		// creates one by default
	public Menu m_InitialMenu = Menu.Main;
	public Menu m_ReturnFromGameMenu = Menu.Main;
	public Menu m_BasicTutorialCompleteMenu = Menu.Play;
	public GameObject m_OptionsButton = null;
	public bool m_ShowMenusOnUnpause = false;
	/// <summary>
	/// The default length matches the Menu count. An array saved in the inspector keeps its own
	/// length, and SpecificPanel returns null for any menu past its end.
	/// </summary>
	public PanelEntry[] m_UIPanels = new PanelEntry[System.Enum.GetValues(typeof(Menu)).Length];

	//--- Events to show DragonBucks/IGC purchase options
	public int m_StartUpsellsAfterMission = 4555;	

	// Daily Reward
	public int m_DailyRewardOptionID = 4344;

	// News
	public int m_NewsMissionPrereq = -1;
	public ShowAtStart m_ShowNewsAtStart = ShowAtStart.IF_NEW;
	public ShowAtStart m_ShowInboxAtStart = ShowAtStart.IF_NEW;
	public ShowAtStart m_ShowDailyAtStart = ShowAtStart.IF_NEW;

	public PlatformExtraInfo.Platform[] m_ExcludeInboxFor;

	//--- Events to show DragonBucks on sale
	public PlatformExtraInfo.Platform[] m_SpecialOfferPlatforms;

	// stuff not in inspector
	protected UIPanelManager m_PanelManager = null;					// set in Awake() from this gameobject
	protected bool m_QueueReturnFromMatch = false;
	protected bool m_ShowMasteryOfferAtLevelUp = false;
	protected bool m_CheckedDailyGame = false;

	public Stack<UIPanel> m_OpenedPopups = new Stack<UIPanel>( );
	protected UIPanelTab[] m_MenuTabArray = null;								// set from m_MenuTabs pointers
	protected bool m_ShowingInbox = false;
	protected bool m_ShowingNews = false;
	bool m_AllowNewRotationOffer = true;

	/// <summary>
	/// Static, so it survives scene loads. OnUserRecordLoaded clears it after the first record
	/// arrives.
	/// </summary>
	public static bool m_FirstTimeThisSession = true;
	static short m_LastLevel = -1;
	protected UIPanel m_OpenedMainPanel = null;

	public static bool m_HadPlayedBasicTutorial = true; // if already true (or if we actually have good values for these variables from startup)
	public static bool m_HadPassedAdvTutorial = true; // then assume we don't want to show them these menus on success notification

	public static bool m_SpecialOffersAllowed = false;

	QuavaVoAPIModels.UserRecord m_CurrentUserRecord = null;

	/// <summary>
	/// With allocateIfEmpty false this reads the field directly and never instantiates, so callers
	/// can tell whether a panel already exists. An out-of-range index or an empty entry gives null.
	/// </summary>
	public UIPanel SpecificPanel(Menu index, bool allocateIfEmpty=true)
	{
		return (((int)index < m_UIPanels.Length) && (m_UIPanels[ (int)index ]!=null))? 
					((allocateIfEmpty)? m_UIPanels[ (int)index ].ScenePanel : m_UIPanels[ (int)index ].scenePanel) : null;
	}

	public void Awake()
	{
		m_PanelManager = GetComponent<UIPanelManager>();
		// The tab array is built only here. Reassigning m_MenuTabs fields later does not reach
		// SetTabActive or ClearTabs.
		m_MenuTabArray = m_MenuTabs.ToArray();
	}

	public void Start()
	{
		// fixedDeltaTime is global, so this 0.5 s step stays in effect after this scene until
		// something else sets it.
		Time.fixedDeltaTime = 0.5f;
		
		// if the user is already loaded, update text
		bool userLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref userLoaded);

		// only the first scene to load after a pm will refresh the user
		bool awaitingRefresh = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsAwaitingSceneChangeRefresh", ref awaitingRefresh);

		// Invoke runs the load handler on a later frame instead of inside Start. Otherwise the
		// fields are blanked now and the "EndAPI" load messages fill them in later.
		if(userLoaded && !awaitingRefresh)
		{
			// in event-based function
			Invoke("OnUserRecordLoaded", 0.001f);
		}
		else
		{
			UpdateTextFields();
		}

		// check if the current platform can see the special offer
		PlatformExtraInfo.Platform curPlatform = PlatformExtraInfo.GetPlatform();
		// This only ever sets the static flag to true. Nothing here clears it, so once any menu
		// scene matches, it stays true for the session.
		foreach( PlatformExtraInfo.Platform platform in m_SpecialOfferPlatforms )
		{
			if(platform == curPlatform)
			{
				m_SpecialOffersAllowed = true;
				break;
			}
		}

		// see if we already logged in
		if(!m_FirstTimeThisSession)
		{
			// A record was already loaded earlier this session. The menu therefore opens on
			// m_ReturnFromGameMenu instead of m_InitialMenu, and the start popups are skipped.
			OnDisplayMenu(ref m_ReturnFromGameMenu);
			m_QueueReturnFromMatch = true;
			m_ShowMasteryOfferAtLevelUp = true;	

			// don't show the new rotation offer
			m_AllowNewRotationOffer = false;
		}
		else
		{
			// if the controls changed, disable the rotation offer
			bool controlsChanged = CheckControlsChange();
			if(!controlsChanged)
			{
				m_AllowNewRotationOffer = false;
			}

			// since an app will generally close, we won't have to worry about a delayed Level Up offer from last session
			// afterwards, we give credit for the level up either here (if showing the level up panel right away) or after the fact
			m_ShowMasteryOfferAtLevelUp = false;

			// start on a specific menu?
			if(m_InitialMenu != Menu.None)
			{
				OnDisplayMenu(ref m_InitialMenu);
			}

			if(controlsChanged)
			{
				// if the primary controls changed, will have to show a post-login panel. handle it
				ShowControlsChange();
			}
			else if(!m_AllowNewRotationOffer)
			{
				// Reached only when the controls did not change, which has already cleared
				// m_AllowNewRotationOffer. The news, inbox and daily checks run on this path.
				ShowNewsMenuIfNeeded();
				if(m_ShowInboxAtStart == ShowAtStart.ALWAYS)
				{
					ShowInboxMenu();
				}
				else if(m_ShowInboxAtStart == ShowAtStart.IF_NEW)
				{
					ShowInboxMenuIfNotEmpty();
				}

				ShowDailyMenuIfNeeded();
			}
		}

		Messenger.BroadcastToAllListeners("StartMusic");
	}
	
	public void OnEnable()
	{
		// Every listener registered here has a matching RemoveListener in OnDisable. Keep the two
		// lists paired.
		Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnUserRecordLoaded);
		Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnUserRecordLoaded);
		
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger.AddListener(gameObject, "DismissAllMessageBoxes", OnDismissAllMessageBoxesHandler);
		Messenger<MainMenuManager.Menu>.AddListener(gameObject, MsgKeys.DisplayMenu, OnDisplayMenu);
		Messenger<MainMenuManager.Menu>.AddListener(gameObject, MsgKeys.CreateMenu, OnCreateMenu);
		Messenger.AddListener(gameObject, "DisplayEndorsementRequest", OnDisplayEndorsementRequest);
		Messenger.AddListener(gameObject, "DisplayIgcRequest", OnDisplayIgcRequest);
		Messenger.AddListener(gameObject, "DisplayFriendInvite", OnDisplayFriendInvite);		
		Messenger<string>.AddListener(gameObject, "RequestFriendGift", OnRequestFriendGift);
		Messenger<string>.AddListener(gameObject, "RequestFriendEndorsement", OnRequestFriendEndorsement);

		Messenger.AddListener(gameObject, MsgKeys.OpenInbox, ShowInboxMenu);	
		Messenger.AddListener(gameObject, MsgKeys.CloseInbox, HideInboxMenu);				

		Messenger<int>.AddListener(gameObject, MsgKeys.OpenSendRequestMenu, OnOpenSendRequestMenu);

		Messenger.AddListener(gameObject, "OnLeaverShow", ShowLeaverMenu);
		Messenger<bool>.AddListener(gameObject, "OnLeaverHide", HideLeaverMenu);

		Messenger.AddListener(gameObject, "ShowComboPackSplash", ShowSplashForNonPremium);
		Messenger.AddListener(gameObject, "HideComboPackSplash", HideSplashForNonPremium);

		Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject,
			"EndAPI:PurchaseResponse", OnMadePurchase);

		Messenger.AddListener(gameObject, "ShowBundlesShopPage", ShowBundlesShopPage);

		Messenger.AddListener(gameObject, "ShowRunesPage", OnShowRunesPage );
		Messenger.AddListener(gameObject, "ShowAvatarSelect", OnShowAvatarSelect );

		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);

		Messenger<bool>.AddListener(gameObject, "IsDialogOpen", OnIsDialogOpen );
		Messenger<bool>.AddListener(gameObject, "IsMPSelectMenuOpen", OnIsMPSelectMenuOpen);

		Messenger<MainMenuManager.Menu, UIPanel>.AddListener(gameObject, "GetPanelFromMainMenu", OnGetPanelFromMainMenu);

		Messenger.AddListener(gameObject, "LobbyReadyPressed", OnReady);
		Messenger.AddListener(gameObject, "LeaveGamePressed", OnLeaveGame);
		Messenger.AddListener(gameObject, "MPModeCancelPressed", SoloOrTeamBox_Cancel);
		Messenger.AddListener(gameObject, "MPModePVPConfirmed", SoloOrTeamBox_JoinPvp);
		Messenger.AddListener(gameObject, "MPModeCOOPConfirmed", ConfirmedTeamWithAICoop);
		Messenger.AddListener(gameObject, "MPModeCOOPTeamOnlyConfirmed", ConfirmedTeamOnlyCoop);
		Messenger.AddListener(gameObject, "CancelJoinGame", OnCancelJoinAGame);
		Messenger.AddListener(gameObject, "CancelPreRoom", OnCancelPreRoom);

		Messenger.AddListener(gameObject, "InboxPressed", ShowInboxMenu);
		Messenger.AddListener(gameObject, "CloseInboxPressed", HideInboxMenu);

		Messenger<int>.AddListener( gameObject, "BringInActPanel", OnBringInActPanel);
		Messenger<int>.AddListener(gameObject, "BringInActDetailsPanel", OnBringInActDetailsPanel);
		Messenger<int>.AddListener(gameObject, "BringInActIntroPanel", OnBringInActIntroPanel);

		Messenger<int, PanelShipThumbnail.Type>.AddListener(gameObject, "MouseOverShip", OnMouseOverShip);
		Messenger<int, int, long>.AddListener( gameObject, "ShowRewardReclaimConfirm", OnShowRewardReclaimConfirm );
		Messenger<int, int>.AddListener( gameObject, "ShowRewardReclaimResult", OnShowRewardReclaimResult );

		Messenger<long, bool, string, string, PlatformExtraInfo.Platform>.AddListener( gameObject, "OnShowChatOptions", OnShowChatOptionsMenu );
		Messenger<int, PurchaseDialogListener.Currency>.AddListener(gameObject, "PurchaseDialog", OnPurchaseDialog);		

		Messenger<string, MonoBehaviour, string, string>.AddListener(gameObject, "MessageBox", OnMessageBox);
		Messenger<string, MonoBehaviour, string, string, string, string>.AddListener(gameObject, "MessageBoxCustom", OnMessageBoxCustom);
		Messenger.AddListener(gameObject, "SpecialsButtonPressed", OnSpecialsButtonPressed);
		Messenger<List<long>, QuavaVoAPIModels.UserRecord, int, int>.AddListener(gameObject, "ShowCollectUnclaimed", OnShowCollectUnclaimed);
		Messenger<int>.AddListener(gameObject, "LoadDragonBucksHalfOffOffer", OnLoadDragonBucksHalfOffOffer);

		Messenger<int, bool, int, MainMenuManager.Menu>.AddListener(gameObject, "DisplayMasteryOffer", OnDisplayMasteryOffer);
	}
	
	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnUserRecordLoaded);
		Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnUserRecordLoaded);
		
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger.RemoveListener(gameObject, "DismissAllMessageBoxes", OnDismissAllMessageBoxesHandler);
		Messenger<MainMenuManager.Menu>.RemoveListener(gameObject, MsgKeys.DisplayMenu, OnDisplayMenu);
		Messenger<MainMenuManager.Menu>.RemoveListener(gameObject, MsgKeys.CreateMenu, OnCreateMenu);
		Messenger.RemoveListener(gameObject, "DisplayEndorsementRequest", OnDisplayEndorsementRequest);
		Messenger.RemoveListener(gameObject, "DisplayIgcRequest", OnDisplayIgcRequest);
		Messenger.RemoveListener(gameObject, "DisplayFriendInvite", OnDisplayFriendInvite);
		Messenger<string>.RemoveListener(gameObject, "RequestFriendGift", OnRequestFriendGift);
		Messenger<string>.RemoveListener(gameObject, "RequestFriendEndorsement", OnRequestFriendEndorsement);

		Messenger.RemoveListener(gameObject, MsgKeys.OpenInbox, ShowInboxMenu);	
		Messenger.RemoveListener(gameObject, MsgKeys.CloseInbox, HideInboxMenu);

		Messenger<int>.RemoveListener(gameObject, MsgKeys.OpenSendRequestMenu, OnOpenSendRequestMenu);

		Messenger.RemoveListener(gameObject, "OnLeaverShow", ShowLeaverMenu);
		Messenger<bool>.RemoveListener(gameObject, "OnLeaverHide", HideLeaverMenu);

		Messenger.RemoveListener(gameObject, "ShowComboPackSplash", ShowSplashForNonPremium);
		Messenger.RemoveListener(gameObject, "HideComboPackSplash", HideSplashForNonPremium);
		
		Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject,
			"EndAPI:PurchaseResponse", OnMadePurchase);

		Messenger.RemoveListener(gameObject, "ShowBundlesShopPage", ShowBundlesShopPage);

		Messenger.RemoveListener(gameObject, "ShowRunesPage", OnShowRunesPage );
		Messenger.RemoveListener(gameObject, "ShowAvatarSelect", OnShowAvatarSelect );
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);

		Messenger<bool>.RemoveListener(gameObject, "IsDialogOpen", OnIsDialogOpen );
		Messenger<bool>.RemoveListener(gameObject, "IsMPSelectMenuOpen", OnIsMPSelectMenuOpen);

		Messenger<MainMenuManager.Menu, UIPanel>.RemoveListener(gameObject, "GetPanelFromMainMenu", OnGetPanelFromMainMenu);		

		Messenger.RemoveListener(gameObject, "LobbyReadyPressed", OnReady);
		Messenger.RemoveListener(gameObject, "LeaveGamePressed", OnLeaveGame);
		Messenger.RemoveListener(gameObject, "MPModeCancelPressed", SoloOrTeamBox_Cancel);
		Messenger.RemoveListener(gameObject, "MPModePVPConfirmed", SoloOrTeamBox_JoinPvp);
		Messenger.RemoveListener(gameObject, "MPModeCOOPConfirmed", ConfirmedTeamWithAICoop);
		Messenger.RemoveListener(gameObject, "MPModeCOOPTeamOnlyConfirmed", ConfirmedTeamOnlyCoop);
		Messenger.RemoveListener(gameObject, "CancelJoinGame", OnCancelJoinAGame);
		Messenger.RemoveListener(gameObject, "CancelPreRoom", OnCancelPreRoom);

		Messenger.RemoveListener(gameObject, "InboxPressed", ShowInboxMenu);
		Messenger.RemoveListener(gameObject, "CloseInboxPressed", HideInboxMenu);

		Messenger<int>.RemoveListener( gameObject, "BringInActPanel", OnBringInActPanel);
		Messenger<int>.RemoveListener( gameObject, "BringInActDetailsPanel", OnBringInActDetailsPanel);
		Messenger<int>.RemoveListener(gameObject, "BringInActIntroPanel", OnBringInActIntroPanel);		

		Messenger<int, PanelShipThumbnail.Type>.RemoveListener(gameObject, "MouseOverShip", OnMouseOverShip);
		Messenger<int, int, long>.RemoveListener( gameObject, "ShowRewardReclaimConfirm", OnShowRewardReclaimConfirm );
		Messenger<int, int>.RemoveListener( gameObject, "ShowRewardReclaimResult", OnShowRewardReclaimResult );

		Messenger<long, bool, string, string, PlatformExtraInfo.Platform>.RemoveListener( gameObject, "OnShowChatOptions", OnShowChatOptionsMenu );
		Messenger<int, PurchaseDialogListener.Currency>.RemoveListener(gameObject, "PurchaseDialog", OnPurchaseDialog);
		
		Messenger<string, MonoBehaviour, string, string>.RemoveListener(gameObject, "MessageBox", OnMessageBox);
		Messenger<string, MonoBehaviour, string, string, string, string>.RemoveListener(gameObject, "MessageBoxCustom", OnMessageBoxCustom);
		Messenger.RemoveListener(gameObject, "SpecialsButtonPressed", OnSpecialsButtonPressed);
		Messenger<List<long>, QuavaVoAPIModels.UserRecord, int, int>.RemoveListener(gameObject, "ShowCollectUnclaimed", OnShowCollectUnclaimed);
		Messenger<int>.RemoveListener(gameObject, "LoadDragonBucksHalfOffOffer", OnLoadDragonBucksHalfOffOffer);

		Messenger<int, bool, int, MainMenuManager.Menu>.RemoveListener(gameObject, "DisplayMasteryOffer", OnDisplayMasteryOffer);
	}
	
	void OnApplicationPause(bool paused)
	{
		if(paused == false)
		{
			if(m_ShowMenusOnUnpause)
			{
				ShowNewsMenuIfNeeded();				// does inbox too
				ShowDailyMenuIfNeeded();
			}
		}
	}

	/// <summary>
	/// Runs on the first load and on later refreshes. The popup-director part runs only when this
	/// instance had no record before the fetch, which is once per scene load. The text fields and
	/// the last known level refresh every time.
	/// </summary>
	protected void OnUserRecordLoaded()
	{
		bool lookup = m_CurrentUserRecord == null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref m_CurrentUserRecord);
		if (m_CurrentUserRecord == null)
		{
			Debug.LogWarning("User record not found");	
		}
		
		UpdateTextFields();

		if(m_CurrentUserRecord != null && lookup)
		{
			PopupDirector.DirectorParameters directParams = new PopupDirector.DirectorParameters();

			// determine whether or not the users have done their tutorials
			bool playedBasic = PlayerHasPlayedBasicTutorial();
			bool passedAdv = PlayerHasPassedAdvTutorial();

			// determine whether show the diagonal based on server-time
			bool showDailyMinigame = QuavaVoAPIUtilities.CanUserPlayDailyMinigame(m_CurrentUserRecord);

			// These are read before m_FirstTimeThisSession and the m_Had* flags are overwritten
			// below. The director therefore sees the transition, e.g. had = false with has = true
			// right after a tutorial is finished.
			directParams.firstTimeThisSession = m_FirstTimeThisSession;
			directParams.hasPlayedBasicTutorial = playedBasic;
			directParams.hadPlayedBasicTutorial = m_HadPlayedBasicTutorial;
			directParams.hasPassedAdvTutorial = passedAdv;
			directParams.hadPassedAdvTutorial = m_HadPassedAdvTutorial;
			directParams.dailyOfferAvailable = showDailyMinigame;

			m_CheckedDailyGame = true;

			// check for if we leveled up
			directParams.leveledUp = UpdateCommanderLevel();

			// if dev changes allow new rotation offer, check that we haven't returned from a match yet
			directParams.newRotationOffer = m_AllowNewRotationOffer;

			// speical offers
			directParams.specialsAllowed = m_SpecialOffersAllowed;

			// copy the current user record into the direct paraams
			directParams.userRecord = m_CurrentUserRecord;

			// make sure follow-on login handles similarly
			m_HadPlayedBasicTutorial = playedBasic;
			m_HadPassedAdvTutorial = passedAdv;
			// These are static, so a later menu scene in the same session takes the
			// return-from-game path in Start.
			m_FirstTimeThisSession = false;

			Messenger<PopupDirector.DirectorParameters>.BroadcastToAllListeners("OnReturnToMainMenu", ref directParams);
		}
		
		// update before we reorganize everything
		if(m_CurrentUserRecord != null)
		{
			DisplayLevelPrefab.SetLastKnownPlayerLevel(m_CurrentUserRecord.Lvl);
		}
	}

	void BringInEndorsementRequestPanel()
	{
		// bring in the endorsement request panel
		Menu menu = Menu.RequestEndorsement;		
		OnDisplayMenu(ref menu);
	}
	
	void RequestEndorsement()
	{
		OpenSendRequestMenu(174);
	}

	void RequestIgc()
	{
		OpenSendRequestMenu(177);
	}

	void RequestForgeElement()
	{
		OpenSendRequestMenu(4349);
	}

	void RequestFriend()
	{
		OpenSendRequestMenu( 175 );
	}

	void OnDisplayEndorsementRequest()
	{
		// open the request menu
		RequestEndorsement();
	}
	
	void OnDisplayIgcRequest()
	{
		// open the request menu
		RequestIgc();
	}
	
	void OnDisplayFriendInvite()
	{
		// VK and Kongregate invite through the page's JavaScript. Other platforms use the
		// send-request menu, which OpenSendRequestMenu does not show on Kongregate or on
		// standalone clients.
		if(PlatformExtraInfo.IsPlatform(true, 
				new PlatformExtraInfo.Platform[] { PlatformExtraInfo.Platform.VK, PlatformExtraInfo.Platform.KONGREGATE }))
		{
			JavaScriptCommunicator.InviteFriends();
		}
		else
		{
			RequestFriend();
		}
	}

	void OnRequestFriendGift(ref string friendID)
	{
		OpenSendRequestMenu(105);
		Messenger<string>.BroadcastToAllListeners("SetSendRequestTarget", ref friendID);
	}

	void OnRequestFriendEndorsement(ref string friendID)
	{
		OpenSendRequestMenu(174);
		Messenger<string>.BroadcastToAllListeners("SetSendRequestTarget", ref friendID);
	}

	void OnOpenSendRequestMenu(ref int requestType)
	{
		OpenSendRequestMenu(requestType);
	}

	void OnPartyCreate(ref bool partyJoined, ref bool teamLeader)
	{
		// if you are on a team (and teamLeader)
		//   if your old party is still live, then display the team panel
		//   if your old party is not live, display the select menu
		// prompt for a new game
		MainMenuManager.Menu menu = MainMenuManager.Menu.None;
		if(teamLeader)
		{
			if(partyJoined)
			{
				// if your old party is still create, then display the team panel
				menu = MainMenuManager.Menu.None;
			}
		}
		
		Messenger<Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
	}

	void OpenSendRequestMenu(int requestType)
	{
		// disable this menu on standalone clients and excluded platforms
		if(PlatformExtraInfo.IsStandaloneClient() || PlatformExtraInfo.IsPlatform(true,
			new PlatformExtraInfo.Platform[] { PlatformExtraInfo.Platform.KONGREGATE }))
		{
			return;
		}
		
		// show the send request menu
		Menu menu = Menu.SendRequest;
		// The type is broadcast after the menu is displayed, so a send-request panel created by
		// that call is already in the scene.
		OnDisplayMenu(ref menu);
		
		// tell the menu what type of request this is
		Messenger<int>.BroadcastToAllListeners("SetSendRequestType", ref requestType);
	}
	
	void OnReturningFromMatch()
	{
		// after successful battle or adventure, show the surface
		OpenSendRequestMenu(105);
		
		// send the user record over
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("OnReturningFromMatch", ref m_CurrentUserRecord);
	}

	/// <summary>
	/// Steps run in this order: the mission dialog closes, map controls follow the new menu, the
	/// switch shows the panel, and then the entry is tracked. Tracking reads ScenePanel, which can
	/// instantiate the prefab even for menus whose case showed nothing.
	/// </summary>
	void OnDisplayMenu(ref Menu menu)
	{
		PanelEntry panelToOpen = null;
		if(( (int)menu < m_UIPanels.Length ) && (m_UIPanels[ (int)menu ] != null))
		{
			panelToOpen = m_UIPanels[ (int)menu ];
		}

		OnDismissAllMessageBoxes(panelToOpen);

		UpdateMapControls(menu);

		switch( menu )
		{
			case Menu.None: 						HideMenu();							break;
			case Menu.Main: 						ShowMainMenu();						break;
			case Menu.Play:							ShowPlayMenu();						break;
			case Menu.Multiplayer:					ShowMultiplayerMenu();				
													JoinGameBox_Multiplayer();			break;
			case Menu.Singleplayer:					JoinGameBox_SinglePlayer();			break;
			case Menu.PvP:
				SoloOrTeamBox_JoinPvp();			break;
			// Unlike the MPModeCOOPConfirmed message, this joins the queue directly without the
			// pre-room.
			case Menu.Coop:
			SoloOrTeamBox_JoinCoop(NetworkLobbyBase.MatchTypes.COOP_WITH_AI);	break;
			case Menu.TeamCoop:
				SoloOrTeamBox_JoinTeamOnly();		break;
			case Menu.CreateTeam:					break;
			case Menu.Options:						ShowOptionsMenu();					break;
			case Menu.Tech:							ShowTechMenu();						break;
			case Menu.CharacterSelect:				ShowCharacterSelectMenu();			break;
			case Menu.TutorialWelcome:				JoinGameBox_Tutorial();				break;
			case Menu.AdvTutorialWelcome:			JoinGameBox_AdvTutorial();			break;
			case Menu.BasicTutorialComplete:		ShowBasicTutorialCompleteMenu();	break;
			case Menu.Lord:							ShowLordMenu();						break;
			case Menu.Shop:							ShowShopMenu();						break;
			case Menu.Daily:						ShowDailyMenu();					break;
			case Menu.Forge:						ShowForgeMenu();					break;
			case Menu.News:							ShowNewsMenu();						break;
			case Menu.Inbox:						ShowInboxMenu();					break;
			case Menu.AdvTutorialComplete:			ShowAdvTutorialCompleteMenu();		break;
			case Menu.Team:							ShowTeamMenu();						break;
			case Menu.Chat:							ShowChatMenu();						break;
			case Menu.Adventure:					ShowAdventureMenu();				break;
			case Menu.Battle:						ShowBattleMenu();					break;
			case Menu.MissionDialog:				ShowMissionsMenu();					break;
			case Menu.LoadBasicTutorial:			LoadTutorial();						break;
			case Menu.LevelUp:						OnLevelUp();						break;
			case Menu.NonPremiumSaleSplash:			OnShowComboPackOffer();				break;
			case Menu.AvatarsMobile:				OnShowAvatars();					break;
			default:
			{
				if(panelToOpen != null)
				{
					UIPanel panel = panelToOpen.ScenePanel;
					if(null != panel)
					{
						panel.BringIn();
					}
				}
			}
			break;
		}

		if(panelToOpen != null)
		{
			// Only one main panel is open at a time. Opening another one dismisses the previous
			// one, and reopening the same one leaves it up.
			if(panelToOpen.type == PanelEntry.Type.MAIN_PANEL)
			{
				if(m_OpenedMainPanel != null)
				{
					if(panelToOpen.ScenePanel != m_OpenedMainPanel)
					{
						m_OpenedMainPanel.Dismiss();
					}
				}
				m_OpenedMainPanel = panelToOpen.ScenePanel;
			}
			else if(null != panelToOpen.ScenePanel)
			{
				// primary popups are added to the stack (that calls the Dismiss())
				if(!m_OpenedPopups.Contains(panelToOpen.ScenePanel))
				{
					m_OpenedPopups.Push(panelToOpen.ScenePanel);
				}
			}
		}

		MissionManager.MenuVisit(menu);
	}

	void OnLevelUp()
	{
		// check if the panel is already in the scene
		UIPanel panel = SpecificPanel(Menu.LevelUp, false);
		if(panel == null)						// if not there, try to instantiate one
		{
			// LevelUpdated goes only to a panel created by this call.
			panel = SpecificPanel(Menu.LevelUp, true);
			if(null != panel)
			{
				Messenger.Broadcast(panel.gameObject, "LevelUpdated");
			}
		}
	}

	void OnShowComboPackOffer()
	{
		// check the user's data if they are already premium
		bool isPremium = m_CurrentUserRecord == null? true : m_CurrentUserRecord.PremiumUser;

		string message = string.Empty;

		Menu menu = Menu.None;
		if(!isPremium)
		{
			message = "RequestShowSplashForComboPack";
			menu = Menu.NonPremiumSaleSplash;
		}
		else
		{
			// just request stuff from the server
			message = "RequestShowBetaSeasonComboPack";
		}

		// show the menu
		UIPanel panel = SpecificPanel(menu, true);
		if(null != panel)
		{
			Messenger.Broadcast(panel.gameObject, message);
		}
	}

	void OnShowAvatars()
	{
		UIPanel panel = SpecificPanel(Menu.AvatarsMobile, true);
		if((null != panel) && (null != m_PanelManagerMainMenu))
		{
			string message = "ShowAvatars";
			Messenger.Broadcast(panel.gameObject, message);
			panel.BringIn();
		}
	}

	void OnCreateMenu(ref Menu menu)
	{
		SpecificPanel(menu);
	}

	/// <summary>
	/// Stopping the coroutine by name cancels any request still pending. Several calls in one frame
	/// therefore show only the last menu, one frame later.
	/// </summary>
	void Delayed_OnDisplayMenu(MainMenuManager.Menu menu)
	{
		StopCoroutine("Delayed_OnDisplayMenu_Coroutine");
		StartCoroutine("Delayed_OnDisplayMenu_Coroutine", menu);
	}
	
	IEnumerator Delayed_OnDisplayMenu_Coroutine(MainMenuManager.Menu menu)
	{
		yield return null;
		OnDisplayMenu(ref menu);
	}

	/// <summary>
	/// Each call closes only the most recent popup. The main panel is dismissed only when no popup
	/// is on the stack. A completed mission then brings up the mission dialog.
	/// </summary>
	void HideMenu()
	{
		// there is only one scene panel open at a time, but clear out any old popups
		if(m_OpenedPopups.Count > 0 && m_OpenedPopups.Peek() != null)
		{
			UIPanel panel = (UIPanel)m_OpenedPopups.Pop();
			panel.Dismiss();
		}
		else if(m_OpenedMainPanel != null)
		{
			m_OpenedMainPanel.Dismiss();
			m_OpenedMainPanel = null;
		}
		else
		{
			// o.w. no opened panels
		}

		BlurBackground(false);

		if(MissionManager.IsMissionComplete())
		{
			ShowMissionsMenu();
		}
	}

	void ShowPlayMenu()
	{
		// don't let the user play while in a lobby
		if(IsInLobby())
		{
			return;
		}

		// The guards run in this order: lobby, team, queue. A party member is sent to the team
		// menu before the queue check is reached.
		if(IsOnTeam())
		{
			ShowTeamMenu();
			return;
		}

		// don't let the user play if they are in queue
		if(IsInQueue())
		{
			return;
		}
		
		// if we were trying to get into a game, cancel out
		Messenger.BroadcastToAllListeners(MsgKeys.RequestDisconnectFromLobby);

		// show the panel
		if(null != m_PanelManagerMainMenu)
		{
			// back out of whatever menu is open
			m_PanelManagerMainMenu.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);

			// first check if there are seen surfaces
			UIPanel powerHeadsUp = SpecificPanel(Menu.PowerHeadsUp, true);
			UIPanel playPanel = SpecificPanel(Menu.Play, true);
			// Whenever a PowerHeadsUp entry resolves to a panel, it wins over Play, and the play
			// tab is not selected. PowerHeadsUp_Continue brings in Play and its tab.
			if(powerHeadsUp != null)
			{
				// show the power seen surface
				m_PanelManagerMainMenu.BringIn(powerHeadsUp, UIPanelManager.MENU_DIRECTION.Forwards);
			}
			else if(playPanel != null)
			{
				// o.w. show the default play menu
				m_PanelManagerMainMenu.BringIn(playPanel, UIPanelManager.MENU_DIRECTION.Forwards);
				SetTabActive(m_MenuTabs.m_PlayMenuTab, true);
			}			
		}
	}

	void PowerHeadsUp_Continue()
	{
		// show the panel
		if(null != m_PanelManagerMainMenu)
		{
			// back out of whatever menu is open
			m_PanelManagerMainMenu.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);

			// clear other tabs
			ClearTabs();			

			// o.w. show the default play menu
			UIPanel playPanel = SpecificPanel(Menu.Play, true);
			if(playPanel != null)
			{
				m_PanelManagerMainMenu.BringIn(playPanel, UIPanelManager.MENU_DIRECTION.Forwards);
				SetTabActive(m_MenuTabs.m_PlayMenuTab, true);
			}			
		}
	}

	void PowerHeadsUp_Supercharge()
	{
		OpenShopMenu();
	}

	void ShowMultiplayerMenu()
	{
		// get whether or not we are connected, if not connected, show an error
		bool isConnected = false;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref isConnected);
		if(isConnected)
		{
			// show the multiplayer menu
			UIPanel multiplayerPanel = SpecificPanel(Menu.Multiplayer, true);
			if(null != m_PanelManagerMainMenu && null != multiplayerPanel)
			{
				m_PanelManagerMainMenu.BringIn(multiplayerPanel, UIPanelManager.MENU_DIRECTION.Forwards);
				SetTabActive(m_MenuTabs.m_PlayMenuTab, true);
			}
		}
		else
		{
			// add the "cannot connect to the server" disclaimer
			MonoBehaviour thisScript = this;
			string acceptFunc = string.Empty;
			string cancelFunc = string.Empty;
			string boxName = "MessageBox_YesNo";
			string customMessage = LocalizationManager.Translate("Error_Thereisnoconnectionwiththeserverrightnow" );
			// The button text is split on '|', in the same order as the "Yes|No" pairs elsewhere.
			// A leading '|' leaves the first label empty.
			string customButtonText = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", 
						ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref customMessage, ref customButtonText );						
		}
	}

	/// <summary>
	/// Closes every stacked popup and the main panel.
	/// </summary>
	void ShowMainMenu()
	{
		// there is only one scene panel open at a time, but clear out any old popups		
		while(m_OpenedPopups.Count > 0)
		{
			// forward main-menu panels to the main-menu backPanel
			UIPanel panel = (UIPanel)m_OpenedPopups.Pop();
			panel.Dismiss();
		}
		
		if(m_OpenedMainPanel != null)
		{
			m_OpenedMainPanel.Dismiss();
			m_OpenedMainPanel = null;
		}
	}

	void ShowOptionsMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Options, true);
		if(panel != null)
		{
			panel.BringIn();
		}
	}
	
	void ShowTechMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Tech, true);

		if(ShowGenericMenu(panel, m_MenuTabs.m_TechMenuTab, true))
		{
			Messenger.BroadcastToAllListeners("AttemptAutoPopulateRuneCombiner");
		}
	}

	void ShowCharacterSelectMenu()
	{
		UIPanel panel = SpecificPanel(Menu.CharacterSelect, true);

		if(ShowGenericMenu(panel, null, true))
		{
		}
	}

	void ShowTutorialWelcomeMenu()
	{
		UIPanel panel = SpecificPanel(Menu.TutorialWelcome, true);

		ShowGenericMenu(panel, null, true);
	}

	void ShowBasicTutorialCompleteMenu()
	{
		UIPanel panel = SpecificPanel(Menu.BasicTutorialComplete, true);

		ShowGenericMenu(panel, null, true);		
	}

	void ShowLordMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Lord, true);

		ShowGenericMenu(panel, m_MenuTabs.m_LordMenuTab, true);
	}

	void ShowShopMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Shop, true);

		ShowGenericMenu(panel, m_MenuTabs.m_ShopMenuTab, true);
	}

	void ShowDailyMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Daily, true);

		ShowGenericMenu(panel, m_MenuTabs.m_DailyMenuTab, true);
	}

	void ShowDailyMenuIfNeeded()
	{
		if(m_ShowDailyAtStart == ShowAtStart.ALWAYS)
		{
			ShowDailyMenuAuto();
		}
		else if(m_ShowDailyAtStart == ShowAtStart.IF_NEW)
		{
			if(PanelDailyCalendar.CanClaimDaily(m_DailyRewardOptionID))			
			{
				ShowDailyMenuAuto();
			}
		}
	}

	// this version waits until other menus are closed
	void ShowDailyMenuAuto()
	{
		// call to see if any other menus are open
		MenuState menuState = MenuState.None;
		Messenger<MenuState>.BroadcastToAllListeners("GetMenuState", ref menuState);
		
		// While another menu is open, this retries through Invoke with no delay, polling until
		// GetMenuState reports None. CancelInvoke comes first so at most one retry is pending and
		// repeated calls don't stack up.
		if(menuState != MenuState.None)
		{
			CancelInvoke("ShowDailyMenuAuto");
			Invoke("ShowDailyMenuAuto", 0.0f);
			return;
		}

		// A negative m_NewsMissionPrereq turns this gate off. Otherwise news and the daily popup
		// both wait for that mission. A gated call just returns and is not retried.
		if(m_NewsMissionPrereq >= 0 && !MissionManager.IsMissionComplete(m_NewsMissionPrereq))
		{
			// not showing due to unserved mission
			return;
		}

		// if there were no popups open, show the daily menu
		ShowDailyMenu();
	}

	void ShowForgeMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Forge, true);

		// tell the forge panel to defer its ui for the alchemist
		ShowGenericMenu(panel, m_MenuTabs.m_ForgeMenuTab, true);

		Messenger.BroadcastToAllListeners("ForgeMenuOpened");		
	}

	void ShowNewsMenuIfNeeded()
	{
		if(m_ShowNewsAtStart == ShowAtStart.ALWAYS)
		{
			ShowNewsMenuAuto();
		}
		else if(m_ShowNewsAtStart == ShowAtStart.IF_NEW)
		{
			int? onlyLogged = 1;
			int? onlyDates = null;
			int skipParse = -1;
			string feature = "unity_featured";
			QuavaVoAPIModels.ResponseDelegate oCallback = OnNewsLoaded;
			Messenger<string , int?, int?, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:GetNewsByCategory", 
				ref feature, ref onlyLogged, ref onlyDates, ref skipParse, ref oCallback);
		}
	}

	void ShowNewsMenuAuto()
	{
		// call to see if any other menus are open
		MenuState menuState = MenuState.None;
		Messenger<MenuState>.BroadcastToAllListeners("GetMenuState", ref menuState);
		
		if(menuState != MenuState.None)
		{
			CancelInvoke("ShowNewsMenuAuto");
			Invoke("ShowNewsMenuAuto", 0.0f);
			return;
		}
		
		if(m_NewsMissionPrereq >= 0 && !MissionManager.IsMissionComplete(m_NewsMissionPrereq))
		{
			// not showing due to unserved mission
			return;
		}
		
		// if there were no popups open, show the news menu
		ShowNewsMenu();
	}

	void ShowNewsMenu()
	{
		// Cancels a pending ShowNewsMenuAuto retry so the panel isn't brought in a second time
		// once the menus close.
		CancelInvoke("ShowNewsMenuAuto");

		// News uses the HomeScreen entry, not the News entry. HideNewsMenu uses the same one.
		UIPanel panel = SpecificPanel(Menu.HomeScreen, true);
		if(null != panel)
		{
			panel.BringIn();
		}

		m_ShowingNews = true;
	}

	void HideNewsMenu()
	{
		UIPanel panel = SpecificPanel(Menu.HomeScreen, true);
		if(null != panel)
		{
			panel.Dismiss();
		}

		m_ShowingNews = false;
	}

	void ShowInboxMenuIfNotEmpty()
	{
		PanelInbox.InboxSizeDelegate oCallback = InboxSizeCallback;
		Messenger<PanelInbox.InboxSizeDelegate>.BroadcastToAllListeners("GetInboxSize", ref oCallback);
	}

	/// <summary>
	/// Called back through GetInboxSize. An empty inbox shows nothing.
	/// </summary>
	void InboxSizeCallback(int size)
	{
		if(size > 0)
		{
			ShowInboxMenu();
		}
	}

	void ShowInboxMenu()
	{
		// Platforms listed in m_ExcludeInboxFor never get the inbox from here, and m_ShowingInbox
		// stays false for them.
		if(m_ExcludeInboxFor != null)
		{
			foreach(PlatformExtraInfo.Platform platform in m_ExcludeInboxFor)
			{
				if(platform == PlatformExtraInfo.GetPlatform())
				{
					return;
				}
			}
		}

		m_ShowingInbox = true;
		UIPanel panel = SpecificPanel(Menu.Inbox, true);
		if(null != panel)
		{
			panel.BringIn();
		}

		if(null != m_MenuTabs.m_InboxMenuTab)
		{
			// Only the inbox tab's Value is set; the other tabs are left as they are, unlike
			// SetTabActive.
			m_MenuTabs.m_InboxMenuTab.Value = true;
		}

		return;
	}

	void HideInboxMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Inbox, true);
		if(null != panel)
		{
			panel.Dismiss();
		}

		if(null != m_MenuTabs.m_InboxMenuTab)
		{
			m_MenuTabs.m_InboxMenuTab.Value = false;
		}
		
		m_ShowingInbox = false;
	}

	void ShowControlsChange()
	{
		// call to see if any other menus are open
		MenuState menuState = MenuState.None;
		Messenger<MenuState>.BroadcastToAllListeners("GetMenuState", ref menuState);
		
		if(menuState != MenuState.None)
		{
			CancelInvoke("ShowControlsChange");
			Invoke("ShowControlsChange", 0.0f);
			return;
		}

		MonoBehaviour thisScript = this;
		// The controls box calls these two methods back by name on this script.
		string acceptFunc = "OnControlsChangeNew";
		string cancelFunc = "OnControlsChangeLegacy";
		string boxName = "MessageBox_Controls";
		Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox", 
					ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc );						
	}

	/// <summary>
	/// Both choices save the setting immediately and confirm with the same box, which has no
	/// callbacks.
	/// </summary>
	void OnControlsChangeNew()
	{
		GlobalSettings.SetClickToMove(true);
		GlobalSettings.Save();

		// show a message box that re-assures them they can always change back
		ShowMessageBox(string.Empty, string.Empty, "You can always change your controls from the options menu", LocalizationManager.Translate("UImainmenuassets_OK"));
	}

	void OnControlsChangeLegacy()
	{
		GlobalSettings.SetClickToMove(false);
		GlobalSettings.Save();

		// show a message box that re-assures them they can always change back
		ShowMessageBox(string.Empty, string.Empty, "You can always change your controls from the options menu", LocalizationManager.Translate("UImainmenuassets_OK"));
	}

	void OnBringInActPanel(ref int act)
	{
		MainMenuManager.Menu menu = Menu.Act;
		// As in the similar handlers below, only a panel instantiated by this call is sent the
		// message. If the panel already exists, nothing happens here.
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				Messenger<int>.Broadcast(panel.gameObject, "BringInActPanel", ref act);
			}
		}
	}
	
	void OnBringInActDetailsPanel(ref int act)
	{
		MainMenuManager.Menu menu = Menu.ActDetails;
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				Messenger<int>.Broadcast(panel.gameObject, "BringInActDetailsPanel", ref act);
			}
		}
	}
	
	void OnBringInActIntroPanel(ref int act)
	{
		MainMenuManager.Menu menu = Menu.ActIntro;
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				Messenger<int>.Broadcast(panel.gameObject, "BringInActIntroPanel", ref act);
			}
		}
	}

	void ShowAdvTutorialCompleteMenu()
	{
		UIPanel panel = SpecificPanel(Menu.AdvTutorialComplete, true);
		ShowGenericMenu(panel, null, true);
	}

	void ShowTeamMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Team, true);

		ShowGenericMenu(panel, m_MenuTabs.m_TeamMenuTab, true);		
	}

	void ShowChatMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Chat, true);

		ShowGenericMenu(panel, m_MenuTabs.m_ChatMenuTab, true);		
	}

	void ShowAdventureMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Adventure, true);

		ShowGenericMenu(panel, null, true);		
	}

	void ShowBattleMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Battle, true);
		
		ShowGenericMenu(panel, null, true);		
	}

	void ShowMissionsMenu()
	{
		// Any pending retry is cleared first. The Invoke below queues a new one while another menu
		// is open, so this polls until the menus close.
		CancelInvoke("ShowMissionsMenu");
		// see if we are showing something right now
		MenuState menuState = MenuState.None;

		// call to see if any other menus are open
		Messenger<MenuState>.BroadcastToAllListeners("GetMenuState", ref menuState);
		if(menuState != MenuState.None)
		{
			Invoke("ShowMissionsMenu", 0.0f);
			return;
		}

		UIPanel panel = SpecificPanel( Menu.MissionDialog, true );
		if(null != panel)
		{
			panel.BringIn();
		}
	}

	// primary menus are not pushed through the m_UIPanels array
	protected bool ShowGenericMenu(UIPanel menu, UIPanelTab tab, bool blurBackground)
	{
		// check the validity of the pointers
		if(null != m_PanelManagerMainMenu && null != tab)
		{
			// if we have a valid panel, show
			if(null != menu)
			{
				// With a tab, the panel goes through the main-menu panel manager and replaces its
				// current panel. In that branch a null panel dismisses the current one, and the
				// method returns false.
				m_PanelManagerMainMenu.BringIn(menu, UIPanelManager.MENU_DIRECTION.Forwards);
				SetTabActive(tab, true);
				BlurBackground(blurBackground);
				return true;
			}
			else
			{
				// if we have a null panel, back out of whatever menu is open
				m_PanelManagerMainMenu.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
				SetTabActive(tab, false);
			}
		}
		else if(menu != null)				// no radio menus
		{
			// Without a tab or a manager, the panel comes in on its own next to whatever the
			// manager shows, and no tab changes. The method returns true only when a panel was
			// brought in.
			menu.BringIn();
			BlurBackground(blurBackground);
			return true;
		}

		// meaning wasn't a valid thing to display
		return false;
	}

	/// <summary>
	/// Makes tab the only selected tab in m_MenuTabArray, setting panelShowingAtStart, defaultValue
	/// and Value alike. Each property is written only when it differs. A null tab changes nothing.
	/// </summary>
	protected void SetTabActive(UIPanelTab tab, bool active)
	{
		if(null != tab)
		{

			foreach(UIPanelTab tt in m_MenuTabArray)
			{
				if(null == tt)
				{
					continue;
				}

				bool targTabValue = tt == tab;
				// this should be set correctly to start with
				if(tt.panelShowingAtStart != targTabValue)
				{
					tt.panelShowingAtStart = targTabValue;
				}

				if(tt.defaultValue != targTabValue)
				{
					tt.defaultValue = targTabValue;
				}
				if(tt.Value != targTabValue )
				{
					tt.Value = targTabValue;
				}
			}
		}
	}

	protected void ClearTabs()
	{
		foreach(UIPanelTab tt in m_MenuTabArray)
		{
			if(null == tt)
			{
				continue;
			}
			
			// this should be set correctly to start with
			if(tt.panelShowingAtStart)
			{
				tt.panelShowingAtStart = false;
			}
			
			if(tt.defaultValue)
			{
				tt.defaultValue = false;
			}

			if(tt.Value)
			{
				tt.Value = false;
			}
		}
	}

	protected bool IsOnTeam()
	{
		bool isOnTeam = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInParty", ref isOnTeam);

		return isOnTeam;
	}

	protected bool IsInLobby()
	{
		bool isInLobby = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);

		return isInLobby;
	}

	protected bool IsInQueue()
	{
		bool isInQueue = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInQueue", ref isInQueue);
		
		return isInQueue;
	}

	/// <summary>
	/// Either of the two options counts as having played.
	/// </summary>
	protected bool PlayerHasPlayedBasicTutorial()
	{
		// have to wait until everything has been set in the "getUserInfo" callback
		return PlayerHasOption(172, true) || PlayerHasOption(94, true);
	}
	
	protected bool PlayerHasPassedBasicTutorial()
	{
		// have to wait until everything has been set in the "getUserInfo" callback
		return PlayerHasOption(94, true);
	}

	protected bool PlayerHasPassedAdvTutorial()
	{
		// have to wait until everything has been set in the "getUserInfo" callback
		return PlayerHasOption(173, true);
	}
	
	/// <summary>
	/// Until the user record loads, the default is returned. The tutorial checks pass true, so
	/// tutorials count as done until then.
	/// </summary>
	protected bool PlayerHasOption(int optionID, bool defaultIfNotLoaded)
	{
		if(m_CurrentUserRecord != null)
		{
			return QuavaVoAPIUtilities.GetHasOption(optionID);
		}
		else
		{
			return defaultIfNotLoaded;
		}
	}

	void OnDismissAllMessageBoxesHandler()
	{
		OnDismissAllMessageBoxes(null);
	}

	void OnDismissAllMessageBoxes(PanelEntry panelToOpen = null)
	{
		HideMissionMenu();
	}

	void UpdateMapControls(Menu menu)
	{
		// Map controls are enabled only when Menu.None is requested.
		bool enabled = menu == MainMenuManager.Menu.None;
		Messenger<bool>.BroadcastToAllListeners("MapControlsEnabled", ref enabled);
	}

	void OnTechMenu()
	{
		Menu menu = Menu.Tech;
		OnDisplayMenu(ref menu);
	}

	void OnJoinAGame()
	{
		Menu menu = Menu.Play;
		OnDisplayMenu(ref menu);
	}

	void SelectFavoritesInPVPMenu()
	{
		// First, we get the favorited optionID. Next, we find out which index in favorite selection buttons has that optionID
		// Then, we select that button.
		int gotFavoriteWeapon = -1;
		int gotFavoriteDragon = -1;
		Messenger<int, int>.BroadcastToAllListeners("EndAPI:GetFavoriteOptions", ref gotFavoriteWeapon, ref gotFavoriteDragon);

		// -1 means no favorite. The option ID is mapped to a lobby button index before it is
		// applied.
		if(gotFavoriteDragon != -1)
		{
			int rightDragonButand = -1;
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref gotFavoriteDragon, ref rightDragonButand);
			Messenger<int>.BroadcastToAllListeners("SetLobbyShipType", ref rightDragonButand);
		}
		if(gotFavoriteWeapon != -1)
		{
			int rightWeaponButand = -1;
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref gotFavoriteWeapon, ref rightWeaponButand);
			Messenger<int>.BroadcastToAllListeners("SetLobbyWeaponType", ref rightWeaponButand);
		}
	}

	void OnJoinedLobbyRoom(ref bool Joined)
	{
		if(Joined)
		{
			UIPanel panel = SpecificPanel(Menu.LobbyTeamFriendly, true);
			if(panel != null)
			{
				panel.BringIn();
			}

			panel = SpecificPanel(Menu.LobbyTeamEnemy, true);
			if(panel != null)
			{
				panel.BringIn();
			}

			panel = SpecificPanel(Menu.LobbyClock, true);
			if(panel != null)
			{
				panel.BringIn();
			}
		}
		else
		{
			// Leaving the lobby clears the tutorial flag and the adventure map selection so they
			// don't carry into the next join. Main is then shown a frame later through
			// Delayed_OnDisplayMenu.
			TutorialManager.SetTutorialActive(false, TutorialManager.Type.NOT_SET);
			GlobalSettings.sAdventureMapName = string.Empty;
			GlobalSettings.sSubMapName = string.Empty;
			GlobalSettings.sAdventureRequiredOptions = null;
			BlurBackground(false);

			// show the main menu
			Delayed_OnDisplayMenu(Menu.Main);
		}

		if(m_OptionsButton != null)
		{
			// Joined is passed straight through, so the options button's visibility follows the
			// lobby state.
			Utilities.HideAllRecursively(m_OptionsButton, Joined);
		}
	}

	void JoinGameBox_Battle()
	{
		Menu menu = MainMenuManager.Menu.Battle;
		OnDisplayMenu(ref menu);
	}
	void JoinGameBox_Multiplayer()
	{
		// SelectFavoritesInPVPMenu is invoked by name one second later, so renaming it breaks this
		// silently.
		Invoke("SelectFavoritesInPVPMenu", 1.0f);
	}

	public void JoinGameBox_SinglePlayer()
	{
		// check if we are in a party
		bool isInParty = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInParty", ref isInParty);
		if(isInParty)
		{
			// add the yes-party fifi to disable message
			MonoBehaviour thisScript = this;
			// The accept method is passed by name together with this script. Renaming
			// JoinGameBox_SinglePlayer_NoParty breaks the box without a compile error. The same
			// holds for every accept or cancel name given as a string in this class.
			string acceptFunc = "JoinGameBox_SinglePlayer_NoParty";
			string cancelFunc = string.Empty;
			string boxName = "MessageBox_YesNo";
			string customMessage = LocalizationManager.Translate("Error_IfyoujoinSinglePlayermode");
			string customButtonText = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), LocalizationManager.Translate("UImainmenuassets_No"));
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", 
						ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref customMessage, ref customButtonText );						
		}
		else
		{
			// Clears the tutorial flag so a tutorial type set earlier doesn't carry into this
			// offline match.
			TutorialManager.SetTutorialActive(false, TutorialManager.Type.NOT_SET);
			Messenger.BroadcastToAllListeners(MsgKeys.RequestJoinOfflineQueue);
		}
	}

	void JoinGameBox_Adventure()
	{
		// we can't open the adventure map until the player has a ship && a weapon
		// check if the user has at least one ship with the unlocked bit turned on
		bool hasShipUnlocked = false;
		bool hasWeaponUnlocked = false;

		Dictionary<int, QuavaVoAPIModels.Option> optionTable = null;
		string type = "ship";
		Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref type, ref optionTable);
		foreach(QuavaVoAPIModels.Option ship in optionTable.Values)
		{
			if(ship.UserValues != null && ship.UserValues.Unlocked)
			{
				hasShipUnlocked = true;
				break;
			}
		}

		type = "weapon";
		optionTable = null;
		Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref type, ref optionTable);
		foreach(QuavaVoAPIModels.Option weapon in optionTable.Values)
		{
			if(weapon.UserValues != null && weapon.UserValues.Unlocked)
			{
				hasWeaponUnlocked = true;
				break;
			}
		}
	

		// show a message box that they can't play the adventure mode yet
		if(!hasShipUnlocked || !hasWeaponUnlocked)
		{
			MonoBehaviour thisScript = this;
			// Opens the shop page for whatever is missing; with neither unlocked it opens the
			// dragons page. The single "Shop" label contains no '|'.
			string acceptFunc = hasShipUnlocked ? "JoinGameBox_Adventure_NeedWeapon" : (hasWeaponUnlocked ? "JoinGameBox_Adventure_NeedDragon" : "JoinGameBox_Adventure_NeedBoth");
			string cancelFunc = string.Empty;
			string boxName = "MessageBox_YesNo";
			string customMessage = LocalizationManager.Translate(hasShipUnlocked ? "Error_AdventureNeedWeapon" : (hasWeaponUnlocked ? "Error_AdventureNeedDragon" : "Error_AdventureNeedBoth"));
			string customButtonText = string.Format("{0}", LocalizationManager.Translate("UImainmenuassets_Shop"));
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", 
						ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref customMessage, ref customButtonText );						
		}
		else
		{
			Menu menu = MainMenuManager.Menu.Adventure;
			OnDisplayMenu(ref menu);
		}
	}

	void JoinGameBox_Adventure_NeedWeapon()
	{
		OpenShopMenu_Weapons();
	}

	void JoinGameBox_Adventure_NeedDragon()
	{
		OpenShopMenu_Dragons();
	}

	void JoinGameBox_Adventure_NeedBoth()
	{
		OpenShopMenu_Dragons();
	}

	void JoinGameBox_Tutorial()
	{
		// start the basic tutorial
		LoadTutorial();
	}
	void JoinGameBox_AdvTutorial()
	{
		bool isInParty = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInParty", ref isInParty);
		if(isInParty)
		{
			MonoBehaviour thisScript = this;
			string acceptFunc = "JoinGameBox_AdvTutorial_NoParty";
			string cancelFunc = string.Empty;
			string boxName = "MessageBox_YesNo";
			string customMessage = LocalizationManager.Translate("Error_IfyoubegintheAdvancedTraining");
			string customButtonText = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), LocalizationManager.Translate("UImainmenuassets_No"));
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", 
						ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref customMessage, ref customButtonText );						
		}
		else
		{
			// The only difference from single player is that the ADVANCED tutorial flag is set
			// first.
			TutorialManager.SetTutorialActive(true, TutorialManager.Type.ADVANCED);
			Messenger.BroadcastToAllListeners(MsgKeys.RequestJoinOfflineQueue);
		}
	}

	void JoinGameBox_Cancel()
	{
	}

	void JoinGameBox_SinglePlayer_NoParty()
	{
		// called from the messageBox, leave current party before joining
		Messenger.BroadcastToAllListeners("RequestLeaveParty");
		
		TutorialManager.SetTutorialActive(false, TutorialManager.Type.NOT_SET);
		Messenger.BroadcastToAllListeners(MsgKeys.RequestJoinOfflineQueue);
	}

	void JoinGameBox_AdvTutorial_NoParty()
	{
		// called from the messageBox, leave current party before joining
		Messenger.BroadcastToAllListeners("RequestLeaveParty");
		
		TutorialManager.SetTutorialActive(true, TutorialManager.Type.ADVANCED);
		Messenger.BroadcastToAllListeners(MsgKeys.RequestJoinOfflineQueue);
	}

	void SoloOrTeamBox_JoinPvp()
	{
		// join pvp mode
		NetworkLobbyBase.MatchTypes type = NetworkLobbyBase.MatchTypes.PVP;
		// PvP and AI co-op from the mode box go through the pre-room. Team-only co-op and the Coop
		// menu entry join the queue directly.
		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners("SetLobbyQueueType", ref type);
		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners(MsgKeys.RequestJoinPreRoom, ref type);
	}

	void ConfirmedTeamWithAICoop()
	{
		NetworkLobbyBase.MatchTypes type = NetworkLobbyBase.MatchTypes.COOP_WITH_AI;
		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners("SetLobbyQueueType", ref type);
		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners(MsgKeys.RequestJoinPreRoom, ref type);
	}

	void ConfirmedTeamOnlyCoop()
	{
		SoloOrTeamBox_JoinCoop(NetworkLobbyBase.MatchTypes.COOP_TEAM_ONLY);
	}

	void SoloOrTeamBox_JoinCoop(NetworkLobbyBase.MatchTypes typeOfCoop)
	{
		// check to see if we are currently viewing the character select menu, if so, dismiss it, as we might need to switch dragons
		UIPanel panel = SpecificPanel(Menu.CharacterSelect, true);
		// The name comparison checks whether character select is the manager's current panel.
		// Fetching with allocate true can instantiate it just for this check.
		if(null != m_PanelManagerMainMenu && 
			null != m_PanelManagerMainMenu.CurrentPanel &&
			null != panel &&
			m_PanelManagerMainMenu.CurrentPanel.name == panel.name)
		{
			m_PanelManagerMainMenu.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
			ClearTabs();
		}

		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners(MsgKeys.RequestJoinQueue, ref typeOfCoop);		
		Messenger.BroadcastToAllListeners("PlayerClosedMPSelectMenu");
	}

	void SoloOrTeamBox_JoinTeamOnly()
	{
		bool isInParty = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInParty", ref isInParty);
		if(!isInParty)
		{
			MonoBehaviour thisScript = this;
			string acceptFunc = string.Empty;
			string cancelFunc = string.Empty;
			string boxName = "MessageBox_YesNo";
			string customMessage = LocalizationManager.Translate("Error_Youneedtocreateateambefore");
			string customButtonText = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", 
						ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref customMessage, ref customButtonText );						
		}
		else
		{
			// check to see if we are currently viewing the multiplayer menu, if so, dismiss it
			UIPanel panel = SpecificPanel(Menu.Multiplayer, true);
			if(null != m_PanelManagerMainMenu && 
				null != m_PanelManagerMainMenu.CurrentPanel &&
				null != panel &&
				m_PanelManagerMainMenu.CurrentPanel.name == panel.name)
			{
				m_PanelManagerMainMenu.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
				ClearTabs();
			}
			
			NetworkLobbyBase.MatchTypes type = NetworkLobbyBase.MatchTypes.COOP_TEAM_ONLY;
			Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners(MsgKeys.RequestJoinQueue, ref type);
			Messenger.BroadcastToAllListeners("PlayerClosedMPSelectMenu");
		}
	}

	void SoloOrTeamBox_Cancel()
	{
		Messenger.BroadcastToAllListeners("RequestLeaveParty");
		Messenger.BroadcastToAllListeners("PlayerClosedMPSelectMenu");
		ShowPlayMenu();
	}

	void LoadTutorial()
	{
		// if we are on a team, leave the team before going to the tutorial
		bool isInParty = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInParty", ref isInParty);
		if(isInParty)
		{
			Messenger.BroadcastToAllListeners("RequestLeaveParty");
		}
		Messenger.BroadcastToAllListeners("LoadTutorial");
	}

	void OnBasicTutorialComplete()
	{

		Menu menu = m_BasicTutorialCompleteMenu;
		OnDisplayMenu(ref menu);
	}

	void OnAdvTutorialComplete()
	{
		OpenShopMenu();
	}

	void OpenShopMenu()
	{
		Menu menu = Menu.Shop;
		OnDisplayMenu(ref menu);
	}

	void OpenShopMenu_Dragons()
	{
		OpenShopMenu();

		string filterType = "Button - Dragons";
		Messenger<string>.BroadcastToAllListeners("ToggleShopPanel", ref filterType);
	}

	void OpenShopMenu_Weapons()
	{
		OpenShopMenu();

		string filterType = "Button - Weapons";
		Messenger<string>.BroadcastToAllListeners("ToggleShopPanel", ref filterType);
	}

	void OpenShopMenu_WarMarks()
	{
		OpenShopMenu();

		string filterType = "Button - War Marks";
		Messenger<string>.BroadcastToAllListeners("ToggleShopPanel", ref filterType);
	}

	void OpenShopMenu_DragonBucks()
	{
		OpenShopMenu();

		string filterType = "Button - Dragonbucks";
		Messenger<string>.BroadcastToAllListeners("ToggleShopPanel", ref filterType);
	}

	void OpenShopMenu_Skins()
	{
		string filterType = "Button - Skins";
		Messenger<string>.BroadcastToAllListeners("ToggleShopPanel", ref filterType);
		Messenger.BroadcastToAllListeners("FilterMine");
	}

	void OpenShopMenu_Avatars()
	{
		OpenShopMenu();

		string filterType = "Button - Avatar";
		Messenger<string>.BroadcastToAllListeners("ToggleShopPanel", ref filterType);
	}

	void OpenShopMenu_Bundles()
	{
		Menu menu = Menu.Bundles;
		OnDisplayMenu(ref menu);
	}

	void OnReady()
	{
		bool ready = true;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetReadyForMatch, ref ready);
	}

	void OnCancelJoinAGame()
	{
		Messenger.BroadcastToAllListeners(MsgKeys.RequestDisconnectFromLobby);

		Menu menu = Menu.Play;
		OnDisplayMenu(ref menu);
	}

	void OnCancelPreRoom()
	{
		Messenger.BroadcastToAllListeners(MsgKeys.RequestLeavePreRoom);
		Messenger.BroadcastToAllListeners(MsgKeys.RequestDisconnectFromLobby);

		Menu menu = Menu.Main;
		OnDisplayMenu(ref menu);
	}

	void OnLeaveGame()
	{
		// might have to play the animation of leaving the match
		if(!OfflineManager.IsOfflineMode())
		{
			// Offline there is no leaver panel and no ban; the disconnect from the lobby happens
			// directly.
			Messenger.BroadcastToAllListeners("OnLeaverShow");
		}
		else
		{
			Messenger.BroadcastToAllListeners(MsgKeys.RequestDisconnectFromLobby);
		}
	}

	void ConfirmOnLeaveGame()
	{
		// The ban is applied only when the user record is loaded. The disconnect below always
		// runs.
		if(m_CurrentUserRecord != null)
		{
			int banType = (int)NetworkLobbyBase.BanReasons.CANCEL_OR_DISCONNECT; // 2
			int banDuration = 5;	// minutes, when changed, change the message too
			string banDescription = "You have been banned for " + banDuration + " minutes for leaving during team setup.";
			
			Messenger<long, int, int, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("EndAPI:BanPlayer", 
			       ref m_CurrentUserRecord.EndAccountID, ref banDuration, ref banType, ref banDescription, ref m_CurrentUserRecord.Platform );
			
			// call the manager to keep that player from matching again
			Messenger<long>.BroadcastToAllListeners("OnBannedPlayer", ref m_CurrentUserRecord.EndAccountID);
		}
		
		Messenger.BroadcastToAllListeners(MsgKeys.RequestDisconnectFromLobby);
	}

	void ShowLeaverMenu()
	{
		UIPanel panel = SpecificPanel(Menu.Leaver, true);
		if(panel != null)
		{
			panel.BringIn();
		}
		else		// if no panel, do default behavior
		{
			// Without a Leaver panel there is no choice to make, so the ban is applied and the
			// disconnect happens at once.
			ConfirmOnLeaveGame();
		}
	}

	void HideLeaverMenu(ref bool didPressBan)
	{
		// The ban is applied only when the leaver panel reports didPressBan. The panel is
		// dismissed either way.
		if( didPressBan )
		{
			ConfirmOnLeaveGame();
		}

		UIPanel panel = SpecificPanel(Menu.Leaver, true);
		if(panel != null)
		{
			panel.Dismiss();
		}		
	}

	void OnMadePurchase(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		// error || not enough money || already purchased
		if(response == QuavaVoAPI.PurchaseResponse.ALREADY_OWNED)
		{
			ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Purchasing_Itemisalreadyowned"), LocalizationManager.Translate("UImainmenuassets_OK"));
		}
		else if(response == QuavaVoAPI.PurchaseResponse.NOT_ENOUGH_CASH)
		{
			ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Purchasing_Youdonthaveenoughmoney"), LocalizationManager.Translate("UImainmenuassets_OK"));
		}
		else if(response == QuavaVoAPI.PurchaseResponse.FAILED || response == QuavaVoAPI.PurchaseResponse.NOT_FOUND)
		{
			// FAILED and NOT_FOUND show the response message as it is, not as a localization key.
			ShowMessageBox(string.Empty, string.Empty, message, LocalizationManager.Translate("UImainmenuassets_OK"));
		}
		else
		{
			// dismiss the confirmation box
			string boxType = "MessageBox_YesNo";
			// Success closes the confirmation box first. The later upsell reuses this same
			// "MessageBox_YesNo" box.
			Messenger<string>.BroadcastToAllListeners("DismissMessageBox", ref boxType);

			// if it was a dragon purchase, show some bundles to help upsell them
			OnPurchaseSuccess(ref optionID, ref response, ref message, ref result);
		}
	}

	void OnPurchaseSuccess(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		// look up the option ID
		QuavaVoAPIModels.Option option = null;
		QuavaVoAPIUtilities.GetOption(optionID, out option);

		// if we just bought a ship, check and see if we have the user has accessories and skins

		if(option != null && option.Type == "ship")
		{
			// check if the user has any alternate skins
			bool hasSkin = false;
			PlayerShipListUI.SShipInfo shipInfo = null;
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromID, ref optionID, ref shipInfo);
			if(shipInfo != null && shipInfo.skinInfo != null)
			{
				foreach(PlayerShipListUI.SSkinInfo skinInfo in shipInfo.skinInfo)
				{
					QuavaVoAPIModels.Option skinOption = null;
					// The bought ship's own option is skipped, and only a visible other skin
					// counts.
					if(skinInfo.optionID != optionID && 
						QuavaVoAPIUtilities.GetOption(skinInfo.optionID, out skinOption))
					{
						if(skinOption.Visible)			// used this to skip the default skin
						{
							hasSkin = true;
							break;
						}
					}
				}
			}

			// check if the user has accessories. if the player doesn't already have one, tell if about the accessories
			string optionType = "avatar";
			Dictionary<int, QuavaVoAPIModels.Option> accessoryTable = null;
			Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref optionType, ref accessoryTable);

			// go through all accessories, if the user has one that is purchased, stop looking
			bool hasAcc = false;
			foreach(QuavaVoAPIModels.Option acc in accessoryTable.Values)
			{
				if(QuavaVoAPIUtilities.GetHasOption(acc.OptionID) && acc.OptionID > 1 && acc.OptionID != 4341)
				{
					hasAcc = true;
					break;
				}
			}

			bool enableForPurchaseNotificationSuggestions = false;
			if(enableForPurchaseNotificationSuggestions)
			{
				if(hasAcc && hasSkin)
				{
					// set the filter to be "My Options", let the caller handle the action
					bool onlySkins = true;
					string acceptFunc = "ShopSkins";
					Messenger<int, bool, string>.BroadcastToAllListeners("PrepareforSpecificParent", ref option.OptionID, ref onlySkins, ref acceptFunc);
					string skinsMessage = LocalizationManager.Translate("Purchasing_Viewskinsforname", null, option.Name);
					StartCoroutine(ShowDragonAccessoryUpsell("OpenShopMenu_Skins", skinsMessage )); // have to prep the accessory panel to show the ship
				}
				else
				{
					// tell them about the availability of accessories
					string customMessage = LocalizationManager.Translate("Purchasing_Viewcustomavatarstoenhance", null, option.Name);
					StartCoroutine(ShowDragonAccessoryUpsell("OpenShopMenu_Avatars", customMessage ));
				}
			}
		}
	}

	void ShowBundlesShopPage()
	{
		OpenShopMenu_Bundles();
	}

	void OnShowRunesPage()
	{
		ShowTechMenu();
	}

	void OnShowAvatarSelect()
	{
		// switch panels
		PanelLord.m_DisplayTabOnOpen = "avatars";
		Menu menu = Menu.Lord;
		OnDisplayMenu(ref menu);
	}

	void OnOptionUpdate(ref UserOptionUpdateList optionList)
	{
		// see if it involved the favorite or a secondary skin
		bool weaponChanged = false;
		// Only options gained (positive CountDelta) of type ship or weapon update the favorites.
		// If one list holds several of a type, the last one wins. Assumes m_CurrentUserRecord is
		// already loaded.
		foreach(UserOptionUpdate option in optionList.Updates)
		{
			QuavaVoAPIModels.Option optionStruct = null;
			if(	QuavaVoAPIUtilities.GetOption(option.UserOption.OptionID, out optionStruct) &&
				(option.CountDelta > 0))
			{
				if(optionStruct.Type == "ship")
				{
					// assuming dragon favorite corrrect
					weaponChanged = true;
					m_CurrentUserRecord.FavoriteDragonOption = optionStruct.OptionID;
				}
				else if(optionStruct.Type == "weapon")
				{
					// assuming dragon favorite corrrect
					weaponChanged = true;
					m_CurrentUserRecord.FavoriteWeaponOption = optionStruct.OptionID;
				}
			}
		}			
		
		// if weapon/dragon favorite changed, send out the favorite changed messages
		if(weaponChanged)
		{
			// Unset favorites go out as -1, the same "none" value that SelectFavoritesInPVPMenu
			// checks for.
			int favWeapon = m_CurrentUserRecord.FavoriteWeaponOption.HasValue ? m_CurrentUserRecord.FavoriteWeaponOption.Value : -1;
			int favDragon = m_CurrentUserRecord.FavoriteDragonOption.HasValue ? m_CurrentUserRecord.FavoriteDragonOption.Value : -1;
			Messenger<int, int>.BroadcastToAllListeners("EndAPI:FavoriteOptionChanged", ref favWeapon, ref favDragon );
		}
	}

	/// <summary>
	/// Reports true whenever the main-menu panel manager has any current panel.
	/// </summary>
	void OnIsDialogOpen(ref bool dialogOpen)
	{
		// enabled if the dialog is closed
		dialogOpen = ((m_PanelManagerMainMenu != null) && (m_PanelManagerMainMenu.CurrentPanel != null));
	}

	void OnIsMPSelectMenuOpen(ref bool menuOpen)
	{
		menuOpen = false;

		if(null != m_PanelManagerMainMenu && null != m_PanelManagerMainMenu.CurrentPanel)
		{
			// With allocate false, checking whether the menu is open never creates it.
			UIPanel mpMenu = SpecificPanel(Menu.Multiplayer, false);
			if(mpMenu == m_PanelManagerMainMenu.CurrentPanel)
			{
				menuOpen = true;
			}
		}
	}

	// Greater Forge - Used by Alchemist to determine if the Alchemist's panel is open or not
	void OnGetPanelFromMainMenu(ref MainMenuManager.Menu menuType, ref UIPanel panel)
	{
		// Allocate defaults to true, so asking for a panel instantiates it if it doesn't exist
		// yet.
		UIPanel TargetPanel = SpecificPanel(menuType);
		panel = TargetPanel;
	}


	void OnMouseOverShip(ref int optionID, ref PanelShipThumbnail.Type type)
	{
		MainMenuManager.Menu menu = type == PanelShipThumbnail.Type.WEAPON? Menu.WeaponDetailRollover : Menu.ShipDetailRollover;
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				Messenger<int, PanelShipThumbnail.Type>.Broadcast(panel.gameObject, "MouseOverShip", ref optionID, ref type, true);
			}
		}
	}

	void OnShowRewardReclaimConfirm(ref int IgcReward, ref int XpReward, ref long MatchID)
	{
		MainMenuManager.Menu menu = Menu.UseWarmark;
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				Messenger<int, int, long>.Broadcast(panel.gameObject, "ShowRewardReclaimConfirm", ref IgcReward, ref XpReward, ref MatchID, true );
			}
		}		
	}

	void OnShowRewardReclaimResult(ref int IgcReward, ref int XpReward)
	{
		MainMenuManager.Menu menu = Menu.RewardsClaimed;
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{				
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				Messenger<int, int>.Broadcast(panel.gameObject, "ShowRewardReclaimResult", ref IgcReward, ref XpReward, true );
			}
		}				
	}

	void OnShowChatOptionsMenu(ref long endID, ref bool isAdminOrDeveloper, ref string nameToInvite, ref string platformID, ref PlatformExtraInfo.Platform platform)
	{
		MainMenuManager.Menu menu = isAdminOrDeveloper ? Menu.ChatOptionsAdmin : Menu.ChatOptions;
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				Messenger<long, bool, string, string, PlatformExtraInfo.Platform>.Broadcast(panel.gameObject, "OnShowChatOptions", ref endID, ref isAdminOrDeveloper, ref nameToInvite, ref platformID, ref platform, false );
			}
		}
	}

	void OnPurchaseDialog(ref int optionID, ref PurchaseDialogListener.Currency refCurrency)
	{
		// get the generic purchase box
		MainMenuManager.Menu menu = Menu.Purchase;
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				Messenger<int, PurchaseDialogListener.Currency>.Broadcast(panel.gameObject, "PurchaseDialog", 
				                                                          ref optionID, ref refCurrency );
			}
		}
		
	}

	/// <summary>
	/// Scan through the UIPanelArray to see if the name of a scene panel matches one
	/// </summary>
	MainMenuManager.Menu PanelIndexByName(string name)
	{
		for(int i = 0; i < m_UIPanels.Length; ++i)
		{
			if(m_UIPanels[i] != null)
			{
				// The first entry whose scene name, prefab name or label equals name wins. No
				// match gives None, which callers treat as unknown.
				if(	(m_UIPanels[i].scenePanel != null && m_UIPanels[i].scenePanel.name == name) || 
					(m_UIPanels[i].prefabPanel != null && m_UIPanels[i].prefabPanel.name == name) || 
					m_UIPanels[i].label == name
					)
				{
					return (MainMenuManager.Menu)i;
				}
			}
		}
		return Menu.None;
	}

	void OnMessageBox(ref string ID, ref MonoBehaviour Invoker, ref string MethodAccept, ref string MethodCancel)
	{
		// overloaded message box listener
		MainMenuManager.Menu menu = PanelIndexByName(ID);

		if(menu == Menu.None)
		{
			return;
		}

		// The box is sent the message directly only when it is created here. A box already in the
		// scene gets nothing from this method, and an ID that matches no entry is ignored.
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				// Instantiate names the clone "<prefab>(Clone)". Renaming it to ID keeps it
				// matching in PanelIndexByName and in the CurrentPanel.name checks.
				panel.name = ID;
				Messenger<string, MonoBehaviour, string, string>.Broadcast(panel.gameObject, "MessageBox", ref ID, ref Invoker, 
					ref MethodAccept, ref MethodCancel, true);
			}
		}
	}	

	void OnMessageBoxCustom(ref string ID, ref MonoBehaviour Invoker, ref string MethodAccept, ref string MethodCancel, 
		ref string CustomMessage, ref string CustomButtonText)
	{
		// overloaded message box listener
		MainMenuManager.Menu menu = PanelIndexByName(ID);
		
		if(menu == Menu.None)
		{
			return;
		}
		
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				panel.name = ID;
				Messenger<string, MonoBehaviour, string, string, string, string>.Broadcast(panel.gameObject, "MessageBoxCustom", 
					ref ID, ref Invoker, ref MethodAccept, ref MethodCancel, ref CustomMessage, ref CustomButtonText, true);
			}
		}		
	}


	void OnSpecialsButtonPressed()
	{
		bool specialAvailable = false;
		Messenger<bool>.BroadcastToAllListeners("SpecialAvailable", ref specialAvailable);
	}

	void OnShowCollectUnclaimed(ref List<long> matchIDs, ref QuavaVoAPIModels.UserRecord currentUserRecord, ref int potentialXP, ref int potentialIGC)
	{
		// display some menu about misssing stuff
		MainMenuManager.Menu menu = MainMenuManager.Menu.SurfaceCollectUnclaimed;
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				Messenger<List<long>, QuavaVoAPIModels.UserRecord, int, int>.Broadcast(panel.gameObject, "ShowRankUpInfo", 
					                                                                    ref matchIDs, ref currentUserRecord, ref potentialXP, ref potentialIGC, false);
			}
		}
	}

	void OnLoadDragonBucksHalfOffOffer(ref int optionIdOfOffer)
	{
		MainMenuManager.Menu menu = MainMenuManager.Menu.SurfaceDragonBuckSpecial;
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			// The offer is broadcast to all listeners, not just to the panel, and only when this
			// call created the panel.
			panel = SpecificPanel(menu, true);

			if(null != panel)
			{
				Messenger<int>.BroadcastToAllListeners("ShowDragonBucksHalfOffOffer", ref optionIdOfOffer);
			}
		}
	}

	public void OnDisplayMasteryOffer(ref int optionID, ref bool showSpecialOffer, ref int masteryLevel, ref MainMenuManager.Menu menuToDisplay)
	{
		// Unlike the handlers above, this sends the offer to an existing panel as well as to a new
		// one.
		UIPanel panel = SpecificPanel(menuToDisplay, false);
		if(panel == null)
		{
			panel = SpecificPanel(menuToDisplay, true);
		}
		// tell the panel to enable the surface
		if(null != panel)
		{
			Messenger<int, bool, int>.Broadcast(panel.gameObject, "RequestShowMasteryOffer", ref optionID, ref showSpecialOffer, ref masteryLevel, false);
		}	
	}

	void OnNewsLoaded(System.Object response)
	{
		if(response != null)
		{
			QuavaVoAPIModels.NewsList categories = response as QuavaVoAPIModels.NewsList;
			if(categories != null && categories.success)
			{
				// Only the first item's ID is compared with the stored one. The ID is stored
				// straight away, even when ShowNewsMenuAuto only schedules a retry or the mission
				// gate stops it. So the same item won't trigger an automatic showing from here
				// again.
				if(categories.NewsItems.Count > 0)
				{
					// if so, check their unity_featured version against your version
					int newIndex = categories.NewsItems[0].NewsID;
					
					// get the id for the unity version
					if(newIndex != GlobalSettings.GetLastNews())
					{							
						// Always show the news not just first time
						ShowNewsMenuAuto();
						
						GlobalSettings.SetLastNews(newIndex);
					}
				}
			}
		}
	}

	IEnumerator ShowDragonAccessoryUpsell(string acceptFunctionName, string customMessageIn)
	{
		// gives the original panel time to close
		yield return new WaitForSeconds(0.5f);

		// The box requested here is the same MessageBox_YesNo that the purchase flow just
		// dismissed.
		MonoBehaviour thisScript = this;
		string acceptFunc = acceptFunctionName;
		string cancelFunc = string.Empty;
		string boxName = "MessageBox_YesNo";
		string customButtonText = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), 
		                                        LocalizationManager.Translate("UImainmenuassets_No")); 
		string customMessage = customMessageIn;
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", 
					ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref customMessage, ref customButtonText );						
	}

	//============
	// UTILITY
	//============

	/// <summary>
	/// use to update the text fields that are set manually from here
	/// </summary>
	protected void UpdateTextFields()
	{
		if(null != m_CurrentBangField)
		{
			// "N0" groups thousands with no decimals in the current culture, e.g. 1234567 becomes
			// "1,234,567" in en-US.
			m_CurrentBangField.Text = m_CurrentUserRecord != null? 
										m_CurrentUserRecord.IgcBalance.ToString("N0") : string.Empty;
		}

		if(null != m_PlayerNameField)
		{
			m_PlayerNameField.Text = m_CurrentUserRecord != null? m_CurrentUserRecord.Handle : string.Empty;
		}

		if(null != m_FirstWinField)
		{
			// assume the first win is a new day if it was more than 24 hours ago (since daily is every day at midnight)
			m_FirstWinField.Hide(true);
			int firstWin = 57;
			QuavaVoAPIModels.UserOption optionInfo = null;
			Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref firstWin, ref optionInfo);
			if(optionInfo != null)
			{
				// DateObtained's ticks are subtracted from UtcNow's, so the value is read as UTC.
				// Example: obtained 30 hours ago gives TotalDays 1.25 and the field shows.
				// Obtained 20 hours ago, it stays hidden, as it does when the option is missing.
				TimeSpan timeSinceFirstWin = (new TimeSpan(DateTime.UtcNow.Ticks - optionInfo.DateObtained.Ticks));
				if(timeSinceFirstWin.TotalDays > 1.0)
				{
					m_FirstWinField.Hide(false);
				}
			}
		}
	}	

	// when updating the user record, check if the user has leveled up and then 
	// push the appropriate score to the leaderboard
	protected bool UpdateCommanderLevel()
	{
		bool didLevelUp = false;

		// m_LastLevel is static and starts at -1, so the first load in a session only records the
		// level. Example: stored 4 and record 5 gives true plus one feed post; stored 5 and record
		// 5 gives false. m_CurrentUserRecord must not be null.
		if(m_LastLevel > 0 && m_CurrentUserRecord.Lvl > m_LastLevel)
		{
			didLevelUp = true;
			// got a level up!
			string message = string.Format("{0} has leveled up to Commander Rank {1}!", m_CurrentUserRecord.Handle, m_CurrentUserRecord.Lvl);
			JavaScriptCommunicator.PostToFeed(message);
		}

		m_LastLevel = m_CurrentUserRecord.Lvl;

		return didLevelUp;
	}

	protected void CheckActiveMenu()
	{
		// if the user isn't in any menu...
		if(null == m_PanelManager.CurrentPanel && null == m_PanelManagerMainMenu.CurrentPanel && PlayerHasPlayedBasicTutorial())
		{
			// Opens Play only when neither panel manager shows anything and the basic tutorial
			// counts as played. Relies on m_PanelManager being set in Awake.
			OnJoinAGame();
			BlurBackground(false);
		}
	}

	protected void SwitchPanel(UIPanelTab tab)
	{
		if(null != tab)
		{
			if(null != m_PanelManagerMainMenu && null != tab.panel)
			{
				m_PanelManagerMainMenu.BringInImmediate(tab.panel);
				tab.panel.BringIn();
			}
			tab.Value = true;
		}
	}

	protected void BlurBackground(bool blur)
	{
		Messenger<bool>.BroadcastToAllListeners( MsgKeys.BlurMenuBackground, ref blur );
	}

	protected void RequestShowSplashForComboPack()
	{
		// A day number since the century, in local time. On a new day the last-shown marker resets
		// to -1.
		int combosSince = Utilities.GetTimeSinceCentury(System.DateTime.Now).Days;
		if(GlobalSettings.GetLastComboPackDay() != combosSince)
		{
			GlobalSettings.SetLastComboPackDay(combosSince);
			GlobalSettings.SetLastShowedComboPack(-1);
		}

		// if so, show the promo panel and broadcast to the panel not subscribed yet
		Menu menu = Menu.NonPremiumSaleSplash;
		UIPanel panel = SpecificPanel(menu, false);
		if(panel == null)
		{
			panel = SpecificPanel(menu, true);
			if(null != panel)
			{
				Messenger.Broadcast(panel.gameObject, "RequestShowSplashForComboPack");
			}
		}
	}

	/// <summary>
	/// News and inbox are closed only if this class opened them and their start mode isn't NEVER.
	/// </summary>
	protected void ShowSplashForNonPremium()
	{
		// remove the news since we open the promo panel
		if(m_ShowingNews && m_ShowNewsAtStart != ShowAtStart.NEVER)
		{
			HideNewsMenu();
		}

		// remove the inbox since we open the promo panel
		if(m_ShowingInbox && m_ShowInboxAtStart != ShowAtStart.NEVER)
		{
			HideInboxMenu();
		}

		UIPanel panel = SpecificPanel(MainMenuManager.Menu.NonPremiumSaleSplash, true);
		if(null != panel)
		{
			panel.BringIn();
		}
	}

	protected void HideSplashForNonPremium()
	{
		UIPanel panel = SpecificPanel(MainMenuManager.Menu.NonPremiumSaleSplash, true);
		if(null != panel)
		{
			panel.Dismiss();
		}		
	}

	protected void HideMissionMenu()
	{
		UIPanel panel = SpecificPanel(Menu.MissionDialog, true);
		if(null != panel)
		{
			panel.Dismiss();
		}		
	}

	protected bool CheckIfNewRotationAvailable()
	{
		// see if the user is loaded so popups display correctly
		bool userLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref userLoaded);
		if(!userLoaded)
		{
			return false;
		}

		// check the date on the last-login record
		string dateAsString = GlobalSettings.GetLastLoginDate();
		bool newRotationAvailable = false;

		// get the most recent rotation reset time
		DateTime nowTime = DateTime.UtcNow;

		// subtract days from the current time to find the weekday, 0 is sunday -- calc days since monday
		int daysSinceSunday = (int)nowTime.DayOfWeek - 1;
		// Despite its name, this holds days since Monday. DayOfWeek counts Sunday as 0, so Sunday
		// gives -1, which becomes 6.
		if(daysSinceSunday < 0)
		{
			// if it is Sunday, we want to calculate the last day it was Monday
			daysSinceSunday = 7 + daysSinceSunday;
		}
			
		// Before 16:00 UTC on a Monday, the latest rotation is still last week's. Example: Monday
		// 10:00 goes 7 days back; Wednesday 09:00 goes 2 days back, to Monday 16:00.
		if(daysSinceSunday == 0 && nowTime.Hour < 16)
		{
			// if it is monday, but before the rotation hour
			daysSinceSunday += 7;
		}

		
		DateTime mostRecentRotation = nowTime.Date.AddDays(-daysSinceSunday).AddHours(16);	// should be even, but add in case
		DateTime lastLogin;
		// A stored date at or before the latest Monday 16:00 UTC means a rotation has happened
		// since. An unparsable string counts as no rotation; a null one counts as a rotation.
		if(DateTime.TryParse(dateAsString, out lastLogin))
		{
			// if it is greater than or equal to the most recent rotation time, show (since it was the rotation time)
			// subtract from the current time the last time there was a rotation
			if(mostRecentRotation >= lastLogin)
			{
				newRotationAvailable = true;
			}
		}
		
		// if the date isn't in memory, then show it too
		if(dateAsString == null)
		{
			newRotationAvailable = true;
		}
		
		// make sure subsequent logins don't pop up
		GlobalSettings.SetLastLoginDate(DateTime.UtcNow.ToString());

		// The login date was just overwritten with now. If it parses back, another call returns
		// false until the next Monday 16:00 UTC passes.
		return newRotationAvailable;
	}

	protected bool CheckControlsChange()
	{
		return false;
	}

	void ShowMessageBox(string acceptFunc, string cancelFunc, string message, string buttonText)
	{
		MonoBehaviour thisScript = this;
		string boxName = "MessageBox_YesNo";
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", 
		                                                                                         ref boxName, ref thisScript, ref acceptFunc, ref cancelFunc, ref message, ref buttonText );						
	}

}
