using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using uLink;
using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;

/// <summary>
/// A shot that flies, seeks or returns, sticks to targets, deals direct and area damage or healing
/// and steals energy. The server replicates hits, statuses and stickies to clients.
/// </summary>
[RequireComponent(typeof(PrefabPointer))]
public class Projectile : uLink.MonoBehaviour
{

    /// <summary>
    /// Which teams count as targets; any matching flag is enough.
    /// </summary>
    [System.Serializable]
    public class TargetTeam
    {
        public bool Allies = false;
        public bool Originator = false;  //To be used when originator shouldn't be allies or enemies.
        public bool Enemies = true;
    }

    /// <summary>
    /// Damage multipliers by target category, where 0 makes that category untargetable.
    /// </summary>
    [System.Serializable]
    public class TargetDistribution
    {
        public float Players = 1f;
        public float Bogeys = 1f;
        public float Structures = 1f;
        public float Special = 1f;
        public float Other = 1f;
    }

    public enum OriginatorType
    {
        NONE = 0,
        TOWER = 1,
        AI = 2,
        SHIP = 3, //has to map to shipid type
        WEAPON = 4,
        CHAOS = 5,
        SPELL = 6
    }

    public enum IgnoreCollisionType
    {
        NONE,
        SELF_ONLY,
        SELF_AND_CHILDREN,
    }

    public float m_Speed = 1.0f;                                   //How fast should it move?
    public float m_InheritedVelocityScale = 1.0f;
    public bool m_RandomLaunchFacing = false;
	public float m_RandomFiringRotation = 0.0f;
    public float m_ScaleColliderOverLifetime = 1.0f;
    public float m_ChanceToApplySticky = 1.0f;                    //Chance to apply the sticky if this Projectile collides.
    public StatusEffect.Type m_TargetEffectType;
    public float m_EnergyDamage = 1.0f;                            //How much projectiles should do when they hit?
    public float m_ScaleDamageOverLifetime = 1.0f;
    public Projectile m_SpawnStickyProjectile;                     //Will spawn a projectile when it hits something.
    public int m_StickyPropagationCharges = 0;                     //How many times to propagate a sticky between targets.  < 0 means no stickiness.
    public bool m_StickyStacks = false;                            //Should sticky projectiles stack.
    public bool m_CheckStickyDistribution = false;                 //Should the target distribution be checked before creating the sticky.
    public bool m_InvulnPreventsSticky = false;                    //Should the invulnerability check be used for the spawn sticky.
    public bool m_StickyCanBeDispelled = false;
    public bool m_StickyIsDetached = false;
    public float m_ImpactForceReceiverScalar = 1.0f;               //This scalar is multiplied by the impactForce of the projectile hitting this one and represents the resistance of the projectile to being pushed by such forces.
    public int m_StatusEffectLoadoutCheck = -1;                    //The slot in the current ship's loadout to use for a check whether one or more status effects should be applied.
    public int m_StatusEffectLoadoutLevelRequired = -1;            //The loadout level required on m_StatusEffectLoadoutCheck for the status effects to apply.
    public float m_Lifetime = 0.0f;                                //How long does this projectile live before self-destructing
    public bool m_InflictHitOnAnyCollision = false;                //Should this projectile send out the hit/OnProjectileHit message on every collision?
    public bool m_IsTrigger = false;                               //If true, then OnTriggerEnter and OnTriggerExit will be called (instead of OnCollisionEnter)
    public bool m_TriggerAbsorbsProjectiles = false;               //If true and assigned to a WeaponSphereTrigger object (i.e. Cannon trigger), then this projectile will be absorbed by the trigger and not cause damage.
    public bool m_DontDestroyCollidingProjectiles = false;         //If the projectile collides with another projectile, should it be destroyed?  This only applied to OnTriggerEnter
    public bool m_CollidesWithOtherTriggers = false;               //If true, then this projectile will track OnTriggerEnter/OnTriggerExit calls when m_IsTrigger is true.  Otherwise, collisions with other triggers will be ignored
    public bool m_CollidesWithWalls = false;                       //Should this projectile detect collision on a FWall layer and self-destruct
    public bool m_IgnoreServeronlyFlag = false;                    //Should this projectile ignore the Spawnable's ServerOnly flag to determine whether it should handle collision on the client or network.  This should be used when you want a projectile to spawn network objects.
    public bool m_IgnoreCollisionOnClient = false;                 //Should this projectile completely ignore collision if NetworkManager::isClient is true and NetworkManager::status is Connected.  The ServerOnly flag and m_IgnoreServeronlyFlag will affect how collisions are handled if this flag is false.
    public bool m_Infinite = false;                                //If true, then a projectile won't BlowUp() on collision
    public bool m_UseTeamFromSpawnable = false;                    //Should this projectile use team given by the Spawnable, instead of the originating object
    public int m_HitsToKill = 0;                                   //How many hits this projectile can take before it blows up.  0 or less means infinite.
	public EnergyPool.Type m_EnergyType;                            //Which energy should this projectile take away?
    public float m_EnergyDamagePercentCurrent = 0.0f;              //What should the bonus percentage of normal damage be based on the current amount of energy?
    public float m_PercentDmgReturned = 0.0f;                      //Does the SHOOTER get healed when they shoot? Or Damaged?
    public float m_DamageFalloffPercent = 0.0f;                    //What percent of the damage should be reduced by at max distance.  Used for beams that should do less damage when further away.
    public float m_DamageFalloffDistanceMin = 0.0f;                //Damage falloff is based on this minimum distance from originator of projectile.
    public float m_DamageFalloffDistanceMax = 0.0f;                //Once this distance is reached, m_DamageFalloffPercent is applied.
    public ForceMode m_ImpactForceMode = ForceMode.Impulse;        //What force mode should the impact force be applied with?
    public float m_ImpactForce = 0.0f;                             //How much force should this projectile impart when it collides with something.
    public bool m_IsReflectDamage = false;                         //Does this projectile reflect the damage of the originator, should live forever, etc?
    public float m_PercentDamageReflected = 0.5f;                  //Does this projectile reflect a percentage of the damage of the originator, should live forever, etc?
    public float m_AreaOfEffectRadius = 0.0f;                      //How wide is the area this projectile affects?
    public float m_AreaOfEffectFalloff = 1.0f;                     //How quickly should the AoE fall off? The left<->right handedness of this feels reversed from the way I'd expect...it seems like a perfect 1.0 gives no falloff at all, a perfect 0.0 gives infinite falloff (none at all hits), 1.5 gives twice as much falloff as 1.0, -1.0 gives twice as much falloff in the opposite direction, etc.
    public float m_AreaOfEffectFrequency = 0.0f;                   //How often does this area of effect hit if the area of affect is persistent within it?
    public float m_AreaOfEffectScaleDamagePerTick = 1.0f;          //Multiplies the amount of damage taken per tick by this much each tick. 1.0 means no change in damage taken.  > 1.0 increases damage taken (proper way to do damage over time, 0<X<1.0 decreases damage taken and can't set damage of AoE to 0 otherwise it will assume no hits have happened as projectiles write damage when its called
    public bool m_AreaOfEffectIgnoreOriginator = false;            //Should this projectile ignore the instance it was spawned by?
    public bool m_AreaOfEffectDivideByTargets = false;             //Should damage be divided by number of targets?
    public float m_AreaOfEffectEnergyDamage = 0.0f;                //How much damage does each pulse from the aura cause?
    public float m_AreaOfEffectBonusDamagePerTarget = 0.0f;        //Add bonus damage amount for each target caught in the AoE.  This will take away from or add to earlier hit targets if a target is hit after the AoE was caused (e.g. GrowthTwo objects under KB). Cumulative with m_AreaOfEffectDivideByTargets.
    public bool m_AreaOfEffectStacks = false;                      //Does an active AoE stack with another overlapping one?
    public bool m_AreaOfEffectCanHitStealth = true;                //Granted, probably only needed for PassiveX or objects that take the playernode immediately, but just in case, can specify whether an AoE will hit stealth targets
    public bool m_AreaOfEffectCancelsStealth = false;           //Certain abilities that cause an AoE also cause stealth to cancel, such as SV.
    public LayerMask m_AreaOfEffectCollisionLayers = -1;           //If specified, then any object on physics layers not in this layermask will be ignored by the aoe
    public bool m_AreaOfEffectPrioritizePlayers = false;           //Prioritize applying damage to Players first if found in AOE
    public bool m_HitInflictsBothDamages = false;                  //If true and projectile collides with another one, then instead of using aoe radius it will try to damage that object with energy damage etc
    public int m_AreaOfEffectMaxTargets;                           //If set to anything than 0 or negative, then the amount of AOE targets to hit is capped.
    public bool m_RandomizeTargets = false;                        //If aoe targets > 1, setting this to true randomizes the order of each target to damage
    public float m_SafetyTimer = 1.0f;                             //In seconds, how long should a projectile wait before doing anything which might damage targets
    public float m_SafetyTimerEnergyDamage = 1.0f;                 //Damage dealt by projectile before safety timer elapsed
    public float m_SafetyTimerAOEDamage = 1.0f;                    //AOE damage dealt by projectile before safety timer elapsed
    public float m_CollisionCooldown = 0.0f;                        //How long between allowing this projectile to hit the same object ID (as determined in GetInstanceID()). This will prevent projectile from doing continous damage if something is colliding with the projectile.
    public float m_PrefabCollisionCooldown = 0.0f;                  //How long between allowing first of this projectile type to hit the same object ID (as determined in GetInstanceID()). This will prevent certain projectiles from doing continous damage if something is colliding with the projectile and they also will block all other Projectiles of same EnergyType until the cooldown has elapsed (e.g. OneShot AoE limiting)
    public bool m_CheckParentDepotInvulnerability = false;          //Outposts use invulnerability to prevent inflicting energy damage on depot, this makes the projectile self destruct instead if its parent is invulnerable (GutbusterSummoner)
    public bool m_ForceInflictSelf = false;                         //Clanspider web type projectiles use negative LayerMask AOE and depend on stucktoobject to be not null - this will force them to inflict their effects using stucktoobject as target
    public bool m_UseSafetyTimer = false;                          //Should this projectile use a safety timer?  A safety timer will prevent targets from taking damage while this timer is valid.
    public bool m_SafetyTimerPreventsExplosion = false;             //Should the safety timer also prevent this Projectile from 'exploding' (i.e. NOT inflict damage or allow it to destory itself via collision)?
    public bool m_ReturnAfterHit = false;                          //Does this projectile return to the firing ship after it hits something?
    public bool m_ReturnOnDestroy = false;                         //Does this projectile return to the firing ship after it is destroyed?
    public bool m_Guided = false;                                  //Does this projectile move slowly. Useful for magnetized, boomerang, or exploding projectiles.
    public bool m_FindTargetToAttack = false;                      //Does this projectile actively try to pursue a target?
    public bool m_CanTargetStealth = false;                        //If m_FindTargetToAttack is true, can the projectile continue to target objects with active LoadOutCloaks?
    public float m_FindTargetRefreshTime = 1.0f;                   //Prevents performance hit by having each missile re-find its target every few seconds
    public float m_FindTargetDistance = 200.0f;                     //The distance from the missile that the missile will start targeting a ship.  Should not be zero.
    public bool m_UseDesiredAngleRotation = false;                 //Uses the desired angle rotation to rotate the child, instead of just turning it towards a target.
    public float m_MinimumThrust = 0.0f;                           //Projectile will always continue moving at min speed. Useful for projectiles that should end up orbiting a lot
    public float m_MagnetizeDistance = 0.0f;                       //0 means no magentizing, >0 means they will correct towards the target, less than 0 means they will always use thrust to correct their heading (unless they are at 100%)
    public bool m_FollowFirer = false;                             //Projectile will update spawned position to OriginatingObject if it has no rigidbody
    protected float m_DistanceToPlayer = 0.0f;                     //Distance to the originating player
    public bool m_SurvivePlayerDeath = false;                      //Projectile should persist even if its parent is destroyed
    public bool m_ClearOnDepot = false;                            //Should this projectile remove all negative effects if it hits a depot
    protected bool m_ReturnToFirer = false;                        //Is this missile considered 'returned' and going towards the firer?
    public BasicEffect m_HitEffect;
    public BasicEffect m_HitEffectOriginator;
    public string m_DamageDisplayName = string.Empty;              //The hash-displayname to be used for damage pop-ups
    public BasicEffect m_DeathEffect;
    protected GameObject m_CurrentTarget;                          //Keep track of where this projectile is going
    protected Vector3 m_RigidBodyForward = new Vector3();          //Prevent recalculation in update loop if the info isn't required
    protected Vector3 m_RigidBodyRight = new Vector3();            //Prevent recalculation in update loop if the info isn't required
    protected float m_TurnDOT = 0.0f;
    protected float m_ToTargetDOT = 0.0f;
    protected float m_Rotate = 0.0f;
    protected float m_LastRotate = 0.0f;
    public bool m_UseSelfIfNetTargetIsNull = false;                //For RPCHitFX, uses self if the given target network view object is null on the client.  This was needed for collidable pickups that check their distance to the player for pick up.
    protected bool m_ServerOnly = false;                           //Does this projectile exist ONLY on the server
    protected float m_OriginalEnergyDamage = 0.0f;                 //We need to remember our original damage/energy in case the ScaleColliderOverLifetime has change them
    protected float m_OriginalEnergyDamagePercentCurrent = 0.0f;   //We need to remember our original damage/energy in case the ScaleColliderOverLifetime has change them
    protected bool m_OriginalUseDesiredAngleRotation = false;      //We need to remember our original project flags in case something has adjusted them.
    protected int m_OriginalHitsToKill = 0;                        //We need to remember our original hit count because hits reduce it.
    protected Timer m_LifeTimer;                                   //How long does this projectile stay alive for. Based on create time.
    protected Timer m_AoEFrequencyTimer;                           //How often to check for AoE effects.
    protected int m_MaxTimesToProcAoE = -1;                        //How many times to proc the AoE in its lifetime.  -1 means no effect.
    protected float m_AoEDamageLastTick;                           //Optional dampening (or amplify) per tick of damage for an aura. This stores what damage was last dealt , which will then be set to a new value
    protected float m_FiredTime;                                   //The time when this Projectile was fired.
    protected int m_NumberOfTimesAuraProcced;                      //Counts how many times the Aura has gone off
    protected bool m_IsStuckToSomething;                           //Is this projectile attached to another object (e.g. a bomb that sits on target and explode)
    protected GameObject m_StuckToObject = null;                 //Holds the gameobject that this sticky sticks to
    protected int m_LastAoETargetInstanceID;                      //Each AoE tick, set the damage based on last one if it was this one, otherwise use difference config options
    protected int m_SpawnedStickyInstanceID;                      //Instance ID for the last spawned sticky.  If m_AreaOfEffectIgnoreOriginator is true, the spawned sticky instance ID is based off of the target.
    private List<GameObject> m_StickysPreviousTargets = new List<GameObject>();  //Holds the targets of the stickies from the very first instance of a sticky.  Is passed to each successive sticky created so that they can know if they've spawned on a target already if m_StickyPropagationCharges > 0.
    protected GameObject m_OriginatingGameObject;                  //Cached representation of who shot this Projectile.
    protected PlayerNode m_OriginatingPlayerNode;                  //Cached representation of who owns by who shot this Projectile.
    protected Loadout m_OriginatingLoadout;                        //Cached representation of loadout on originating object that Projectile sent in FIre/OnFired
    protected GameObject m_MyPrefab;                               //This object's prefab (GameObject).  Usually only set for networked objects spawned on the server.
    protected Projectile m_MyPrefabProjectile;                     //This object's prefab (Projectile component).  Usually only set for networked objects spawned on the server.
    protected SphereCollider m_MyCollider;                         //Cached collider object
    protected float m_OriginalColliderRadius = 0.0f;               //When we use scaling, we need to know what radius the collider starts with
    protected Dictionary<int, float> m_LastCollisionTimes = new Dictionary<int, float>(); //Tracks the entity ID hit and the last time we hit them with this projectile.
    protected float m_HealIncreaseModifier = 0.0f;                 //Healing increase of ship.
    protected float m_DamageIncreaseModifier = 0.0f;               //Damage increase of ship.
    protected float[] m_EnergyStealAddition = new float[Enum.GetValues(typeof(EnergyPool.Type)).Length];  //Energy returned to ship on hit.
    protected GameObject m_BestTarget;                             //Cached in calculations to see which object to fly towards
    protected LayerMask m_ShipLayerMask = 0;                       //Layermask for what targets to look through
    protected int m_CollisionCount = 0;                            //Number of times we have hit things
    protected Transform m_myTrans;                                 //Quick access to the transform this projectile is attached to (larger projectiles are often 2 objects with the real projectile being controlled by another object)
    protected Thruster m_myThruster;                               //Optionally used if an object can 'live' forever (e.g. catching the magnetized projectiles) and move at their set speed, forever
    protected float m_SpeedAdjustPercent;                          //Percentage added to the speed of this projectile.
    protected float m_RotateAdjustPercent;                         //Percentage added to the rotation of this projectile.
    protected float m_normalMaxSpeed;                              //Speed the projectile is clamped to when it has no thruster.
    protected const string m_ShipLayerName = "Ships";                    //Hard coded to avoid someone changing the name of these by accident
    protected const string m_DeployableDroneLayerName = "DeployableDrone";  //Hard coded to avoid someone changing the name of these by accident
    protected const string m_MineLayerName = "Mine";                     //Hard coded to avoid someone changing the name of these by accident
    protected const string m_SmashablesLayerName = "Smashables";         //Hard coded to avoid someone changing the name of these by accident
    protected const string m_ShieldLayerName = "Shield";                 //Hard coded to avoid someone changing the name of these by accident
    protected int m_Team = -1;
    public bool m_StatusEffectUseLoadoutLevel = false;             //If true, then the loadout slot used to determine status effects to apply will factor into which status effects are applied
    public StatusEffect[] m_TargetStatusEffects;                   //When this projectile hits something, then optionally apply one or more status effects.
    public float m_ChanceToApplyStatusEffects = 1f;                //Chance to apply the statuses if set.
    public bool m_StatusEffectsUseRemainingLifetime = false;       //Should datafed status defaults to 6 seconds. Normal loadouts will last for aslong as this projectile lives
    public string m_MetricKey = "unknown";                         //key used for metrics logging of victory points
    public int m_MetricLevel = 0;
    public OriginatorType m_MetricOriginator = OriginatorType.NONE;        //used to determine what type of object crated this damage (e.g. a tower, ship, etc) for metrics reporting
    protected Spawnable m_Spawnable;				// Corresponding spawnable on server side.
    public bool m_IsMapObject = false;                             //Determines whether this projectile is part of the map. Used for enables triggers etc in tutorial when in menu
    public int m_ChangeOriginatorSkin;		                        //Will attempt to set the skin of m_OriginatingGameObject to the option number given. 0 means do nothing. -1 means turn off.
    public IgnoreCollisionType m_IgnoreCollisionWithOriginator = IgnoreCollisionType.SELF_AND_CHILDREN;  //Which collisions with the originator should be ignored.
    public TargetTeam m_TargetTeam = new TargetTeam();
    public TargetDistribution m_TargetDistribution = new TargetDistribution();      //This distribution is used to modify the amount of damage any of the Targets sustain (most notably Originators).  Health and Techpoints affected.
    protected bool m_OnFiredComplete = false;
    protected Rigidbody m_RigidBody = null;                        //Used to determine the velocity of the object fired from.  This should be considered ONLY the rigidbody that is on the root object.  If this is null, then there is no rigidbody on the root object.
    private float m_AOEPulseFrequencyAdjust = 1.0f;                //Multiplier to apply to the AOEPulseFrequency (amount of time in sec between each trigger of AOE)
    private bool m_HasHandledImpendingDestroy = false;             //Whether Projectile has already handled ImpendingDestroy.
    private Projectile m_ParentProjectile;                         //Store the parent of Projectile if created by an existing Projectile.

