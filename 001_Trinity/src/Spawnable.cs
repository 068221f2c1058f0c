using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Network = uLink.Network;

// Required components for the Spawnable (DON'T MOVE THIS FROM THE TOP)
[RequireComponent(typeof(PrefabPointer))]
public class Spawnable : ActOnDisable
{
	// Important: these determine archetype of object.
	public BasicEffect m_SpawnEffect;
	public BasicEffect m_DeathEffect;

    public int m_MinimumLevel = 0;  // Minimum level for being an enemy

	// Determines how immunity is calculated
	public enum EImmunity
	{
		WHILE_ALL,	// Immune while all specified objects remain (default)
		WHILE_ONE,	// Immune while ANY specified objects remain
	}

	// Objects that determine immunity from damage
	public Transform[] m_ImmunityObjects;
	public EImmunity m_ImmunitySelection;
    public bool DestroySelfWhenImmunityGone = false;
    private bool m_EnabledAtAwake = true;

	public GameObject m_BasePieceToSpawn = null;
	private GameObject m_spawnedBasePiece = null;

	// Common boolean toggles
	public bool m_AlwaysVisible = false;// TRUE == do not perform visibility checks
    public bool m_IsCloaked = false;
	public bool m_UsesVisibility = false;
	public bool m_HasTeamCircle = false;
	public bool m_IsAdvanced = false; // Only some spawnables use AdvancedDamageable
	public bool m_CanBePlayer = false;
	
	// Team determines where a spawnable belongs and what type it is
	public int m_Team = -1;
    private int m_PlayersTeam = -1;
    private int m_TeamKilledBy = -1;

    // message <player> has been killed :(
    public string m_MessageOnDeath = string.Empty;

    // Discriptor text for mouse over effect.
    public string m_DiscriptorText = string.Empty;

    // Prefab to override default visibility trigger with.
    public GameObject m_VisibilityTriggerOverride = null;

	// Store player information (usually reference to a player object).
	private PlayerNode m_PlayerNode = null;

	// Track which object this spawned from (done at spawn time).
	private GameObject m_SpawningGameObject = null;
	
	// Store these for future use (we instantiate TeamCircles at SetTeam time (if round started) or at startup - ignoring teams).
	private GameObject m_GameTeamCircle = null;
	private GameObject m_VisibilityTrigger = null;
	
	// Copies to keep track of them.
	private GameObject m_VisibilityTriggerInstance = null;
	private GameObject m_TeamCircleObject = null;

    // Track the killer (if any).
    private GameObject m_KillingGameObject = null;
    private PlayerNode m_KillingPlayerNode = null;
    private List<AggroList.DamagerInfo> m_KillingAssists = null;

	// Effects to apply
	private Dictionary<StatusEffectApplyStatus.WhenToApply, HashSet<StatusEffect[]>> m_StatusEffectsToApply = null;

	// Damage/Heal adjustments (increases (positive), decreases (negative); think of this like AllyBoost v1).
	private float m_HealIncreaseAddition = 0f;
    private float[] m_HealIncreaseAdditionByLoadout = new float[6];
	private float m_DamageIncreaseAddition = 0f;
    private float[] m_DamageIncreaseAdditionByLoadout = new float[6];
	private bool m_HasEnergyPool = false;

	// Registered messages
	private bool m_Registered_DestroySpawnedObjects = false;

    // Dispell 
    private Dictionary<GameObject, int> m_DispelResults = null;

	// Energy steal.
	private float[] m_EnergyStealAddition = new float[System.Enum.GetValues(typeof(EnergyPool.Type)).Length];

	// Keep track of the objects immunity state for network objects.
	private bool m_LastSentImmuneStatus;

	// Functions
	// Called when spawnable awakes.
	public override void Awake()
	{
        // Records the enabled state the prefab starts with, so PoolAwake can put a reused object
        // back into it.
        m_EnabledAtAwake = enabled;

		// Create collections on awake, since spawnables start disabled.
		m_StatusEffectsToApply = m_IsAdvanced ? new Dictionary<StatusEffectApplyStatus.WhenToApply, HashSet<StatusEffect[]>>() : null;

        // Cached once. OnEnable and OnDisable pick which listeners to add and remove from this and
        // the other flags, so the flags must not change while the component is enabled, or removal
        // will not match registration.
        m_HasEnergyPool = null != GetComponent<EnergyPool>();

		// Log a warning if attach is true on the death effect (should be false; copy is made on every use with no attachment collider).
        if ( null != m_DeathEffect && m_DeathEffect.m_Attach )
        {
			Debug.LogError(name + " Death Effect (" + m_DeathEffect.name + ") trying to attach - uncheck the attach box!");
			// The death effect is a shared asset that is copied on each use, so the flag is
			// cleared on the asset itself.
			m_DeathEffect.m_Attach = false;
		}
	}
	
