/*
 * Turns either this GameObject or the objects in m_TargetItemsToExclude on or off, depending on
 * player mode, basic-tutorial state and multiplayer match type. CheckExclusions runs once in Start
 * and again whenever a lobby-room or pre-room join message arrives. The message listeners exist
 * only while the component is enabled, so once it deactivates its own GameObject, later join
 * messages no longer reach it.
 */
using UnityEngine;

public class BoostExcluder : MonoBehaviour {
	
	// Public Members

	public bool        m_InvertExcluder             = false;     // If true, exclude if player is not in Game mode. Otherwise, exclude if in Game mode.
	public bool        m_OnlyTargetExcludeListItems = false;     // If true, only deactivate the objects in the m_TargetItemsToExclude list
	public GameObject[] m_TargetItemsToExclude;                 // A list of items to exclude if m_OnlyTargetExcludeListItems is true
	public bool 		m_DontExcludeForDevs = false;
	
	public bool        m_AllowInMultiplayerPVP      = false;     // If false, exclude in multiplayer PVP matches.
	public bool        m_AllowInBasicTutorial       = true;
	public bool        m_AllowInCoop                = true;
	public bool        m_AllowInSinglePlayer        = true;
	
	public void Start ()
	{
		CheckExclusions();
	}
	
	void OnEnable ()
	{
		Messenger<bool>.AddListener( gameObject, MsgKeys.JoinedLobbyRoom, 	OnJoinedLobbyRoom );
		Messenger<bool>.AddListener( gameObject, MsgKeys.JoinedPreRoom, 	OnJoinedPreRoom );
	}
	
	void OnDisable ()
	{ 
		Messenger<bool>.RemoveListener( gameObject, MsgKeys.JoinedLobbyRoom, 	OnJoinedLobbyRoom );
		Messenger<bool>.RemoveListener( gameObject, MsgKeys.JoinedPreRoom, 	OnJoinedPreRoom );
	}

	// Check whether to turn off the GameObject
	
	void CheckExclusions()
	{
		bool DoExcludeItems = false;
		
		Arbiter.PlayerMode playerMode = Arbiter.PlayerMode.Multiplayer;
		
		// When the GetPlayerMode broadcast returns false, the mode comes from the offline state
		// instead of keeping the Multiplayer default.
		if( false == Messenger<Arbiter.PlayerMode>.BroadcastToAllListeners("GetPlayerMode", ref playerMode ) )
		{
			if(OfflineManager.IsOfflineMode())
			{
				playerMode = Arbiter.PlayerMode.Singleplayer;
			}
			else
			{
				playerMode = Arbiter.PlayerMode.Multiplayer;
			}
		}
		
		// Only the single-player branch can set the result back to false. Every later check can
		// only raise it to true.
		if(Arbiter.PlayerMode.Singleplayer == playerMode)
		{
			if(m_AllowInSinglePlayer)
			{
				DoExcludeItems = false;
			}
			else
			{
				DoExcludeItems = true;
			}
		}
		
		bool tutorialActive = TutorialManager.IsTutorialActive();
		bool basicTutorial = TutorialManager.TutorialType() == TutorialManager.Type.BASIC;
		if(!m_AllowInBasicTutorial && tutorialActive && basicTutorial)
		{
			DoExcludeItems = true;
		}
		
		if(Arbiter.PlayerMode.Multiplayer == playerMode)
		{
			// Match type is read only in Multiplayer mode, so the PVP and co-op flags have no
			// effect in single-player.
			NetworkLobbyBase.MatchTypes matchType = NetworkObject.GetMatchType();		
			
			if(!m_AllowInMultiplayerPVP)
			{
				if(NetworkLobbyBase.MatchTypes.PVP == matchType || NetworkLobbyBase.MatchTypes.PVP_WITH_AI == matchType)
				{
					DoExcludeItems = true;
				}
			}
			
			if(!m_AllowInCoop)
			{
				if(NetworkLobbyBase.MatchTypes.COOP == matchType || NetworkLobbyBase.MatchTypes.COOP_TEAM_ONLY == matchType || NetworkLobbyBase.MatchTypes.COOP_WITH_AI == matchType)
				{
					DoExcludeItems = true;
				}
			}
		}
		
		/////////////////////////////////////////////////////////////////////////////////////////////////
		if (m_InvertExcluder)
		{
			// Inversion runs after all checks. For example, in a co-op match with m_AllowInCoop
			// false, the result true becomes false, so the items stay active.
			DoExcludeItems = !DoExcludeItems;
		}
		
		// Runs after inversion, so for a dev build this can only clear exclusion, never add it.
		if(DoExcludeItems && m_DontExcludeForDevs)
		{
			if(GlobalSettings.IsDev)
			{
				DoExcludeItems = false;
			}
		}
		
		DoExclude(DoExcludeItems);
	}
	
	void DoExclude(bool doExclude)
    {
        if( m_OnlyTargetExcludeListItems )
        {
            for( int i = 0; i < m_TargetItemsToExclude.Length; ++i )
            {
                // Null slots in the list are skipped.
                if( m_TargetItemsToExclude[i] != null )
                    m_TargetItemsToExclude[i].SetActive( !doExclude );
            }
        }
        else
        {
            gameObject.SetActive( !doExclude );
        }
    }
	
	// CHECK EXCLUSIONS on LOBBY JOIN
	
	void OnJoinedLobbyRoom(ref bool didJoin)
	{
		CheckExclusions();
	}
	
	void OnJoinedPreRoom( ref bool joined )
	{
		CheckExclusions();
	}
}