    public void Awake()
    {
        //if we have a Max Lifetime and a Max AOE occurence, then calculate how many times it can proc an pause
        if (m_AreaOfEffectFrequency > 0 && m_Lifetime > 0)
        {
            // For example, a lifetime of 5 and a frequency of 2 give 2 procs. This is computed
            // once in Awake, not in Init, because both inputs are prefab settings.
            m_MaxTimesToProcAoE = Mathf.FloorToInt(m_Lifetime / m_AreaOfEffectFrequency);
        }

        m_OriginalEnergyDamage = m_EnergyDamage;
        m_OriginalEnergyDamagePercentCurrent = m_EnergyDamagePercentCurrent;
        m_OriginalUseDesiredAngleRotation = m_UseDesiredAngleRotation;
        m_OriginalHitsToKill = m_HitsToKill;

        m_myTrans = (rigidbody != null) ? rigidbody.transform : transform;

        m_MyCollider = GetComponent<SphereCollider>();
        if (m_MyCollider != null)
        {
            m_OriginalColliderRadius = m_MyCollider.radius;
        }

        m_ServerOnly = (m_IgnoreServeronlyFlag ? (false) : (NetworkHelpers.IsServerOnlyCreation(gameObject)));

        m_myThruster = GetComponent<Thruster>();
        // On a connected client, unguided non-AI projectiles have their thruster turned off.
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            if (m_IgnoreCollisionOnClient)
            {
                int NoCollisionLayer = 0;
                // Layer stays 0 if nothing answers.
                Messenger<int>.BroadcastToAllListeners("GetNoCollisionLayer", ref NoCollisionLayer);
                gameObject.layer = NoCollisionLayer;
            }

            //If we are a client that has a thruster attached
            if (m_myThruster != null && m_Guided == false && GetComponent<AIControl>() == null)
            {
                m_myThruster.m_IsActive = false;
            }
        }

        if (m_FindTargetToAttack)
        {
            int shipLayer = LayerMask.NameToLayer(m_ShipLayerName);
            int deployableDroneLayer = LayerMask.NameToLayer(m_DeployableDroneLayerName);
            int mineLayer = LayerMask.NameToLayer(m_MineLayerName);
            int smashablesLayer = LayerMask.NameToLayer(m_SmashablesLayerName);
            int shieldLayer = LayerMask.NameToLayer(m_ShieldLayerName);
            m_ShipLayerMask = 1 << shipLayer | 1 << deployableDroneLayer | 1 << mineLayer | 1 << smashablesLayer | 1 << shieldLayer;
        }

        // The death effect plays in OnDisable as the object goes away, so it must not attach.
        if (m_DeathEffect != null && m_DeathEffect.m_Attach)
        {
            Debug.LogError(name + " Death Effect (" + m_DeathEffect.name + ") trying to attach - uncheck the attach box!");
            m_DeathEffect.m_Attach = false;
        }

        m_RigidBody = GetComponent<Rigidbody>();
        m_Spawnable = GetComponent<Spawnable>();

