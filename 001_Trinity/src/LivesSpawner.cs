using UnityEngine;
using QuavaVo;
using System.Collections.Generic;
using QuavaVo.Localization;

/// <summary>
/// Modified spawner that controls how many times the player is able to respawn.
/// </summary>
public class LivesSpawner : Spawner
{
    [HideInInspector]
    public int m_TutorialTeam = -1;                     // The Team this player should be on for the Tutorial

    /// <summary>
    /// Hidden, default -1 for infinite lives. Zero means the player never spawns.
    /// </summary>
    [HideInInspector]
    public int m_NumLivesRemaining = -1;                // Number of times player is able to respawn -1 == Infinite lives

    /// <summary>
    /// The non-dynamic timer is built from this value in Awake.
    /// </summary>
    public float m_RespawnTime = 1.0f;                  // Time delay in seconds before respawning
    public bool m_UseShipList = true;                   // Determines whether or not to use the ship list to find the spawnable object to spawn
    
    /// <summary>
    /// A value of 0 or more replaces the index of perk slot 0 on every spawn.
    /// </summary>
    public int m_DefaultOp1 = -1;
    /// <summary>
    /// A value of 0 or more replaces the index of perk slot 1 on every spawn.
    /// </summary>
    public int m_DefaultOp2 = -1;
    
    /// <summary>
    /// When false, every respawn waits m_RespawnTime.
    /// </summary>
    public bool m_UseDynamicRespawnTime = false;    
    public float m_MediumDamageOffset = -0.35f;
    public float m_MediumResistanceOffset = 0.35f;
    public float m_HardDamageOffset = -0.6f;
    public float m_HardResistanceOffset = 0.6f;

    /// <summary>
    /// When true, these values replace the user's ship and loadout, even if m_UseShipList is false.
    /// </summary>
    public bool m_UseOverrides = false;
    public int m_OverrideShipType = 0;
    public int m_OverrideShipSkin = 0;
    public int m_OverrideWeaponType = 0;
    public int m_OverrideWeaponSkin = 0;
    public int m_OverrideAvatarType = 0;
    public int m_OverrideAvatarSkin = 0;
    public int m_OverrideShipMasteryLevel = 0;
    public int m_OverrideWeaponMasteryLevel = 0;
    public int m_OverrideShipTier = 0;
    
    public ForgeDefinition m_ForgeDefinition = null;
    public StatusEffect m_StatusEffectToApplyOnSpawn = null;

    Timer m_RespawnTimer = null;                        // Time that is used before respawning
    Vector3 m_SpawnableDestroyedPosition;               // Position the Spawnable was when it was destroyed
    /// <summary>
    /// Created on demand by OnGetPlayerNode and reused for the whole session.
    /// </summary>
    PlayerNode m_LocalClientMetrics = null;             // A player node that is shared to the client during single/local play
    bool m_RequiresRespawn = false;                     // Determines whether to respawn the player
    /// <summary>
    /// Counts every spawn, including the first, and is added to respawn message names.
    /// </summary>
    int m_RespawnCount = 0;
    /// <summary>
    /// Added to death message names.
    /// </summary>
    int m_DeathCount = 0;

    #region Monobehaviour Functions

    public override void Awake()
    {
        // Call Parent El'Classico
        base.Awake();

        // Set up the respawn timer
        m_RespawnTimer = new Timer( m_RespawnTime, true );
    }
    
