using UnityEngine;
using System.Collections;

[RequireComponent(typeof( Spawnable ) ) ]
[ RequireComponent( typeof( PrefabPointer ) ) ]
public class Player : uLink.MonoBehaviour
{
	// PRIVATE DATA
	private bool m_SentLocalPlayerLoaded = false;
	private PlayerNode m_MyPlayerNode = null;

	// Afk kick data
	private Transform m_myTransform;
	private float m_AFKStartTime;
	private float m_AFKKickTime = 60f;
	private bool m_AFK = true;
	private Vector3 m_AFKStartPos = Vector3.zero;

	/****** UNITY OVERRIDES ******/
	public IEnumerator Start()
	{ 
		// On the cell server, we should wait for our custom creation data to be delivered before showing anything
        // Only the local player needs to wait for the player node, because we do things like update UI elements
        // that use them.
		Messenger<PlayerNode>.Broadcast(gameObject, "GetPlayerNode", ref m_MyPlayerNode, true);
		yield return null;

        bool bIsLocalPlayer = false;
        OnGetIsLocalPlayer( ref bIsLocalPlayer );
        if ( bIsLocalPlayer )
		{
			GameObject me = gameObject;
			Messenger<GameObject>.BroadcastToAllListeners( "LocalPlayerLoaded", ref me );
			m_SentLocalPlayerLoaded = true;
		}

		m_myTransform = transform;

#if !CELL_SERVER
		if (uLink.Network.isServerOrCellServer)
		
		{
			// Get the afk time
			Messenger<float>.BroadcastToAllListeners("GetAFKKickTime", ref m_AFKKickTime);
			
			// Start checking for afk
			InvokeRepeating("CheckAFK", 5, 5);
		}
		else
#endif
		{
			Messenger.BroadcastToAllListeners("HideLoading");
			yield return null; //show the loading screen for just a moment
		}
		
		if ( bIsLocalPlayer ) 
		{
			UpdateLocalPlayerRadar();

			if( TutorialManager.IsTutorialActive() )
				CreateTutorialListener();
		}
	}
    
	public void OnDestroy()
	{
		if ( m_SentLocalPlayerLoaded )
		{
			GameObject me = gameObject;
			Messenger<GameObject>.BroadcastToAllListeners( "LocalPlayerRemoved", ref me );
		}
	}

	/* OnEnable is called before Start(), so this doesn't work
	   on the cell server because OnGetIsLocalPlayer won't work correctly.
	   it's not called again because the custom creation data will enable */
	public void OnEnable()
	{ 
		Messenger<GameObject, GameObject, int>.AddListener			( gameObject, "OnSpawnableDestroyed",				OnSpawnableDestroyed );
		Messenger<EnergyPool.Type, float, float>.AddListener		( gameObject, "EnergyAltered", 						OnEnergyAltered 		);
		Messenger<int>.AddListener									( gameObject, "NumDeathsAltered", 					OnNumDeathsAltered 		);
		Messenger<int>.AddListener									( gameObject, "NumKillsAltered", 					OnNumKillsAltered 		);
		Messenger<int, int>.AddListener								( gameObject, "ScrapAltered", 						OnScrapAltered 			);
		Messenger<int, int>.AddListener								( gameObject, "DepositedScrapAltered",				OnDepositedScrapAltered	);
		Messenger<int>.AddListener									( gameObject, "LevelAltered", 						OnLevelAltered 			);
		Messenger<int>.AddListener									( gameObject, "UpgradePointsAltered", 				OnUpgradePointsAltered 	);
		Messenger<int>.AddListener									( gameObject, "LoadoutUpgraded", 					OnLoadoutUpgraded 		);
		Messenger			.AddListener							( gameObject, "ShipUpgraded", 						OnShipUpgraded			);
		Messenger<GameObject>.AddListener							( gameObject, "GetPlayerShip", 						OnGetPlayerShip 		);
		Messenger<bool>		 .AddListener							( gameObject, "GetIsLocalPlayer",					OnGetIsLocalPlayer		);
		Messenger			 .AddListener							( gameObject, "MatchOver", 							OnMatchOver				);
	}
	
