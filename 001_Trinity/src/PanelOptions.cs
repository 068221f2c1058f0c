/*
 * Runs the in-game options panel. It listens for toggle and hide messages, brings its UIPanel in
 * or dismisses it, and mirrors GlobalSettings into the toggle buttons. Transition-end delegates
 * registered in Start set m_IsVisible only once an animation finishes, and they pause time while
 * an adventure map is loaded. Each toggle handler flips one setting and then calls
 * RefreshControls. RefreshControls also decides whether the quit and concede buttons show, and it
 * schedules itself again two seconds later. Settings are saved on dismissal.
 */
using UnityEngine;


/// <summary>
///	PanelOptions
///	HUD panel handles clicks to options, updates model
/// </summary>
public class PanelOptions : MonoBehaviour
{
	public UIStateToggleBtn		m_ButtonMuteAudio;
	public UIStateToggleBtn		m_ButtonMuteMusic;
	public UIStateToggleBtn		m_ButtonFullScreen;
	public UIStateToggleBtn		m_ButtonFullScreenStandalone;
	public SpriteText			m_TextMuteMusic;
	public UIStateToggleBtn		m_ButtonRightClickThrusts;
	public UIStateToggleBtn		m_ButtonVSync;
	public UIStateToggleBtn		m_ButtonVSync2;
	public UIStateToggleBtn		m_ButtonTutorialTipsEnabled;
	public UIStateToggleBtn		m_ButtonMobileJoystick;
	public UIStateToggleBtn		m_ButtonMobileAutoFire;
	public UIStateToggleBtn		m_ButtonUseLegacyControls;
	public UIButton				m_ButtonConcede;
	public UIButton				m_ButtonQuit;
	public UIPanel				m_QuitPanel;
	public UIButton				m_ButtonDisconnect;
	public SpriteText			m_TextUID;
	public UITextField			m_PromoCodeField;
	public UIButton				m_KeyBindButton;
	public UIPanel				m_PanelRebindControls;	
	
	/// <summary>
	/// Set only by the transition callbacks, so a toggle sent mid-transition acts on the previous
	/// visibility.
	/// </summary>
	private bool				m_IsVisible = false;
	private UIPanel 			m_MyUIPanel = null;
	/// <summary>
	/// The time scale in effect before the panel paused the game, restored on dismissal.
	/// </summary>
	private float				m_PrePausedTimeScale = 1.0f;

	//
	// Callbacks
	//
	public void Start()
	{
		m_MyUIPanel = GetComponent<UIPanel>();
		if(null != m_MyUIPanel)
		{
			// If the panel or a transition is missing, m_IsVisible never changes and every toggle
			// brings the panel in.
			EZTransition transition = m_MyUIPanel.GetTransition( UIPanelManager.SHOW_MODE.BringInForward );
			if ( transition != null ) {
				transition.AddTransitionEndDelegate( OnBringInComplete );
			}
			
			transition = m_MyUIPanel.GetTransition( UIPanelManager.SHOW_MODE.DismissForward );
			if ( transition != null ) {
				transition.AddTransitionEndDelegate( OnDismissComplete );
			}
		}
		if(null != m_TextUID)
		{
			QuavaVoAPIModels.UserRecord user = QuavaVoAPIUtilities.GetCurrentUser();
			// Falls back to "<unknown>" when no current user is available.
			m_TextUID.Text = "UID: " + ((null != user) ? user.EndAccountID.ToString() : "<unknown>");
		}
		
		RefreshControls();
	}

	public virtual void OnEnable()
	{
		Messenger.AddListener(gameObject, MsgKeys.ToggleOptions, OnToggleOptionsPanel);
		Messenger.AddListener(gameObject, MsgKeys.HideOptions, OnHideOptionsPanel);
	}
	
