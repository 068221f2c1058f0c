/*
 * Supplies bot identities for offline matches, and spawns, respawns and equips AI-controlled ships
 * for one team. AIPlayerDefinitions holds preset loadouts and builds bot display names from shop
 * lookups. Once networking state allows, AIPlayerSpawner builds one SSpawnInfo slot per bot in
 * ChoosePlayers. A coroutine timer then keeps calling SpawnPlayers, which instantiates any slot
 * whose object is gone and whose respawn time has passed; OnSpawnableDestroyed clears the slot and
 * sets its next respawn time. Most data moves through Messenger broadcasts, whose ref arguments
 * are filled in by listeners.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AIPlayerDefinitions : MonoBehaviour
{
    [System.Serializable]
    public class Def
    {
		public string Name = "FredBot";
        public int ShipType;
		public int ShipSkin = -1;
		public int WeaponType;
		public int WeaponSkin = -1;
		public int AvatarType;
		public int AvatarSkin = -1;
        public int FirstSpell;
		public int SecondSpell = 1;
		public int ShipMasteryLevel;
		public int WeaponMasteryLevel;
		public int ShipTier;
    }
    
	/// <summary>
	/// ChoosePlayers copies this pool and drops ship and weapon types already used on the team
	/// before picking one at random.
	/// </summary>
	public Def[] m_Definitions;
	/// <summary>
	/// Prefix and suffix both pass through LocalizationManager.TryTranslate before being wrapped
	/// around the bot name.
	/// </summary>
	public string m_BotNamePrefix = string.Empty;
	public string m_BotNameSuffix = string.Empty;
    
	/// <summary>
	/// Concatenates the translated prefix, the given name unchanged, and the translated suffix.
	/// </summary>
	public string GetFullBotName(string botName)
	{
		return LocalizationManager.TryTranslate(m_BotNamePrefix) + botName + LocalizationManager.TryTranslate(m_BotNameSuffix);
	}
	
    /// <summary>
    /// Builds a name from the ship and weapon shop entries. A GetShipIDFromIndex or
    /// GetWeaponIDFromIndex listener turns each index into an ID, and the ID is looked up as a
    /// DragonShopDetail. Each NamePart found is appended, ship first. A part whose detail stays
    /// null is left out, so without listeners only the prefix and suffix remain.
    /// </summary>
    public string GetFullBotName(int shipType, int weaponType)
    {
        string outputString = string.Empty;
		// Starts at -1, so the first shop lookup receives -1 if no listener fills in the ship ID.
		int id = -1;
		QuavaVoAPIModels.DragonShopDetail dragon = null;
		
		//	Get the ship name
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref shipType, ref id);
		Messenger<int, QuavaVoAPIModels.DragonShopDetail>.BroadcastToAllListeners("EndAPI:GetDragonShopDetail", ref id, ref dragon);

		if (dragon != null)
		{
			outputString += dragon.NamePart;
		}
		
		//	Get the weapon name
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref weaponType, ref id);
		Messenger<int, QuavaVoAPIModels.DragonShopDetail>.BroadcastToAllListeners("EndAPI:GetDragonShopDetail", ref id, ref dragon);

		if (dragon != null)
		{
			outputString += dragon.NamePart;
		}
        
        return GetFullBotName(outputString);
    }
    
}

public class AIPlayerSpawner : Spawner {
  /// <summary>
  /// One bot slot: its player record, the spawn definition index, and the live ship object, which
  /// is null while the bot is dead or not yet spawned.
  /// </summary>
  private class SSpawnInfo {
    public float timeToSpawn = 0;
    public int  prefabIndex  = 0;
    public GameObject obj = null;
    public PlayerNode playerRecord ;
    
    /// <summary>
    /// Each new slot takes the next value from the static counter shared by all spawners. For
    /// example, the first slot gets account ID -1 and handle "Fred1", the next -2 and "Fred2".
    /// </summary>
    public SSpawnInfo() {
      playerRecord = new PlayerNode();
      playerRecord.Metrics.Level = 1;
      playerRecord.Metrics.EndAccountID = sm_BotAccountIDs--;
      playerRecord.Metrics.Handle = "Fred" + (-playerRecord.Metrics.EndAccountID).ToString();
    }
  }
  
  [System.Serializable]
  public class SSpawnable {
    public Spawnable playerPrefab;
    public AIControl AIPrefab;
  }
    
  public SSpawnable[] m_PlayerSpawns;
  public float          m_SpawnTimeInterval          = 0;
  public float          m_InitialDelay               = 0;
  /// <summary>
  /// Cap on total spawns, counting respawns; zero or negative means unlimited.
  /// </summary>
  public int            m_MaxToSpawn                 = -1;
  /// <summary>
  /// Message name broadcast when every slot is dead and the cap has been reached; if left empty,
  /// nothing is sent.
  /// </summary>
  public string         m_MessageSentWhenSpawnerEmpty= string.Empty;
  /// <summary>
  /// When true, the respawn delay comes from the ship's Respawn component plus listeners; otherwise
  /// it is m_StaticRespawnTime seconds.
  /// </summary>
  public bool         m_UseDynamicRespawnTime = true;
  public float        m_StaticRespawnTime = 5.0f;  
  public Transform[]    m_Targets                    = null;
  public Transform[]    m_Patrols                    = null;
  public Transform[]    m_SafetyZones                = null;
  public float          m_PatrolDistance             = 5;
  public AIPlayerDefinitions m_PlayerDefinitionsPrefab = null;
  public bool           m_ActiveAtStart              = true;
  public bool           m_UsePlayerPrefabOverride = false;
  private bool           m_IsActive                   = true;
  private Timer          m_SpawnTimer                 = null;
  private bool          m_Paused = false; 
  private int   m_NumSpawned  = 0;
  /// <summary>
  /// Spawn definition indices not yet handed to ships adopted in OnPlayerSpawned; Awake fills it
  /// with every index.
  /// </summary>
  List<int>             m_AvailablePlayerSpawnIDs    = new List<int>();
  List<SSpawnInfo>      m_PrefabsSpawned             = new List<SSpawnInfo>();
  private bool          m_MobileControls             = false;
  /// <summary>
  /// Shared by every spawner instance; starts at -1 and is decremented once per SSpawnInfo.
  /// </summary>
  private static Int64         sm_BotAccountIDs             = -1;
  
  public override void Awake() {
    base.Awake();
    // Servers start paused until OnPlayersConnected reports at least one player.
    if( uLink.Network.isServerOrCellServer == true ) {
      m_Paused = true;
    }
    
    for( Int32 index = 0;index < m_PlayerSpawns.Length; ++index ) {
      m_AvailablePlayerSpawnIDs.Add( index );
    }
    m_IsActive = m_ActiveAtStart;
  }
  
  public override void Start() {
    // Until the game is offline, a connected client, or a server, Start re-schedules itself
    // through Invoke instead of running base.Start.
    if( ((OfflineManager.IsOfflineMode() == false) && ((uLink.Network.isClient == false || uLink.Network.status != uLink.NetworkStatus.Connected) && (uLink.Network.isServerOrCellServer == false))) == true ) {
      Invoke( "Start", 0 );
      return;
    }
    base.Start();
    
    // True for a client connected to a server, despite the name; such clients neither run the
    // spawn timer nor choose bots.
    Boolean isOfflineClientMode = ((uLink.Network.isClient == true) && (uLink.Network.status == uLink.NetworkStatus.Connected));
    
    // The timer only runs when this is neither a connected client nor a server, as in offline
    // play. The first tick waits m_InitialDelay and later ones m_SpawnTimeInterval.
    if( (isOfflineClientMode == false) &&  (uLink.Network.isServerOrCellServer == false) ) {
      m_SpawnTimer = new Timer( m_SpawnTimeInterval, false );
      m_SpawnTimer.SetRemaining( m_InitialDelay );
      StartCoroutine( "UpdateSpawnTimer" );
    }
    Boolean mobileControls = false;
    
    // Fetches the current mobile control setting and applies it as if a SetMobileControls message
    // had arrived.
    Messenger<bool>.BroadcastToAllListeners( MsgKeys.GetMobileControls, ref mobileControls );
    OnSetMobileControls( ref mobileControls );
    
    if( isOfflineClientMode == false ) {
      // ChoosePlayers keeps re-invoking itself every 0.01 s until the offline player node exists
      // and has a team.
      Invoke( "ChoosePlayers", 0.01f );
    }
  }
  
  /// <summary>
  /// Builds this team's bot slots. For each slot it takes a random unused spawn definition and
  /// fills a player record, either from an offline lobby teammate or from a preset that shares no
  /// ship or weapon with the team. It then gives the record a randomized first spawn time. Slots
  /// only enter m_PrefabsSpawned here; SpawnPlayers instantiates them later.
  /// </summary>
  private void ChoosePlayers() {
    Int32 numBotsOfEachTeam = 0;
    
		// Team size comes from the scene name: 3 for names containing "mobile" or "3v3", otherwise
		// 5.
		if (Application.loadedLevelName.ToLower().Contains("mobile") || Application.loadedLevelName.ToLower().Contains("3v3"))
		{
			numBotsOfEachTeam = 3;
		}
		else
		{
			numBotsOfEachTeam = 5;	
		}

    
    
    // find the player ship type & weapon type to bot select against.
    PlayerNode playerNode = null;
   
    if( uLink.Network.isServerOrCellServer == true ) {
      return; // not valid for servers
    }
    Messenger<PlayerNode>.BroadcastToAllListeners( "GetOfflinePlayerNode", ref playerNode );
    
    // A team of -1 means the local player is not placed yet, so the method retries rather than
    // building slots.
    if( (playerNode == null) || (playerNode.Metrics.Team == -1) ) {
      Invoke( "ChoosePlayers", 0.01f );
      return;
    }
    
     // The local player fills one place on its own team, so a 5-a-side team gets 4 bots.
     if( playerNode.Metrics.Team == m_Team ) {
        numBotsOfEachTeam--;
     }
    
    List<int> playerSpawnIds = new List<int>(m_PlayerSpawns.Length);
    for( Int32 spawnIndex = 0;spawnIndex < m_PlayerSpawns.Length; ++spawnIndex ) {
      playerSpawnIds.Add(spawnIndex);
    }
    
    // Each pass consumes one spawn index, so the bot count is limited by both the team size and
    // m_PlayerSpawns.Length. With 3 spawn entries and 4 bots wanted, only 3 slots are made.
    for( ;(numBotsOfEachTeam > 0) && (playerSpawnIds.Count > 0); --numBotsOfEachTeam ) {
      int randomSpawnId = UnityEngine.Random.Range(0, playerSpawnIds.Count);
      int spawnIndex = playerSpawnIds[randomSpawnId];
      SSpawnInfo prefabInfo = new SSpawnInfo();
      
      prefabInfo.playerRecord.m_IsBot = true;
      // m_TeamIndex is 1 plus the slots already on this team. The first bot gets 1 and the second
      // 2, since each added slot gets Team = m_Team.
      Int32 numOnTeam = 1; // count ourself
      foreach( SSpawnInfo info in m_PrefabsSpawned ) {
        if( info.playerRecord.Metrics.Team == m_Team ) {
          numOnTeam++;
        }
      }
      prefabInfo.playerRecord.m_TeamIndex = numOnTeam;      
      
      // Check for players on our team
      bool 	   isRandomPlayer = false;
      AIPlayerDefinitions.Def defDataNode = null;
      
      // Lobby teammates other than the local player are played by a bot using their own selections
      // and account ID. A teammate whose ID already has a slot is skipped. The loop does not
      // break, so when several qualify, the last one enumerated supplies the data.
      if( (uLink.Network.isServerOrCellServer != true) && (NetworkLobby_Client.sm_OfflinePlayerList != null) ) {
        foreach( NetworkLobby_Client.PlayerInfo pi in NetworkLobby_Client.sm_OfflinePlayerList.Values ) {
          
          // only keep going if its on our team, but not ourself
          if( (m_Team != pi.Team) || (pi.IsLocalPlayer == true) ) {
            continue;     
          }
          
          bool    isSpawned = false;
          foreach (var prefabSpawned in m_PrefabsSpawned)
          {
            if (prefabSpawned.playerRecord.Metrics.EndAccountID == pi.ID)
            {
              isSpawned = true;
              break;
            }
          }
          if (isSpawned == true) { continue; } // Check for dupiicates
          
          prefabInfo.playerRecord.Metrics.EndAccountID = pi.ID;
          
          defDataNode = new AIPlayerDefinitions.Def();
          defDataNode.Name            = pi.Username;          
          defDataNode.ShipType        = pi.SelectedShip;
          defDataNode.ShipSkin        = pi.SelectedShipSkin;
          defDataNode.AvatarType      = pi.SelectedAvatar;
          defDataNode.AvatarSkin      = pi.SelectedAvatarSkin;
          defDataNode.WeaponType      = pi.SelectedWeapon;
          defDataNode.WeaponSkin      = pi.SelectedWeaponSkin;
          defDataNode.FirstSpell      = pi.Ops[0];
          defDataNode.SecondSpell     = pi.Ops[1];   
          defDataNode.ShipMasteryLevel    = pi.ShipMasteryLevel;
          defDataNode.WeaponMasteryLevel  = pi.WeaponMasteryLevel;
          
          // This flag marks data copied from a lobby player, so the handle stays that player's
          // username.
          isRandomPlayer = true;
        }
      }
      
      // I can't find a player, make this random
      if( (defDataNode == null) && (null != m_PlayerDefinitionsPrefab) && (m_PlayerDefinitionsPrefab.m_Definitions.Length > 0) ) {
        List<AIPlayerDefinitions.Def> defList = new List<AIPlayerDefinitions.Def>();
        foreach (AIPlayerDefinitions.Def def in  m_PlayerDefinitionsPrefab.m_Definitions) {
          defList.Add (def);
        }
        
        if (uLink.Network.isServerOrCellServer == true)
        {
          foreach (PlayerNode player in NetworkObject.sm_Self.m_PlayerList)
          {
            if( player.Metrics.Team == m_Team )
            {
              RemoveEntriesByShipType (defList, player.Metrics.ShipType);
              RemoveEntriesByWeaponType (defList, player.Metrics.WeaponType);
            }
          }
        }
        else
        {
          // Make sure we dont instantiate the same bots
          if( playerNode != null && playerNode.Metrics.Team == m_Team )
          {
            RemoveEntriesByShipType (defList, playerNode.Metrics.ShipType);
            RemoveEntriesByWeaponType (defList, playerNode.Metrics.WeaponType);
          }
  
          foreach( SSpawnInfo info in m_PrefabsSpawned ) {
            if( info.playerRecord.Metrics.Team == m_Team )
            {
              RemoveEntriesByShipType (defList, info.playerRecord.Metrics.ShipType);
              RemoveEntriesByWeaponType (defList, info.playerRecord.Metrics.WeaponType);
            }
          }
        }
        
        if (defList.Count > 0)
        {
          int randomIndex = UnityEngine.Random.Range (0, defList.Count);
          defDataNode = defList[randomIndex];
        }
      }
      
      // If every preset was filtered out or none are configured, a default Def is used.
      if( defDataNode == null ) {
        defDataNode = new AIPlayerDefinitions.Def();
      }
      
      
      // Preset bots get a name built from their ship and weapon shop entries. Lobby players, and
      // spawners without a definitions prefab, use Def.Name.
      prefabInfo.playerRecord.Metrics.Handle       = (null != m_PlayerDefinitionsPrefab) && (isRandomPlayer == false) ? m_PlayerDefinitionsPrefab.GetFullBotName(defDataNode.ShipType, defDataNode.WeaponType) : defDataNode.Name;
      prefabInfo.playerRecord.Metrics.ShipType     = defDataNode.ShipType;  
      // A listener converts the ship index into its option ID; the weapon is converted the same
      // way below.
      Messenger<Int32, int >.BroadcastToAllListeners( MsgKeys.GetShipIDFromIndex, ref prefabInfo.playerRecord.Metrics.ShipType, ref prefabInfo.playerRecord.Metrics.ShipOptionID);
      prefabInfo.playerRecord.Metrics.SkinType     = defDataNode.ShipSkin;            
      prefabInfo.playerRecord.Metrics.AvatarType     = defDataNode.AvatarType;
      prefabInfo.playerRecord.Metrics.AvatarSkinType     = defDataNode.AvatarSkin;
      prefabInfo.playerRecord.Metrics.WeaponType   = defDataNode.WeaponType;
      Messenger<Int32, int >.BroadcastToAllListeners( MsgKeys.GetWeaponIDFromIndex, ref prefabInfo.playerRecord.Metrics.WeaponType, ref prefabInfo.playerRecord.Metrics.WeaponOptionID);
      prefabInfo.playerRecord.Metrics.WeaponSkinType   = defDataNode.WeaponSkin;          
      prefabInfo.playerRecord.Metrics.ShipMasteryLevel = defDataNode.ShipMasteryLevel;
      prefabInfo.playerRecord.Metrics.WeaponMasteryLevel = defDataNode.WeaponMasteryLevel;
      prefabInfo.playerRecord.m_Perks[0].Index     = defDataNode.FirstSpell;  
      prefabInfo.playerRecord.m_Perks[1].Index     = defDataNode.SecondSpell;  
      if (uLink.Network.isServerOrCellServer == true ) {
        NetworkObject.sm_Self.m_PlayerList.Add( prefabInfo.playerRecord );
      }
      // Staggers first appearance 2 to 10 seconds from now, since SpawnPlayers waits until this
      // time.
      prefabInfo.playerRecord.m_ReadyForRespawnTime = Time.time + UnityEngine.Random.Range( 2.0f, 10.0f );
      prefabInfo.playerRecord.Metrics.Team = m_Team;
      
      prefabInfo.prefabIndex = spawnIndex;
      m_PrefabsSpawned.Add( prefabInfo );
      // Removal is by position, so the chosen spawn index cannot be drawn again in this loop.
      playerSpawnIds.RemoveAt(randomSpawnId);
    }
  }
  
  protected override void OnEnable() {
    base.OnEnable();
    // Listeners are added on enable and removed in OnDisable, so a disabled spawner ignores these
    // messages.
    Messenger<bool, string>.AddListener( gameObject, "SetAISpawningEnabled", OnSetAISpawningEnabled );
    Messenger<GameObject, GameObject>.AddListener( gameObject, "UpdateSpawnerTarget", OnUpdateSpawnerTarget );
    Messenger<System.Collections.ArrayList>.AddListener( gameObject, "GetOfflineAI", OnGetOfflineAI );
    Messenger<PlayerNode>.AddListener( gameObject, "PlayerSpawned", OnPlayerSpawned );
    Messenger<bool>.AddListener( gameObject, MsgKeys.SetMobileControls, OnSetMobileControls );
  }

  protected override void OnDisable() {
    base.OnDisable();
    Messenger<bool, string>.RemoveListener( gameObject, "SetAISpawningEnabled", OnSetAISpawningEnabled );
    Messenger<GameObject, GameObject>.RemoveListener( gameObject, "UpdateSpawnerTarget", OnUpdateSpawnerTarget );
    Messenger<System.Collections.ArrayList>.RemoveListener( gameObject, "GetOfflineAI", OnGetOfflineAI );
    Messenger<PlayerNode>.RemoveListener( gameObject, "PlayerSpawned", OnPlayerSpawned );
    Messenger<bool>.RemoveListener( gameObject, MsgKeys.SetMobileControls, OnSetMobileControls );
  }

  /// <summary>
  /// Appends each slot's player record, alive or not, to the caller's list.
  /// </summary>
  private void OnGetOfflineAI(ref System.Collections.ArrayList list ) {
    foreach( SSpawnInfo info in m_PrefabsSpawned ) {
      list.Add( info.playerRecord );
    }
  }
  protected override void OnPlayersConnected(ref Int32 Players) {
    base.OnPlayersConnected( ref Players );
    // Pauses spawning whenever the reported player count drops below one.
    m_Paused = (Players < 1);
  }
  /// <summary>
  /// Runs for as long as the component lives once Start begins it. The timer only advances while
  /// active and unpaused, so paused time does not count toward the interval.
  /// </summary>
  public IEnumerator UpdateSpawnTimer() {
    while( true ) {
      yield return null;
      if( (m_IsActive == true) && (m_Paused == false) ) {
        m_SpawnTimer.Update( Time.deltaTime );
        if( m_SpawnTimer.GetIsElapsed() == true ) {
          SpawnPlayers();
          m_SpawnTimer.Reset();
        }
      }
    }
  }
  
  /// <summary>
  /// Removes every def whose ShipType equals the value passed as weaponType. Matches are collected
  /// first because removing from a List inside its own foreach would break the enumeration.
  /// </summary>
  public static void RemoveEntriesByShipType (List<AIPlayerDefinitions.Def> defList, Int32 weaponType)
  {
    List<AIPlayerDefinitions.Def> entriesToRemove = new List<AIPlayerDefinitions.Def>();
    
    foreach (var def in defList)
    {
      if (def.ShipType == weaponType)
      {
        entriesToRemove.Add (def);
      }
    }
    
    foreach (var def in entriesToRemove)
    {
      defList.Remove (def);
    }
    
  }
  /// <summary>
  /// Same two-pass removal as above, matching on WeaponType.
  /// </summary>
  public static void RemoveEntriesByWeaponType (List<AIPlayerDefinitions.Def> defList, Int32 weaponType)
  {
    List<AIPlayerDefinitions.Def> entriesToRemove = new List<AIPlayerDefinitions.Def>();
    
    foreach (var def in defList)
    {
      if (def.WeaponType == weaponType)
      {
        entriesToRemove.Add (def);
      }
    }
    
    foreach (var def in entriesToRemove)
    {
      defList.Remove (def);
    }
    
  }
  
  /// <summary>
  /// A slot spawns only when its object is gone and its respawn time has passed. m_NumSpawned
  /// counts every SpawnPlayer call, respawns included. For example, with m_MaxToSpawn 3, one bot's
  /// first spawn plus two respawns reaches the cap.
  /// </summary>
  private void SpawnPlayers() {
    foreach( SSpawnInfo prefabInfo in m_PrefabsSpawned ) {            
      if( (prefabInfo.obj == null) && (prefabInfo.playerRecord.m_ReadyForRespawnTime <= Time.time) ) { 
        if( ((m_MaxToSpawn <= 0) || (m_NumSpawned < m_MaxToSpawn)) ) {
           SpawnPlayer( prefabInfo );
           ++m_NumSpawned;
        }
      } 
    }
  }
  
  /// <summary>
  /// Turns a spawned ship into an AI ship. Unless mobileControls is set, it strips the Player
  /// component on non-servers and AchievementLoader everywhere. It then adds AI: components copied
  /// from the slot's AIPrefab, or a fresh AIControl when prefabIndex is out of range or that prefab
  /// is missing.
  /// </summary>
  private void SetupNewPlayerComponents( SSpawnInfo prefabInfo, Boolean mobileControls ) {    
    if (mobileControls == false )  { 
      if( uLink.Network.isServerOrCellServer == false ) { // Kill off client components
        MonoBehaviour pc = prefabInfo.obj.GetComponent( "Player" )   as MonoBehaviour;
        // At once: the spawn below alters the ship's energy this frame, which a Player passes on as the local player's.
        DestroyImmediate( pc ); 
      }
      MonoBehaviour achievement = prefabInfo.obj.GetComponent( "AchievementLoader" ) as MonoBehaviour;
      Destroy( achievement );
    } 

    if( (m_PlayerSpawns.Length <= prefabInfo.prefabIndex ) || (null == m_PlayerSpawns[prefabInfo.prefabIndex].AIPrefab) ) { 
      prefabInfo.obj.AddComponent<AIControl>();
    }
    else {
      Utilities.CopyComponents(m_PlayerSpawns[prefabInfo.prefabIndex].AIPrefab.gameObject, prefabInfo.obj, false); 
    }   
    
    // The local player's ship under mobile controls also gets dragon lord mode switched on.
    if( (m_MobileControls == true) && (prefabInfo.playerRecord.m_IsMe == true) ) {
      bool enableDragonLordMode = true;
      Messenger<bool>.Broadcast( prefabInfo.obj, MsgKeys.ToggleDragonLordMode, ref enableDragonLordMode, true );
    } 
    
    prefabInfo.timeToSpawn = float.MaxValue;     
  }
  /// <summary>
  /// Instantiates the ship, then wires it in order. Components are set up first, energy pools and a
  /// SpawnerNode are linked to the record, and the record and stats are pushed by messages.
  /// Appearance is set, hardpoints are upgraded to the record's levels, the achievement listener is
  /// ensured, and OnSpawnableSpawned finally hands over targets. With no spawnable for the ship
  /// type it returns and leaves obj null.
  /// </summary>
  private void SpawnPlayer( SSpawnInfo prefabInfo ) {
    if( (m_UsePlayerPrefabOverride == true) && (null != m_PlayerSpawns[prefabInfo.prefabIndex].playerPrefab) ) {
      prefabInfo.obj = SpawnPrefab( m_PlayerSpawns[prefabInfo.prefabIndex].playerPrefab );
    }
    else {
      Spawnable shipPrefab = null;
      Messenger<Int32, Spawnable>.BroadcastToAllListeners( MsgKeys.GetShipSpawnableFromIndex, ref prefabInfo.playerRecord.Metrics.ShipType, ref shipPrefab );
      
      if( null == shipPrefab ) {
        return;
      }
      
      prefabInfo.obj = SpawnPrefab( shipPrefab );
    }
    
    SetupNewPlayerComponents( prefabInfo, false );
    // Sets all Energy pools associated with this ship with PlayerNode
    EnergyPool[] pools = prefabInfo.obj.GetComponentsInChildren<EnergyPool>( true );
    foreach( EnergyPool pool in pools ) {
      pool.SetPlayerNode( prefabInfo.playerRecord );
    }    
    // The SpawnerNode links the record back to its ship; OnPlayerSpawned and OnSetMobileControls
    // reach the ship through m_ShipInstance.
    prefabInfo.playerRecord.m_SpawnedObject = new SpawnerNode();
    prefabInfo.playerRecord.m_SpawnedObject.m_ShipInstance = prefabInfo.obj.GetComponent<Spawnable>();
    
    
    Messenger<PlayerNode>.Broadcast( prefabInfo.obj , "SetPlayerNode", ref prefabInfo.playerRecord, true );
    Messenger<PlayerNode>.Broadcast( prefabInfo.obj , "RestoreStats", ref prefabInfo.playerRecord, true );
    
    Stats stat = prefabInfo.obj.GetComponent<Stats>() ;
    stat.SetLevel( prefabInfo.playerRecord.Metrics.Level );
    
    Messenger<Int32>.Broadcast( prefabInfo.obj , "SetUserShipSkinType", ref prefabInfo.playerRecord.Metrics.SkinType, true );    
    Messenger<Int32>.Broadcast( prefabInfo.obj , "SetUserAvatarType", ref prefabInfo.playerRecord.Metrics.AvatarType );
    Messenger<Int32>.Broadcast( prefabInfo.obj , "SetUserAvatarSkinType", ref prefabInfo.playerRecord.Metrics.AvatarSkinType );
    Messenger<Int32>.Broadcast( prefabInfo.obj , "SetUserWeaponType", ref prefabInfo.playerRecord.Metrics.WeaponType );
    Messenger<Int32>.Broadcast( prefabInfo.obj , "SetUserWeaponSkinType", ref prefabInfo.playerRecord.Metrics.WeaponSkinType );
    prefabInfo.obj.BroadcastMessage( "SetUserShipTier", prefabInfo.playerRecord.Metrics.ShipTier, SendMessageOptions.DontRequireReceiver );

    Stats        stats   = prefabInfo.obj.GetComponent<Stats>();
    Hardpoints   hp      = prefabInfo.obj.GetComponent<Hardpoints>();
    
    if( (null != hp) && (null != stats) ) {
      PlayerNode playerNode = prefabInfo.playerRecord;
      
      // Each loop upgrades one step at a time until the record's level is reached. A loadout at 1
      // with Loadout0 of 3 takes two calls; one already at or above the target gets none.
      int newLoadoutLevel = hp.GetLoadout( 0 ).GetUpgradeLevel();
      for( ; newLoadoutLevel < playerNode.Metrics.Loadout0; ++ newLoadoutLevel ) {
        hp.UpgradeLoadout( 0, false );
      }
      newLoadoutLevel = hp.GetLoadout( 1 ).GetUpgradeLevel();
      for( ; newLoadoutLevel < playerNode.Metrics.Loadout1; ++ newLoadoutLevel ) {
        hp.UpgradeLoadout( 1, false );
      }
      newLoadoutLevel = hp.GetLoadout( 2 ).GetUpgradeLevel();
      for( ; newLoadoutLevel < playerNode.Metrics.Loadout2; ++ newLoadoutLevel ) {
        hp.UpgradeLoadout( 2, false );
      }
      newLoadoutLevel = hp.GetLoadout( 3 ).GetUpgradeLevel();
      for( ; newLoadoutLevel < playerNode.Metrics.Loadout3; ++ newLoadoutLevel ) {
        hp.UpgradeLoadout( 3, false );
      }      
      
      // The ship upgrade package is raised the same way, up to Metrics.ShipLevel.
      int newUpgradeLevel = hp.m_ShipUpgradePackagePrefab.GetUpgradeLevel();
      for( ; newUpgradeLevel < playerNode.Metrics.ShipLevel; ++newUpgradeLevel ) {
         hp.UpgradeShipUpgradePackage( false );
      }
    }
    
    
    // The achievement listener is created once per record and kept across respawns.
    if( null == prefabInfo.playerRecord.Achievements.Listener ) {
      prefabInfo.playerRecord.Achievements.InitListener();
    }
    // Let host know the player spawned by making noise.
    OnSpawnableSpawned( prefabInfo.obj );
    Messenger<PlayerNode>.BroadcastToAllListeners( "AddedPlayer", ref prefabInfo.playerRecord );
  }
  
  public void OnSetAISpawningEnabled(ref Boolean IsEnabled, ref String SpawnerTag ) {
    // An empty tag addresses every AI spawner; otherwise only the spawner with a matching tag
    // reacts.
    if( (SpawnerTag == string.Empty) || (SpawnerTag == m_SpawnerTag) ) {
      m_IsActive = IsEnabled;
    }
  }

  protected override void OnSpawnableSpawned(GameObject NewObject) {
    base.OnSpawnableSpawned(NewObject);
    CopyTargetsToAI(NewObject);
  }
 
  /// <summary>
  /// Each array is sent only when it has entries; the patrol message also carries m_PatrolDistance.
  /// </summary>
  protected void CopyTargetsToAI( GameObject aiObj ) {
    if( m_Targets.Length > 0 ) {
      Messenger<Transform[]>.Broadcast( aiObj, "SetTargets", ref m_Targets, true );
    }
    if( m_Patrols.Length > 0 ) {
      Messenger<Transform[], Single>.Broadcast( aiObj, "SetPatrols", ref m_Patrols, ref m_PatrolDistance, true );
    }
    if( m_SafetyZones.Length > 0 ) {
      Messenger<Transform[]>.Broadcast( aiObj, "SetSafetyZones", ref m_SafetyZones, true );
    }    
  }
  
  /// <summary>
  /// On a change, finds the local player through GetPlayerList and, if it has a live ship on this
  /// team, switches control. Switching on enables or adds AIControl, copies components from the
  /// first AIPrefab and turns dragon lord mode on. Switching off turns dragon lord mode off and
  /// disables AIControl without removing it. It does nothing if the value is unchanged or no local
  /// player is found.
  /// </summary>
  protected void OnSetMobileControls(ref Boolean enable ) {
    if( m_MobileControls == enable ) {
      return;
    }
    
    m_MobileControls = enable;
    PlayerNode localPlayerNode  = null;
    ArrayList  playerList = new ArrayList();
    Messenger<ArrayList>.BroadcastToAllListeners( "GetPlayerList", ref playerList );
    
    foreach( PlayerNode node in playerList ) {
      if( node.m_IsMe == true ) {
        localPlayerNode = node;
        break;
      }
    }  
    
    if( localPlayerNode == null ) {
      return;
    }
    
    if( m_Team == localPlayerNode.Metrics.Team ) {
      GameObject spawnedObj = (null != localPlayerNode.m_SpawnedObject) && (null != localPlayerNode.m_SpawnedObject.m_ShipInstance) ? localPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject : null;
      if( null != spawnedObj ) {
        if( m_MobileControls == false ) {
          Boolean enableDragonLordMode = false;
          Messenger<bool>.Broadcast( spawnedObj, MsgKeys.ToggleDragonLordMode, ref enableDragonLordMode, true );
          AIControl ai = spawnedObj.GetComponent<AIControl>();
          if( null != ai ) {
            ai.enabled = false;
          }
        }
        else {
          AIControl ai = spawnedObj.GetComponent<AIControl>();
          if( null == ai ) {
            spawnedObj.AddComponent<AIControl>();
          }
          else {
            ai.enabled = true;
          }
          if( m_PlayerSpawns.Length > 0 ) {
            Utilities.CopyComponents(m_PlayerSpawns[0].AIPrefab.gameObject, spawnedObj, false); 
          }
          Boolean enableDragonLordMode = true;
          Messenger<bool>.Broadcast( spawnedObj, MsgKeys.ToggleDragonLordMode, ref enableDragonLordMode, true );
        }
      }
    }
    
  }
  
  /// <summary>
  /// Replaces every entry pointing at OldObj with NewObj's transform, in targets, patrols and
  /// safety zones alike.
  /// </summary>
  protected void OnUpdateSpawnerTarget(ref GameObject OldObj, ref GameObject NewObj ) {
    for( int i = 0; i < m_Targets.Length; ++i ) {
      if( (null != m_Targets[i]) && (m_Targets[i].gameObject == OldObj) ) {
        m_Targets[i] = NewObj.transform;
      }
    }    
     for( int i = 0; i < m_Patrols.Length; ++i ) {
      if( (null != m_Patrols[i]) && (m_Patrols[i].gameObject == OldObj) ) {
        m_Patrols[i] = NewObj.transform;
      }
    }
     for( int i = 0; i < m_SafetyZones.Length; ++i ) {
      if( (null != m_SafetyZones[i]) && (m_SafetyZones[i].gameObject == OldObj) ) {
        m_SafetyZones[i] = NewObj.transform;
      }
    }   
  }
  
  /// <summary>
  /// Adopts a ship spawned elsewhere. It only handles bots, disconnected players, bot-controlled
  /// players, or the local player under mobile controls, and only on this team. Connected clients
  /// skip it unless in the mobile case. A known record reuses its slot; any other record gets a new
  /// slot and a random unused spawn index.
  /// </summary>
  protected void OnPlayerSpawned( ref PlayerNode Node ) {
    Boolean mobileControls = (m_MobileControls == true) && (Node.m_IsMe == true);
    if( ((Node.IsDisconnected() == false) && (Node.m_IsPlayerUnderBotControl == false) && (Node.m_IsBot == false)) && (mobileControls == false) ) {
      return;    
    }
    if( Node.Metrics.Team != m_Team ) { 
      return; // not my team we we are definately not spawning this!!!
    }
    
    if( (uLink.Network.isClient == true) && (uLink.Network.status == uLink.NetworkStatus.Connected) && (mobileControls == false) ) {
      return;    // clients just need to know this aspect
    }
    
    Boolean done = false;
    foreach( SSpawnInfo info in m_PrefabsSpawned ) {      
      if( info.playerRecord == Node ) {
        info.obj = Node.m_SpawnedObject.m_ShipInstance.gameObject;
        SetupNewPlayerComponents( info, mobileControls );
        if( mobileControls == false ) {
          OnSpawnableSpawned( info.obj );
        }
        done = true;
        break;
      }
    }
    
    if( done == false ) {
      // must be a player that respawns
      SSpawnInfo info = new SSpawnInfo();
      
      info.obj = Node.m_SpawnedObject.m_ShipInstance.gameObject;
      info.playerRecord = Node;
      // Once every index is taken, prefabIndex stays at its default 0.
      if( m_AvailablePlayerSpawnIDs.Count > 0 ) {
        Int32 randomIndex = UnityEngine.Random.Range( 0, m_AvailablePlayerSpawnIDs.Count );
        info.prefabIndex = m_AvailablePlayerSpawnIDs[randomIndex];
        m_AvailablePlayerSpawnIDs.RemoveAt( randomIndex );
      }
      // The mobile-controlled local player is kept out of the slots, so this spawner neither
      // respawns it nor tracks its death.
      if( mobileControls == false ) {
        m_PrefabsSpawned.Add( info );
      }
      
      SetupNewPlayerComponents( info, mobileControls );
      if( mobileControls == false ) {
        OnSpawnableSpawned( info.obj );
      }
    }
    
  }
  
  /// <summary>
  /// Finds the slot owning the destroyed object and clears obj, which lets SpawnPlayers respawn it.
  /// On non-servers it also sets the next respawn time.
  /// </summary>
  protected override void OnSpawnableDestroyed( ref GameObject Spawnable  ) {
    // Stays true only if no other slot still has a live object.
    Boolean everyoneIsDead = true;
    foreach( SSpawnInfo prefabInfo in m_PrefabsSpawned ) {            
      if( prefabInfo.obj != null ) {  
        if( prefabInfo.obj == Spawnable ) {
          if( uLink.Network.isServerOrCellServer == false ) { // clients can locally control respawn - server will get info from the dragons themselves         
            if (m_UseDynamicRespawnTime == true)
            {
              float respawnTimeReduction = 0.0f;
              Messenger<float>.Broadcast( Spawnable, "GetRespawnTimeReduction", ref respawnTimeReduction, true );
              Respawn respawnComponent = Spawnable.GetComponent<Respawn>();
              float respawnTimeForShip = null != respawnComponent ? respawnComponent.m_RespawnTimeForShip : 0;
              float extraRespawnTime = 0;
              Messenger<float, Int32>.BroadcastToAllListeners( "GetExtraRespawnTime", ref extraRespawnTime, ref prefabInfo.playerRecord.Metrics.Level );
              respawnTimeForShip += extraRespawnTime;
                                                                                      
              // Example: a 10 s Respawn time plus 2 s extra gives 12; a reduction of 0.25 leaves 9
              // s. A reduction of 1 or more is clamped to 0 s.
              respawnTimeForShip = respawnTimeForShip - ( respawnTimeForShip * respawnTimeReduction );
              respawnTimeForShip = Mathf.Max( respawnTimeForShip, 0 );
              prefabInfo.playerRecord.m_ReadyForRespawnTime = Time.time + respawnTimeForShip;            
            }
            else
            {
              prefabInfo.playerRecord.m_ReadyForRespawnTime = Time.time + m_StaticRespawnTime;            
            }
          }
          prefabInfo.obj = null;
        }
        else {
          everyoneIsDead = false;
        }
      } 
    }
    // Needs a positive cap that has been reached, so unlimited spawners never send the empty
    // message.
    if( (everyoneIsDead == true) && (0 < m_MaxToSpawn ) && (m_NumSpawned >= m_MaxToSpawn) && (null != m_MessageSentWhenSpawnerEmpty) && (0 < m_MessageSentWhenSpawnerEmpty.Length) ) {
      Messenger.BroadcastToAllListeners( m_MessageSentWhenSpawnerEmpty );
    }    
  }  
}