        // Init resets everything a pooled instance could carry over, while the Awake-only values
        // are prefab-derived.
        Init();
    }

    public void PoolAwake()
    {
        // Pooled reuse calls Init again instead of Awake.
        Init();
        //if this gameobject is a pooling spawnable then we need to remove any trail effects associated with us
        TrailEffect.KillExistingTrailEffects(gameObject);
    }

    public void Init()
    {
        m_FiredTime = Time.time;
        m_AoEFrequencyTimer = new Timer(m_AreaOfEffectFrequency, true);
        m_LifeTimer = new Timer(m_Lifetime, false);
        m_AoEDamageLastTick = m_AreaOfEffectEnergyDamage;
        m_ReturnToFirer = false;
        m_CurrentTarget = null;
        m_NumberOfTimesAuraProcced = 0;
        m_IsStuckToSomething = false;
        m_StuckToObject = null;
        m_LastAoETargetInstanceID = 0;
        m_SpawnedStickyInstanceID = 0;

        m_Rotate = 0;
        m_LastRotate = 0;
        m_OriginatingGameObject = null;
        m_OriginatingPlayerNode = null;
        m_OriginatingLoadout = null;
        m_MyPrefab = null;
        m_MyPrefabProjectile = null;
        m_HealIncreaseModifier = 0.0f;
        m_DamageIncreaseModifier = 0.0f;
        // A new array per use because broadcasts write into it by ref.
        m_EnergyStealAddition = new float[Enum.GetValues(typeof(EnergyPool.Type)).Length];
        m_EnergyDamage = m_OriginalEnergyDamage;
        m_EnergyDamagePercentCurrent = m_OriginalEnergyDamagePercentCurrent;
        m_UseDesiredAngleRotation = m_OriginalUseDesiredAngleRotation;
        m_HitsToKill = m_OriginalHitsToKill;
        m_AOEPulseFrequencyAdjust = 1.0f;
        m_BestTarget = null;
        m_Team = -1;
        m_LastCollisionTimes = new Dictionary<int, float>();
        m_CollisionCount = 0;
        m_SpeedAdjustPercent = 0;
        m_RotateAdjustPercent = 0;
        m_ParentProjectile = null;
        m_OnFiredComplete = false;
        m_HasHandledImpendingDestroy = false;
        // A new list, not Clear(), because the old list may still be shared with other stickies of
        // a previous chain.
        m_StickysPreviousTargets = new List<GameObject>();
    }

    /// <summary>
    /// This guarantees FindTarget is called after all Awake/Start and other initializations.
    /// </summary>
    /// <returns></returns>
    private IEnumerator StartInit()
    {
        //Having to wait a frame here because we need the CK to setup its active, spawnable, and team stuff
        yield return null;
        // Target search runs only on the server or offline.
        if (m_FindTargetToAttack && !(Network.isClient && Network.status == NetworkStatus.Connected))
        {
            InvokeRepeating("UpdateBestTarget", 0, m_FindTargetRefreshTime);
        }

        if (m_UseTeamFromSpawnable)
        {
            Messenger<int>.Broadcast(gameObject, "GetTeam", ref m_Team, true);
        }
    }

	public void OnEnable()
	{
        Messenger<int, bool>.AddListener(gameObject, "DestroyProjectile", OnDestroyProjectile);
        Messenger<float>.AddListener(gameObject, MsgKeys.SetSpeedAdjust, OnSetSpeedAdjust);
        Messenger<float>.AddListener(gameObject, MsgKeys.SetRotateAdjust, OnSetRotateAdjust);
        Messenger<float>.AddListener(gameObject, MsgKeys.SetAOEPulseAdjust, OnSetAOEPulseFrequency);
        if (m_ClearOnDepot) Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotEntered", OnSetInDepot);
        Messenger.AddListener(gameObject, "ImpendingDestroy", OnImpendingDestroy);
		
		// Team messages are answered here only when there is no Spawnable.
		if (m_Spawnable == null) {
			Messenger<int>.AddListener (gameObject, "GetTeam", OnGetTeam);
			Messenger<int>.AddListener (gameObject, "SetTeam", OnSetTeam);
		}

        if (m_StickyCanBeDispelled)
        {
            Messenger<bool, bool, bool, int>.AddListener(gameObject, "DispelStatus", OnDispelStatus);
        }

        StartCoroutine(StartInit());
	}

    public void OnDisable()
    {
        Messenger<int, bool>.RemoveListener(gameObject, "DestroyProjectile", OnDestroyProjectile);
        Messenger<float>.RemoveListener(gameObject, MsgKeys.SetSpeedAdjust, OnSetSpeedAdjust);
        Messenger<float>.RemoveListener(gameObject, MsgKeys.SetRotateAdjust, OnSetRotateAdjust);
        Messenger<float>.RemoveListener(gameObject, MsgKeys.SetAOEPulseAdjust, OnSetAOEPulseFrequency);
        if (m_ClearOnDepot) Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotEntered", OnSetInDepot);
        Messenger.RemoveListener(gameObject, "ImpendingDestroy", OnImpendingDestroy);
		
		if (m_Spawnable == null) {
			Messenger<int>.RemoveListener (gameObject, "GetTeam", OnGetTeam);
			Messenger<int>.RemoveListener (gameObject, "SetTeam", OnSetTeam);
		}
		
        if (m_StickyCanBeDispelled)
        {
            Messenger<bool, bool, bool, int>.RemoveListener(gameObject, "DispelStatus", OnDispelStatus);
        }
		
        // Pending SelfDestruct, ReturnToFiringShip and UpdateBestTarget invokes are stopped so a
        // pooled instance does not run stale ones. The death effect plays only after a completed
        // fire and not while quitting.
        CancelInvoke();
        if (m_DeathEffect != null && m_OnFiredComplete && !ActOnDisable.m_IsApplicationQuitting)
        {
            bool isOriginatorMe = m_OriginatingPlayerNode != null ? m_OriginatingPlayerNode.m_IsMe : false;
            BasicEffect.PlayEffect(gameObject, m_DeathEffect, null, false, m_Team, isOriginatorMe);
        }
    }

	public void OnDestroy()
	{
		HandleOnDestroy ();
	}

    public void OnPoolDestroy()
    {
        HandleOnDestroy ();
    }

	private void HandleOnDestroy()
	{
		// Both return modes tell the loadout the projectile is back, on destroy as well as on
		// catch.
		if (m_ReturnAfterHit || m_ReturnOnDestroy)
		{
			if (null != m_OriginatingLoadout)
			{
				Messenger.Broadcast(m_OriginatingLoadout.gameObject, "ProjectileReturned");
			}
		}

		if (m_ChangeOriginatorSkin != 0 && m_OriginatingPlayerNode != null && m_OriginatingPlayerNode.m_SpawnedObject != null && null != m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance)
		{
            // Restores the skin recorded in the owner's metrics.
            Messenger<int>.Broadcast(m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject, "SetUserShipSkinType", ref m_OriginatingPlayerNode.Metrics.SkinType, true);
		}
	}

    public void Update()
    {
        // Lifetime advances per frame, while the AoE timer advances per physics step.
        m_LifeTimer.Update(Time.deltaTime);
        ScaleColliderAndDamage();
    }

    public void FixedUpdate()
    {
        if (m_Guided)
        {
            FlyToTarget();
        }

        // In FixedUpdate, Time.deltaTime gives the fixed step. An adjust of 1.5 makes pulses come
        // 1.5 times as often.
        m_AoEFrequencyTimer.Update(Time.deltaTime * m_AOEPulseFrequencyAdjust);


        // Reflect projectiles never pulse an aura.
        if (!m_IsReflectDamage && m_AreaOfEffectFrequency > 0 && m_AoEFrequencyTimer.GetIsElapsed())
        {
            ProcAura();
        }

        //Don't clamp speed to max, because thruster will handle this
        //Calc this value first for faster calculations afterwards
        if (!m_myThruster)
            ClampSpeed();
    }

    /// <summary>
    /// Obtains the last damage dealt to the originator and reflects a percentage of it back on the target dealing it
    /// </summary>
    private void ReflectDamage()
    {
        //Look through all of the Energies play on the originator of this Projectile.
        //This way we are reflecting damage from any CK to the target, not just this CK.
        EnergyPool.AlterEnergyParams lastParams = null;
        if(m_OriginatingLoadout != null)
            Messenger<EnergyPool.AlterEnergyParams>.Broadcast(m_OriginatingLoadout.gameObject, "GetLastAttackParams", ref lastParams);

        if (lastParams != null && lastParams.Instigator != null)
        {
            //Determine target distribution
            float targetDistribution = GetTargetDistribution(lastParams.Instigator);

            EnergyPool.AlterEnergyParams alterEnergyParams = new EnergyPool.AlterEnergyParams();
            alterEnergyParams.EnergyType = m_EnergyType;
            // For example, a last delta of -40, reflection 0.5 and distribution 1 send -20 to the
            // instigator.
            alterEnergyParams.EnergyDelta = lastParams.EnergyDelta * m_PercentDamageReflected * targetDistribution;
            alterEnergyParams.Instigator = lastParams.Instigator;
            alterEnergyParams.DamageDisplay = m_DamageDisplayName;
            alterEnergyParams.ProjectileRef = this;
            alterEnergyParams.Team = m_Team;
            alterEnergyParams.IsAOE = false;
            alterEnergyParams.Destroyed = false;

            //Broadcast to the LoadoutReceiver to send the reflected damage
            Messenger<EnergyPool.AlterEnergyParams>.Broadcast(lastParams.Instigator, "AlterEnergy", ref alterEnergyParams, true);

            //play the hit effect on the Instigator, as this is a Beam it wont be able to trigger the referecneing hit ever
            PlayHitEffect(lastParams.Instigator, gameObject);
        }
    }

    private void ClampSpeed()
    {
        if (null == m_RigidBody || m_RigidBody.isKinematic)
        {
            //Can't clamp speed on a kinematic object
            return;
        }

        // Squared values avoid a square root each physics step.
        float sqrMaxSpeed = m_normalMaxSpeed * m_normalMaxSpeed;
        if (m_RigidBody.velocity.sqrMagnitude > sqrMaxSpeed)
        {
            m_RigidBody.velocity = m_RigidBody.velocity.normalized * m_normalMaxSpeed;
        }
    }

    public void OnCollisionEnter(Collision CollisionInfo)
    {
        // Hits before OnFired finishes are dropped so team, originator and modifiers are set.
        // OnCollisionEnter counts the hit, and OnCollisionStay does not.
        if (!m_OnFiredComplete)
        {
            return;
        }
        // A server-only projectile does no collision on a connected client; the server sends
        // results by RPC.
        if (m_ServerOnly && Network.isClient && Network.status == NetworkStatus.Connected)
        {
            return;
        }

        m_CollisionCount++;
        GameObject GameObjectHit = CollisionInfo.gameObject;
        HandleCollision(GameObjectHit, CollisionInfo);
    }

    public void OnCollisionStay(Collision CollisionInfo)
    {
        if (!m_OnFiredComplete)
        {
            return;
        }
        // Stay contacts re-hit only when a cooldown exists, which paces continuous contact at the
        // cooldown rate.
        if (0 == m_CollisionCooldown || (m_ServerOnly && Network.isClient && Network.status == NetworkStatus.Connected))
        {
            return;
        }

        GameObject GameObjectHit = CollisionInfo.gameObject;
        HandleCollision(GameObjectHit, CollisionInfo);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Map objects are never fired, so they are exempt from the fired check.
        if (!m_OnFiredComplete && !m_IsMapObject)
        {
            return;
        }
        if (m_ServerOnly && Network.isClient && Network.status == NetworkStatus.Connected)
        {
            return;
        }

        // The trigger path handles non-trigger colliders, or other triggers when allowed. Stuck
        // projectiles skip it.
        if (m_IsTrigger && !m_IsStuckToSomething && ((other != null && m_CollidesWithOtherTriggers && other.isTrigger) || !other.isTrigger))
        {
            GameObject GameObjectHit = other.gameObject;
            HandleCollision(GameObjectHit, null);
        }
        else
        {
            // A non-trigger projectile still hits a projectile whose trigger absorbs projectiles.
            Projectile currentProjectile = other.GetComponent<Projectile>();
            if (currentProjectile != null && currentProjectile.m_TriggerAbsorbsProjectiles)
            {
                m_CollisionCount++;
                GameObject GameObjectHit = other.gameObject;
                HandleCollision(GameObjectHit, null);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!m_OnFiredComplete && !m_IsMapObject)
        {
            return;
        }

        if (m_IsTrigger)
        {
            if ((other != null && m_CollidesWithOtherTriggers && other.isTrigger) || !other.isTrigger)
            {
                if (m_ServerOnly && Network.isClient && Network.status == NetworkStatus.Connected)
                {
                    return;
                }

                GameObject GameObjectHit = other.gameObject;
                CancelStatusEffects(m_OriginatingGameObject, GameObjectHit);
            }
        }
    }

    protected void OnSetInDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
    {
        if (m_ClearOnDepot)
        {
            if (DepotDef.healsShips || DepotDef.clearsNegativeEffects)
            {
                // Depot team -1 clears for every team.
                if (DepotTeam == MyTeam || DepotTeam == -1)
                {
                    SelfDestruct();
                }
            }
        }
    }

	public void OnGetTeam(ref int Team) { Team = m_Team; }
	public void OnSetTeam(ref int Team) { m_Team = Team; }

    public void OnDispelStatus(ref bool DispelPositive, ref bool DispelNegative, ref bool DispelNeutral, ref int ResultCount)
    {
        if (!m_StickyCanBeDispelled)
        {
            return;
        }
        // ResultCount lets the dispeller count removed stickies.
        if ((DispelPositive && m_TargetEffectType == StatusEffect.Type.POSITIVE) ||
            (DispelNegative && m_TargetEffectType == StatusEffect.Type.NEGATIVE) ||
            (DispelNeutral && m_TargetEffectType == StatusEffect.Type.NEUTRAL))
        {
            ResultCount++;
            SelfDestruct();
        }
    }

    public void OnFired(Loadout OriginatingLoadout, GameObject OriginatingGameObject)
    {
        // A spawned sticky with no originator treats its parent projectile as the originator.
        if(OriginatingGameObject == null && m_ParentProjectile != null)
        {
            OriginatingGameObject = m_ParentProjectile.gameObject;
        }
        //We always want to spawn the original prefab.
        if (m_SpawnStickyProjectile != null && this == m_SpawnStickyProjectile)  //Check if trying to spawn the same prefab as this Projectile, we don't want to create multiple stickies, so spawn prefab.
        {
            // When a prefab's sticky field points at itself, Unity's Instantiate remaps that
            // reference to the clone. The prefab is restored here so a fresh copy is spawned. This
            // relies on SetMyPrefabProjectile having been called before OnFired; otherwise the
            // field becomes null and no sticky spawns.
            m_SpawnStickyProjectile = m_MyPrefabProjectile;
        }

        m_OriginatingLoadout = OriginatingLoadout;
        m_OriginatingGameObject = OriginatingGameObject;
        if (m_OriginatingGameObject != null)
        {
            //Attempt to set the player node.
            Messenger<PlayerNode>.Broadcast(m_OriginatingGameObject, "GetPlayerNode", ref m_OriginatingPlayerNode, true);

            //If the object had no playernode directly attached to it, then check if its a projectile
            if (m_OriginatingPlayerNode == null)
            {
                //Check if fired from another projectile. This will definitely not work if the CK is 2 levels deep in projectile spawn
                //Need to find a more robust way of achieving this - but who makes CK's that spawn CK's that spawn CK's etc???
                Projectile projectile = m_OriginatingGameObject.GetComponent<Projectile>();
                if (projectile != null)
                {
                    m_OriginatingPlayerNode = projectile.GetOriginatingPlayerNode();
                }

                //Check on Loadout
                if (m_OriginatingPlayerNode == null && m_OriginatingLoadout != null)
                {
                    m_OriginatingPlayerNode = m_OriginatingLoadout.GetOwnerPlayerNode();
                }
            }

            if (m_ChangeOriginatorSkin != 0 && m_OriginatingPlayerNode != null && m_OriginatingPlayerNode.m_SpawnedObject != null && null != m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance)
			{
				Messenger<int>.Broadcast(m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject, "SetSkinByOptionID", ref m_ChangeOriginatorSkin, true);
			}

            // Modifiers come from the owning ship instance when known, otherwise from the
            // originator itself.
            GameObject GameObjectToQuery = (m_OriginatingPlayerNode != null && m_OriginatingPlayerNode.m_SpawnedObject != null && null != m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance) ? (m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject) : (m_OriginatingGameObject);
            Messenger<float>.Broadcast(GameObjectToQuery, "GetHealIncrease", ref m_HealIncreaseModifier, true);
            Messenger<float>.Broadcast(GameObjectToQuery, "GetDamageIncrease", ref m_DamageIncreaseModifier, true);

            if (OriginatingLoadout != null)
            {
                int loadoutSlot = OriginatingLoadout.GetHardpointSlotIndex();

                // We might need to add optimization for bonuses which can't possibly exist on this Projectile
                // for example, if this Projectile doesn't deal healing, then don't lookup any buffs which give healing bonus
                // This particular data could be set on the Spawnable.

                float extraHeal = 0.0f;
                // Slot-specific bonuses are added on top of the ship-wide ones.
                Messenger<float, int>.Broadcast(GameObjectToQuery, "GetHealIncreaseByLoadoutIndex", ref extraHeal, ref loadoutSlot, true);
                m_HealIncreaseModifier += extraHeal;

                float extraDamage = 0.0f;
                Messenger<float, int>.Broadcast(GameObjectToQuery, "GetDamageIncreaseByLoadoutIndex", ref extraDamage, ref loadoutSlot, true);
                m_DamageIncreaseModifier += extraDamage;
            }

            // Filled through the ref broadcast; Init gives each use a fresh array.
            Messenger<float[]>.Broadcast(GameObjectToQuery, "GetEnergySteal", ref m_EnergyStealAddition, true);

            if (null != m_Spawnable)
            {
                m_Spawnable.SetHealIncrease(m_HealIncreaseModifier);
                m_Spawnable.SetDamageIncrease(m_DamageIncreaseModifier);
                m_Spawnable.SetEnergySteal(m_EnergyStealAddition);
            }

            if (m_IgnoreCollisionWithOriginator != IgnoreCollisionType.NONE)
            {
                bool ignoreChildren = m_IgnoreCollisionWithOriginator == IgnoreCollisionType.SELF_AND_CHILDREN;
                if (ignoreChildren)
                {
                    Utilities.IgnoreCollisionBetweenHierarchies(gameObject, OriginatingGameObject, true);
                }
                else
                {
                    Utilities.IgnoreCollisionBetweenGameObjects(gameObject, OriginatingGameObject, true);
                }

                GameObject attachedObject = null;
                // Objects attached to the originator are excluded from collision the same way.
                Messenger<GameObject, GameObject>.BroadcastToAllListeners("GetAttachedToCollision", ref OriginatingGameObject, ref attachedObject);
                if (null != attachedObject)
                {
                    if (ignoreChildren)
                    {
                        Utilities.IgnoreCollisionBetweenHierarchies(gameObject, attachedObject, true);
                    }
                    else
                    {
                        Utilities.IgnoreCollisionBetweenGameObjects(gameObject, attachedObject, true);
                    }
                }
            }

            // if we have a rigidBody, then apply the force
            if (rigidbody != null && false == rigidbody.isKinematic)
            {
                Vector3 RigidBodyForward;
                if (m_RandomLaunchFacing)
                {
                    RigidBodyForward.x = UnityEngine.Random.Range(-1f, 1f);
                    RigidBodyForward.y = UnityEngine.Random.Range(-1f, 1f);
                    RigidBodyForward.z = 0;
                    RigidBodyForward = RigidBodyForward.normalized;
                }
                else
                {
                    // In this flat game transform.right is the facing direction.
                    RigidBodyForward = OriginatingLoadout != null ? (OriginatingLoadout.transform.right) : (OriginatingGameObject.transform.right);
                }

                //If our z axis somehow isn't zero, when we dot it with the forward vector, it will make
                //our speed too high or too low (if we have zero for the z axis).
                //When we dot it, this way it scales our range of usability from -1.0 to 1.0 to 0 to 1
                //NOTE: removed the dotting since it will not allow fast projectiles to lead targets that move away from player and upwards.
                if (!Mathf.Approximately(RigidBodyForward.z, 0.0f))
                {
                    // z is removed so speed stays fully on the play plane.
                    RigidBodyForward.z = 0;
                    RigidBodyForward = RigidBodyForward.normalized;
                }
            

				if ( m_RandomFiringRotation != 0 )
				{
					// Spread in degrees around z. For example, 10 gives -10 to 10.
					float angle = UnityEngine.Random.Range( m_RandomFiringRotation * -1, m_RandomFiringRotation );
					Vector3 newForward = Quaternion.AngleAxis( angle, Vector3.forward ) * RigidBodyForward;
					RigidBodyForward = newForward;
				}
				
                // For example, speed 20 at +0.5 adjust gives 30.
                float projectileSpeed = m_Speed * (1.0f + m_SpeedAdjustPercent);
                rigidbody.velocity = RigidBodyForward * projectileSpeed;
                m_normalMaxSpeed = projectileSpeed;

                if (null != OriginatingGameObject.rigidbody)
                {
                    Vector3 otherDirectionalVelocity = Vector3.zero;
                    Vector3 velocityOfShipFiring = OriginatingGameObject.rigidbody.velocity;
                    velocityOfShipFiring.z = 0f;
                    // Only the part of the shooter's velocity along the firing direction is
                    // inherited, and moving backwards adds nothing. For example, a forward of
                    // (1,0), a ship velocity of (5,3) and a scale of 0.5 add (2.5,0).
                    float dotWithNormal = Vector3.Dot(RigidBodyForward, velocityOfShipFiring);
                    //Ignore backwards velocity
                    if (dotWithNormal < 0)
                    {
                        velocityOfShipFiring = Vector3.zero;
                    }
                    else
                    {
                        velocityOfShipFiring = RigidBodyForward * dotWithNormal * m_InheritedVelocityScale;
                    }

                    Transform liveTarget = null;
                    Messenger<Transform>.Broadcast(m_OriginatingGameObject, "GetLiveTarget", ref liveTarget, true);
                    if (null != liveTarget)
                    {
                        Rigidbody liveTargetRigidbody = liveTarget.rigidbody;
                        if (null != liveTargetRigidbody)
                        {
                            Vector3 targetDirectionalVelocity = liveTargetRigidbody.velocity;
                            Vector3 relativeVelocityFromFiringShip = velocityOfShipFiring - (RigidBodyForward * dotWithNormal);
                            targetDirectionalVelocity.z = relativeVelocityFromFiringShip.z = 0;


                            float dotWithShipTarget = Vector3.Dot(targetDirectionalVelocity, otherDirectionalVelocity);
                            if (dotWithShipTarget > 0)
                            {
                                otherDirectionalVelocity = relativeVelocityFromFiringShip * Mathf.Clamp01(dotWithShipTarget);
                            }
                        }
                    }

                    rigidbody.velocity += (velocityOfShipFiring + otherDirectionalVelocity);
                    //Store the magnitude of the rigidbody, prevent drift thruster suck if max speed!
                    m_normalMaxSpeed = rigidbody.velocity.magnitude;
                }
            }

            //If we're not stuck to something, inherit the team of the originator. Otherwise, use our stuckToObject's Team
            if (!m_IsStuckToSomething)
            {
                int OriginatingTeam = -1;
                Messenger<int>.Broadcast(OriginatingGameObject, "GetTeam", ref OriginatingTeam, true);
                m_Team = OriginatingTeam;
                if(m_Spawnable != null)
                {
                    m_Spawnable.m_Team = OriginatingTeam;
                }
             }

            if (m_ReturnAfterHit)
            {
                m_CurrentTarget = m_OriginatingGameObject;
            }

            if (m_FollowFirer)
            {
                GameObject firePointObject = null;
                //Follow the Firepoint of the Loadout when Fired from it instead of the ship
                //This ensures when beams (potentially this could apply to normal projectiles as
                //well) are fired from a different position (e.g. Mini turrert), then the beam
                //will originate from the muzzle position and not the GameObject position.
                if(null != OriginatingLoadout)
                {
                    firePointObject = OriginatingLoadout.GetFiringPointObject();
                }
                if(null == firePointObject)
                {
                    //If the Loadout has no Firepoint, then use the parent object (probably shouldnt happen)
                    firePointObject = OriginatingGameObject;
                }
                Messenger<GameObject>.Broadcast(gameObject, "ForceFollow", ref firePointObject, true);
            }
        }

        if (OriginatingLoadout != null && m_Spawnable != null)
        {
            m_Spawnable.OnSpawned(OriginatingLoadout.gameObject);
        }

        // A lifetime above 0 schedules self-destruct or return, 0 blows up at once (one AoE pass),
        // and below 0 lives until destroyed by other means.
        if (m_Lifetime > 0)
        {
            if (m_ReturnAfterHit)
            {
                Invoke("ReturnToFiringShip", m_Lifetime);
            }
            else
            {
                Invoke("SelfDestruct", m_Lifetime);
            }
            m_LifeTimer.Reset();
        }
        else if (m_Lifetime == 0)
        {
            BlowUp(null, false);
        }

        //Spawned on server need to spawn clients parts
        if (Network.isServerOrCellServer && gameObject.GetComponent<uLink.NetworkView>() != null)
        {
            // Clients receive RPCClientOnFired only for networked projectiles that follow the
            // firer or are server-only.
            if (m_FollowFirer || m_ServerOnly)
            {
                StartCoroutine(DoClientOnFired());
            }
        }

        // Pulsing AoEs get an attempt at fire time, and the frequency timer checks in
        // InflictAreaOfEffect decide whether it lands.
        if (m_AreaOfEffectFrequency > 0.0f && !IsInvoking("ProcAura"))
        {
            ProcAura();
        }

        if (m_IsReflectDamage)
        {
            ReflectDamage();
        }

        //Cascade the OnFired to children that are Projectiles
        Projectile[] ChildProjeciles = GetComponentsInChildren<Projectile>();
        // Children get the originator but no loadout.
        foreach (Projectile Pr in ChildProjeciles)
        {
            if (Pr == this)
            {
                continue;
            }
            Pr.OnFired(null, OriginatingGameObject);
        }

        // Set last, so collisions during OnFired (including the zero-lifetime BlowUp) are ignored.
        m_OnFiredComplete = true;
    }

    private void OnCancelSelfDestruct()
    {
        CancelInvoke("SelfDestruct");
    }

    protected void OnDestroyProjectile(ref int InstanceID, ref bool isSilent)
    {
        // Only an exact instance match counts, and projectiles that survive player death ignore
        // this message.
        if (false == m_SurvivePlayerDeath && InstanceID == gameObject.GetInstanceID())
        {
            BlowUp(null, isSilent);
        }
    }

    public void OnSetSpeedAdjust(ref float Percent)
    {
        //Store our velocity here. On client, projectiles are not dictated by a thruster (its a client side only component).
        if (m_myThruster == null && rigidbody != null && rigidbody.isKinematic == false && m_SpeedAdjustPercent > -0.999f)
        {
            // The old percentage is divided out before the new one is multiplied in. For example,
            // base 10 at +0.5 is 15; adding -0.25 gives 15/1.5 = 10, times 1.25 = 12.5. Near -100%
            // the divide is skipped to avoid dividing by about zero.
            rigidbody.velocity /= (1.0f + m_SpeedAdjustPercent);
        }

        m_SpeedAdjustPercent += Percent;

        //Store our velocity here. On client, projectiles are not dictated by a thruster (its a client side only component).
        //Also easier for prediction services etc, that they can count on this bevaiour.
        if (m_myThruster == null && rigidbody != null && rigidbody.isKinematic == false)
        {
            rigidbody.velocity *= (1.0f + m_SpeedAdjustPercent);
        }
    }

    public void OnSetRotateAdjust(ref float Percent)
    {
        m_RotateAdjustPercent += Percent;
    }

    public void OnSetAOEPulseFrequency(ref float Percent)
    {
        m_AOEPulseFrequencyAdjust += Percent;
    }

    private void OnImpendingDestroy()
    {
        // Avoid violent recursion when Messenger::Broadcasting OnImpendingDestroy and a Sticky is spawned and calls OnImpendingDestroy immediately on itself.
        if (m_HasHandledImpendingDestroy)
            return;

        m_HasHandledImpendingDestroy = true;
        if (m_IsStuckToSomething)
        {
            // Detached first so the blow-up happens on its own, not with the dying parent.
            transform.parent = null; //Ensures that the refab removed from its parent (who's about to be destroyed) doesn't inherit time scaling and is destroyed instantly

            //Stuck sticky on ship that's about to be destroyed - KABOOM!
            SelfDestruct();
        }
    }

    /////////////////
    // Accessors ////
    /////////////////

    public bool IsReturningToFirer()
    {
        return m_ReturnToFirer;
    }

    public int GetCollisionCount()
    {
        return m_CollisionCount;
    }

    public void SetMyPrefab(GameObject MyPrefab)
    {
        m_MyPrefab = MyPrefab;
    }

    public void SetMyPrefabProjectile(Projectile MyPrefabProjectile)
    {
        m_MyPrefabProjectile = MyPrefabProjectile;
    }

    public GameObject GetMyPrefab()
    {
        return m_MyPrefab;
    }

    public Projectile GetMyPrefabProjectile()
    {
        return m_MyPrefabProjectile;
    }

    public GameObject GetOriginatingGameObject()
    {
        return m_OriginatingGameObject;
    }

    public PlayerNode GetOriginatingPlayerNode()
    {
        return m_OriginatingPlayerNode;
    }

    public virtual void ProcAura()
    {
        // only handle the ProcAura on the server if server only.
        if (m_ServerOnly && Network.isClient && Network.status == NetworkStatus.Connected)
        {
            return;
        }
        //if our originating object hasnt been destroyed or we have selected this projectile to survive player death then we can update our AoE frequency and behacvior
        if (null != m_OriginatingGameObject || m_SurvivePlayerDeath)
        {
            //If this object won't expire after it hits, then continue.
            if (m_LifeTimer.GetRemaining() > 0 || m_Infinite)
            {
                InflictAreaOfEffect(null);
            }
        }
        //reset our frequency timer
        m_AoEFrequencyTimer.Reset();
    }

    public void ReturnToFiringShip()
    {
        // One impulse toward the firer with the current speed's magnitude. It is added to, not
        // replacing, the existing velocity, and is given once.
        if (!m_ReturnToFirer && (null != m_OriginatingGameObject) && (null != rigidbody))
        {
            Vector3 directionToFirer = m_OriginatingGameObject.transform.position - m_myTrans.position;
            directionToFirer.Normalize();
            float magnitude = rigidbody.velocity.magnitude;
            Vector3 directionalVelocity = directionToFirer * magnitude;
            rigidbody.AddForce(directionalVelocity, ForceMode.Impulse);
        }
        m_ReturnToFirer = true;
        m_Guided = true;       //give it your mind

        if (null != m_OriginatingGameObject)
        {
            // Collision with the firer is re-enabled so HandleCollision can catch the returning
            // projectile.
            Utilities.IgnoreCollisionBetweenHierarchies(gameObject, m_OriginatingGameObject.transform.root.gameObject, false);
        }
    }

    public float CalculateDoTDamagePerSecond()
    {
        if (m_AreaOfEffectFrequency > 0.0f)
        {
            return m_AreaOfEffectEnergyDamage / m_AreaOfEffectFrequency;
        }
        return 0.0f;
    }

    public float CalculateDoTTotalDamage()
    {
        return CalculateDoTDamagePerSecond() * m_Lifetime;
    }

    public Projectile GetParentProjectile()
    {
        return m_ParentProjectile;
    }

    public void SetParentProjectile(Projectile ParentProjectile)
    {
        m_ParentProjectile = ParentProjectile;
    }

    public List<GameObject> StickyPreviousTargets
    {
        get
        {
            return m_StickysPreviousTargets;
        }
        set
        {
            m_StickysPreviousTargets = value;
        }
    }

    /////////////////
    // General //////
    /////////////////

    protected void ScaleColliderAndDamage()
    {
        float percentAlive = 1.0f;
        // Once the lifetime has elapsed, scaling stays at its end value.
        if (!m_LifeTimer.GetIsElapsed())
        {
            percentAlive = m_LifeTimer.GetElapsedAsPercent();
        }
        if (null != m_MyCollider && m_ScaleColliderOverLifetime != 1.0f)
        {
            // For example, radius 1, scale 3 and half the lifetime give radius 2.
            m_MyCollider.radius = Mathf.Lerp(m_OriginalColliderRadius, m_OriginalColliderRadius * m_ScaleColliderOverLifetime, percentAlive);
        }
        if (m_ScaleDamageOverLifetime != 1.0f)
        {
            m_EnergyDamage = Mathf.Lerp(m_OriginalEnergyDamage, m_OriginalEnergyDamage * m_ScaleDamageOverLifetime, percentAlive);
            m_EnergyDamagePercentCurrent = Mathf.Lerp(m_OriginalEnergyDamagePercentCurrent, m_OriginalEnergyDamagePercentCurrent * m_ScaleDamageOverLifetime, percentAlive);
        }
    }

    private void BlowUp(GameObject GameObjectHit, bool isSilent)
    {
        // any final AOE blow ups
        InflictAreaOfEffect(GameObjectHit);
        // The flag is set before the broadcast, so this object's own OnImpendingDestroy listener
        // returns at once. A stuck sticky already blowing up does not call SelfDestruct into
        // itself again.
        if (!m_HasHandledImpendingDestroy)
        {
            m_HasHandledImpendingDestroy = true;
            Messenger.Broadcast(gameObject, "ImpendingDestroy");
        }
        if (!isSilent)
        {
            Messenger.Broadcast(gameObject, "SelfDestruct");
        }

        // Networked objects on the server go through Network.Destroy; everything else returns to
        // the pool.
        if (null != networkView && uLink.Network.isServerOrCellServer)
        {
            Network.Destroy(gameObject);
        }
        else
        {
            GameObjectPoolManager.Destroy(gameObject, true);
        }
    }

    private bool IsValidTarget(GameObject TestObject, bool CheckInvulnerability, bool CheckStealth, bool CheckEnergyPools, bool CheckTeam, bool CheckDistribution)
    {
        if (null == TestObject || !TestObject.activeInHierarchy)
        {
            return false;
        }

        if (CheckTeam && !CheckTargetTeam(TestObject))
        {
            return false;
        }

        if (CheckInvulnerability && GetInvulnerable(TestObject))
        {
            return false;
        }

        if (CheckStealth && GetStealth(TestObject))
        {
            return false;
        }

        if (CheckEnergyPools && !GetEnergyPool(TestObject, EnergyPool.Type.HEALTH))
        {
            return false;
        }

        // Regardless of CheckEnergyPools, an object whose first health pool is at 0 or below is
        // never a target. Objects with no health pool pass this check.
        if (GetEnergyPool(TestObject) && !GetEnergyPool(TestObject, EnergyPool.Type.HEALTH, true))
        {
            return false;
        }

        if (CheckDistribution && GetTargetDistribution(TestObject) == 0.0f)
        {
            return false;
        }

        return true;
    }

    private bool CheckTargetTeam(GameObject TestObject)
    {
        // -2 stays only if nothing answered GetTeam, and such objects are never targeted.
        int targetTeam = -2;
        Messenger<int>.Broadcast(TestObject, "GetTeam", ref targetTeam, true);
        if (targetTeam == -2)
        {
            return false;
        }
        if (m_TargetTeam.Allies)
        {
            if (targetTeam == m_Team)
            {
                return true;
            }
        }
        if (m_TargetTeam.Originator)
        {
            // m_OriginatingPlayerNode might be null if m_OriginatingGameObject is null, so check before trying to compare the TestObject with it.
            if (TestObject == m_OriginatingGameObject 
                || (m_OriginatingPlayerNode != null && m_OriginatingPlayerNode.m_SpawnedObject != null && null != m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance && TestObject == m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject))
            {
                return true;
            }
        }
        if (m_TargetTeam.Enemies)
        {
            // Team -1 counts as an enemy of every team. With the default settings (enemies only),
            // the originator's own team is never hit unless Originator is set.
            if (targetTeam == -1
                || targetTeam != m_Team)
            {
                return true;
            }
        }
        return false;
    }

    private bool GetInvulnerable(GameObject TestObject)
    {
        bool isInvulnerable = false;
        EnergyPool.Type AnyType = EnergyPool.Type.HEALTH;
        Messenger<EnergyPool.Type, bool>.Broadcast(TestObject, MsgKeys.GetInvulnerable, ref AnyType, ref isInvulnerable, true);

        return isInvulnerable;
    }

    private bool GetStealth(GameObject TestObject)
    {
        bool isStealth = false;
        Messenger<bool>.Broadcast(TestObject, "GetIsCloaked", ref isStealth, true);

        return isStealth;
    }

    private bool GetEnergyPool(GameObject TestObject, EnergyPool.Type PoolType = EnergyPool.Type.HEALTH, bool checkEmpty = false)
    {
        EnergyPool[] energyPools = TestObject.GetComponents<EnergyPool>();
        foreach (EnergyPool p in energyPools)
        {
            // Only the first pool of the requested type decides the result.
            if (checkEmpty && p.m_EnergyType == PoolType && p.m_Current <= 0f)
            {
                return false;
            }
            if (p.m_EnergyType == PoolType)
            {
                return true;
            }
        }

        return false;
    }

    private float GetTargetDistribution(GameObject TestObject)
    {
        return GetTargetDistribution(m_TargetDistribution, TestObject);
    }

    public static float GetTargetDistribution(TargetDistribution targetDistribution, GameObject TestObject)
    {
        KillTag testObjectKillTag = TestObject.GetComponent<KillTag>();
        if (testObjectKillTag != null)
        {
            // Chaos Titan hits on: Many things, per Design.
            if (testObjectKillTag.m_KillTagSubType == KillTag.KillTagSubType.ChaosTitan)
            {
                return targetDistribution.Special;
            }
            // Doesn't normally get hit, so it shouldn't hit anything unless designer says so.
            if (testObjectKillTag.m_KillTagSubType == KillTag.KillTagSubType.SpawnedByPlayer)
            {
                return targetDistribution.Other;
            }
            if (testObjectKillTag.m_KillTagType == KillTag.KillTagType.DotaCreep || testObjectKillTag.m_KillTagType == KillTag.KillTagType.Krill)
            {
                return targetDistribution.Bogeys;
            }
            if (testObjectKillTag.m_KillTagType == KillTag.KillTagType.Player)
            {
                return targetDistribution.Players;
            }
            if (testObjectKillTag.m_KillTagType == KillTag.KillTagType.DotaBase || testObjectKillTag.m_KillTagType == KillTag.KillTagType.DotaShield || testObjectKillTag.m_KillTagType == KillTag.KillTagType.DotaTower)
            {
                return targetDistribution.Structures;
            }
        }
        return targetDistribution.Other;
    }

    /* Use this for optimization - so we aren't recalculating the closest target every frame. */
    private void UpdateBestTarget()
    {
        float closestDistance = float.MaxValue;
        GameObject bestTarget = null;
        float checkDistance = m_FindTargetDistance;
        if (m_BestTarget != null)
        {
            //First time through, store our best target.
            bestTarget = m_BestTarget;
            closestDistance = (m_myTrans.position - m_BestTarget.transform.position).sqrMagnitude;
            //Worked...sometimes it's 0. m_BestTarget
            if (closestDistance <= 0)
            {
                if (IsValidTarget(m_BestTarget, true, !m_CanTargetStealth, false, true, true))
                {
                    //If we're to our target, we're done. or we're done if we already have our best and target isn't dead.
                    //Don't reset, no need.
                    return;
                }
            }
            else
            {
                // The search radius shrinks to the current best target's distance. For example, a
                // squared distance of 400 gives a radius of 20, so only nearer objects are
                // considered.
                checkDistance = Mathf.Sqrt(closestDistance);
            }
        }

        Transform LiveTarget = null;
        if (null != m_OriginatingGameObject)
        {
            Messenger<Transform>.Broadcast(m_OriginatingGameObject, "GetLiveTarget", ref LiveTarget, true);
        }
        // The originator's live target, when valid and holding energy, is preferred over the
        // nearest object.
        if (null != LiveTarget && IsValidTarget(LiveTarget.gameObject, true, !m_CanTargetStealth, true, true, true))
        {
            bestTarget = LiveTarget.gameObject;
        }
        else
        {
            // Only ships, deployable drones, mines, smashables and shields are searched (mask
            // built in Awake).
            Collider[] objectsAroundMissile = Physics.OverlapSphere(m_myTrans.position, checkDistance, m_ShipLayerMask);

            foreach (Collider collider in objectsAroundMissile)
            {
                if (collider == null || collider.gameObject == null)
                {
                    continue;
                }
                GameObject testObject = collider.gameObject;
                float ObjectDistance = (testObject.transform.position - m_myTrans.position).sqrMagnitude;

                if (ObjectDistance < closestDistance)
                {
                    //If the object is closer, then we need to verify it can still be hit (i.e. HP, active, not cloaked
                    if (IsValidTarget(testObject, true, !m_CanTargetStealth, true, true, true))
                    {
                        closestDistance = ObjectDistance;
                        bestTarget = testObject;
                    }
                }
            }
        }

        //Update best target if needed.
        SetBestTarget(bestTarget);
    }

    private void SetBestTarget(GameObject newTarget)
    {
        if (m_BestTarget != newTarget)
        {
            m_BestTarget = newTarget;
        }
    }

    private void FlyToTarget()
    {
        float projectileThrust = 0.0f;
        bool DontInterpretAsBrakeControl = false;
        if (null != m_CurrentTarget || m_BestTarget != null)
        {
            Transform DestinationMarker = (null != rigidbody) ? (rigidbody.transform) : (transform);
            //Where should this missile go, then?
            Vector3 directionToTarget;
            // m_CurrentTarget (the firer, when returning) wins over the searched best target.
            if (m_CurrentTarget != null)
            {
                directionToTarget = m_CurrentTarget.transform.position - DestinationMarker.position;
            }
            else
            {
                directionToTarget = m_BestTarget.transform.position - DestinationMarker.position;
            }
            directionToTarget.z = 0;		//remove 3D damage values when it calculates.
            m_DistanceToPlayer = Vector3.Magnitude(directionToTarget);		//Update our distance to the player so other objects can query it.

            directionToTarget.Normalize();

            m_RigidBodyForward = DestinationMarker.right;
            m_RigidBodyForward.z = 0;        //Needs to stay on plane. Flat game.
            m_ToTargetDOT = Vector3.Dot(directionToTarget, m_RigidBodyForward);

            m_RigidBodyRight = DestinationMarker.up;
            m_RigidBodyRight.z = 0;
            m_TurnDOT = Vector3.Dot(m_RigidBodyRight, directionToTarget);
            // 0 when facing the target and 1 at 90 degrees or more. For example, a dot of 0.6
            // gives 0.4.
            m_Rotate = 1.0f - Mathf.Max(m_ToTargetDOT, 0.0f);

            //If on the right of the missiles forward axis.
            if (m_TurnDOT > 0)
            {
                m_Rotate = -m_Rotate;
            }

            // When the target sits directly behind, the side sign flips every step between full
            // left and full right. Keeping the last direction stops that jitter.
            if ((m_LastRotate <= -0.999f && m_Rotate >= 0.999f) || (m_LastRotate >= 0.999f && m_Rotate <= -0.999f))
            {
                m_Rotate = m_LastRotate;
            }
            m_LastRotate = m_Rotate;

            if (m_UseDesiredAngleRotation)
            {
                //Use the desired angle rotation
                float desiredAngle = Vector2.Angle(Vector2.right, new Vector2(directionToTarget.x, directionToTarget.y));
                // Vector2.Angle only gives 0 to 180, so it is mirrored for targets below. For
                // example, 90 with y < 0 becomes 270.
                if (directionToTarget.y < 0.0f)
                {
                    desiredAngle = 360 - desiredAngle;
                }
                Messenger<float>.Broadcast(gameObject, "SetDesiredRotation", ref desiredAngle, true);
            }
            else
            {
                Messenger<float>.Broadcast(gameObject, "SetRotate", ref m_Rotate, true);
            }
            if (m_MagnetizeDistance > 0)
            {
                // With magnetizing, thrust applies only inside the distance. At 0 or less, thrust
                // is always full.
                if (m_DistanceToPlayer < m_MagnetizeDistance)
                {
                    projectileThrust = 1;
                }
                else
                {
                    projectileThrust = 0;
                }
            }
            else
            {
                projectileThrust = 1;
            }

            // Thrust drops as the target moves off to the side. For example, a |turnDot| of 0.8
            // leaves 0.2 thrust, before the minimum thrust floor below.
            float cornerOut = 1.0f - Mathf.Clamp(Mathf.Abs(m_TurnDOT), 0, 1);
            projectileThrust *= cornerOut;

            if (projectileThrust < m_MinimumThrust)
            {
                projectileThrust = m_MinimumThrust;
            }

            Messenger<float, bool>.Broadcast(gameObject, "SetThrust", ref projectileThrust, ref DontInterpretAsBrakeControl, true);
        }
        //If we have a minimum value for thrust, return to it when we are not flying towards a target.
        else if (m_MinimumThrust > 0)
        {
            projectileThrust = m_MinimumThrust;
            Messenger<float, bool>.Broadcast(gameObject, "SetThrust", ref projectileThrust, ref DontInterpretAsBrakeControl, true);
        }
    }

    private void ApplyStatusEffects(GameObject OriginatorObject, GameObject TargetObject, bool SkipTargetEffects=false, bool FromNetwork=false)
    {
        if (null == TargetObject)
        {
            return;
        }
        bool effectHappened = false;
        //First see if the OriginatorObject specifies effects to apply to a Target.
        if (null != OriginatorObject)
        {
            // Effects supplied by the originator are applied regardless of the skip flag, the
            // chance roll or the loadout level check.
            StatusEffect[] statusEffects = null;
            StatusEffectApplyStatus.WhenToApply when = StatusEffectApplyStatus.WhenToApply.ON_HIT;
            Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.Broadcast(OriginatorObject, "GetStatusEffectsToApply", ref statusEffects, ref when, true);
            if (null != statusEffects)
            {
                foreach (StatusEffect effect in statusEffects)
                {
                    StatusEffect instance = GameObjectPoolManager.Instantiate(effect.gameObject, m_myTrans.position, m_myTrans.rotation).GetComponent<StatusEffect>();
                    instance.SetOriginator(m_OriginatingGameObject, m_OriginatingPlayerNode, m_OriginatingLoadout);
                    instance.Fire(TargetObject);
                    effectHappened = true;
                }
            }
        }

        //If EITHER the originator or the target specifies to skip their own status effects, don't apply them.
        bool skipTargetEffectsConst = SkipTargetEffects;
        if (!SkipTargetEffects && m_ChanceToApplyStatusEffects < 1.0f)
        {
            if (Network.isClient && Network.status == NetworkStatus.Connected)
            {
                skipTargetEffectsConst = !FromNetwork;
            }
            else
            {
                // The chance is rolled only on the server or offline. A connected client applies
                // target effects only when they arrive by RPC (FromNetwork), so the server's roll
                // decides for everyone.
                skipTargetEffectsConst = UnityEngine.Random.value > m_ChanceToApplyStatusEffects;
            }
        }
        bool skipTargetEffects = skipTargetEffectsConst;
        // -1 disables the loadout level check entirely.
        if (-1 != m_StatusEffectLoadoutCheck && !skipTargetEffects)
        {
            //Then we need to possibly override the effects from the target.
            int loadoutSlotLevel = 0;
            if (null != OriginatorObject)
            {
                Messenger<int, int>.Broadcast(OriginatorObject, "GetStatusEffectBoost", ref m_StatusEffectLoadoutCheck, ref loadoutSlotLevel, true);
            }
            if (loadoutSlotLevel < m_StatusEffectLoadoutLevelRequired)
            {
                //If the level required is not met, then skip the target statuses.
                skipTargetEffects = true;
            }
            else if (m_StatusEffectUseLoadoutLevel)
            {
                //If the level required is met and m_StatusEffectUseLoadoutLevel is true, then use the StatusEffect that corresponds to the level+1 (e.g. Level 1 = 0, Level 2 = 1).
                if (m_TargetStatusEffects.Length > (loadoutSlotLevel - m_StatusEffectLoadoutLevelRequired))
                {
                    StatusEffect effect = m_TargetStatusEffects[loadoutSlotLevel - m_StatusEffectLoadoutLevelRequired];
                    if (null == effect)
                    {
                        Debug.LogWarning("NULL effect in Projectile->TargetStatusEffects for object " + gameObject.name);
                    }
                    else
                    {
                        StatusEffect instance = GameObjectPoolManager.Instantiate(effect.gameObject, m_myTrans.position, m_myTrans.rotation).GetComponent<StatusEffect>();
                        instance.SetOriginator(m_OriginatingGameObject, m_OriginatingPlayerNode, m_OriginatingLoadout);
                        instance.Fire(TargetObject);
                        effectHappened = true;
                    }
                }
                skipTargetEffects = true; //We want to make sure we don't execute the section below with the other StatusEffects.
                                          //If we wanted to, we could just take the last effect to be default in case of out of bounds on the list / array.
            }
        }

        if (!skipTargetEffects)
        {
            //Finally, apply any target-specific status effects to the TargetObject (e.g. see Snakekiller head)
            foreach (StatusEffect effect in m_TargetStatusEffects)
            {
                if (null == effect)
                {
                    Debug.LogWarning("NULL effect in Projectile->TargetStatusEffects for object " + gameObject.name);
                }
                else
                {
                    StatusEffect instance = GameObjectPoolManager.Instantiate(effect.gameObject, m_myTrans.position, m_myTrans.rotation).GetComponent<StatusEffect>();
                    if (m_StatusEffectsUseRemainingLifetime)
                    {
                        // Duration is set before Fire so the effect ends when this projectile
                        // would.
                        instance.SetDuration(m_LifeTimer.GetRemaining());
                    }
                    instance.SetOriginator(m_OriginatingGameObject, m_OriginatingPlayerNode, m_OriginatingLoadout);
                    instance.Fire(TargetObject);
                    effectHappened = true;
                }
            }
        }

        //If any of those statuses happened to any of the 4 combinations, tell clients to do them too.
        if (Network.isServerOrCellServer)
        {
            // Hit statuses are replicated only for server-only projectiles or chance-based rolls.
            // In those cases clients either run no collision or cannot repeat the roll.
            if (m_ServerOnly || m_ChanceToApplyStatusEffects < 1f)
            {
                if (effectHappened && null != networkView)
                {
                    uLink.NetworkView originatorNetworkView = null != OriginatorObject ? OriginatorObject.GetComponent<uLink.NetworkView>() : null;
                    uLink.NetworkView targetNetworkView = null != TargetObject ? TargetObject.GetComponent<uLink.NetworkView>() : null;
                    uLink.NetworkViewID originatorNetworkViewID = null != originatorNetworkView ? originatorNetworkView.viewID : uLink.NetworkViewID.unassigned;
                    uLink.NetworkViewID targetNetworkViewID = null != targetNetworkView ? targetNetworkView.viewID : uLink.NetworkViewID.unassigned;
                    // The resolved skip decision is sent, so clients apply or skip the target
                    // effects exactly as the server did.
                    NetworkManager.RPC(networkView, "RPCStatus", uLink.RPCMode.Others, new object[] { originatorNetworkViewID, targetNetworkViewID, skipTargetEffectsConst });
                }
            }
        }
    }

    protected void CancelStatusEffects(GameObject OriginatorObject, GameObject TargetObject)
    {
    }

    protected virtual void SelfDestruct()
    {
        BlowUp(null, false);
    }

    private IEnumerator DoClientOnFired()
    {
        yield return null;		//Wait a frame for everything to be spawned and have all variables applied before sending this event.
        if (null != m_OriginatingGameObject && null != networkView && uLink.NetworkViewID.unassigned != networkView.viewID)
        {
            uLink.NetworkView OriginatingNetworkView = m_OriginatingGameObject.GetComponent<uLink.NetworkView>();
            if (null != OriginatingNetworkView)
            {
                short HardpointSlotIndex = (null != m_OriginatingLoadout) ? ((short)(m_OriginatingLoadout.GetHardpointSlotIndex())) : ((short)(-1));
                short ChildLoadoutIndex = (null != m_OriginatingLoadout) ? ((short)(m_OriginatingLoadout.GetChildLoadoutIndex())) : ((short)(-1));
                NetworkManager.RPC(networkView, "RPCClientOnFired", uLink.RPCMode.Others,
                    new object[] { OriginatingNetworkView.viewID, HardpointSlotIndex, ChildLoadoutIndex });
            }
        }
    }

    void PlayHitEffect(GameObject SourceGameObject, GameObject TargetGameObject)
    {
        PlayHitEffect(SourceGameObject, TargetGameObject, false);
    }

    void PlayHitEffect(GameObject SourceGameObject, GameObject TargetGameObject, bool UseTargetGameObjectPosition)
    {
        bool bWasPlayed = false;
        bool bIsOriginatorMe = m_OriginatingPlayerNode != null ? m_OriginatingPlayerNode.m_IsMe : false;
        if (null != SourceGameObject && null != m_HitEffect)
        {
            Vector3? EffectPosition = null;
            Quaternion? EffectRotation = null;

            EffectRotation = transform.rotation;
            if (null != TargetGameObject)
            {
                SphereCollider SourceSphereCollider = SourceGameObject.collider as SphereCollider;
                if (null != SourceSphereCollider)
                {
                    Vector3 SourcePosition = SourceGameObject.transform.position;
                    Vector3 TargetPosition = TargetGameObject.transform.position;
                    Vector3 directionToTarget = TargetPosition - SourcePosition;
                    float magnitudeToTarget = directionToTarget.magnitude;
                    // Guards the divide when source and target share a position.
                    Vector3 normalizedDirection = magnitudeToTarget > float.Epsilon ? directionToTarget / magnitudeToTarget : directionToTarget;

                    // The effect is placed on the source sphere's surface toward the target, or at
                    // the target when it lies inside the sphere. For example, radius 2 at distance
                    // 10 puts it 2 units out.
                    if (magnitudeToTarget > SourceSphereCollider.radius)
                        EffectPosition = SourcePosition + (normalizedDirection * SourceSphereCollider.radius);
                    else
                        EffectPosition = TargetPosition;
                }
            }

            BasicEffect.PlayEffect(SourceGameObject, m_HitEffect, TargetGameObject, UseTargetGameObjectPosition, -2, bIsOriginatorMe, EffectPosition, EffectRotation);

            bWasPlayed = true;
        }

        if (null != TargetGameObject)
        {
            // A special hit effect on the target counts as played even without m_HitEffect.
            bWasPlayed |= Messenger<GameObject>.Broadcast(TargetGameObject, MsgKeys.PlaySpecialHitEffect, ref SourceGameObject, true);
        }

        // Clients of a server-only projectile run no collisions, so hit FX are sent to them.
        if (Network.isServerOrCellServer && m_ServerOnly && bWasPlayed && null != networkView)
        {
            uLink.NetworkView sourceNetworkView = null != SourceGameObject ? SourceGameObject.GetComponent<uLink.NetworkView>() : null;
            uLink.NetworkView targetNetworkView = null != TargetGameObject ? TargetGameObject.GetComponent<uLink.NetworkView>() : null;
            uLink.NetworkViewID sourceNetworkViewID = null != sourceNetworkView ? sourceNetworkView.viewID : uLink.NetworkViewID.unassigned;
            uLink.NetworkViewID targetNetworkViewID = null != targetNetworkView ? targetNetworkView.viewID : uLink.NetworkViewID.unassigned;
            NetworkManager.RPC(networkView, "RPCHitFX", uLink.RPCMode.Others, new object[] { sourceNetworkViewID, targetNetworkViewID });
        }

        if (null != m_HitEffectOriginator && null != m_OriginatingGameObject)
        {
            BasicEffect.PlayEffect(m_OriginatingGameObject, m_HitEffectOriginator, gameObject, false, m_Team, bIsOriginatorMe);
        }
    }

    private void ScanValidAoETargetColliders(GameObject GameObjectHit, ref Collider[] PossibleTargetColliders, ref System.Collections.ArrayList ValidTargetColliders)
    {
        if (null == PossibleTargetColliders || null == ValidTargetColliders)
        {
            return;
        }
        foreach (Collider currentCollider in PossibleTargetColliders)
        {
            if (currentCollider.gameObject.layer == 16 || currentCollider.gameObject.layer == 13)
            {
                continue;
            }
            // The object hit directly already received the direct hit, so it is left out of the
            // AoE unless both damages are wanted.
            if (false == m_HitInflictsBothDamages && null != GameObjectHit
                && currentCollider.gameObject.GetInstanceID() == GameObjectHit.GetInstanceID())
            {
                continue;
            }
            if ((m_AreaOfEffectIgnoreOriginator && currentCollider.gameObject == m_OriginatingGameObject) ||
                (null != m_SpawnStickyProjectile && currentCollider.gameObject.GetInstanceID() == m_SpawnedStickyInstanceID))
            {
                continue;
            }
            // Targets already hit somewhere in this sticky chain are never picked again.
            if(m_StickyPropagationCharges > 0 && m_StickysPreviousTargets != null && m_StickysPreviousTargets.Contains(currentCollider.gameObject))
            {
                continue;
            }
            GameObject currentCollidingObject = currentCollider.gameObject;
            if (!IsValidTarget(currentCollidingObject, true, !m_AreaOfEffectCanHitStealth, false, true, true))
            {
                continue;
            }
            // Healing AoE (negative damage) skips towers and any target already at full energy of
            // m_EnergyType, so full-health targets do not use up the target cap.
            if (m_AreaOfEffectEnergyDamage < 0.0f)
            {
                ENDTags endTags = currentCollidingObject.GetComponent<ENDTags>();
                if (null != endTags && endTags.IsA("tower"))
                {
                    continue;
                }
                float maxEnergy = 0f;
                float currentEnergy = 0f;
                Messenger<EnergyPool.Type, float>.Broadcast(currentCollidingObject, "GetMaxEnergy", ref m_EnergyType, ref maxEnergy, true);
                Messenger<EnergyPool.Type, float>.Broadcast(currentCollidingObject, "GetCurrentEnergy", ref m_EnergyType, ref currentEnergy, true);
                if (currentEnergy >= maxEnergy) continue;
            }

            // OkToCollide runs last because it stamps the collision cooldown time. Only targets
            // that pass every other filter get stamped.
            if (OkToCollide(currentCollidingObject))
            {
                ValidTargetColliders.Add(currentCollider);
            }
        }
        ValidTargetColliders.TrimToSize();
    }

    private void InflictAreaOfEffect(GameObject GameObjectHit)
    {
        if (m_AreaOfEffectRadius > 0 || (m_AreaOfEffectRadius < 0 && m_IsStuckToSomething) || m_ForceInflictSelf)
        {
            // One-shot AoEs (frequency 0 or less) always proceed. Pulsing AoEs need the frequency
            // timer elapsed and, when a lifetime cap exists, fewer procs than floor(lifetime /
            // frequency).
            if (m_AreaOfEffectFrequency <= 0f || (m_AoEFrequencyTimer.GetIsElapsed() && (m_MaxTimesToProcAoE < 0 || m_MaxTimesToProcAoE > m_NumberOfTimesAuraProcced)))
            {
                m_NumberOfTimesAuraProcced++;

                if (m_AreaOfEffectCancelsStealth && null != m_OriginatingGameObject)
                {
                    bool IsCrusOriginatingInvisible = false;
                    Messenger<bool>.Broadcast(m_OriginatingGameObject, "GetIsCloaked", ref IsCrusOriginatingInvisible, true);
                    if (IsCrusOriginatingInvisible)
                    {
                        LoadoutCloak.ECloakType cloakType = LoadoutCloak.ECloakType.FIRE;
                        m_OriginatingGameObject.BroadcastMessage("OnDecloak", cloakType, SendMessageOptions.DontRequireReceiver);
                    }
                }

                int remainingValidTargets = m_AreaOfEffectMaxTargets;
                bool atLeastOneTargetAlreadyBeingAffected = false;

                Collider[] AOETargets;

                // If this is a positively-oriented AoE, then pass the originator in to the AlterEnergyParams instead of the Projectile's collider
                GameObject firstTarget = m_OriginatingGameObject;

                // Stuck AoEs with a negative radius hit only the object they hang on, and
                // m_ForceInflictSelf uses this projectile's own collider. These paths bypass
                // ScanValidAoETargetColliders, so no team, stealth or cooldown filtering applies.
                if (m_AreaOfEffectRadius < 0 && (m_IsStuckToSomething || m_ForceInflictSelf))
                {
                    if(m_ForceInflictSelf)
                    {
                        AOETargets = new Collider[1] { transform.collider };
                    }
                    else if (null != transform.parent)
                    {
                        AOETargets = new Collider[1] { transform.parent.collider };
                    }
                    else
                    {
                        // A stuck projectile with no parent has nothing to hit.
                        AOETargets = new Collider[0];
                    }
                }
                else
                {
                    //Go through each object inside the aoe zone that is within the ship layer mask and
                    //which is NOT the origination object (you don't want AOE DoT to hit yourself)
                    Collider[] PossibleTargetColliders = Physics.OverlapSphere(m_myTrans.position, m_AreaOfEffectRadius, m_AreaOfEffectCollisionLayers.value); // aoe collision layers
                    System.Collections.ArrayList ValidTargetColliders = new System.Collections.ArrayList(PossibleTargetColliders.Length);
                    ScanValidAoETargetColliders(GameObjectHit, ref PossibleTargetColliders, ref ValidTargetColliders);
                    AOETargets = ValidTargetColliders.ToArray(typeof(Collider)) as Collider[];

                    if (m_RandomizeTargets)
                    {
                        Utilities.Shuffle(AOETargets);
                    }

                    // This runs after the shuffle so the shuffle cannot undo it. Only the first
                    // collider with a player-owned EnergyPool is moved to index 0.
                    if (m_AreaOfEffectPrioritizePlayers && AOETargets.Length > 0)
                    {
                        // Check for players first, and damage/effect them second.
                        for (int index = 0; index < AOETargets.Length; index++)
                        {
                            EnergyPool skin = AOETargets[index].GetComponent<EnergyPool>();
                            PlayerNode skinPlayerNode = null;
                            if (null != skin)
                            {
                                skinPlayerNode = skin.GetPlayerNode();
                                if (skinPlayerNode != null)
                                {
                                    Collider temp = AOETargets[index];
                                    AOETargets[index] = AOETargets[0];
                                    AOETargets[0] = temp;
                                    break;
                                }
                            }
                        }
                    }
                }

                int validTargets = AOETargets.Length;
                foreach (Collider currentCollider in AOETargets)
                {
                    //perform our apply on the object
                    atLeastOneTargetAlreadyBeingAffected = ApplyAoEToColliderObject(currentCollider, ref validTargets, ref remainingValidTargets, ref firstTarget, GameObjectHit);

                    //If we have a limit to the amount of targets we can hit at once and have hit it, then stop.
                    if (m_AreaOfEffectMaxTargets > 0 && remainingValidTargets < 1)
                    {
                        break;
                    }
                }

                if (!atLeastOneTargetAlreadyBeingAffected)
                {
                    m_LastAoETargetInstanceID = 0;          //reset so if object is destoryed and recreated, the customized aura effects still work
                }
            }
        }
    }

    protected virtual bool ApplyAoEToColliderObject(Collider CurrentCollidingCollider, ref int ValidTargets, ref int RemainingTargets, ref GameObject OriginatingGameObject, GameObject GameObjectHit)
    {
        bool ApplyAoEResult = false;
        if(null == CurrentCollidingCollider)
        {
            return false;
        }

        if(m_StickyPropagationCharges > 0 && m_StickysPreviousTargets != null && m_StickysPreviousTargets.Contains(CurrentCollidingCollider.gameObject))
        {
            return false;
        }

        GameObject CurrentCollidingObject = CurrentCollidingCollider.gameObject;
        Vector3 ClosestPoint = CurrentCollidingCollider.ClosestPointOnBounds(m_myTrans.position);
        float Distance = Vector3.Distance(ClosestPoint, m_myTrans.position);
        // Linear falloff from the nearest bounds point. For example, radius 10, distance 5 and
        // falloff 1 give 0.5, and falloff 0 gives 1 at any distance. With a negative radius (stuck
        // AoE) the ratio is negative and clamps to 0, so every target takes the full amount.
        float PercentDamageToDeal = 1.0f - Mathf.Clamp01(Distance / m_AreaOfEffectRadius) * m_AreaOfEffectFalloff;

        float EnergyDelta = 0.0f;

        // Damage scaling per tick follows only one target instance ID. While the same target is
        // hit pulse after pulse, the last value is multiplied each time. For example, 10 with a
        // scale of 1.2 gives 10, 12, 14.4. Any other target resets the value to the base, so with
        // two or more targets per pulse the scaling starts over on every call.
        if (m_LastAoETargetInstanceID == CurrentCollidingCollider.gameObject.GetInstanceID())
        {
            m_AoEDamageLastTick = m_AoEDamageLastTick * m_AreaOfEffectScaleDamagePerTick;
        }
        else
        {
            m_LastAoETargetInstanceID = CurrentCollidingCollider.gameObject.GetInstanceID();
            if (m_UseSafetyTimer && Time.time - m_FiredTime < m_SafetyTimer)
            {
                m_AoEDamageLastTick = m_SafetyTimerAOEDamage;
            }
            else
            {
                m_AoEDamageLastTick = m_AreaOfEffectEnergyDamage;                               // reset for contant refire from originator
            }

            if (m_AoEDamageLastTick < 0)                                          //not sure we want them affected??? case of the SV healing - anyway 
            {
                // Heal modifier: d*(1+m), kept at or below zero. For example, d=-10 with m=0.2
                // gives -12, and with m=-1.5 gives +5, which clamps to 0, so a heal can never
                // become damage.
                m_AoEDamageLastTick = Mathf.Min(0.0f, m_AoEDamageLastTick + (m_AoEDamageLastTick * m_HealIncreaseModifier));    //m_AoEDamageLastTick can be negative which would incorrectly apply Ship.HEALWEAKEN. Assume its negative and run Min.
            }
            else
            {
                // Damage modifier: d*(1+m), kept at or above zero. For example, d=10 with m=0.2
                // gives 12, and with m=-1.5 gives -5, which clamps to 0, so damage can never
                // become a heal.
                m_AoEDamageLastTick = Mathf.Max(0.0f, m_AoEDamageLastTick + (m_AoEDamageLastTick * m_DamageIncreaseModifier));    //m_AoEDamageLastTick can be negative which would incorrectly apply Ship.HEALWEAKEN. Assume its negative and run Max.
            }
        }

        // Damage config is positive and heal config is negative, so the sign flips here. The delta
        // sent to AlterEnergy is negative for damage.
        EnergyDelta = PercentDamageToDeal * -m_AoEDamageLastTick; // multiple it by negative for actual damage!
        if (m_AreaOfEffectDivideByTargets && ValidTargets > 0)
        {
            // Divided by every collider found, not by the target cap. For example, 30 damage with
            // 3 targets gives 10 each, and 4 found with a cap of 2 gives a quarter each to the two
            // hit.
            EnergyDelta = EnergyDelta / (float)ValidTargets;
        }
        if (m_AreaOfEffectBonusDamagePerTarget > 0.0f && ValidTargets > 1)
        {
            // Bonus grows with the other targets found. For example, delta -10, bonus 0.5 and 3
            // targets give -10 + (-10*0.5*2) = -20. This is applied after any division by targets.
            EnergyDelta += EnergyDelta * m_AreaOfEffectBonusDamagePerTarget * (ValidTargets - 1);
        }
        //Determine total target distribution
        float targetDistribution = GetTargetDistribution(CurrentCollidingObject);
        EnergyDelta *= targetDistribution;

        bool enemyWasAttacked = false;

        EnergyPool.AlterEnergyParams alterEnergyParams = new EnergyPool.AlterEnergyParams();
        alterEnergyParams.EnergyType = m_EnergyType;
        alterEnergyParams.EnergyDelta = EnergyDelta;
        alterEnergyParams.Instigator = OriginatingGameObject;
        alterEnergyParams.DamageDisplay = m_DamageDisplayName;
        alterEnergyParams.ProjectileRef = this;
        alterEnergyParams.Team = m_Team;
        alterEnergyParams.IsAOE = true;
        alterEnergyParams.Destroyed = false;

        if (Messenger<EnergyPool.AlterEnergyParams>.Broadcast(CurrentCollidingObject, "AlterEnergy", ref alterEnergyParams, true))
        {
            // Stickies come from the AoE only when there is no direct hit. On a direct hit,
            // HandleCollision spawns the sticky before BlowUp runs this AoE.
            if (null == GameObjectHit && null != m_SpawnStickyProjectile && !alterEnergyParams.Destroyed)
            {
                SpawnSticky(CurrentCollidingObject, null);
            }

            if (!alterEnergyParams.Destroyed)
            {
                ApplyStatusEffects(OriginatingGameObject, CurrentCollidingObject);
            }

            enemyWasAttacked = true;
            RemainingTargets--;

            //Store the hit object and see if its a tower, if not then dont allow steal messages to be sent to it
            bool bIsTower = false;
            ENDTags DamageSourceTag = CurrentCollidingObject.GetComponent<ENDTags>();
            if (null != DamageSourceTag && DamageSourceTag.IsA("tower"))
            {
                bIsTower = true;
            }

            //Handle Damage Steal
            if (null != OriginatingGameObject && EnergyDelta < 0f && !bIsTower)
            {
                for (int i = 0; i < m_EnergyStealAddition.Length; i++)
                {
                    float totalEnergySteal = m_EnergyStealAddition[i];
                    //for backwards compatibility purposes we need to use the
                    //EnergyPercentReflect value in combination with the energy type for those projectiles that haven't been updated
                    if (i == (int)m_EnergyType) 	//we do the morph we have moved to the second index
                    {
                        totalEnergySteal += m_PercentDmgReturned;
                    }

                    if (totalEnergySteal > 0)
                    {

                        alterEnergyParams.EnergyType = (EnergyPool.Type)i;
                        alterEnergyParams.EnergyDelta = EnergyDelta * totalEnergySteal * -1.0f;
                        alterEnergyParams.Instigator = OriginatingGameObject;
                        alterEnergyParams.DamageDisplay = m_DamageDisplayName;
                        alterEnergyParams.ProjectileRef = this;
                        alterEnergyParams.Team = m_Team;
                        alterEnergyParams.IsAOE = false;

                        Messenger<EnergyPool.AlterEnergyParams>.Broadcast(OriginatingGameObject, "AlterEnergy", ref alterEnergyParams, true);
                    }
                }
            }

            // Reflect projectiles play their hit effect in ReflectDamage instead.
            if (!m_IsReflectDamage)
            {
                PlayHitEffect(CurrentCollidingCollider.gameObject, gameObject);
            }
        }
        ApplyAoEResult = enemyWasAttacked;
        return ApplyAoEResult;
    }

    private bool OkToCollide(GameObject GameObjectHit)
    {
        //Safety timer cooldown
        if (m_UseSafetyTimer && m_SafetyTimerPreventsExplosion && Time.time - m_FiredTime < m_SafetyTimer)
        {
            return false;
        }

        if (m_StickyIsDetached && m_StuckToObject != null && GameObjectHit == m_StuckToObject)
        {
            //If the object is a sticky that is detached, and already stuck to the object that collides with it,
            //in addition to being stuck to something else itself, then the stuck sticky shall ignore collision.
            return false;
        }

        if (m_CheckParentDepotInvulnerability && null != m_OriginatingGameObject)
        {
            bool bInflictWhileInvulnerable = false;
            EnergyPool.Type Type = EnergyPool.Type.HEALTH;
            Messenger<bool, EnergyPool.Type>.Broadcast(m_OriginatingGameObject, MsgKeys.GetDepotInvulnerable, ref bInflictWhileInvulnerable, ref Type, true);
            if (bInflictWhileInvulnerable)
            {
                return false;
            }
        }

        //Prefab cooldown, otherwise LTMini Pulse AoE's overwhelm cooldown timers
        if (0 != m_PrefabCollisionCooldown)
        {
            Projectile collisionProjectile = this;
            bool canCollide = true;
            Messenger<Projectile, EnergyPool.Type, bool>.Broadcast(GameObjectHit, "CanProjectileCollide", ref collisionProjectile, ref m_EnergyType, ref canCollide, true);
            if (!canCollide)
            {
                return false;
            }
        }

        //Call CheckForCollision before adding to the cooldown list, 
        //because the cooldown list increases the attack count
        if (0 != m_CollisionCooldown)
        {
            float lastHitTime = 0.0f;
            if (!m_LastCollisionTimes.TryGetValue(GameObjectHit.GetInstanceID(), out lastHitTime))
            {
                m_LastCollisionTimes.Add(GameObjectHit.GetInstanceID(), Time.time);
            }
            else
            {
                if ((Time.time - lastHitTime) < m_CollisionCooldown)
                {
                    return false;
                }
                else
                {
                    m_LastCollisionTimes[GameObjectHit.GetInstanceID()] = Time.time;
                }
            }
        }

        return true;
    }
    private bool CheckForCollidedWithWall(GameObject GameObjectHit)
    {
        if (m_CollidesWithWalls && GameObjectHit.layer == 13)
        {
            PlayHitEffect(GameObjectHit, gameObject, true);
            if (!m_ReturnAfterHit)
            {
                BlowUp(GameObjectHit, false);
            }
            else
            {
                ReturnToFiringShip();
            }
            return true;
        }
        return false;
    }

    private void HandleCollision(GameObject GameObjectHit, Collision CollisionInfo)
    {
        //checke if we are returning and have hit our owner, if so then we can destroy ourselves and return the projectile back
        if (m_ReturnToFirer && null != m_OriginatingGameObject && GameObjectHit == m_OriginatingGameObject)
        {
            BlowUp(GameObjectHit, false);
            if (null != m_OriginatingLoadout)
            {
                Messenger.Broadcast(m_OriginatingLoadout.gameObject, "ProjectileReturned");
            }
            return;
        }

        if (!OkToCollide(GameObjectHit))
        {
            return;
        }

        // Walls are checked after OkToCollide, so the safety timer and the cooldowns also govern
        // wall hits.
        if (CheckForCollidedWithWall(GameObjectHit))
        {
            return;
        }

        // If layer is shield, then the projectile should be destroyed (and don't hurt the shield health)
        bool impactedShield = (GameObjectHit.layer == 13);
        // Only team and distribution are checked for the direct hit. Invulnerability and stealth
        // are left to the receiver of AlterEnergy.
        bool collidedWithCostumAndEnd = IsValidTarget(GameObjectHit, false, false, false, true, true);

        float EnergyDelta;
        if (m_EnergyDamage < 0.0f)
        {
            EnergyDelta = Mathf.Min(0.0f, m_EnergyDamage + (m_EnergyDamage * m_HealIncreaseModifier));		//m_EnergyDamage can be negative which would incorrectly apply Ship.HEALWEAKEN. Assume its negative and run Min.
        }
        else
        {
            EnergyDelta = Mathf.Max(0.0f, m_EnergyDamage + (m_EnergyDamage * m_DamageIncreaseModifier));	//m_EnergyDamage can be negative which would incorrectly apply Ship.HEALWEAKEN. Assume its negative and run Max.
        }

        if (0 != m_EnergyDamagePercentCurrent)
        {
            //Add any percentage based on our current amount of energy.
            float currentTypeEnergy = 0f;
            Messenger<EnergyPool.Type, float>.Broadcast(GameObjectHit, "GetCurrentEnergy", ref m_EnergyType, ref currentTypeEnergy, true);
            // The percentage is in whole-percent units. For example, 10 means 10%, so a target
            // with 200 current energy adds 20.
            EnergyDelta += currentTypeEnergy * (m_EnergyDamagePercentCurrent / 100.0f);
        }

        float damageApply = -EnergyDelta;
        if (m_UseSafetyTimer && Time.time - m_FiredTime < m_SafetyTimer)
        {
            // During the safety window a fixed amount replaces the whole computed damage,
            // including the current-energy bonus and the modifiers.
            damageApply = -m_SafetyTimerEnergyDamage;
        }

        //Determine total target distribution
        float targetDistribution = GetTargetDistribution(GameObjectHit);
        damageApply *= targetDistribution;

        if ((m_DamageFalloffPercent > 0.0f) && (m_DamageFalloffDistanceMax > 0.0f))
        {
            float distance = (m_myTrans.position - GameObjectHit.transform.position).magnitude;
            if (distance > m_DamageFalloffDistanceMin)
            {
                float PercentDamageToDeal = 1.0f - m_DamageFalloffPercent;
                if ((distance < m_DamageFalloffDistanceMax) && (m_DamageFalloffDistanceMax > m_DamageFalloffDistanceMin))
                {
                    // Falloff ramps between min and max. For example, min 10, max 30 and 50%
                    // falloff at distance 20 give lerp(1, 0.5, 0.5) = 0.75. Beyond max, or
                    // whenever max is not above min, the full reduction applies past min.
                    PercentDamageToDeal = Mathf.Lerp(1.0f, PercentDamageToDeal, (distance - m_DamageFalloffDistanceMin) / (m_DamageFalloffDistanceMax - m_DamageFalloffDistanceMin));
                }
                damageApply *= PercentDamageToDeal;
            }
        }

        GameObject damageSourceObject = m_OriginatingGameObject;	//The object that created the projectile will be the DamageSource Object, if no other exists

        Projectile otherProjectile = GameObjectHit.GetComponent<Projectile>();
        bool isProjectile = (null != otherProjectile);

        //Apply impact force - will obey thruster speed clamp
        if (collidedWithCostumAndEnd && m_ImpactForce > 0.0f && GameObjectHit.rigidbody != null)
        {
            Vector3 impactDirection = GameObjectHit.transform.position - m_myTrans.position;
            impactDirection.Normalize();
            // Mass above 1 takes the full force, a mass above 0 up to 1 takes a thousandth (500
            // becomes 0.5), and a mass of 0 or below takes the full force again.
            if (GameObjectHit.rigidbody.mass > 1.0f)
            {
                //if its a box or ship, apply umodified
                impactDirection *= m_ImpactForce;
            }
            else if (GameObjectHit.rigidbody.mass > 0.0f)
            {
                //if its a small fast moving projectile then apply a reduction
                impactDirection *= ((m_ImpactForce) * 0.001f);
            }
            else
            { //if mass <= 0 then apply unmodified impact
                impactDirection *= m_ImpactForce;
            }
            if (null != otherProjectile)
            {
                impactDirection *= otherProjectile.m_ImpactForceReceiverScalar;
            }
            GameObjectHit.rigidbody.AddForce(impactDirection, m_ImpactForceMode);
        }

        // A counted projectile-on-projectile hit ends here. It never reaches the damage branch
        // below, so no energy is altered and no status, sticky or destroy-on-hit happens.
        if (isProjectile && 0 < m_HitsToKill
            && !otherProjectile.m_TriggerAbsorbsProjectiles && !otherProjectile.m_DontDestroyCollidingProjectiles)
        {
            m_HitsToKill--;
            if (m_HitsToKill == 0)
            {
                BlowUp(GameObjectHit, false);
            }
        }
        else
        //If we hit a component capable of damage OR we are supposed to inflict damage on any collision (which is rare as its for little pickup objects only)
        //NOTE: If this projectile shoudl damage any loadout that it hits, then determine IsValidTarget should return true
        if (collidedWithCostumAndEnd || impactedShield)
        {
            ENDTags DamageSourceTag = GameObjectHit.GetComponent<ENDTags>();
            // A depot takes the energy change, but everything after AlterEnergy is skipped:
            // statuses, steal, hit effect, sticky and destroy-on-hit.
            bool bDepotHit = (DamageSourceTag != null && DamageSourceTag.IsA("depot"));

            EnergyPool.AlterEnergyParams alterEnergyParams = new EnergyPool.AlterEnergyParams();
            alterEnergyParams.EnergyType = m_EnergyType;
            alterEnergyParams.EnergyDelta = damageApply;
            alterEnergyParams.Instigator = damageSourceObject;
            alterEnergyParams.DamageDisplay = m_DamageDisplayName;
            alterEnergyParams.ProjectileRef = this;
            alterEnergyParams.Team = m_Team;
            alterEnergyParams.IsAOE = false;
            alterEnergyParams.Destroyed = false;

            bool damageWasInflicted = Messenger<EnergyPool.AlterEnergyParams>.Broadcast(GameObjectHit, "AlterEnergy", ref alterEnergyParams, true);
            bool targetDestroyed = alterEnergyParams.Destroyed;		//If we marked this instance Destroyed it means either the Range was exceeded...or it hit a Beam which had no range so we end it there

            // Apply status effects if the projectile affected anything with its raw energy,
            // or if the projectile is always expected to hit.
            if (!bDepotHit)
            {
                if (damageWasInflicted || m_InflictHitOnAnyCollision)
                {
                    // Touching a shield without inflicting damage applies no statuses.
                    if (!impactedShield || damageWasInflicted)
                    {
                        if (!targetDestroyed)
                        {
                            ApplyStatusEffects(damageSourceObject, GameObjectHit);
                        }
                    }

                    if (damageWasInflicted)
                    {
                        //Store the hit object and see if its a tower, if not then dont allow steal messages to be sent to it
                        bool bIsTower = (null != DamageSourceTag && DamageSourceTag.IsA("tower"));

                        //Handle Damage Steal
                        if (null != m_OriginatingGameObject && damageApply < 0f && !bIsTower)
                        {
                            for (int i = 0; i < m_EnergyStealAddition.Length; i++)
                            {
                                float totalEnergySteal = m_EnergyStealAddition[i];
                                //for backwards compatibility purposes we need to use the
                                //EnergyPercentReflect value in combination with the energy type for those projectiles that haven't been updated
                                if (i == (int)m_EnergyType)
                                {
                                    totalEnergySteal += m_PercentDmgReturned;
                                }

                                if (totalEnergySteal > 0)
                                {
                                    alterEnergyParams.EnergyType = (EnergyPool.Type)i;
                                    alterEnergyParams.EnergyDelta = damageApply * totalEnergySteal * -1.0f;
                                    alterEnergyParams.Instigator = damageSourceObject;
                                    alterEnergyParams.DamageDisplay = m_DamageDisplayName;
                                    alterEnergyParams.ProjectileRef = this;
                                    alterEnergyParams.Team = m_Team;
                                    alterEnergyParams.IsAOE = true;
                                    alterEnergyParams.Destroyed = false;    //No point in setting, it won't read.

                                    Messenger<EnergyPool.AlterEnergyParams>.Broadcast(damageSourceObject, "AlterEnergy", ref alterEnergyParams, true);
                                }
                            }
                        }
                    }

                    PlayHitEffect(GameObjectHit, gameObject);

                    if (null != m_SpawnStickyProjectile && !impactedShield && !targetDestroyed)
                    {
                        SpawnSticky(GameObjectHit, CollisionInfo);
                    }

                    // A projectile flagged m_DontDestroyCollidingProjectiles leaves this one alive
                    // and not returning.
                    if (!isProjectile || !otherProjectile.m_DontDestroyCollidingProjectiles)
                    {
                        if (!m_ReturnAfterHit)
                        {
                            if (!m_Infinite)
                            {
                                BlowUp(GameObjectHit, false);
                            }
                        }
                        else
                        {
                            ReturnToFiringShip();
                        }
                    }
                }
            }
        }
    }

    protected virtual void SpawnSticky(GameObject GameObjectHit, Collision CollisionInfo)
    {
        //This ShipSticky prefab will be instantiated specifically for each Ship it collides with, 
        //so the static transient connection will be unique for this specific Ship.
        if (null == m_SpawnStickyProjectile)
        {
            return;
        }

        // Unity names instantiated copies "<name>(Clone)", so a child with that name means the
        // sticky is already present. Layer 13 objects are exempt from this check.
        string StickyName = m_SpawnStickyProjectile.name + "(Clone)";
        if (!m_StickyStacks)
        {
            //We don't want to allow multiple stickies to stack on the same object.  If
            //you are return by the game object hit on a sticky, that means that we are 
            //already stuck, and therefore shouldn't go through.
            if (null != GameObjectHit.transform.FindChild(StickyName) && GameObjectHit.layer != 13)
            {
                return;
            }
        }

        if(m_StickyPropagationCharges > 0 && m_StickysPreviousTargets != null)
        {
            // For example, 3 charges allow at most 3 targets in the shared list.
            if(m_StickysPreviousTargets.Count >= m_StickyPropagationCharges)
            {
                return;
            }

            if(m_StickysPreviousTargets.Contains(GameObjectHit))
            {
                return;
            }
        }

        //if we hit on the edge, then we want to spawn the sticky at the proper point
        if (CollisionInfo != null && CollisionInfo.contacts.Length > 0)
        {
            SpawnSticky(GameObjectHit, CollisionInfo.contacts[0].point - GameObjectHit.transform.position, m_myTrans.rotation);
        }
        else if (m_SpawnStickyProjectile.m_StickyIsDetached)
        {
            SpawnSticky(GameObjectHit, m_myTrans.position - GameObjectHit.transform.position, m_myTrans.rotation);            
        }
        else
        {
            SpawnSticky(GameObjectHit, Vector3.zero, GameObjectHit.transform.rotation);
        }
    }

    protected virtual void SpawnSticky(GameObject GameObjectHit, Vector3 positionOffset, Quaternion rotation)
    {
        if (null == m_SpawnStickyProjectile)
        {
            return;
        }

        //Don't stick objects if they are in a depot that has hostiles check and this projectile clears on depot
        //Note that this should mean that a ship that clears on depot can not be sticky'ed while in the depot...
        if(m_SpawnStickyProjectile.m_ClearOnDepot)
        {
            EnergyPool.Type invulnerabilityType = EnergyPool.Type.HEALTH;
            bool bIsGOPhysicallyInDepot = false;
            Messenger<bool, EnergyPool.Type>.Broadcast(GameObjectHit, MsgKeys.GetDepotInvulnerable, ref bIsGOPhysicallyInDepot, ref invulnerabilityType, true);
            if (!bIsGOPhysicallyInDepot)
            {
                bool bCanApplyNegativeStatus = true;
                Messenger<bool>.Broadcast(GameObjectHit, "CanApplyNegativeEffect", ref bCanApplyNegativeStatus, true);
                bIsGOPhysicallyInDepot = !bCanApplyNegativeStatus;
            }
            
            if(bIsGOPhysicallyInDepot)
            {
                return;
            }
        }

        if(m_CheckStickyDistribution || m_InvulnPreventsSticky)
        {
            // The sticky prefab's own target settings are used.
            if(!m_SpawnStickyProjectile.IsValidTarget(GameObjectHit, m_InvulnPreventsSticky, false, false, false, m_CheckStickyDistribution))
            {
                return;
            }
        }

        // The chance is rolled only on the server or offline; a connected client never spawns a
        // chance-based sticky itself.
        if(m_ChanceToApplySticky < 1.0f)
        {
            if(Network.isClient && Network.status == NetworkStatus.Connected)
            {
                return;
            }
            if(UnityEngine.Random.value > m_ChanceToApplySticky)
            {
                return;
            }
        }

        //Instantiate over the network if the thing being spawned has a networkview and is the Server or ServerCell (if we
        //are a ServerOnly object, then the above call would have returned).
        Projectile NewProjectile;
        uLink.NetworkView newMyNetworkView = m_SpawnStickyProjectile.GetComponent<uLink.NetworkView>();
        // A networked sticky is created by the server with the team as instantiate data. A
        // connected client leaves it to the network, and non-networked stickies come from the
        // pool.
        if (null != newMyNetworkView && (Network.isServerOrCellServer))
        {
            NewProjectile = uLink.Network.Instantiate<Projectile, int>(m_SpawnStickyProjectile, positionOffset + GameObjectHit.transform.position, rotation, 0, m_Team);
        }
        else if (null != newMyNetworkView && Network.isClient && Network.status == NetworkStatus.Connected)
        {
            return;
        }
        else
        { //non network instantiate if its not networked
            NewProjectile = GameObjectPoolManager.Instantiate(m_SpawnStickyProjectile.gameObject, positionOffset + GameObjectHit.transform.position, rotation).GetComponent<Projectile>();
        }

        PrefabPointer.SetPrefab(NewProjectile.gameObject, m_SpawnStickyProjectile.gameObject);
        NewProjectile.SetMyPrefab(m_SpawnStickyProjectile.gameObject);
        NewProjectile.SetMyPrefabProjectile(m_SpawnStickyProjectile);
        NewProjectile.SetParentProjectile(this);
        // The same list instance is handed on, not a copy. Every sticky in one chain adds to and
        // reads from one shared list, which is why Init allocates a new list instead of clearing
        // it.
        if(NewProjectile.m_StickyPropagationCharges > 0)
        {
            //Share the list of previous targets with the new sticky
            List<GameObject> copyOfPrevious = m_StickysPreviousTargets;
            copyOfPrevious.Add(GameObjectHit);
            NewProjectile.StickyPreviousTargets = copyOfPrevious;
        }
        // UpdateSticky must run before OnFired. It sets m_IsStuckToSomething and the team, and
        // OnFired then skips inheriting the originator's team.
        UpdateSticky(NewProjectile, GameObjectHit, m_Team, positionOffset);
        NewProjectile.OnFired(null, m_OriginatingGameObject); // Propagate the metrics information to the sticky
        m_SpawnedStickyInstanceID = NewProjectile.GetInstanceID();

        //If on server and this object hasn't been propogated via generic network route
        if (Network.isServerOrCellServer && m_ServerOnly && null != networkView && null == newMyNetworkView)
        {
            uLink.NetworkView TargetNetworkView = GameObjectHit.GetComponent<uLink.NetworkView>();
            if (null != TargetNetworkView)
            {
                NetworkManager.RPC(networkView, "RPCSticky", uLink.RPCMode.Others, new object[] { TargetNetworkView.viewID, positionOffset, rotation });
            }
        }
    }

    private void UpdateSticky(Projectile NewProjectile, GameObject GameObjectHit, int Team, Vector3 Offset)
    {
        // Detached stickies are not parented or made kinematic but still record what they are
        // stuck to.
        if (false == NewProjectile.m_StickyIsDetached)
        {
            if (null != GameObjectHit)
            {
                NewProjectile.transform.position = GameObjectHit.transform.position + Offset;
                NewProjectile.transform.parent = GameObjectHit.transform;
            }
            if (null != NewProjectile.rigidbody)
            {
                // Kinematic and trigger, so it rides its target without physics pushing it.
                NewProjectile.rigidbody.isKinematic = true;

                //It should be a sphere collider, but we need to exclude the Projectiles unless CollidesWithOtherTrigger is true
                NewProjectile.rigidbody.collider.isTrigger = true;
            }
            NewProjectile.m_IsStuckToSomething = true;
        }

        NewProjectile.m_StuckToObject = GameObjectHit;
        Spawnable spawnable = NewProjectile.GetComponent<Spawnable>();
        if (null != spawnable)
        {
            spawnable.m_Team = Team;
        }
        NewProjectile.m_Team = Team;

        if (Network.isServerOrCellServer)
        {
            uLink.NetworkView NewNetworkView = NewProjectile.GetComponent<uLink.NetworkView>();
            if (null != NewNetworkView)
            {
                uLink.NetworkView TargetNetworkView = GameObjectHit.GetComponent<uLink.NetworkView>();
                uLink.NetworkViewID TargetNetworkViewID = (null != TargetNetworkView) ? TargetNetworkView.viewID : uLink.NetworkViewID.unassigned;
                NetworkManager.RPC(NewNetworkView, "RPCUpdateSticky", uLink.RPCMode.Others, new object[] { TargetNetworkViewID, Team, Offset });
            }
        }
    }

    /////////////////
    // RPC //////////
    /////////////////

    [UnityEngine.RPC]
    protected void RPCClientOnFired(uLink.NetworkViewID NViewID, short HardpointSlotIndex, short ChildLoadoutIndex)		//Occurs on clients AFTER OnFired occurs on server
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            GameObject OriginatingObject = null;
            Messenger<uLink.NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref NViewID, ref OriginatingObject);
            if (null != OriginatingObject)
            {
                Loadout OriginatingLoadout = null;
                // -1 means no loadout.
                if (-1 != HardpointSlotIndex)
                {
                    Hardpoints SourceHardpoints = OriginatingObject.GetComponent<Hardpoints>();
                    if (null != SourceHardpoints)
                    {
                        OriginatingLoadout = SourceHardpoints.GetLoadout(HardpointSlotIndex);
                        if (null != OriginatingLoadout)
                        {
                            OriginatingLoadout = OriginatingLoadout.GetLoadoutByChildIndex(ChildLoadoutIndex);
                        }
                    }
                }
                // A one-frame delay gives the loadout time to get its originator.
                if (null != OriginatingLoadout && null == OriginatingLoadout.GetOriginatorObject())
                {
                    //Weird case for client from host, onfire might come through before owner node is set correctly.
                    StartCoroutine(DelayedOnFired(OriginatingLoadout, OriginatingObject));
                }
                else
                {
                    OnFired(OriginatingLoadout, OriginatingObject);
                }
            }
        }
    }

    private IEnumerator DelayedOnFired(Loadout OriginatingLoadout, GameObject OriginatingObject)
    {
        yield return null;
        OnFired(OriginatingLoadout, OriginatingObject);
    }

    [UnityEngine.RPC]
    protected void RPCSticky(uLink.NetworkViewID NViewID, Vector3 positionOffset, Quaternion rotation)
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            GameObject SpawnedFromObject = null;
            Messenger<uLink.NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref NViewID, ref SpawnedFromObject);
            if (null != SpawnedFromObject)
            {
                SpawnSticky(SpawnedFromObject, positionOffset, rotation);
            }
        }
    }

    [UnityEngine.RPC]
    protected void RPCUpdateSticky(uLink.NetworkViewID NViewID, int Team, Vector3 Offset)
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            GameObject GameObjectHit = null;
            // An unassigned ID means no target object, and the update goes on with null.
            if (NViewID != uLink.NetworkViewID.unassigned)
            {
                Messenger<uLink.NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref NViewID, ref GameObjectHit);
                if (null == GameObjectHit)
                {
                    Debug.LogError("Received RPCUpdateSticky for invalid attach object.  Destroying self...");
                    DestroyObject(gameObject);
                    return;
                }
            }

            UpdateSticky(this, GameObjectHit, Team, Offset);
        }
    }

    [UnityEngine.RPC]
    protected void RPCStatus(uLink.NetworkViewID NViewIDOriginator, uLink.NetworkViewID NViewIDTarget, bool SkipTargetedEffects)
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            GameObject OriginatorObject = null;
            GameObject TargetObject = null;
            Messenger<uLink.NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref NViewIDOriginator, ref OriginatorObject);
            Messenger<uLink.NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref NViewIDTarget, ref TargetObject);

            if (null != OriginatorObject || null != TargetObject)
            {
                ApplyStatusEffects(OriginatorObject, TargetObject, SkipTargetedEffects, true);
            }
        }
    }

    [UnityEngine.RPC]
    protected void RPCHitFX(uLink.NetworkViewID NViewIDSource, uLink.NetworkViewID NViewIDTarget)
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            GameObject SourceObject = null;
            GameObject TargetObject = null;
            Messenger<uLink.NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref NViewIDSource, ref SourceObject);
            Messenger<uLink.NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref NViewIDTarget, ref TargetObject);
            // Used when the target has no network view on the client.
            if (m_UseSelfIfNetTargetIsNull && TargetObject == null)
            {
                TargetObject = this.gameObject;
            }

            if (null != SourceObject || null != TargetObject)
            {
                if (m_IsReflectDamage)
                {
                    // Reflect hit FX need both ends.
                    if (SourceObject == null || TargetObject == null)
                        return;
                }
                PlayHitEffect(SourceObject, TargetObject);
            }
        }
    }
}
