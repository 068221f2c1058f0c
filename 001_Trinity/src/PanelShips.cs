/*
 * Drives the lobby ship-selection panel from messenger events. While enabled it keeps lobby,
 * adventure, tutorial, lock and ready flags in private fields, and applies them to the configured
 * GameObject groups, the ready button and the reroll button. Start asks other components for lobby
 * and ready-button state by broadcasting ref arguments that listeners fill in. A two-step
 * instruction sequence (panelStep1, then panelStep2) is tracked in instructionStep and advances as
 * the player joins, picks a ship and readies. ARAM rerolls are counted in aramRerollsRemaining and
 * either sent to the server or applied locally when offline.
 */
using System;
using System.Collections;
using QuavaVo.Localization;
using Math = System.Math;
using Random = System.Random;
using UnityEngine;

public class PanelShips : PanelUtility
{
	public UIPanel panelStep1;
	public UIPanel panelStep2;

	public GameObject[] enableForAdventure;
	public GameObject[] disableForAdventure;
	public GameObject[] enableForTutorial;

	public GameObject[] enableWhenShipLocked;
	public GameObject[] disableWhenShipLocked;

	public GameObject[] enableWhenWeaponLocked;
	public GameObject[] disableWhenWeaponLocked;
	
	public GameObject[] disableOnReady;

	public UIPanelManager[] dismissOnExit;

	public UIButton m_RerollButton;
	public SpriteText m_RerollButtonText;
	/// <summary>
	/// Both this and mapTypeID default to -1, so until a UICurrentMapIDUpdated message arrives they
	/// compare equal. OnLobbyPlayerUpdated then treats the map as ARAM and shows the reroll button
	/// outside adventures and the tutorial.
	/// </summary>
	public int MapIDAram = -1;

	public Color _disabledReadyButtonColor = new Color(0.25f,0.25f,0.25f,1);
	public Color _disabledReadyTextColor = new Color(0.25f, 0.25f, 0.25f, 1);
	/// <summary>
	/// Also used as the reroll text colour in the disabled state, so button and label turn the same
	/// grey.
	/// </summary>
	protected Color disabledRerollButtonColor = new Color(0.25f, 0.25f, 0.25f, 1);
	/// <summary>
	/// Start overwrites this with the reroll button's own colour, so the inspector tint is what
	/// gets restored when rerolling is enabled again.
	/// </summary>
	protected Color enabledRerollButtonColor = new Color(1.0f, 1.0f, 1.0f, 1);
	protected Color enabledRerollButtonTextColor = new Color(0.57f, 1.0f, 0.12f, 1);
	public SpriteText m_RerollRemainingLabel;
	public GameObject m_DragonSelectionInstruction;
	public GameObject m_InviteButton;
	public GameObject m_TeammateDetails;

	public UIPanel m_RestingExplanationPopup;

	/// <summary>
	/// Guards listener registration so repeated OnEnable or OnDisable calls don't add or remove the
	/// handlers twice.
	/// </summary>
	protected bool isEnabled;

	private bool isInLobby;
	/// <summary>
	/// Is 1 after a lobby join that shows panelStep1, 2 after the first ship pick, and 3 after
	/// readying. OnSetLobbyShipType acts only on 1.
	/// </summary>
	private int instructionStep;
	private bool isTutorial;
	private bool isAdventure;
	private bool isShipLocked;
	private bool isWeaponLocked;
	private bool isReady;

	/// <summary>
	/// A value of -1 means no ship selected. OnLobbyPlayerUpdated never writes -1 here, but
	/// OnSetLobbyShipType can.
	/// </summary>
	protected int selectedShipIndex = -1;
	protected int mapTypeID = -1;
	/// <summary>
	/// Starts at 1, and Start pushes this value through OnARAMRerollsRemaining so the label is
	/// filled before any server count arrives.
	/// </summary>
	protected int aramRerollsRemaining = 1;
	public UIButton m_ReadyButton;
	/// <summary>
	/// When true and no ready button is assigned, Start asks listeners for the lobby's ready
	/// button.
	/// </summary>
	public bool m_FindReadyButton;
	protected SpriteText _textReady;
	/// <summary>
	/// Captured from the button in Start, before SetReadyState first greys it out, so un-readying
	/// can restore the original tint.
	/// </summary>
	protected Color _enabledReadyButtonColor;
	protected Color _enabledReadyTextColor;
	