	/// <summary>
	/// Resets per-instance state when a pooled object is reused. Unity calls Start only once per
	/// component, so it is queued again here for reused objects.
	/// </summary>
	private void PoolAwake()
	{
		// Null out local copies of objects.
		m_spawnedBasePiece = null;

        m_PlayerNode = null;

        m_SpawningGameObject = null;

		// Nulls only become setup at instantiation time.
		m_GameTeamCircle = null;
		m_VisibilityTrigger = null;

		m_VisibilityTriggerInstance = null;
		m_TeamCircleObject = null;
        m_PlayersTeam = -1;
        m_TeamKilledBy = -1;

        m_KillingGameObject = null;
        m_KillingPlayerNode = null;
        m_KillingAssists = null;

		// Create collections on awake, since spawnables start disabled.
		m_StatusEffectsToApply = m_IsAdvanced ? new Dictionary<StatusEffectApplyStatus.WhenToApply, HashSet<StatusEffect[]>>() : null;

		m_HealIncreaseAddition = 0f;
		m_DamageIncreaseAddition = 0f;
		// A fresh array also drops any array handed in through SetEnergySteal, instead of zeroing
		// the caller's array.
		m_EnergyStealAddition = new float[ System.Enum.GetValues( typeof( EnergyPool.Type ) ).Length ];

		for (int i = 0; i < m_HealIncreaseAdditionByLoadout.Length; ++i)
		{
			m_HealIncreaseAdditionByLoadout[i] = 0f;
		}

		for (int i = 0; i < m_DamageIncreaseAdditionByLoadout.Length; ++i)
		{
			m_DamageIncreaseAdditionByLoadout[i] = 0f;
		}

		// Make sure the object state is set properly.
		if (enabled != m_EnabledAtAwake)
		{
			// The object may have been left disabled when it returned to the pool.
			enabled = m_EnabledAtAwake;
		}

		// We run this early on, because we ASPIRE to be done by the time Start runs on NetworkObjects and beyond.
		if (enabled)
		{
			// A zero delay runs Start on a later update, not inside this call.
			Invoke("Start", 0f);
		}
	}

	// Listeners are enabled here
    public override void OnEnable()
    {
        base.OnEnable();

		// Register base spawnable messages.
		Messenger<int>.AddListener( gameObject, "GetTeam", OnGetTeam );
		Messenger<int>.AddListener(gameObject, "SetTeam", OnSetTeam);
        Messenger<bool>.AddListener(gameObject, "GetIsCloaked", OnGetIsCloaked);
		
		if( m_HasEnergyPool )
		{
			Messenger<int>.AddListener(gameObject, "SetTeamKilledBy", OnSetTeamKilledBy);
			Messenger<int>.AddListener(gameObject, "GetTeamKilledBy", OnGetTeamKilledBy);
			Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo>>.AddListener(gameObject, "SetKiller", OnSetKiller);
            Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo>>.AddListener(gameObject, "GetKiller", OnGetKiller);
			Messenger<uLink.NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);			
		}
		
		if( m_HasTeamCircle )
		{
			Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
		}

		// Only some spawnables use status effects.
		if( m_IsAdvanced )
		{
			// Register advanced spawnable messages.
			Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.AddListener(gameObject, "GetStatusEffectsToApply", OnGetStatusEffectsToApply);
			Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.AddListener(gameObject, "AddStatusEffectsToApply", OnAddStatusEffectsToApply);
			Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.AddListener(gameObject, "RemoveStatusEffectsToApply", OnRemoveStatusEffectsToApply);

			Messenger<float>.AddListener(gameObject, "AddDamageHealIncrease", OnAddDamageHealIncrease);
			Messenger<float>.AddListener(gameObject, "AddHealIncrease", OnAddHealIncrease);
			Messenger<float>.AddListener(gameObject, "GetHealIncrease", OnGetHealIncrease);
            Messenger<float, int>.AddListener(gameObject, "AddHealIncreaseByLoadoutIndex", OnAddHealIncreaseByLoadoutIndex);
            Messenger<float, int>.AddListener(gameObject, "GetHealIncreaseByLoadoutIndex", OnGetHealIncreaseByLoadoutIndex);
			Messenger<float>.AddListener(gameObject, "AddDamageIncrease", OnAddDamageIncrease);
			Messenger<float>.AddListener(gameObject, "GetDamageIncrease", OnGetDamageIncrease);
            Messenger<float, int>.AddListener(gameObject, "AddDamageIncreaseByLoadoutIndex", OnAddDamageIncreaseByLoadoutIndex);
            Messenger<float, int>.AddListener(gameObject, "GetDamageIncreaseByLoadoutIndex", OnGetDamageIncreaseByLoadoutIndex);

			Messenger<EnergyPool.Type, float>.AddListener(gameObject, "AddEnergySteal", OnAddEnergySteal);
			Messenger<float[]>.AddListener(gameObject, "GetEnergySteal", OnGetEnergySteal );

            // Dispel receiver for AOE dispel effects.
            Messenger<GameObject, int>.AddListener(gameObject, "DispelActivityUpdate", OnDispelActivityUpdate);
		}

		// Only some spawnables can also be 'players'.
		if( m_CanBePlayer )
		{
			// Register player spawnable messages.
			Messenger<PlayerNode>.AddListener(gameObject, "SetPlayerNode", OnSetPlayerNode);
            Messenger<PlayerNode>.AddListener(gameObject, "GetPlayerNode", OnGetPlayerNode);
			Messenger<int>.AddListener(gameObject, "NumKillsAltered", OnNumKillsAltered);
			Messenger<int>.AddListener(gameObject, "NumDeathsAltered", OnNumDeathsAltered);
		}
		
		// Certain spawnables are cleared by the tutorial (level creators will spawn these at start and provide a tag that should be spawned (and can be cleared).
		if( TutorialManager.IsTutorialActive() )
		{
			Messenger<string>.AddListener(gameObject, "DestroySpawnedObjects", OnDestroySpawnedObjects);
			// Tutorial state can change between enable and disable, so removal follows this flag
			// rather than asking the tutorial again.
			m_Registered_DestroySpawnedObjects = true;
		}
		