	public void OnDisable()
	{ 
		Messenger<GameObject, GameObject, int>.RemoveListener		( gameObject, "OnSpawnableDestroyed",				OnSpawnableDestroyed );
		Messenger<EnergyPool.Type, float, float>.RemoveListener		( gameObject, "EnergyAltered", 						OnEnergyAltered 		);
		Messenger<int>.RemoveListener								( gameObject, "NumDeathsAltered", 					OnNumDeathsAltered 		);
		Messenger<int>.RemoveListener								( gameObject, "NumKillsAltered", 					OnNumKillsAltered 		);
		Messenger<int, int>.RemoveListener							( gameObject, "ScrapAltered", 						OnScrapAltered 			);
		Messenger<int, int>.RemoveListener							( gameObject, "DepositedScrapAltered",				OnDepositedScrapAltered	);
		Messenger<int>.RemoveListener								( gameObject, "LevelAltered", 						OnLevelAltered 			);
		Messenger<int>.RemoveListener								( gameObject, "UpgradePointsAltered", 				OnUpgradePointsAltered 	);
		Messenger<int>.RemoveListener								( gameObject, "LoadoutUpgraded", 					OnLoadoutUpgraded 		);
		Messenger.RemoveListener									( gameObject, "ShipUpgraded", 						OnShipUpgraded			);
		Messenger<GameObject>.RemoveListener						( gameObject, "GetPlayerShip", 						OnGetPlayerShip 		);
		Messenger<bool>.RemoveListener								( gameObject, "GetIsLocalPlayer",					OnGetIsLocalPlayer		);
		Messenger			 .RemoveListener						( gameObject, "MatchOver", 							OnMatchOver				);
	}


