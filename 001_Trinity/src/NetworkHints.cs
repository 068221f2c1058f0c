/*
 * Keeps a networked rigidbody object in step between server and clients over uLink. The server
 * decides for each player whether the object is in scope and whether it is near, then streams
 * position, velocity, rotation and angular velocity as flag-masked bit streams, and streams
 * energy, mana and scrap pool data separately. Start schedules CheckScope and CheckSerialize on
 * the server; CheckScope records a ScopeStatus per player, and CheckSerialize reads those records
 * to choose near and far recipients for SO and SL messages, while the owning client sends its own
 * state up with CU from LateUpdate. Incoming frames pass through SerializeLocation into
 * ApplyServerFrame, which extrapolates with SimulateForward and snaps large gaps, after which
 * FixedUpdate's ApplyCorrection eases the body toward the prediction; on the server the same path
 * feeds the speed check, which counts triggers, flags suspects and requests kicks or bans.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;
using Network = uLink.Network;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkStatus = uLink.NetworkStatus;
using NetworkView = uLink.NetworkView;
using NetworkViewID = uLink.NetworkViewID;
using RPCMode = uLink.RPCMode;

/// <summary>
/// Depends on the object's Rigidbody: FixedUpdate, LateUpdate and SerializeLocation all return at
/// once when Awake found none, so without a body no location is sent, received or corrected.
/// </summary>
public class NetworkHints : uLink.MonoBehaviour
{
    /// <summary>
    /// Bit values OR'd into the flags byte that travels beside each SL or CU stream. The reader
    /// uses the same bits to know which fields follow, always in the order position, velocity,
    /// rotation, angular velocity. SerializeLocation sets no Thrusters bit.
    /// </summary>
    public enum StreamMask
    {
        Position = 1,
        Velocity = 2,
        Rotation = 4,
        AngularVelocity = 8,
        Thrusters = 16,
    }

    /// <summary>
    /// Flags byte for SO messages. Fields follow in the order SerializeOther visits them (energy,
    /// mana, scrap), which is not the bit order, so readers and writers must keep that visiting
    /// order matched.
    /// </summary>
    public enum StreamMaskOther
    {
        EnergyPool = 1,
        ScrapPool = 2,
        ManaPool = 4,
    }

    /// <summary>
    /// Read by CheckScope. NORMAL applies the distance, team and death rules; ALWAYS_IN_SCOPE keeps
    /// the object in scope for enemy-team players at any distance unless cloaked; ALWAYS_NEAR does
    /// the same and also forces the near flag, so those players get every update.
    /// </summary>
    public enum ScopeCheckTypes
    {
        NORMAL,
        ALWAYS_IN_SCOPE,
        ALWAYS_NEAR,
    }

    [System.Serializable]
    public class NetInputFrame
    {
        public Vector3 Position = Vector3.zero;
        public Vector3 Velocity = Vector3.zero;
        public Vector3 AngularVelocity = Vector3.zero;
        public Quaternion Rotation = Quaternion.identity;
        public double NetworkTime;

        /// <summary>
        /// Field-by-field copy into an existing instance. Used where other references (the
        /// m_LastSentFrame slots, m_LastServerFrame) must keep pointing at the same object instead
        /// of being replaced.
        /// </summary>
        public void CopyFrom(NetInputFrame other)
        {
            Position = other.Position;
            Velocity = other.Velocity;
            AngularVelocity = other.AngularVelocity;
            Rotation = other.Rotation;
            NetworkTime = other.NetworkTime;
        }
    }

    [System.Serializable]
    public class SpeedHackVars
    {
        public Vector3 CheckPosition;
        public double CheckTime;
        public bool NeedReset = true;

        public float PositionDelta;
        public float LargestVelocitySqrd;
        public float MaxSpeed;

        /// <summary>
        /// RecentMaxSpeed is a three-slot ring keyed by whole seconds of real time; each slot holds
        /// the highest thruster max speed reported during one of those seconds.
        /// </summary>
        protected int LastMaxSpeedUpdate;
        protected int MaxSpeedCurIndex;
        protected float[] RecentMaxSpeed = new float[3];

        /// <summary>
        /// Keeps MaxSpeed as the peak over roughly the last three seconds, so a speed boost that
        /// has just ended still counts. Example: readings of 50 in second 10, 80 in second 11 and
        /// 50 in second 12 keep MaxSpeed at 80 through second 13, and the 80 only drops out when
        /// second 14 reuses its slot.
        /// </summary>
        public void UpdateMaxSpeed(float curMaxSpeed)
        {
            // The index moves one slot per call that sees a new whole-second value, not one per
            // elapsed second, so after a gap of several seconds without calls the other two slots
            // still hold their older peaks.
            if ((int)Time.realtimeSinceStartup != LastMaxSpeedUpdate)
            {
                LastMaxSpeedUpdate = (int)Time.realtimeSinceStartup;
                MaxSpeedCurIndex = (MaxSpeedCurIndex + 1) % RecentMaxSpeed.Length;
                // The slot is zeroed before use so it records only the current second's readings.
                RecentMaxSpeed[MaxSpeedCurIndex] = 0f;
            }

            if (curMaxSpeed > RecentMaxSpeed[MaxSpeedCurIndex])
            {
                RecentMaxSpeed[MaxSpeedCurIndex] = curMaxSpeed;
            }

            // Peak across all three slots, including any slot not yet written, which holds zero.
            MaxSpeed = Mathf.Max(RecentMaxSpeed);
        }
    }

    /// <summary>
    /// Indexes m_LastSentFrame, so near, far, position-only and client streams each keep their own
    /// baseline of what was last sent. NUM_SEND_FRAMES serves only as the array length.
    /// </summary>
    protected enum SendFrame
    {
        Near,
        Far,
        PositionOnly,
        Client,
        NUM_SEND_FRAMES,
    }

    private const bool m_TypeSafeBitStreams = false;
    /// <summary>
    /// Accumulated SpeedHackTriggers above this count escalate in CheckForSpeedHack; a value of
    /// zero or less turns escalation off and every trigger then only feeds the local suspect
    /// counter.
    /// </summary>
    public static int m_AllowedTriggersBeforeBan = 100;
    /// <summary>
    /// 10080 minutes, that is seven days, passed by reference with the ban request.
    /// </summary>
    public static int m_SpeedHackBanDurationMinutes = 7 * 24 * 60;
    /// <summary>
    /// Upper bound on the triggers one failed check window can add.
    /// </summary>
    public static int m_SpeedHackMaxTriggerDelta = 75;
    /// <summary>
    /// Compared against SpeedHackBans after it has been incremented: with 1 and 2, the first
    /// escalation only logs a warning, the second requests a disconnect, and the third and later
    /// request a ban.
    /// </summary>
    public static int m_SpeedHackBansBeforeKick = 1;
    public static int m_SpeedHackBansBeforeBan = 2;

    /// <summary>
    /// Locally counted triggers above 5 flag the object as a suspect; while flagged, each 5 seconds
    /// of game time removes one trigger until the count reaches zero and the flag clears.
    /// </summary>
    private const int m_AllowedTriggersBeforeSuspect = 5;
    private const float m_SuspectTimerReset = 5f;

    private const float c_SpeedHackCheckPeriod = 1f;
    /// <summary>
    /// A window only fails when speed exceeds the recent max thruster speed times 1.05, for example
    /// 52.5 against a max of 50.
    /// </summary>
    private const float c_SpeedHackCheckFudgeFactor = 1.05f; // allow 5% tolerance before consider someone a cheater
    public static bool m_DevsTriggerSpeedHacks = false; // for testing purposes
    /// <summary>
    /// Also pushes the start of the next speed check this far into the future in OnWarped.
    /// </summary>
    public static double c_WarpPositionCheckBuffer = 2.0; // the amount of seconds we allow the warp check to be active

    /// <summary>
    /// Skip flags stop SerializeLocation from sending and ApplyCorrection and ApplyServerFrame from
    /// applying the matching values.
    /// </summary>
    public bool m_SkipPosition;
    public bool m_SkipRotation;

    public bool m_GenericSpawn;
    /// <summary>
    /// Passed by reference with the ClientSpawnObject broadcast in RebuildView.
    /// </summary>
    public bool m_IsPersistentObject;

    /// <summary>
    /// Suspect state: the flag is mirrored to clients by SSCtr, the trigger count is only raised on
    /// the server, and the timer drives the decay in UpdateSuspectSpeedHack.
    /// </summary>
    private bool m_SuspectSpeedHack;
    private int m_LocalSpeedhackTriggers;
    private float m_SuspectTimer;

    /// <summary>
    /// How CheckScope treats this object; see ScopeCheckTypes.
    /// </summary>
    public ScopeCheckTypes m_ScopeCheck;

    /// <summary>
    /// Last flags byte handled by SerializeLocation, stored on both send and receive.
    /// </summary>
    protected int m_StreamFlags;

    /// <summary>
    /// Components cached in Awake; any of them may be null, and every user checks before calling.
    /// </summary>
    protected EnergyPool m_EnergyPool;
    protected EnergyPool m_ManaPool;
    protected ScrapPool m_ScrapPool;
    protected Thruster m_Thruster;
    protected Rigidbody m_RigidBody;

    /// <summary>
    /// Stays -1 until RebuildView learns the prefab index from a GetPrefabIndex listener.
    /// </summary>
    protected int m_PrefabIndex = -1;
    /// <summary>
    /// Buffer filled by SetupCurrentInputFrame and emptied by ClearInputFrames.
    /// </summary>
    protected ArrayList m_ClientInputList = new ArrayList();

    /// <summary>
    /// Latest authoritative frame accepted by ApplyServerFrame. ApplyCorrection extrapolates from
    /// it every physics step, and ChangeScopeVisiblity restores its position and velocity when the
    /// object comes back into scope.
    /// </summary>
    protected NetInputFrame m_LastServerFrame = new NetInputFrame();
    /// <summary>
    /// Scratch frames for ApplyCorrection and ApplyServerFrame: where the server frame should be
    /// now, and where the body actually is.
    /// </summary>
    protected NetInputFrame m_PredictedServerFrame = new NetInputFrame();
    protected NetInputFrame m_OurFrame = new NetInputFrame();
    /// <summary>
    /// One baseline per SendFrame; the instances are created in Awake, and SerializeLocation both
    /// compares against them and updates them.
    /// </summary>
    protected NetInputFrame[] m_LastSentFrame = new NetInputFrame[(int)SendFrame.NUM_SEND_FRAMES];
    /// <summary>
    /// Starts at float.MinValue so the first LateUpdate on the owning client sends a reliable,
    /// exact update.
    /// </summary>
    protected float m_NextSendTime = float.MinValue; // how often we send for local client

    /// <summary>
    /// m_NeverCorrect is set while following another object; m_DoCorrection turns true on the first
    /// accepted server frame and stays true; m_IsLocalClient marks the owning client's copy, which
    /// sends instead of correcting.
    /// </summary>
    protected bool m_NeverCorrect;
    protected bool m_DoCorrection;
    protected bool m_IsLocalClient;

    /// <summary>
    /// Gaps larger than 220 units are snapped instead of blended in ApplyServerFrame; the same
    /// distance is the tolerance of the post-warp position check.
    /// </summary>
    protected float m_PositionWarpDistance = 220.0f;
    /// <summary>
    /// Set once RebuildView registers the view; it blocks a second registration and tells OnDestroy
    /// to send ClientDestroyObject.
    /// </summary>
    protected NetworkViewID m_RegisteredViewID = NetworkViewID.unassigned;

    /// <summary>
    /// With the default 9, the counter cycles 0 to 9, so every tenth CheckSerialize call is a far
    /// update; calls 10, 20, 30 and so on.
    /// </summary>
    protected int m_FarSerializeCounter;
    public int m_NetworkTimesToDoFarUpdate = 9;

    /// <summary>
    /// Same cycle for the reliable, exact near update; with both limits equal, far and reliable
    /// near updates land on the same calls.
    /// </summary>
    protected int m_ReliableSerializeCounter;
    protected int m_NetworkTimesToDoReliableUpdate = 9;

    public float FullScaleTime = 0.2f;
    public float ZeroScaleTime = 1.2f;
    public bool m_PredictMovementValues = true;

    /// <summary>
    /// When set, clients read a team id from the instantiate data, and this branch takes precedence
    /// over useInitialPlayerData there.
    /// </summary>
    public bool useInitialSpawnableData = true;

    private class ScopeStatus
    {
        public bool InScope = true;
        public bool WithinScopeDistance = true;

        /// <summary>
        /// Plain value comparison used by CheckScope; it does not override object.Equals, and the
        /// dictionary is keyed by int anyway.
        /// </summary>
        public bool Equals(ScopeStatus b)
        {
            return (InScope == b.InScope && WithinScopeDistance == b.WithinScopeDistance);
        }
    }

    /// <summary>
    /// Compared against squared distances, so the scope radius is 400 units.
    /// </summary>
    private const float m_ScopeDistance = 160000f;
    private PlayerNode m_PlayerNode;
    private Spawnable m_Spawnable;
    /// <summary>
    /// -2 until a GetTeam listener on the server or the instantiate data on a client supplies the
    /// team.
    /// </summary>
    private int m_Team = -2;
    /// <summary>
    /// Client-side scope flag set by SS; while false, ApplyServerFrame and FixedUpdate apply no
    /// corrections.
    /// </summary>
    private bool m_InScope = true;
    /// <summary>
    /// Always-visible setting, looked up once by ChangeScopeVisiblity and cached.
    /// </summary>
    private bool m_AlwaysVisible;
    private bool m_CheckedVisible;
    /// <summary>
    /// Keyed by NetworkPlayer.GetHashCode; an entry is added only when a player's status first
    /// differs or is first seen in CheckScope.
    /// </summary>
    private Dictionary<int, ScopeStatus> m_ScopedPlayers = new Dictionary<int, ScopeStatus>();

    /// <summary>
    /// Used by ApplyCorrection to measure heading change once per rendered frame.
    /// </summary>
    private int m_LastRenderedFrame;
    private float m_LastRotValue;

    private bool m_IsEnabled;
    private bool m_IsDeveloper;
    private SpeedHackVars m_SpeedHack = new SpeedHackVars();
    /// <summary>
    /// Warp state recorded by OnWarped and consumed by the position check in ApplyServerFrame.
    /// </summary>
    private Vector3 m_LastWarpPosition = Vector3.zero;
    private float m_LastWarpDistance;
    private double m_LastWarpTime;
    private bool m_LastWarpQueued;
    private bool m_NeedWarpCheck;

    /// <summary>
    /// Live target object set through UT; without swivel mode, rotation is steered toward it
    /// instead of taken from the server.
    /// </summary>
    private GameObject m_LiveTarget;
    private bool m_SwivelMode;

    /// <summary>
    /// Marks a player ship. It selects the player send rate in Start, the login-data branch on
    /// instantiate and the same-team nearness rule in CheckScope, and it is the answer given to
    /// GetIsPlayer.
    /// </summary>
    public bool useInitialPlayerData = false;
    /// <summary>
    /// Position is serialized in full 3D when set, otherwise through the 2D helpers.
    /// </summary>
    public bool m_Has3DPosition;

    public class MovementStruct
    {
        public Vector3 Position = Vector3.zero;
        public Vector3 Velocity = Vector3.zero;
        public Vector3 AngularVelocity = Vector3.zero;
        public Quaternion Rotation = Quaternion.identity;
    }

    /// <summary>
    /// In offline mode on a peer that is not a client, the component removes itself before caching
    /// anything, and nothing else here runs.
    /// </summary>
    private void Awake()
    {
        if (Network.isClient == false && OfflineManager.IsOfflineMode())
        {
            DestroyObject(this);
            return;
        }

        // An object can carry several EnergyPool components; the HEALTH one becomes m_EnergyPool
        // and the MANA one m_ManaPool, and with two of the same type the last one found wins.
        EnergyPool[] poolList = gameObject.GetComponents<EnergyPool>();
        m_EnergyPool = null;
        m_ManaPool = null;

        foreach (EnergyPool pool in poolList)
        {
            if (pool.m_EnergyType == EnergyPool.Type.HEALTH)
            {
                m_EnergyPool = pool;
            }
            else if (pool.m_EnergyType == EnergyPool.Type.MANA)
            {
                m_ManaPool = pool;
            }
        }
        m_ScrapPool = gameObject.GetComponent<ScrapPool>();
        m_Thruster = gameObject.GetComponent<Thruster>();
        m_Spawnable = gameObject.GetComponent<Spawnable>();
        m_RigidBody = rigidbody;
        m_IsLocalClient = false;

        // Each send path needs its own baseline instance; their zero NetworkTime tells
        // SerializeLocation not to extrapolate before the first send.
        for (int i = 0; i < m_LastSentFrame.Length; i++)
        {
            m_LastSentFrame[i] = new NetInputFrame();
        }
        // Seeds the server frame position, so a scope change before any update arrives restores
        // the spawn position rather than the origin.
        m_LastServerFrame.Position = transform.position;
    }

    /// <summary>
    /// m_IsEnabled guards against registering the same listeners twice; OnDisable removes exactly
    /// this list, so the two must be changed together.
    /// </summary>
    public virtual void OnEnable()
    {
        if (m_IsEnabled)
        {
            return;
        }
        m_IsEnabled = true;

        Messenger<int, bool>.AddListener(gameObject, "FireLoadoutNetwork", OnFireLoadoutNetwork);
        Messenger<int, bool>.AddListener(gameObject, "FireLoadoutOverNetwork", OnFireLoadoutOverNetwork);
        Messenger<GameObject>.AddListener(gameObject, "ForceFollow", OnForceFollow);
        Messenger<uLink.NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
        Messenger.AddListener(gameObject, "ForGameVisualOnly", OnForGameVisualOnly);
        Messenger<PlayerNode>.AddListener(gameObject, "SetPlayerNode", OnSetPlayerNode);
        Messenger<bool>.AddListener(gameObject, "GetIsPlayer", OnGetIsPlayer);
        Messenger<bool>.AddListener(gameObject, "SetMapReveal", OnSetMapReveal);
        Messenger<Vector3, float, bool>.AddListener(gameObject, "Warped", OnWarped);
        Messenger<GameObject>.AddListener(gameObject, MsgKeys.UpdateTargetObject, OnUpdateTargetObject);

        Messenger<bool>.AddListener(gameObject, "SwivelModeActive", OnSwivelModeActive);
        Messenger<Transform>.AddListener(gameObject, "GetLiveTarget", OnGetLiveTarget);
    }

    public virtual void OnDisable()
    {
        if (!m_IsEnabled)
        {
            return;
        }
        m_IsEnabled = false;
        Messenger<int, bool>.RemoveListener(gameObject, "FireLoadoutNetwork", OnFireLoadoutNetwork);
        Messenger<int, bool>.RemoveListener(gameObject, "FireLoadoutOverNetwork", OnFireLoadoutOverNetwork);
        Messenger<GameObject>.RemoveListener(gameObject, "ForceFollow", OnForceFollow);
        Messenger<uLink.NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
        Messenger.RemoveListener(gameObject, "ForGameVisualOnly", OnForGameVisualOnly);
        Messenger<PlayerNode>.RemoveListener(gameObject, "SetPlayerNode", OnSetPlayerNode);
        Messenger<bool>.RemoveListener(gameObject, "GetIsPlayer", OnGetIsPlayer);
        Messenger<bool>.RemoveListener(gameObject, "SetMapReveal", OnSetMapReveal);
        Messenger<Vector3, float, bool>.RemoveListener(gameObject, "Warped", OnWarped);
        Messenger<GameObject>.RemoveListener(gameObject, MsgKeys.UpdateTargetObject, OnUpdateTargetObject);

        Messenger<bool>.RemoveListener(gameObject, "SwivelModeActive", OnSwivelModeActive);
        Messenger<Transform>.RemoveListener(gameObject, "GetLiveTarget", OnGetLiveTarget);

        // Stops the CheckScope and CheckSerialize repeats scheduled in Start.
        CancelInvoke();
    }

    /// <summary>
    /// Server only: a player switched on for listening gets full pool and location state at once
    /// instead of waiting for a scope change. Switching a player off does nothing here.
    /// </summary>
    public void OnListenForPlayer(ref uLink.NetworkPlayerWrapper Player, ref bool Enabled)
    {
        if (Network.isServerOrCellServer && null != networkView && NetworkViewID.unassigned != networkView.viewID)
        {
            if (Enabled)
            {
                OnPlayerEnteredScope(ref Player.np);
            }
        }
    }

    /// <summary>
    /// Returns NetworkPlayer.unassigned when there is no connected player node.
    /// </summary>
    public NetworkPlayer GetNetworkPlayer()
    {
        NetworkPlayer netPlayer;
        TryGetNetworkPlayer(out netPlayer);
        return netPlayer;
    }

    /// <summary>
    /// False when there is no player node, when it is disconnected, and when its player is
    /// unassigned; netPlayer is unassigned in every false case.
    /// </summary>
    public bool TryGetNetworkPlayer(out NetworkPlayer netPlayer)
    {
        if (m_PlayerNode != null && !m_PlayerNode.IsDisconnected())
        {
            netPlayer = m_PlayerNode.m_NetworkPlayer;
            return netPlayer != NetworkPlayer.unassigned;
        }
        netPlayer = NetworkPlayer.unassigned;
        return false;
    }

    public PlayerNode GetPlayerNode()
    {
        return m_PlayerNode;
    }

    void Start()
    {
        // An object whose view id is still unassigned skips all of this setup, including the
        // repeating server jobs.
        if ((networkView != null) && (networkView.viewID == NetworkViewID.unassigned))
        {
            return;
        }
        // On the server, and on any other non-client peer, registration happens here; clients
        // register in uLink_OnNetworkInstantiate.
        if (Network.isClient == false)
        {
            RebuildView();
        }
        if (Network.isServerOrCellServer)
        {
            // Asks other components on the object for the team by reference; m_Team stays -2 if
            // none answers.
            Messenger<int>.Broadcast(gameObject, "GetTeam", ref m_Team, true);
            // Scope is refreshed every 0.3 seconds, starting almost at once.
            InvokeRepeating("CheckScope", 0.01f, 0.3f);

            // Player ships use the network send rate and others the AI rate. Example: a rate of 15
            // gives a CheckSerialize every 1/15, about 0.067 seconds; a rate of zero or less
            // schedules no location or pool updates at all.
            float sendRate = ((useInitialPlayerData) ? Network.sendRate : NetworkObject.sm_AINetworkSendRate);
            if (sendRate > 0f)
            {
                InvokeRepeating("CheckSerialize", 0.02f, 1f / sendRate);
            }
        }
    }

    /// <summary>
    /// Runs when uLink instantiates the object; only clients act, using the initial data the server
    /// attached.
    /// </summary>
    private void uLink_OnNetworkInstantiate(NetworkMessageInfo info)
    {
        if (Network.isClient)
        {
            RebuildView();

            // Make sure we get a team
            if (useInitialSpawnableData)
            {
                // Missing data and a failed read only log warnings, leaving m_Team at -2.
                if (info.networkView.initialData == null)
                {
                    Debug.LogWarning("NetworkInstantiate initialData is NULL!  (" + name + ")");
                }
                else if (info.networkView.initialData.TryRead<int>(out m_Team))
                {
                    // Passes the team on to other components on the object by reference.
                    Messenger<int>.Broadcast(gameObject, "SetTeam", ref m_Team);
                }
                else
                {
                    Debug.LogWarning("Failed to get team info from NetworkInstantiate");
                }
            }
            else if (useInitialPlayerData)
            {
                NetworkViewID viewID = networkView.viewID;
                // Logs the size of the initial data in bytes before parsing it.
                Debug.Log("OnNetworkInstantiate - Received Initial Player Data (" + viewID + ") [" + info.networkView.initialData._data.Length + " bytes]");

                NetworkObject.LoginParameters loginParameters = null;
                // The initial data must hold a LoginParameters record; otherwise the player is not
                // added and only a warning is logged.
                if (info.networkView.initialData.TryRead<NetworkObject.LoginParameters>(out loginParameters))
                {
                    // Check if local client
                    NetworkPlayer netPlayer = Network.player;
                    // A matching player id means this ship belongs to this client, so its view id
                    // is recorded as the local player's own.
                    if (netPlayer.id == loginParameters.player.id)
                    {
                        NetworkObject.sm_Self.SetMyViewID(viewID);
                    }

                    // Spawner record handed to AddPlayer, pointing at this object's view and
                    // Spawnable.
                    SpawnerNode node = new SpawnerNode();
                    node.m_NView = GetComponent<NetworkView>();
                    node.m_ShipInstance = m_Spawnable;

                    // The team goes into both fields so this component's scope rules and the
                    // Spawnable agree.
                    m_Team = m_Spawnable.m_Team = loginParameters.Team;
                    PlayerNode pNode = NetworkObject.sm_Self.GetPlayerNodeFromUserID(loginParameters.uid);

                    Vector3 instantiatePosition = transform.position;
                    NetworkObject.sm_Self.AddPlayer(ref viewID, ref instantiatePosition, loginParameters, pNode, node);
                }
                else
                {
                    Debug.LogWarning("Failed to get client create data from NetworkInstantiate (got " + info.networkView.initialData._data.Length + " bytes)");
                }
            }
        }
    }

    /// <summary>
    /// Server job: for each connected human player, decides whether this object is near and whether
    /// it is in scope, stores changes in m_ScopedPlayers and acts only on transitions. Bots get no
    /// record here, and the player lists later treat a missing record as in scope and near.
    /// </summary>
    private void CheckScope()
    {
        if (null == networkView)
        {
            return;
        }

        // See if we're cloaked
        bool isCloaked = false;
        // Any listener may set isCloaked; a cloaked object is out of scope for every enemy-team
        // player whatever the distance.
        Messenger<bool>.Broadcast(gameObject, "GetIsCloaked", ref isCloaked, true);

        float curTime = Time.time;
        foreach (PlayerNode playerNode in NetworkObject.sm_Self.m_PlayerList)
        {
            if (playerNode.IsDisconnected())
            {
                continue;
            }

            if (playerNode.m_IsBot)
            {
                continue;
            }

            ScopeStatus newStatus = new ScopeStatus();
            ScopeStatus oldStatus;
            // Records are looked up by the network player's hash code.
            bool hasStatus = m_ScopedPlayers.TryGetValue(playerNode.m_NetworkPlayer.GetHashCode(), out oldStatus);
            // A player seen for the first time is compared against a default of in scope and near,
            // so a first in-scope result triggers nothing below, while a first out-of-scope result
            // sends SS false.
            if(hasStatus == false)
            {
                oldStatus = new ScopeStatus();
            }

            // Check distance
            if (m_ScopeCheck == ScopeCheckTypes.ALWAYS_NEAR || playerNode.m_SpawnedObject == null)
            {
                // if we always want the object near.. it is always near
                // also if there is no object or that object is not created yet (server/client mix up) just force the drawing
                newStatus.WithinScopeDistance = true;
            }
            else if (useInitialPlayerData && this.m_Team == playerNode.Metrics.Team)
            {
                // If this is a player ship on my team, it's always close
                // This will keep the full set of position/course data as wedge-shot weapons are fired
                newStatus.WithinScopeDistance = true;
            }
            else
            {
                // Squared distance between this object and the player's ship. Example: 300 units
                // gives 90000, which is near; 450 units gives 202500, which is far.
                Vector3 playerPosition = playerNode.m_SpawnedObject.m_ShipInstance.transform.position;
                float distance = (transform.position - playerPosition).sqrMagnitude;
                newStatus.WithinScopeDistance = (distance < m_ScopeDistance);
            }

            // Check scope
            // If powerup or enemy object always appears near for others on the same team
            if (m_Team != playerNode.Metrics.Team)
            {
                if (isCloaked)
                {
                    newStatus.InScope = false;
                }
                else
                {
                    if (m_ScopeCheck == ScopeCheckTypes.ALWAYS_IN_SCOPE || m_ScopeCheck == ScopeCheckTypes.ALWAYS_NEAR || playerNode.m_RevealMap)
                    {
                        newStatus.InScope = true;
                    }
                    else if (playerNode.m_SpawnedObject == null)
                    {
                        // If the object is dead but not respawned
                        if (curTime - playerNode.m_LastDiedTime > 5.0f) // timeout after 5 seconds so we can stop sending
                        {
                            // More than 5 seconds after death without a respawn the object drops
                            // out of scope for that player.
                            newStatus.InScope = false;
                        }
                        else
                        {
                            // check the distance the player died in
                            Vector3 distanceCheck = (transform.position - playerNode.m_LastDiedPosition);
                            // Within those 5 seconds, scope uses the spot where the player died,
                            // with the same 400-unit radius.
                            newStatus.InScope = (distanceCheck.sqrMagnitude < m_ScopeDistance);
                        }
                    }
                    else
                    {
                        // Otherwise enemy scope simply follows the distance result.
                        newStatus.InScope = newStatus.WithinScopeDistance;
                    }

                    // If we don't have scope, but there are enemies near by
                    if (newStatus.InScope == false)
                    {
                        HashSet<Collider> nearbyEnemies = null;
                        // A nearby-enemy query on this object: any result brings it back into
                        // scope for the enemy-team player being checked, regardless of where that
                        // player is.
                        Messenger<HashSet<Collider>>.Broadcast(gameObject, "GetNearEnemies", ref nearbyEnemies, true);
                        if (nearbyEnemies != null && nearbyEnemies.Count > 0)
                        {
                            newStatus.InScope = true;
                        }
                    }
                }
            }

            // The stored record is replaced only when it is new or has changed.
            if (!hasStatus || !newStatus.Equals(oldStatus))
            {
                // store our last detected status
                m_ScopedPlayers[playerNode.m_NetworkPlayer.GetHashCode()] = newStatus;
            }

            // Sync this state to the object
            if (newStatus.InScope != oldStatus.InScope)
            {
                // Entering scope sends full pool and location state before SS tells the client to
                // show the object; leaving scope sends only SS false.
                if (newStatus.InScope)
                {
                    OnPlayerEnteredScope(ref playerNode.m_NetworkPlayer);
                }
                NetworkManager.RPC(networkView, "SS", playerNode.m_NetworkPlayer, newStatus.InScope);
            }

            // Far players receive no pool data from CheckSerialize, so moving from far to near
            // resends it.
            if(!oldStatus.WithinScopeDistance && newStatus.WithinScopeDistance)
            {
                OnPlayerEnteredCloseRange(ref playerNode.m_NetworkPlayer);
            }
        }
    }

    [UnityEngine.RPC]
    void SS(bool Scope)
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            m_InScope = Scope;
            ChangeScopeVisiblity();
        }
    }

    void ChangeScopeVisiblity()
    {
        // The always-visible setting is looked up once: a TestTeamVisibility child wins over the
        // Spawnable setting.
        if (!m_CheckedVisible)
        {
            TestTeamVisibility testVis = GetComponentInChildren<TestTeamVisibility>();
            if (null != testVis)
            {
                m_AlwaysVisible = testVis.m_AlwaysVisible;
            }
            else if (null != m_Spawnable)
            {
                m_AlwaysVisible = m_Spawnable.m_AlwaysVisible;
            }
            m_CheckedVisible = true;
        }

        // Always-visible objects keep their position, rendering and velocity whatever the scope
        // says.
        if (!m_AlwaysVisible)
        {
            // Existing trail effects are removed before the object moves.
            TrailEffect.KillExistingTrailEffects(gameObject);

            // Objects out of scope are parked at (-10000, -10000, -10000) rather than destroyed;
            // coming back into scope restores the last server position.
            Vector3 newPosition = (m_InScope) ? m_LastServerFrame.Position : new Vector3(-10000f, -10000f, -10000f);
            if (null != m_RigidBody)
            {
                m_RigidBody.MovePosition(newPosition);
                if (!m_RigidBody.isKinematic)
                {
                    // Velocity is only set on non-kinematic bodies: the last server velocity in
                    // scope, zero when parked.
                    m_RigidBody.velocity = (m_InScope) ? m_LastServerFrame.Velocity : Vector3.zero;
                }
            }
            // The transform is set directly as well as through MovePosition, which applies on the
            // physics step.
            transform.position = newPosition;

            if (null != renderer)
            {
                renderer.enabled = m_InScope;
            }

            bool shouldRender = m_InScope;
            // Tells other components on the object whether it should now be drawn.
            Messenger<bool>.Broadcast(gameObject, "VisibilityChanged", ref shouldRender);
        }
    }

    /// <summary>
    /// Depth-first walk over all descendants, toggling every renderer it finds.
    /// </summary>
    private void SetChildrenVisibleRecursively(Transform t, bool visible)
    {
        foreach (Transform child in t)
        {
            if (null != child.renderer)
            {
                child.renderer.enabled = visible;
            }
            SetChildrenVisibleRecursively(child, visible);
        }
    }

    bool HasNetworkViewParent()
    {
        if( null == networkView)
        {
            return false;
        }
        // True only when the network view reports a parent view.
        return (null != networkView.parent);
    }

    /// <summary>
    /// Registers the object once with whatever listens for ClientSpawnObject, after asking for its
    /// prefab index. Skipped when there is no view or no assigned id, for child views, and once
    /// already registered.
    /// </summary>
    private void RebuildView()
    {
        if ((null == networkView)
            || (NetworkViewID.unassigned == networkView.viewID)
            || HasNetworkViewParent()
            || m_RegisteredViewID != NetworkViewID.unassigned)
        {
            return;
        }

        GameObject thisObject = gameObject;
        int tempPrefabIndex = -1;
        // tempPrefabIndex stays -1 if no listener knows the prefab.
        Messenger<GameObject, int>.BroadcastToAllListeners("GetPrefabIndex", ref thisObject, ref tempPrefabIndex);
        SetPrefabIndex(tempPrefabIndex);
        Messenger<GameObject, bool, int>.BroadcastToAllListeners("ClientSpawnObject", ref thisObject, ref m_IsPersistentObject, ref tempPrefabIndex);

        // Recording the id blocks re-registration and makes OnDestroy announce the removal.
        m_RegisteredViewID = networkView.viewID;
    }

    private void OnDestroy()
    {
        // Only registered objects announce their destruction, and the id is cleared so the
        // announcement happens once.
        if (m_RegisteredViewID != NetworkViewID.unassigned)
        {
            NetworkViewID tempRegisteredViewID = m_RegisteredViewID;
            Messenger<NetworkViewID>.BroadcastToAllListeners("ClientDestroyObject", ref tempRegisteredViewID);
            m_RegisteredViewID = NetworkViewID.unassigned;
        }
    }

    public void FixedUpdate()
    {
        if (null == m_RigidBody)
        {
            return;
        }
        // Correction runs only on copies that are not owned locally, are not following another
        // object, are in scope, and have accepted at least one server frame.
        if (m_DoCorrection && m_NeverCorrect == false && m_IsLocalClient == false)
        {
            if (m_InScope)
            {
                ApplyCorrection();
            }
        }

        // Runs on every peer; on a client the trigger count stays zero, so a suspect flag received
        // by SSCtr clears after the first 5 seconds.
        UpdateSuspectSpeedHack();

        if (null != m_Thruster && m_SpeedHack != null)
        {
            // The max speed ring is fed every physics step, so CheckForSpeedHack sees the highest
            // recent thruster limit even between packets.
            m_SpeedHack.UpdateMaxSpeed(m_Thruster.GetCurrentMaxSpeed());
        }
    }

    public void LateUpdate()
    {
        if (null == m_RigidBody)
        {
            return;
        }
        // Sending is placed after the frame's movement has been applied.
        SendClientUpdate();
    }

    /// <summary>
    /// Only the owning client sends. At most once per real-time second the update goes reliably
    /// with exact comparison; on other frames it goes unreliably and only when a field moved past
    /// the client's fuzz thresholds.
    /// </summary>
    protected void SendClientUpdate()
    {
        if (m_IsLocalClient)
        {
            bool reliable = false;
            if (Time.realtimeSinceStartup > m_NextSendTime)
            {
                reliable = true;
                m_NextSendTime = Time.realtimeSinceStartup + 1f;
            }


            byte InStreamFlags = (byte)0;
            BitStream SendUpdateStream = new BitStream(null, 0, 0, true, false);

            // The Client slot of m_LastSentFrame is the baseline; false means no field changed
            // enough, and nothing is sent.
            if (SerializeLocation(ref InStreamFlags, ref SendUpdateStream, null, false, SendFrame.Client, !reliable))
            {
                if (reliable)
                {
                    NetworkManager.RPC(networkView, "CU", RPCMode.Server, InStreamFlags, SendUpdateStream._data);
                }
                else
                {
                    NetworkManager.UnreliableRPC(networkView, "CU", RPCMode.Server, InStreamFlags, SendUpdateStream._data);
                }
            }

            // Update latency, on all clients
            NetworkPlayer[] Players = Network.connections;
            for (int i = 0; i < Players.Length; i++)
            {
                int ping = Players[i].lastPing;
                Messenger<int>.BroadcastToAllListeners(MsgKeys.UpdateLatency, ref ping);
            }
        }
    }

    /// <summary>
    /// Decay of local suspicion. Example: with 8 triggers the flag clears after 8 periods of 5
    /// seconds, 40 seconds in all, unless new triggers arrive.
    /// </summary>
    protected void UpdateSuspectSpeedHack()
    {
        // Trigger counting logic on speedhacks..
        if(m_SuspectSpeedHack)
        {
            m_SuspectTimer += Time.deltaTime;
            if(m_SuspectTimer >= m_SuspectTimerReset)
            {
                m_SuspectTimer = 0.0f;

                --m_LocalSpeedhackTriggers;
                if(m_LocalSpeedhackTriggers <= 0)
                {
                    m_LocalSpeedhackTriggers = 0;
                    // Clearing goes through SetSuspectSpeedHack so the server also tells other
                    // peers.
                    SetSuspectSpeedHack(false);
                }
            }
        }
    }

    /// <summary>
    /// On the server the new state is sent to all other peers through SSCtr; elsewhere it only
    /// changes the local flag.
    /// </summary>
    public void SetSuspectSpeedHack(bool isSuspect)
    {
        m_SuspectSpeedHack = isSuspect;
        if( Network.isServerOrCellServer)
        {
            NetworkManager.RPC(networkView, "SSCtr", RPCMode.Others,
                    isSuspect);
        }
    }

    [UnityEngine.RPC]
    void CU(byte flags, byte[] bstream, NetworkMessageInfo info)
    {
        if (!Network.isServerOrCellServer)
        {
            return;
        }

        if (m_PlayerNode == null)
        {
            Debug.LogWarning("Client Sent Update Before Initialization: " + info.sender);
            return;
        }

        if (flags == 0 || bstream.Length == 0)
        {
            Debug.LogWarning("Client Sent Empty Update Packet: "
                    + info.sender + " (ID " + m_PlayerNode.Metrics.EndAccountID + ")");
            return;
        }

        try
        {
            // The stream length is given in bits, eight per received byte.
            BitStream readStream = new BitStream(bstream, 0, (bstream.Length * 8), false, false);
            // Fields absent from the packet keep the values of the last accepted frame, because
            // the server reads into a copy of it.
            SerializeLocation(ref flags, ref readStream, info, false, SendFrame.Client, false);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Exception Reading Client Update: "
                    + info.sender + " (ID " + m_PlayerNode.Metrics.EndAccountID + ") - " + e);
        }
    }

    /// <summary>
    /// Server job driving the regular updates. Example with the default limits: calls 1 to 9 send
    /// fuzzy unreliable near updates only, call 10 sends an exact reliable near update plus a far
    /// update, and the cycle repeats.
    /// </summary>
    void CheckSerialize()
    {
        // Update to everyone frequently, and update for close people all the time
        m_FarSerializeCounter++;
        if (m_FarSerializeCounter > m_NetworkTimesToDoFarUpdate)
        {
            m_FarSerializeCounter = 0;
        }
        bool doFarPlayerUpdate = (m_FarSerializeCounter == 0);

        m_ReliableSerializeCounter++;
        if(m_ReliableSerializeCounter > m_NetworkTimesToDoReliableUpdate)
        {
            m_ReliableSerializeCounter = 0;
        }
        bool doReliableUpdate = (m_ReliableSerializeCounter == 0);

        // Get all the players in scope (we always skip ourselves)
        List<NetworkPlayerWrapper> playersAll, playersNear, playersFar;
        // This object's own player is left out by comparing each player's view id with this view's
        // id.
        bool foundScopedPlayers = GetPlayersWithinScope(out playersAll, out playersNear, out playersFar, false);

        // Update clients in scope with object custom client data
        if (foundScopedPlayers)
        {
            // Next, send the near-far position/rotation updates
            if (playersNear.Count > 0)
            {
                byte StreamFlags = (byte)0;
                BitStream SendUpdateStream = new BitStream(null, 0, 0, true, false);
                // Pool data goes to near players only, and only when at least one pool reports
                // something to send.
                if (SerializeOther(ref StreamFlags, ref SendUpdateStream, null, false))
                {
                    NetworkManager.RPC(networkView, "SO", playersNear, StreamFlags, SendUpdateStream._data);
                }

                StreamFlags = (byte)0;
                SendUpdateStream = new BitStream(null, 0, 0, true, false);
                // Near updates are exact and reliable on reliable calls, fuzzy and unreliable
                // otherwise; each group compares against its own baseline in m_LastSentFrame.
                if (SerializeLocation(ref StreamFlags, ref SendUpdateStream, null, false, SendFrame.Near, !doReliableUpdate))
                {
                    if (doReliableUpdate)
                    {
                        NetworkManager.RPC(networkView, "SL", playersNear, StreamFlags, SendUpdateStream._data);
                    }
                    else
                    {
                        NetworkManager.UnreliableRPC(networkView, "SL", playersNear, StreamFlags, SendUpdateStream._data);
                    }
                }
            }

            if (doFarPlayerUpdate && playersFar.Count > 0)
            {
                byte StreamFlags = (byte)0;
                BitStream SendUpdateStream = new BitStream(null, 0, 0, true, false);
                // Far updates always use fuzzy comparison and unreliable delivery.
                if (SerializeLocation(ref StreamFlags, ref SendUpdateStream, null, false, SendFrame.Far, true))
                {
                    NetworkManager.UnreliableRPC(networkView, "SL", playersFar, StreamFlags, SendUpdateStream._data);
                }
            }
        }
    }

    // Called when a new player is added close in scope (doesn't happen A LOT)
    void OnPlayerEnteredScope(ref NetworkPlayer player)
    {
        // Init the new player with normal custom data
        byte StreamFlags = (byte)0;
        BitStream SendUpdateStream = new BitStream(null, 0, 0, true, false);
        // forceUpdate makes every pool report its state even when unchanged.
        if (SerializeOther(ref StreamFlags, ref SendUpdateStream, null, true))
        {
            NetworkManager.RPC(networkView, "SO", player, StreamFlags, SendUpdateStream._data);
        }

        // Init the new player with near serialized data
        StreamFlags = (byte)0;
        SendUpdateStream = new BitStream(null, 0, 0, true, false);
        // forceUpdate sets every location flag and does not copy the sent values into the Near
        // baseline.
        if (SerializeLocation(ref StreamFlags, ref SendUpdateStream, null, true, SendFrame.Near, false))
        {
            NetworkManager.RPC(networkView, "SL", player, StreamFlags, SendUpdateStream._data);
        }
    }

    void OnPlayerEnteredCloseRange(ref NetworkPlayer player)
    {
        // Init the new player with normal custom data
        byte StreamFlags = (byte)0;
        BitStream SendUpdateStream = new BitStream(null, 0, 0, true, false);
        // Pool data only; location is already flowing to far players.
        if (SerializeOther(ref StreamFlags, ref SendUpdateStream, null, true))
        {
            NetworkManager.RPC(networkView, "SO", player, StreamFlags, SendUpdateStream._data);
        }
    }

    [UnityEngine.RPC]
    void SO(byte flags, byte[] bstream, NetworkMessageInfo info)
    {
        if (Network.isClient)
        {
            BitStream readStream = new BitStream(bstream, 0, (bstream.Length * 8), false, false);
            SerializeOther(ref flags, ref readStream, info, false);
        }
    }

    [UnityEngine.RPC]
    void SL(byte flags, byte[] bstream, NetworkMessageInfo info)
    {
        if (Network.isClient)
        {
            BitStream readStream = new BitStream(bstream, 0, (bstream.Length * 8), false, false);
            SerializeLocation(ref flags, ref readStream, info, false, SendFrame.Near, false);
        }
    }

    /// <summary>
    /// Writes or reads each existing pool in turn. When writing, a pool's flag is set only if it
    /// wrote something; when reading, only flagged pools read. Returns whether any flag is set.
    /// </summary>
    bool SerializeOther(ref byte flags, ref BitStream stream, NetworkMessageInfo info, bool forceUpdate)
    {
        if (null != m_EnergyPool)
        {
            if (stream.isWriting || ((flags & (byte)StreamMaskOther.EnergyPool) != 0))
            {
                if (m_EnergyPool.SubSerializeNetworkView(ref stream, ref info, forceUpdate))
                {
                    flags |= (byte)StreamMaskOther.EnergyPool;
                }
            }
        }

        if (null != m_ManaPool)
        {
            if (stream.isWriting || ((flags & (byte)StreamMaskOther.ManaPool) != 0))
            {
                if (m_ManaPool.SubSerializeNetworkView(ref stream, ref info, forceUpdate))
                {
                    flags |= (byte)StreamMaskOther.ManaPool;
                }
            }
        }

        if (null != m_ScrapPool)
        {
            if (stream.isWriting || ((flags & (byte)StreamMaskOther.ScrapPool) != 0))
            {
                if (m_ScrapPool.SubSerializeNetworkView(ref stream, ref info, forceUpdate))
                {
                    flags |= (byte)StreamMaskOther.ScrapPool;
                }
            }
        }

        return (flags != 0);
    }

    /// <summary>
    /// Writes or reads one location update. When writing, it decides which fields changed enough
    /// against the chosen baseline and returns false if none did; when reading, it fills a frame
    /// and passes it to ApplyServerFrame. Returns true when a non-empty update was handled.
    /// </summary>
    bool SerializeLocation(ref byte flags, ref BitStream stream, NetworkMessageInfo info, bool forceUpdate, SendFrame whichFrame, bool useFuzzy)
    {
        if (null == m_RigidBody)
        {
            return false;
        }

        NetInputFrame NextFrame = m_LastServerFrame;
        NetInputFrame Comparison = m_LastSentFrame[(int)whichFrame];

        if (stream.isWriting)
        {
            // OurFrame and Comparison are the same instance, so SimulateForward advances the
            // stored baseline itself to the present; the change tests then measure how far the
            // body has drifted from where receivers, extrapolating the same way, would now place
            // it.
            NetInputFrame OurFrame = Comparison;

            NextFrame = new NetInputFrame();
            GetCurrentNetFrame(ref NextFrame);

            if (OurFrame.NetworkTime > 0.0f)
            {
                double SimulationTime = (uLink.Network.time - OurFrame.NetworkTime);
                // The elapsed time is shaped by GetModifiedPredictTimeDelta, the same curve
                // receivers use.
                SimulationTime = GetModifiedPredictTimeDelta((float)SimulationTime);
                SimulateForward(SimulationTime, ref Comparison, ref OurFrame);

                OurFrame.NetworkTime = uLink.Network.time;
                if (forceUpdate == false)
                {
                    Comparison.CopyFrom(OurFrame);
                }
            }

            // Fuzzy thresholds are looser on the server than on the owning client; exact sends use
            // 0.0001, so almost any change counts.
            float PositionFuzzy = (useFuzzy) ? (Network.isServerOrCellServer ? 5f : 1f) : 0.0001f;
            float VelocityFuzzy = (useFuzzy) ? (Network.isServerOrCellServer ? 1f : 0.5f) : 0.0001f;
            float RotationFuzzy = (useFuzzy) ? (Network.isServerOrCellServer ? 1f : 0.5f) : 0.0001f;
            float AngularVelocityFuzzy = (useFuzzy) ? (Network.isServerOrCellServer ? 0.05f : 0.05f) : 0.0001f;

            // Set flags for things we're going to send
            if (m_SkipPosition == false)
            {
                // Position is tested in 2D unless m_Has3DPosition is set; velocity always goes
                // through the 2D helpers.
                if (forceUpdate ||
                    ((m_Has3DPosition == false && NetworkHelpers.NeedsFuzzy2DSerialize(NextFrame.Position, OurFrame.Position, PositionFuzzy, false))
                    || (m_Has3DPosition == true && NetworkHelpers.NeedsFuzzySerialize(NextFrame.Position, OurFrame.Position, PositionFuzzy, false)))
                    )
                {
                    flags |= (byte)StreamMask.Position;
                }
                if (forceUpdate || NetworkHelpers.NeedsFuzzy2DSerialize(NextFrame.Velocity, OurFrame.Velocity, VelocityFuzzy, true))
                {
                    flags |= (byte)StreamMask.Velocity;
                }
            }

            // Rotation is skipped for the position-only frame and while live-targeting without
            // swivel mode, where receiving copies turn toward the target in ApplyCorrection.
            if (m_SkipRotation == false && (whichFrame != SendFrame.PositionOnly))
            {
                if (null == m_LiveTarget || m_SwivelMode)
                {
                    if (forceUpdate || NetworkHelpers.NeedsFuzzySerialize(NextFrame.Rotation, OurFrame.Rotation, RotationFuzzy))
                    {
                        flags |= (byte)StreamMask.Rotation;
                    }
                    if (forceUpdate || NetworkHelpers.NeedsFuzzySerialize(NextFrame.AngularVelocity, OurFrame.AngularVelocity, AngularVelocityFuzzy, true))
                    {
                        flags |= (byte)StreamMask.AngularVelocity;
                    }
                }
            }
        }

        // Stored before the empty check, so an empty write still records zero.
        m_StreamFlags = flags;

        if (flags != 0)
        {
            if (stream.isReading)
            {
                // Sometimes I need to construct an entirely new frame on the server for accurate checks
                if (Network.isServerOrCellServer)
                {
                    // Copy my last server frame into a temporary frame
                    NextFrame = new NetInputFrame();
                    NextFrame.CopyFrom(m_LastServerFrame);
                }

                // make sure the packet isn't delivered out of order
                double packTime = GetPacketTimestamp(info);
                NextFrame.NetworkTime = packTime;
            }

            try
            {
                // Load data that arrived

                if ((flags & (byte)StreamMask.Position) != 0)
                {
                    if (m_Has3DPosition)
                    {
                        // Reads must follow the same field order and encodings as writes, which
                        // these shared branches guarantee.
                        stream.Serialize(ref NextFrame.Position);
                    }
                    else
                    {
                        NetworkHelpers.Serialize2D(ref stream, ref NextFrame.Position);
                    }

                    // When writing, the sent value becomes the new baseline; when reading, the
                    // received value is stored in the same slot.
                    if (forceUpdate == false)
                    {
                        Comparison.Position = NextFrame.Position;
                    }
                }

                if ((flags & (byte)StreamMask.Velocity) != 0)
                {
                    NetworkHelpers.Serialize2D(ref stream, ref NextFrame.Velocity);

                    if (forceUpdate == false)
                    {
                        Comparison.Velocity = NextFrame.Velocity;
                    }
                }

                if ((flags & (byte)StreamMask.Rotation) != 0)
                {
                    stream.Serialize(ref NextFrame.Rotation);

                    if (forceUpdate == false)
                    {
                        Comparison.Rotation = NextFrame.Rotation;
                    }
                }

                if ((flags & (byte)StreamMask.AngularVelocity) != 0)
                {
                    stream.Serialize(ref NextFrame.AngularVelocity);

                    if (forceUpdate == false)
                    {
                        Comparison.AngularVelocity = NextFrame.AngularVelocity;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A parse failure returns false before ApplyServerFrame, so the update is not
                // applied.
                Debug.LogError("Exception Parsing SerializeLocation: "
                        + info.sender + " - " + ex);
                return false;
            }

            // I got the data, make the correction
            if (stream.isReading)
            {
                // Only received frames are applied; writing never moves the body.
                ApplyServerFrame(ref NextFrame);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Example: at network time 100.0 a stamp of 94.5 becomes 100.0, while a stamp of 97.0 is kept;
    /// stamps from the future are kept as they are.
    /// </summary>
    double GetPacketTimestamp(NetworkMessageInfo info)
    {
        double curTime = Network.time;
        // test for out-of-bounds timestamps
        // NOTE: this doesn't seem very likely to ever trigger.. but this is bulletproofing that shouldn't hurt
        if (curTime - info.timestamp > 5.0)
        {
            return curTime;
        }
        return info.timestamp;
    }

    /// <summary>
    /// Dead-reckons a frame forward in fixed-step slices: position moves by velocity and heading z
    /// accumulates angular velocity. For bots, bot-controlled players and objects without a player
    /// node, velocity is also turned with each step so they follow an arc; x and y angles are kept.
    /// </summary>
    void SimulateForward(double SimulationTime, ref NetInputFrame StartFrame, ref NetInputFrame EndFrame)
    {
        // Example with a 0.02 s step: 0.05 s gives 3 steps, the last 0.01 s long; exactly 0.04 s
        // also gives 3, the last about zero.
        int NumSteps = (int)(SimulationTime / Time.fixedDeltaTime) + 1;
        double LastStepRatio = SimulationTime - ((NumSteps - 1) * Time.fixedDeltaTime);

        // Guard against huge step counts from bad times or velocities
        int MaxSteps = 100;
        // Callers shape the time to at most 0.5 s, about 26 steps at 0.02 s; when the count is
        // clamped to 100, the span is cut to 99 full steps plus the original remainder.
        if (NumSteps >= MaxSteps)
        {
            Debug.LogWarning("Got Bad NumSteps in SimulateForward (" + NumSteps + ") [" + name + "]");
        }
        NumSteps = Mathf.Clamp(NumSteps, 0, MaxSteps);

        // EndFrame may be the same instance as StartFrame, as in SerializeLocation, which this
        // copy tolerates.
        EndFrame.CopyFrom(StartFrame);
        EndFrame.NetworkTime += SimulationTime;

        bool hasVel = EndFrame.Velocity.sqrMagnitude > float.Epsilon;
        bool isTurning = Mathf.Abs(EndFrame.AngularVelocity.z) > float.Epsilon;
        // A frame that is neither moving nor turning only has its time advanced.
        if (!hasVel && !isTurning)
        {
            return;
        }

        // apply to position, velocity and rotation
        bool isBot = (m_PlayerNode == null || m_PlayerNode.m_IsBot || m_PlayerNode.m_IsPlayerUnderBotControl);
        Vector3 euler = EndFrame.Rotation.eulerAngles;
        float zRot = euler.z;

        double stepTime = Time.fixedDeltaTime;
        Quaternion rotDelta;
        // Per-step turn used for every full step; the final, shorter step gets its own turn below.
        if (NumSteps > 1 && isTurning)
        {
            rotDelta = Quaternion.Euler(0, 0, EndFrame.AngularVelocity.z * (float)stepTime);
        }
        else
        {
            rotDelta = Quaternion.identity;
        }

        for (int i = 0; i < NumSteps; i++)
        {
            if (i + 1 >= NumSteps)
            {
                stepTime = LastStepRatio;
                if (Mathf.Abs(EndFrame.AngularVelocity.z) > float.Epsilon)
                {
                    rotDelta = Quaternion.Euler(0, 0, EndFrame.AngularVelocity.z * (float)stepTime);
                }
                else
                {
                    rotDelta = Quaternion.identity;
                }
            }

            // Position is advanced using the velocity from before this step's turn.
            EndFrame.Position += EndFrame.Velocity * (float)stepTime;
            zRot += EndFrame.AngularVelocity.z * (float)stepTime;

            // Only bots have velocity rotated; other ships keep their velocity direction and only
            // their heading changes.
            if (isTurning && isBot)
            {
                EndFrame.Velocity = rotDelta * EndFrame.Velocity;
            }
        }

        // The rotation is rebuilt from the original x and y angles and the accumulated z.
        EndFrame.Rotation = Quaternion.Euler(euler.x, euler.y, zRot);
    }

    /// <summary>
    /// Limits how far a stale frame is extrapolated: up to 0.2 s is used as is, 0.2 to 0.8 s maps
    /// linearly onto 0.2 to 0.5 s, and anything longer gives 0.5 s. Example: 0.5 s gives 0.2 + 0.3
    /// × 0.5 = 0.35 s.
    /// </summary>
    float GetModifiedPredictTimeDelta(float TimeSinceReception)
    {
        float MaxTimeCap = 0.80f;
        float LastScalePart = 0.5f;
        float FullScaleCap = 0.2f;

        float NewTime = TimeSinceReception;
        if (NewTime > FullScaleCap)
        {
            if (NewTime > MaxTimeCap)
            {
                NewTime = MaxTimeCap;
            }
            NewTime = Mathf.Lerp(FullScaleCap, LastScalePart, (NewTime - FullScaleCap) / (MaxTimeCap - FullScaleCap));
        }
        return NewTime;
    }

    /// <summary>
    /// Each physics step on a remote copy: re-predicts where the last server frame has moved by
    /// now, eases the body toward it, and points and throttles the thrusters at the gap.
    /// </summary>
    void ApplyCorrection()
    {
        // Inside FixedUpdate Time.deltaTime is the fixed step, so this is 1 at a 0.02 s step and 2
        // at 0.04 s.
        float scaleAmount = Time.deltaTime / 0.02f; // scale based on 50fps
        float TimeSinceReception = (float)(Network.time - m_LastServerFrame.NetworkTime);
        float ModifiedSimulationTime = GetModifiedPredictTimeDelta(TimeSinceReception);
        GetCurrentNetFrame(ref m_OurFrame);
        SimulateForward(ModifiedSimulationTime, ref m_LastServerFrame, ref m_PredictedServerFrame);

        // On the server always true; on a client true when the body is within 500 units of the
        // main camera.
        bool isUI = Network.isServerOrCellServer
            ? true
            : (Camera.main.transform.position - m_RigidBody.position).sqrMagnitude < 250000.0f; // 500m wide

        if (m_SkipPosition == false)
        {
            Vector3 posDiffVec = m_PredictedServerFrame.Position - m_OurFrame.Position;
            float posDiff = posDiffVec.magnitude;

            float posPredictPercent = 0.085f;

            // Closes 8.5% of the gap per 50 Hz step. Example: a 100-unit gap shrinks by 8.5 units
            // this step.
            Vector3 newPosition = Vector3.Lerp(m_OurFrame.Position, m_PredictedServerFrame.Position, posPredictPercent * scaleAmount);
            m_RigidBody.MovePosition(newPosition);

            // we only need to set the thruster if we're actually providing movement instructions
            if (posDiff > 0.01f)
            {
                // Normalised gap direction, reduced to x and y for the thrusters.
                posDiffVec /= posDiff;
                Vector2 normalDir = new Vector2(posDiffVec.x, posDiffVec.y);
                Messenger<Vector2>.Broadcast(gameObject, "SetThrustDirection", ref normalDir, true);
            }

            // Adjust thrusters here, use catchup range 250 meters and move at 140% max speed
            float maxBurnDistance = 250.0f;
            float maxBurnPercent = 1.40f;
            // Example: a 25-unit gap gives 0.5, 60 units gives the 1.2 cap, over 250 units gives
            // 1.4; gaps under 0.5 units give below 0.01 and are zeroed.
            float burnAmount = posDiff > maxBurnDistance ? maxBurnPercent : Mathf.Clamp((posDiff / 50.0f), 0.0f, 1.2f);
            if (burnAmount < 0.01f)
            {
                burnAmount = 0.0f;
            }

            bool skipRemote = false;
            Messenger<float, bool>.Broadcast(gameObject, "SetThrust", ref burnAmount, ref skipRemote, true);
        }

        // Only correct client rotations
        if (m_RigidBody.isKinematic == false && m_SkipRotation == false)
        {
            // If we have live target, always do correction.  Do not allow instant turning correction when live targetting
            if (null != m_LiveTarget && m_SwivelMode == false)
            {
                // The live target drives rotation itself instead of blending toward the server.
                UpdateLiveTargetRotation();
            }
            else if (isUI)
            {
                // Copies that are near the camera, and every copy on the server, use spherical
                // interpolation; distant client copies use the cheaper linear blend, 20% per 50 Hz
                // step either way.
                Quaternion newRotation = Quaternion.Slerp(m_OurFrame.Rotation, m_PredictedServerFrame.Rotation, 0.2f * scaleAmount);
                m_RigidBody.MoveRotation(newRotation);
            }
            else
            {
                Quaternion newRotation = Quaternion.Lerp(m_OurFrame.Rotation, m_PredictedServerFrame.Rotation, 0.2f * scaleAmount);
                m_RigidBody.MoveRotation(newRotation);
            }

            // Try testing for turns, then blending out velocities to make me stop turning, this might make player ships more proper
            if (Time.renderedFrameCount != m_LastRenderedFrame && !Network.isServerOrCellServer)
            {
                // We don't track roll on other UI, so just check turning in yaw (heading)
                if (isUI)
                {
                    Vector3 curRot = transform.eulerAngles;
                    // Heading change since the last measured frame. Example: +4 degrees gives -0.4
                    // after clamping to ±10 and dividing by -10; changes under 0.01 count as none.
                    float deltaRot = curRot.z - m_LastRotValue;
                    if (Mathf.Abs(deltaRot) <= 0.01f)
                    {
                        deltaRot = 0.0f;
                    }

                    if (deltaRot > 0.0f)
                    {
                        deltaRot = Mathf.Min(deltaRot, 10.0f);
                    }
                    else
                    {
                        deltaRot = Mathf.Max(-10.0f, deltaRot);
                    }
                    deltaRot /= -10.0f;

                    BroadcastMessage("OnMovementTurning", deltaRot, SendMessageOptions.DontRequireReceiver);

                    m_LastRotValue = curRot.z;
                }

                m_LastRenderedFrame = Time.renderedFrameCount;
            }

            // Physics spin is cleared while live-targeting so only the target-driven rotation
            // turns the body.
            if (null != m_LiveTarget && m_SwivelMode == false)
            {
                m_RigidBody.angularVelocity = Vector3.zero;
            }
            else
            {
                m_RigidBody.angularVelocity = m_PredictedServerFrame.AngularVelocity;
            }
        }
    }

    /// <summary>
    /// Accepts an authoritative frame. Ignored on the owning client, on copies following another
    /// object, and while out of scope.
    /// </summary>
    void ApplyServerFrame(ref NetInputFrame ServerFrame)
    {
        if (m_NeverCorrect || m_IsLocalClient || !m_InScope)
        {
            return;
        }

        // positions can lag after being warped, only test positions within a specific time, or after some distance away from our last warp
        if (m_NeedWarpCheck)
        {
            // For up to 2 seconds after a warp, frames still at least 220 units from the warp
            // point, or for a queued warp beyond its distance plus 220, are treated as pre-warp
            // and forced to the warp position. The check ends with the first frame that passes or
            // when the 2 seconds expire.
            double warpDelta = uLink.Network.time - m_LastWarpTime;
            float curWarpDistance = (ServerFrame.Position - m_LastWarpPosition).magnitude;
            if (warpDelta >= c_WarpPositionCheckBuffer ||
                curWarpDistance < m_PositionWarpDistance ||
                (m_LastWarpQueued && curWarpDistance < (m_LastWarpDistance + m_PositionWarpDistance)))
            {
                m_NeedWarpCheck = false;
            }
            else
            {
                ServerFrame.Position = m_LastWarpPosition;
            }
        }

        double SimulationTime = uLink.Network.time - ServerFrame.NetworkTime;
        SimulationTime = GetModifiedPredictTimeDelta((float)SimulationTime);
        // Prediction of where the server frame has moved by now; ApplyCorrection repeats this each
        // physics step.
        SimulateForward(SimulationTime, ref ServerFrame, ref m_PredictedServerFrame);

        if (m_SkipPosition == false)
        {
            Vector3 Diff = m_PredictedServerFrame.Position - m_RigidBody.position;
            // Beyond 220 units the body jumps straight to the prediction instead of waiting for
            // the gradual blend.
            if (Diff.magnitude > m_PositionWarpDistance)
            {
                m_RigidBody.MovePosition(m_PredictedServerFrame.Position);
            }
        }

        // Must run before m_LastServerFrame is replaced, because it measures distance from the
        // previous frame.
        CheckForSpeedHack(ServerFrame);

        m_LastServerFrame = ServerFrame;
        // From here on FixedUpdate starts correcting this copy.
        m_DoCorrection = true;
    }

    // Only the server should do this
    void CheckForSpeedHack(NetInputFrame ServerFrame)
    {
        // Skipped off the server, for bots and bot-controlled players, for disconnected or missing
        // player nodes, for objects without thrusters, and while CheckTime is in the future, as it
        // is just after a warp.
        if (!Network.isServerOrCellServer || m_PlayerNode == null || null == m_Thruster || m_SpeedHack.CheckTime > Network.time || m_PlayerNode.IsDisconnected() || m_PlayerNode.m_IsBot || m_PlayerNode.m_IsPlayerUnderBotControl)
        {
            return;
        }

        // The first frame after a reset only starts a new window.
        if (m_SpeedHack.NeedReset)
        {
            m_SpeedHack.NeedReset = false;
            m_SpeedHack.PositionDelta = 0.0f;
            m_SpeedHack.CheckTime = ServerFrame.NetworkTime;
            m_SpeedHack.CheckPosition = ServerFrame.Position;
            m_SpeedHack.LargestVelocitySqrd = ServerFrame.Velocity.sqrMagnitude;
            m_SpeedHack.UpdateMaxSpeed(m_Thruster.GetCurrentMaxSpeed());
            return;
        }

        // devs cannot speedhack unless enabled for testing
        if (m_IsDeveloper && !m_DevsTriggerSpeedHacks)
        {
            // Developers are skipped before any counting unless m_DevsTriggerSpeedHacks is set.
            return;
        }

        if (null != m_Thruster && m_SpeedHack != null)
        {
            m_SpeedHack.UpdateMaxSpeed(m_Thruster.GetCurrentMaxSpeed());
        }

        // update the largest velocity for our speed check
        float velocitySqrd = ServerFrame.Velocity.sqrMagnitude;
        if (velocitySqrd > m_SpeedHack.LargestVelocitySqrd)
        {
            m_SpeedHack.LargestVelocitySqrd = velocitySqrd;
        }

        // check the distance traveled
        float deltaT = (float)(ServerFrame.NetworkTime - m_LastServerFrame.NetworkTime);
        float distance = (ServerFrame.Position - m_LastServerFrame.Position).magnitude;
        // A frame stamped no later than the previous one subtracts its distance instead of adding
        // it.
        m_SpeedHack.PositionDelta += (deltaT > 0.0f ? distance : -distance);

        deltaT = (float)(ServerFrame.NetworkTime - m_SpeedHack.CheckTime);
        // A window closes on the first frame more than 1 second after it began.
        if (deltaT > c_SpeedHackCheckPeriod)
        {
            // One fixed step is added to the elapsed time. Example: 60 units over a 1.1 s window
            // gives 60 / 1.12, about 53.6 units/s; with MaxSpeed 50 the limit is 52.5, so the
            // speed check fails.
            deltaT += Time.fixedDeltaTime;
            float speedDelta = m_SpeedHack.PositionDelta / deltaT;
            float testSpeed = m_SpeedHack.MaxSpeed * c_SpeedHackCheckFudgeFactor;
            bool failedSpeedCheck = speedDelta > testSpeed;
            float testSpeedSqrd = (testSpeed * testSpeed);
            bool failedVelocityCheck = (m_SpeedHack.LargestVelocitySqrd > testSpeedSqrd);

            if (failedSpeedCheck || failedVelocityCheck)
            {
                // Triggers scale with how many times the limit was exceeded, capped at 75 and at
                // least 1. In the example floor(53.6 / 52.5) = 1; a speed of 200 gives 3; failing
                // only on peak velocity gives 1.
                int triggerCount = Mathf.Min(Mathf.FloorToInt(speedDelta / (m_SpeedHack.MaxSpeed * c_SpeedHackCheckFudgeFactor)), m_SpeedHackMaxTriggerDelta);
                if (triggerCount <= 0)
                {
                    triggerCount = 1;
                }

                Debug.LogWarning("Speed Hack Count! (" + m_PlayerNode.Metrics.Handle + ")[" + m_PlayerNode.Metrics.EndAccountID + "]: " + triggerCount + " (" + (m_PlayerNode.Metrics.SpeedHackTriggers + triggerCount) + ")");
                if (failedSpeedCheck)
                {
                    Debug.LogWarning("[Failed Speed Delta: " + speedDelta + " vs " + testSpeed + " (" + m_SpeedHack.MaxSpeed + ")]");
                }
                if (failedVelocityCheck)
                {
                    Debug.LogWarning("[Failed Largest Velocity: " + Mathf.Sqrt(m_SpeedHack.LargestVelocitySqrd) + " vs " + testSpeed + " (" + m_SpeedHack.MaxSpeed + ")]");
                }
                // Triggers accumulate on the player's metrics, not on this component.
                m_PlayerNode.Metrics.SpeedHackTriggers += triggerCount;

                // disconnect them if they trigger too many
                if (m_AllowedTriggersBeforeBan > 0 && m_PlayerNode.Metrics.SpeedHackTriggers > m_AllowedTriggersBeforeBan)
                {
                    m_PlayerNode.Metrics.SpeedHackBans++;
                    if (m_PlayerNode.Metrics.SpeedHackBans > m_SpeedHackBansBeforeBan)
                    {
                        Debug.Log("Banning Player (" + m_PlayerNode.Metrics.EndAccountID + ") " + m_SpeedHackBanDurationMinutes + " minutes for speed hacking (" + m_PlayerNode.Metrics.SpeedHackTriggers + ")");
                        // Ban request sent to listeners with the account id, the configured
                        // duration, severity 2, a message and automatic platform choice.
                        string message = "You have been banned for cheating. Contact support for more details.";
                        int severity = 2;
                        PlatformExtraInfo.Platform myPlat = PlatformExtraInfo.Platform.AUTO;

                        Messenger<long, int, int, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("EndAPI:BanPlayer", ref m_PlayerNode.Metrics.EndAccountID
                            , ref NetworkHints.m_SpeedHackBanDurationMinutes, ref severity, ref message, ref myPlat);
                    }
                    else if (m_PlayerNode.Metrics.SpeedHackBans > m_SpeedHackBansBeforeKick)
                    {
                        Debug.Log("Kicking Player (" + m_PlayerNode.Metrics.EndAccountID + ") for speed hacking (" + m_PlayerNode.Metrics.SpeedHackTriggers + ")");
                        long endAccountId = m_PlayerNode.Metrics.EndAccountID;
                        NetworkObject.EDisconnectReason reason = NetworkObject.EDisconnectReason.CHEATING;
                        Messenger<long, NetworkObject.EDisconnectReason>.BroadcastToAllListeners("RequestDisconnectPlayer", ref endAccountId, ref reason);
                    }
                    else
                    {
                        Debug.Log("Warning Player (" + m_PlayerNode.Metrics.EndAccountID + ") for speed hacking (" + m_PlayerNode.Metrics.SpeedHackTriggers + ")");
                    }
                    m_PlayerNode.Metrics.SpeedHackTriggers = 0;
                    m_LocalSpeedhackTriggers = 0;
                }
                else
                {
                    // let other clients know this fella might be a cheater!
                    m_LocalSpeedhackTriggers += triggerCount;
                    if (m_LocalSpeedhackTriggers > m_AllowedTriggersBeforeSuspect)
                    {
                        SetSuspectSpeedHack(true);
                        Debug.Log("Suspect Speedhacker (" + m_PlayerNode.Metrics.EndAccountID + ":" + m_PlayerNode.Metrics.Handle + ": " + m_LocalSpeedhackTriggers);
                    }
                }
            }

            // Every closed window, passed or failed, starts the next one here; MaxSpeed holds the
            // current thruster limit until the next UpdateMaxSpeed recomputes it from the ring.
            m_SpeedHack.PositionDelta = 0.0f;
            m_SpeedHack.CheckTime = ServerFrame.NetworkTime;
            m_SpeedHack.CheckPosition = ServerFrame.Position;
            m_SpeedHack.LargestVelocitySqrd = ServerFrame.Velocity.sqrMagnitude;
            m_SpeedHack.MaxSpeed = m_Thruster.GetCurrentMaxSpeed();
        }
    }

    void ClearInputFrames()
    {
        // Empties the buffer filled by SetupCurrentInputFrame.
        m_ClientInputList.Clear();
    }

    /// <summary>
    /// Reads the body's current state and stamps it with the current network time.
    /// </summary>
    void GetCurrentNetFrame(ref NetInputFrame NewFrame)
    {
        NewFrame.Position = m_RigidBody.position;
        NewFrame.Velocity = m_RigidBody.velocity;
        NewFrame.Rotation = m_RigidBody.rotation;
        NewFrame.AngularVelocity = m_RigidBody.angularVelocity;
        NewFrame.NetworkTime = uLink.Network.time;
    }

    /// <summary>
    /// Appends at most one frame per network time value: a frame is skipped while the newest stored
    /// one is stamped at or after now.
    /// </summary>
    void SetupCurrentInputFrame()
    {
        bool SendInput = true;
        if (m_ClientInputList.Count > 0)
        {
            NetInputFrame Frame = m_ClientInputList[m_ClientInputList.Count - 1] as NetInputFrame;
            if (Frame.NetworkTime >= uLink.Network.time)
            {
                SendInput = false;
            }
        }

        if (SendInput)
        {
            NetInputFrame NewFrame = new NetInputFrame();
            GetCurrentNetFrame(ref NewFrame);
            m_ClientInputList.Add(NewFrame);
        }
    }

    /// <summary>
    /// Sends the slot, the trigger state and the current heading to the server.
    /// </summary>
    void OnFireLoadoutNetwork(ref int LoadoutSlotIndexOut, ref bool FireTrigger)
    {
        NetworkManager.RPC(networkView, "FWS", RPCMode.Server, LoadoutSlotIndexOut, FireTrigger, transform.eulerAngles.z);
    }

    [UnityEngine.RPC]
    void FWS(int LoadoutSlotIndexOut, bool FireTrigger, float z)
    {
        if (Network.isServerOrCellServer)
        {
            if (null == m_LiveTarget && m_SwivelMode == false)
            {
                // When on the server, set the client orientation to align with the client!
                // This is so the client can fire in any direction not directly in line with its trajectory (rockettecs for swivel mode basically)
                Vector3 euler = transform.eulerAngles;
                euler.z = z;
                transform.eulerAngles = euler;
            }

            bool IsRemoteClientsOwnShip = false;
            Messenger<int, bool, bool>.Broadcast(gameObject, "FireLoadoutTrigger", ref LoadoutSlotIndexOut, ref FireTrigger, ref IsRemoteClientsOwnShip, true);
        }
        else
        {
            Debug.LogError("Client Received FireWeaponOnServer for some reason");
        }
    }

    /// <summary>
    /// Every connected, assigned player without a record or with InScope set; near and far are not
    /// separated here, and this object's own player is not excluded.
    /// </summary>
    private bool GetPlayersWithinScope(out List<NetworkPlayerWrapper> players)
    {
        players = new List<NetworkPlayerWrapper>();
        foreach (PlayerNode playerNode in NetworkObject.sm_Self.m_PlayerList)
        {
            if (!playerNode.IsDisconnected() && playerNode.m_NetworkPlayer != NetworkPlayer.unassigned)
            {
                // Check to see if this guy is valid
                ScopeStatus status;
                bool hasStatus = m_ScopedPlayers.TryGetValue(playerNode.m_NetworkPlayer.GetHashCode(), out status);

                if (!hasStatus || status.InScope)
                {
                    players.Add(new NetworkPlayerWrapper(ref playerNode.m_NetworkPlayer));
                }
            }
        }
        return (players.Count > 0);
    }

    /// <summary>
    /// Splits in-scope players into near and far lists; playersAll is their union. A missing record
    /// counts as in scope and near.
    /// </summary>
    bool GetPlayersWithinScope(out List<NetworkPlayerWrapper> playersAll, out List<NetworkPlayerWrapper> playersNear, out List<NetworkPlayerWrapper> playersFar, bool IncludeSelf)
    {
        playersAll = new List<NetworkPlayerWrapper>();
        playersNear = new List<NetworkPlayerWrapper>();
        playersFar = new List<NetworkPlayerWrapper>();
        // This object's view id, used to leave out the player whose ship this is unless
        // IncludeSelf is set.
        NetworkViewID oldViewID = networkView.viewID;

        foreach (PlayerNode playerNode in NetworkObject.sm_Self.m_PlayerList)
        {
            if (!playerNode.IsDisconnected() && playerNode.m_NetworkPlayer != NetworkPlayer.unassigned)
            {
                if (IncludeSelf || playerNode.m_PlayerViewID != oldViewID)
                {
                    ScopeStatus status;
                    bool hasStatus = m_ScopedPlayers.TryGetValue(playerNode.m_NetworkPlayer.GetHashCode(), out status);
                    if (!hasStatus)
                    {
                        status = new ScopeStatus();
                    }

                    if (status.InScope)
                    {
                        playersAll.Add(new NetworkPlayerWrapper(ref playerNode.m_NetworkPlayer));

                        if (status.WithinScopeDistance)
                        {
                            playersNear.Add(new NetworkPlayerWrapper(ref playerNode.m_NetworkPlayer));
                        }
                        else
                        {
                            playersFar.Add(new NetworkPlayerWrapper(ref playerNode.m_NetworkPlayer));
                        }
                    }
                }
            }
        }
        return (playersAll.Count > 0);
    }

    /// <summary>
    /// Server only; with an unassigned view id the call is dropped with a warning. Sends reliably
    /// to every in-scope player.
    /// </summary>
    private void RPCWithinScope(string rpcName, params object[] args)
    {
        if (Network.isServerOrCellServer)
        {
            if (networkView.viewID == NetworkViewID.unassigned)
            {
                Debug.LogWarning("Obj missing viewID: " + gameObject.name);
                return;
            }

            List<NetworkPlayerWrapper> players;
            if (GetPlayersWithinScope(out players))
            {
                NetworkManager.RPC(networkView, rpcName, players, args);
            }
        }
    }

    /// <summary>
    /// As RPCWithinScope, but only to near players, excluding this object's own player.
    /// </summary>
    private void RPCWithinScopeAndDistance(string rpcName, params object[] args)
    {
        if (Network.isServerOrCellServer)
        {
            if (networkView.viewID == NetworkViewID.unassigned)
            {
                Debug.LogWarning("Obj missing viewID: " + gameObject.name);
                return;
            }

            List<NetworkPlayerWrapper> playersAll, playersNear, playersFar;
            if (GetPlayersWithinScope(out playersAll, out playersNear, out playersFar, false) && playersNear.Count > 0)
            {
                NetworkManager.RPC(networkView, rpcName, playersNear, args);
            }
        }
    }

    /// <summary>
    /// Unreliable variant of RPCWithinScope.
    /// </summary>
    private void UnreliableRPCWithinScope(string rpcName, params object[] args)
    {
        if (Network.isServerOrCellServer)
        {
            if (networkView.viewID == NetworkViewID.unassigned)
            {
                Debug.LogWarning("Obj missing viewID: " + gameObject.name);
                return;
            }

            List<NetworkPlayerWrapper> players;
            if (GetPlayersWithinScope(out players))
            {
                NetworkManager.UnreliableRPC(networkView, rpcName, players, args);
            }
        }
    }

    /// <summary>
    /// Unreliable variant of RPCWithinScopeAndDistance.
    /// </summary>
    private void UnreliableRPCWithinScopeAndDistance(string rpcName, params object[] args)
    {
        if (Network.isServerOrCellServer)
        {
            if (networkView.viewID == NetworkViewID.unassigned)
            {
                Debug.LogWarning("Obj missing viewID: " + gameObject.name);
                return;
            }

            List<NetworkPlayerWrapper> playersAll, playersNear, playersFar;
            if (GetPlayersWithinScope(out playersAll, out playersNear, out playersFar, false) && playersNear.Count > 0)
            {
                NetworkManager.UnreliableRPC(networkView, rpcName, playersNear, args);
            }
        }
    }

    void OnFireLoadoutOverNetwork(ref int LoadoutSlotIndexOut, ref bool FireTrigger)
    {
        NetworkView view = networkView;
        if (null != view && Network.isServerOrCellServer)
        {
            // The server relays the fire, with the heading, to near players other than the ship's
            // own.
            RPCWithinScopeAndDistance("FWC", LoadoutSlotIndexOut, FireTrigger, transform.eulerAngles.z);
        }
    }

    [UnityEngine.RPC]
    void FWC(int LoadoutSlotIndexOut, bool FireTrigger, float z)
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            if (!m_IsLocalClient)
            {
                if (Camera.main)
                {
                    Vector3 diff = transform.position - Camera.main.transform.position;
                    diff.z = 0.0f; // only care about how close we are on the plane
                    if (diff.sqrMagnitude > 250000.0f) // only handle those closer than 500m away
                    {
                        return;
                    }
                }

                if (null == m_LiveTarget && m_SwivelMode == false)
                {
                    Vector3 euler = transform.eulerAngles;
                    euler.z = z;
                    transform.eulerAngles = euler;
                }

                bool IsRemoteClientsOwnShip = true;
                Messenger<int, bool, bool>.Broadcast(gameObject, "FireLoadoutTrigger", ref LoadoutSlotIndexOut, ref FireTrigger, ref IsRemoteClientsOwnShip, true);

                // Make sure this gets turned off now that we've shot a bullet or what not
                FireTrigger = false;
                Messenger<int, bool, bool>.Broadcast(gameObject, "FireLoadoutTrigger", ref LoadoutSlotIndexOut, ref FireTrigger, ref IsRemoteClientsOwnShip, true);
            }
            else
            {
                Debug.LogError("Client received FireWeaponsOnClient for its own object for some reason");
            }
        }
    }

    public void SetPrefabIndex(int NewIndex)
    {
        m_PrefabIndex = NewIndex;
    }

    public int GetPrefabIndex()
    {
        return m_PrefabIndex;
    }

    /// <summary>
    /// Marks the owning client's copy: it sends CU updates from LateUpdate and applies no server
    /// corrections.
    /// </summary>
    public void SetIsLocalClient(bool IsLocalClient)
    {
        m_IsLocalClient = IsLocalClient;
    }

    public bool GetIsLocalClient()
    {
        return m_IsLocalClient;
    }

    public bool GetIsCheaterSuspect()
    {
        return m_SuspectSpeedHack;
    }

    [UnityEngine.RPC]
    protected void RPCSetNewWarpPosition(Vector3 NewPosition)
    {
        if (!Network.isClient || Network.status != NetworkStatus.Connected)
        {
            return;
        }
        if (null != m_RigidBody)
        {
            TrailEffect.KillExistingTrailEffects(gameObject);
            m_RigidBody.MovePosition(NewPosition);
            m_RigidBody.velocity = Vector3.zero;
        }
    }

    [UnityEngine.RPC]
    protected void SSCtr(bool isASuspect)
    {
        if (!Network.isClient || Network.status != NetworkStatus.Connected)
        {
            return;
        }
        m_SuspectSpeedHack = isASuspect;
    }

    /// <summary>
    /// Following any object turns corrections off; a null follow target turns them back on.
    /// </summary>
    void OnForceFollow(ref GameObject NewFollowObject)
    {
        if (null != NewFollowObject)
        {
            m_NeverCorrect = true;
        }
        else
        {
            m_NeverCorrect = false;
        }
    }

    /// <summary>
    /// On the server other peers are told to drop their copy through CDV; this peer removes only
    /// this component and keeps the game object.
    /// </summary>
    void OnForGameVisualOnly()
    {
        // Destroy my network view, and kill myself
        if (Network.isServerOrCellServer && null != networkView)
        {
            NetworkManager.RPC(this.networkView, "CDV", RPCMode.Others);
        }
        Destroy(this);
    }

    void OnSetPlayerNode(ref PlayerNode node)
    {
        m_PlayerNode = node;
        // Developer status is taken once per assignment, and the next accepted frame starts a
        // fresh speed window.
        m_IsDeveloper = GlobalSettings.IsDev;

        // Tell me to reset my distance stuff

        m_SpeedHack.NeedReset = true;
    }

    void OnGetIsPlayer(ref bool isPlayer)
    {
        // Answers by reference whether this is a player ship.
        isPlayer = useInitialPlayerData;
    }

    void OnSetMapReveal(ref bool reveal)
    {
        // The reveal flag lives on the player node, where CheckScope reads it for every object.
        if (m_PlayerNode != null)
        {
            m_PlayerNode.m_RevealMap = reveal;
        }
    }

    /// <summary>
    /// Server only: arms the position check in ApplyServerFrame and postpones the speed check by 2
    /// seconds, after which its window starts afresh.
    /// </summary>
    void OnWarped(ref Vector3 warpPosition, ref float warpDistance, ref bool warpIsQueued)
    {
        if (Network.isServerOrCellServer && m_PlayerNode != null)
        {
            m_LastWarpPosition = warpPosition;
            m_LastWarpDistance = warpDistance;
            m_LastWarpTime = Network.time;
            m_LastWarpQueued = warpIsQueued;
            m_NeedWarpCheck = true;
            m_SpeedHack.CheckTime = Network.time + c_WarpPositionCheckBuffer;
            m_SpeedHack.NeedReset = true;
        }
    }

    void OnUpdateTargetObject(ref GameObject TargetGameObject)
    {
        // Don't request targeting from the server
        if (!Network.isServerOrCellServer && m_PlayerNode != null && m_PlayerNode.m_IsMe)
        {
            NetworkView previousView = (null != TargetGameObject) ? TargetGameObject.GetComponent<NetworkView>() : null;
            NetworkViewID TargetID = (null != previousView) ? previousView.viewID : NetworkViewID.unassigned;
            NetworkManager.RPC(networkView, "UT", RPCMode.Server, TargetID);
        }
    }

    void OnGetLiveTarget(ref Transform target)
    {
        // The target is left unchanged when there is no live target.
        if (null != m_LiveTarget)
        {
            target = m_LiveTarget.transform;
        }
    }

    void UpdateLiveTargetRotation()
    {
        // Rotation toward the target is computed by InputHandler for this object.
        InputHandler.CalculateAndSetDesiredRotation(m_LiveTarget.transform, gameObject);
    }

    [UnityEngine.RPC]
    protected void UT(NetworkViewID NViewIDTarget)
    {
        // Don't request targeting from the server
        if (!Network.isServerOrCellServer && m_PlayerNode != null && m_PlayerNode.m_IsMe)
        {
            return;
        }

        GameObject targetObject = null;
        if (NViewIDTarget != NetworkViewID.unassigned)
        {
            Messenger<NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref NViewIDTarget, ref targetObject);
        }

        m_LiveTarget = targetObject;

        if (Network.isServerOrCellServer)
        {
            NetworkManager.RPC(networkView, "UT", RPCMode.Others, NViewIDTarget);
        }
    }

    /// <summary>
    /// The owning client reports swivel mode to the server; other peers do nothing here.
    /// </summary>
    void OnSwivelModeActive(ref bool SwivelMode)
    {
        if (!Network.isServerOrCellServer && m_PlayerNode != null && m_PlayerNode.m_IsMe)
        {
            NetworkManager.RPC(networkView, "SM", RPCMode.Server, SwivelMode);
        }
    }

    [UnityEngine.RPC]
    protected void SM(bool Active)
    {
        if (!Network.isServerOrCellServer && m_PlayerNode != null && m_PlayerNode.m_IsMe)
        {
            return;
        }

        m_SwivelMode = Active;

        if (Network.isServerOrCellServer)
        {
            NetworkManager.RPC(networkView, "SM", RPCMode.Others, m_SwivelMode);
        }
    }

    [UnityEngine.RPC]
    protected void CDV()
    {
        if (!Network.isClient || Network.status != NetworkStatus.Connected)
        {
            return;
        }

        // Kill this silently, server did it
        Messenger.Broadcast(gameObject, "PrepareForSilentDeath");
        Destroy(gameObject);
    }
}
