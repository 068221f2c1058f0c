using UnityEngine;

public class DebugManager : MonoBehaviour 
{
	/// <summary>
	/// Static, so every instance shares it and the last Awake to run sets it.
	/// </summary>
	public static bool IS_DEBUG_MODE_ACTIVE = false;
	public bool m_ActivateDebugMode;
	
	public GameMode m_CurrentGameModeInstance;
	
	// Menu panel
	public UIPanel m_MyPanel;
	
	public void Awake()
	{
		// Code reading IS_DEBUG_MODE_ACTIVE sees the inspector value only after this Awake. When
		// it is off, the whole object is destroyed.
		IS_DEBUG_MODE_ACTIVE = m_ActivateDebugMode;
		
		if ( IS_DEBUG_MODE_ACTIVE )
		{
			ReadDebugSettingsFromPlayerPrefs();
		}
		else
		{
			// Destroy the debug menu object since we no longer need it
			Destroy( gameObject );
		}
	}
	
  	public void OnEnable()
    {
		Messenger<bool>.AddListener(gameObject, MsgKeys.ShowDebugOptions, OnShowDebugMenu);
		Messenger<GameMode>.AddListener(gameObject, MsgKeys.GameModeLoaded, OnGameModeLoaded);
	}

    public void OnDisable()
    { 
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.ShowDebugOptions, OnShowDebugMenu);
		Messenger<GameMode>.RemoveListener(gameObject, MsgKeys.GameModeLoaded, OnGameModeLoaded);
	}
	
	protected void ReadDebugSettingsFromPlayerPrefs()
	{
		
	}
	
	public void OnGameModeLoaded(ref GameMode newGameMode)
	{
		m_CurrentGameModeInstance = newGameMode;
	}
	
	// this handles the panel bringIn and dismiss options.
	public void OnShowDebugMenu( ref bool Show )
	{
		if( Show )
		{
			// The parameterless overloads do the work, so each stays dev-gated when called
			// directly.
			OnShowDebugMenu();
		}
		else
		{
			OnHideDebugMenu();
		}
	}
	
	public void OnShowDebugMenu()
	{
		// we need to check if we are dev, so we don't toggle this on
		// if it gets called from an unknown area or for some reason.
		if (!GlobalSettings.IsDev)
		{
			return;
		}
		
		if ( null != m_MyPanel )
		{
			m_MyPanel.BringIn();
		}
	}
	
	public void OnHideDebugMenu()
	{
		// we need to check if we are dev, so we don't toggle this on
		// if it gets called from an unknown area or for some reason.
		if (!GlobalSettings.IsDev)
		{
			return;
		}

		if ( null != m_MyPanel )
		{
			m_MyPanel.Dismiss();
		}
	}
	
	// This function is an example of a debug menu item that runs code that
	// illustrates its usefulness. This is NOT actual working code.
	public void OnExampleDebugAction()
	{
		// Hiding is dev-gated too, so this does nothing for non-dev builds.
		OnHideDebugMenu();
	}
	
	public void OnLevelUpAllPlayers()
	{
		if( !GlobalSettings.IsDev )
		{
			return;
		}
		
		// Goes to every GainLevel listener, not only players.
		Messenger.BroadcastToAllListeners("GainLevel");
	}
}