	/****** EVENT HANDLERS ******/
	/********** Offline Only **********/
	private void OnSpawnableDestroyed( ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int KillingTeam )
	{
#if !CELL_SERVER
		if( uLink.Network.isServerOrCellServer || (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected)) ) {
			// Not handled on the server or on a connected client
		}
		else if( SpawnerOrigin != null ) {
			Player player = Spawnable.GetComponentInChildren<Player>();
			if( player ) {
				LivesSpawner spawner = SpawnerOrigin.GetComponentInChildren<LivesSpawner>();
				if( (spawner != null) && !spawner.LivesRemain() ) {
					Utilities.LogDate( "Player::OnSpawnableDestroyed - " + gameObject.name + " was destroyed so game is over!" );
					Messenger.BroadcastToAllListeners( "RequestEndMatch" );
				}
			}
		}
#endif
	}
	
	/********** Local Client Only **********/
	private void OnEnergyAltered( ref EnergyPool.Type EnergyType, ref float CurrentEnergy, ref float MaxEnergy ) 
	{
		m_AFK = false;
		Messenger<EnergyPool.Type, float, float>.BroadcastToAllListeners( "LocalPlayerEnergyAltered", ref EnergyType, ref CurrentEnergy, ref MaxEnergy );

		if (m_MyPlayerNode != null)
		{
			Player us = this;
			PlayerNode us2 = m_MyPlayerNode;
			Messenger<EnergyPool.Type, Player, PlayerNode, float, float>.Broadcast(m_MyPlayerNode.Achievements.GetListener(gameObject), "AchieveEnergy", ref EnergyType, ref us, ref us2, ref CurrentEnergy, ref MaxEnergy, true);
		}
	}
	
	private void OnNumDeathsAltered( ref int NumDeaths )
	{ 
		Messenger<int>.BroadcastToAllListeners( "LocalPlayerNumDeathsAltered", ref NumDeaths ); 
	}

	void OnNumKillsAltered( ref int NumKills )
	{ 
		Messenger<int>.BroadcastToAllListeners( "LocalPlayerNumKillsAltered", ref NumKills ); 
	}	

	void OnScrapAltered( ref int Current, ref int Capacity )
	{ 
		Messenger<int, int>.BroadcastToAllListeners( "LocalPlayerScrapAltered", ref Current, ref Capacity ); 
	}

	private void OnDepositedScrapAltered( ref int Deposited, ref int LevelThreshold )
	{ 
		Messenger<int, int>.BroadcastToAllListeners( "LocalPlayerDepositedScrapAltered", ref Deposited, ref LevelThreshold ); 
	}

	void OnLevelAltered( ref int Level )
	{ 
		Messenger<int>.BroadcastToAllListeners( "LocalPlayerLevelAltered", ref Level ); 
	}

	void OnUpgradePointsAltered( ref int Upgrades )
	{ 
		Messenger<int>.BroadcastToAllListeners( "LocalPlayerUpgradePointsAltered", ref Upgrades ); 
	}
	
	void OnLoadoutUpgraded( ref int Loadout )
	{ 
		Messenger<int>.BroadcastToAllListeners( "LocalPlayerLoadoutUpgraded", ref Loadout ); 
	}
	
	void OnShipUpgraded()
	{ 
		Messenger.BroadcastToAllListeners( "LocalPlayerShipUpgraded" );
	}
	
	void OnGetPlayerShip( ref GameObject ShipObject )
	{ 
		ShipObject = gameObject; 
	}
	
	private void OnGetIsLocalPlayer( ref bool IsLocalPlayer ) 
	{
		IsLocalPlayer = false;
		
		if ( uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected) && m_MyPlayerNode != null ) {
			IsLocalPlayer = m_MyPlayerNode.m_IsMe;
		} else if( !uLink.Network.isServerOrCellServer ) {
			IsLocalPlayer = true;
		}
	}
	
	/********** Server + Client **********/
	void OnMatchOver()
	{
		CancelInvoke("CheckAFK");
	}



	/****** PRIVATE MEMBER FUNCTIONS ******/
	private void CheckAFK()
	{
		if (!m_AFK)
		{
			m_AFKStartTime = 0;
		}
		else
		{
			if (m_AFKStartTime == 0)
				m_AFKStartTime = Time.realtimeSinceStartup;

			if (Vector3.zero == m_AFKStartPos)
			{
				m_AFKStartPos = m_myTransform.position;
			}
			else if ((m_myTransform.position - m_AFKStartPos).sqrMagnitude < 10f)
			{
				float currentTime = Time.realtimeSinceStartup - m_AFKStartTime;

				if (currentTime > m_AFKKickTime)
				{
					// Increment the afk kick count ;
					m_MyPlayerNode.m_AFKTimes++;

					// Get rid of me.
					NetworkObject.EDisconnectReason r = NetworkObject.EDisconnectReason.AFK;
					Messenger<long, NetworkObject.EDisconnectReason>.BroadcastToAllListeners( "RequestDisconnectPlayer", ref m_MyPlayerNode.Metrics.EndAccountID, ref r);

					// This is a disconnect, so clear all afk data with network
					m_AFKStartTime = 0;
				}
			}
			else
			{
				m_AFKStartTime = 0;
				m_AFKStartPos = Vector3.zero;
			}
		}

		m_AFK = true;
	}


    protected void UpdateLocalPlayerRadar() 
    {
        // first send message to the ChangeMaterialColor script to change our color
        Color localPlayerRadarColor = Color.white;
        BroadcastMessage("OnChangeMaterialColor", localPlayerRadarColor, SendMessageOptions.DontRequireReceiver);
        // ChangeMaterialColor's OnChangeMaterialColor marks this color as our local player color
        // any ChangeMaterialColor scripts receiving OnChangeMaterialColor in the future will
        // also update their color with this, so by moving the localplayer radar material to our local player's
        // tree, it'll change the color
        
        // then find all ChangeMaterialColor scripts and
        // change their materials to the localplayer particle radar (only use particle for better registration and scaling)
        // (be sure to initialize before all other ChangeMaterialColor scripts!)
        ChangeMaterialColor[] changeColorScripts = GetComponentsInChildren<ChangeMaterialColor>();
        foreach(ChangeMaterialColor changeColorScript in changeColorScripts)
        {
			ParticleRenderer pr = changeColorScript.GetComponent<ParticleRenderer>();
			if (null != pr)
			{
				pr.maxParticleSize *= 1.5f;
			}
			else
			{
				changeColorScript.transform.localScale *= 1.2f;
			}
			
            // move the particle emitter forward so it always beats out the ship (in case it's colocated on the same tree)
            changeColorScript.transform.localPosition = changeColorScript.transform.localPosition + new Vector3(0, 0, -10f);
        }
    }
    
    protected void CreateTutorialListener()
    {
        GameObject listenerObj = new GameObject("TutorialPlayerListener");
        listenerObj.transform.parent = this.transform;
        TutorialPlayerListener listener = listenerObj.AddComponent<TutorialPlayerListener>();
    }
}
