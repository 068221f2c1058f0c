/*
 * Moves a Rigidbody ship in the XY plane, turning input and modifier messages into forces,
 * rotation, a speed cap, afterburner energy costs and visual effects. OnEnable subscribes handlers
 * on this gameObject that store thrust, rotation and direction input and add up stacking
 * modifiers; FixedUpdate then runs ClampSpeed before UpdateMovement, which applies thrust and
 * rotation from that stored state. OnSetThrust detects changes between calls to start and stop the
 * forward, reverse, afterburner and overheated effects, runs the overheat hysteresis and charges
 * the afterburner start cost. Awake caches the tuned values that PoolAwake restores and
 * InstallUpgrade overwrites. Effect one-shots are throttled by timers that Update ticks.
 */
using System;
using UnityEngine;

/// <summary>
/// Movement controller for space ships and starships.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class Thruster : MonoBehaviour
{
    /// <summary>
    /// Torque scale for non-player ships in UpdateRotation, multiplied by the rotate adjust factor;
    /// player ships turn by smoothed MoveRotation and do not read it.
    /// </summary>
    public float m_RotatePower = 2300.0f;
    /// <summary>
    /// Z-axis spin given once in Awake, and only when the body is not kinematic.
    /// </summary>
    public float m_InitialAngularVelocity = 0.0f;

    /// <summary>
    /// Base speed cap; ClampSpeed scales it by 1 plus both speed adjust sums, and the cap also sets
    /// the thrust force through CalculateRequiredThrustPower.
    /// </summary>
    public float m_MaxNormalSpeed = 80.0f;

    /// <summary>
    /// When false, OnSetThrust forces afterburning off and every afterburner effect method does
    /// nothing.
    /// </summary>
    public bool m_UseAfterburner = false;
    /// <summary>
    /// Awake raises this to at least m_MaxNormalSpeed; the ship has an afterburner only while this
    /// is strictly greater.
    /// </summary>
    public float m_MaxAfterburnerSpeed = 130.0f;
    /// <summary>
    /// Time for the cap to fall from afterburner speed back to normal speed; Awake keeps it above
    /// zero and derives m_MaxSpeedCooldownRate from it.
    /// </summary>
    public float m_MaxSpeedCooldownTime = 1.0f;

    /// <summary>
    /// SmoothDampAngle time for turning; UpdateRotation divides it by the rotate adjust factor, so
    /// faster turn modifiers shorten it.
    /// </summary>
    public float m_AutoRotateTime = 0.2f;
    /// <summary>
    /// Scales the reverse-thrust speed cap in ClampSpeed and the previous negative thrust stored in
    /// OnSetThrust.
    /// </summary>
    public float m_ReverseThrustModifier = 1.0f;

    /// <summary>
    /// Energy pool that is queried for the overheat check and charged for afterburning.
    /// </summary>
    public EnergyPool.Type m_AfterburnerEnergyCostType = EnergyPool.Type.HEALTH;
    /// <summary>
    /// Drained each fixed step in UpdateThrust as this times (1 - m_AfterburnerEnergyCostReduce)
    /// times the step time.
    /// </summary>
    public float m_AfterburnerEnergyPerSecondCost = 35.0f;
    /// <summary>
    /// Overheat hysteresis: at or below this energy the afterburner overheats, and it recovers only
    /// at or above the restored level, which Awake keeps at least as high.
    /// </summary>
    public float m_AfterburnerOverheatEnergyLevel = 100.0f;
    public float m_AfterburnerRestoredEnergyLevel = 400.0f;
    /// <summary>
    /// Charged once when afterburning begins while not overheated and not super thrusting.
    /// </summary>
    public float m_AfterburnerInitialEnergyCost = 100.0f;

    /// <summary>
    /// Each effect group has a start and a stop one-shot plus a looping trail; Awake logs an error
    /// when a start or stop slot holds an object whose type is exactly TrailEffect.
    /// </summary>
    public BasicEffect m_ThrusterStartEffect;
    public BasicEffect m_ThrusterStopEffect;
    public TrailEffect m_ThrusterEffect;

    public BasicEffect m_ReverseThrusterStartEffect;
    public BasicEffect m_ReverseThrusterStopEffect;
    public TrailEffect m_ReverseThrusterEffect;

    public BasicEffect m_AfterburnerStartEffect;
    public BasicEffect m_AfterburnerStopEffect;
    public TrailEffect m_AfterburnerEffect;

    public BasicEffect m_AfterburnerOverheatedStartEffect;
    public BasicEffect m_AfterburnerOverheatedStopEffect;
    public TrailEffect m_AfterburnerOverheatedEffect;

    /// <summary>
    /// Minimum gap in seconds between start or stop one-shots of the same group; Awake keeps it
    /// above zero.
    /// </summary>
    public float m_StartStopEffectSpazTime = 1.0f;

    /// <summary>
    /// While false, Update stops ticking the effect timers and FixedUpdate applies neither the
    /// speed cap nor movement.
    /// </summary>
    public bool m_IsActive = true;

    /// <summary>
    /// Also decides whether Awake searches for the main renderer, which banking needs.
    /// </summary>
    public bool m_ShouldBank = true;
    /// <summary>
    /// Roll target in degrees for a full rotate input in UpdateBankingOld.
    /// </summary>
    public float m_MaxBankAngle = 45.0f;
    /// <summary>
    /// Per-step clamp on the roll error in degrees; the pitch correction uses twice this.
    /// </summary>
    public float m_BankAngleSpeed = 1.0f;
    public float m_BankPower = 1000.0f;

    /// <summary>
    /// While set, OnSetThrust forces full forward afterburner thrust and both afterburner energy
    /// charges are skipped.
    /// </summary>
    protected bool m_IsSuperThrustingLocked = false;

    // Cache these values so they can be reset after a powerup or something
    protected float m_OriginalMaxNormalSpeed;
    /// <summary>
    /// Set in Awake and InstallUpgrade; PoolAwake copies these back into the live fields.
    /// </summary>
    protected float m_OriginalMaxAfterburnerSpeed;
    protected float m_OriginalRotatePower;
    protected float m_OriginalDrag;
    protected float m_OriginalAutoRotateTime;

    /// <summary>
    /// Thrust as stored by the latest OnSetThrust call, or by the lock factor in UpdateThrust; its
    /// sign picks forward or reverse.
    /// </summary>
    private float m_Thrust;
    /// <summary>
    /// Thrust stored before the latest one; OnSetThrust compares it with m_Thrust to find start and
    /// stop edges.
    /// </summary>
    private float m_LastThrust;
    /// <summary>
    /// Turn input; UpdateRotation uses it for torque or for a player turn target, and the lock
    /// rotation factor overwrites it.
    /// </summary>
    private float m_Rotate;
    /// <summary>
    /// Active flag read by UpdateRotation; once per render frame UpdateMovement copies the input
    /// flag below into it.
    /// </summary>
    private bool m_HasDesiredRotation;
    /// <summary>
    /// Set by OnSetDesiredRotation and cleared after UpdateRotation applies it, so a desired
    /// rotation lasts through every fixed step of the frame it arrived in and stops in the next
    /// frame unless sent again.
    /// </summary>
    private bool m_InputWantsDesiredRotation;
    private float m_DesiredRotation;
    /// <summary>
    /// Same per-frame latch as the desired rotation, cleared by UpdateThrust once the directional
    /// force is applied.
    /// </summary>
    private bool m_HasThrustDirection;
    private bool m_InputWantsThrustDirection;
    private Vector2 m_ThrustDirection = Vector2.up;
    /// <summary>
    /// SmoothDampAngle velocity state shared by the desired-rotation path and the player turning
    /// path.
    /// </summary>
    private float m_AutoRotateVelocity;
    /// <summary>
    /// Multiplies the auto-rotate time for desired rotations; UpdateMovement resets it to 1 in any
    /// frame without one.
    /// </summary>
    private float m_DesiredRotateScale = 1.0f;
    /// <summary>
    /// Cap decay speed in units per second. Example: speeds 130 and 80 with a 1 second cooldown
    /// give 50, raised to the 100 floor; with 0.25 seconds it is 200.
    /// </summary>
    private float m_MaxSpeedCooldownRate = 100.0f;

    /// <summary>
    /// Afterburning state from the latest OnSetThrust; the previous value is kept so start and stop
    /// transitions can be detected.
    /// </summary>
    private bool m_IsAfterburning;
    private bool m_LastIsAfterburning;
    /// <summary>
    /// Hysteresis state: while set, ClampSpeed uses the normal cap and UpdateThrust charges no
    /// drain.
    /// </summary>
    private bool m_IsAfterburnerOverheated = false;
    /// <summary>
    /// Live speed cap: ClampSpeed raises it to the target at once but lowers it at
    /// m_MaxSpeedCooldownRate, and UpdateThrust derives force from it.
    /// </summary>
    private float m_CurrentMaxSpeed;

    /// <summary>
    /// Render frame last seen by UpdateMovement, so the input latches refresh once per frame
    /// however many fixed steps run.
    /// </summary>
    private int m_LastRenderFrame = 0;
    private float m_LastDebugTime = 0.0f;

    /// <summary>
    /// Status-effect speed sum; it stacks with the AddMaxSpeed sum below into a factor of 1 + a +
    /// b, so 0.2 and 0.1 turn a cap of 80 into 104.
    /// </summary>
    private float m_SpeedAdjustPercent = 0.0f;
    private float m_SpeedAdjustPercentAdd = 0.0f;

    /// <summary>
    /// Nesting counter: each disable message adds 1, each enable subtracts 1, and rotation is
    /// blocked while it is above zero, so senders must pair their calls.
    /// </summary>
    private int m_RotationDisabled = 0;
    /// <summary>
    /// Summed with the AddTurnSpeed value into a turn factor of 1 + a + b; at or below
    /// float.Epsilon all rotation input is ignored.
    /// </summary>
    private float m_RotateAdjustPercent = 0.0f;
    /// <summary>
    /// When nonzero it overwrites m_Rotate every step and blocks desired rotation and
    /// FaceThrustDirection.
    /// </summary>
    private float m_LockRotationFactor = 0.0f;
    private float m_RotateAdjustPercentAdd = 0.0f;
    /// <summary>
    /// Nesting counter like m_RotationDisabled; above zero, UpdateThrust applies no force and no
    /// thrust effects start.
    /// </summary>
    private int m_ThrustDisabled = 0;
    /// <summary>
    /// When nonzero it overwrites m_Thrust every step and stops the per-second afterburner drain.
    /// </summary>
    private float m_LockThrustersFactor = 0.0f;

    /// <summary>
    /// Fraction removed from both afterburner costs: 0.25 makes them 75%, and 1 makes them zero.
    /// </summary>
    private float m_AfterburnerEnergyCostReduce = 0.0f;

    /// <summary>
    /// Handles of the looping effects; Resume and UpgradeEffects treat a non-null handle as an
    /// effect that is still playing.
    /// </summary>
    private BasicEffect m_ThrusterEffectInstance = null;
    private BasicEffect m_ReverseThrusterEffectInstance = null;
    private BasicEffect m_AfterburnerEffectInstance = null;
    private BasicEffect m_AfterburnerOverheatedEffectInstance = null;
    /// <summary>
    /// One timer per effect group, built in Awake; a start or stop one-shot plays only when its
    /// group's timer has elapsed, which then resets it.
    /// </summary>
    private Timer m_ThrusterStartStopEffectSpazTimer = null;
    private Timer m_ReverseThrusterStartStopEffectSpazTimer = null;
    private Timer m_AfterburnerStartStopEffectSpazTimer = null;
    private Timer m_AfterburnerOverheatedStartStopEffectSpazTimer = null;

    /// <summary>
    /// Current client movement animation, so each OnMovementSpeed message is sent once per change.
    /// </summary>
    private bool m_PlayingIdleAnimation = false;
    private bool m_PlayingFlyAnimation = false;
    private bool m_PlayingReverseAnimation = false;

    /// <summary>
    /// Last rotate value that led to a banking animation message.
    /// </summary>
    private float m_LastRotateAnim = 0;
    /// <summary>
    /// Time the pending OnMovementTurning message is due; float.MaxValue means nothing is pending.
    /// </summary>
    private float m_NextBankUpdate = float.MaxValue;

    private Rigidbody m_RigidBody;

    /// <summary>
    /// While set, no effect is started; OnDecloaked restarts what the thrust state still calls for.
    /// </summary>
    private bool m_Cloaked = false;
    
    /// <summary>
    /// Chooses how UpdateRotation turns the ship: smoothed MoveRotation for players, torque for all
    /// others.
    /// </summary>
    private bool m_IsPlayer = false;
    /// <summary>
    /// Largest renderer found in Awake; banking runs only while it is visible.
    /// </summary>
    private Renderer m_MainRenderer;

    public void Awake()
    {
        // Initialize Afterburner data
        m_MaxAfterburnerSpeed = Mathf.Max(m_MaxAfterburnerSpeed, m_MaxNormalSpeed);
        // The cap starts at normal speed; afterburner speed was raised to at least normal just
        // above, so the equal case below means the ship has no afterburner.
        m_CurrentMaxSpeed = m_MaxNormalSpeed;
        m_MaxSpeedCooldownTime = Mathf.Max(m_MaxSpeedCooldownTime, 0.0001f); // always ensure the cool down time is greater than 0!
        if (m_MaxAfterburnerSpeed == m_MaxNormalSpeed)
        {
            m_MaxSpeedCooldownRate = 1000.0f; // kind of an arbitrary number. it just has to be large enough to instantly pass the max normal speed
        }
        else
        {
            // Example: 130 and 80 over 0.5 seconds give 100; a gap of 30 over 1 second gives 30,
            // raised to 100.
            m_MaxSpeedCooldownRate = Mathf.Max((m_MaxAfterburnerSpeed - m_MaxNormalSpeed) / m_MaxSpeedCooldownTime, 100.0f);
        }

        // Initialize effects data
        m_AfterburnerRestoredEnergyLevel = Mathf.Max(m_AfterburnerRestoredEnergyLevel, m_AfterburnerOverheatEnergyLevel);
        m_StartStopEffectSpazTime = Mathf.Max(m_StartStopEffectSpazTime, 0.0001f); // always ensure the spaz time is greater than 0!
        // Separate timers keep one group's throttling from holding back another's one-shots.
        m_ThrusterStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime, true);
        m_ReverseThrusterStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime, true);
        m_AfterburnerStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime, true);
        m_AfterburnerOverheatedStartStopEffectSpazTimer = new Timer(m_StartStopEffectSpazTime, true);

        // Initialize our original values so we can reinitialize the thruster when needed
        m_OriginalMaxNormalSpeed = m_MaxNormalSpeed;
        m_OriginalMaxAfterburnerSpeed = m_MaxAfterburnerSpeed;
        m_OriginalRotatePower = m_RotatePower;
        // Caches drag for PoolAwake, using 0 when there is no Rigidbody.
        m_OriginalDrag = null != rigidbody ? rigidbody.drag : 0;
        m_OriginalAutoRotateTime = m_AutoRotateTime;

        // Make sure we're not using the wrong type!
        if (null != m_ThrusterStartEffect && m_ThrusterStartEffect.GetType() == typeof(TrailEffect))
        {
            // The check compares exact runtime types, so only a TrailEffect itself triggers it,
            // not a subclass.
            Debug.LogError(string.Format("{0}:  ThrusterStartEffect {1} is a TrailEffect and needs to be just a BasicEffect!", gameObject.name, m_ThrusterStartEffect.name));
        }
        if (null != m_ThrusterStopEffect && m_ThrusterStopEffect.GetType() == typeof(TrailEffect))
        {
            Debug.LogError(string.Format("{0}:  ThrusterStopEffect {1} is a TrailEffect and needs to be just a BasicEffect!", gameObject.name, m_ThrusterStopEffect.name));
        }

        if (null != m_AfterburnerStartEffect && m_AfterburnerStartEffect.GetType() == typeof(TrailEffect))
        {
            Debug.LogError(string.Format("{0}:  AfterburnerStartEffect {1} is a TrailEffect and needs to be just a BasicEffect!", gameObject.name, m_AfterburnerStartEffect.name));
        }
        if (null != m_AfterburnerStopEffect && m_AfterburnerStopEffect.GetType() == typeof(TrailEffect))
        {
            Debug.LogError(string.Format("{0}:  AfterburnerStopEffect {1} is a TrailEffect and needs to be just a BasicEffect!", gameObject.name, m_AfterburnerStopEffect.name));
        }

        if (null != m_AfterburnerOverheatedStartEffect && m_AfterburnerOverheatedStartEffect.GetType() == typeof(TrailEffect))
        {
            Debug.LogError(string.Format("{0}:  AfterburnerOverheatedStartEffect {1} is a TrailEffect and needs to be just a BasicEffect!", gameObject.name, m_AfterburnerOverheatedStartEffect.name));
        }
        if (null != m_AfterburnerOverheatedStopEffect && m_AfterburnerOverheatedStopEffect.GetType() == typeof(TrailEffect))
        {
            Debug.LogError(string.Format("{0}:  AfterburnerOverheatedStopEffect {1} is a TrailEffect and needs to be just a BasicEffect!", gameObject.name, m_AfterburnerOverheatedStopEffect.name));
        }
        
        // Cached for the movement code; RequireComponent puts a Rigidbody on the object.
        m_RigidBody = rigidbody;

        // Kinematic bodies are not given the initial spin.
        if (null != m_RigidBody && !m_RigidBody.isKinematic)
        {
            // Start the ship spinning
            m_RigidBody.angularVelocity = new Vector3(0, 0, m_InitialAngularVelocity);
        }

        // A Player component marks the ship as player-controlled for UpdateRotation.
        m_IsPlayer = GetComponent<Player>() != null;

        // find first renderer with bounds large enough if client
        if (!uLink.Network.isServerOrCellServer)
        {
            // The renderer search runs only on clients and only for ships that bank.
            if (m_ShouldBank)
            {
                // Starting from zero-size bounds, the first renderer with any size is taken and
                // later ones replace it only when their squared bounds diagonal is strictly
                // larger; the search includes inactive children.
                Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
                Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
                foreach (Renderer r in renderers)
                {
                    if (r.bounds.size.sqrMagnitude > bounds.size.sqrMagnitude)
                    {
                        m_MainRenderer = r;
                        bounds = r.bounds;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets input, modifier counters and afterburner state, and copies back the cached tuned
    /// values, so a pooled ship starts like a new one; cloak state, effect handles, timers and
    /// animation flags are left as they are.
    /// </summary>
    public void PoolAwake()
    {
        m_Thrust = 0.0f;
        m_LastThrust = 0.0f;
        m_Rotate = 0.0f;
        m_DesiredRotateScale = 1.0f;

        m_HasDesiredRotation = false;
        m_HasThrustDirection = false;
        m_InputWantsDesiredRotation = false;
        m_InputWantsThrustDirection = false;
        m_DesiredRotation = 0.0f;
        m_ThrustDirection = Vector2.up;
        m_AutoRotateVelocity = 0.0f;

        m_IsAfterburning = false;
        m_LastIsAfterburning = false;
        m_IsAfterburnerOverheated = false;

        m_LastRenderFrame = 0;
        m_LastDebugTime = 0.0f;

        m_SpeedAdjustPercent = 0.0f;
        m_SpeedAdjustPercentAdd = 0.0f;

        m_RotationDisabled = 0;
        m_RotateAdjustPercent = 0.0f;
        m_LockRotationFactor = 0.0f;
        m_RotateAdjustPercentAdd = 0.0f;
        m_ThrustDisabled = 0;
        m_LockThrustersFactor = 0.0f;

        m_AfterburnerEnergyCostReduce = 0.0f;

        m_MaxNormalSpeed = m_OriginalMaxNormalSpeed;
        m_MaxAfterburnerSpeed = m_OriginalMaxAfterburnerSpeed;
        m_RotatePower = m_OriginalRotatePower;
        if (null != rigidbody)
        {
            // Restores the drag cached by Awake or InstallUpgrade, which the thrust formula
            // depends on.
            rigidbody.drag = m_OriginalDrag;
        }
        m_AutoRotateTime = m_OriginalAutoRotateTime;
        
        // The cap snaps back to the restored normal speed without any cooldown.
        m_CurrentMaxSpeed = m_MaxNormalSpeed;
        m_IsSuperThrustingLocked = false;
    }

    public void OnEnable()
    {
        // Handlers listen only to messages sent to this gameObject; OnDisable removes the same
        // set, so additions here need matching removals there. The counters and sums keep their
        // values while disabled.
        Messenger<float,bool>.AddListener(gameObject, "SetThrust", OnSetThrust);
        Messenger<float>.AddListener(gameObject, "SetRotate", OnSetRotate);
        Messenger<float>.AddListener(gameObject, "SetDesiredRotation", OnSetDesiredRotation);
		Messenger<float>.AddListener(gameObject, "SetDesiredRotateScale", OnSetDesiredRotateScale);
        Messenger<Vector2>.AddListener(gameObject, "SetThrustDirection", OnSetThrustDirection);
        Messenger.AddListener(gameObject, "FaceThrustDirection", OnFaceThrustDirection);
		Messenger<LoadoutVorpalLine>.AddListener(gameObject, "SuperThrust", OnSuperThrust);
		Messenger<bool>.AddListener(gameObject, "IsSuperThrusting", OnIsSuperThrusting);

        Messenger<float>.AddListener(gameObject, MsgKeys.SetSpeedAdjust, OnSetSpeedAdjust);
        Messenger<float>.AddListener(gameObject, MsgKeys.SetLockThrustersFactor, OnSetLockThrustersFactor);
        Messenger<bool>.AddListener(gameObject, MsgKeys.DisableRotation, OnDisableRotation);
        Messenger<float>.AddListener(gameObject, MsgKeys.SetRotateAdjust, OnSetRotateAdjust);
        Messenger<bool>.AddListener(gameObject, MsgKeys.DisableThrusters, OnDisableThrusters);
        Messenger<float>.AddListener(gameObject, MsgKeys.SetLockRotationFactor, OnSetLockRotationFactor);

        Messenger.AddListener(gameObject, "Cloak", OnCloak);
        Messenger.AddListener(gameObject, "Decloaked", OnDecloaked);

        Messenger<float>.AddListener(gameObject, "AddTurnSpeed", OnAddTurnSpeed);
        Messenger<float>.AddListener(gameObject, "AddMaxSpeed", OnAddMaxSpeed);
        Messenger<float>.AddListener(gameObject, "AddABCostReduce", OnAddAfterburnerEnergyCostReduce);
       
        Messenger<float>.AddListener(gameObject, "GetCurrentSpeedModifier", OnGetCurrentSpeedModifier);
    }

    public void OnDisable()
    {
        Messenger<float,bool>.RemoveListener(gameObject, "SetThrust", OnSetThrust);
        Messenger<float>.RemoveListener(gameObject, "SetRotate", OnSetRotate);
        Messenger<float>.RemoveListener(gameObject, "SetDesiredRotation", OnSetDesiredRotation);
		Messenger<float>.RemoveListener(gameObject, "SetDesiredRotateScale", OnSetDesiredRotateScale);
        Messenger<Vector2>.RemoveListener(gameObject, "SetThrustDirection", OnSetThrustDirection);
        Messenger.RemoveListener(gameObject, "FaceThrustDirection", OnFaceThrustDirection);
		Messenger<LoadoutVorpalLine>.RemoveListener(gameObject, "SuperThrust", OnSuperThrust);
		Messenger<bool>.RemoveListener(gameObject, "IsSuperThrusting", OnIsSuperThrusting);
        
        Messenger<float>.RemoveListener(gameObject, MsgKeys.SetSpeedAdjust, OnSetSpeedAdjust);
        Messenger<float>.RemoveListener(gameObject, MsgKeys.SetLockThrustersFactor, OnSetLockThrustersFactor);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.DisableRotation, OnDisableRotation);
        Messenger<float>.RemoveListener(gameObject, MsgKeys.SetRotateAdjust, OnSetRotateAdjust);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.DisableThrusters, OnDisableThrusters);
        Messenger<float>.RemoveListener(gameObject, MsgKeys.SetLockRotationFactor, OnSetLockRotationFactor);
        
        Messenger.RemoveListener(gameObject, "Cloak", OnCloak);
        Messenger.RemoveListener(gameObject, "Decloaked", OnDecloaked);

        Messenger<float>.RemoveListener(gameObject, "AddTurnSpeed", OnAddTurnSpeed);
        Messenger<float>.RemoveListener(gameObject, "AddMaxSpeed", OnAddMaxSpeed);
        Messenger<float>.RemoveListener(gameObject, "AddABCostReduce", OnAddAfterburnerEnergyCostReduce);

        Messenger<float>.RemoveListener(gameObject, "GetCurrentSpeedModifier", OnGetCurrentSpeedModifier);
    }

    public void Update()
    {
        if (m_IsActive)
        {
            // The effect timers advance by frame time only while active, so throttling pauses
            // while the thruster is inactive.
            m_ThrusterStartStopEffectSpazTimer.Update(Time.deltaTime);
            m_ReverseThrusterStartStopEffectSpazTimer.Update(Time.deltaTime);
            m_AfterburnerStartStopEffectSpazTimer.Update(Time.deltaTime);
            m_AfterburnerOverheatedStartStopEffectSpazTimer.Update(Time.deltaTime);
        }
    }

    public void FixedUpdate()
    {
        if (m_IsActive)
        {
            // The cap is updated before movement so UpdateThrust sizes its force from this step's
            // cap.
            ClampSpeed();

            UpdateMovement();
        }
    }

    /// <summary>
    /// Handle Cloak event from StatusEffect.  This event fires when the player hits CloakFlags specified in the StatusEffect.
    /// Basically the player becomes invisible and untargetable
    /// </summary>
    public void OnCloak()
    {
        // Trails are killed and all four effect groups stopped; stop one-shots can still play if
        // their timers have elapsed.
        m_Cloaked = true;
        OnKillTrailEffects();
        StopAfterburnerEffects();
        StopThrustingEffects();
        StopAfterburnerOverheatedEffects();
        StopReverseThrustingEffects();
    }

    /// <summary>
    /// Handle Decloaked event from StatusEffect.  This event will fire on death of the StatusEffect that is making the player invisible 
    /// and untargetable.
    /// </summary>
    public void OnDecloaked()
    {
        // Only a real cloak is followed by a restart, so a stray Decloaked message starts nothing.
        if (m_Cloaked)
        {
            ResumeThrustingEffectsAfterStatusEffectDeath();
        }

        m_Cloaked = false;
    }

    private void ResumeThrustingEffectsAfterStatusEffectDeath()
    {
        // Restarts only looping effects whose handle is empty; forward and reverse are exclusive
        // by the sign of m_Thrust, and the overheated group is not restarted here.
        bool isThrusting = m_Thrust > 0.0f;
        bool isReverseThrusting = m_Thrust < 0.0f;
        if (isThrusting && null == m_ThrusterEffectInstance)
        {
            StartThrustingEffects();
        }
        else if (isReverseThrusting && null == m_ReverseThrusterEffectInstance)
        {
            StartReverseThrustingEffects();
        }

        if (m_IsAfterburning && null == m_AfterburnerEffectInstance)
        {
            StartAfterburnerEffects();
        }
    }

    public void OnSetSpeedAdjust(ref float Percent)
    {
        // Status modifiers stack by addition, so removing one means sending its negative value.
        m_SpeedAdjustPercent += Percent;
    }

    public void OnSetLockRotationFactor(ref float Percent)
    {
        m_LockRotationFactor += Percent;
    }

    public void OnDisableRotation(ref bool Disable)
    {
        // true adds 1 and false subtracts 1; a false with no matching true takes the counter below
        // zero, which still counts as enabled.
        m_RotationDisabled += Disable ? 1 : -1;
    }

    public void OnSetRotateAdjust(ref float Percent)
    {
        m_RotateAdjustPercent += Percent;
    }

    public void OnDisableThrusters(ref bool Disable)
    {
        // Every call made while the counter is above zero stops the forward, reverse and
        // afterburner effects; a call that leaves it at zero or below restores them unless the
        // ship is cloaked.
        m_ThrustDisabled += Disable ? 1 : -1;

        if (m_ThrustDisabled > 0)
        {
            StopThrustingEffects();
            StopReverseThrustingEffects();
            StopAfterburnerEffects();
        }
        else if (!m_Cloaked)
        {
            ResumeThrustingEffectsAfterStatusEffectDeath();
        }
    }

    public void OnSetLockThrustersFactor(ref float Percent)
    {
        m_LockThrustersFactor += Percent;
    }

    public void OnAddTurnSpeed(ref float Amount)
    {
        // Upgrade-style turn bonus, added to the status sum in the turn factor.
        m_RotateAdjustPercentAdd += Amount;
    }

    public void OnAddMaxSpeed(ref float Amount)
    {
        // Upgrade-style speed bonus, summed with m_SpeedAdjustPercent in ClampSpeed.
        m_SpeedAdjustPercentAdd += Amount;
    }

    public void OnAddAfterburnerEnergyCostReduce(ref float Amount)
    {
        m_AfterburnerEnergyCostReduce += Amount;
    }

    public void OnGetCurrentSpeedModifier(ref float Modifier)
    {
        // Writes the factor back through the ref argument; 0.2 and 0.1 give 1.3.
        Modifier = 1.0f + m_SpeedAdjustPercent + m_SpeedAdjustPercentAdd;
    }

    private void OnSetRotate(ref float Rotate)
    {
        m_Rotate = Rotate;
    }

    private void OnSetDesiredRotation(ref float DesiredRotation)
    {
        // Sets both the active flag and the input flag, so the rotation applies in the current
        // fixed step as well.
        m_InputWantsDesiredRotation = m_HasDesiredRotation = true;
        m_DesiredRotation = DesiredRotation;
    }

	private void OnSetDesiredRotateScale(ref float scale)
	{
		// Stays in effect only while desired rotations keep arriving; UpdateMovement resets it
		// otherwise.
		m_DesiredRotateScale = scale;
	}

    private void OnSetThrustDirection(ref Vector2 ThrustDirection)
    {
        // The vector is not normalized here; UpdateThrust multiplies its components by the force,
        // so its length scales the thrust.
        m_InputWantsThrustDirection = m_HasThrustDirection = true;
        m_ThrustDirection = ThrustDirection;
    }

    private void OnFaceThrustDirection()
    {
        // Don't do anything if we don't have a target
        if (!m_HasThrustDirection)
        {
            // Without a thrust direction received in this frame there is no angle to face.
            return;
        }

        // Snaps the Z angle straight to the thrust direction with MoveRotation and keeps X and Y,
        // unless rotation is disabled or locked.
        if (m_RotationDisabled <= 0 && m_LockRotationFactor == 0.0f)
        {
            Vector3 eulerAngles = m_RigidBody.rotation.eulerAngles;
            float desiredRotation = InputHandler.AngleFromDirection(m_ThrustDirection);
            Quaternion newRotation = Quaternion.Euler(eulerAngles.x, eulerAngles.y, desiredRotation);
            m_RigidBody.MoveRotation(newRotation);
        }
    }

    /// <summary>
    /// Handles one thrust message: it applies the afterburner rules, moves current values into last
    /// values, starts or stops effects on state edges, updates the overheat state and charges the
    /// start cost, then updates client animations. Ref arguments are changed in place.
    /// </summary>
    private void OnSetThrust(ref float Thrust, ref bool IsAfterburning)
    {
        if (!m_UseAfterburner)
        {
            IsAfterburning = false;
        }
        if (m_IsSuperThrustingLocked)
        {
            // Super thrust replaces the input with full forward thrust and afterburning.
            Thrust = 1.0f;
            IsAfterburning = true;
        }
        bool hasAfterburner = GetHasAfterburner();
        bool wasThrusting = m_Thrust > 0.0f;
        bool wasThrustingBeforeThat = m_LastThrust > 0.0f;
        bool wasReverseThrusting = m_Thrust < 0.0f;
        bool wasReverseThrustingBeforeThat = m_LastThrust < 0.0f;
        // Afterburning is allowed only if the previous call already thrust forward: a first call
        // of thrust 1 with afterburner gets none, and the next such call gets it.
        if (!hasAfterburner || !wasThrusting)
        {
            IsAfterburning = false;
        }

        //if we were thrusting before, last thrust = tlast...if thrust is being set to be reverse thrusting now, then use the "old" thrust when calculating new thrust...
        if (m_Thrust < 0.0f)
        {
            // Only the value being stored as the previous thrust is scaled: with a modifier of
            // 0.5, a previous -1 is kept as -0.5; with a positive modifier its sign and so the
            // edge checks stay the same.
            m_Thrust *= m_ReverseThrustModifier;
        }

        // The edge flags above were taken before these writes, so they describe the previous two
        // calls, not the new Thrust.
        m_LastThrust = m_Thrust;
        m_Thrust = Thrust;
        m_LastIsAfterburning = m_IsAfterburning;
        m_IsAfterburning = IsAfterburning;

        // A start edge means the previous call was positive and the one before was not, so effects
        // follow one call behind the input.
        if (wasThrusting && !wasThrustingBeforeThat)
        {
            if (!m_Cloaked)
            {
                StartThrustingEffects();
            }
        }
        else if (!wasThrusting && wasThrustingBeforeThat)
        {
            StopThrustingEffects();
        }

        if (wasReverseThrusting && !wasReverseThrustingBeforeThat)
        {
            if (!m_Cloaked)
            {
                StartReverseThrustingEffects();
            }
        }
        else if (!wasReverseThrusting && wasReverseThrustingBeforeThat)
        {
            StopReverseThrustingEffects();
        }

        // Ships without an afterburner skip the energy query and all afterburner effects.
        if (hasAfterburner)
        {
            float currentEnergy = 0.0f;
            // currentEnergy stays 0 if nothing answers, which counts as overheated whenever the
            // overheat level is 0 or more.
            Messenger<EnergyPool.Type, float>.Broadcast(gameObject, "GetCurrentEnergy", ref m_AfterburnerEnergyCostType, ref currentEnergy, true);

            bool lastIsAfterburnerOverheated = m_IsAfterburnerOverheated;
            // Example with levels 100 and 400: energy falls to 90 and the afterburner overheats;
            // at 250 it stays overheated, and it clears only at 400 or more.
            if (currentEnergy <= m_AfterburnerOverheatEnergyLevel && false == m_IsAfterburnerOverheated)
            {
                m_IsAfterburnerOverheated = true;
            }
            else if (currentEnergy >= m_AfterburnerRestoredEnergyLevel && m_IsAfterburnerOverheated)
            {
                m_IsAfterburnerOverheated = false;
            }

            if (m_IsAfterburning)
            {
                // Afterburning has just begun: charge the start cost and play the normal effects,
                // or only the overheated effects if already overheated.
                if (!m_LastIsAfterburning)
                {
                    if (!m_IsAfterburnerOverheated)
                    {
                        if ( !m_IsSuperThrustingLocked )
                        {
                            EnergyPool.AlterEnergyParams alterEnergyParams = new EnergyPool.AlterEnergyParams();
                            alterEnergyParams.EnergyType = m_AfterburnerEnergyCostType;
                            // Example: a cost of 100 with a 0.25 reduction removes 75 energy.
                            alterEnergyParams.EnergyDelta = m_AfterburnerInitialEnergyCost * -1.0f * (1 - m_AfterburnerEnergyCostReduce);
                            alterEnergyParams.Instigator = gameObject;
                            alterEnergyParams.DamageDisplay = string.Empty;
                            alterEnergyParams.ProjectileRef = null;
                            alterEnergyParams.Team = (int)TeamColor.eType.Neutral;
                            alterEnergyParams.IsAOE = false;
                            alterEnergyParams.Destroyed = false;
                            Messenger<EnergyPool.AlterEnergyParams>.Broadcast(gameObject, "AlterEnergy", ref alterEnergyParams, true);
                        }

                        if (!m_Cloaked)
                        {
                           StartAfterburnerEffects();
                        }
                    }
                    else if (!m_Cloaked)
                    {
                        StartAfterburnerOverheatedEffects();
                    }
                }
                else
                {
                    // While afterburning continues, an overheat change swaps the normal effects
                    // for the overheated ones or back.
                    if (m_IsAfterburnerOverheated && !lastIsAfterburnerOverheated)
                    {
                        StopAfterburnerEffects();

                        if (!m_Cloaked)
                        {
                            StartAfterburnerOverheatedEffects();
                        }
                    }
                    else if (!m_IsAfterburnerOverheated && lastIsAfterburnerOverheated)
                    {
                        StopAfterburnerOverheatedEffects();

                        if (!m_Cloaked)
                        {
                            StartAfterburnerEffects();
                        }
                    }
                }
            }
            else if (!m_IsAfterburning && m_LastIsAfterburning)
            {
                // On stopping, the overheat state from the start of this call picks which effects
                // were running.
                if (!lastIsAfterburnerOverheated)
                {
                    StopAfterburnerEffects();
                }
                else
                {
                    StopAfterburnerOverheatedEffects();
                }
            }
        }

        // send animation update messages
        if (!uLink.Network.isServerOrCellServer)
        {
            // The ship's nose is its local X axis, the same axis UpdateThrust pushes along when it
            // has no direction.
            Vector3 dir = transform.right;
            Vector3 vel = rigidbody.velocity.normalized;

            // Above 0.2 is flying forward, below -0.2 is reversing, anything else is idle; a zero
            // velocity normalizes to zero and so counts as idle. Animations change only when a
            // thrust message arrives.
            float dot = Vector3.Dot(dir, vel);

            if (dot > 0.2f)
            {
                if (!m_PlayingFlyAnimation)
                {
                    m_PlayingIdleAnimation = false;
                    m_PlayingFlyAnimation = true;
                    m_PlayingReverseAnimation = false;
                    BroadcastMessage("OnMovementSpeedNormal", SendMessageOptions.DontRequireReceiver);
                }
            }
            else if (dot < -0.2f)
            {
                if (!m_PlayingReverseAnimation)
                {
                    m_PlayingIdleAnimation = false;
                    m_PlayingFlyAnimation = false;
                    m_PlayingReverseAnimation = true;
                    BroadcastMessage("OnMovementSpeedReverse", SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                if (!m_PlayingIdleAnimation)
                {
                    m_PlayingIdleAnimation = true;
                    m_PlayingFlyAnimation = false;
                    m_PlayingReverseAnimation = false;
                    BroadcastMessage("OnMovementSpeedIdle", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        // END send animation update messages
    }

    private void OnKillTrailEffects()
    { 
        TrailEffect.KillTrailEffects(gameObject);
    }

    public float GetThrust()
    {
        return m_Thrust;
    }

    public float GetRotate()
    {
        return m_Rotate;
    }

    public bool GetIsAfterburning()
    {
        return m_IsAfterburning;
    }

    public float GetCurrentMaxSpeed()
    {
        // The live cap, including modifiers and any cooldown still under way.
        return m_CurrentMaxSpeed;
    }

    /// <summary>
    /// Copies speed, rotation, drag and energy settings from another Thruster and makes them the
    /// new originals, so PoolAwake returns to the upgraded values. The live cap adjusts on the next
    /// ClampSpeed.
    /// </summary>
    public void InstallUpgrade(Thruster NewValues)
    {
        if (null != NewValues)
        {
            m_RotatePower = NewValues.m_RotatePower;

            m_MaxNormalSpeed = NewValues.m_MaxNormalSpeed;

            m_MaxAfterburnerSpeed = NewValues.m_MaxAfterburnerSpeed;
            m_MaxSpeedCooldownTime = NewValues.m_MaxSpeedCooldownTime;

            // Drag is only important to the ship, not projectiles.  This will 
            // help minimize null references
            if (null != rigidbody && null != NewValues.rigidbody)
            {
                rigidbody.drag = NewValues.rigidbody.drag;
            }

            // Caches whatever drag the body has now, copied or not.
            m_OriginalDrag = null != rigidbody ? rigidbody.drag : 0;

            m_AfterburnerEnergyPerSecondCost = NewValues.m_AfterburnerEnergyPerSecondCost;
            m_AfterburnerOverheatEnergyLevel = NewValues.m_AfterburnerOverheatEnergyLevel;
            m_AfterburnerRestoredEnergyLevel = NewValues.m_AfterburnerRestoredEnergyLevel;

            // This values are important for being able to reset the ship's thrusters
            m_OriginalMaxNormalSpeed = m_MaxNormalSpeed;
            m_OriginalMaxAfterburnerSpeed = m_MaxAfterburnerSpeed;
            m_OriginalRotatePower = m_RotatePower;

            // Swaps effect assets and restarts any looping effect that was running.
            UpgradeEffects(NewValues);
        }
    }

    public void OnSuperThrust(ref LoadoutVorpalLine FiringLoadout)
    {
        // The lock follows the loadout's firing state; while it holds, the afterburner cap is the
        // loadout's temporary speed.
        m_IsSuperThrustingLocked = FiringLoadout.GetIsFiring();
        if (m_IsSuperThrustingLocked)
        {
            m_MaxAfterburnerSpeed = FiringLoadout.m_TempMaxSpeed;
        }
        else
        {
            // Release restores the original afterburner cap; a temporary speed at or below normal
            // speed leaves the ship with no afterburner while locked.
            m_MaxAfterburnerSpeed = m_OriginalMaxAfterburnerSpeed;
        }
    }

    public void OnIsSuperThrusting( ref bool isSuperThrusting )
    {
        // Answers the query by writing into the ref argument.
        isSuperThrusting = m_IsSuperThrustingLocked;
    }

    protected float CalculateRequiredThrustPower(float MaxSpeed)
    {
        // Inverse of CalculateMaxSpeedFromThrustPower. Example: speed 80, mass 1, drag 1, step
        // 0.02 gives 80 / 0.98 ≈ 81.63, which the other formula maps back to 80. A drag of 0 makes
        // the divisor infinite and the power 0.
        return (MaxSpeed * rigidbody.mass) / ((1.0f / rigidbody.drag) - Time.fixedDeltaTime);
    }

    /// <summary>
    /// Example: power 81.63, drag 1, mass 1, step 0.02 gives 81.63 - 1.63 = 80.
    /// </summary>
    protected float CalculateMaxSpeedFromThrustPower(float ThrustPower)
    {
        return ((ThrustPower / rigidbody.drag) - Time.fixedDeltaTime * ThrustPower) / rigidbody.mass;
    }

    private bool GetHasAfterburner()
    {
        // Strictly greater: equal speeds mean no afterburner.
        return m_MaxAfterburnerSpeed > m_MaxNormalSpeed;
    }

    private void UpdateMovement()
    {
        // FixedUpdate can run zero or several times per frame, so the input latches refresh only
        // on the first step of a new frame.
        if (m_LastRenderFrame != Time.frameCount)
        {
            m_LastRenderFrame = Time.frameCount;
            m_HasDesiredRotation = m_InputWantsDesiredRotation;
            m_HasThrustDirection = m_InputWantsThrustDirection;

            if (!m_HasDesiredRotation)
            {
                m_DesiredRotateScale = 1.0f;//reset it to 1 everytime we go back to regular btn control. do not wan't auto turn back to ship moving direction
            }
        }

        if (Time.realtimeSinceStartup - m_LastDebugTime > 0.5f)
        {
            m_LastDebugTime = Time.realtimeSinceStartup;
        }

        UpdateThrust();
        UpdateRotation();
    }

    private void UpdateThrust()
    {
        // No force is applied while thrusters are disabled or the cap is 0 or less.
        if (m_ThrustDisabled <= 0 && m_CurrentMaxSpeed > 0.0f)
        {
            if (m_LockThrustersFactor != 0.0f)
            {
                // The lock factor overwrites the stored thrust and keeps doing so each step while
                // it is nonzero.
                m_Thrust = m_LockThrustersFactor;
            }

            float requiredThrustPower = CalculateRequiredThrustPower(m_CurrentMaxSpeed);
            // Thrust 1 gives the force whose terminal speed is the current cap, so raising the cap
            // with afterburner raises the force too.
            float thrustForce = m_Thrust * requiredThrustPower;

            if (m_IsAfterburning && !m_IsAfterburnerOverheated && m_LockThrustersFactor == 0.0f && !m_IsSuperThrustingLocked )
            {
                EnergyPool.AlterEnergyParams alterEnergyParams = new EnergyPool.AlterEnergyParams();
                alterEnergyParams.EnergyType = m_AfterburnerEnergyCostType;
                // Inside FixedUpdate, Time.deltaTime equals the fixed step, so 35 per second at
                // 0.02 seconds removes 0.7 per step.
                alterEnergyParams.EnergyDelta = -m_AfterburnerEnergyPerSecondCost * (1 - m_AfterburnerEnergyCostReduce) * Time.deltaTime;
                alterEnergyParams.Instigator = gameObject;
                alterEnergyParams.DamageDisplay = string.Empty;
                alterEnergyParams.ProjectileRef = null;
                alterEnergyParams.Team = (int)TeamColor.eType.Neutral;
                alterEnergyParams.IsAOE = false;
                alterEnergyParams.Destroyed = false;
                Messenger<EnergyPool.AlterEnergyParams>.Broadcast(gameObject, "AlterEnergy", ref alterEnergyParams, true);
            }

            if (!m_HasThrustDirection)
            {
                // With no direction, the force pushes along the ship's local X axis, so a negative
                // thrust pushes it backwards.
                m_RigidBody.AddRelativeForce(thrustForce, 0, 0, ForceMode.Force);
            }
            else
            {
                // With a direction, the force is in world X and Y, whatever the ship's facing, and
                // the direction input is then consumed.
                Vector3 relativeForce = new Vector3(m_ThrustDirection.x * thrustForce, m_ThrustDirection.y * thrustForce, 0);
                m_RigidBody.AddForce(relativeForce, ForceMode.Force);
                m_InputWantsThrustDirection = false;
            }
        }
    }

    // Rotation runs in FixedUpdate since it uses physics
    private void UpdateRotation()
    {
        // Normalized turn value handed to banking; it stays 0 when rotation is disabled.
        float rotateAlpha = 0;

        // Z is the only axis we're allowed to rotate in
        if (m_RotationDisabled <= 0)
        {
            var rotation = m_RigidBody.rotation;
            Vector3 currentEuler = rotation.eulerAngles;        
            float currentAngle = currentEuler.z;
            // Example: +0.3 from status effects and -0.05 from upgrades give a factor of 1.25.
            float rotateAdjust = 1.0f + m_RotateAdjustPercent + m_RotateAdjustPercentAdd;
            if (rotateAdjust > float.Epsilon)
            {
                rotateAlpha =  m_Rotate;
            }

            if (m_LockRotationFactor == 0.0f && m_HasDesiredRotation)
            {
                if (rotateAdjust > float.Epsilon)
                {
                    // Wraps the difference into -180..180: current 350 and desired 10 give 340,
                    // which becomes -20.
                    float rot = currentAngle - m_DesiredRotation;

                    if (rot > 180.0f)
                    {
                        rot -= 360.0f;
                    }
                    else if (rot < -180.0f)
                    {
                        rot += 360.0f;
                    }

                    // Maps the error to -1..1 for banking only: -20 gives -0.8, and anything
                    // beyond 25 degrees saturates.
                    rotateAlpha = Mathf.Clamp(rot, -25.0f, 25.0f)/25.0f;
					
					// Example: scale 1, auto-rotate time 0.2 and factor 1.25 give 0.16 seconds.
					float maxTime = m_DesiredRotateScale * m_AutoRotateTime / rotateAdjust;
                    float rotZ = Mathf.SmoothDampAngle(currentAngle, m_DesiredRotation, ref m_AutoRotateVelocity, maxTime, float.MaxValue, Time.fixedDeltaTime);
                    m_RigidBody.MoveRotation(Quaternion.Euler(currentEuler.x, currentEuler.y, rotZ));
                }
                // The desired rotation counts as consumed even when the turn factor blocks the
                // turn.
                m_InputWantsDesiredRotation = false;
            }
            else
            {
                if(m_LockRotationFactor != 0.0f)
                {
                    // The lock factor becomes the turn input and also replaces the stored
                    // m_Rotate.
                    rotateAlpha = m_Rotate = m_LockRotationFactor;
                }

                if (rotateAdjust > float.Epsilon)
                {
                    if( m_IsPlayer )
                    {
                        float maxTime = m_AutoRotateTime / rotateAdjust;
                        // Aims 90 degrees per unit of input ahead of the current angle, negative
                        // input turning toward higher angles; the target moves each step, so the
                        // ship keeps turning while input is held.
                        float destRot = currentAngle + (m_Rotate * -90.0f);
                        float rotZ = Mathf.SmoothDampAngle(currentAngle, destRot, ref m_AutoRotateVelocity, maxTime, float.MaxValue, Time.fixedDeltaTime);
                        m_RigidBody.MoveRotation(Quaternion.Euler(currentEuler.x, currentEuler.y, rotZ));
                    }
                    else
                    {
                        // In FixedUpdate the time ratio is the fixed step over 0.02, so it is 1 at
                        // 50 steps per second; input 1 with power 2300 and factor 1 gives -2300.
                        float torqueZ = -m_Rotate * m_RotatePower * rotateAdjust * (Time.deltaTime / 0.02f);
                        m_RigidBody.AddTorque(0, 0, torqueZ, ForceMode.Acceleration);
                    }
                }
            }
        }    

        // Move the Thruster "bank" animations, on the client only
        if (!uLink.Network.isServerOrCellServer && m_ShouldBank && null != m_MainRenderer && m_MainRenderer.isVisible)
        {
            // Banking is visual only: it runs on clients and only while the main renderer is
            // visible.
            UpdateBankingOld(rotateAlpha);
        }
    }

    private void ClampSpeed()
    {
        // Checked here because this update is always ticking, input or not, so the
        // max speed still gradually clamps, but only while active
        if (m_IsAfterburning && !m_IsAfterburnerOverheated)
        {
            // Afterburning that is not overheated targets the afterburner speed; overheated
            // afterburning falls through to the normal branch.
            float maxSpeed = m_MaxAfterburnerSpeed * (1 + m_SpeedAdjustPercent + m_SpeedAdjustPercentAdd);
            if (m_CurrentMaxSpeed > maxSpeed)
            {
                // Example: a drop from 130 to 80 at rate 100 with 0.02-second steps removes 2 per
                // step and ends after 25 steps, half a second.
                m_CurrentMaxSpeed -= (m_MaxSpeedCooldownRate * Time.deltaTime);
                if (m_CurrentMaxSpeed < maxSpeed)
                {
                    m_CurrentMaxSpeed = maxSpeed;
                }
            }
            else
            {
                m_CurrentMaxSpeed = maxSpeed;
            }
        }
        else
        {
            float maxSpeed =  m_MaxNormalSpeed * (1 + m_SpeedAdjustPercent + m_SpeedAdjustPercentAdd);
            if (m_Thrust < 0.0f)
            {
                // Reverse thrust lowers the target; with a modifier of 0.5 a normal cap of 80
                // becomes 40 and the cap cools down to it.
                maxSpeed *= m_ReverseThrustModifier;
            }
            if (m_CurrentMaxSpeed > maxSpeed)
            {
                m_CurrentMaxSpeed -= (m_MaxSpeedCooldownRate * Time.deltaTime);
                if (m_CurrentMaxSpeed < maxSpeed)
                {
                    m_CurrentMaxSpeed = maxSpeed;
                }
            }
            else
            {
                m_CurrentMaxSpeed = maxSpeed;
            }
        }

        // Clamp the speed
        float currentSpeedSq = m_CurrentMaxSpeed * m_CurrentMaxSpeed;

        // Only the magnitude is clamped, so direction is kept; kinematic bodies are left alone.
        if (!m_RigidBody.isKinematic)
        {
            if (m_RigidBody.velocity.sqrMagnitude > currentSpeedSq)
            {
                m_RigidBody.velocity = m_RigidBody.velocity.normalized * m_CurrentMaxSpeed;
            }
        }   
    }

    /// <summary>
    /// The looping trail starts on every call, but the start one-shot plays only when the group's
    /// timer has elapsed; with thrusters disabled nothing starts.
    /// </summary>
    private void StartThrustingEffects()
    {
        if (m_ThrustDisabled <= 0)
        {
            if (m_ThrusterStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_ThrusterStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_ThrusterStartEffect);
            }
            m_ThrusterEffectInstance = BasicEffect.PlayEffect(gameObject, m_ThrusterEffect);
        }
    }

    /// <summary>
    /// Start and stop share one timer, so a stop within the throttle time of a start skips its
    /// one-shot while the trail still stops.
    /// </summary>
    private void StopThrustingEffects()
    {
        if (m_ThrusterStartStopEffectSpazTimer.GetIsElapsed())
        {
            m_ThrusterStartStopEffectSpazTimer.Reset();
            BasicEffect.PlayEffect(gameObject, m_ThrusterStopEffect);
        }

        BasicEffect.StopEffect(ref m_ThrusterEffectInstance);
    }

    private void StartReverseThrustingEffects()
    {
        if (m_ThrustDisabled <= 0)
        {
            if (m_ReverseThrusterStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_ReverseThrusterStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_ReverseThrusterStartEffect);
            }
            m_ReverseThrusterEffectInstance = BasicEffect.PlayEffect(gameObject, m_ReverseThrusterEffect);
        }
    }

    private void StopReverseThrustingEffects()
    {
        if (m_ReverseThrusterStartStopEffectSpazTimer.GetIsElapsed())
        {
            m_ReverseThrusterStartStopEffectSpazTimer.Reset();
            BasicEffect.PlayEffect(gameObject, m_ReverseThrusterStopEffect);
        }

        BasicEffect.StopEffect(ref m_ReverseThrusterEffectInstance);
    }

    /// <summary>
    /// Other components on the ship are told through AfterburnersToggled that the afterburner is
    /// on.
    /// </summary>
    private void StartAfterburnerEffects()
    {
        if (m_ThrustDisabled <= 0 && m_UseAfterburner)
        {
            if (m_AfterburnerStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_AfterburnerStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_AfterburnerStartEffect);
            }
            m_AfterburnerEffectInstance = BasicEffect.PlayEffect(gameObject, m_AfterburnerEffect);

            bool afterburnerOn = true;
            Messenger<bool>.Broadcast(gameObject, "AfterburnersToggled", ref afterburnerOn);
        }
    }

    /// <summary>
    /// Also broadcasts AfterburnersToggled with false, even when no afterburner effect was playing.
    /// </summary>
    private void StopAfterburnerEffects()
    {
        if (m_UseAfterburner)
        {
            if (m_AfterburnerStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_AfterburnerStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_AfterburnerStopEffect);
            }

            BasicEffect.StopEffect(ref m_AfterburnerEffectInstance);

            bool afterburnerOn = false;
            Messenger<bool>.Broadcast(gameObject, "AfterburnersToggled", ref afterburnerOn);
        }
    }

    /// <summary>
    /// Overheated effects send no AfterburnersToggled message, and thruster disabling does not
    /// block them.
    /// </summary>
    private void StartAfterburnerOverheatedEffects()
    {
        if (m_UseAfterburner)
        {
            if (m_AfterburnerOverheatedStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_AfterburnerOverheatedStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_AfterburnerOverheatedStartEffect);
            }
            m_AfterburnerOverheatedEffectInstance = BasicEffect.PlayEffect(gameObject, m_AfterburnerOverheatedEffect);
        }
    }

    private void StopAfterburnerOverheatedEffects()
    {
        if (m_UseAfterburner)
        {
            if (m_AfterburnerOverheatedStartStopEffectSpazTimer.GetIsElapsed())
            {
                m_AfterburnerOverheatedStartStopEffectSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_AfterburnerOverheatedStopEffect);
            }

            BasicEffect.StopEffect(ref m_AfterburnerOverheatedEffectInstance);
        }
    }

    /// <summary>
    /// Null slots in the upgrade keep the current assets. A looping asset is swapped by stopping
    /// the old trail, which may play its stop one-shot, then restarting with the new asset only if
    /// one was playing.
    /// </summary>
    private void UpgradeEffects(Thruster NewValues)
    {
        if (null != NewValues.m_ThrusterStartEffect)
        {
            m_ThrusterStartEffect = NewValues.m_ThrusterStartEffect;
        }
        if (null != NewValues.m_ThrusterStopEffect)
        {
            m_ThrusterStopEffect = NewValues.m_ThrusterStopEffect;
        }
        if (null != NewValues.m_ThrusterEffect)
        {
            bool wasPlaying = null != m_ThrusterEffectInstance;
            StopThrustingEffects();
            m_ThrusterEffect = NewValues.m_ThrusterEffect;
            if (wasPlaying)
            {
                StartThrustingEffects();
            }
        }

        if (null != NewValues.m_ReverseThrusterStartEffect)
        {
            m_ReverseThrusterStartEffect = NewValues.m_ReverseThrusterStartEffect;
        }
        if (null != NewValues.m_ReverseThrusterStopEffect)
        {
            m_ReverseThrusterStopEffect = NewValues.m_ReverseThrusterStopEffect;
        }
        if (null != NewValues.m_ReverseThrusterEffect)
        {
            bool wasPlaying = null != m_ReverseThrusterEffectInstance;
            StopReverseThrustingEffects();
            m_ReverseThrusterEffect = NewValues.m_ReverseThrusterEffect;
            if (wasPlaying)
            {
                StartReverseThrustingEffects();
            }
        }

        // Afterburner assets are taken only when this ship uses an afterburner, whatever the
        // upgrade's own setting.
        if (m_UseAfterburner)
        {
            if (null != NewValues.m_AfterburnerStartEffect)
            {
                m_AfterburnerStartEffect = NewValues.m_AfterburnerStartEffect;
            }
            if (null != NewValues.m_AfterburnerStopEffect)
            {
                m_AfterburnerStopEffect = NewValues.m_AfterburnerStopEffect;
            }
            if (null != NewValues.m_AfterburnerEffect)
            {
                bool wasPlaying = null != m_AfterburnerEffectInstance;
                StopAfterburnerEffects();
                m_AfterburnerEffect = NewValues.m_AfterburnerEffect;
                if (wasPlaying)
                {
                    StartAfterburnerEffects();
                }
            }

            if (null != NewValues.m_AfterburnerOverheatedStartEffect)
            {
                m_AfterburnerOverheatedStartEffect = NewValues.m_AfterburnerOverheatedStartEffect;
            }
            if (null != NewValues.m_AfterburnerOverheatedStopEffect)
            {
                m_AfterburnerOverheatedStopEffect = NewValues.m_AfterburnerOverheatedStopEffect;
            }
            if (null != NewValues.m_AfterburnerOverheatedEffect)
            {
                bool wasPlaying = null != m_AfterburnerOverheatedEffectInstance;
                StopAfterburnerOverheatedEffects();
                m_AfterburnerOverheatedEffect = NewValues.m_AfterburnerOverheatedEffect;
                if (wasPlaying)
                {
                    StartAfterburnerOverheatedEffects();
                }
            }
        }
    }

    private void UpdateBankingOld(float rotate)
    {
        if (m_ShouldBank)
        {
            // Negated up is the reference: when the ship is not rolled, right crossed with world Z
            // equals it exactly.
            Vector3 upVec = -m_RigidBody.transform.up;
            Vector3 rightVec = m_RigidBody.transform.right;
            Vector3 fwdVec = m_RigidBody.transform.forward; // Need to actually look at rotation, not velocity.  When going backwards you can still rotate to bank properly.
            Vector3 zVec = new Vector3(0, 0, 1);

            //CalcPitch
            Vector3 pitchVector = upVec;
            pitchVector = Vector3.Cross(rightVec, zVec);//get the cross of up and right

            // The angle between the unrolled and actual down vectors is the current roll about the
            // local X axis, in degrees.
            float upDotUp = Vector3.Dot(pitchVector, upVec);//this is pitch angle

            float minVal = Mathf.Clamp(upDotUp, -1.0f, 1.0f);

            float pitchAngle = Mathf.Acos(minVal) / Mathf.PI * 180.0f;

            Vector3 pitchCross = Vector3.Cross(pitchVector, upVec);
            // Acos loses the sign; the cross product's side of the right axis restores it.
            if (Vector3.Dot(pitchCross, rightVec) < 0.0f)
            {
                pitchAngle = -pitchAngle;
            }

            // Example: rotate 1 and a 45-degree maximum give -45; moving backwards flips it to 45.
            float rollAngle = -rotate * m_MaxBankAngle; //If going backwards, flip the roll
            if( Vector3.Dot(m_RigidBody.velocity,rightVec) < 0.0f )
            {
                rollAngle = -rollAngle;
            }

            // The roll error is clamped to plus or minus m_BankAngleSpeed before scaling: an error
            // of -45 with speed 1 and power 1000 gives a torque of -1000.
            float roll = Mathf.Clamp(rollAngle - pitchAngle, -m_BankAngleSpeed, m_BankAngleSpeed);
            
            float force = roll * m_BankPower;
            m_RigidBody.AddRelativeTorque(force, 0, 0, ForceMode.Acceleration);

            //Now calculate how far off the ship is from the up axis and rotate back towards it
            float minFwdVal = Mathf.Clamp(Vector3.Dot(zVec, fwdVec), -1.0f, 1.0f);

            // The angle between world Z and the local forward axis measures how far the ship has
            // pitched out of the play plane.
            float pitchFwdAngle = Mathf.Acos(minFwdVal) / Mathf.PI * 180.0f;

            pitchCross = Vector3.Cross( fwdVec, zVec );

            if ( Vector3.Dot( pitchCross, upVec ) > 0.0f )
            {
                pitchFwdAngle = -pitchFwdAngle;
            }

            float pitch = m_BankAngleSpeed * 2; 
            // The corrective torque about local Y is clamped to twice the bank speed times the
            // bank power.
            float pitchForce = Mathf.Clamp(pitchFwdAngle, -pitch, pitch) * m_BankPower;
            m_RigidBody.AddRelativeTorque(0, pitchForce, 0, ForceMode.Acceleration);

            // START: Update the right/left banking animation
            if (m_NextBankUpdate == float.MaxValue)
            {
                // A new turn beyond 0.1, or a return to near zero, schedules the animation message
                // 0.1 seconds later; while one is pending, new changes are not scheduled.
                if (Mathf.Abs(rotate) > 0.1f)
                {
                    if (rotate != m_LastRotateAnim)
                    {
                        // Both roll signs schedule the same delay.
                        if (pitchAngle > -0.0f)
                        {
                            m_NextBankUpdate = Time.time + 0.1f;
                        }
                        else if (pitchAngle < 0.0f)
                        {
                            m_NextBankUpdate = Time.time + 0.1f;
                        }
                        m_LastRotateAnim = rotate;
                    }
                }
                else
                {
                    if (m_LastRotateAnim != 0)
                    {
                        m_LastRotateAnim = 0;
                        rotate = 0;
                        m_NextBankUpdate = Time.time + 0.1f;
                    }
                }
            }

            // The message goes out in the first call after the delay, carrying that call's rotate
            // value, and clears the pending time.
            if (m_NextBankUpdate - Time.time < 0.0f)
            {
                BroadcastMessage("OnMovementTurning", rotate, SendMessageOptions.DontRequireReceiver);
                m_NextBankUpdate = float.MaxValue;
            }
            // END: Update the right/left banking animation
        }
    }
}