	public virtual void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.ToggleOptions, OnToggleOptionsPanel);
		Messenger.RemoveListener(gameObject, MsgKeys.HideOptions, OnHideOptionsPanel);
	}
	
	public void OnToggleOptionsPanel()
	{
		if(null != m_MyUIPanel)
		{
			if(m_IsVisible)
			{
				m_MyUIPanel.Dismiss();
				GlobalSettings.Save();
			}
			else
			{
				m_MyUIPanel.BringIn();
			}
		}
	}

	public void OnHideOptionsPanel()
	{
		// A hide request only dismisses, and never brings the panel in.
		if(m_IsVisible)
			OnToggleOptionsPanel();
	}
	
	public void OnBringInComplete( EZTransition EZTFinished )
	{
		m_IsVisible = true;
		RefreshControls();
		
		// Pauses only when an adventure map name is set. For example, timeScale 1 is stored, set
		// to 0, and restored to 1 on dismissal.
		bool delayTime = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
		if(delayTime)
		{
			m_PrePausedTimeScale = Time.timeScale;
			Time.timeScale = 0f;
		}
	}
	
	public void OnDismissComplete( EZTransition EZTFinished )
	{
		m_IsVisible = false;
		GlobalSettings.Save();	// only save when done toggling controls
		
		bool delayTime = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
		if(delayTime)
		{
			Time.timeScale = m_PrePausedTimeScale;
		}
	}

	public void OnToggleRightClickThrusts()
	{
		GlobalSettings.ToggleRightClickThrusts();
		RefreshControls();
	}

	private void OnToggleFullScreen()
	{
		GlobalSettings.ToggleFullScreenInGame();
		RefreshControls();
	}
	
	private void OnToggleFullScreenStandalone()
	{
		// Flips the screen mode directly rather than through GlobalSettings.
		Screen.fullScreen = !Screen.fullScreen;
		RefreshControls();
	}
	
	private void OnToggleAudioMute()
	{
		GlobalSettings.ToggleAudioMuted();
		RefreshControls();
	}
	
	private void OnToggleMusicMute()
	{
		GlobalSettings.ToggleMusicMuted();
		RefreshControls();
	}
	
	private void OnToggleVSync()
	{
		GlobalSettings.ToggleVSync();
		RefreshControls();
	}
	
	private void OnToggleTutorialPopups()
	{
		GlobalSettings.ToggleTutorialTipsEnabled();
		RefreshControls();
	}

	private void OnToggleMobileJoystick()
	{
		GlobalSettings.ToggleMobileJoystick();
		RefreshControls();
	}

	private void OnToggleMobileAutoFire()
	{
		GlobalSettings.ToggleMobileAutoFire();
		RefreshControls();
	}

	private void OnToggleLegacyControls()
	{
		GlobalSettings.ToggleClickToMove();
		RefreshControls();
		
		// Broadcasts the new value after the toggle so listeners can switch control scheme.
		bool clickToMove = GlobalSettings.GetClickToMove();
		Messenger<bool>.BroadcastToAllListeners("ToggleClickToMove", ref clickToMove);
	}
	
	private void OnConcede()
	{
		Messenger.BroadcastToAllListeners("InitiateConcede");
		// Closes the panel after conceding, because the toggle dismisses it when visible.
		OnToggleOptionsPanel();
	}
	
	private void OnDisconnect()
	{
		// Asks for confirmation through a custom message box. This script and the method name
		// OnDisconnectConfirm are passed for the Yes answer, and the No answer gets an empty
		// callback.
		MonoBehaviour listenerScript = this;
		string yesCallback = "OnDisconnectConfirm";
		string noCallback = string.Empty;
		string panelName = "MessageBox_YesNo";
		string messageString = "Are you sure you want to disconnect from Facebook? You will be logged out of the game.";
		string buttonStrings = "Yes|No";
		
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners
			("MessageBoxCustom", ref panelName, ref listenerScript, ref yesCallback, ref noCallback, ref messageString, ref buttonStrings);
	}
	
	private void OnDisconnectConfirm()
	{
		// In the editor the page is reloaded instead of deauthorizing.
		if (Application.isEditor)
		{
			JavaScriptCommunicator.ReloadPage();
		}
		else
		{
			FacebookInterface.Deauthorize();
		}
	}

	public void OnRedeemCode()
	{
		if(null == m_PromoCodeField)
			return;
		
		string redeemCode = m_PromoCodeField.Text;
		// Sends the code exactly as typed, even when empty, then clears the field.
		Messenger<string>.BroadcastToAllListeners("EndAPI:RedeemPromoCode", ref redeemCode);
		m_PromoCodeField.Text = string.Empty;
	}
	
	//
	// support
	//
	private void RefreshControls()
	{
		if(null != m_ButtonMuteAudio)
			m_ButtonMuteAudio.SetToggleState(GlobalSettings.GetIsAudioMuted() ? 0 : 1);
		// Music controls are hidden while all audio is muted.
		HideMusicControls(GlobalSettings.GetIsAudioMuted());
		if(null != m_ButtonMuteMusic)
			m_ButtonMuteMusic.SetToggleState(GlobalSettings.GetIsMusicMuted() ? 0 : 1);
		if(null != m_ButtonFullScreen)
			m_ButtonFullScreen.SetToggleState(GlobalSettings.GetIsFullScreenInGame() ? 1 : 0);
		if(null != m_ButtonFullScreenStandalone)
			m_ButtonFullScreenStandalone.SetToggleState(Screen.fullScreen ? 1 : 0);
		if(null != m_ButtonRightClickThrusts)
			m_ButtonRightClickThrusts.SetToggleState(GlobalSettings.GetIsRightClickThrusts() ? 1 : 0);
		if(null != m_ButtonVSync)
			m_ButtonVSync.SetToggleState(GlobalSettings.GetVSyncEnabled() ? 1 : 0);
		if(null != m_ButtonVSync2)
			m_ButtonVSync2.SetToggleState(GlobalSettings.GetVSyncEnabled() ? 1 : 0);
		if(null != m_ButtonTutorialTipsEnabled)
			m_ButtonTutorialTipsEnabled.SetToggleState(GlobalSettings.GetTutorialTipsEnabled() ? 1 : 0);
		if(null != m_ButtonMobileJoystick)
			m_ButtonMobileJoystick.SetToggleState(GlobalSettings.GetMobileJoystick() ? 1 : 0);
		if(null != m_ButtonMobileAutoFire)
			m_ButtonMobileAutoFire.SetToggleState(GlobalSettings.GetMobileAutoFire() ? 1 : 0);
		if(null != m_ButtonUseLegacyControls)
			m_ButtonUseLegacyControls.SetToggleState(GlobalSettings.GetClickToMove() ? 0 : 1);
		
		if(null != m_QuitPanel)
		{
			// Quit and concede are shown or hidden together.
			bool hideQuitPanel = GetHideQuitPanel();

			if(null != m_ButtonQuit)
				Utilities.HideAllRecursively(m_ButtonQuit.gameObject, hideQuitPanel);
			if(null != m_ButtonConcede)
				Utilities.HideAllRecursively(m_ButtonConcede.gameObject, hideQuitPanel);
			
			if(false == hideQuitPanel && null != m_ButtonConcede)
			{
				// Concede is dimmed unless this is a connected uLink client. It stays clickable
				// only on standalone clients.
				if(false == uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
				{
					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(m_ButtonConcede.gameObject, 0.5f); // dim
					Utilities.SetEnabledOnParentAndChildren(m_ButtonConcede.gameObject, PlatformExtraInfo.IsStandaloneClient()); // not clickable until in lobby
				}
				else
				{
					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(m_ButtonConcede.gameObject, 1.0f); // undim
					Utilities.SetEnabledOnParentAndChildren(m_ButtonConcede.gameObject, true); // clickable
				}
			}
		}
		
		// Every call queues another run two seconds later, so settings and network state keep
		// being polled.
		Invoke("RefreshControls", 2f);
	}
	
	private void HideMusicControls(bool DoHide)
	{
		if(null != m_ButtonMuteMusic)
			m_ButtonMuteMusic.Hide(DoHide);
		if(null != m_TextMuteMusic)
			m_TextMuteMusic.Hide(DoHide);
	}
	
	private static int GetQualityLevelByName(string name)
	{
		string[] qualities = QualitySettings.names;
		for(int i = 0; i < qualities.Length; ++i)
		{
			if(qualities[i] == name)
				return i;
		}
		return -1;
	}	
	
	private static bool GetHideQuitPanel()
	{
		// The quit controls are hidden when not in game. During a tutorial on non-standalone
		// clients they are also hidden once the user is loaded and has none of the three listed
		// options.
		if(false == JavaScriptCommunicator.m_InGame)
			return true;
		
		if(TutorialManager.IsTutorialActive() && false == PlatformExtraInfo.IsStandaloneClient())
		{
			bool playerLoaded = false;
			Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref playerLoaded);
			if(playerLoaded && false == QuavaVoAPIUtilities.GetHasOption(172) && false == QuavaVoAPIUtilities.GetHasOption(94) && false == QuavaVoAPIUtilities.GetHasOption(4538))
				return true;
		}
		
		return false;
	}

	private void BringInControlsPanel()
	{
		if(m_PanelRebindControls != null)
			m_PanelRebindControls.BringIn();
	}
}