	// -- Methods -------------------------------------------------------

	public override void Start()
	{
		// Both step panels begin hidden. Only OnJoinedLobbyRoom and OnSetLobbyShipType bring them
		// in.
		if (null != panelStep1) { panelStep1.gameObject.SetActive(false); }
		if (null != panelStep2) { panelStep2.gameObject.SetActive(false); }

		// This local shadows the field. The field is only set when OnJoinedLobbyRoom runs.
		bool isInLobby = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
		// Covers a lobby that was joined before this panel existed, when the JoinedLobbyRoom
		// message would not have reached it.
		if (isInLobby) { OnJoinedLobbyRoom(ref isInLobby); }

		if (null != m_RerollButton)
		{
			enabledRerollButtonColor = m_RerollButton.Color;
		}

		OnARAMRerollsRemaining(ref aramRerollsRemaining);

		if (null == m_ReadyButton && m_FindReadyButton)
		{
			// The ref argument lets a listener write its button into m_ReadyButton. If none
			// answers, it stays null and all ready-button styling is skipped.
			Messenger<UIButton>.BroadcastToAllListeners("GetLobbyReadyButton", ref m_ReadyButton);
		}
		if (null != m_ReadyButton)
		{
			// _textReady is only ever set here, from the ready button's children, so it is
			// non-null only when m_ReadyButton is too. SetReadyState relies on this.
			_textReady = m_ReadyButton.GetComponentInChildren<SpriteText>();
			_enabledReadyButtonColor = m_ReadyButton.Color;
			if (null != _textReady)
			{
				_enabledReadyTextColor = _textReady.Color;
			}
		}

		base.Start();
	}

	public override void OnEnable()
	{
		// Each listener added below is removed in OnDisable with the same key and handler. Keep
		// the two lists in step when adding messages.
		if (isEnabled) { return; }
		isEnabled = true;

		Messenger<int>.AddListener(gameObject, MsgKeys.SetLobbyShipType, OnSetLobbyShipType);
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
		Messenger<bool>.AddListener(gameObject, MsgKeys.SetReadyForMatch, OnSetReadyForMatch);
		Messenger.AddListener(gameObject, MsgKeys.JoinedLobbyQueue, OnJoinedLobbyQueue);
		Messenger.AddListener(gameObject, MsgKeys.OpenedSpells, OnOpenedSpells);
		Messenger<NetworkLobby_Client.PlayerInfo>.AddListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);

		//Customization for ARAM
		Messenger<int>.AddListener(gameObject, MsgKeys.UICurrentMapIDUpdated, OnUpdateSelectionStages);