    public override void Start()
    {
        // Check if the team is still default value set to random
        if( m_Team == -1 )
        {
            // Random.Range on ints excludes the upper bound, so the team is 0 or 1.
            m_Team = UnityEngine.Random.Range( 0, 2 );
        }
        
        if(m_TutorialTeam == -1)
        {
            m_TutorialTeam = UnityEngine.Random.Range( 0, 2);
        }

        if(TutorialManager.IsTutorialActive() == true)
        {
            // The tutorial team overrides m_Team here. In FirstSpawn, a local player listed in the
            // offline lobby overrides it again.
            m_Team = m_TutorialTeam;
        }

        // Call Base Class to Re Establish things
        base.Start();
        
        // Invoke the first spawn on a slight delay.
        bool bIsUserLoaded = false;
        Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref bIsUserLoaded);
        // If the user is not loaded yet, the first spawn waits for EndAPI:LoadUserInfoComplete
        // instead.
        if(bIsUserLoaded) Invoke("FirstSpawn", 0.01f);    
    }

    void OnLoadUserInfo()
    {
        Invoke("FirstSpawn", 0.01f);
    }

    // Handles assigning callbacks for the start
    protected override void OnEnable()
    {
        // Call Parent El'Classico
        base.OnEnable();

        Messenger<PlayerNode>.AddListener( gameObject, "GetOfflinePlayerNode", OnGetPlayerNode );
        Messenger.AddListener( gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo );
    }

    // Handles assigning callbacks for the end
    protected override void OnDisable()
    {
        // Call Parent El'Classico
        base.OnDisable();

        Messenger<PlayerNode>.RemoveListener( gameObject, "GetOfflinePlayerNode", OnGetPlayerNode );
        Messenger.RemoveListener( gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo );
    }
    #endregion
    
    #region Player Functions

    // Supplies the local player node when none was provided
    public void OnGetPlayerNode( ref PlayerNode Node )
    {
        // Fills the node only when no other listener did. All such callers share one lazily
        // created node.
        if( Node == null )
        {
            if( m_LocalClientMetrics == null )
            {
                m_LocalClientMetrics = new PlayerNode();
            }

            Node = m_LocalClientMetrics;
        }
    }

    // Spawns the player for the first time during the mission. Called in start
    void FirstSpawn()
    {
        // The missing braces are deliberate in effect: this check guards only the nested if below,
        // so profile setup runs only when neither a connected client nor a server. The lives check
        // further down runs in every case.
        if( !uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected )
        // Is the game a mission
        if( !uLink.Network.isServerOrCellServer )
            {
                // Achievements for calculation of things
                AchievementList achievements = null;
                Messenger<AchievementList>.BroadcastToAllListeners("GetAchievementList", ref achievements);

                // This player doesn't want their username to show
                string handle = "Anonymous";

                // If the user is logged in, their list should be populated with the proper account information
                PlayerNode node = null;
                // If the player node or the achievement list is not available yet, FirstSpawn
                // reschedules itself every 0.01 seconds. It returns before the lives check, so no
                // life is used while waiting.
                if(!Messenger<PlayerNode>.BroadcastToAllListeners( "GetOfflinePlayerNode", ref node ) || achievements == null)
                {
                    // Failed to find either due to the user not having picked up Account information yet or not loging in, try again later
                    Invoke("FirstSpawn", 0.01f);
                    return;
                }
                else
                {
                    // Mark the node as local
                    node.m_IsMe = true;

                    if (NetworkLobby_Client.sm_OfflinePlayerList != null)
                    {
                        // The first local player found in the lobby list decides the team.
                        foreach (NetworkLobby_Client.PlayerInfo playerInfo in NetworkLobby_Client.sm_OfflinePlayerList.Values)
                        {
                            if (playerInfo.IsLocalPlayer)
                            {
                                m_Team = playerInfo.Team;
                                break;
                            }
                        }
                    }

                    node.Metrics.Team = m_Team;

                    QuavaVoAPIModels.UserRecord userInfo = null;
                    Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userInfo);
    
                    // Without user info, the handle stays "Anonymous" and account metrics are left
                    // unchanged.
                    if (userInfo == null)
                    {
                        Debug.LogWarning("userInfo not found, anonymous user.");
                    }
                    else
                    {
                        handle = userInfo.Handle;
                        node.Metrics.AccountLevel = userInfo.Lvl;
                        node.Metrics.EndAccountID = userInfo.EndAccountID;
                        node.Metrics.Rating = userInfo.Rating;
                    }

                    node.Metrics.HonorFriendly = QuavaVoAPIUtilities.GetOptionCount(258);
                    node.Metrics.HonorHelpful = QuavaVoAPIUtilities.GetOptionCount(260);
                    node.Metrics.HonorOpponent = QuavaVoAPIUtilities.GetOptionCount(261);
                    node.Metrics.HonorTeamwork = QuavaVoAPIUtilities.GetOptionCount(259);
                    node.Metrics.Handle = handle;

                    // Default both Perk cooldowns to 0 as they are equipped with only normal repair
                    if(node.m_Perks.Length > 1)
                    {
                        // The length check makes sure both perk slots exist before they are
                        // written.
                        node.m_Perks[0].CoolDown = 0;
                        node.m_Perks[1].CoolDown = 0;
                    }
                }
            }

        // If lives remain, spawn the player
        if( LivesRemain() )
        {
            Spawn();

            // Lessen the amount of lives remaining since we've 
            // spawned, unless the number of lives is infinite
            if( !LivesAreInfinite() )
            {
                // The first spawn takes its life after spawning, while Update takes it before each
                // respawn. Starting with 3 lives: first spawn leaves 2, the deaths at 2 and 1 each
                // respawn, and the death at 0 ends play. That is three spawns in total.
                --m_NumLivesRemaining;
            }
        }
    }

    // Called from MonoBehaviour update
    public void Update()
    {
        // Check if the spawner requires respawn
        if( m_RequiresRespawn && m_RespawnTimer.GetIsRunning(false) )
        {
            // Update the respawn timer
            m_RespawnTimer.Update( Time.deltaTime );

            // Check if the respawn timer is complete
            if( m_RespawnTimer.GetIsElapsed() )
            {
                // Lessen the amount of lives remaining, unless the number of lives is infinite
                if( !LivesAreInfinite() )
                {
                    --m_NumLivesRemaining;
                }

                Spawn();
            }
        }
    }
    #endregion

    #region Overridden Functions

    // Spawns the player if not already spawed
    public override void Spawn()
    {
        // If we are using ship list attempt to grab the respective spawnable to use
        // for currently equipped user ship. we alter m_SpawnablePrefabs[0] as this is
        // normally intended for gear spawning purposes, however our spawning system
        // demands prefabs so currently I see a need for the lives spawner. Where
        // the interface spawner just need functionality
        if( m_UseShipList || m_UseOverrides )
        {
            int nShipIndex = 0;
            if(m_UseOverrides)
            {
                nShipIndex = m_OverrideShipType;
            }
            else
            {
                Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref nShipIndex);
            }
            // Slot 0 must exist before it is passed by ref, or the lookup below would index past
            // an empty array.
            if( m_SpawnablePrefabs.Length == 0 )
            {
                m_SpawnablePrefabs = new Spawnable[1];
            }

            // The lookup writes the ship prefab into slot 0 in place, and base.Spawn reads it from
            // there.
            Messenger<int, Spawnable>.BroadcastToAllListeners(MsgKeys.GetShipSpawnableFromIndex, ref nShipIndex, ref m_SpawnablePrefabs[0] );
        }

        // Call parent El'Classico
        base.Spawn();

        // At this point the spawner doesn't require respawn
        m_RequiresRespawn = false;
    }

    /// <summary>
    /// Determines whether lives remain to spawn the object this spawner controls
    /// </summary>
    /// <returns>True if lives remain, False otherwise</returns>
    public bool LivesRemain()
    {
        // Zero lives means no spawn. With 0 set at start, FirstSpawn never spawns.
        return ( LivesAreInfinite() || m_NumLivesRemaining > 0 );
    }

    // A spawned ship takes its player node, its stats, and the user's skins, avatar, weapon and tier
    public static void SetShipUser( GameObject Spawnable, PlayerNode node )
    {
        Messenger<PlayerNode>.Broadcast( Spawnable, "SetPlayerNode", ref node, true );
        Messenger<PlayerNode>.Broadcast( Spawnable, "RestoreStats", ref node, true );

        Messenger<int>.Broadcast(Spawnable, "SetUserShipSkinType", ref node.Metrics.SkinType, true);
        Messenger<int>.Broadcast(Spawnable, "SetUserAvatarType", ref node.Metrics.AvatarType);
        Messenger<int>.Broadcast(Spawnable, "SetUserAvatarSkinType", ref node.Metrics.AvatarSkinType);
        Messenger<int>.Broadcast(Spawnable, "SetUserWeaponType", ref node.Metrics.WeaponType);
        Messenger<int>.Broadcast(Spawnable, "SetUserWeaponSkinType", ref node.Metrics.WeaponSkinType);
        // DontRequireReceiver keeps Unity from logging an error when no component handles this.
        Spawnable.BroadcastMessage("SetUserShipTier", node.Metrics.ShipTier,SendMessageOptions.DontRequireReceiver );
    }

    // Called when user specified spawned object is spawned
    protected override void OnSpawnableSpawned( GameObject Spawnable )
    {
        base.OnSpawnableSpawned( Spawnable );

        if( uLink.Network.isServerOrCellServer )
        {
            Utilities.LogDateWarning( "Running LivesSpawner On the Server!" );
            return;
        }

        // Get the local player node
        PlayerNode node = null;
        // This relies on OnGetPlayerNode supplying a node. The calls below dereference it without
        // a check.
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref node);

        if(m_UseOverrides)
        {
            node.Metrics.ShipType = m_OverrideShipType;
            node.Metrics.SkinType = m_OverrideShipSkin;
            node.Metrics.AvatarType = m_OverrideAvatarType;
            node.Metrics.AvatarSkinType = m_OverrideAvatarSkin;
            node.Metrics.WeaponType = m_OverrideWeaponType;
            node.Metrics.WeaponSkinType = m_OverrideWeaponSkin;
            node.Metrics.ShipMasteryLevel = m_OverrideShipMasteryLevel;
            node.Metrics.WeaponMasteryLevel = m_OverrideWeaponMasteryLevel;
            node.Metrics.ShipTier = m_OverrideShipTier;
        }
        else
        {
            Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref node.Metrics.ShipType);
            Messenger<int>.BroadcastToAllListeners("GetUserShipSkinType", ref node.Metrics.SkinType);
            Messenger<int>.BroadcastToAllListeners("GetUserAvatarType", ref node.Metrics.AvatarType);
            Messenger<int>.BroadcastToAllListeners("GetUserAvatarSkinType", ref node.Metrics.AvatarSkinType);
            Messenger<int>.BroadcastToAllListeners("GetUserWeaponType", ref node.Metrics.WeaponType);
            Messenger<int>.BroadcastToAllListeners("GetUserWeaponSkinType", ref node.Metrics.WeaponSkinType);
        }

        // Ship and weapon indices become option IDs here. The mastery and tier lookups below, and
        // the Survival option lookups, need these IDs.
        Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetShipIDFromIndex, ref node.Metrics.ShipType, ref node.Metrics.ShipOptionID);
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref node.Metrics.WeaponType, ref node.Metrics.WeaponOptionID );
        
        if(!m_UseOverrides)
        {
            node.Metrics.ShipMasteryLevel = QuavaVoAPIUtilities.GetMasteryLevel(node.Metrics.ShipOptionID);
            node.Metrics.WeaponMasteryLevel = QuavaVoAPIUtilities.GetMasteryLevel(node.Metrics.WeaponOptionID);
            node.Metrics.ShipTier = QuavaVoAPIUtilities.GetHighestTier(node.Metrics.ShipOptionID);
        }

        // A new SpawnerNode on every spawn. FinishPlayerRespawn reads the ship instance from it,
        // so this must come before that call.
        node.m_SpawnedObject = new SpawnerNode();
        node.m_SpawnedObject.m_ShipInstance = Spawnable.GetComponent<Spawnable>();
        node.m_SpawnedObject.m_NView = node.m_SpawnedObject.m_ShipInstance.networkView;

        // Update the perks on the player node
        EnergyPool[] energyPools = Spawnable.GetComponentsInChildren<EnergyPool>(true);
        foreach( EnergyPool pool in energyPools )
        {
            pool.SetPlayerNode( node );
        }

        if(m_DefaultOp1 >= 0)
        {
            node.m_Perks[ 0 ].Index = m_DefaultOp1;
        }
        
        if(m_DefaultOp2 >= 0)
        {
            node.m_Perks[ 1 ].Index = m_DefaultOp2;
        }
        
        // Update perks after they've been loaded
        node.UpdatePerkCooldownsOnRespawn();

        // Get the new user's options
        Messenger<Dictionary<int,QuavaVoAPIModels.UserOption>>.BroadcastToAllListeners("EndAPI:GetUserOptions", ref node.m_PlayerOptions);

        Messenger<PlayerNode>.BroadcastToAllListeners( "PlayerSpawned", ref node );
        SetShipUser( Spawnable, node );
        
        // Update Techs
        node.ApplyAllTech();
        
        // Apply the Forge Loadout...
        node.ApplyForgeLoadout(m_ForgeDefinition);

        // Apply Adventure Mode Difficulty Damage Modifiers.
        GameMode.GameModeEnum nGameMode = GameMode.GameModeEnum.All;
        Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref nGameMode);
        if(nGameMode == GameMode.GameModeEnum.Survival)
        {
            string szDamageOffsetString = null;
            string szResistanceOffsetString = null;
            float fDamageOffset = 0.0f;
            float fResistanceOffset = 0.0f;
            float weaponDamageOffset = 0;
            float extraResistanceOffset = 0.0f;
            int playerLoadout = 0;
            int damageAwardedOptionCategory = 4446;
            QuavaVoAPIModels.Option option = null;

            // Apply settings for the mobile settings
            QuavaVoAPIUtilities.GetOption(damageAwardedOptionCategory, out option, QuavaVo.Localization.Locale.xx);
            // These offsets are applied only on mobile. The category option is still read on every
            // platform.
            if(option != null)
            {
                if(option.Extras != null && option.Extras.TryGetValue("damage", out szDamageOffsetString))
                    fDamageOffset = float.Parse(szDamageOffsetString, System.Globalization.CultureInfo.InvariantCulture);
                if(option.Extras != null && option.Extras.TryGetValue("resistance", out szResistanceOffsetString))
                    fResistanceOffset = float.Parse(szResistanceOffsetString, System.Globalization.CultureInfo.InvariantCulture);
                if(PlatformExtraInfo.IsMobile(true))
                {
                    Messenger<float>.Broadcast(Spawnable, "AddDamageIncrease", ref fDamageOffset, true);
                    EnergyPool.Type type = EnergyPool.Type.HEALTH;
                    Messenger<EnergyPool.Type, float>.Broadcast(Spawnable, "AddDamageAdjust", ref type, ref fResistanceOffset, true);
                }
            }

            // Apply settings for the PlayerShip
            QuavaVoAPIUtilities.GetOption( node.Metrics.ShipOptionID, out option, QuavaVo.Localization.Locale.xx );
            if(option != null)
            {
                if(option.Extras != null && option.Extras.TryGetValue("damage0", out szDamageOffsetString))
                {
                    weaponDamageOffset = float.Parse(szDamageOffsetString, System.Globalization.CultureInfo.InvariantCulture);
                    Debug.LogWarning("--- found damage offset of dragon0 [" + weaponDamageOffset + "] ---");
                    playerLoadout = 0;
                    // Ship extras damage0 and damage1 map to loadout indices 0 and 1.
                    Messenger<float, int>.Broadcast(Spawnable, "AddDamageIncreaseByLoadoutIndex", ref weaponDamageOffset, ref playerLoadout, true);
                }
                if(option.Extras != null && option.Extras.TryGetValue("damage1", out szDamageOffsetString))
                {
                    weaponDamageOffset = float.Parse(szDamageOffsetString, System.Globalization.CultureInfo.InvariantCulture);
                    Debug.LogWarning("--- found damage offset of dragon1 [" + weaponDamageOffset + "] ---");
                    playerLoadout = 1;
                    Messenger<float, int>.Broadcast(Spawnable, "AddDamageIncreaseByLoadoutIndex", ref weaponDamageOffset, ref playerLoadout, true);
                }
                if(option.Extras != null && option.Extras.TryGetValue("resistance", out szResistanceOffsetString))
                {
                    extraResistanceOffset = float.Parse(szResistanceOffsetString, System.Globalization.CultureInfo.InvariantCulture);
                    fResistanceOffset += extraResistanceOffset;
                    Debug.LogWarning("--- found resistance offset of dragon [" + extraResistanceOffset + "] ---");
                    EnergyPool.Type type = EnergyPool.Type.HEALTH;
                    Messenger<EnergyPool.Type, float>.Broadcast(Spawnable, "AddDamageAdjust", ref type, ref extraResistanceOffset, true);
                }
            }
            
            // Apply settings for the Weapon
            QuavaVoAPIUtilities.GetOption( node.Metrics.WeaponOptionID, out option, QuavaVo.Localization.Locale.xx );
            if(option != null)
            {
                if(option.Extras != null && option.Extras.TryGetValue("damage0", out szDamageOffsetString))
                {
                    weaponDamageOffset = float.Parse(szDamageOffsetString, System.Globalization.CultureInfo.InvariantCulture);
                    Debug.LogWarning("--- found damage offset of weapon0 [" + weaponDamageOffset + "] ---");
                    // Weapon extras damage0 and damage1 map to loadout indices 2 and 3, after the
                    // ship's two.
                    playerLoadout = 2;
                    Messenger<float, int>.Broadcast(Spawnable, "AddDamageIncreaseByLoadoutIndex", ref weaponDamageOffset, ref playerLoadout, true);
                }
                if(option.Extras != null && option.Extras.TryGetValue("damage1", out szDamageOffsetString))
                {
                    weaponDamageOffset = float.Parse(szDamageOffsetString, System.Globalization.CultureInfo.InvariantCulture);
                    Debug.LogWarning("--- found damage offset of weapon1 [" + weaponDamageOffset + "] ---");
                    playerLoadout = 3;
                    Messenger<float, int>.Broadcast(Spawnable, "AddDamageIncreaseByLoadoutIndex", ref weaponDamageOffset, ref playerLoadout, true);
                }
                if(option.Extras != null && option.Extras.TryGetValue("resistance", out szResistanceOffsetString))
                {
                    extraResistanceOffset = float.Parse(szResistanceOffsetString, System.Globalization.CultureInfo.InvariantCulture);
                    fResistanceOffset += extraResistanceOffset;
                    Debug.LogWarning("--- found resistance offset of weapon [" + extraResistanceOffset + "] ---");
                    EnergyPool.Type type = EnergyPool.Type.HEALTH;
                    Messenger<EnergyPool.Type, float>.Broadcast(Spawnable, "AddDamageAdjust", ref type, ref extraResistanceOffset, true);
                }
            }
                    
            // Apply settings for the Difficulty setting        
            if(GlobalSettings.sAdventureDifficulty == 1)
            {
                fDamageOffset = m_MediumDamageOffset;
                fResistanceOffset = m_MediumResistanceOffset;
                Messenger<float>.Broadcast(Spawnable, "AddDamageIncrease", ref fDamageOffset, true);
                EnergyPool.Type type = EnergyPool.Type.HEALTH;
                Messenger<EnergyPool.Type, float>.Broadcast(Spawnable, "AddDamageAdjust", ref type, ref fResistanceOffset, true);
            }
            else if(GlobalSettings.sAdventureDifficulty == 2)
            {
                fDamageOffset = m_HardDamageOffset;
                fResistanceOffset = m_HardResistanceOffset;
                Messenger<float>.Broadcast(Spawnable, "AddDamageIncrease", ref fDamageOffset, true);
                EnergyPool.Type type = EnergyPool.Type.HEALTH;
                Messenger<EnergyPool.Type, float>.Broadcast(Spawnable, "AddDamageAdjust", ref type, ref fResistanceOffset, true);
            }
        }

        Messenger<int>.BroadcastToAllListeners("SetLocalTeam", ref node.Metrics.Team );
        
        float respawnTime = 0.0f;
        // A zero time is sent on spawn. The death path sends the actual delay.
        Messenger<float>.BroadcastToAllListeners("ShowRespawnPanel", ref respawnTime );
        
        // The node is shared across respawns, so the listener is set up only once.
        if(null == node.Achievements.Listener)
        {
            node.Achievements.InitListener();
        }
        FinishPlayerRespawn(node);
        
        Messenger<PlayerNode>.BroadcastToAllListeners("AddedPlayer", ref node );
        
        // Apply status effect to the spawned player, if indicated.
        if (m_StatusEffectToApplyOnSpawn != null)
        {
            // The effect comes from the object pool, not a fresh Instantiate.
            GameObject o = GameObjectPoolManager.Instantiate(m_StatusEffectToApplyOnSpawn.gameObject);
            StatusEffect effect = o.GetComponent<StatusEffect>();
            effect.SetOriginator(gameObject, node, null);
            effect.Fire(Spawnable);
        }
    }

    // Called when out spawned object gets destroyed
    protected override void OnSpawnableDestroyed( ref GameObject Spawnable )
    {
        // Stored only for a non-null object. Otherwise the previous death position stays in use.
        if( null != Spawnable )
        {
            m_SpawnableDestroyedPosition = Spawnable.transform.position;
        }

        // Update the last death position of the node, if lives remain
        if( LivesRemain() )
        {
            m_RequiresRespawn = true;

            float respawnTime = m_RespawnTime;

            // Only call on client or local server
            if( !uLink.Network.isServerOrCellServer
            &&  ( !uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected ) )
            {
                PlayerNode node = null;
                Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref node );

                // Attempt to clean up the networked object
                if( node.m_SpawnedObject != null 
                &&  null != node.m_SpawnedObject.m_ShipInstance
                &&  node.m_SpawnedObject.m_ShipInstance.gameObject == Spawnable )
                {
                    node.m_SpawnedObject = null;

                    // Calculate the respawn time dynamically if enabled
                    if( m_UseDynamicRespawnTime )
                    {
                        float respawnTimeModifier = 0.0f;
                        Messenger<float>.Broadcast( Spawnable, "GetRespawnTimeReduction", ref respawnTimeModifier, true );
        
                        Respawn respawnScript = Spawnable.GetComponent<Respawn>();
                        respawnTime = ( null != respawnScript ? respawnScript.m_RespawnTimeForShip : 0.0f );
        
                        float fNumRespawnsExtendedBy = 0.0f;
                        Messenger<float, int>.BroadcastToAllListeners( "GetExtraRespawnTime", ref fNumRespawnsExtendedBy, ref node.Metrics.Level );

                        respawnTime += fNumRespawnsExtendedBy;
                        // Reduction is a fraction of the total delay. Example: ship time 5 plus 1
                        // extra gives 6, and a 0.25 reduction gives 6 - 1.5 = 4.5 seconds. A
                        // reduction above 1 goes negative and is clamped to 0 on the next line.
                        respawnTime -= ( respawnTime * respawnTimeModifier );
                        respawnTime = Mathf.Max( respawnTime, 0.0f );

                        // Update the respawn timer
                        m_RespawnTimer = new Timer( respawnTime, false );
                    }
                    else
                    {
                        // Update the respawn timer
                        m_RespawnTimer.Reset();
                    }

                    // Update the Perk cooldown when respawn
                    node.m_PerkCooldownUpdateOnRespawn = -respawnTime;

                    // Record Player Statistics
                    node.m_LastDiedTime = Time.time;
                    node.m_LastDiedPosition = Spawnable.transform.position;
                    node.m_RevealMap = false;

                    // Calculate the time that the next ship is ready for respawn
                    node.m_ReadyForRespawnTime = Time.time + respawnTime;

                    // Attempt to display each panel and sub panels
                    Messenger<float>.BroadcastToAllListeners( "ShowRespawnPanel", ref respawnTime );

                    // Increment the death count
                    ++m_DeathCount;
                
                    // Broadcast for anyone who cares that the local player died
                    Messenger.BroadcastToAllListeners("LocalPlayerDied");

                    // Message that takes the number of respawns into account
                    Messenger.BroadcastToAllListeners("LocalPlayerDied" + m_DeathCount);
                }
            }
            else
            {
                // Outside local play, the existing timer is just restarted with its current
                // duration.
                m_RespawnTimer.Reset();
            }
        }

        // Call parent El'Classico
        base.OnSpawnableDestroyed( ref Spawnable );
    }

    protected override void AssignNewObjectPosition( GameObject NewObject )
    {
        // Only the first spawn uses the base placement. Every later spawn is placed from the
        // stored death position.
        if( m_NumSpawnablesSpawned == 1 )
        {
            base.AssignNewObjectPosition( NewObject );
        }
        else
        {
            // Translate moves relative to the object's current position. The last death x/y is
            // added to wherever the object already is, with the spawner's own z.
            NewObject.transform.Translate( m_SpawnableDestroyedPosition.x, m_SpawnableDestroyedPosition.y, transform.position.z, Space.World );
        }
    }

    /// <summary>
    /// Gets the position in world space that is valid for spawning a new object in reference to the spawner's position
    /// </summary>
    /// <param name="fRadius">The distance from the spawner to allow an object to spawn in world space</param>
    /// <returns>The position vector of spawning a new object in world space</returns>
    protected override Vector3 GetNewObjectPosition( float fRadius )
    {
        int npcTeam = m_Team;

        PlayerNode node = null;
        Messenger<PlayerNode>.BroadcastToAllListeners( "GetOfflinePlayerNode", ref node );
        if (node != null)
        {
            npcTeam = node.Metrics.Team;
        }

        Vector3 cVec = Vector3.zero;
        Messenger<Vector3, int>.BroadcastToAllListeners("GetValidSpawnPosition", ref cVec, ref npcTeam);
        // Vector3.zero means no listener gave a position, so a real spawn point at the origin also
        // falls back to the base placement.
        if(cVec != Vector3.zero) {
          return cVec;
        }

        return base.GetNewObjectPosition( fRadius );
    }
    #endregion

    #region Helper Functions

    /// <summary>
    /// Determines whether the number of lives is infinite on this spawner
    /// </summary>
    /// <returns>True if lives are infinite, False otherwise</returns>
    private bool LivesAreInfinite()
    {
        // Any negative count means infinite lives, not only -1.
        return ( m_NumLivesRemaining < 0 );
    }

    // Fires messages to complete the player respawn
    private void FinishPlayerRespawn( PlayerNode entry )
    {
        // Reset Energy
        GameObject spawnedShip = entry.m_SpawnedObject.m_ShipInstance.gameObject;
        // Upgrades are applied before the energy fill below, so the fill runs on the upgraded
        // ship.
        ApplyPreExistingShipUpgrades( entry, entry.m_SpawnedObject.m_ShipInstance.gameObject );
        Messenger<GameObject>.Broadcast( spawnedShip, "CompletelyFillEnergy", ref spawnedShip );

        // May cause issue causing level to reload.
        Messenger<GameObject>.BroadcastToAllListeners("PlayerRespawned", ref spawnedShip);

        // Increment the respawn count
        ++m_RespawnCount;
        
        // Broadcast for anyone who cares that the local player respawned
        Messenger.BroadcastToAllListeners("LocalPlayerRespawned");

        // Message that takes the number of respawns into account
        Messenger.BroadcastToAllListeners("LocalPlayerRespawned" + m_RespawnCount);

        // Record player stats on respawn
        entry.Metrics.Respawn();
    }

    // Apply the total [experience gained] upgrades to the ship
    void ApplyPreExistingShipUpgrades( PlayerNode entry, GameObject Ship )
    {
        Stats stats = Ship.GetComponent<Stats>();
        Hardpoints hardpoints = Ship.GetComponent<Hardpoints>();
        
        if( null != hardpoints && null != stats )
        {
            // Each loop upgrades from the ship's current level up to the level stored in the
            // metrics. Example: current 1, stored 3 gives two upgrades. A ship already at or above
            // the stored level is left as is.
            for(int i = hardpoints.GetLoadout(0).GetUpgradeLevel(); i < entry.Metrics.Loadout0; i++)
            {
                hardpoints.UpgradeLoadout(0, false);
            }
            
            for(int i = hardpoints.GetLoadout(1).GetUpgradeLevel(); i < entry.Metrics.Loadout1; i++)
            {
                hardpoints.UpgradeLoadout(1, false);
            }
            
            for(int i = hardpoints.GetLoadout(2).GetUpgradeLevel(); i < entry.Metrics.Loadout2; i++)
            {
                hardpoints.UpgradeLoadout(2, false);
            }
            
            for(int i = hardpoints.GetLoadout(3).GetUpgradeLevel(); i < entry.Metrics.Loadout3; i++)
            {
                hardpoints.UpgradeLoadout(3, false);
            }

            // The ship upgrade package follows the same rule, using ShipLevel.
            for(int i = hardpoints.m_ShipUpgradePackagePrefab.GetUpgradeLevel(); i < entry.Metrics.ShipLevel; i++)
            {
                hardpoints.UpgradeShipUpgradePackage(false);
            }
        }
    }
    #endregion
}