		if( m_UsesVisibility )
		{
			Messenger<HashSet<Collider>>.AddListener(gameObject, "GetNearEnemies", OnGetNearEnemies);
		}
	}

    public override void OnDisable()
    {
        base.OnDisable();

		// Unregister base spawnable messages.
		Messenger<int>.RemoveListener( gameObject, "GetTeam", OnGetTeam );
		Messenger<int>.RemoveListener(gameObject, "SetTeam", OnSetTeam);
        Messenger<bool>.RemoveListener(gameObject, "GetIsCloaked", OnGetIsCloaked);
		
		if( m_HasEnergyPool )
		{
			Messenger<int>.RemoveListener(gameObject, "SetTeamKilledBy", OnSetTeamKilledBy);
			Messenger<int>.RemoveListener(gameObject, "GetTeamKilledBy", OnGetTeamKilledBy);
			Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo>>.RemoveListener(gameObject, "SetKiller", OnSetKiller);
            Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo>>.RemoveListener(gameObject, "GetKiller", OnGetKiller);
			Messenger<uLink.NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);			
		}
		
		if( m_HasTeamCircle )
		{
			Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
		}

		// If the spawnable uses status effects, unregister the messages for them.
		if( m_IsAdvanced )
		{
			Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.RemoveListener(gameObject, "GetStatusEffectsToApply", OnGetStatusEffectsToApply);
			Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.RemoveListener(gameObject, "AddStatusEffectsToApply", OnAddStatusEffectsToApply);
			Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.RemoveListener(gameObject, "RemoveStatusEffectsToApply", OnRemoveStatusEffectsToApply);

			Messenger<float>.RemoveListener(gameObject, "AddDamageHealIncrease", OnAddDamageHealIncrease);
			Messenger<float>.RemoveListener(gameObject, "AddHealIncrease", OnAddHealIncrease);
			Messenger<float>.RemoveListener(gameObject, "GetHealIncrease", OnGetHealIncrease);
            Messenger<float, int>.RemoveListener(gameObject, "AddHealIncreaseByLoadoutIndex", OnAddHealIncreaseByLoadoutIndex);
            Messenger<float, int>.RemoveListener(gameObject, "GetHealIncreaseByLoadoutIndex", OnGetHealIncreaseByLoadoutIndex);
			Messenger<float>.RemoveListener(gameObject, "AddDamageIncrease", OnAddDamageIncrease);
			Messenger<float>.RemoveListener(gameObject, "GetDamageIncrease", OnGetDamageIncrease);
            Messenger<float, int>.RemoveListener(gameObject, "AddDamageIncreaseByLoadoutIndex", OnAddDamageIncreaseByLoadoutIndex);
            Messenger<float, int>.RemoveListener(gameObject, "GetDamageIncreaseByLoadoutIndex", OnGetDamageIncreaseByLoadoutIndex);

			Messenger<EnergyPool.Type, float>.RemoveListener(gameObject, "AddEnergySteal", OnAddEnergySteal);
			Messenger<float[]>.RemoveListener(gameObject, "GetEnergySteal", OnGetEnergySteal );

            // Dispel receiver for AOE dispel effects.
            Messenger<GameObject, int>.RemoveListener(gameObject, "DispelActivityUpdate", OnDispelActivityUpdate);
		}

		// Only some spawnables ever became players.
		if( m_CanBePlayer )
		{
			// Unregister player spawnable messages.
			Messenger<PlayerNode>.RemoveListener( gameObject, "SetPlayerNode", OnSetPlayerNode ); 
			Messenger<PlayerNode>.RemoveListener( gameObject, "GetPlayerNode", OnGetPlayerNode ); 
			Messenger<int>.RemoveListener(gameObject, "NumKillsAltered", OnNumKillsAltered);
			Messenger<int>.RemoveListener(gameObject, "NumDeathsAltered", OnNumDeathsAltered);
		}
		
		if( m_Registered_DestroySpawnedObjects )
		{
			Messenger<string>.RemoveListener( gameObject, "DestroySpawnedObjects", OnDestroySpawnedObjects );
			m_Registered_DestroySpawnedObjects = false;
		}
		
		if( m_UsesVisibility )
		{
			Messenger<HashSet<Collider>>.RemoveListener(gameObject, "GetNearEnemies", OnGetNearEnemies);
		}
		
		// On disable (not destroy), we need to destroy this effect since we instantiated it internally.
		if( null != m_spawnedBasePiece )
		{
			// The base piece is not parented to this object, so it must be destroyed by hand. The
			// reference is cleared only in PoolAwake.
			GameObject.Destroy( m_spawnedBasePiece );
		}

		// Cancel all pending invokes for this class.
		CancelInvoke();
    }
	
	public void OnPoolDestroy()
	{
		RemoveManagedObjects();
	}

    public void OnDestroy()
    {
		RemoveManagedObjects();
    }

	/// <summary>
	/// Called from both pool teardown and OnDestroy. Nulling the references keeps the second call
	/// from destroying again.
	/// </summary>
	public void RemoveManagedObjects()
	{
		if (m_VisibilityTriggerInstance != null)
		{
			Destroy(m_VisibilityTriggerInstance);
			m_VisibilityTriggerInstance = null;
		}
		
		if (m_TeamCircleObject != null)
		{
			Destroy(m_TeamCircleObject);
			m_TeamCircleObject = null;
		}		
	}
	
    public void OnGetTeam(ref int Team)
    {
        Team = m_Team;
    }

    public void OnSetTeam(ref int Team)
    {
        m_Team = Team;
    }

    public void Start()
    {
		if( null != m_SpawnEffect )
		{
			// Without a player node the effect plays as not ours.
			bool isMine = null != m_PlayerNode ? m_PlayerNode.m_IsMe : false;
			BasicEffect.PlayEffect( gameObject, m_SpawnEffect, null, false, m_Team, isMine );
		}

		// Setup immunity for this spawned object if appropriate.
		ProcessImmunityObjects();	// Does NOT check immunity for network clients (when called from here)
		
		// Only spawnables that show visibility or a team circle fetch the local team and prefabs
		// from the manager.
		if( m_UsesVisibility || m_HasTeamCircle )
		{
			// Get current local team, circle object, and visibility trigger from gameplaymanager (it tracks these things for us).
			Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_PlayersTeam);
			Messenger<GameObject>.BroadcastToAllListeners("GetCircleUI", ref m_GameTeamCircle);
			// Since some spawnables may not be 'standard' just let us override this.
			if( m_VisibilityTriggerOverride == null )
			{
				Messenger<GameObject>.BroadcastToAllListeners("GetVisibilityTrigger", ref m_VisibilityTrigger);
			}
			else
			{
				m_VisibilityTrigger = m_VisibilityTriggerOverride;
			}
			
			// Team circles exist only on clients and only for a valid team. Servers and team -1
			// get just the visibility trigger, which still needs m_UsesVisibility.
			if( m_Team != -1 && !Network.isServerOrCellServer )
			{
				// Visibility trigger is also added, since we need to display on mini map.
				AddTeamCircle();

				ChangeTeamTexture texture = gameObject.GetComponent<ChangeTeamTexture>();
				if (texture != null)
				{
				// Setup our local textrure
				    Messenger<int>.Broadcast(gameObject, "ChangeTeamTexture", ref m_Team);
				}
			}
			else
			{
				// Add the visibility trigger, but don't add a team circle.
				AddVisibilityTrigger();
			}
		}

		// Server doesn't replicate this, so no need to check if client (we check above).  Data is just client-side.
		if (!Network.isServerOrCellServer && null != m_BasePieceToSpawn )
		{
			m_spawnedBasePiece = GameObject.Instantiate( m_BasePieceToSpawn, gameObject.transform.position, Quaternion.identity ) as GameObject;

			// Polls each second until the spawnable has moved away from the base piece, snaps the
			// piece to it once, then stops. Later moves are not followed.
			InvokeRepeating("UpdateBasePiecePosition", 1.0f, 1.0f );
		}
		
        // A spawner may be spawning things over network now, and expect those objects to know who spawned them.
        // We want to check here for that situation, and attempt to invoke anything that was waiting before the spawned objects have started.
        // More details, the message is broadcast ONLY if object is spawned (well DISABLED at time of initial request)
        // With this extra check, we broadcast after Spawnable.Start has been called, which is WAY preferable.
        if( Network.isClient && Network.status == uLink.NetworkStatus.Connected && null == m_SpawningGameObject )
        {
            OnSpawned( null );
        }
    }
	
	private void ProcessImmunityObjects()
	{
		// Cancel first so that calling this again through SetImmunityObjects does not stack a
		// second repeating CheckImmune.
		CancelInvoke("CheckImmune");
		if (m_ImmunityObjects.Length > 0)
		{
			// Guilty until proven innocent - force damageable to start immune
			bool IgnoredObjectsAreNull = true;
			foreach (Transform target in m_ImmunityObjects)
			{
				if (target != null)
				{
					IgnoredObjectsAreNull = false;
					break;	// Have one, so no work to do
				}
			}

			if (!IgnoredObjectsAreNull)
			{
				bool isInvuln = true;
				EnergyPool.Type hType = EnergyPool.Type.HEALTH;
				Messenger<EnergyPool.Type, bool>.Broadcast(gameObject, MsgKeys.SetInvulnerable, ref hType, ref isInvuln, true);
				
				// Periodically check for immunity removal
				if ((!Network.isClient || Network.status != uLink.NetworkStatus.Connected) || Network.isServerOrCellServer)
				{
					InvokeRepeating("CheckImmune", 1.0f, 1.0f);
				}
				
				// m_LastSentImmuneStatus starts false, so the first server pass sends the immune
				// state once. Later passes send nothing until the state changes.
				if( Network.isServerOrCellServer && m_LastSentImmuneStatus != isInvuln )
				{
					m_LastSentImmuneStatus = isInvuln;
					NetworkManager.RPC( networkView, "RPCUpdateInvuln", uLink.RPCMode.Others, isInvuln );
				}
				
			}	
		}	
	}
	
	private void UpdateBasePiecePosition()
	{
		if( null != m_BasePieceToSpawn && transform.position != m_spawnedBasePiece.transform.position )
		{
			m_spawnedBasePiece.transform.position = transform.position;

			CancelInvoke("UpdateBasePiecePosition");
		}
	}

	/**
	 *	
	 *	Visibility trigger is used to perform visibility checks on secondary colliders. Use to trigger things appearing on mini map, etc (but not team circles).
	 * 
	 **/
	private void AddVisibilityTrigger()
	{
		if( !m_UsesVisibility )
		{
			return;
		}
		
		if( null != m_VisibilityTrigger && null == m_VisibilityTriggerInstance)
		{
			m_VisibilityTriggerInstance = GameObject.Instantiate( m_VisibilityTrigger, gameObject.transform.position, Quaternion.identity ) as GameObject;
			if( null != m_VisibilityTriggerInstance )
			{
				// Parenting moves the trigger with this object, so its own FollowShip is removed.
				m_VisibilityTriggerInstance.transform.parent = gameObject.transform;

				FollowShip visFollow = m_VisibilityTriggerInstance.GetComponent<FollowShip>();
				if( null != visFollow )
				{
					Destroy( visFollow );
				}
				
				TestTeamVisibility visTeamTrigger = m_VisibilityTriggerInstance.GetComponent<TestTeamVisibility>();
				if( null != visTeamTrigger )
				{
					// The team is copied only when the trigger is created; a later SetTeam does
					// not reach it.
					visTeamTrigger.m_Team = m_Team;
					visTeamTrigger.FollowObject = gameObject;
					visTeamTrigger.m_AlwaysVisible = m_AlwaysVisible;
				}
			}
		}
	}
	
	/**
	 *	Team Circles are used to indicate players from teams -teams are controlled on demand - round must start, team must be valid.
	 * 
	 **/
	public void AddTeamCircle()
	{
		if( m_HasTeamCircle && null != m_GameTeamCircle )
		{
			// The circle is not parented; FollowShip keeps it on the object, and
			// RemoveManagedObjects destroys it.
			m_TeamCircleObject = GameObject.Instantiate( m_GameTeamCircle, gameObject.transform.position, Quaternion.identity ) as GameObject;
			
			if( null != m_TeamCircleObject )
			{
				// Used to ensure circle UI follows around player ship.
				FollowShip colorFollow = m_TeamCircleObject.GetComponent<FollowShip>();
				if (null != colorFollow)
				{
					colorFollow.ForceFollow(gameObject);
				}
				
				UpdateTeamCircleObjectColor();
			}
		}
		
		AddVisibilityTrigger();
	}
	
	private void UpdateTeamCircleObjectColor()
	{
		if( null != m_TeamCircleObject )
		{
			MeshRenderer CircleRenderer = m_TeamCircleObject.GetComponentInChildren<MeshRenderer>();
			if (null != CircleRenderer)
			{
				// Colour and texture depend on whether this team matches the local player's team,
				// not on the team index: same team uses m_Team1Texture, any other uses
				// m_Team0Texture.
				CircleRenderer.renderer.material.SetColor("_TintColor", PlayerNode.GetRelativeTeamColor(m_Team == m_PlayersTeam));
			}

			ChangeTeamTexture texture = m_TeamCircleObject.GetComponent<ChangeTeamTexture>();
			if (texture != null)
			{
				if (m_Team == m_PlayersTeam)
				{
					CircleRenderer.renderer.material.SetTexture("_MainTex", texture.m_Team1Texture);
				}
				else
				{
					CircleRenderer.renderer.material.SetTexture("_MainTex", texture.m_Team0Texture);
				}
			}
		}
	}
	
	private void OnSetTeamKilledBy(ref int Team)
    {
        m_TeamKilledBy = Team;
    }

    private void OnGetTeamKilledBy(ref int Team)
    {
        Team = m_TeamKilledBy;
    }

    private void OnSetKiller(ref GameObject KillingGameObject, ref PlayerNode KillingPlayerNode, ref List<AggroList.DamagerInfo> KillingAssists)
    {
        m_KillingGameObject = KillingGameObject;
        m_KillingPlayerNode = KillingPlayerNode;    // Sometimes a player! We DO have to track this, so we can award points or something if this object is killed in PVP!
        m_KillingAssists = KillingAssists;
    }

    private void OnGetKiller(ref GameObject KillingGameObject, ref PlayerNode KillingPlayerNode, ref List<AggroList.DamagerInfo> KillingAssists)
    {
        KillingGameObject = m_KillingGameObject;
        KillingPlayerNode = m_KillingPlayerNode;    // Sometimes a player! We DO have to track this, so we can award points or something if this object is killed in PVP!
        KillingAssists = m_KillingAssists;
    }

	private void OnListenForPlayer( ref uLink.NetworkPlayerWrapper Player, ref bool Enabled )
	{
		// Only the server answers, and only for objects with an assigned view ID.
		if( Enabled && Network.isServerOrCellServer && null != networkView && networkView.viewID != uLink.NetworkViewID.unassigned )
		{
			// Force the objects immunity status onto clients.
			bool isInvuln = true;
			EnergyPool.Type hType = EnergyPool.Type.HEALTH;
			// isInvuln starts true, so if no listener answers, the joining player is told the
			// object is immune.
			Messenger<EnergyPool.Type, bool>.Broadcast( gameObject, MsgKeys.GetInvulnerable, ref hType, ref isInvuln, true );
			
			// The current state, immune or not, is pushed to the joining player.
			NetworkManager.RPC( networkView, "RPCUpdateInvuln", Player.np, isInvuln );
		}
	}

    // When the local team changes, update the team circle color.
    private void OnSetLocalTeam(ref int LocalTeam)
    {
        m_PlayersTeam = LocalTeam;
		
		UpdateTeamCircleObjectColor();
    }

    // Called after some tiem, to determine if Immunity objects have all been removed yet.
    public void CheckImmune()
    {
        // Runs every second from ProcessImmunityObjects. For example, with 3 immunity objects
        // under WHILE_ONE and 2 destroyed, removedCount is 2, not 3, so the object stays immune
        // until the last one goes.
        int removedCount = 0;
        bool enableInvincible = true;
        foreach (Transform target in m_ImmunityObjects)
        {
            enableInvincible = true;
            // If any of the targets are removed (IE: NULL), then count the removal
            if (null == target)
            {	
				removedCount++;
				// Under WHILE_ALL a single missing object ends immunity at once. Under WHILE_ONE
				// the loop keeps counting, and immunity ends only when every entry is null.
				if( EImmunity.WHILE_ALL == m_ImmunitySelection )
				{
					enableInvincible = false;
					removedCount = m_ImmunityObjects.Length;	// Ensure dump out of enableInvincible determination
					break;
				}
            }
        }

        // If all of the objects have been removed, then disable invicibility.
        if (removedCount == m_ImmunityObjects.Length)
        {
			// Only a standalone game stops polling here. The server keeps the repeat running, so
			// this block runs again each second after immunity has ended. Connected clients never
			// started the repeat.
			if( !Network.isClient || Network.status != uLink.NetworkStatus.Connected || Network.isServerOrCellServer )
			{
				// We want to cease operations if the object is networked and we're a client
				// We DO need to continue, however, if some wretched single-player user is playing on SP with network-created stuff...
	            if( !Network.isServerOrCellServer )
					CancelInvoke("CheckImmune");
			}
			
			enableInvincible = false;
			bool isInvuln = false;
			EnergyPool.Type hType = EnergyPool.Type.HEALTH;
			Messenger<EnergyPool.Type, bool>.Broadcast(gameObject, MsgKeys.SetInvulnerable, ref hType, ref isInvuln, true);
			
			if( DestroySelfWhenImmunityGone )
			{
                // networkView may be null, we have local objects which are not tied to the network (cannot use uLink.Network.Destroy on them...)
				if( Network.isServerOrCellServer && null != networkView && networkView.viewID != uLink.NetworkViewID.unassigned )
				{
					// This is a network instantiated object- destroy it.
					uLink.Network.Destroy(gameObject);
				}
				else
				{
					// Not network instantiated, destroy normally.
					GameObjectPoolManager.Destroy(gameObject, true);
				}				
			}
			else if( Network.isServerOrCellServer && m_LastSentImmuneStatus != enableInvincible )
			{
				m_LastSentImmuneStatus = enableInvincible;
				NetworkManager.RPC( networkView, "RPCUpdateInvuln", uLink.RPCMode.Others, enableInvincible );
			}
			
        }
    }
	
	[RPC]
	protected void RPCUpdateInvuln( bool isInvuln )
	{		
		// Servers and standalone games ignore this RPC.
		if( !Network.isClient || Network.status != uLink.NetworkStatus.Connected )
			return;	// Only clients can do this.  Similarly, ignore if we have been CLOSED (since this will be called via RPC)

		bool enableInvincible = isInvuln;		
		EnergyPool.Type hType = EnergyPool.Type.HEALTH;
		Messenger<EnergyPool.Type, bool>.Broadcast(gameObject, MsgKeys.SetInvulnerable, ref hType, ref enableInvincible, true);
	}

    public void OnSpawned( GameObject SpawningGameObject )
    {
        m_SpawningGameObject = SpawningGameObject;

        GameObject go = gameObject;
        Messenger<GameObject, GameObject>.BroadcastToAllListeners("OnSpawnableCreated", ref go, ref m_SpawningGameObject);
    }
	
    // Assumes Believes the item to be advanced, but it uses this function.
    public void OnGetStatusEffectsToApply(ref StatusEffect[] EffectsToApply, ref StatusEffectApplyStatus.WhenToApply When)
    {
		// Returns every registered effect for the given time, flattened. For example, arrays of 2
		// and 3 effects give 5 entries. The order follows the set, and an empty array is returned
		// when none are registered, never null.
		HashSet<StatusEffect[]> effects = null;
        if( m_StatusEffectsToApply.TryGetValue(When, out effects) )
        {
            List<StatusEffect> effectList = new List<StatusEffect>();
            foreach (StatusEffect[] effectArray in effects)
            {
                foreach (StatusEffect currEffect in effectArray)
                {
                    effectList.Add(currEffect);
                }
            }

            EffectsToApply = effectList.ToArray();
        }
        else
        {
            EffectsToApply = new StatusEffect[0];
        }
    }

    public void OnAddStatusEffectsToApply(ref StatusEffect[] EffectsToApply, ref StatusEffectApplyStatus.WhenToApply When)
    {
		HashSet<StatusEffect[]> effects = null;

		if( !m_StatusEffectsToApply.TryGetValue( When, out effects ) )
        {
            effects = new HashSet<StatusEffect[]>();
            m_StatusEffectsToApply.Add(When, effects);
        }
        // Arrays are compared by reference, so adding the same array twice keeps one entry.
        // Removal needs the same array instance that was added.
        effects.Add(EffectsToApply);
    }

    public void OnRemoveStatusEffectsToApply(ref StatusEffect[] EffectsToApply, ref StatusEffectApplyStatus.WhenToApply When)
    {
		HashSet<StatusEffect[]> effects = null;

		if (m_StatusEffectsToApply.TryGetValue(When, out effects))
        {
            effects.Remove(EffectsToApply);
        }
    }

	/// <summary>
	/// The same value goes to both the heal bonus and the damage bonus.
	/// </summary>
	private void OnAddDamageHealIncrease( ref float increase )
	{
		OnAddHealIncrease( ref increase );
		OnAddDamageIncrease( ref increase );
	}
	private void OnAddHealIncrease( ref float increase )
	{
		// Cumulative: pass a negative value to take a bonus back. SetHealIncrease overwrites the
		// total instead.
		m_HealIncreaseAddition += increase;
	}

	private void OnGetHealIncrease( ref float increase )
	{
		increase = m_HealIncreaseAddition;
		// try to find out if we have modified effects
		List<StatusEffectEnergyDeltaAdjust> modEffects = null;
		Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref modEffects, true);

		if (modEffects != null)
		{
			// there's just this one for most spawnables!
			for (int i = 0; i < modEffects.Count; ++i)
			{
				StatusEffectEnergyDeltaAdjust effect = modEffects[i];

				// can actually be null even though the array itself isn't all the time :D
				if (null != effect && effect.m_AppliesToHealingDealt && !effect.m_UseLoadoutIndexStatusEffect)
				{
					// For example, a stored bonus of 0.1 plus an effect with m_DeltaAdjust 0.2 and
					// a dynamic modifier of 0.5 returns 0.2.
					increase += effect.m_DeltaAdjust*effect.GetDynamicModifier(gameObject);
				}
			}
		}		
	}

    public void SetHealIncrease( float increase )
    {
        m_HealIncreaseAddition = increase;
    }

    private void OnGetHealIncreaseByLoadoutIndex( ref float increase, ref int LoadoutIndex )
    {
        // There are six loadout slots, 0 to 5. A larger index leaves the caller's value unchanged.
        if( LoadoutIndex >= m_HealIncreaseAdditionByLoadout.Length )
        {
            Debug.LogWarning("Trying To Get Heal Increase Beyond Supported Loadout Count: "+LoadoutIndex);
            return;
        }

        increase = m_HealIncreaseAdditionByLoadout[LoadoutIndex];
	
		// try to find out if we have modified effects
		List<StatusEffectEnergyDeltaAdjust> modEffects = null;
		Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref modEffects, true);

		if(modEffects != null)
		{
			// Look through all the StatusEffectEnergyDeltaAdjust for this one
			// (since we only have one heal increase after all)
			for (int i = 0; i < modEffects.Count; ++i)
			{
				StatusEffectEnergyDeltaAdjust effect = modEffects[i];
				
				// can actually be null even though the array itself isn't all the time :D
				if (null != effect && effect.m_AppliesToHealingDealt && effect.m_UseLoadoutIndexStatusEffect && LoadoutIndex < effect.m_LoadoutsToApplyEffect.Length && effect.m_LoadoutsToApplyEffect[LoadoutIndex])
				{
					increase += effect.m_DeltaAdjust*effect.GetDynamicModifier(gameObject);
				}
			}
		}		
    }

	private void OnAddHealIncreaseByLoadoutIndex( ref float increase, ref int LoadoutIndex )
	{
		if( LoadoutIndex >= m_HealIncreaseAdditionByLoadout.Length )
		{
            Debug.LogWarning("Trying To Add Heal Increase Beyond Supported Loadout Count: "+LoadoutIndex);
			return;
		}

		// Unlike the overall bonus, the per-loadout value is replaced, not summed.
		m_HealIncreaseAdditionByLoadout[LoadoutIndex] = increase;
	}

    public void SetImmunityObjects( Transform[] objects )
    {
        // An empty array keeps the current immunity objects but still reprocesses them. The
        // entries are copied, so later edits to the caller's array have no effect.
        if (objects.Length > 0)
		{
            m_ImmunityObjects = new Transform[objects.Length];
            for ( int i = 0; i < objects.Length; i++)
            {
                m_ImmunityObjects[i] = objects[i];
            }
        }

        ProcessImmunityObjects();
    }

	private void OnAddDamageIncrease( ref float increase )
	{
		m_DamageIncreaseAddition += increase;
	}

	private void OnGetDamageIncrease( ref float increase )
	{	
		increase = m_DamageIncreaseAddition;
		
		// try to find out if we have modified effects
		List<StatusEffectEnergyDeltaAdjust> modEffects = null;
		Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref modEffects, true);

		if (modEffects != null)
		{
			// there's just this one for most spawnables!
			for (int i = 0; i < modEffects.Count; ++i)
			{
				StatusEffectEnergyDeltaAdjust effect = modEffects[i];
				
				// can actually be null even though the array itself isn't all the time :D
				if (null != effect && effect.m_AppliesToDamageDealt && !effect.m_UseLoadoutIndexStatusEffect)
				{
					increase += effect.m_DeltaAdjust*effect.GetDynamicModifier(gameObject);
				}
			}
		}		
	}

    private void OnGetDamageIncreaseByLoadoutIndex(ref float increase, ref int LoadoutIndex)
    {
        if (LoadoutIndex >= m_DamageIncreaseAdditionByLoadout.Length)
        {
            Debug.LogWarning("Trying To Get Damage Increase Beyond Supported Loadout Count: " + LoadoutIndex);
            return;
        }

        increase = m_DamageIncreaseAdditionByLoadout[LoadoutIndex];
		
		// try to find out if we have modified effects
		List<StatusEffectEnergyDeltaAdjust> modEffects = null;
		Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref modEffects, true);

		if(modEffects != null)
		{
			// Look through all the StatusEffectEnergyDeltaAdjust for this one
			for (int i = 0; i < modEffects.Count; ++i)
			{
				StatusEffectEnergyDeltaAdjust effect = modEffects[i];
				
				// can actually be null even though the array itself isn't all the time :D
				if (null != effect && effect.m_AppliesToDamageDealt && effect.m_UseLoadoutIndexStatusEffect && LoadoutIndex < effect.m_LoadoutsToApplyEffect.Length && effect.m_LoadoutsToApplyEffect[LoadoutIndex])
				{
					increase += effect.m_DeltaAdjust*effect.GetDynamicModifier(gameObject);
				}
			}
		}		
    }

    private void OnAddDamageIncreaseByLoadoutIndex(ref float increase, ref int LoadoutIndex)
    {
        if (LoadoutIndex >= m_DamageIncreaseAdditionByLoadout.Length)
        {
            Debug.LogWarning("Trying To Add Damage Increase Beyond Supported Loadout Count: " + LoadoutIndex);
            return;
        }

        // Replaced, not summed, as with the heal bonus per loadout.
        m_DamageIncreaseAdditionByLoadout[LoadoutIndex] = increase;
    }

    public void SetDamageIncrease( float increase )
    {
        m_DamageIncreaseAddition = increase;
    }

	private void OnAddEnergySteal( ref EnergyPool.Type type, ref float increase )
	{
		// The array has one slot per EnergyPool.Type value, so the enum value is used directly as
		// the index.
		m_EnergyStealAddition[(int)type] += increase;
	}
	
	private void OnGetEnergySteal( ref float[] increase )
	{
		increase = (float[])m_EnergyStealAddition.Clone();
		// try to find out if we have modified effects
		List<StatusEffectEnergyDeltaAdjust> modEffects = null;
		Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref modEffects, true);

		if (modEffects != null)
		{
			// there's just this one for most spawnables!
			for (int i = 0; i < modEffects.Count; ++i)
			{
				StatusEffectEnergyDeltaAdjust effect = modEffects[i];
				
				// can actually be null even though the array itself isn't all the time
				if (null != effect && effect.m_LifeStealPercent != 0f && increase.Length > (int)effect.m_LifeStealEnergyType)
				{
					// Only effects with a nonzero steal percent, and an energy type that fits the
					// array, add to the result.
					increase[(int)effect.m_LifeStealEnergyType] += effect.m_LifeStealPercent*effect.GetDynamicModifier(gameObject);
				}
			}
		}		
	}
	
    public void SetEnergySteal( float[] increase )
    {
        m_EnergyStealAddition = increase;
    }

    // Dispel this spawnable if possible.
    private void OnDispelActivityUpdate(ref GameObject objDispelled, ref int dispelCount)
    {
        // We start the check the first time an item tries to throw dispell activity into this dictionary.
        bool newCheck = null == m_DispelResults;

        if (null == m_DispelResults)
        {
            m_DispelResults = new Dictionary<GameObject, int>();
        }

        // Count this dispel activity
        if (m_DispelResults.ContainsKey(objDispelled))
        {
            m_DispelResults[objDispelled] += dispelCount;
        }
        else
        {
            m_DispelResults.Add(objDispelled, dispelCount);
        }

        // If we didn't have a check going on yet, we need to start one after a brief delay.
        if (newCheck)
        {
            StartCoroutine("DispelCheck");
        }
    }

    private IEnumerator DispelCheck()
    {
        // Wait one frame
        yield return null;

        // Determine results
        if (null != m_DispelResults)
        {
            if (m_DispelResults.Count > 0)
            {
                Messenger<Dictionary<GameObject, int>>.Broadcast(gameObject, "DispelResults", ref m_DispelResults);
                if (Network.isServerOrCellServer && null != networkView)
                {
                    // The RPC carries no counts; clients broadcast an empty dictionary.
                    NetworkManager.RPC(networkView, "DispelResults", uLink.RPCMode.Others);
                }
            }
            // Clearing the batch lets the next dispel message start a new check.
            m_DispelResults = null;
        }
    }

    [RPC]
    private void DispelResults()
    {
        if (Network.isServerOrCellServer)
        {
            return;
        }

        Dictionary<GameObject, int> dispelResults = new Dictionary<GameObject, int>();
        Messenger<Dictionary<GameObject, int>>.Broadcast(gameObject, "DispelResults", ref dispelResults);
    }

	#region Players Support	
	
	private void OnSetPlayerNode( ref PlayerNode node )
	{
		// Remember player we are (was) attached to, for future use.
		m_PlayerNode = node;
	}
	
	private void OnGetPlayerNode( ref PlayerNode node )
	{
		// Return the player we are (were) attached to.
		node = m_PlayerNode;
	}

    private void OnNumKillsAltered(ref int numKills)
    {
        if( null != m_PlayerNode )
        {
            // Broadcast only when a player is attached. The count itself is not passed on.
            Messenger<PlayerNode>.BroadcastToAllListeners("PlayerNumKillsAltered", ref m_PlayerNode);
        }
    }
	
	private void OnNumDeathsAltered(ref int numDeaths)
	{
        if (null != m_PlayerNode)
        {
            Messenger<PlayerNode>.BroadcastToAllListeners("PlayerNumDeathsAltered", ref m_PlayerNode);
        }
	}	

	#endregion
	
    private void OnDestroySpawnedObjects( ref string spawnerTag )
    {
        // Only objects from a spawner whose tag matches are cleared. A null or empty tag clears
        // nothing.
        if (null != m_SpawningGameObject && null != spawnerTag && string.Empty != spawnerTag)
        {
            // Check for the spawner instance, and perform the clear process when they speak!
            Spawner spawner = m_SpawningGameObject.GetComponent<Spawner>();
            if (null != spawner && spawner.m_SpawnerTag == spawnerTag)
            {
				// Any NetworkView counts here, while CheckImmune also requires an assigned view
				// ID.
				if( Network.isServerOrCellServer && null != GetComponent<uLink.NetworkView>() )
				{
					// This is a network instantiated object- destroy it.
					uLink.Network.Destroy(gameObject);
				}
				else
				{
					// Not network instantiated, destroy normally.
					GameObjectPoolManager.Destroy(gameObject, true);
				}
            }
        }
    }
	
	private void OnGetNearEnemies( ref HashSet<Collider> nearEnemies )
	{
		if( null != m_VisibilityTriggerInstance )
		{
			// Forwards the query to the trigger. Without a trigger the set is left as it was.
			Messenger<HashSet<Collider>>.Broadcast( m_VisibilityTriggerInstance, "GetNearEnemies", ref nearEnemies, true );
		}
	}
	
    /// <summary>
    /// Plays the death effect and reports the destruction before the base disable action runs.
    /// </summary>
    protected override void OnDisableAction()
    {
		if( null != m_DeathEffect )
		{
			bool isMine = null != m_PlayerNode ? m_PlayerNode.m_IsMe : false;
			BasicEffect.PlayEffect( gameObject, m_DeathEffect, null, false, m_Team, isMine );
		}
		
        // Report destruction of this object
        GameObject go = gameObject;
        // Listeners get the spawner and the killing team, which stays -1 if no killer team was
        // set.
        Messenger<GameObject, GameObject, int>.BroadcastToAllListeners("OnSpawnableDestroyed", ref go, ref m_SpawningGameObject, ref m_TeamKilledBy);

        // Note: This object should not be destroyed until AFTER players have processed it (for tallying kills on scoreboard)
        if (m_MessageOnDeath.Length > 0 && !(Network.isClient && Network.status == uLink.NetworkStatus.Connected))
        {
            if (null != NetworkObject.sm_Self)
            {
                string message = m_MessageOnDeath;
                // With team -1 the message has no team prefix.
                if (m_Team >= 0)
                {
                    PlayerNode.TeamInfo team = PlayerNode.GetTeamData(m_Team);
                    message = team.name + " " + message;
                }

                ChatManager chatMan = NetworkObject.sm_Self.GetComponent<ChatManager>();
                chatMan.addGameChatMessage(message);
            }
        }

        base.OnDisableAction();
    }

	/// <summary>
	/// Prepares for silent death.
	/// </summary>
	public override void OnPrepareForSilentDeath()
	{
		base.OnPrepareForSilentDeath();
		
		// Null out our death effect so no effect plays.
		m_DeathEffect = null;
	}

    private void OnGetIsCloaked(ref bool IsCloaked)
    {
        IsCloaked = m_IsCloaked;
    }

	/// <summary>
	/// Gets the object that spawned this spawnable.
	/// </summary>
	/// <returns>The spawning game object.</returns>
	public GameObject GetSpawningGameObject()
	{
		return m_SpawningGameObject;
	}
}