		Messenger<int>.AddListener( gameObject, "ARAMRerollsRemaining", OnARAMRerollsRemaining );
		Messenger.AddListener( gameObject, MsgKeys.RestingOptionFound, OnRestingOptionFound );

		Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
		Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);

		base.OnEnable();
	}

	public override void OnDisable()
	{
		if (!isEnabled) { return; }
		isEnabled = false;

		Messenger<int>.RemoveListener(gameObject, MsgKeys.SetLobbyShipType, OnSetLobbyShipType);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.SetReadyForMatch, OnSetReadyForMatch);
		Messenger.RemoveListener(gameObject, MsgKeys.JoinedLobbyQueue, OnJoinedLobbyQueue);
		Messenger.RemoveListener(gameObject, MsgKeys.OpenedSpells, OnOpenedSpells);
		Messenger<NetworkLobby_Client.PlayerInfo>.RemoveListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);

		//Customization for ARAM
		Messenger<int>.RemoveListener(gameObject, MsgKeys.UICurrentMapIDUpdated, OnUpdateSelectionStages);

		Messenger<int>.RemoveListener( gameObject, "ARAMRerollsRemaining", OnARAMRerollsRemaining );
		Messenger.RemoveListener( gameObject, MsgKeys.RestingOptionFound, OnRestingOptionFound );

		Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
		Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);

		base.OnDisable();
	}

	public override void OnDismissStart(EZTransition EZTFinished)
	{
		// Null entries are skipped. Each remaining panel manager is dismissed at once, before the
		// base dismiss transition starts.
		for (int index = 0; index < dismissOnExit.Length; ++index)
		{
			if (null != dismissOnExit[index]) { dismissOnExit[index].DismissImmediate(); }
		}

		base.OnDismissStart(EZTFinished);
	}
	// -- Notifications -------------------------------------------------

	private void ProcessActiveState()
	{
		// Each flag drives one or two arrays: enable lists get the flag, disable lists get its
		// negation. Null entries are skipped. The tutorial flag has only an enable list.
		for (int index = 0; index < enableForAdventure.Length; ++index)
		{
			if (null != enableForAdventure[index]) { enableForAdventure[index].SetActive(isAdventure); }
		}

		for (int index = 0; index < disableForAdventure.Length; ++index)
		{
			if (null != disableForAdventure[index]) { disableForAdventure[index].SetActive(!isAdventure); }
		}

		for (int index = 0; index < enableWhenShipLocked.Length; ++index)
		{
			if (null != enableWhenShipLocked[index]) { enableWhenShipLocked[index].SetActive(isShipLocked); }
		}

		for (int index = 0; index < disableWhenShipLocked.Length; ++index)
		{
			if (null != disableWhenShipLocked[index]) { disableWhenShipLocked[index].SetActive(!isShipLocked); }
		}

		for (int index = 0; index < enableWhenWeaponLocked.Length; ++index)
		{
			if (null != enableWhenWeaponLocked[index]) { enableWhenWeaponLocked[index].SetActive(isWeaponLocked); }
		}

		for (int index = 0; index < disableWhenWeaponLocked.Length; ++index)
		{
			if (null != disableWhenWeaponLocked[index]) { disableWhenWeaponLocked[index].SetActive(!isWeaponLocked); }
		}

		for (int index = 0; index < enableForTutorial.Length; ++index)
		{
			if (null != enableForTutorial[index]) { enableForTutorial[index].SetActive(isTutorial); }
		}
	}

	private void OnJoinedLobbyRoom(ref bool joinedLobby)
	{
		// Adventure and tutorial state are re-read from global state on every lobby join, not
		// cached from earlier calls.
		isInLobby = joinedLobby;
		isAdventure = !String.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
		isTutorial = TutorialManager.IsTutorialActive();


		// Outside adventures, a successful lobby join reapplies the saved op slots a few frames
		// later through SetUserOps_Delayed.
		if (isInLobby && !isAdventure)
		{
			if (joinedLobby)
			{
				StartCoroutine(SetUserOps_Delayed());
			}
		}

		ProcessActiveState();

		// Without both step panels, instructionStep is never set to 1. This keeps
		// OnSetLobbyShipType from touching the panels, which it does without null checks.
		if (null == panelStep1 || null == panelStep2) { return; }

		if (isInLobby)
		{
			panelStep1.gameObject.SetActive(true);
			panelStep1.BringIn();
			instructionStep = 1;
		}
		else
		{
			panelStep1.gameObject.SetActive(false);
			panelStep2.gameObject.SetActive(false);
		}
	}

	private IEnumerator Delayed_LobbyMessage(string message, int val)
	{
		// Waits one frame before broadcasting. The value passed by ref is the iterator's own copy
		// of val.
		yield return null;
		Messenger<int>.BroadcastToAllListeners(message, ref val);
	}

	private void OnJoinedPreRoom(ref bool joined)
	{
		bool isInParty = false;
		// Defaults to false when no listener answers, so the panel falls back to the solo layout.
		Messenger<bool>.BroadcastToAllListeners("GetIsInParty", ref isInParty);
		SetTeamState(isInParty);

		isAdventure = !String.IsNullOrEmpty(GlobalSettings.sAdventureMapName);

		if (joined)
		{
			int shipIndex = -1;
			// Pulls the ship already chosen in the lobby, and re-sends the last used avatar so the
			// lobby starts from it.
			Messenger<int>.BroadcastToAllListeners("GetLobbyShipType", ref shipIndex);
			selectedShipIndex = shipIndex;
			int prevAvatar = GlobalSettings.GetLastUsedAvatar();
			Messenger<int>.BroadcastToAllListeners("SetLobbyAvatarType", ref prevAvatar);


			if (!isAdventure)
			{
				StartCoroutine(SetUserOps_Delayed());
			}
		}

		// Locks are cleared on every pre-room join and only set again by an adventure's required
		// options below.
		isShipLocked = false;
		isWeaponLocked = false;

		if (isAdventure && GlobalSettings.sAdventureRequiredOptions != null && GlobalSettings.sAdventureRequiredOptions.Length > 0)
		{
			for (int i = 0; i < GlobalSettings.sAdventureRequiredOptions.Length; i++)
			{
				// Reset to 0 for each option. If no listener maps the option ID, index 0 is what
				// gets sent.
				int index = 0;
				QuavaVoAPIModels.Option option;
				// Options that fail to resolve are skipped, as are types other than "ship" and
				// "weapon".
				if (QuavaVoAPIUtilities.GetOption(GlobalSettings.sAdventureRequiredOptions[i], out option, Locale.xx))
				{
					if (option.Type == "ship")
					{
						isShipLocked = true;
						Messenger <int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref option.OptionID, ref index);
						// The ship change goes out a frame later. When it arrives, this panel's
						// own OnSetLobbyShipType also receives it.
						StartCoroutine(Delayed_LobbyMessage("SetLobbyShipType", index));
					}
					else if (option.Type == "weapon")
					{
						isWeaponLocked = true;
						Messenger <int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref option.OptionID, ref index);
						StartCoroutine(Delayed_LobbyMessage("SetLobbyWeaponType", index));
					}
				}
			}
		}
		// Every pre-room join clears the ready state, then reapplies all visibility groups with
		// the new lock flags.
		SetReadyState(false);
		ProcessActiveState();
	}

	private void OnSetLobbyShipType(ref int shipType)
	{
		// Stored as received, including -1.
		selectedShipIndex = shipType;

		// Special processing when they initially select a dragon
		if (instructionStep == 1)
		{
			// Runs only on the first selection after a lobby join, because instructionStep moves
			// to 2 immediately.
			panelStep1.Dismiss();
			panelStep2.gameObject.SetActive(true);
			panelStep2.BringIn();
			instructionStep = 2;
		}

		// The dragon instruction is hidden on a real selection but not shown again when the
		// selection returns to -1.
		if (shipType != -1 && m_DragonSelectionInstruction != null)
		{
			m_DragonSelectionInstruction.SetActive(false);
		}
	}

	private void OnSetReadyForMatch(ref bool ready)
	{
		// Readying dismisses step 2 whatever the current step is. Un-readying only updates the
		// button and groups.
		if (ready && (null != panelStep2))
		{
			panelStep2.Dismiss();
			instructionStep = 3;
		}
		SetReadyState(ready);
	}

	private void SetReadyState(bool ready)
	{
		isReady = ready;
		if (null != m_ReadyButton)
		{
			// The ready button is disabled while ready. Both colours are chosen from that enabled
			// state and are only written when they differ.
			m_ReadyButton.controlIsEnabled = !isReady;
			Color color = m_ReadyButton.controlIsEnabled ? _enabledReadyButtonColor : _disabledReadyButtonColor;
			if (m_ReadyButton.Color != color)
			{
				m_ReadyButton.Color = color;
			}
		}
		if (null != _textReady)
		{
			Color color = m_ReadyButton.controlIsEnabled ? _enabledReadyTextColor : _disabledReadyTextColor;
			if (_textReady.Color != color)
			{
				_textReady.Color = color;
			}
		}

		// Objects in disableOnReady are hidden while ready and shown again when ready is cleared.
		for (int index = 0; index < disableOnReady.Length; ++index)
		{
			if (null != disableOnReady[index]) { disableOnReady[index].SetActive(!isReady); }
		}
	}

	public void OnJoinedLobbyQueue()
	{
	}

	private void OnOpenedSpells()
	{
		StartCoroutine(SetUserOps_Delayed());
	}

	public void OnLobbyPlayerUpdated(ref NetworkLobby_Client.PlayerInfo info)
	{
		// A -1 in an update doesn't clear the stored selection.
		if (info.SelectedShip != -1)
		{
			selectedShipIndex = info.SelectedShip;
		}

		if (info.IsLocalPlayer)
		{
			bool isAdventureMap = !(String.IsNullOrEmpty(GlobalSettings.sAdventureMapName));
			if (null != m_RerollButton)
			{
				// Example: a non-adventure, non-tutorial match where mapTypeID equals MapIDAram
				// shows the button. Any other map ID hides it.
				if(isAdventureMap || isTutorial || mapTypeID != MapIDAram)
				{
					// Disabled if in an adventure, in the tutorial, or in any map that isn't ARAM.
					m_RerollButton.gameObject.SetActive(false);
				}
				else
				{
					m_RerollButton.gameObject.SetActive(true);
				}
			}
			// Enabled only while the local player is not ready and rerolls remain. For example,
			// Ready false with 1 left enables it, and Ready true disables it.
			this.SetRerollEnabled(!info.Ready && aramRerollsRemaining > 0);
		}
	}

	public void SetRerollEnabled(bool enabled) {
		Color color = enabled ? enabledRerollButtonColor : disabledRerollButtonColor;
		Color textColor = enabled ? enabledRerollButtonTextColor : disabledRerollButtonColor;

		if (null != m_RerollButton)
		{
			// Only the button's input state is toggled. The text gets just a colour change.
			m_RerollButton.controlIsEnabled = enabled;
			if (m_RerollButton.Color != color)
			{
				m_RerollButton.Color = color;
			}
		}
		if (null != m_RerollButtonText)
		{
			if (m_RerollButtonText.Color != textColor)
			{
				m_RerollButtonText.Color = textColor;
			}
		}
	}

	private void OnUpdateSelectionStages(ref int mapIDUpdate) {
		// Stored so OnLobbyPlayerUpdated can decide reroll visibility later. The lock flag set
		// here only reaches the lock groups on the next ProcessActiveState call.
		mapTypeID = mapIDUpdate;
		if (mapIDUpdate == MapIDAram) {
			isShipLocked = true;
			//If we're in ARAM mode, enable the Reroll button
			if (null != m_RerollButton)
			{
				m_RerollButton.gameObject.SetActive(true);
			}
		} else {
			isShipLocked = false;
			//...If we're not, disable the reroll button.
			if (null != m_RerollButton)
			{
				m_RerollButton.gameObject.SetActive(false);
			}
		}
	}
	
	private void OnARAMRerollsRemaining(ref int rerollsRemaining) {
		if ( null != m_RerollRemainingLabel ) {
			// The count is handed to the localized "UIMainMenuAssets_RerollsRemaining" string as
			// its argument.
			m_RerollRemainingLabel.Text = LocalizationManager.Translate( "UIMainMenuAssets_RerollsRemaining", null, rerollsRemaining );
		}
		aramRerollsRemaining = rerollsRemaining;
		// Reaching zero disables rerolling here. A count above zero doesn't re-enable it; that
		// happens in OnLobbyPlayerUpdated.
		if ( aramRerollsRemaining == 0 && null != m_RerollButton ) {
			m_RerollButton.controlIsEnabled = false;
			SetRerollEnabled(m_RerollButton.controlIsEnabled);
		}
	}
	
	/// <summary>
	/// Does nothing once aramRerollsRemaining reaches zero. Online, only a server request is
	/// broadcast and the local count is left unchanged.
	/// </summary>
	void OnRerollPress() {
		//Button callback for rerolling.
		if(aramRerollsRemaining > 0) {
			//If online mode, send a message to the server.
			if (!OfflineManager.IsOfflineMode())
			{
				Messenger.BroadcastToAllListeners("ARAMRerollToServer");
			}
			//Otherwise decrement the number of rerolls without going through the server and cause the ship to change locally.
			else
			{
				// Offline, the count is lowered first and then refreshed through the same handler,
				// which updates the label and disables rerolling at zero.
				this.aramRerollsRemaining--;
				this.OnARAMRerollsRemaining(ref aramRerollsRemaining);

				// Both values go by ref. Whatever a listener leaves in oldShip is then broadcast
				// as the new lobby ship type, so with no listener -1 is sent.
				int oldShip = -1;
				Messenger<int, int>.BroadcastToAllListeners("ARAMRerollSinglePlayer", ref oldShip, ref selectedShipIndex);

				Messenger<int>.BroadcastToAllListeners("SetLobbyShipType", ref oldShip);
			}
		}
	}
	private void OnRestingOptionFound()
	{
		// The shown flag lives in GlobalSettings, so the popup appears at most once, even across
		// sessions.
		bool bShown = GlobalSettings.GetRestingPopupShown();

		// only show popup once per account
		bool isAdventureMap = GlobalSettings.sAdventureAct != 0 && !String.IsNullOrEmpty( GlobalSettings.sAdventureMapName );
		if ( !bShown && null != m_RestingExplanationPopup && isAdventureMap)
		{
			m_RestingExplanationPopup.BringIn();

			GlobalSettings.SetRestingPopupShown( true );
		}

	}

	private void OnPlayerAddedToTeam(ref NetworkLobby_Client.PlayerInfo playerAdded, ref int partySize)
	{
		// All team handling depends on an invite button being assigned. Without one, additions and
		// removals are ignored.
		if (null != m_InviteButton)
		{
			SetTeamState( true );
			string name = "TeamPlayerPreview";
			bool show = true;

			// The preview object named "TeamPlayerPreview" is filled with the added player and
			// then enabled.
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref name, ref playerAdded);
			Messenger<string, bool>.BroadcastToAllListeners("EnablePlayerPreview", ref name, ref show);
		}
	}

	private void OnPlayerRemovedFromTeam(ref NetworkLobby_Client.PlayerInfo playerRemoved, ref int partySize)
	{
		if (null != m_InviteButton)
		{
			string name = "TeamPlayerPreview";
			bool show = false;

			Messenger<string, bool>.BroadcastToAllListeners("EnablePlayerPreview", ref name, ref show);
			SetTeamState( false );
		}
	}

	private IEnumerator SetUserOps_Delayed()
	{
		// Waits three frames before reapplying the op slots.
		yield return null;
		yield return null;
		yield return null;

		
		// Slots 0 and 1 are each read from GlobalSettings.GetOp and broadcast with their slot
		// index. Copies are used because the broadcast takes refs.
		for (int slot = 0; slot < 2; slot++)
		{
			int opType = GlobalSettings.GetOp(slot);
			int targetSlot = slot;
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserOpType, ref opType, ref targetSlot);
		}
	}

	private void SetTeamState( bool isInTeam )
	{
		// Example: in a team, isSolo is false and isMultiPlayer true, so the invite button gets
		// true and teammate details false. Offline, both are forced false, so both calls get true.
		bool isSolo = !isInTeam;
		bool isMultiPlayer = !isSolo;

		if ( OfflineManager.IsOfflineMode() )
		{
			isSolo = isMultiPlayer = false;
		}

		if ( null != m_InviteButton )
		{
			Utilities.HideAllRecursively( m_InviteButton.gameObject, !isSolo );
		}
		if ( null != m_TeammateDetails )
		{
			Utilities.HideAllRecursively( m_TeammateDetails.gameObject, !isMultiPlayer );
		}
	}
}
