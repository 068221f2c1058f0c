/*
 * Runs one fireable ability that sits under a ship, projectile or other owner in a Unity/uLink
 * scene. Awake or PoolAwake resets runtime state through Init. Start, called directly or through
 * DelayedStart, finds the owner, its energy pool and the firing point, and OnEnable subscribes to
 * Messenger events on the same GameObject. A shot is requested by the FireLoadout message or by a
 * special trigger (death, afterburner, another's death, hit, auto-fire), is gated by CanFire, and
 * runs Fire, then DoPreFire (energy), then DoActualFire (effects, charges, decloak), possibly
 * after a delay timer. Update advances the cooldown, charge and delay timers each frame and keeps
 * re-firing while m_IsTriggered stays set.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Subclasses change behaviour by overriding the virtual hooks such as Fire, DoActualFire, CanFire,
/// TestForReturnFire and OnOwnerAttached; child Loadouts under this transform share its hardpoint
/// slot.
/// </summary>
public class Loadout : uLink.MonoBehaviour
{
	public int m_MinUpgradeLevel = 0;
	/// <summary>
	/// Any value of 0 or more limits uses (see IsActiveUsesLimited), so 0 allows no uses at all and
	/// -1 leaves them unlimited.
	/// </summary>
	public int m_MaxActiveUses = -1;	//max number of times this loadout can be fired during gameplay(e.g. the grenade 9 time limit).
										
	public int m_UpgradeLevel = 1;
	public int m_MaxUpgradeLevel = 3;
	public bool m_IsPlaceholder = false;
	/// <summary>
	/// When set, HasAnyCharges skips the m_MaxActiveUses check entirely.
	/// </summary>
	public bool m_CycleUses = false;
	public bool m_CycleUsesSilently = false;
	public bool m_Passive = false;		//Set to true if this loadout is passive.  It will never issue fire logic.
	public bool m_AutoFireOnce = false;	//automatically fire this loadout on its init
	public bool m_DestroyAutoFireOnce = false;	//destroy the loadout after awake if it's configured to auto fire once.
	public bool m_FireOnDeath = false;	//if true, this loadout will be fired when its associated EnergyPool depletes.
	public bool m_IgnoreFireOnDeathByDepot = false;	//if true, FireOnDeath is skipped when the owner self-destructs.
	public bool m_FireOnAfterburner = false;	//if true, this loadout will be fired when its associated PlayerNode enables its afterburners.
	public FireOnOthersDeathValues m_FireOnOthersDeath = new FireOnOthersDeathValues();	//if true, this loadout will be fired when a Player in range of its associated EnergyPool destroys another player.
	public string m_FiringPoint;
	public float m_DelayOnFire = 0f;
	/// <summary>
	/// Awake raises it to s_CooldownMinimum, and Init builds m_CooldownTimer from it, so a change
	/// made after Init only takes effect once Init runs again.
	/// </summary>
	public float m_Cooldown = 1.0f;
	/// <summary>
	/// Caps the summed reduction in AddCooldownReduction: with 0.5, a 10 s cooldown never drops
	/// below 5 s, however much reduction is added.
	/// </summary>
	public float m_MaxCoolDownReduction = 0.50f;
	public bool m_StartCoolDownOnProjectileDeath = false;	//This is useful for beams or other projectiles that take an indeterminate amount of time to expire, and need to reset the cooldown based on that time.
	/// <summary>
	/// CanFire compares this with EnergyPool.GetPercentFull, so it must use the same scale that
	/// method returns.
	/// </summary>
	public float m_MinEnergyToActivate = 0f;
	public bool m_StillFiresWithoutEnoughEnergy = false;	//If this is true, the loadout will fire regardless of EnergyPool availability, and consume all energy available.
	public EnergyPool.Type m_EnergyCostType;
	/// <summary>
	/// Base cost. The amount actually charged is m_ModifiedEnergyCostPerShot, which Init copies
	/// from this value and AddEnergyCostReduction lowers.
	/// </summary>
	public float m_EnergyCostPerShot = 10.0f;
	public BasicEffect m_FireEffect = null;
	public BasicEffect m_FireOwnerEffect = null;
	public BasicEffect m_FireWeaponEffect = null;
	public BasicEffect[] m_ExtraFireEffects;	//In addition to the singular FireEffect from above, these will also be played
	public BasicEffect m_FireFailureEffect = null;
	public float m_FireFailureEffectSpazTime = 0.5f;	//Min time that must elapse in between successive FireFailureEffects
	public VisualStatus m_WeaponVisualStatus = VisualStatus.IGNORE;
	public string m_DisplayName = string.Empty;
	public string m_DisplayHotkeyOverride = string.Empty;
	public string m_DisplayDescription = string.Empty;
	public string m_DetailedDescription = string.Empty;
	public GameObject m_Icon = null;	//This must be a prefab for some UI/tooltip stuff to be properly cached and instantiated.
	public UITooltip m_TooltipPrefab = null;	//This must be a prefab for some UI/tooltip stuff to be properly cached and instantiated.
	public Loadout m_NextLevelLoadoutPrefab = null;
	public BasicEffect m_EquipEffect = null;	//Play this when the loadout equips
	public BasicEffect m_CooldownElapsedEffect = null;//Play this when the loadout cooldown time elapses
	/// <summary>
	/// With charges on, CanFire needs m_NumCharges above 0, each actual fire spends one, and the
	/// cooldown getters report m_ChargesTimer instead of m_CooldownTimer.
	/// </summary>
	public bool m_UseCharges = false;
	/// <summary>
	/// Seconds to regain one charge. At 0 there is no charge timer, so charges only come from
	/// IncrementCharges triggers such as deaths, afterburners or dispels.
	/// </summary>
	public float m_ChargeTime = 0f;
	/// <summary>
	/// Upper bound for m_NumCharges in IncrementCharges and InstallUpgrade.
	/// </summary>
	public int m_MaxCharges = 0;
	public float m_AIFireHealthPercent = 0.0f;      //AI fires this loadout if his health gets below this value
	public float m_AIFireManaPercent = 0.0f;        //AI fires this loadout if his mana gets below this value
	public float m_AIMaxFireDistance = 75.0f;		//Max Distance to Target that AI will fire
	//positive values mean fire this if target is in from of us, otherwise fire only if target behind us.
	//value of 0 means fire all the time, 0.85 is default - happens when target is in front of us.
	public float m_AITacArcRadius = 0.85f;
	public float m_FireFriendlyDistance = 0f;          //Value > 0 - allow AI to issue fire command on friendlies within distance of a node.  If node is within our line of fire - use this to trigger heal or spawn command.

	public bool m_InterruptOnDamage = false;	//If this is true, effects will be cleaned up if this loadout or a child can be damaged.
	public bool m_InterruptOnlyWhenDelaying = false;	//If this is true and we are interrupted, effects will only be cleaned up if this loadout or a child is in a delay state.
	public bool m_InterruptAppliesToRootLoadout = false;	//If m_InterruptOnDamage is on and this is on, the root loadout will be interrupted instead of this one.
	public BasicEffect m_InterruptEffect = null;	//Played when we an interrupt happens but the system didn't already have something to cleanup in response to.
	public bool m_FireOnHit = false;	//Indicates that the loadout will fire due to impact received (damage).
    public ChargeOnAction m_ChargeOnActions = new ChargeOnAction();

	/// <summary>
	/// Set when a consumable perk is used up in OnFireLoadout; CanFire and UpdateAutoFiring then
	/// refuse to fire. Also exposed through isConsumed.
	/// </summary>
	protected bool m_IsConsumed = false;
	public bool m_FaceThrustDirectionWhenFired = false; // if true, ships that face the thrust direction will do so when this loadout is fired

    protected int        m_HardpointSlotIndex = 0;          //which hardpoint this loadout is associated with
    protected int        m_ChildLoadoutIndex = 0;            //which child of parent hardpoint this loadout is - 0 - is parent
    /// <summary>
    /// While true, UpdateAutoFiring tries to fire every frame, so a held trigger re-fires each time
    /// the cooldown elapses.
    /// </summary>
    protected bool	     m_IsTriggered = false;
	protected bool		 m_DepotLocked = false;				//if true, this loadout will not be able to fire, because we are in a Depot that locks out our Loadouts
    /// <summary>
    /// HasAnyCharges compares this with m_MaxActiveUses; Init sets it back to 0.
    /// </summary>
    protected int		 m_NumActiveUses = 0;
    /// <summary>
    /// The first EnergyPool in the parents whose type matches m_EnergyCostType, found in
    /// AttachToOwner. When null, firing costs nothing and the energy checks are skipped.
    /// </summary>
    protected EnergyPool m_EnergyPool = null;
    protected GameObject m_Owner = null;
    protected Projectile m_OwnerProjectile = null;
    protected PlayerNode m_OwnerPlayerNode = null;
    protected GameObject m_FiringPointObject = null;
    /// <summary>
    /// Built in Init from m_Cooldown and advanced in UpdateTimers at a rate scaled by
    /// m_CooldownTimerModifier.
    /// </summary>
    protected Timer      m_CooldownTimer = null;
    protected Timer		 m_FireFailureSpazTimer = null;
    /// <summary>
    /// Non-null only while a shot delayed by m_DelayOnFire is pending. UpdateTimers fires and
    /// clears it; Interrupt clears it without firing.
    /// </summary>
    protected Timer      m_DelayedFireTimer = null;

    /// <summary>
    /// Floor applied to m_Cooldown and m_ChargeTime in Awake, and to the reduced times in
    /// AddCooldownReduction.
    /// </summary>
    private static float s_CooldownMinimum = 0.1f;

    /// <summary>
    /// In this class it is only stored by SetBangCost and returned by GetBangCost.
    /// </summary>
    int m_BangCost; //refund costs
	/// <summary>
	/// Ratio of base cooldown to reduced cooldown. UpdateTimers multiplies deltaTime by it, and the
	/// getters divide by it to report real seconds.
	/// </summary>
	protected float      m_CooldownTimerModifier = 1f;           //we wanna clump all this stuff in one float to speed up update
	protected float		 m_ChargesTimerModifier = 1f;
	/// <summary>
	/// Running total of every reduction added; only the part up to m_MaxCoolDownReduction takes
	/// effect.
	/// </summary>
	protected float      m_CooldownReduction = 0;                //stores reduction to cooldowns (as a percentage of current cooldown)
    protected float      m_EnergyCostReduction = 0f;
    protected float      m_ModifiedEnergyCostPerShot = 0f;
	protected bool		 m_FiredOnDeath = false;				//set to true if we have already fired a loadout and it is found in the single loadout FireOnDeath
	protected Perk       m_Perk = null;
    /// <summary>
    /// The last health damage dealt by another instigator. OnAlterEnergy saves it and the
    /// GetLastAttackParams message hands it out.
    /// </summary>
    protected EnergyPool.AlterEnergyParams m_LastAttackReceived;
	protected bool m_EnabledAtAwake = true;	//we cache off whether the Loadout is disabled when it awakes, and then reflect that enough to the PoolAwake later on

	/// <summary>
	/// Only filled when m_InterruptOnDamage is set, and in this class only Interrupt clears it.
	/// </summary>
	protected List<BasicEffect> m_ActiveEffects = new List<BasicEffect>();	//active effects from our last Fire call- might be empty if we previously interrupted.

	protected Timer m_ChargesTimer = null;	//after reaching max charges, charges will replenish at a certain rate
	/// <summary>
	/// Init sets it to 0, so a charge loadout must gain charges from its timer or a trigger before
	/// its first shot.
	/// </summary>
	protected int	m_NumCharges = 0;

	/// <summary>
	/// Holds a per-category team filter plus the killer and distance rules read by
	/// CheckOnOthersDeathActions. One instance drives firing; another, inside ChargeOnAction,
	/// drives charging.
	/// </summary>
	[System.Serializable]
    public class FireOnOthersDeathValues
    {
        /// <summary>
        /// NONE disables a category. ALLY and ENEMY compare the GetTeam answers of the dead object
        /// and the owner; ANY_TEAM always passes.
        /// </summary>
        public enum Type
        {
            NONE,
            ENEMY,
            ALLY,
            ANY_TEAM,
        }

        /// <summary>
        /// Read by CheckTargetKillerForFireOnOthersDeath. NO and DIRECT_KILLER_WITH_LOADOUT both
        /// pass there; the latter relies on the overridable
        /// CheckTargetKillerForLoadoutSpecificFireOnOthersDeath.
        /// </summary>
        public enum Killer
        {
            NO,					//no restrictions on the killer
            KILLER_OR_ASSISTER,	//either the killer or an assister triggers this FireOnOthersDeath.
            DIRECT_KILLER_ONLY,	//only the killer blow triggers this FireOnOthersDeath.
            ASSISTER_ONLY,		//only assisters trigger this FireOnOthersDeath, not the killer directly.
            DIRECT_KILLER_WITH_LOADOUT,	//requires a custom bit of code to check additional data
        }

        public Type FireOnPlayerDeath;
        public Type FireOnDroneDeath;
        public Type FireOnStructureDeath;
        /// <summary>
        /// Used for dead objects that have no KillTag, or a tag outside the drone, player and
        /// structure groups.
        /// </summary>
        public Type FireOnOtherDeath;
        public Killer MustBeKiller = Killer.KILLER_OR_ASSISTER;	//indicate which role we must have in the killing blow (or no criteria). 
        public Loadout LoadoutToFire = null;	//If this is set, when the FireOnOtherDeath occurs, this Loadout is called to Fire
        /// <summary>
        /// Distance in world units from the owner; 0 or less means no distance limit.
        /// </summary>
        public float WithinDistance = -1f;
        /// <summary>
        /// True only when at least one of the player, drone or structure categories is enabled and
        /// no LoadoutToFire is set; FireOnOtherDeath is not considered. Callers test LoadoutToFire
        /// on their own to handle the redirect case.
        /// </summary>
        public bool DoesFireOnOthersDeath()
        {
            return ((FireOnPlayerDeath != Type.NONE || FireOnDroneDeath != Type.NONE || FireOnStructureDeath != Type.NONE) && LoadoutToFire == null);
        }
    }

	[System.Serializable]
	public class FireOnDispelValues
	{
		public bool	FireOnDispel = false;
	}


    /// <summary>
    /// Events that add a charge through IncrementCharges instead of firing; each flag gates its own
    /// Messenger subscription in OnEnable.
    /// </summary>
    [System.Serializable]
    public class ChargeOnAction
    {
        public bool OnSelfDeath = false;
        public bool OnAfterburner = false;
        public FireOnOthersDeathValues OnOthersDeath = new FireOnOthersDeathValues();
        public FireOnDispelValues OnDispel = new FireOnDispelValues();
    }

    public virtual void Awake()
    {
        // Captured before anything else so PoolAwake can restore the enabled state set in the
        // inspector when the object is used again.
        m_EnabledAtAwake = enabled;
        if (m_Cooldown < s_CooldownMinimum)
        {
            m_Cooldown = s_CooldownMinimum;
            // The warning is logged only for top-level loadouts that are neither auto-fire-once
            // nor placeholders; all others are clamped silently.
            if ((null == this.transform.parent) && !m_AutoFireOnce && !m_IsPlaceholder)
            {
                Debug.LogWarning("Loadout '" + name + "' has cooldown smaller than the minimum (" + s_CooldownMinimum + ") - forcing it up");
            }
        }
        // A charge time of zero is left alone and means no charge timer; only positive values
        // under the floor are raised, so 0.05 becomes 0.1.
        if (m_ChargeTime > 0f && m_ChargeTime < s_CooldownMinimum)
        {
           	m_ChargeTime = s_CooldownMinimum;
            if ((null == this.transform.parent) && !m_AutoFireOnce && !m_IsPlaceholder)
            {
                Debug.LogWarning("Loadout '" + name + "' has charge time smaller than the minimum (" + s_CooldownMinimum + ") - forcing it up");
            }        
        }

        m_Perk = GetComponent<Perk>();

        // Effects are pre-cached only in offline mode and only outside the main menu scene.
        if (OfflineManager.IsOfflineMode() && !Application.loadedLevelName.ToLower().Contains("main menu"))
        {
            // Expected concurrent instances derived from the fire rate: a cooldown of 0.25 gives
            // 4, 0.1 gives 10 clamped to 5, and 2 gives 0 clamped to 1.
            int numExpectedActiveInstanceMax = Mathf.Clamp((int)(1f / m_Cooldown), 1, 5);
            BasicEffect.PreCacheBasicEffect(m_FireEffect, numExpectedActiveInstanceMax);
            BasicEffect.PreCacheBasicEffect(m_FireOwnerEffect, numExpectedActiveInstanceMax);
            BasicEffect.PreCacheBasicEffect(m_FireWeaponEffect, numExpectedActiveInstanceMax);
            if (m_ExtraFireEffects != null)
            {
                foreach (BasicEffect extraEffect in m_ExtraFireEffects)
                {
                    BasicEffect.PreCacheBasicEffect(extraEffect, numExpectedActiveInstanceMax);
                }
            }
            BasicEffect.PreCacheBasicEffect(m_FireFailureEffect, 1);
            BasicEffect.PreCacheBasicEffect(m_EquipEffect, 1);
            BasicEffect.PreCacheBasicEffect(m_CooldownElapsedEffect, 1);
        }

        // Init runs after the clamps above so that the timers are built from the clamped values.
        Init();
    }

    /// <summary>
    /// Repeats the work of Awake and of Unity's own Start call for an object that has already been
    /// through them once.
    /// </summary>
    public virtual void PoolAwake()
    {
        Init();

		// Restores the enabled state captured in Awake, undoing any change made while the object
		// was last in use.
		if(enabled != m_EnabledAtAwake)
		{
			enabled = m_EnabledAtAwake;
		}

        if (enabled)
        {
            // Start is deferred with Invoke instead of being called here, so the rest of this
            // setup finishes first; disabled instances skip it.
            Invoke("DelayedStart", 0f);
        }
    }

    /// <summary>
    /// Returns all runtime state to its defaults and rebuilds the timers from the serialized
    /// settings. Both Awake and PoolAwake call it, so any field that a fire cycle changes needs
    /// resetting here for the object to be reused.
    /// </summary>
    protected virtual void Init()
    {
        m_HardpointSlotIndex = 0;
        m_ChildLoadoutIndex = 0;
        m_IsTriggered = false;
        m_NumActiveUses = 0;
        m_EnergyPool = null;
        m_Owner = null;
        m_OwnerProjectile = null;
        m_OwnerPlayerNode = null;
        m_FiringPointObject = null;
        m_DelayedFireTimer = null;

        m_CooldownReduction = 0;
        m_CooldownTimerModifier = 1f;
		m_ChargesTimerModifier = 1f;
        m_EnergyCostReduction = 0;
        m_ModifiedEnergyCostPerShot = 0;
        
		m_FiredOnDeath = false;
		m_ChargesTimer = null;
		m_NumCharges = 0;

		m_CooldownTimer = new Timer(m_Cooldown, true);

		// Kept above zero so the spaz timer always has a positive length; a configured 0 becomes
		// 0.0001.
		m_FireFailureEffectSpazTime = Mathf.Max(m_FireFailureEffectSpazTime, 0.0001f);
		m_FireFailureSpazTimer = new Timer(m_FireFailureEffectSpazTime, true);
		// This drops any earlier energy cost reduction, so AddEnergyCostReduction must be called
		// again after Init.
		m_ModifiedEnergyCostPerShot = m_EnergyCostPerShot;

		// No charge timer is made when charge time is 0, which leaves charges to event triggers
		// only.
		if(m_UseCharges && m_ChargeTime > 0)
			m_ChargesTimer = new Timer(m_ChargeTime, false);
    }

	//This is to make sure all awake and init code is done before we run the Start
	//To add additional base logic beyond what is done in the actual start function, 
	//make the additional logic into a virtual function and call that, which will be 
	//run in the overridden Start function of the child script
	private void DelayedStart()
	{
		Start();
	}

    public virtual void Start()
    {
        // The owner must be known before the firing point can be requested from it.
        AttachToOwner();
        m_FiringPointObject = FetchFiringPoint();

        // A passive loadout with no special trigger is left triggered, so UpdateAutoFiring calls
        // Fire each time CanFire passes. Passive only blocks the FireLoadout message and the
        // fire-failure feedback.
        if (m_Passive && !m_FireOnAfterburner && !m_FireOnDeath && !m_FireOnOthersDeath.DoesFireOnOthersDeath() && !m_FireOnHit)
        {
            m_IsTriggered = true;
        }

        if (m_AutoFireOnce)
        {
            // Fire is called by name with no CanFire check, and is deferred by Invoke so that
            // Start and other components finish their setup first.
            Invoke("Fire", 0f);
        }
    }

    /// <summary>
    /// Each subscription here has a RemoveListener in OnDisable under the same condition. The
    /// trigger flags these conditions read should stay fixed while the component is enabled, so
    /// that OnDisable removes exactly what was added.
    /// </summary>
    public virtual void OnEnable()
    {
        Messenger<bool, bool>.AddListener(gameObject, "FireLoadout", OnFireLoadout);
        Messenger.AddListener(gameObject, "CeaseFire", OnCeaseFire);
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotEntered", OnSetInDepot);
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotExited", OnSetOutDepot);
        Messenger<bool>.AddListener(gameObject, "IsLoadoutFiring", OnIsLoadoutFiring);
        Messenger<EnergyPool.AlterEnergyParams>.AddListener(gameObject, "GetLastAttackParams", OnGetLastAttackParams);

        if (m_FireOnAfterburner || m_ChargeOnActions.OnAfterburner)
        {
            Messenger<bool>.AddListener(gameObject, "AfterburnersToggled", OnAfterburnersToggled);
        }
        if (m_FireOnDeath || m_ChargeOnActions.OnSelfDeath)
        {
            Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
            Messenger.AddListener(gameObject, "SelfDestruct", OnSelfDestruct);
        }
        // Others'-death events are also needed for a LoadoutToFire redirect, which
        // DoesFireOnOthersDeath alone excludes.
        if (m_FireOnOthersDeath.DoesFireOnOthersDeath() || m_ChargeOnActions.OnOthersDeath.DoesFireOnOthersDeath() || m_FireOnOthersDeath.LoadoutToFire != null)
        {
            Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.AddListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);
            Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);
            Messenger<int>.AddListener(gameObject, "ChargesUpdated", OnChargesUpdated);
        }
        if (m_StartCoolDownOnProjectileDeath)
        {
            Messenger<Loadout>.AddListener(gameObject, "HandledProjectileDestroyed", OnHandledProjectileDestroyed);
        }
		if (m_ChargeOnActions.OnDispel.FireOnDispel)
		{
			Messenger<Dictionary<GameObject, int>>.AddListener(gameObject, "DispelResults", OnDispelResults);
		}
    }

    public virtual void OnDisable()
    {
        Messenger<bool, bool>.RemoveListener(gameObject, "FireLoadout", OnFireLoadout);
        Messenger.RemoveListener(gameObject, "CeaseFire", OnCeaseFire);
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotEntered", OnSetInDepot);
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotExited", OnSetOutDepot);
        Messenger<bool>.RemoveListener(gameObject, "IsLoadoutFiring", OnIsLoadoutFiring);
        Messenger<EnergyPool.AlterEnergyParams>.RemoveListener(gameObject, "GetLastAttackParams", OnGetLastAttackParams);

        if (m_FireOnAfterburner || m_ChargeOnActions.OnAfterburner)
        {
            Messenger<bool>.RemoveListener(gameObject, "AfterburnersToggled", OnAfterburnersToggled);
        }
        if (m_FireOnDeath || m_ChargeOnActions.OnSelfDeath)
        {
            Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
            Messenger.RemoveListener(gameObject, "SelfDestruct", OnSelfDestruct);
        }
        if (m_FireOnOthersDeath.DoesFireOnOthersDeath() || m_ChargeOnActions.OnOthersDeath.DoesFireOnOthersDeath() || m_FireOnOthersDeath.LoadoutToFire != null)
        {
            Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.RemoveListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);
            Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
            Messenger<int>.RemoveListener(gameObject, "ChargesUpdated", OnChargesUpdated);
        }
        if (m_StartCoolDownOnProjectileDeath)
        {
            Messenger<Loadout>.RemoveListener(gameObject, "HandledProjectileDestroyed", OnHandledProjectileDestroyed);
        }
		if (m_ChargeOnActions.OnDispel.FireOnDispel)
		{
			Messenger<Dictionary<GameObject, int>>.RemoveListener(gameObject, "DispelResults", OnDispelResults);
		}

        // Detaching here also removes the AlterEnergy listener that AttachToOwner added on the
        // owner.
        DetachOwner();
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void OnPoolDestroy()
    {
    }

    public virtual void Update()
    {
        // Timers advance before the auto-fire check, so a cooldown that elapses this frame can
        // fire in the same frame.
        UpdateTimers();
        UpdateAutoFiring();
    }

    //Functions////////////////////////////////////////////////////
    public PlayerNode GetOwnerPlayerNode()
    {
        return m_OwnerPlayerNode;
    }

    public GameObject GetOriginatorObject()
    {
        return m_Owner;
    }

    /// <summary>
    /// Re-attaches to the current parent hierarchy. The equip effect plays only on a later equip by
    /// the local player, never on the starting equip.
    /// </summary>
    public virtual void OnEquip(bool IsStartingEquip)
    {
        AttachToOwner();

        if (!IsStartingEquip && null != m_Owner)
        {
            bool isLocalPlayer = false;
            Messenger<bool>.Broadcast(m_Owner, "GetIsLocalPlayer", ref isLocalPlayer, true);
            if (isLocalPlayer)
            {
                BasicEffect.PlayEffect(gameObject, m_EquipEffect);
            }
        }
    }

	protected virtual void OnEnergyPoolDepleted(ref GameObject DepletedGameObject, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Projectile)
    {
        // Reacts only when this loadout's own pool is depleted. m_FiredOnDeath, shared with
        // OnSelfDestruct, makes the death fire and the death charge happen at most once until Init
        // resets it.
        if (null != m_EnergyPool && DepletedGameObject == m_EnergyPool.gameObject && !m_FiredOnDeath)
        {
            if (m_FireOnDeath)
            {
                Fire();
            }
            if (m_ChargeOnActions.OnSelfDeath)
            {
                IncrementCharges();
            }
			m_FiredOnDeath = true;	//set this because we've fired at this point, if we have multiple charge-on events we don't want it to fire away.
		}
    }

    /// <summary>
    /// Self-destruct still marks the death as handled and grants the death charge, even when
    /// m_IgnoreFireOnDeathByDepot suppresses the fire.
    /// </summary>
    protected virtual void OnSelfDestruct()
    {
        if (!m_FiredOnDeath)
        {
            if (m_FireOnDeath && !m_IgnoreFireOnDeathByDepot)
            {
                Fire();
            }
            if (m_ChargeOnActions.OnSelfDeath)
            {
                IncrementCharges();
            }
            m_FiredOnDeath = true;  //just incase OnSelfDestruct is called but OnEnergyPoolDepleted is not - otherwise we could fire or charge twice in that situation.
        }
    }

    /// <summary>
    /// Handles the fire button. Loadouts that are special-triggered, passive or placeholder ignore
    /// it. Only a change of trigger state does anything: a press sets m_IsTriggered and tries one
    /// immediate shot, holding leaves UpdateAutoFiring to repeat it, and a release just clears the
    /// flag.
    /// </summary>
    protected virtual void OnFireLoadout(ref bool TriggeringOn, ref bool IgnoreFireCheck)
    {
        if (HasAnySpecialFireTriggers() || m_Passive || m_IsPlaceholder) return;

        if (TriggeringOn != m_IsTriggered)
        {
            m_IsTriggered = TriggeringOn;

            if (TriggeringOn)
            {
                // TestForReturnFire is a subclass hook that returns false here. When it claims the
                // press, the trigger is dropped and nothing fires.
                if (TestForReturnFire())
                {
                    m_IsTriggered = false;
                }
                else if (!m_DepotLocked)
                {
                    // Reached only outside a locking depot. Inside one, the press stays recorded
                    // in m_IsTriggered, and UpdateAutoFiring fires after the lock lifts if the
                    // button is still held. IgnoreFireCheck skips every CanFire test, including
                    // cooldown, energy and charges.
                    if (IgnoreFireCheck || CanFire())
                    {
                        // When the cooldown is tied to projectile death,
                        // OnHandledProjectileDestroyed resets the timer instead of this line.
                        if (!m_StartCoolDownOnProjectileDeath)
                        {
                            m_CooldownTimer.Reset();
                        }
						Fire();
                        
						// A consumable perk with an option ID spends one use per shot; the
						// remaining count is queried after firing.
						if (m_Perk != null && m_Perk.m_OptionID != 0 && m_Perk.m_IsConsumable)
                        {
                            int remainingCount = QuavaVoAPIUtilities.GetOptionCount(m_Perk.m_OptionID);
                            if (remainingCount <= 0)
                            {
                                m_IsConsumed = true;
                                m_IsTriggered = false;
                                return;
                            }
                            else
                            {
                                // The option use is reported for the owner's account and saved
                                // through the EndAPI messages; modeIndex -1 and a null callback
                                // are passed as they stand.
                                int modeIndex = -1;
                                long userID = m_OwnerPlayerNode.Metrics.EndAccountID;
                                float usedAmt = QuavaVoAPIModels.UserOption.s_ProgressUsed;
                                string callback = null;
                                Messenger<long, int, int, float, string>.BroadcastToAllListeners("EndAPI:SetOptionForUser", ref userID, ref m_Perk.m_OptionID, ref modeIndex, ref usedAmt, ref callback);
                                Messenger<long>.BroadcastToAllListeners("EndAPI:SaveSpecificUserOptions", ref userID);
                                // The enclosing test already requires m_IsConsumable, so this
                                // branch, like the one above, leaves the loadout consumed and
                                // untriggered.
                                if (m_Perk.m_IsConsumable)
                                {
                                    m_IsConsumed = true;
                                    m_IsTriggered = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // OnFireFailure throttles the failure feedback itself.
                        OnFireFailure();
                    }
                }
            }
        }
    }

    protected virtual void OnCeaseFire()
    {
        // Stops the repeat in UpdateAutoFiring without touching a delayed shot that is already
        // pending.
        m_IsTriggered = false;
    }

    protected void OnSetInDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
    {
        // Only depots whose definition locks loadouts change the flag; entering or leaving any
        // other depot leaves it as it is.
        if (DepotDef.locksLoadouts)
        {
            m_DepotLocked = true;
        }
    }

    protected void OnSetOutDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
    {
        if (DepotDef.locksLoadouts)
        {
            m_DepotLocked = false;
        }
    }

    protected void OnIsLoadoutFiring(ref bool isFiring)
    {
        // Reports the held-trigger state for button-driven loadouts only. Special-trigger, passive
        // and placeholder loadouts always answer false, even while m_IsTriggered is set.
        if (HasAnySpecialFireTriggers() || m_Passive || m_IsPlaceholder)
        {
            isFiring = false;
        }
        else
        {
            isFiring = m_IsTriggered;
        }
    }

    protected void OnGetLastAttackParams(ref EnergyPool.AlterEnergyParams lastAttack)
    {
        lastAttack = m_LastAttackReceived;
    }

    protected virtual void OnAfterburnersToggled(ref bool AfterburnersOn)
    {
        // With FireOnAfterburner, the afterburner state drives m_IsTriggered, so UpdateAutoFiring
        // fires while they are on. The charge variant grants one charge each time they switch on,
        // and none when they switch off.
        if (m_FireOnAfterburner)
        {
            m_IsTriggered = AfterburnersOn;
        }
        if (m_ChargeOnActions.OnAfterburner)
        {
            if (AfterburnersOn)
            {
                IncrementCharges();
            }
        }
    }

    protected void OnPlayerDestroyedEvent(ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Destroyed, ref PlayerNode DestroyedPlayerNode, ref string DamageDisplay, ref List<AggroList.DamagerInfo> assists)
    {
        CheckOnOthersDeathActions(Destroyed, Instigator, assists, DamageDisplay);
    }

    protected void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
    {
        // Runs only on a connected client and passes no instigator or assists. The killer check
        // therefore fails unless MustBeKiller is NO, because isKiller compares null with m_Owner
        // and isAssist stays false.
        if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
        {
            return;
        }
        CheckOnOthersDeathActions(DeadPlayer, null, null);
    }

    protected void OnChargesUpdated(ref int newCharges)
    {
        // Only increases are accepted: a reported 3 over a local 2 is applied and the UI is told,
        // while a reported 1 is ignored.
        if (newCharges != m_NumCharges && newCharges > m_NumCharges)
        {
            m_NumCharges = newCharges;
            Loadout sender = this;
            Messenger<Loadout>.BroadcastToAllListeners("CheckChargesForUI", ref sender);
        }
    }

    /// <summary>
    /// Runs the fire path and then the charge path, each through team, distance, killer and
    /// loadout-specific checks. Any failed check returns from the whole method, so a rejected fire
    /// path also skips the charge path. The owner's own death never counts.
    /// </summary>
    protected void CheckOnOthersDeathActions(GameObject Destroyed, GameObject Instigator, List<AggroList.DamagerInfo> assists, string damageDisplayName = null)
    {
        if (Destroyed == m_Owner)
        {
            return;
        }
        if (m_FireOnOthersDeath.DoesFireOnOthersDeath() || m_FireOnOthersDeath.LoadoutToFire != null)
        {
            if (!CheckTargetTeamForFireOnOthersDeath(m_FireOnOthersDeath, Destroyed))
            {
                return;
            }
            if (!CheckTargetDistanceForFireOnOthersDeath(m_FireOnOthersDeath, Destroyed))
            {
                return;
            }
            if (!CheckTargetKillerForFireOnOthersDeath(m_FireOnOthersDeath, Destroyed, Instigator, assists))
            {
                return;
            }
			if (!CheckTargetKillerForLoadoutSpecificFireOnOthersDeath(m_FireOnOthersDeath, damageDisplayName))
            {
                return;
            }
            // DoesFireOnOthersDeath is false whenever LoadoutToFire is set, so at most one of
            // these two fire actions runs.
            if (m_FireOnOthersDeath.DoesFireOnOthersDeath())
            {
                // Fire is called directly, with no CanFire check.
                Fire();
            }
            if (m_FireOnOthersDeath.LoadoutToFire != null)
            {
                FireLoadoutOnOthersDeath();
            }
        }

        if (m_ChargeOnActions.OnOthersDeath.DoesFireOnOthersDeath())
        {
            if (!CheckTargetTeamForFireOnOthersDeath(m_ChargeOnActions.OnOthersDeath, Destroyed))
            {
                return;
            }
            if (!CheckTargetDistanceForFireOnOthersDeath(m_ChargeOnActions.OnOthersDeath, Destroyed))
            {
                return;
            }
            if (!CheckTargetKillerForFireOnOthersDeath(m_ChargeOnActions.OnOthersDeath, Destroyed, Instigator, assists))
            {
                return;
            }
			if (!CheckTargetKillerForLoadoutSpecificFireOnOthersDeath(m_FireOnOthersDeath, damageDisplayName))
            {
                return;
            }
			IncrementCharges();
            // On a server whose owner has a PlayerNode, the new count is sent out through
            // NetworkObject.
            if (uLink.Network.isServerOrCellServer && null != NetworkObject.sm_Self && m_OwnerPlayerNode != null)
            {
                NetworkObject.sm_Self.SendChargesUpdated(m_NumCharges, m_OwnerPlayerNode);
            }
        }
    }

    /// <summary>
    /// isKiller means the owner dealt the killing blow, and isAssist that the owner appears in the
    /// assist list. With MustBeKiller set to NO or DIRECT_KILLER_WITH_LOADOUT, no case matches and
    /// the method returns true.
    /// </summary>
    private bool CheckTargetKillerForFireOnOthersDeath(FireOnOthersDeathValues OthersDeath, GameObject TestObject, GameObject Instigator, List<AggroList.DamagerInfo> assists)
    {
        if (OthersDeath.MustBeKiller != FireOnOthersDeathValues.Killer.NO)
        {
            bool isKiller = (Instigator == m_Owner);
            bool isAssist = false;
            if (assists != null && assists.Count > 0)
            {
                foreach (AggroList.DamagerInfo assist in assists)
                {
                    if (assist.Damager == m_Owner)
                    {
                        isAssist = true;
                        break;
                    }
                }
            }
            switch (OthersDeath.MustBeKiller)
            {
                case FireOnOthersDeathValues.Killer.ASSISTER_ONLY:
                {
                    return isAssist;
                }

                case FireOnOthersDeathValues.Killer.DIRECT_KILLER_ONLY:
                {
                    return isKiller;
                }

                case FireOnOthersDeathValues.Killer.KILLER_OR_ASSISTER:
                {
                    return ((isKiller || isAssist));
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Hook for subclasses that need extra data, such as the damage display name, to accept a kill;
    /// the base class accepts every kill.
    /// </summary>
    protected virtual bool CheckTargetKillerForLoadoutSpecificFireOnOthersDeath(FireOnOthersDeathValues OthersDeath, string damageDisplayName)
    {
        return true;
    }

    private bool CheckTargetDistanceForFireOnOthersDeath(FireOnOthersDeathValues OthersDeath, GameObject TestObject)
    {
        // Example: with WithinDistance 50, a dead object 60 units away fails. Without an owner, or
        // with WithinDistance at 0 or less, the check always passes.
        if ((null != m_Owner) && (OthersDeath.WithinDistance > 0f))
        {
            Vector3 dVect = m_Owner.transform.position - TestObject.transform.position;
            float dist = dVect.magnitude;

            if (dist > OthersDeath.WithinDistance)
            {
                return false;
            }
        }

        return true;
    }

	private bool CheckTargetTeamForFireOnOthersDeath(FireOnOthersDeathValues OthersDeath, GameObject TestObject)
    {
        // Both teams start at -2 and keep that value if nothing writes them, so two objects that
        // do not answer count as the same team for ALLY. A category set to NONE falls through to
        // the final false.
        int testTeam = -2;
		Messenger<int>.Broadcast(TestObject, "GetTeam", ref testTeam, true);

        int myTeam = -2;
        if (null != m_Owner)
        {
			Messenger<int>.Broadcast(m_Owner, "GetTeam", ref myTeam, true);
        }

        switch (GetFireOnOthersDeathTypeForTarget(OthersDeath, TestObject))
        {
            case FireOnOthersDeathValues.Type.ALLY:
                {
                    return testTeam == myTeam;
                }

            case FireOnOthersDeathValues.Type.ENEMY:
                {
                    return testTeam != myTeam;
                }
            case FireOnOthersDeathValues.Type.ANY_TEAM:
                {
                    return true;
                }
        }
        return false;
    }

    /// <summary>
    /// Chooses the Type field from the dead object's KillTag: creeps and krill count as drones,
    /// players as players, and bases, shields and towers as structures. Anything else, including a
    /// missing tag, uses FireOnOtherDeath.
    /// </summary>
    private FireOnOthersDeathValues.Type GetFireOnOthersDeathTypeForTarget(FireOnOthersDeathValues OthersDeath, GameObject TestObject)
    {
        KillTag tag = TestObject.GetComponent<KillTag>();
        if (null != tag)
        {
            if (tag.m_KillTagType == KillTag.KillTagType.DotaCreep ||
                tag.m_KillTagType == KillTag.KillTagType.Krill)
            {
                return OthersDeath.FireOnDroneDeath;
            }
            else if (tag.m_KillTagType == KillTag.KillTagType.Player)
            {
                return OthersDeath.FireOnPlayerDeath;
            }
            else if (tag.m_KillTagType == KillTag.KillTagType.DotaBase ||
                     tag.m_KillTagType == KillTag.KillTagType.DotaShield ||
                     tag.m_KillTagType == KillTag.KillTagType.DotaTower)
            {
                return OthersDeath.FireOnStructureDeath;
            }
        }
        return OthersDeath.FireOnOtherDeath;
    }

    protected void OnHandledProjectileDestroyed(ref Loadout projectileDestroyedForLoadout)
    {
        // The message carries the loadout that owned the destroyed projectile, so other loadouts
        // on the same object ignore it and only this one's cooldown restarts.
        if (m_StartCoolDownOnProjectileDeath && projectileDestroyedForLoadout == this)
        {
            m_CooldownTimer.Reset();
        }
    }

	protected void OnDispelResults(ref Dictionary<GameObject, int> targetsDispelled)
	{
		if(m_ChargeOnActions.OnDispel.FireOnDispel)
		{
			//we need to charge where this went unserverd, but where we are containing the FireLoadout call, which also needs to go unserverd.  Thus the silly Invoke hack here...
			Invoke("IncrementCharges", 0f);			
		}
	}

    /// <summary>
    /// Listener on the owner's AlterEnergy, added only when m_InterruptOnDamage or m_FireOnHit is
    /// set. Only health loss caused by someone other than the owner counts.
    /// </summary>
    private void OnAlterEnergy(ref EnergyPool.AlterEnergyParams p)
    {
        if (p.EnergyDelta < 0f && p.EnergyType == EnergyPool.Type.HEALTH && p.Instigator != m_Owner)
        {
            m_LastAttackReceived = p;
			if (m_InterruptOnDamage)
            {
				// With m_InterruptOnlyWhenDelaying set, the interrupt happens only while a delayed
				// shot is pending.
				if (!m_InterruptOnlyWhenDelaying || m_DelayedFireTimer != null)
	            {
		            if (m_InterruptAppliesToRootLoadout)
		            {
		                // GetRootLoadout climbs to the highest Loadout in the parent chain, and
		                // that loadout's own effects and pending shot are interrupted instead of
		                // this one's.
		                GetRootLoadout().Interrupt();
		            }
		            else
		            {
		                Interrupt();
		            }
				}
            }
            // Fire-on-hit bypasses OnFireLoadout, which ignores special triggers, and fires at
            // once whenever CanFire passes.
            if (m_FireOnHit && CanFire())
            {
                m_CooldownTimer.Reset();
                Fire();
            }
        }
    }

    public virtual void DoPreFire()
    {
        // Runs when Fire is called, before any delay, so energy is paid at once even if Interrupt
        // later cancels the delayed DoActualFire.
        PayEnergyCost();
    }

    /// <summary>
    /// Plays the visible part of a shot on the owner, its weapon and the firing point, then
    /// notifies listeners, spends a charge and decloaks. Fire calls it directly, or UpdateTimers
    /// calls it once a delay ends.
    /// </summary>
    public virtual void DoActualFire()
    {
        Animation anim = gameObject.GetComponentInChildren<Animation>();
        if (null != anim)
        {
            anim.Play();
        }

        // team stays -2 when there is no owner, and that value is passed to every effect below.
        bool isLocalPlayer = (m_OwnerPlayerNode != null) ? m_OwnerPlayerNode.m_IsMe : false;
        int team = -2;
        if (null != m_Owner)
        {
            Messenger<int>.Broadcast(m_Owner, "GetTeam", ref team, true);

            BasicEffect basicEffect = BasicEffect.PlayEffect(m_Owner, m_FireOwnerEffect, null, false, team, isLocalPlayer);
            // Effects are kept only when damage can interrupt them, because Interrupt is the only
            // reader of m_ActiveEffects.
            if (null != basicEffect && m_InterruptOnDamage)
            {
                m_ActiveEffects.Add(basicEffect);
            }

            // The attached weapon is requested only when there is a weapon effect or a visibility
            // change to apply.
            if (null != m_FireWeaponEffect ||
                m_WeaponVisualStatus != VisualStatus.IGNORE)
            {
                GameObject weapon = null;
                Messenger<GameObject>.Broadcast(m_Owner, "GetAttachedWeapon", ref weapon);
                if (null != weapon)
                {
                    if (null != m_FireWeaponEffect)
                    {
                        basicEffect = BasicEffect.PlayEffect(weapon, m_FireWeaponEffect, null, false, team, isLocalPlayer);
                        if (null != basicEffect && m_InterruptOnDamage)
                        {
                            m_ActiveEffects.Add(basicEffect);
                        }
                    }

                    if (m_WeaponVisualStatus == VisualStatus.SHOW)
                    {
                        Utilities.HideAllRecursively(weapon, false);
                    }
                    else if (m_WeaponVisualStatus == VisualStatus.HIDE)
                    {
                        Utilities.HideAllRecursively(weapon, true);
                    }
                }
            }
        }

        BasicEffect fireBasicEffect = BasicEffect.PlayEffect(m_FiringPointObject, m_FireEffect, null, false, team, isLocalPlayer);
        if (null != fireBasicEffect && m_InterruptOnDamage)
        {
            m_ActiveEffects.Add(fireBasicEffect);
        }

        if (m_ExtraFireEffects != null)
        {
            foreach (BasicEffect effect in m_ExtraFireEffects)
            {
                BasicEffect extraEffect = BasicEffect.PlayEffect(m_FiringPointObject, effect, null, false, team, isLocalPlayer);
                if (null != extraEffect && m_InterruptOnDamage)
                {
                    m_ActiveEffects.Add(extraEffect);
                }
            }
        }

        if (null != m_Owner)
        {
            // The LoadoutFired message is sent only on a server.
            if (uLink.Network.isServerOrCellServer)
            {
                Loadout loadout = this;
				Messenger<Loadout>.Broadcast(m_Owner, "LoadoutFired", ref loadout, true);
            }
			if (m_DestroyAutoFireOnce)
            {
				Messenger.Broadcast(m_Owner, "DestroyAutoFire");
            }
            // Tutorial hook: it runs only for perks, only when the game is neither acting as a
            // server nor connected as a client, and only while a tutorial is active. The message
            // key includes m_DisplayName.
            if (null != m_Perk && !uLink.Network.isServerOrCellServer)
            {
                if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
                {
                    if (TutorialManager.IsTutorialActive())
                    {
                        Messenger.BroadcastToAllListeners("TutorialOnFired_" + m_DisplayName);
                    }
                }
            }
			if (m_FaceThrustDirectionWhenFired)
            {
                Messenger.Broadcast(m_Owner, "FaceThrustDirection", true);
            }
        }
        
		// Runs on every actual fire, delayed ones included, so a charge is spent when the shot
		// happens, not when Fire was called.
		UseCharge();

        SendDecloak();
    }



    //Refund Related Call
    public int GetBangCost()
    {
        return m_BangCost;
    }

    public void SetBangCost(int Cost)
    {
        m_BangCost = Cost;
    }

    public virtual GameObject GetIconPrefab()
    {
        return m_Icon;
    }

    public virtual UITooltip GetTooltipPrefab()
    {
        return m_TooltipPrefab;
    }

    /// <summary>
    /// Sets the remaining time in timer units, which run m_CooldownTimerModifier times faster than
    /// real time.
    /// </summary>
    public void SetCooldownRemaining(float Remaining)
    {
        if (null != m_CooldownTimer)
        {
            m_CooldownTimer.SetRemaining(Remaining);
        }
    }

    /// <summary>
    /// Returns the real seconds left by dividing timer time by the modifier: 7 timer seconds left
    /// at a modifier of 1.4 gives 5 s. With charges on, it reports the next charge instead of the
    /// cooldown, and a modifier of 0 yields 0.
    /// </summary>
    public virtual float GetCooldownRemaining()
    {
        if (m_UseCharges)
        {
            if (null != m_ChargesTimer && m_ChargesTimerModifier > 0.0f)
            {
                return m_ChargesTimer.GetRemaining() / m_ChargesTimerModifier;
            }
            else
            {
                return 0.0f;
            }
        }

        if (null != m_CooldownTimer && m_CooldownTimerModifier > 0.0f)
        {
            return m_CooldownTimer.GetRemaining() / m_CooldownTimerModifier;
        }
        else
        {
            return 0.0f;
        }
    }

	/// <summary>
	/// With charges enabled this reports m_ChargesTimer, or true when there is no charge timer,
	/// instead of the cooldown.
	/// </summary>
	public virtual bool GetIsCooldownElapsed()
	{
        if (m_UseCharges)
        {
			if(null != m_ChargesTimer)
				return m_ChargesTimer.GetIsElapsed();

            return true;
        }
        
		if(null != m_CooldownTimer)
		{
            return m_CooldownTimer.GetIsElapsed();
		}

		return true;
	}

    /// <summary>
    /// Applies the same conversion as GetCooldownRemaining to the full timer length, so a 10 s
    /// cooldown at modifier 2 reports 5 s.
    /// </summary>
    public virtual float GetTotalCooldown()
    {
        if (m_UseCharges)
        {
            if (null != m_ChargesTimer && m_ChargesTimerModifier > 0.0f)
            {
                return m_ChargesTimer.GetLength() / m_ChargesTimerModifier;
            }
            else
            {
                return 0.0f;
            }
        }

        if (null != m_CooldownTimer && m_CooldownTimerModifier > 0.0f)
        {
            return m_CooldownTimer.GetLength() / m_CooldownTimerModifier;
        }
        else
        {
            return 0.0f;
        }
    }

    public virtual int GetUpgradeLevel()
    {
        return m_UpgradeLevel;
    }

    public virtual Loadout GetNextUpgradePrefab()
    {
        return m_NextLevelLoadoutPrefab;
    }

    /// <summary>
    /// Needs both room below m_MaxUpgradeLevel and a next-level prefab.
    /// </summary>
    public virtual bool CanBeUpgraded()
    {
        return (m_UpgradeLevel < m_MaxUpgradeLevel && (null != m_NextLevelLoadoutPrefab));
    }

    public virtual bool IsActiveUsesLimited()
    {
        return (m_MaxActiveUses >= 0);
    }

    /// <summary>
    /// Counts active uses against m_MaxActiveUses, not m_NumCharges. Returns false only for a
    /// limited, non-cycling loadout whose uses are spent.
    /// </summary>
    public virtual bool HasAnyCharges()
    {

        if (!m_CycleUses)
        {
            if (IsActiveUsesLimited())
            {
                if (m_NumActiveUses >= m_MaxActiveUses)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Example: a maximum of 3 with 1 used gives 2. An unlimited loadout (maximum -1) also yields 0
    /// here, because -1 minus the uses is clamped to 0.
    /// </summary>
    public virtual int GetUsesRemaining()
    {
        if (HasAnyCharges())
        {
            return Mathf.Max(m_MaxActiveUses - m_NumActiveUses, 0);
        }
        return 0;
    }

    public virtual void GetChargesInfo(ref bool usesCharges, ref int numChargesRemaining)
    {
        usesCharges = m_UseCharges;
        numChargesRemaining = m_NumCharges;
    }

    public virtual Color GetTimerColor()
    {
        if (m_UseCharges)
        {
            return Color.yellow;
        }

        return Color.red;
    }

    /// <summary>
    /// A non-empty override replaces the key text, but in compact mode nothing is shown at all.
    /// </summary>
    public virtual string GetHotkeyDisplayString(bool compactMode = false, int hardpointsIndex = -1)
    {
        if(m_DisplayHotkeyOverride != null && m_DisplayHotkeyOverride.Length > 0)
        {
            return compactMode ? string.Empty : m_DisplayHotkeyOverride;
        }
        return GetHotkeyDisplayStringForMouseMode(compactMode, hardpointsIndex);
    }

    /// <summary>
    /// Compares GameObject instance IDs, not component IDs. GetComponentsInChildren also returns
    /// this loadout, so this object's own ID matches as well.
    /// </summary>
    public virtual bool IsChildLoadout(int LoadoutInstanceID)
    {
        Loadout[] childLoadouts = this.GetComponentsInChildren<Loadout>();
        foreach (Loadout loadout in childLoadouts)
        {
            if (loadout.gameObject.GetInstanceID() == LoadoutInstanceID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Example: a 10 s cooldown with a total reduction of 0.3 becomes 7 s, giving a modifier of 10
    /// / 7 ≈ 1.43, so the timer finishes in 7 real seconds. A total of 0.8 is capped to 0.5, giving
    /// 5 s and a modifier of 2.
    /// </summary>
    public virtual void AddCooldownReduction(float reduction)
    {
        m_CooldownReduction += reduction;
        float calculatedCooldown = Mathf.Max(s_CooldownMinimum, m_Cooldown - m_Cooldown * Mathf.Min(m_CooldownReduction, m_MaxCoolDownReduction));
        m_CooldownTimerModifier = m_Cooldown / calculatedCooldown;

        // With m_ChargeTime at 0, this gives a modifier of 0 / 0.1 = 0, and the charge getters
        // treat a 0 modifier as no timer.
        float calculatedCharges = Mathf.Max(s_CooldownMinimum, m_ChargeTime - m_ChargeTime * Mathf.Min(m_CooldownReduction, m_MaxCoolDownReduction));
        m_ChargesTimerModifier = m_ChargeTime / calculatedCharges;
    }

    /// <summary>
    /// Reductions add up with no cap other than the floor at 0: a cost of 10 with a total of 0.25
    /// becomes 7.5, and a total of 1 or more makes shots free.
    /// </summary>
    public virtual void AddEnergyCostReduction(float reduction)
    {
        m_EnergyCostReduction += reduction;
        m_ModifiedEnergyCostPerShot = Mathf.Max(0f, m_EnergyCostPerShot - m_EnergyCostPerShot * m_EnergyCostReduction);
    }

    public virtual bool HasAnySpecialFireTriggers()
    {
        // Any of these makes the loadout ignore the FireLoadout message and answer false to
        // IsLoadoutFiring.
        bool hasSpecial = m_AutoFireOnce || m_FireOnDeath || m_FireOnAfterburner || m_FireOnOthersDeath.DoesFireOnOthersDeath() || m_FireOnHit;
        return hasSpecial;
    }

    /// <summary>
    /// Health or mana below the configured fractions fires whether or not there is a target.
    /// Otherwise a target within m_AIMaxFireDistance is needed, and targetDOT is compared with
    /// m_AITacArcRadius: 0.9 passes a radius of 0.85, and with a radius of -0.5 a value of -0.7
    /// passes.
    /// </summary>
    public virtual bool ShouldAIFire(bool hasTarget, float distanceToTarget, float targetDOT)
    {
        if (null != m_Owner)
        {
            //check self-health
            if (m_AIFireHealthPercent > 0f)
            {
                // If nothing writes the answer, it stays 0, and any positive threshold then
                // triggers firing.
                float healthPercent = 0f;
                EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
				Messenger<EnergyPool.Type, float>.Broadcast(m_Owner, "GetEnergyPercent", ref energyType, ref healthPercent, true);
                if (healthPercent < m_AIFireHealthPercent)
                {
                    return true;
                }
            }
            //check self-mana;
            if (m_AIFireManaPercent > 0f)
            {
                float manaPercent = 0f;
                EnergyPool.Type energyType = EnergyPool.Type.MANA;
				Messenger<EnergyPool.Type, float>.Broadcast(m_Owner, "GetEnergyPercent", ref energyType, ref manaPercent, true);
                if (manaPercent < m_AIFireManaPercent)
                {
                    return true;
                }
            }
        }
        //check if target can be hit
        if (hasTarget && distanceToTarget < m_AIMaxFireDistance)
        {
            // if fire arc is 0, we have no directional requirement - just send the FireIt
            if (m_AITacArcRadius == 0)
            {
                return true;
            }
            else
            {
                //if fire arc radius is greater than 0, check if we are actually aiming at it
                if (m_AITacArcRadius > 0 && targetDOT > m_AITacArcRadius)
                {
                    return true;
                }
                //if using negative arc - then action must be taken when we are NOT aiming at them - eg. some support items.
                if (m_AITacArcRadius < 0 && targetDOT < m_AITacArcRadius)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public GameObject GetFiringPointObject()
    {
        return m_FiringPointObject;
    }

    /// <summary>
    /// Each child gets the same slot and a child index counted from 1, in transform order, among
    /// the direct children that have a Loadout. Every child applies the same rule to its own
    /// children, so numbering restarts at each level. This object's own index stays as set
    /// elsewhere, which is 0 after Init.
    /// </summary>
    public virtual void SetHardpointSlotIndex(int slot)
    {
        m_HardpointSlotIndex = slot;
        int childIndex = 1;     //only children needs the index by themselves. rather than being the actual shared index - but they are being shared and we don't want their relationships for sharing messed up.
        foreach (Transform childTransform in transform)
        {
            Loadout childLoadout = childTransform.gameObject.GetComponent<Loadout>();
            if (null != childLoadout)
            {
                childLoadout.SetHardpointSlotIndex(slot);
                childLoadout.SetChildLoadoutIndex(childIndex++);
            }
        }
    }

    public int GetHardpointSlotIndex()
    {
        return m_HardpointSlotIndex;
    }

    public void SetChildLoadoutIndex(int index)
    {
        m_ChildLoadoutIndex = index;
    }

    public int GetChildLoadoutIndex()
    {
        return m_ChildLoadoutIndex;
    }

    /// <summary>
    /// Only direct children are searched. An index of 0, a negative index or one that matches no
    /// child returns this loadout.
    /// </summary>
    public virtual Loadout GetLoadoutByChildIndex(int childIndex)
    {
        if (childIndex > 0)
        {
            foreach (Transform childTransform in transform)
            {
                Loadout childLoadout = childTransform.gameObject.GetComponent<Loadout>();
                if (null != childLoadout)
                {
                    if (childLoadout.GetChildLoadoutIndex() == childIndex)
                    {
                        return childLoadout;
                    }
                }
            }
        }

        return this;
    }

    /// <summary>
    /// Carries runtime state over from the loadout being replaced. Charges are capped at the new
    /// maximum, and running timers are copied and trimmed to the new length: 8 s left on the old
    /// cooldown becomes 5 s on a new 5 s cooldown.
    /// </summary>
    public virtual void InstallUpgrade(Loadout oldLoadout, bool isChild)
    {
        if (m_UseCharges)
        {
            m_NumCharges = Mathf.Min(oldLoadout.m_NumCharges, m_MaxCharges);
            if (m_ChargeTime > 0 && oldLoadout.m_ChargeTime > 0 && null != m_ChargesTimer && null != oldLoadout.m_ChargesTimer &&
                oldLoadout.m_ChargesTimer.GetIsRunning(false))
            {
                float rechargeTimeRemaining = Mathf.Min(oldLoadout.m_ChargesTimer.GetRemaining(), m_ChargeTime);
                m_ChargesTimer.SetRemaining(rechargeTimeRemaining);
            }
        }

        if (m_Cooldown > 0f && oldLoadout.m_Cooldown > 0f && null != m_CooldownTimer && null != oldLoadout.m_CooldownTimer &&
            oldLoadout.m_CooldownTimer.GetIsRunning(false))
        {
            float cdTimeRemaining = Mathf.Min(oldLoadout.m_CooldownTimer.GetRemaining(), m_Cooldown);
            m_CooldownTimer.SetRemaining(cdTimeRemaining);
        }

        // Passing the difference makes this loadout's totals equal the old one's and recomputes
        // the modifiers and cost: an old total of 0.2 against a new total of 0 adds 0.2.
        AddCooldownReduction(oldLoadout.m_CooldownReduction - m_CooldownReduction);
        AddEnergyCostReduction(oldLoadout.m_EnergyCostReduction - m_EnergyCostReduction);
        m_DepotLocked = oldLoadout.m_DepotLocked;

        // Child loadouts do not inherit the held-trigger state.
        if (!isChild)
        {
            m_IsTriggered = oldLoadout.m_IsTriggered;
        }
    }

    /// <summary>
    /// Stops every kept effect that is still active, drops any pending delayed shot, and plays
    /// m_InterruptEffect only if one of those actually happened. Energy already paid in DoPreFire
    /// is not given back.
    /// </summary>
    public virtual void Interrupt()
    {
        bool doPlayInterruptEffect = false;
        foreach (BasicEffect basicEffect in m_ActiveEffects)
        {
            if (null != basicEffect && basicEffect.gameObject.activeInHierarchy)
            {
                BasicEffect effect = basicEffect;   //we need to pass it as a ref
                BasicEffect.InterruptEffect(ref effect);
                doPlayInterruptEffect = true;
            }
        }
        m_ActiveEffects.Clear();

        if (m_DelayedFireTimer != null)
        {
            m_DelayedFireTimer = null;
            doPlayInterruptEffect = true;
        }

        if (null != m_InterruptEffect && doPlayInterruptEffect)
        {
            BasicEffect.PlayEffect(m_FiringPointObject, m_InterruptEffect);
        }
    }

    public virtual void OnCloak() { }//used by some Loadouts to do some magic when player cloaks

    public bool isConsumed
    {
        get { return m_IsConsumed; }
        set { m_IsConsumed = value; }
    }

    /// <summary>
    /// Sends a negative AlterEnergy to the pool's own object. Example: with a cost of 10, only 4 in
    /// the pool and m_StillFiresWithoutEnoughEnergy set, 4 is charged and the pool is emptied.
    /// </summary>
    protected virtual void PayEnergyCost()
    {
        if (null != m_EnergyPool)
        {
            float energyCost = -m_ModifiedEnergyCostPerShot;
            if (m_StillFiresWithoutEnoughEnergy && m_EnergyPool.m_Current < m_ModifiedEnergyCostPerShot)
            {
                energyCost = -m_EnergyPool.m_Current;
            }

            EnergyPool.AlterEnergyParams alterEnergyParams = new EnergyPool.AlterEnergyParams();
            alterEnergyParams.EnergyType = m_EnergyCostType;
            alterEnergyParams.EnergyDelta = energyCost;
            alterEnergyParams.Instigator = m_EnergyPool.gameObject;
            alterEnergyParams.DamageDisplay = string.Empty;
            alterEnergyParams.ProjectileRef = null;
            alterEnergyParams.Team = -1;
            alterEnergyParams.IsAOE = false;
			alterEnergyParams.Destroyed = false;

			Messenger<EnergyPool.AlterEnergyParams>.Broadcast(m_EnergyPool.gameObject, "AlterEnergy", ref alterEnergyParams, true);
            SendDecloak();	//any loadout that costs energy/mana decloaks
        }
    }

    protected void SendDecloak()
    {
        // Asks the owner whether it is cloaked, and only then broadcasts OnDecloak with the FIRE
        // type down the owner's hierarchy.
        if (null != m_Owner)
        {
			bool isCloaked = false;
			Messenger<bool>.Broadcast(m_Owner, "GetIsCloaked", ref isCloaked, true);
			if(isCloaked)
			{
				LoadoutCloak.ECloakType cloakDecloakType = LoadoutCloak.ECloakType.FIRE;
                m_Owner.BroadcastMessage("OnDecloak", cloakDecloakType, SendMessageOptions.DontRequireReceiver);   //send a decloak event to the ship, everything up there is responsible for determining if something actually decloaks.
			}
        }
    }

 	protected virtual void UseCharge()	//throw this into the Fire chain where we fire something specific that would consume the energy we are using.
	{
		if(m_UseCharges)
		{
			DecrementChargesOnFire();
            if (m_ChargesTimer != null)
            {
                m_ChargesTimer.Reset();
            }
		}
        // The UI is told to refresh even for loadouts that do not use charges.
        Loadout sender = this;
        Messenger<Loadout>.BroadcastToAllListeners("CheckChargesForUI", ref sender);
    }

	protected virtual void DecrementChargesOnFire()
	{
        m_NumCharges--;
	}

	/// <summary>
	/// Does nothing at the cap. Example: with a maximum of 3, a count of 1 becomes 2 and restarts
	/// the timer, while a count of 2 becomes 3 and leaves the timer alone. UpdateTimers then keeps
	/// finding it elapsed and calls this every frame with no effect until a charge is spent.
	/// </summary>
	protected virtual void IncrementCharges()
	{
		if(m_NumCharges < m_MaxCharges)
		{
			//regardless of number of charges, regenerate it.
			m_NumCharges++;

			if(m_NumCharges < m_MaxCharges && m_ChargesTimer != null)
				m_ChargesTimer.Reset();

			OnChargeTimerElapsed();

            Loadout sender = this;
            Messenger<Loadout>.BroadcastToAllListeners("CheckChargesForUI", ref sender);
		}
	}

    protected virtual void OnChargeTimerElapsed() { }  //implement things to do when the charge timer elapses here- just like cooldown.


	/// <summary>
	/// A negative index means this loadout's own slot is used. Slot 0 names whichever mouse button
	/// is not used for thrust, and slots above 5 give an empty string.
	/// </summary>
	protected virtual string GetHotkeyDisplayStringForMouseMode(bool compactMode = false, int hardpointsIndex = -1)
    {
        string display = string.Empty;
        if (m_Passive)
        {
            display = compactMode ? string.Empty : ("[ " + LocalizationManager.Translate("Tooltip_Passive") + " ]");
            return display;
        }

        if (hardpointsIndex < 0)
            hardpointsIndex = m_HardpointSlotIndex;

        switch (hardpointsIndex)
        {
            case 0://Primary
            {
                string mouseButtonString = GlobalSettings.GetIsRightClickThrusts() ? LocalizationManager.Translate("Tooltip_LMouse") : LocalizationManager.Translate("Tooltip_RMouse");
                display = compactMode ? "[Q]" : string.Format("[ Q {0} {1} ]", LocalizationManager.Translate("Tooltip_or"), mouseButtonString);
            }
                break;

            case 1://Secondary
                display = compactMode ? "[W]" : "[ W ]";
                break;

            case 2://Tertiary
                display = compactMode ? "[E]" : "[ E ]";
                break;

            case 3://Quaternary
                display = compactMode ? "[R]" : "[ R ]";
                break;

            case 4://Quinary
                display = compactMode ? "[D]" : "[ D ]";
                break;

            case 5://Senary
                display = compactMode ? "[F]" : "[ F ]";
                break;
        }

        return display;
    }

    /// <summary>
    /// Same slot mapping as the mouse version but with keyboard bindings; passive loadouts get no
    /// special text here.
    /// </summary>
    protected virtual string GetHotkeyDisplayStringForKeyMode(bool compactMode = false, int hardpointsIndex = -1)
    {
        if (hardpointsIndex < 0)
            hardpointsIndex = m_HardpointSlotIndex;

        string display = string.Empty;
        switch (hardpointsIndex)
        {
            case 0://Primary
            {
                string mouseButtonString = GlobalSettings.GetIsRightClickThrusts() ? LocalizationManager.Translate("Tooltip_LMouse") : LocalizationManager.Translate("Tooltip_RMouse");
                display = compactMode ? "[CTRL]" : string.Format("[ Z {0} CTRL {0} {1} ]", LocalizationManager.Translate("Tooltip_or"), mouseButtonString);
            }

                break;
            case 1://Secondary
                display = compactMode ? "[ALT]" : string.Format("[ X {0} ALT ]", LocalizationManager.Translate("Tooltip_or"));
                break;

            case 2://Tertiary
                display = compactMode ? "[SHIFT]" : string.Format("[ C {0} SHIFT ]", LocalizationManager.Translate("Tooltip_or"));
                break;

            case 3://Quaternary
                display = compactMode ? "[TAB]" : string.Format("[ V {0} TAB ]", LocalizationManager.Translate("Tooltip_or"));
                break;

            case 4://Quinary
                display = compactMode ? "[O]" : string.Format("[ O {0} N ]", LocalizationManager.Translate("Tooltip_or"));
                break;

            case 5://Senary
                display = compactMode ? "[P]" : string.Format("[ P {0} M ]", LocalizationManager.Translate("Tooltip_or"));
                break;
        }
        return display;
    }

    /// <summary>
    /// The charge and cooldown timers run at their reduction modifiers, while the spaz and delay
    /// timers run in real time.
    /// </summary>
    protected virtual void UpdateTimers()
    {
		if (m_UseCharges)
		{
			if(null != m_ChargesTimer)
			{
				m_ChargesTimer.Update(Time.deltaTime * m_ChargesTimerModifier);
		        if (m_ChargesTimer.GetIsElapsed())
		        {
		            IncrementCharges();
				}
			}
		}

        m_FireFailureSpazTimer.Update(Time.deltaTime);
        m_CooldownTimer.Update(Time.deltaTime * m_CooldownTimerModifier);
        
		if (m_DelayedFireTimer != null)
        {
            m_DelayedFireTimer.Update(Time.deltaTime);
            if (m_DelayedFireTimer.GetIsElapsed())
            {
                // Energy was already paid when Fire ran; only the visible shot and the charge use
                // happen here.
                DoActualFire();
                m_DelayedFireTimer = null;
            }
        }
    }

    protected virtual bool TestForReturnFire()
    {
        return false;
    }

    /// <summary>
    /// Checks run in this order: charges, minimum energy fraction, consumed state, active uses, an
    /// upgrade level of 0 or less, cooldown, and energy for one shot. The last test uses &lt;=, so
    /// a pool holding exactly the cost (10 of 10) is refused unless m_StillFiresWithoutEnoughEnergy
    /// is set.
    /// </summary>
    protected virtual bool CanFire()
    {
        if (m_UseCharges && m_NumCharges == 0)
        {
            return false;
        }
        if (null != m_EnergyPool && m_EnergyPool.GetPercentFull() < m_MinEnergyToActivate)
        {
            return false;
        }
        else if (m_IsConsumed) 
        {
            return false;
        }
        if (!HasAnyCharges())
        {
            return false;
        }
        if (m_UpgradeLevel <= 0)
        {
            return false;
        }
        if (m_CooldownTimer.GetIsElapsed() == false)
        {
            return false;
        }
        if (null != m_EnergyPool && m_EnergyPool.m_Current <= m_ModifiedEnergyCostPerShot && !m_StillFiresWithoutEnoughEnergy)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Does not check CanFire itself; callers do. A new delay replaces any pending delayed shot,
    /// whose effects then never play.
    /// </summary>
    protected virtual void Fire()
    {
        DoPreFire();
        m_FireFailureSpazTimer.Reset();   //set this to reset, so we don't buzz the fire failure single when we have firing succeed in the same frame
        if (m_DelayOnFire > 0f)
        {
            m_DelayedFireTimer = new Timer(m_DelayOnFire, false);
        }
        else
        {
            DoActualFire();
        }
    }

    /// <summary>
    /// Plays the failure effect at most once per m_FireFailureEffectSpazTime and only for the local
    /// player. Fire resets the same timer, so a successful shot suppresses failure feedback.
    /// </summary>
    protected virtual void OnFireFailure()
    {
        if (m_FireFailureSpazTimer.GetIsElapsed() && !m_Passive && null != m_Owner)
        {
            bool isLocalPlayer = false;
            Messenger<bool>.Broadcast(m_Owner, "GetIsLocalPlayer", ref isLocalPlayer, true);
            if (isLocalPlayer)
            {
                m_FireFailureSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_FireFailureEffect);
            }
        }
    }

    /// <summary>
    /// The effect prefab's own position acts as an offset. A zero AtPosition counts as not given,
    /// and the loadout's position is added: a prefab offset of (0,1,0) on a loadout at (5,0,0)
    /// plays at (5,1,0). A caller that passes exactly the origin gets this loadout-relative
    /// position instead.
    /// </summary>
    protected virtual void PlayEffect(BasicEffect EffectToPlay, Vector3 AtPosition = new Vector3())
    {
        if (null != EffectToPlay)
        {
            Vector3 pos = AtPosition + EffectToPlay.transform.position;
            if (AtPosition == default(Vector3))
            {
                pos += transform.position;
            }

            if (EffectToPlay.m_DoNotCull ||
                BasicEffect.CheckCulling(EffectToPlay, pos))
            {
                BasicEffect basicEffect = BasicEffect.GetEffect(EffectToPlay, pos, transform.rotation);
                if (null != basicEffect)
                {
                    if (m_OwnerPlayerNode != null)
                    {
                        basicEffect.m_TeamID = m_OwnerPlayerNode.Metrics.Team;
                        basicEffect.SetEffectBelongsToLocalPlayer(m_OwnerPlayerNode.m_IsMe);
                    }
                    basicEffect.Play(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Calls each child's Fire directly, so no CanFire, cooldown or depot check applies. Children
    /// with special triggers can be skipped because they fire through their own events.
    /// </summary>
    protected void FireMultipleLoadouts(List<Loadout> childrenLoadouts, bool skipSpecialTriggers)
    {
        foreach (Loadout loadout in childrenLoadouts)
        {
            if (skipSpecialTriggers && loadout.HasAnySpecialFireTriggers())
            {
                continue;
            }
            loadout.Fire();
        }
    }

    /// <summary>
    /// Falls back to this loadout's own GameObject when no name is set, when there is no owner, or
    /// when the owner returns no point.
    /// </summary>
    protected GameObject FetchFiringPoint()
    {
        if (m_FiringPoint.Length > 0 && null != m_Owner)
        {
            GameObject firingPointGameObject = null;
            Messenger<string, GameObject>.Broadcast(m_Owner, "GetFiringPoint", ref m_FiringPoint, ref firingPointGameObject);
            if (null != firingPointGameObject)
            {
                return firingPointGameObject;
            }
        }
        return gameObject;
    }

    /// <summary>
    /// Climbs while each parent has a Loadout, stops at the first that does not, and returns the
    /// highest one reached; a loadout with no Loadout parent returns itself.
    /// </summary>
    protected Loadout GetRootLoadout()
    {
        Loadout rootLoadout = this;
        for (Transform t = transform; null != t; t = t.parent)
        {
            Loadout loadout = t.GetComponent<Loadout>();
            if (null == loadout)
            {
                break;
            }
            else
            {
                rootLoadout = loadout;
            }
        }
        return rootLoadout;
    }

    /// <summary>
    /// Fires the configured loadout directly, bypassing its CanFire.
    /// </summary>
    protected void FireLoadoutOnOthersDeath()
    {
        if (m_FireOnOthersDeath != null && m_FireOnOthersDeath.LoadoutToFire != null)
        {
            m_FireOnOthersDeath.LoadoutToFire.Fire();
        }
    }

    /// <summary>
    /// The owner is chosen in this order: a Spawnable in the parents, then the matching
    /// EnergyPool's object, then the parent Projectile. A loadout with no parent deactivates its
    /// own GameObject instead.
    /// </summary>
    private void AttachToOwner()
    {
        DetachOwner();

        if (null != transform.parent)
        {
            Projectile ownerProjectile = Utilities.GetComponentInParents<Projectile>(gameObject);
            m_EnergyPool = null;
            EnergyPool[] pools = Utilities.GetComponentsInParents<EnergyPool>(gameObject);
            if (pools.Length > 0)
            {
                // The first pool whose type matches m_EnergyCostType wins; pools of other types
                // are ignored.
                foreach (EnergyPool pool in pools)
                {
                    if (pool.m_EnergyType == m_EnergyCostType)
                    {
                        m_EnergyPool = pool;
                        break;
                    }
                }
            }

            Spawnable spawnableOwner = Utilities.GetComponentInParents<Spawnable>(gameObject);
            if (null != spawnableOwner)
            {
                m_Owner = spawnableOwner.gameObject;
            }
            else if (null != m_EnergyPool)
            {
                m_Owner = m_EnergyPool.gameObject;
            }
            else if (null != ownerProjectile)
            {
                m_Owner = ownerProjectile.gameObject;
            }
            else
            {
                Debug.LogWarning(name + " has no associated Projectile or EnergyPool or Spawnable components!");
            }

            if (null != m_Owner)
            {
                if (m_InterruptOnDamage || m_FireOnHit)
                {
                    Messenger<EnergyPool.AlterEnergyParams>.AddListener(m_Owner, "AlterEnergy", OnAlterEnergy);
                }
            }

            if (null != ownerProjectile)
            {
                m_OwnerProjectile = ownerProjectile;
            }
            else if (null != m_Owner)
            {
                m_OwnerProjectile = m_Owner.GetComponent<Projectile>();
            }
            // The player node comes from the projectile's originator when there is one, otherwise
            // from the owner's GetPlayerNode answer, with the ancestor projectile as a last
            // fallback.
            if (m_OwnerProjectile != null && m_OwnerProjectile.GetOriginatingPlayerNode() != null)
            {
                m_OwnerPlayerNode = m_OwnerProjectile.GetOriginatingPlayerNode();
            }
            else if (null != m_Owner)
            {
                Messenger<PlayerNode>.Broadcast(m_Owner, "GetPlayerNode", ref m_OwnerPlayerNode, true);
            }
            if (m_OwnerPlayerNode == null && null != ownerProjectile && ownerProjectile.GetOriginatingPlayerNode() != null)
            {
                m_OwnerPlayerNode = ownerProjectile.GetOriginatingPlayerNode();
            }

            OnOwnerAttached();
        }
        else
        {
            gameObject.SetActive(false);
        }

    }

    private void DetachOwner()
    {
        // Removal uses the same flags as the add in AttachToOwner, and OnOwnerDetaching runs while
        // m_Owner is still set.
        if (null != m_Owner)
        {
            if (m_InterruptOnDamage || m_FireOnHit)
            {
                Messenger<EnergyPool.AlterEnergyParams>.RemoveListener(m_Owner, "AlterEnergy", OnAlterEnergy);
            }

            OnOwnerDetaching();
            m_Owner = null;
        }
    }

    protected virtual void OnOwnerAttached() { }

    protected virtual void OnOwnerDetaching() { }

    /// <summary>
    /// Runs every frame. While triggered, outside a locking depot and not consumed, it fires as
    /// soon as CanFire passes and restarts the cooldown; otherwise it gives failure feedback for
    /// non-passive loadouts.
    /// </summary>
    private void UpdateAutoFiring()
    {
        if (m_IsTriggered && !m_DepotLocked && !m_IsConsumed)
        {
            if (CanFire())
            {
                m_CooldownTimer.Reset();
                Fire();
            }
            else if (!m_Passive)
            {
                OnFireFailure();
            }
        }
    }

	/// <summary>
	/// Applied to the owner's attached weapon in DoActualFire: SHOW and HIDE set its visibility,
	/// and IGNORE leaves it unchanged.
	/// </summary>
	public enum  VisualStatus
	{
		IGNORE,
		SHOW,
		HIDE
	}
}
