/*
 * Holds one energy value, health or mana, for a game object, and answers messages that read it or
 * change it. Damage, healing and regeneration go through TryToAlterEnergy, which checks
 * invulnerability, non-stacking AoE timers, capital shields and damage reduction, then calls
 * AlterEnergy to scale, clamp and store the value and broadcast EnergyAltered. Those changes run
 * only on a server or with no connected client, and a connected client takes values from
 * SubSerializeNetworkView or SetServerEnergy instead. When a health pool empties, the code credits
 * kills and assists, broadcasts depletion events, and either respawns the object or destroys it.
 * Awake caches sibling components, OnEnable and OnDisable add and remove the message listeners in
 * matching pairs, and PoolAwake runs initialisation again when a pooled object is reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Unity adds a PrefabPointer component automatically whenever this component is added to an
/// object.
/// </summary>
[RequireComponent(typeof(PrefabPointer))]
public class EnergyPool : MonoBehaviour
{
	/// <summary>
	/// Selects which pool a message is aimed at. Nearly every handler below returns at once when
	/// the message's Type differs from m_EnergyType, so a HEALTH pool and a MANA pool can share one
	/// object without answering each other's messages.
	/// </summary>
	public enum Type
	{
		HEALTH,
		MANA,
	}
	
	/// <summary>
	/// Payload of the AlterEnergy message: a negative EnergyDelta is damage and a positive one is
	/// healing. OnAlterEnergy writes only Destroyed back, so the sender learns whether this change
	/// emptied a health pool, and the sender's EnergyDelta is left as it was sent.
	/// </summary>
	public class AlterEnergyParams
	{
		public Type EnergyType;
		public float EnergyDelta;
		/// <summary>
		/// Used for aggro, for picking the cloak-break type (SELF when it is this object) and for
		/// kill credit.
		/// </summary>
		public GameObject Instigator = null;
		public string DamageDisplay = null;
		/// <summary>
		/// When set, the change gets damage reduction, per-player and per-prefab damage tracking,
		/// AoE timers and a collision cooldown.
		/// </summary>
		public Projectile ProjectileRef = null;
		/// <summary>
		/// Compared with m_TeamID for the one-shot achievement and forwarded through
		/// SetTeamKilledBy.
		/// </summary>
		public int Team;
		/// <summary>
		/// Makes TryToAlterEnergy skip the change while a non-stacking AoE of the same prefab is
		/// still on its timer.
		/// </summary>
		public bool IsAOE = false;
		public bool Destroyed = false;
	}
	
	/// <summary>
	/// Keeps the enabled state Unity had at Awake, so that PoolAwake can restore it when the object
	/// is taken from the pool again.
	/// </summary>
	private bool m_EnabledAtAwake = true;
	
    /// <summary>
    /// Live energy. AlterEnergy clamps it to 0..GetMaxWithBonus(), but the death path sets it to
    /// -1.
    /// </summary>
    public float       m_Current = 1000;
    /// <summary>
    /// Starting value captured in Awake. Init restores m_Current from it on every reuse, capped at
    /// the current maximum.
    /// </summary>
    private float      m_CurrentAtInit;
    /// <summary>
    /// Base maximum. InstallUpgrade overwrites it, and the percentage add-on is taken from this
    /// base alone.
    /// </summary>
    public float       m_Max = 1000f;
    /// <summary>
    /// Added to the maximum once for each level above 1. At level 4 with a value of 50, the bonus
    /// is 150.
    /// </summary>
    public float       m_BonusPerLevel = 50f;
    private float      m_CurrentMaxBonus = 0f;
	/// <summary>
	/// Flat total from AddMaxEnergy messages. It accumulates, and negative amounts lower the cap.
	/// </summary>
	private	float      m_CurrentMaxAdd = 0f;
	/// <summary>
	/// Fraction of m_Max from AddMaxEnergyPercent. A value of 0.1 adds 10% of the base, not of the
	/// level bonus.
	/// </summary>
	private	float      m_CurrentMaxAddPercent = 0f;
	
	/// <summary>
	/// Added to m_RegenerationAmount on each regeneration tick, and Update floors the sum at zero.
	/// </summary>
	private	float      m_CurrentRegenerationAmountAdd = 0f;
	/// <summary>
	/// Fraction taken off projectile damage only. At 0.25, a hit of -100 becomes -75 before damage
	/// factors apply.
	/// </summary>
	private	float      m_CurrentDamageReductionAdd = 0f;
	
	
    /// <summary>
    /// Amount added each regeneration tick before modifiers. Zero turns regeneration off in
    /// CanRegenerate, and OnDisplayVictoryOrDefeat forces it to zero.
    /// </summary>
    public float       m_RegenerationAmount = 20f;
    public float       m_RegenerationInterval = 1f;
    /// <summary>
    /// Multiplier used while inside a depot. With 20 per tick and a value of 5, each depot tick
    /// adds 100.
    /// </summary>
    public float       m_DepotRegenModifier = 5f;
	public Type        m_EnergyType = Type.HEALTH;
    /// <summary>
    /// Blocks positive changes unless ForceChange is set, and only OnAddEnergy sets it.
    /// Regeneration and CompletelyFillEnergy are blocked too.
    /// </summary>
    public bool        m_ImmuneToHeal = false;
	
    /// <summary>
    /// Built again with the current interval in Init and InstallUpgrade, which throws away any
    /// progress it had.
    /// </summary>
    private Timer      m_RegenerationTimer = null;
	/// <summary>
	/// While non-null, SendAlertDamaged sends no further damage alerts. Update drops it once it has
	/// elapsed.
	/// </summary>
	private Timer      m_AlertSpazTimer = null;


    /// <summary>
    /// Set in the inspector. Depots grant invulnerability only when this is true.
    /// </summary>
    public bool        m_CanHaveDepotInvulnerability;
	/// <summary>
	/// Set and cleared by depot enter and exit, and only for depots that service this pool's type.
	/// While true, regeneration ticks are multiplied by m_DepotRegenModifier.
	/// </summary>
	private	bool	   m_InsideDepot = false;
	/// <summary>
	/// Set by the SetInvulnerable message. While true, every negative change is ignored.
	/// </summary>
	private	bool	   m_Invulnerable = false;
	private	bool	   m_HasDepotInvulnerability = false;
	/// <summary>
	/// Set when a PlayerDied message names this pool's own player node. It stops regeneration until
	/// Init clears it.
	/// </summary>
	private bool       m_IsDead = false;
	
	/// <summary>
	/// Last value the server serialized. An unforced write with an unchanged value sends nothing,
	/// and forced writes do not update this field.
	/// </summary>
	public  float      m_ServerLastSent = -1;
	/// <summary>
	/// Fractions of the current maximum at or below which the damage effects play. With a max of
	/// 1000, medium 0.5 and high 0.25, medium covers 250 &lt; x ≤ 500 and high covers x ≤ 250.
	/// </summary>
	public	float	   m_MediumDamageRatio = 0.5f;
    public	float	   m_HighDamageRatio = 0.25f;

    // VFX
	public BasicEffect m_MediumDamageEffect;
    /// <summary>
    /// The "DamagedInto" effects play only when a band is entered by losing energy, never by
    /// healing into it.
    /// </summary>
    public BasicEffect m_DamagedIntoMediumDamageEffect;
    public BasicEffect m_HighDamageEffect;
    public BasicEffect m_DamagedIntoHighDamageEffect;
	
    /// <summary>
    /// Kept so that StopEffect can end the running effects when energy leaves their band.
    /// </summary>
    private BasicEffect m_MediumDamageEffectInstance;
    private BasicEffect m_DamagedIntoMediumDamageEffectInstance;
    private BasicEffect m_HighDamageEffectInstance;
    private BasicEffect m_DamagedIntoHighDamageEffectInstance;
	
	/// <summary>
	/// NONE turns off the alert for that event.
	/// </summary>
	public	Alert.AlertType alertOnDamageType = Alert.AlertType.NONE;
	public	Alert.AlertType alertOnDestroyType = Alert.AlertType.NONE;
	
	/// <summary>
	/// Optional sibling that records damage per instigator and supplies the killer and assist list
	/// on death.
	/// </summary>
	private	AggroList	   m_Aggro = null;
	
	/// <summary>
	/// Holds one Timer per non-stacking AoE prefab, keyed by the prefab's hash code. While an entry
	/// exists, further hits from that AoE are ignored.
	/// </summary>
	private	Hashtable	   m_ProjectileTimers = null;
	/// <summary>
	/// Scratch set for expired keys. It exists because m_ProjectileTimers cannot be changed while
	/// its keys are being enumerated.
	/// </summary>
	private	Hashtable      m_ProjectileTimersKeyRemoval = null;
	
	/// <summary>
	/// Once set, non-lethal changes on the server also send RPCAlterEnergy to the owning player's
	/// client.
	/// </summary>
	private	bool		   m_DoNetworkUpdates = false;
	
	/// <summary>
	/// Multipliers added to by AddDamageAdjust and AddRepairAdjust. Two adjustments of +0.25 turn
	/// the damage multiplier of 1 into 1.5.
	/// </summary>
	private	float	       m_DamageFactor = 1f;
	private	float	       m_RepairFactor = 1f;
	
	/// <summary>
	/// Time.time of the last accepted hit for each projectile prefab hash. OnCanProjectileCollide
	/// measures the cooldown from it.
	/// </summary>
	private	Dictionary<int, float>	m_ProjectileCollisionCooldown = new Dictionary<int, float>();
	
	/// <summary>
	/// Lets UpdateProjectileTimers run only once per frame. LateUpdate clears it.
	/// </summary>
	private bool		   m_UpdatedProjectileTimersThisFrame = false;
	
	// Targeting
	private int m_TeamID = -1;
	
	// cache for players
	private PlayerNode m_PlayerNode = null;
	/// <summary>
	/// Optional siblings. Capital shields take damage before the pool does, and a non-null
	/// m_Projectile means this pool sits on a projectile, which switches off metrics and
	/// achievements.
	/// </summary>
	private	CapitalShieldsPool	m_CapitalShields = null;
	private	NetherGate	m_NetherGate = null;
	private	Projectile	m_Projectile = null;

	/// <summary>
	/// Only stored and reported back through GetEnergyCollectableBoost. This class does nothing
	/// else with it.
	/// </summary>
	private float m_EnergyCollectableBoost = 0f;
	
	/// <summary>
	/// Running positive damage total for each originating player. OnPlayerDied sets a player's
	/// total back to zero.
	/// </summary>
	private	Dictionary<PlayerNode, float> m_DamageFromPlayers = 
		new Dictionary<PlayerNode, float>();
		
	/// <summary>
	/// Running positive damage total for each projectile prefab, so all instances of one weapon add
	/// into one entry.
	/// </summary>
	private	Dictionary<Projectile, float> m_DamageFromProjectiles =
		new Dictionary<Projectile, float>();
	
	/// <summary>
	/// May be null, and every RPC sent through it is guarded by a null check.
	/// </summary>
	private uLink.NetworkView m_NetworkView = null;
	private	NetworkHints m_NetworkHints = null;
	

	// Use this for initialization
	public void Awake()
	{
		// Captured before anything else runs, because PoolAwake restores this state later.
		m_EnabledAtAwake = enabled;
		
		// Snapshot of the inspector value, so that each reuse starts from the same energy.
		m_CurrentAtInit = m_Current;
		
		// Both ratios are clamped to 0..1, then medium is raised to at least high, so the high
		// band always lies inside the medium band. For example, medium 0.2 and high 0.3 both end
		// up at 0.3, which leaves the medium band empty.
		m_MediumDamageRatio = Mathf.Clamp(m_MediumDamageRatio, 0, 1);
		
		m_HighDamageRatio = Mathf.Clamp(m_HighDamageRatio, 0, 1);
		
		// Low MUST be less than or equal to medium
		m_MediumDamageRatio = Mathf.Max(m_MediumDamageRatio, m_HighDamageRatio);
		
		m_Aggro = gameObject.GetComponent<AggroList>();
		m_Projectile = gameObject.GetComponent<Projectile>();
		
		m_CapitalShields = GetComponent<CapitalShieldsPool>();
		m_NetherGate = GetComponent<NetherGate>();
		m_NetworkView = GetComponent<uLink.NetworkView>();
		
		m_NetworkHints = GetComponent<NetworkHints>();
		
		// The RPC handler is added only when a network view exists and no handler is present, so
		// running Awake again cannot add a second one.
		if (null == gameObject.GetComponent<EnergyPoolRPCHandler>() &&
		        null != m_NetworkView)
			gameObject.AddComponent(typeof(EnergyPoolRPCHandler));
		   
		// Runs after the siblings are cached, since GetMaxWithBonus reads fields that must already
		// be set.
		Init();
	}
	
	/// <summary>
	/// Entry point when a pooled object is reused. Unity calls Start only once per component, so
	/// Start is invoked again here by hand once Init has reset the per-life state.
	/// </summary>
	public void PoolAwake()
	{
		Init();
		
		// Changing enabled fires OnEnable or OnDisable, which adds or removes the message
		// listeners.
		if(enabled != m_EnabledAtAwake)
		{
			enabled = m_EnabledAtAwake;
		}
		if(enabled)
		{
			Invoke("Start", 0.0f);
		}
	}
	
	/// <summary>
	/// Resets the state of one life. The max add-ons and the level bonus are not cleared here, so
	/// the cap on m_Current uses whatever values they hold at this point.
	/// </summary>
	private void Init()
	{
		m_PlayerNode = null;
		m_IsDead = false;
		
		m_Current = Mathf.Min(m_CurrentAtInit, GetMaxWithBonus());

		m_RegenerationTimer = new Timer(m_RegenerationInterval, true);
		m_ProjectileTimers = new Hashtable();
		m_ProjectileTimersKeyRemoval = new Hashtable();
		
		m_ProjectileCollisionCooldown = new Dictionary<int, float>();
	}

    /// <summary>
    /// Asks other components for the team and the player node by message. The current maximum is
    /// passed as the previous value, so an object that starts low gets its effects: at max 1000 and
    /// current 200, both high-damage effects play.
    /// </summary>
    public void Start()
    {
		Messenger<int>.Broadcast(gameObject, "GetTeam", ref m_TeamID, true);
		
		UpdateDamageEffects(GetMaxWithBonus());
		
		Messenger<PlayerNode>.Broadcast(gameObject, "GetPlayerNode", ref m_PlayerNode, true);
		
		// The zero-delay Invoke delays the first EnergyAltered broadcast until after Start has
		// returned.
		Invoke("DelayedStart", 0.0f);
    }
	
	public void DelayedStart()
	{
		SendEnergyAlteredNotification();
	}

    /// <summary>
    /// Each listener added here has a matching RemoveListener in OnDisable. Adding a new message
    /// means adding both lines.
    /// </summary>
    public void OnEnable()
    {
		Messenger<AlterEnergyParams>.AddListener(gameObject, "AlterEnergy", OnAlterEnergy);
		Messenger<Type, float>.AddListener(gameObject, "GetCurrentEnergy", OnGetCurrentEnergy);
		Messenger<Type, float>.AddListener(gameObject, "GetMaxEnergy", OnGetMaxEnergy);
        Messenger<Type, float>.AddListener(gameObject, "GetEnergyPercent", OnGetEnergyPercent);
        Messenger<Type, float>.AddListener(gameObject, "AddDamageAdjust", OnAddDamageAdjust);
        Messenger<Type, float>.AddListener(gameObject, "AddRepairAdjust", OnAddRepairAdjust);
		
        Messenger<Type, PlayerNode, float>.AddListener(gameObject, "GetDamageFromPlayer", OnGetDamageFromPlayer);
        Messenger<Type, float>.AddListener(gameObject, "GetDamageFromAllPlayers", OnGetDamageFromAllPlayers);
        Messenger<Type, Projectile, float>.AddListener(gameObject, "GetDamageFromProjectilePrefab", OnGetDamageFromProjectilePrefab);
        Messenger<Type, List<Projectile>, float>.AddListener(gameObject, "GetDamageFromProjectilePrefabsOtherThan", OnGetDamageFromProjectilePrefabsOtherThan);
        
		Messenger<Type, float>.AddListener(gameObject, "AddMaxEnergy", OnAddMaxEnergy);
        Messenger<Type, float>.AddListener(gameObject, "AddMaxEnergyPercent", OnAddMaxEnergyPercent);
        Messenger<Type, float>.AddListener(gameObject, "AddEnergyRegen", OnAddEnergyRegen);
        Messenger<Type, float>.AddListener(gameObject, "AddDamageReduce", OnAddDamageReduce);		
        Messenger<Type, float>.AddListener(gameObject, "AddEnergyCollectableBoost", OnAddEnergyCollectableBoost);
        Messenger<Type, float>.AddListener(gameObject, "GetEnergyCollectableBoost", OnGetEnergyCollectableBoost);
		
        Messenger<Projectile, Type, bool>.AddListener(gameObject, "CanProjectileCollide", OnCanProjectileCollide);
        Messenger<Type, bool>.AddListener(gameObject, MsgKeys.SetInvulnerable, OnSetInvulnerable);
        Messenger<Type, bool>.AddListener(gameObject, MsgKeys.GetInvulnerable, OnGetInvulnerable);
	    Messenger<Type, float>.AddListener(gameObject, "AddEnergy", OnAddEnergy);
	    Messenger<GameObject>.AddListener(gameObject, "CompletelyFillEnergy", OnCompletelyFillEnergy);
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotEntered", OnSetInDepot);
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotExited", OnSetOutDepot);
        Messenger<bool, Type>.AddListener(gameObject, MsgKeys.GetDepotInvulnerable, OnGetDepotInvulnerable);
		
        Messenger.AddListener(gameObject, "GainLevel", OnGainLevel);
        Messenger<int>.AddListener(gameObject, "LevelAltered", OnLevelAltered);
		Messenger<int>.AddListener(gameObject, "SetTeam", OnSetTeam);
		Messenger<GameObject, PlayerNode, float>.AddListener (gameObject, "PlayerDied", OnPlayerDied);
		Messenger<int, string, string>.AddListener (gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
    }

    public void OnDisable()
    {
		Messenger<AlterEnergyParams>.RemoveListener(gameObject, "AlterEnergy", OnAlterEnergy);
		Messenger<Type, float>.RemoveListener(gameObject, "GetCurrentEnergy", OnGetCurrentEnergy);
		Messenger<Type, float>.RemoveListener(gameObject, "GetMaxEnergy", OnGetMaxEnergy);
        Messenger<Type, float>.RemoveListener(gameObject, "GetEnergyPercent", OnGetEnergyPercent);
        Messenger<Type, float>.RemoveListener(gameObject, "AddDamageAdjust", OnAddDamageAdjust);
        Messenger<Type, float>.RemoveListener(gameObject, "AddRepairAdjust", OnAddRepairAdjust);
        
		Messenger<Type, PlayerNode, float>.RemoveListener(gameObject, "GetDamageFromPlayer", OnGetDamageFromPlayer);
        Messenger<Type, float>.RemoveListener(gameObject, "GetDamageFromAllPlayers", OnGetDamageFromAllPlayers);
        Messenger<Type, Projectile, float>.RemoveListener(gameObject, "GetDamageFromProjectilePrefab", OnGetDamageFromProjectilePrefab);
        Messenger<Type, List<Projectile>, float>.RemoveListener(gameObject, "GetDamageFromProjectilePrefabsOtherThan", OnGetDamageFromProjectilePrefabsOtherThan);
        
        Messenger<Type, float>.RemoveListener(gameObject, "AddMaxEnergy", OnAddMaxEnergy);
        Messenger<Type, float>.RemoveListener(gameObject, "AddMaxEnergyPercent", OnAddMaxEnergyPercent);
        Messenger<Type, float>.RemoveListener(gameObject, "AddEnergyRegen", OnAddEnergyRegen);
        Messenger<Type, float>.RemoveListener(gameObject, "AddDamageReduce", OnAddDamageReduce);
        Messenger<Type, float>.RemoveListener(gameObject, "AddEnergyCollectableBoost", OnAddEnergyCollectableBoost);
        Messenger<Type, float>.RemoveListener(gameObject, "GetEnergyCollectableBoost", OnGetEnergyCollectableBoost);
		
        Messenger<Projectile, Type, bool>.RemoveListener(gameObject, "CanProjectileCollide", OnCanProjectileCollide);
        Messenger<Type, bool>.RemoveListener(gameObject, MsgKeys.SetInvulnerable, OnSetInvulnerable);
        Messenger<Type, bool>.RemoveListener(gameObject, MsgKeys.GetInvulnerable, OnGetInvulnerable);
        Messenger<Type, float>.RemoveListener(gameObject, "AddEnergy", OnAddEnergy);
        Messenger<GameObject>.RemoveListener(gameObject, "CompletelyFillEnergy", OnCompletelyFillEnergy);
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotEntered", OnSetInDepot);
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotExited", OnSetOutDepot);
        Messenger<bool, Type>.RemoveListener(gameObject, MsgKeys.GetDepotInvulnerable, OnGetDepotInvulnerable);
		
        Messenger.RemoveListener(gameObject, "GainLevel", OnGainLevel);
        Messenger<int>.RemoveListener(gameObject, "LevelAltered", OnLevelAltered);
		Messenger<int>.RemoveListener(gameObject, "SetTeam", OnSetTeam);
		Messenger<GameObject, PlayerNode, float>.RemoveListener (gameObject, "PlayerDied", OnPlayerDied);
		Messenger<int, string, string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);

        // Cancels any pending Start or DelayedStart that PoolAwake or Start scheduled.
        CancelInvoke();
    }
	
	public void OnSetInvulnerable(ref Type energyType, ref bool Invulnerable)
	{
		if(energyType != m_EnergyType)
			return;
		
		m_Invulnerable = Invulnerable;
	}
	
	public void OnGetInvulnerable(ref Type energyType, ref bool Invulnerable)
	{
		if(energyType != m_EnergyType)
			return;
		
		Invulnerable = m_Invulnerable;
	}
    /// <summary>
    /// Its parameters come in the order bool then Type, unlike the other getters. Callers must pass
    /// them in that order.
    /// </summary>
    public void OnGetDepotInvulnerable(ref bool DepotInvulnerable, ref Type EnergyType)
    {
        if (m_EnergyType == EnergyType)
        {
            DepotInvulnerable = m_HasDepotInvulnerability;
        }
    }
	
	/// <summary>
	/// Additive: the value moves m_DamageFactor from its base of 1, and a negative value lowers
	/// damage.
	/// </summary>
	public void OnAddDamageAdjust(ref Type EnergyType, ref float Adjustment)
	{
		if(EnergyType != m_EnergyType)
			return;
		
		m_DamageFactor += Adjustment;
	}
	
	public void OnAddRepairAdjust(ref Type EnergyType, ref float Adjustment)
	{
		if(EnergyType != m_EnergyType)
			return;
		
		m_RepairFactor += Adjustment;
	}
		
    // Update is called once per frame
    public void Update()
    {
		// Regeneration and AoE timer ageing run on a server, in a standalone game or while
		// disconnected. A connected client skips both and waits for values from the server.
		if(!uLink.Network.isClient 
		   || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			if(CanRegenerate())
			{
				m_RegenerationTimer.Update(Time.deltaTime);

				if(m_RegenerationTimer.GetIsElapsed())
				{
					// Base amount plus add-on, floored at zero. For example, 20 plus -5 gives 15.
					float energyDelta = Mathf.Max(m_RegenerationAmount + m_CurrentRegenerationAmountAdd, 0f);

					// In a depot the tick is reported, then multiplied: 15 × 5 = 75. Abs keeps the
					// result positive even if the modifier is negative.
					if (m_InsideDepot == true)
					{
						ReportEnergyDepoted();

						energyDelta *= m_DepotRegenModifier;
						energyDelta = Mathf.Abs(energyDelta);
					}

					// cause the depositing effect
					bool destroyed = false;						
					// Takes the healing path with ForceChange false, so m_ImmuneToHeal also blocks
					// regeneration.
					TryToAlterEnergy(ref energyDelta, gameObject, string.Empty, null, -1, false, false, out destroyed);
					
					// The timer is reset only while there is still room. After a non-lethal hit,
					// the damage path also resets it, so regeneration waits a full interval.
					if(!GetIsFull())
					{
						m_RegenerationTimer.Reset();
					}
				}
			}
			
			UpdateProjectileTimers();
		}

		// Runs on every peer, so the alert cooldown clears everywhere.
		if(m_AlertSpazTimer != null)
		{
			m_AlertSpazTimer.Update(Time.deltaTime);
			
			if(m_AlertSpazTimer.GetIsElapsed())
			{
				m_AlertSpazTimer = null;
			}
		}
	}
	
	/// <summary>
	/// Lets the first UpdateProjectileTimers call of the next frame do its work again.
	/// </summary>
	private void LateUpdate()
	{
		m_UpdatedProjectileTimersThisFrame = false;
	}
	
	/// <summary>
	/// Asks listeners whether the game is over, with a default of true. If nobody answers, the
	/// player node's spawned-object reference is cleared. Mid-game, only a warning is logged.
	/// </summary>
	private void OnDestroy()
	{
		bool isGameOver = true;
		Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref isGameOver);
		
		if (m_PlayerNode != null && m_PlayerNode.m_SpawnedObject != null)
		{
			if (!isGameOver)
			{
				Debug.LogWarning("Had Non-null spawned object in player node at time of Energy Pool destruction (" + gameObject.name + ")");
			}
			else
			{
				m_PlayerNode.m_SpawnedObject = null;
			}
		}
	}
	
	/// <summary>
	/// Recomputes the level bonus, then sends a delta of -1 through TryToAlterEnergy. Unless the
	/// pool is invulnerable or empty, it is applied as one point of damage, and through AlterEnergy
	/// it clamps m_Current to the new cap and broadcasts EnergyAltered.
	/// </summary>
	public void OnGainLevel()
	{
		CalculateCurrentMaxBonus();

		float delta = -1f;
		bool destroyed = false;
		TryToAlterEnergy(ref delta, null, string.Empty, null, -1, false, false, out destroyed);
	}
	
	/// <summary>
	/// Ignores newLevel, because CalculateCurrentMaxBonus asks for the level again by message.
	/// </summary>
	public void OnLevelAltered(ref int newLevel)
	{
		OnGainLevel();
	}
			
	
	public void OnSetTeam(ref int Team)
	{
		m_TeamID = Team;
	}
	/// <summary>
	/// Sets the dead player's damage credit to zero, adding the key if it is missing. When that
	/// player is this pool's own player, regeneration stops.
	/// </summary>
	private void OnPlayerDied (ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
	{
		if (DeadPlayerNode != null)
		{
			m_DamageFromPlayers [DeadPlayerNode] = 0f;
			
			if(DeadPlayerNode == m_PlayerNode)
			{
				m_IsDead = true;
			}
		}
	}
	/// <summary>
	/// Stops regeneration for the rest of the match. Only InstallUpgrade sets the amount again.
	/// </summary>
	private void OnDisplayVictoryOrDefeat (ref int WinningTeam, ref string PlayerStatsString, ref string Gamedata)
	{
		m_RegenerationAmount = 0f;
	}
	
	/// <summary>
	/// For a null query player, Damage is left as the caller passed it. A player not yet seen
	/// returns 0.
	/// </summary>
	private void OnGetDamageFromPlayer(ref Type EnergyType, ref PlayerNode QueryPlayerNode, ref float Damage)
	{
		if(EnergyType != m_EnergyType)
			return;
		
		if (QueryPlayerNode != null)
		{
			if (!m_DamageFromPlayers.ContainsKey(QueryPlayerNode))
			{
				Damage = 0f;
			}
			else
			{
				Damage = m_DamageFromPlayers[QueryPlayerNode]; 
			}
		}
	}
	
		
	/// <summary>
	/// Resets Damage first, then adds every player's total.
	/// </summary>
	private void OnGetDamageFromAllPlayers(ref Type EnergyType, ref float Damage)
	{
		if(EnergyType != m_EnergyType)
			return;
		
		Damage = 0f;
		
		foreach (KeyValuePair<PlayerNode, float> entry in m_DamageFromPlayers)
		{
			Damage += entry.Value;
		}
	}
	
	
	private void OnGetDamageFromProjectilePrefab(ref Type EnergyType, ref Projectile QueryProjectilePrefab, ref float Damage)
	{
		if(EnergyType != m_EnergyType)
			return;
		
		if (null != QueryProjectilePrefab)
		{
			if (!m_DamageFromProjectiles.ContainsKey(QueryProjectilePrefab))
			{
				Damage = 0f;
			}
			else
			{
				Damage = m_DamageFromProjectiles[QueryProjectilePrefab]; 
			}
		}
	}
	
	/// <summary>
	/// Adds the totals of all prefabs not in the list onto the caller's Damage without resetting
	/// it, so the caller must pass 0 to get a plain sum. A null list leaves Damage unchanged.
	/// </summary>
	private void OnGetDamageFromProjectilePrefabsOtherThan(ref Type EnergyType, ref List<Projectile> QueryProjectilePrefabs, ref float Damage)
	{
		if(EnergyType != m_EnergyType)
			return;
		
		if (null != QueryProjectilePrefabs)
		{
			foreach (KeyValuePair<Projectile, float> entry in m_DamageFromProjectiles)
			{
				if (!QueryProjectilePrefabs.Contains(entry.Key))
				{
					Damage += entry.Value;
				}
			}
		}
	}
	
    /// <summary>
    /// A depot qualifies when it is on the same team or neutral (-1). With depot team 2 and my team
    /// 1, healing is refused, and invulnerability is granted only if invulnerabilityIgnoresTeam is
    /// set.
    /// </summary>
    private void OnSetInDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
    {
        bool teamCheckPassed = (DepotTeam == MyTeam) || (DepotTeam == -1);
        if (teamCheckPassed)
        {
            if ((DepotDef.healsShips && m_EnergyType == Type.HEALTH) ||
                (DepotDef.rechargesMana && m_EnergyType == Type.MANA))
            {
                m_InsideDepot = true;

                if (m_EnergyType == Type.HEALTH)
                {
					if (m_PlayerNode != null && m_EnergyType == EnergyPool.Type.HEALTH)
					{
						GameObject obj = gameObject;
						PlayerNode node = m_PlayerNode;
						Messenger<GameObject, PlayerNode>.BroadcastToAllListeners("DepotHealingBeginning", ref obj, ref node);
					}
                }
            }
        }

        if (teamCheckPassed || DepotDef.invulnerabilityIgnoresTeam)
        {
            if (DepotDef.providesInvulnerability && m_CanHaveDepotInvulnerability)
            {
                m_HasDepotInvulnerability = true;
            }
        }
    }

    /// <summary>
    /// Uses the same conditions as OnSetInDepot, so a flag that entering set is cleared again on
    /// leaving.
    /// </summary>
    private void OnSetOutDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
    {
        bool teamCheckPassed = (DepotTeam == MyTeam) || (DepotTeam == -1);
        if (teamCheckPassed)
        {
            if ((DepotDef.healsShips && m_EnergyType == Type.HEALTH) ||
                (DepotDef.rechargesMana && m_EnergyType == Type.MANA))
            {
                m_InsideDepot = false;
				if (m_EnergyType == Type.HEALTH)
				{
					if (m_PlayerNode != null && m_EnergyType == EnergyPool.Type.HEALTH)
					{
						GameObject obj = gameObject;
						PlayerNode node = m_PlayerNode;
						Messenger<GameObject, PlayerNode>.BroadcastToAllListeners("DepotHealingEnding", ref obj, ref node);
					}
				}				
            }
        }

        if (teamCheckPassed || DepotDef.invulnerabilityIgnoresTeam)
        {
            if (DepotDef.providesInvulnerability && m_CanHaveDepotInvulnerability)
            {
                m_HasDepotInvulnerability = false;
            }
        }
    }
	
	/// <summary>
	/// ForceChange lets a positive Amount past m_ImmuneToHeal. Because Amount is passed by ref all
	/// the way down, the broadcaster gets back the change actually stored.
	/// </summary>
	private void OnAddEnergy(ref Type type, ref float Amount)
	{
		if(type != m_EnergyType)
			return;
		
		bool destroyed = false;	
		TryToAlterEnergy(ref Amount, null, string.Empty, null, -1, false, true, out destroyed);
	}
	
	/// <summary>
	/// m_Current is not touched. After a reduction it can sit above the new cap until the next
	/// AlterEnergy clamps it, but EnergyAltered already reports the new maximum.
	/// </summary>
	private void OnAddMaxEnergy(ref Type type, ref float Amount)
	{
		if(type != m_EnergyType)
			return;
		
		m_CurrentMaxAdd += Amount;
		
		SendEnergyAlteredNotification();
	}
	
	/// <summary>
	/// Amount is a fraction of the base m_Max. For example, 0.2 on a base of 1000 raises the cap by
	/// 200.
	/// </summary>
	private void OnAddMaxEnergyPercent(ref Type type, ref float Amount)
	{
		if(type != m_EnergyType)
			return;
		
		m_CurrentMaxAddPercent += Amount;
		
		SendEnergyAlteredNotification();
	}
	
	private void OnAddEnergyRegen(ref Type type, ref float Amount)
	{
		if(type != m_EnergyType)
			return;
		
		m_CurrentRegenerationAmountAdd += Amount;
	}
	
	private void OnAddDamageReduce(ref Type type, ref float Amount)
	{
		if(type != m_EnergyType)
			return;

		m_CurrentDamageReductionAdd += Amount;
	}
	
	private void OnAddEnergyCollectableBoost(ref Type type, ref float Amount)
	{
		if(type != m_EnergyType)
			return;
		
		m_EnergyCollectableBoost += Amount;
	}
	
	private void OnGetEnergyCollectableBoost(ref Type type, ref float Amount)
	{
		if(type != m_EnergyType)
			return;
		
		Amount = m_EnergyCollectableBoost;
	}
	
	/// <summary>
	/// Collision is allowed by default. If this prefab has a recorded hit time, collision is
	/// allowed only once more than the prefab's cooldown has passed: last hit at 10.0 with a
	/// cooldown of 0.5 is refused at 10.4 and allowed at 10.6.
	/// </summary>
	private void OnCanProjectileCollide(ref Projectile proj, ref Type type, ref bool canCollide)
	{
		if(type != m_EnergyType)
			return;
		
		canCollide = true;
		
		// proj is dereferenced here, so callers must pass a non-null projectile.
		GameObject projPrefab = proj.GetMyPrefab();
		float timeNextAllowedDamage;
		
		// Projectile Prefab Collision Cooldown
		if (null != projPrefab && 
		        m_ProjectileCollisionCooldown.TryGetValue(projPrefab.GetHashCode(), out timeNextAllowedDamage))
		{
			canCollide = Time.time - timeNextAllowedDamage > proj.m_PrefabCollisionCooldown;
		}
	}

	/// <summary>
	/// Base plus level bonus, plus flat add, plus percentage of base. For example: 1000 + 100 + 50
	/// + (1000 × 0.1) = 1250.
	/// </summary>
	public float GetMaxWithBonus()
	{
		return m_Max + m_CurrentMaxBonus + m_CurrentMaxAdd 
			+ (m_Max * m_CurrentMaxAddPercent);
	}

	public float GetMaxWithoutBonus()
	{
		return m_Max;
	}
	
    /// <summary>
    /// The -1 that the death path writes also counts as empty, so later damage is ignored.
    /// </summary>
    public bool GetIsEmpty()
    {
        return ((m_Current) <= 0);
    }

    public bool GetIsFull()
    {
        return (m_Current >= (GetMaxWithBonus()));
    }
    /// <summary>
    /// Fraction of the bonus-inclusive maximum. 625 of 1250 gives 0.5.
    /// </summary>
    public float GetPercentFull()
    {
        return (float)((float)m_Current / (float)(GetMaxWithBonus()));
    }

  	public PlayerNode GetPlayerNode()
  	{
		return m_PlayerNode;
	}
	
	public void SetPlayerNode(PlayerNode node)
	{
		m_PlayerNode = node;
	}
    /// <summary>
    /// Copies tuning from another pool. The level bonus is recomputed first, m_Current is copied
    /// only when Initial is set, and the regeneration timer is rebuilt. It ends with the same -1
    /// step as OnGainLevel, so the value is clamped and EnergyAltered is sent.
    /// </summary>
    public void InstallUpgrade(EnergyPool NewValues, bool Initial)
    {
        if (null != NewValues)
        {
            CalculateCurrentMaxBonus();

            m_Max = NewValues.m_Max;

            if(Initial)
            {
                m_Current = NewValues.m_Current;
            }

            m_RegenerationAmount = NewValues.m_RegenerationAmount;
            m_RegenerationInterval = NewValues.m_RegenerationInterval;
            m_DepotRegenModifier = NewValues.m_DepotRegenModifier;
            m_RegenerationTimer = new Timer(m_RegenerationInterval, true);
			m_MediumDamageRatio = NewValues.m_MediumDamageRatio;
			m_HighDamageRatio = NewValues.m_HighDamageRatio;
        
	        float delta = -1f;
		    bool destroyed = false;	
			TryToAlterEnergy(ref delta, null, string.Empty, null, -1, false, false, out destroyed);
        }
    
    }

    /// <summary>
    /// Returning false tells the caller that the server had nothing new to write. Values go through
    /// SerializeFloatAsShort with bounds 0 and 40000 on both the write and read sides. A writing
    /// stream on a non-server writes nothing but still returns true.
    /// </summary>
    public bool SubSerializeNetworkView(ref uLink.BitStream stream,
                                        ref uLink.NetworkMessageInfo info,
                                        bool forceUpdate)
    {
        if (stream.isWriting)
        {
			if(uLink.Network.isServerOrCellServer)
			{
	            if (m_ServerLastSent != m_Current || forceUpdate)
	            {
					if(!forceUpdate)
						m_ServerLastSent = m_Current;
	                NetworkHelpers.SerializeFloatAsShort(ref stream, ref m_Current, 0, 40000);
	            }
	            else
	            {
	                return false;
	            }
			}
        }
		else if(uLink.Network.isClient)
		{
			// Only a pure client applies the read value. A peer that is both client and server
			// keeps its own value.
			float current = 0f;
			NetworkHelpers.SerializeFloatAsShort(ref stream, ref current, 0, 40000);
			
			if(current != m_Current
				&& !uLink.Network.isServerOrCellServer)
			{
				// The client takes the server value as it is, and damage effects and
				// EnergyAltered fire locally.
				SetServerEnergy(current);
			}
		}
		
        return true;
    }
	
	/// <summary>
	/// Takes the value as given, with no clamping. It compares against the old value to switch
	/// damage effects and then broadcasts EnergyAltered.
	/// </summary>
	public void SetServerEnergy(float current)
	{
		float previous = m_Current;
		m_Current = current;
		UpdateDamageEffects(previous);
		SendEnergyAlteredNotification();
	}
	
	public void SetDoNetworkUpdates()
	{
		m_DoNetworkUpdates = true;
	}
	
	/// <summary>
	/// The server tells all peers by RPC. Elsewhere the EnergyDepoted message is broadcast locally
	/// with only the x and y of the position.
	/// </summary>
	public void ReportEnergyDepoted()
	{
		if(uLink.Network.isServerOrCellServer)
		{
			NetworkManager.RPC(m_NetworkView, "RPCDepotEnergy", uLink.RPCMode.All, m_EnergyType);
		}
		else
		{
			Vector3 position = transform.position;
					
			Messenger<Type, float, float>.BroadcastToAllListeners("EnergyDepoted", ref m_EnergyType, ref position.x, ref position.y); 
		}
	}
	
	/// <summary>
	/// Works in two passes, marking expired timers and then removing them, since a Hashtable cannot
	/// be changed while its keys are enumerated. The guard makes a second call in the same frame do
	/// nothing, so timers age only once per frame.
	/// </summary>
	protected void UpdateProjectileTimers()
	{
		if(m_UpdatedProjectileTimersThisFrame)
			return;
		
		foreach(object key in m_ProjectileTimers.Keys)
		{
			Timer timer = m_ProjectileTimers[key] as Timer;
			if(timer != null)
			{
				timer.Update(Time.deltaTime);
				
				// Timer is done, add to removal list
				if(timer.GetIsElapsed())
				{
					m_ProjectileTimersKeyRemoval.Add(key, null);
				}
			}
		}
		
		// Process timer removal for key hash
		foreach(object key in m_ProjectileTimersKeyRemoval.Keys)
		{
			m_ProjectileTimers.Remove(key);
		}
		
		// Clear out list
		m_ProjectileTimersKeyRemoval.Clear();
		
		m_UpdatedProjectileTimersThisFrame = true;
	} 
	
	/// <summary>
	/// Inclusive check. With a max of 1000 and a ratio of 0.25, 250 counts as high, and an empty
	/// pool is always high.
	/// </summary>
	private bool IsHighDamage(float EnergyAmount)
	{
		return EnergyAmount <= m_HighDamageRatio * GetMaxWithBonus();
	}
	
	/// <summary>
	/// Takes out the high band, so a value is never in both bands at once.
	/// </summary>
	private bool IsMediumDamage(float EnergyAmount)
	{
		return EnergyAmount <= m_MediumDamageRatio * GetMaxWithBonus() && (false == IsHighDamage(EnergyAmount));
	}
	
	private bool IsAProjectile()
	{
		return null != m_Projectile;
	}
	
	/// <summary>
	/// Compares the bands before and after a change, at max 1000. Going from 600 to 400 enters
	/// medium and plays both medium effects. Going from 400 to 200 enters high, plays both high
	/// effects and stops the medium ones. Healing from 200 to 600 stops everything and plays
	/// nothing.
	/// </summary>
	private void UpdateDamageEffects(float Previous)
	{
		bool isHighDamage = IsHighDamage(m_Current);
		bool isMediumDamage = IsMediumDamage(m_Current);
		
		bool wasHighDamage = IsHighDamage(Previous);
		bool wasMediumDamage = IsMediumDamage(Previous);
		
		// Are we now in high damage?
		if (isHighDamage && !wasHighDamage)
		{
			m_HighDamageEffectInstance = BasicEffect.PlayEffect(gameObject, m_HighDamageEffect);
			
			if (Previous > m_Current)
			{
				m_DamagedIntoHighDamageEffectInstance = BasicEffect.PlayEffect(gameObject, m_DamagedIntoHighDamageEffect); 	
			}
		}
		
        // And medium damage
		if (isMediumDamage && !wasMediumDamage)
		{
			m_MediumDamageEffectInstance = BasicEffect.PlayEffect(gameObject, m_MediumDamageEffect);
			
			if (Previous > m_Current)
			{
				m_DamagedIntoMediumDamageEffectInstance = BasicEffect.PlayEffect(gameObject, m_DamagedIntoMediumDamageEffect);
			
				// The tutorial message fires only for the local player's own pool.
				if(null != m_PlayerNode
				   && m_PlayerNode.m_IsMe
				   && TutorialManager.IsTutorialActive() == true)
				{
					Messenger.BroadcastToAllListeners("TutorialHalfEnergy");
				}
			}

		}
		
		// Are we no longer in high damage?
		if (!isHighDamage && wasHighDamage)
		{
			BasicEffect.StopEffect(ref m_HighDamageEffectInstance);
			BasicEffect.StopEffect(ref m_DamagedIntoHighDamageEffectInstance);
		}
		
        // And Medium damage?
		if (!isMediumDamage && wasMediumDamage)
		{
			BasicEffect.StopEffect(ref m_MediumDamageEffectInstance);
			BasicEffect.StopEffect(ref m_DamagedIntoMediumDamageEffectInstance);
			
		}
	}

	/// <summary>
	/// Uses the base amount only, not the add-on. A negative amount runs only while the pool is not
	/// empty, and a positive one only while it is not full.
	/// </summary>
	private bool CanRegenerate()
	{
		if(0 == m_RegenerationAmount || m_IsDead == true)
		{
			return false;
		}
		else
		{
			return ((m_RegenerationAmount < 0 && false == GetIsEmpty()) 
				|| (m_RegenerationAmount > 0 && false == GetIsFull()));
		}	
	}
	
	/// <summary>
	/// TryToAlterEnergy normally overwrites EnergyDelta with the change actually stored. Its early
	/// returns (on a connected client, or when shields absorb the hit) leave the incoming value in
	/// place, with damage reduction already applied on the shield path. Everything below uses that
	/// value.
	/// </summary>
	private void OnAlterEnergy(ref AlterEnergyParams p)
	{
		Type type = p.EnergyType;
		
		if(type != m_EnergyType)
			return;
		
		float EnergyDelta = p.EnergyDelta;
		GameObject Instigator = p.Instigator;
		string DamageDisplay = p.DamageDisplay;
		Projectile ProjectileRef = p.ProjectileRef;
		int Team = p.Team;
		bool IsAOE = p.IsAOE;
		
		bool destroyed = false;
		
		TryToAlterEnergy(ref EnergyDelta, Instigator, DamageDisplay, ProjectileRef, Team, IsAOE, false, out destroyed);
		p.Destroyed = destroyed;
		
		
		if(EnergyDelta < 0)
		{
			bool isCloaked = false;
			Messenger<bool>.Broadcast(gameObject, "GetIsCloaked", ref isCloaked, true);
			
			if(isCloaked)
			{
				// Self-inflicted damage gives SELF, area damage gives AOE, and any other hit gives
				// HIT.
				LoadoutCloak.ECloakType breakType = (Instigator == gameObject) ? LoadoutCloak.ECloakType.SELF :
						(IsAOE ? LoadoutCloak.ECloakType.AOE : LoadoutCloak.ECloakType.HIT);
				BroadcastMessage("OnDecloak", breakType, SendMessageOptions.DontRequireReceiver);
			}
		}

		// Only perform following server side logic
		if(uLink.Network.isServerOrCellServer
		   || uLink.Network.status == uLink.NetworkStatus.Disconnected)
		{
			// Add Damage from Player to list
			if (null != ProjectileRef)
			{
				// Copied into a local variable because the Broadcast calls take their arguments by
				// ref.
				GameObject listener = gameObject;
								
				if (null != ProjectileRef.GetOriginatingPlayerNode())
				{
					if(!m_DamageFromPlayers.ContainsKey(ProjectileRef.GetOriginatingPlayerNode()))
					{
						// Stored as positive damage, so a change of -75 adds 75. Healing that
						// carries a ProjectileRef lowers the total.
						m_DamageFromPlayers[ProjectileRef.GetOriginatingPlayerNode()] = -EnergyDelta;
					}
					else
					{
						m_DamageFromPlayers[ProjectileRef.GetOriginatingPlayerNode()] -= EnergyDelta;
					}
					
					// Skipped when this pool belongs to a projectile, so hits on projectiles do
					// not count in player damage totals or achievements.
					if(!IsAProjectile())
					{
						// Add Damage to DamageDealt totals
						ProjectileRef.GetOriginatingPlayerNode().Metrics.Totals.AddDamageDealt(-EnergyDelta);
						
						// Report hit
						// Double-check that this damage is real and not accidental/player-added/healing
						if(EnergyDelta < 0.0f)
						{
							Messenger<GameObject, GameObject, Projectile>.Broadcast(ProjectileRef.GetOriginatingPlayerNode().Achievements.GetListener(Instigator), "AchieveHit", ref listener, ref Instigator, ref ProjectileRef, true);
						}
						
						// Report damage
						Messenger<GameObject, GameObject, float, Projectile>.Broadcast(ProjectileRef.GetOriginatingPlayerNode().Achievements.GetListener(Instigator), "AchieveDamage", ref listener, ref Instigator, ref EnergyDelta, ref ProjectileRef, true);

					}
				}

				if(m_PlayerNode != null
				   && !IsAProjectile())
				{
					// The signed delta is passed as is, unlike the negated value given to
					// AddDamageDealt above.
					m_PlayerNode.Metrics.Totals.AddDamageTaken(EnergyDelta);
					Messenger<GameObject, GameObject, float, Projectile>.Broadcast(m_PlayerNode.Achievements.GetListener(gameObject), "AchieveDamaged", ref listener, ref Instigator, ref EnergyDelta, ref ProjectileRef, true);
				}
				
				// Keyed by the prefab, not the instance, so every shot of one weapon adds into one
				// entry.
				Projectile projPrefab = ProjectileRef.GetMyPrefabProjectile();
				if(null != projPrefab)
				{
					if (!m_DamageFromProjectiles.ContainsKey(projPrefab))
					{
						m_DamageFromProjectiles[projPrefab] = -EnergyDelta;
					}
					else
					{
						m_DamageFromProjectiles[projPrefab] -= EnergyDelta;
					}
				}

			}
		}
	}
	
	/// <summary>
	/// The level defaults to 1 when nobody answers, which gives a bonus of 0. Levels below 1 are
	/// floored. At level 5 with 50 per level, the bonus is 200.
	/// </summary>
	private void CalculateCurrentMaxBonus()
    {
        int currentLevel = 1;

        Messenger<int>.Broadcast(gameObject, MsgKeys.GetPlayerLevel, ref currentLevel, true);

        m_CurrentMaxBonus = ((m_BonusPerLevel * (Mathf.Max(currentLevel - 1, 0))));
    }
	
	/// <summary>
	/// Computes the gap to the cap, for example 1250 - 400 = 850, and heals by that amount. The
	/// repair factor still scales it and AlterEnergy clamps it, and ForceChange is false, so
	/// m_ImmuneToHeal blocks it.
	/// </summary>
	private	void OnCompletelyFillEnergy(ref GameObject Instigator)
	{
        CalculateCurrentMaxBonus();
        float addAmount = GetMaxWithBonus() - m_Current;
        bool destroyed = false;
        TryToAlterEnergy(ref addAmount, Instigator, string.Empty, null, -1, false, false, out destroyed);
	}
	
	
	private	void OnGetCurrentEnergy(ref Type EnergyType, ref float CurrentEnergy)
	{
		if(EnergyType != m_EnergyType)
			return;
		
        CurrentEnergy = m_Current; 
	}
	
	private	void OnGetMaxEnergy(ref Type EnergyType, ref float MaxEnergy)
	{
		if(EnergyType != m_EnergyType)
			return;
		
		MaxEnergy = GetMaxWithBonus(); 
	}
	
	private	void OnGetEnergyPercent(ref Type EnergyType, ref float curPercent)
	{
		if(EnergyType != m_EnergyType)
			return;
		
		curPercent = m_Current / (GetMaxWithBonus());
	}
	
	/// <summary>
	/// Only non-stacking AoE is ever blocked. The timers are aged first, so an entry that has just
	/// expired does not block the current hit.
	/// </summary>
	private	bool IsAlreadyAffectedByThisAoEType(Projectile ProjectileRef)
	{
		if (null != ProjectileRef && !ProjectileRef.m_AreaOfEffectStacks)
		{
			UpdateProjectileTimers();
			
			m_UpdatedProjectileTimersThisFrame = true;
		
			GameObject projPrefab = ProjectileRef.GetMyPrefab();
			if (null != projPrefab && m_ProjectileTimers.ContainsKey(projPrefab.GetHashCode()))
			{
					return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Only AoE with a positive frequency gets a timer. A new hit replaces any existing timer for
	/// the same prefab, so the block lasts m_AreaOfEffectFrequency seconds from the latest hit.
	/// </summary>
	private	void AddAoETimer(Projectile ProjectileRef)
	{
		if (null != ProjectileRef && ProjectileRef.m_AreaOfEffectFrequency > 0)
		{
			GameObject projPrefab = ProjectileRef.GetMyPrefab();
			if (null != projPrefab)
			{
				m_ProjectileTimers[projPrefab.GetHashCode()] = 
					new Timer(ProjectileRef.m_AreaOfEffectFrequency, false);
			}
		}
	}
	
	/// <summary>
	/// Central gate for changes. On return, EnergyDelta holds the change actually stored, or 0 when
	/// the change was blocked. A connected client returns at once with EnergyDelta untouched.
	/// </summary>
	private	void TryToAlterEnergy(ref float EnergyDelta, GameObject Instigator, string DamageDisplay, 
		Projectile ProjectileRef, int Team, bool IsAOE, bool ForceChange, out bool Destroyed)
	{
		Destroyed = false;
		
		if (uLink.Network.isClient &&
		    uLink.Network.status == uLink.NetworkStatus.Connected)
			return;

		// Captured before any change, so the one-shot-one-kill check can tell whether the pool was
		// full before this hit.
		bool maxEnergy = GetIsFull();
		float adjustAmount = 0f;
		
		// Prevent AoE effects from doing multiple damage in mutliple frames ... 
		// handles spamming calling of functions, etc.
		bool alreadyAffected = IsAOE && IsAlreadyAffectedByThisAoEType(ProjectileRef);
		// When the AoE is blocked, adjustAmount stays 0 and the caller sees no change.
		if(!alreadyAffected)
		{
			// NETWORKING :: cache some stuff off
			uLink.NetworkView networkView = m_NetworkView;
			NetworkHints networkHints = m_NetworkHints;

			if(EnergyDelta < 0)
			{
				// Depot and general invulnerability each block all damage, and the stored change
				// stays 0.
				bool hasDepotInvulnerability = m_HasDepotInvulnerability;
				
				if (!hasDepotInvulnerability && !m_Invulnerable)
				{
					// An empty pool ignores further damage, so the death sequence below runs once
					// for each time the pool is emptied.
					if (!GetIsEmpty())
					{
						GameObject dbg_Projectile = null;
						PlayerNode dbg_PlayerNode = null;
		
						// Damage reduction applies only to projectile hits. With a reduction of
						// 0.25, -100 becomes -75 here, before AlterEnergy applies the damage
						// factor.
						if (null != ProjectileRef)
						{
							dbg_Projectile = ProjectileRef.gameObject;
							dbg_PlayerNode = ProjectileRef.GetOriginatingPlayerNode();
						
							// calc damage reduction factor
							EnergyDelta = EnergyDelta * (1f - m_CurrentDamageReductionAdd);
						}
												
						// Add AoE to timer list
						if (IsAOE && null != ProjectileRef && false == ProjectileRef.m_AreaOfEffectStacks)
						{
							// Registered before the damage lands, so a repeat of this AoE is
							// refused even in the same frame.
							AddAoETimer(ProjectileRef);
						}
					
						// The collision cooldown is stamped even when shields go on to absorb the
						// hit.
						CheckAddPrefabCollisionCooldown(ProjectileRef);
					
                        if (null != Instigator
                        && null != m_Aggro &&
						Instigator != gameObject) // We shouldn't aggro ourselves
                        {
                            // Aggro records a positive amount, and self-damage is left out.
                            m_Aggro.AddDamage(-EnergyDelta, Instigator, DamageDisplay, dbg_PlayerNode);
                        }
						
						// While shields hold, they take the whole hit and the method returns
						// early, so energy, the network update and the death check are all
						// skipped. An alert goes out only when ApplyDirectDamage returns a
						// non-zero value.
						if(null != m_CapitalShields
						   && false == m_CapitalShields.GetIsEmpty())
						{
                            if (m_CapitalShields.ApplyDirectDamage(EnergyDelta) != 0)
								SendAlertDamaged();
							return;
						}

						// Returns the change actually stored after factors and clamping. For
						// example, a hit of -120 on 50 energy returns -50.
						adjustAmount = AlterEnergy(EnergyDelta);

						// When a NetherGate is present, TD is given current and base max, and the
						// delta is applied a second time, with adjustAmount taken from that second
						// call.
						if(null != m_NetherGate)
						{
							m_NetherGate.TD(m_Current, m_Max);
							adjustAmount = AlterEnergy(EnergyDelta);
						}

						// A lethal change goes to all peers. A non-lethal change goes only to the
						// owning player's client, and only once SetDoNetworkUpdates has been
						// called.
						if(0 != adjustAmount
						   && uLink.Network.isServerOrCellServer
						   && null != networkView)
						{
							if(GetIsEmpty())
							{
								NetworkManager.RPC(networkView, "RPCAlterEnergy", 
								                   uLink.RPCMode.All, m_Current, m_EnergyType);
							}
							else
							{
								if (m_DoNetworkUpdates && null != networkHints)
								{
									// Send it only to the owning player's client
									uLink.NetworkPlayer networkPlayer = uLink.NetworkPlayer.unassigned;
									if (networkHints.TryGetNetworkPlayer(out networkPlayer))
									{
										NetworkManager.RPC(networkView, "RPCAlterEnergy", 
										                   networkPlayer, m_Current, m_EnergyType);
									}
								}
							}
						}
						
                        // Only health pools die. An empty mana pool simply stays at 0.
                        if (GetIsEmpty() && m_EnergyType == Type.HEALTH)
                        {
                            string LocalDamageDisplay = DamageDisplay;

                            GameObject LocalDestroyer = gameObject;
                            List<AggroList.DamagerInfo> LocalDamagerList = null;
                            if (null != m_Aggro)
                            {
                                GameObject dbg_HighestGameObject = null;
                                string dbg_HighestString = null;
								
								// Fills LocalDamagerList, which is used for SetKiller and for the
								// assists below.
								m_Aggro.GetHighestDamager(ref dbg_HighestGameObject, ref dbg_HighestString,
								        ref LocalDamagerList, Instigator, dbg_PlayerNode);
                            }
							
							// check for one shot one kill acheivement
							if (maxEnergy == true)
							{
								if (dbg_PlayerNode != null && Team != m_TeamID && false == IsAProjectile())
								{
									Constants.Achievements achType = Constants.Achievements.OneShotOneKill;
									Messenger<Constants.Achievements>.Broadcast(dbg_PlayerNode.Achievements.GetListener(Instigator), "AchieveSpecial", ref achType);
								}
								
	                            if (null != m_NetherGate)
	                            {
	                                m_NetherGate.TD(m_Current, m_Max);
	                                adjustAmount = AlterEnergy(EnergyDelta);
	                            }
							}

							// The broadcasts run in a fixed order: PreEnergyPoolDepleted,
							// SetTeamKilledBy and SetKiller, AchieveKill, then EnergyPoolDepleted.
							// Listeners may rely on this order.
							Messenger<GameObject, GameObject, PlayerNode, GameObject>.BroadcastToAllListeners(MsgKeys.PreEnergyPoolDepleted, ref LocalDestroyer, ref Instigator, ref dbg_PlayerNode, ref dbg_Projectile);
							
                            Messenger<int>.Broadcast(gameObject, "SetTeamKilledBy", ref Team, true);
                            Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo>>.Broadcast(gameObject, "SetKiller", ref Instigator, ref dbg_PlayerNode, ref LocalDamagerList, true);
						
							// Kill credit targets the killer's current ship instance when there is
							// one, and otherwise the instigator.
							GameObject ultimateTargetForKills = Instigator;
							if(dbg_PlayerNode != null && null != dbg_PlayerNode.m_SpawnedObject
								&& null != dbg_PlayerNode.m_SpawnedObject.m_ShipInstance)
							{
								ultimateTargetForKills = dbg_PlayerNode.m_SpawnedObject.m_ShipInstance.gameObject;
							}
							
							if (dbg_PlayerNode != null && false == IsAProjectile() && Instigator != null)
							{
								Messenger<GameObject, GameObject, PlayerNode, GameObject>.BroadcastToAllListeners("AchieveKill", ref LocalDestroyer, ref ultimateTargetForKills, ref dbg_PlayerNode, ref dbg_Projectile);
							}
							
							// KILL METRICS
							int currentKills = 0;

							// dbg_PlayerNode can be null
							if(dbg_PlayerNode!=null)
								currentKills =  dbg_PlayerNode.Metrics.Totals.TotalKills;
							
							Messenger<GameObject, GameObject, PlayerNode, GameObject>.BroadcastToAllListeners(MsgKeys.EnergyPoolDepleted, ref LocalDestroyer, ref Instigator, ref dbg_PlayerNode, ref dbg_Projectile);
							
							// The kill count is read before EnergyPoolDepleted and compared
							// afterwards, so a kill is added here only if no listener already
							// added it. If the count was 3 before and is still 3 after, the kill
							// is added here.
							if(dbg_PlayerNode!=null)
							{
								if(currentKills == dbg_PlayerNode.Metrics.Totals.TotalKills)
								{
									dbg_PlayerNode.Metrics.AddKill(LocalDestroyer, ultimateTargetForKills, ProjectileRef, m_PlayerNode);
									
									if(uLink.Network.isServerOrCellServer)
									{
										if(!dbg_PlayerNode.IsDisconnected() && !dbg_PlayerNode.m_IsBot)
										{
											// Sends the new player-kill count to the killer's own
											// client, but not to bots or disconnected players.
											NetworkManager.RPC(networkView, "RPCUpdateKillsPlayerWhileDead", dbg_PlayerNode.m_NetworkPlayer,
									                dbg_PlayerNode.Metrics.Totals.GetKills(Stats.OpponentType.Player));
										}
									}
								}
							}
							
							// ASSISTS METRICS
							if(null != LocalDamagerList && LocalDamagerList.Count > 0)
							{
								// Every damager on the aggro list that has a player node gets an
								// assist and an AchieveAssist report.
								foreach(AggroList.DamagerInfo dInfo in LocalDamagerList)
								{
									if(null != dInfo.DamagerPlayer)
									{
										GameObject ultimateAssistTargetForKills = dInfo.Damager;
										
										if(dInfo.DamagerPlayer.m_SpawnedObject != null
											&& null != dInfo.DamagerPlayer.m_SpawnedObject.m_ShipInstance)
										{
											ultimateAssistTargetForKills = dInfo.DamagerPlayer.m_SpawnedObject.m_ShipInstance.gameObject;
										}
										
										dInfo.DamagerPlayer.Metrics.AddAssist(LocalDestroyer,
										                                      ultimateAssistTargetForKills, m_PlayerNode);
										
										// Report assist
										GameObject targetAchLogic = dInfo.DamagerPlayer.Achievements.GetListener(Instigator);
										if(null != targetAchLogic)
										{
											Messenger<GameObject, GameObject, PlayerNode, GameObject>.Broadcast(targetAchLogic, "AchieveAssist", ref LocalDestroyer, ref ultimateTargetForKills, ref dbg_PlayerNode, ref dbg_Projectile, false);
										}
									}
								}
							}
							
							// Set to -1 so the pool reads as empty and its value stays below any
							// valid amount.
							m_Current = -1;

							Respawn respawnComponent = GetComponent<Respawn>();
							
							// Respawn needs to run only locally (except in a no-network case)
							if(false == uLink.Network.isClient 
							   || uLink.Network.status != uLink.NetworkStatus.Connected)
							{
								if(null != respawnComponent)
								{
									// A server with a Respawn component removes the player by RPC
									// and does not run DestroyMe here. A standalone game destroys
									// the object through the coroutine. In both cases PlayerDied
									// carries the ship's respawn time.
									if(uLink.Network.isServerOrCellServer)
									{
										NetworkManager.RPC(networkView, "RPCPlayerRemoveFromEnergy", uLink.RPCMode.All);
									}

									if(false == uLink.Network.isServerOrCellServer)
									{
										StartCoroutine(DestroyMe());
									}
									
									GameObject LocalDestroyerPost = LocalDestroyer;
									PlayerNode dbg_PlayerNodePost = m_PlayerNode;
									Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.BroadcastToAllListeners("PlayerDestroyedEvent", ref Instigator, ref dbg_PlayerNode, ref LocalDestroyerPost, ref dbg_PlayerNodePost, ref LocalDamageDisplay, ref LocalDamagerList);
									Messenger<GameObject, PlayerNode, float>.BroadcastToAllListeners("PlayerDied", ref LocalDestroyerPost, ref dbg_PlayerNodePost, ref respawnComponent.m_RespawnTimeForShip);
								}
								else
								{
									// Without a Respawn component, the object is destroyed and
									// only PlayerDestroyedEvent is sent, with no PlayerDied.
									StartCoroutine(DestroyMe());
									
									GameObject LocalDestroyerPost = LocalDestroyer;
									PlayerNode dbg_PlayerNodePost = m_PlayerNode;
									Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.BroadcastToAllListeners("PlayerDestroyedEvent", ref Instigator, ref dbg_PlayerNode, ref LocalDestroyerPost, ref dbg_PlayerNodePost, ref LocalDamageDisplay, ref LocalDamagerList);
								}
							}
							else
							{
								StartCoroutine(DestroyMe());
								
								GameObject LocalDestroyerPost = LocalDestroyer;
								PlayerNode dbg_PlayerNodePost = m_PlayerNode;
								Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.BroadcastToAllListeners("PlayerDestroyedEvent", ref Instigator, ref dbg_PlayerNode, ref LocalDestroyerPost, ref dbg_PlayerNodePost, ref LocalDamageDisplay, ref LocalDamagerList);
							}
							
							// The only place Destroyed becomes true.
							Destroyed = true;
                        }
                        else
                        {
							// After a non-lethal hit, regeneration waits a full interval again.
							if(CanRegenerate())
								m_RegenerationTimer.Reset();
                        }
					}
				}
			}
			else
			{
				// Healing a full pool does nothing, whatever ForceChange says.
				if(false == GetIsFull())
				{
					if(false == m_ImmuneToHeal || ForceChange)
					{
						// Heals carrying a ProjectileRef stamp the collision cooldown too.
						CheckAddPrefabCollisionCooldown(ProjectileRef);
						adjustAmount = AlterEnergy(EnergyDelta);
						
						if(m_DoNetworkUpdates
							&& uLink.Network.isServerOrCellServer
							&& null != networkView
							&& null != networkHints)
						{
							// Send it only to the owning player's client
							uLink.NetworkPlayer networkPlayer = uLink.NetworkPlayer.unassigned;
							if (networkHints.TryGetNetworkPlayer(out networkPlayer))
							{
								NetworkManager.RPC(networkView, "RPCAlterEnergy", 
									                     networkPlayer, m_Current, m_EnergyType);
							}
						}
					}
				}
			}
		}
		
		// Hands the stored change, or 0, back to the caller through the ref parameter.
		EnergyDelta = adjustAmount;
	}
	
	/// <summary>
	/// Records Time.time for each prefab hash, and only when the prefab has a positive cooldown.
	/// </summary>
	protected void CheckAddPrefabCollisionCooldown(Projectile ProjectileRef)
	{
		if (null != ProjectileRef && ProjectileRef.m_PrefabCollisionCooldown > 0)
		{
			GameObject projPrefab = ProjectileRef.GetMyPrefab();
			if (null != projPrefab)
			{
				// stash away the prefab pointer and the time this transaction is occurring
				m_ProjectileCollisionCooldown[projPrefab.GetHashCode()] = Time.time;
			}
		}	
	}

    /// <summary>
    /// Sends the destroy alert, waits one frame, then tells this object ImpendingDestroy. The
    /// server also tells every peer and destroys the object over the network, and anywhere else the
    /// object goes back to GameObjectPoolManager.
    /// </summary>
    private IEnumerator DestroyMe()
    {
        // Broadcast the fact we're destroying this pool
		BroadcastAlert(alertOnDestroyType);
		
		yield return null;
		
		Messenger.Broadcast(gameObject, "ImpendingDestroy");
		
		if(uLink.Network.isServerOrCellServer 
			&& null != m_NetworkView)
		{
			NetworkManager.RPC(m_NetworkView, "RPCImpendingDestroy", uLink.RPCMode.All);
			uLink.Network.Destroy(gameObject);
		}
		else
		{
			GameObjectPoolManager.Destroy(gameObject, true);
		}
    }
	
	/// <summary>
	/// Public and unguarded: it skips invulnerability, AoE, shield and network checks. The
	/// multiplier is the factor plus the sum of each matching effect's adjust times its dynamic
	/// modifier. For example, -100 × (1 + 0.2) = -120, which is then clamped to 0..max.
	/// </summary>
	public float AlterEnergy(float EnergyDelta)
	{
		float previous = m_Current;
		float adjustment = EnergyDelta;
		
		if (EnergyDelta < 0.0f)
		{
			float damageMod = 0f;
			
            List<StatusEffectEnergyDeltaAdjust> mods = null;
			
            Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref mods, true);
			
            if (null != mods)
            {
                for (int i = 0; i < mods.Count; i++)
                {
                    StatusEffectEnergyDeltaAdjust effect = mods[i];

                    if (null != effect && effect.m_AppliesToDamage)
                    {
                        damageMod += effect.m_DeltaAdjust * effect.GetDynamicModifier(gameObject);
                    }
                }
            }
			
			adjustment *= m_DamageFactor + damageMod;
			
			// The damage alert is attempted for any negative delta, even one that the clamp turns
			// into no change.
			SendAlertDamaged();
		}
		else
		{
			float repairMod = 0f;
			
			List<StatusEffectEnergyDeltaAdjust> mods = null;
			
			Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref mods, true);
			
			if(null != mods)
			{
				for(int i=0; i<mods.Count; i++)
				{
					StatusEffectEnergyDeltaAdjust effect = mods[i];
					if (null != effect
                    && effect.m_AppliesToRepair)
					{
						repairMod += effect.m_DeltaAdjust * effect.GetDynamicModifier(gameObject);
					}
				}
			}
		
			adjustment *= m_RepairFactor + repairMod;
		}

		m_Current = Mathf.Clamp(m_Current + adjustment, 0, GetMaxWithBonus());

		UpdateDamageEffects(previous);
		
		SendEnergyAlteredNotification();
		
		return m_Current - previous;
	}
	
	/// <summary>
	/// Rate-limited by m_AlertSpazTimer and raised only on a server or in a standalone game. The
	/// cooldown comes from the alert's spazTime, or 30 seconds when no alert of that type is found.
	/// </summary>
	private void SendAlertDamaged()
	{
		if(Alert.AlertType.NONE != alertOnDamageType
		   && null == m_AlertSpazTimer)
		{
			if(!uLink.Network.isClient 
			   || uLink.Network.status != uLink.NetworkStatus.Connected)
			{
		       BroadcastAlert(alertOnDamageType);
		       
				Alert type = null;
				Messenger<Alert.AlertType, Alert>.BroadcastToAllListeners(MsgKeys.GetAlertByType, ref alertOnDamageType, ref type);
				
				m_AlertSpazTimer = new Timer(null != type ? type.spazTime : 30.0f, false);
			}
		}
	}
	
	/// <summary>
	/// Copies the values into locals because Broadcast takes its arguments by ref.
	/// </summary>
	private void SendEnergyAlteredNotification()
	{
		float current = m_Current;
		float max = GetMaxWithBonus();
		Messenger<Type, float, float>.Broadcast(gameObject, "EnergyAltered", ref m_EnergyType, ref current, ref max, true);
	}
	
	/// <summary>
	/// Looks up the alert template by type and, on a server, sends the alert to all peers by RPC.
	/// It then instantiates a copy, stamps it with this victim and team, and broadcasts it. The
	/// server destroys its own copy straight after the broadcast.
	/// </summary>
	public void BroadcastAlert(Alert.AlertType whichAlert)
	{
		if(Alert.AlertType.NONE != whichAlert)
		{
        	Alert type = null;
        	Messenger<Alert.AlertType, Alert>.BroadcastToAllListeners(MsgKeys.GetAlertByType, ref whichAlert, ref type);
				
        	if (null != type)
        	{
				if(uLink.Network.isServerOrCellServer
				   && null != m_NetworkView)
				{
					NetworkManager.RPC(m_NetworkView, "RPCAlert", 
						                 uLink.RPCMode.All, whichAlert);
				}
				
				Alert alertObject = (Object.Instantiate(type) as Alert);
				alertObject.victim = gameObject;
				alertObject.teamID = m_TeamID;
        	    Messenger<Alert>.BroadcastToAllListeners(MsgKeys.Alert, ref alertObject);
				
				if(uLink.Network.isServerOrCellServer)
				{
					Destroy(alertObject.gameObject);
				}
        	}
		}
	}
}
