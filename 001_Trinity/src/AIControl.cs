using UnityEngine;
using PathRuntime;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Responsible for controlling how the AI controlled ship navigates
/// and what it will shoot.
/// </summary>
public class AIControl : uLink.MonoBehaviour
{
	public enum RotateCalculation
	{
		SHARP,
		SMOOTH
	}
	
	public bool m_IgnoreInvuln;
	public bool m_IgnoreCapturePoints;
	float m_LastThrust;
	float m_LastRotate;
	bool m_LastAfterburner;
	float m_LastAfterBurnerTime;
	
	bool m_Fleeing;
	bool m_Depositing;
	public bool m_SeesThroughStealth;
	PlayerNode m_AIPlayerNode;
	
	/// <summary>
	/// Zero disables following, and only zero allows capture-point targeting.
	/// </summary>
	public float m_DistanceToFollowOriginator = 0.0f;
	GameObject m_Originator;
	bool m_FlyingToOriginator;

	public float m_ThrustDistance = 25.0f;
	public float m_MedThrustDistance = 50.0f;
	public float m_FarThrustDistance = 100.0f;
	public float m_PathDistance = 30.0f;

	public float m_FindNewPathDistance = 50.0f;
	public float m_ReverseDistance = 75.0f;
	
	public RotateCalculation m_RotateCalculation = RotateCalculation.SHARP;
	
	public float m_RangeDetect = 250.0f;
	public float m_RangeForget = 450.0f;
	public float m_RangeForgetDragonLordMode = 250.0f;
	
	public float m_DistractionTime = 2.0f;
	float m_DistForgetTest;
	
	int m_PathIndex = (int)EPathMode.STARTUP;  //This will be updated each pathfinding, to being the index being incremented as they go
	
	bool[] m_LastFireTriggers = new bool[System.Enum.GetValues(typeof(Hardpoints.Slot)).Length];
	bool[] m_LastFrameFireTriggers = new bool[System.Enum.GetValues(typeof(Hardpoints.Slot)).Length];
	bool[] m_FiringTriggers = new bool[System.Enum.GetValues(typeof(Hardpoints.Slot)).Length]; //This will allow us to fire more than one trigger at a time
	
	public float m_FleePercent = 0.25f;
	public float m_DepositPercent = 0.8f;
	
	public LayerMask m_NavigationCollide = 0;
	
	/// <summary>
	/// Stays -2 until Start asks GetTeam.
	/// </summary>
	int m_Team = -2;
	bool m_InDepot = false;
	
	public int m_TargetsToConsider = 3;
	bool m_EnabledAtAwake = true;
	
	Transform[] m_Targets = null;
	Transform[] m_SecondaryTargets = null;
	Transform[] m_Patrols = null;
	Transform[] m_SafetyZones = null;
		
	bool m_Paused = false;
	int m_PatrolIndex = 0;

	float m_DistActiveTest = 0.0f;	
	float m_PatrolDistance = 0.0f;
	
	GameMode.GameModeEnum m_CurrentGameType = GameMode.GameModeEnum.All;
	
	public float m_DeactivationTime = 1.0f;

	
	public bool m_DrawDebugPath = false;	
	PathRuntime.Path m_CurrentPath;
	
	Vector3 m_LastPathLocation;
	
	List<PathRuntime.Connection> m_Connections;
	
	PathRuntime.Navigator m_Navigator;
	Hardpoints m_Hardpoints;
	Transform m_Transform;

	float m_SearchFrequency = 1.5f;
	float m_LastSeekTime;
	bool m_WaitingOnPath;
	
	public Projectile.TargetDistribution m_TargetWeights = new Projectile.TargetDistribution();
	
	Queue<STeamCordReq> m_TeamRequests = new Queue<STeamCordReq>(5);
	Queue<GameObject> m_TeamResponses = new Queue<GameObject>(5);
	
	STeamCordReq m_MySentRequest;
	STeamCordReq m_ChosenRequest;
	
	/// <summary>
	/// A team coordination request passed by value between ships. A default value has reqID 0,
	/// which IsValid rejects, so an unset field means no request.
	/// </summary>
	public struct STeamCordReq
	{
		public enum ECordType
		{
			DEFEND,
			ATTACK
		}
		
		/// <summary>
		/// Shared by every request and starting at 1, so constructed IDs never equal the 0 used for
		/// invalid.
		/// </summary>
		private static int _reqID = 1;
		
		public STeamCordReq(ECordType type, Transform loc, GameObject sendObj)
		{
			cordType = type;
			location = loc;
			reqID = _reqID++;
			reqActive = false;
			time = Time.time;
			sender = sendObj;
		}
		
		public ECordType cordType;
		public Transform location;
		public GameObject sender;
		public int reqID;
		public bool reqActive;
		public float time;
		
		public bool IsValid()
		{
			// Also invalid once the location or sender has been destroyed, since Unity's null
			// comparison covers destroyed objects.
			return reqID != 0 && null != location && null != sender;
		}
		
		public bool Expired()
		{
			// A request lives two seconds of game time from construction.
			return Time.time-time > 2.0f;//2sec
		}

		/// <summary>
		/// Location and sender are kept; only the ID and the active flag change.
		/// </summary>
		public void Invalidate()
		{
			reqID = 0;
			reqActive = false;
		}
	}
	
	[System.Serializable]
	class MoveToData
	{
		public Transform Target;
		public Transform LiveTarget;
		public float TargetAquiredTime;
		public Vector3 NextPoint;
		public bool NavUseTarget = false;
		
		public MoveToData()
		{
		}
		
		/// <summary>
		/// Is this target chasing the live target
		/// </summary>
		/// <returns>
		/// True - returns chasing live target
		/// False - returns chasing something else
		/// </returns>
		public bool Chasing()
		{
			return null != LiveTarget && Target == LiveTarget;
		}
		
		public void SetTargetToLive()
		{
			Target = LiveTarget;
		}
		
		public void SetNewLiveTarget( Transform target )
		{
			// The move target is dropped only when it was following the old live target, so patrol
			// or request targets survive.
			if( LiveTarget == Target )
			{
				Target = null;
			}
			LiveTarget = target;
			TargetAquiredTime = Time.time;
			// Without a live target, navigation falls back to NextPoint.
			if (null == target)
			{
				NavUseTarget = false;
			}
		}
		
		/// <summary>
		/// Reset the goto position, but set NavUseTarget
		/// </summary>
		public void ResetNextPoint()
		{
			NextPoint = Vector3.zero;
			NavUseTarget = true;
		}
		
		/// <summary>
		/// This gets the target position for the current task
		/// </summary>
		public Vector3 GetPosition()
		{
			// A NextPoint of zero is read by MoveToDestination as no destination.
			if( NavUseTarget && null != Target ) 
			{
				return AIControl.GetPosition(Target);
			}
			else
			{
				return NextPoint;
			}
		}
	}

	MoveToData m_MoveToData = new MoveToData();
	bool m_DragonLordMode = false;
	
	bool m_DragonLordCustomTargetting = true;
	float m_DragonLordTargetClickRange = 40.0f;
	Transform m_DragonLordTarget;
	bool m_JoystickOverridingAI = false;
	bool m_StartShortcut;
	
	void LogAI(string msg)
	{
	}
	
	void OnSetPlayerNode( ref PlayerNode PlayerNode )
	{
		m_AIPlayerNode = PlayerNode;
	}
	
	void ResetPathData()
	{
		m_PathIndex = (int)EPathMode.STARTUP;
		m_WaitingOnPath = false;
		m_StartShortcut = false;
	}
    void Awake()
    {
        m_EnabledAtAwake = enabled;
        // Detect range is squared only here, so later changes to m_RangeDetect have no effect.
        m_DistActiveTest = m_RangeDetect * m_RangeDetect;
        UpdateRange();

        m_Navigator = GetComponent<PathRuntime.Navigator>();
        m_Hardpoints = GetComponent<Hardpoints>();

        m_Transform = transform;
        Init();
    }

    /// <summary>
    /// Restores the enabled state captured in Awake. Since Unity calls Start only once per object,
    /// it is invoked again for the reused instance.
    /// </summary>
    void PoolAwake()
    {
        Init();

        if (enabled != m_EnabledAtAwake)
        {
            enabled = m_EnabledAtAwake;
        }
        if (enabled)
        {
            Invoke("Start", 0.0f);
        }
    }

    /// <summary>
    /// Resets per-life state so a pooled ship starts clean; the game mode stays All when no
    /// listener answers.
    /// </summary>
    private void Init()
    {
        m_Connections = new List<Connection>();
        for (int i = 0; i < m_LastFireTriggers.Length; i++)
        {
            m_LastFireTriggers[i] = false;
        }
		
		for (int i = 0; i < m_LastFrameFireTriggers.Length; i++)
        {
            m_LastFrameFireTriggers[i] = false;
        }
		
		m_LastThrust = 0.0f;
		m_LastRotate = 0.0f;
		m_LastAfterburner = false;
		m_LastAfterBurnerTime = 0.0f;
		
		for (int i = 0; i < m_FiringTriggers.Length; i++)
        {
            m_FiringTriggers[i] = false;
        }

        m_Fleeing = false;
        m_Depositing = false;
        m_AIPlayerNode = null;

        m_InDepot = false;
        m_Team = -2;

        m_Targets = null;
        m_SecondaryTargets = null;
        m_Patrols = null;
        m_SafetyZones = null;

        m_Paused = false;
        m_PatrolIndex = 0;
        m_PatrolDistance = 0.0f;

        m_CurrentPath = null;
        m_LastPathLocation = Vector3.zero;
        m_LastSeekTime = 0;
        m_SearchFrequency = 1.5f;
		m_DragonLordMode = false;
		m_DragonLordTarget = null;
        UpdateRange();
		
		m_WaitingOnPath = false;
		
		m_TeamRequests = new Queue<STeamCordReq>(5);
		m_TeamResponses = new Queue<GameObject>(5);
		m_MySentRequest = new STeamCordReq();
		m_ChosenRequest = new STeamCordReq();

        m_CurrentGameType = GameMode.GameModeEnum.All;
        Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref m_CurrentGameType);
    }

    public void Start()
    {
		//PathRuntime don't run on clients
		//Try to make dummy navigator for thrusters
		if ((uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected) && false == m_DragonLordMode)
		{
			enabled = false;
			return;
		}
		// A navigator is added only when the ship can move, with its width set to half the
		// collider's X extent.
		if (null == m_Navigator)
		{
			Thruster thruster = GetComponent<Thruster>();
			if( null != thruster && thruster.m_MaxNormalSpeed > 0.0f )
			{
				m_Navigator = gameObject.AddComponent<PathRuntime.Navigator>();
				m_Navigator.pathBlockingLayers = m_NavigationCollide;
				m_Navigator.width = collider.bounds.size.x / 2;
				m_Navigator.takeShortcuts = false;
			}			
		}
		
        Messenger<int>.Broadcast(gameObject, "GetTeam", ref m_Team, true);
        if ( uLink.Network.isServerOrCellServer )
        {
            int Count = 0;
            Messenger<int>.BroadcastToAllListeners("GetPlayerCount", ref Count);
            // A server with no players starts paused until PlayersConnected reports some.
            if (Count < 1)
            {
                m_Paused = true;
            }
        }
		
		if (false == m_DragonLordMode && ((uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)))
		{
			//don't do the next part, not a server
		}
		else
		{
			StartCoroutine("DecideMoveTo");
			StartCoroutine("MoveToDestination");
		}
    }

    public void OnEnable()
    {
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotEntered", new Callback<Depot.DepotDefinition, int, int>(OnSetInDepot));
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotExited", new Callback<Depot.DepotDefinition, int, int>(OnSetOutDepot));

        Messenger<Transform[]>.AddListener(gameObject, "SetTargets", new Callback<Transform[]>(OnSetTargets));
        Messenger<Transform[]>.AddListener(gameObject, "SetSecondaryTargets", new Callback<Transform[]>(OnSetSecondaryTargets));
        Messenger<Transform[]>.AddListener(gameObject, "SetSafetyZones", new Callback<Transform[]>(OnSetSafetyZones));
        Messenger<Transform[], float>.AddListener(gameObject, "SetPatrols", new Callback<Transform[], float>(OnSetPatrols));
        Messenger<PlayerNode>.AddListener(gameObject, "SetPlayerNode", new Callback<PlayerNode>(OnSetPlayerNode));
        Messenger<int>.AddListener(gameObject, "PlayersConnected", new Callback<int>(OnPlayersConnected));
        Messenger<bool>.AddListener(gameObject, "GetIsAI", new Callback<bool>(OnGetIsAI));
        Messenger<int>.AddListener(gameObject, "LevelAltered", new Callback<int>(OnLevelAltered));
        Messenger<Alert>.AddListener(gameObject, MsgKeys.Alert, new Callback<Alert>(OnAlert));
        Messenger<STeamCordReq>.AddListener(gameObject, MsgKeys.TeamCoordinateReq, new Callback<STeamCordReq>(OnTeamCordReq));
        Messenger<int, GameObject>.AddListener(gameObject, MsgKeys.TeamCoordinateRes, new Callback<int, GameObject>(OnTeamCordRes));

        Messenger<bool>.AddListener(gameObject, "PauseAI", new Callback<bool>(OnPauseAI));
        Messenger<Vector3, float, bool>.AddListener(gameObject, "Warped", new Callback<Vector3, float, bool>(OnWarped));
        
        //for dragon lord mode
        Messenger<bool>.AddListener(gameObject, MsgKeys.ToggleDragonLordMode, new Callback<bool>(OnToggleDragonLordMode));
		Messenger<Vector3>.AddListener(gameObject, MsgKeys.SetDragonLordModePosition, new Callback<Vector3>(OnSetDragonLordModePosition));
		Messenger<GameObject>.AddListener(gameObject, MsgKeys.SetDragonLordModeNewTarget, new Callback<GameObject>(OnSetDragonLordModeNewTarget));
		Messenger<Ray, float, LayerMask, GameObject>.AddListener(gameObject, MsgKeys.DragonLordModeTestTargetClick, new Callback<Ray, float, LayerMask, GameObject>(OnDragonLordModeTestTargetClick));
		Messenger<bool>.AddListener(gameObject, "MobileJoystick", new Callback<bool>(OnMobileJoystick));
		Messenger<Transform>.AddListener(gameObject, "GetLiveTarget", new Callback<Transform>(OnGetLiveTarget));
		Messenger<bool>.AddListener(gameObject, "ClearTargets", new Callback<bool>(OnClearTargets));
		Messenger<bool>.AddListener(gameObject, "JoystickOverridesAI", new Callback<bool>(OnJoystickOverridesAI));      
    }

    public void OnDisable()
    {
        // A new delegate for the same method and target compares equal to the one added, so
        // removal matches.
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotEntered", new Callback<Depot.DepotDefinition, int, int>(OnSetInDepot));
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotExited", new Callback<Depot.DepotDefinition, int, int>(OnSetOutDepot));

        Messenger<Transform[]>.RemoveListener(gameObject, "SetTargets", new Callback<Transform[]>(OnSetTargets));
        Messenger<Transform[]>.RemoveListener(gameObject, "SetSecondaryTargets", new Callback<Transform[]>(OnSetSecondaryTargets));
        Messenger<Transform[]>.RemoveListener(gameObject, "SetSafetyZones", new Callback<Transform[]>(OnSetSafetyZones));
        Messenger<PlayerNode>.RemoveListener(gameObject, "SetPlayerNode", new Callback<PlayerNode>(OnSetPlayerNode));
        Messenger<Transform[], float>.RemoveListener(gameObject, "SetPatrols", new Callback<Transform[], float>(OnSetPatrols));
        Messenger<int>.RemoveListener(gameObject, "PlayersConnected", new Callback<int>(OnPlayersConnected));
        Messenger<bool>.RemoveListener(gameObject, "GetIsAI", new Callback<bool>(OnGetIsAI));
        Messenger<int>.RemoveListener(gameObject, "LevelAltered", new Callback<int>(OnLevelAltered));
        Messenger<Alert>.RemoveListener(gameObject, MsgKeys.Alert, new Callback<Alert>(OnAlert));
        Messenger<STeamCordReq>.RemoveListener(gameObject, MsgKeys.TeamCoordinateReq, new Callback<STeamCordReq>(OnTeamCordReq));
        Messenger<int, GameObject>.RemoveListener(gameObject, MsgKeys.TeamCoordinateRes, new Callback<int, GameObject>(OnTeamCordRes));

        Messenger<bool>.RemoveListener(gameObject, "PauseAI", new Callback<bool>(OnPauseAI));
        Messenger<Vector3, float, bool>.RemoveListener(gameObject, "Warped", new Callback<Vector3, float, bool>(OnWarped));
        
        //for dragon lord mode
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.ToggleDragonLordMode, new Callback<bool>(OnToggleDragonLordMode));
		Messenger<Vector3>.RemoveListener(gameObject, MsgKeys.SetDragonLordModePosition, new Callback<Vector3>(OnSetDragonLordModePosition));
		Messenger<GameObject>.RemoveListener(gameObject, MsgKeys.SetDragonLordModeNewTarget, new Callback<GameObject>(OnSetDragonLordModeNewTarget));
		Messenger<Ray, float, LayerMask, GameObject>.RemoveListener(gameObject, MsgKeys.DragonLordModeTestTargetClick, new Callback<Ray, float, LayerMask, GameObject>(OnDragonLordModeTestTargetClick));
		Messenger<bool>.RemoveListener(gameObject, "MobileJoystick", new Callback<bool>(OnMobileJoystick));
		Messenger<Transform>.RemoveListener(gameObject, "GetLiveTarget", new Callback<Transform>(OnGetLiveTarget));
		Messenger<bool>.RemoveListener(gameObject, "ClearTargets", new Callback<bool>(OnClearTargets));
		Messenger<bool>.RemoveListener(gameObject, "JoystickOverridesAI", new Callback<bool>(OnJoystickOverridesAI));
        
		//if we were dragonlord, let's cancel that so our new AI state doesn't show support
		if (m_DragonLordMode)
		{
			// Clears the click destination and tells listeners the move has ended.
			m_MoveToData.Target = null;
        	Messenger.BroadcastToAllListeners(MsgKeys.UpdateClickToMovePositionArrived);
		}
		CancelInvoke();
    }
    
    /// <summary>
    /// Get the position of a game object.
    /// This should have the capability to add a prefab position delta
    /// This will return the wrong position until amd if seeking points inside a game object is ever implemented
    /// I.E. depots
    /// </summary>
    private static Vector3 GetPosition( GameObject other )
    {
        return other.transform.position;
    }
    
    /// <summary>
    /// GetPosition overload that takes a transform instead of gameobject
    /// </summary>
    private static Vector3 GetPosition( Transform other )
    {
        return other.position;
    }

    /// <summary>
    /// Gets the position on the outside of a game object from our position
    /// </summary>
    private Vector3 GetOutsidePosition( Transform other )
    {
        return GetPosition(other);
    }
    
    /// <summary>
    /// Get our position easier
    /// </summary>
    private Vector3 MyPosition()
    {
        return m_Transform.position;
    }
    
    /// <summary>
    /// Forget range is kept squared: 450 squared is 202500, or 250 squared is 62500 in dragon lord
    /// mode.
    /// </summary>
    void UpdateRange()
    {
        if (m_DragonLordMode)
        {
            m_DistForgetTest = m_RangeForgetDragonLordMode * m_RangeForgetDragonLordMode;
        }
        else
        {
            m_DistForgetTest = m_RangeForget * m_RangeForget;
        }
    }

    void OnPauseAI(ref bool pause)
    {
        m_Paused = pause;
    }

    // Called for warp prep, and also warp landing
    void OnWarped(ref Vector3 warpPosition, ref float warpDistance, ref bool warpIsQueued)
    {
		//don't attack whatever we were ATM
		UpdateLiveTarget(null);
		m_MoveToData.ResetNextPoint();
        m_MoveToData.Target = null;
		m_ChosenRequest.Invalidate();
		m_MySentRequest.Invalidate(); //this includes only our signal, not any other responses
    }

    void OnToggleDragonLordMode(ref bool DragonLordMode)
    {
        m_DragonLordMode = DragonLordMode;
		if (null == m_Navigator)
        {
            m_Navigator = gameObject.GetComponent<PathRuntime.Navigator>();
            if (null == m_Navigator)
            {
                m_Navigator = gameObject.AddComponent<PathRuntime.Navigator>();
            }
			
        }
        m_Navigator.pathBlockingLayers = m_NavigationCollide;
        m_Navigator.takeShortcuts = false;
        SphereCollider sphere = gameObject.GetComponent<SphereCollider>();
        if (null != sphere)
        {
            m_Navigator.width = sphere.radius;
        }
        Messenger.BroadcastToAllListeners(MsgKeys.UpdateClickToMovePositionArrived);
        GameObject LiveTarget = (null != m_MoveToData.LiveTarget ? m_MoveToData.LiveTarget.gameObject : null);
        Messenger<GameObject>.BroadcastToAllListeners(MsgKeys.UpdateTargetObject, ref LiveTarget);
        m_MoveToData.ResetNextPoint();
		m_ChosenRequest.Invalidate();
		m_MySentRequest.Invalidate(); //this includes only our signal, not any other responses

        //target changed, range should change
        UpdateRange();
        // Both loops stop and restart only when the mode is turned on, so turning it off leaves
        // this component idle.
        StopCoroutine("DecideMoveTo");
        StopCoroutine("MoveToDestination");
        if (m_DragonLordMode)
        {
            StartCoroutine("DecideMoveTo");
            StartCoroutine("MoveToDestination");
        }
    }
    
	void OnMobileJoystick(ref bool enabled)
	{
		//if disabled, need to kick off AI again
		//if enabled, stop AI
		if (m_DragonLordMode)
		{
			StopCoroutine("DecideMoveTo");
	        StopCoroutine("MoveToDestination");
			// Restarting the coroutines also restarts their random start delays.
			if (false == enabled)
			{
				StartCoroutine("DecideMoveTo");
            	StartCoroutine("MoveToDestination");
			}
			else
			{
				UpdateLiveTarget(null);
				m_MoveToData.ResetNextPoint();
				m_ChosenRequest.Invalidate();
				m_MySentRequest.Invalidate(); //this includes only our signal, not any other responses
			}
		}
	}
	
	void OnGetLiveTarget(ref Transform target)
	{
		target = m_MoveToData.LiveTarget;
	}
	
	void OnClearTargets(ref bool doResetLiveTarget)
	{
		if (doResetLiveTarget)
		{
			UpdateLiveTarget(null);
		}
		m_MoveToData.ResetNextPoint();
        m_MoveToData.Target = null;
		m_ChosenRequest.Invalidate();
		m_MySentRequest.Invalidate(); //this includes only our signal, not any other responses
	}
	
	void OnJoystickOverridesAI(ref bool doJoystickOverride)
	{
		m_JoystickOverridingAI = doJoystickOverride;
	}
	
    void OnTestDragonLordTarget(ref GameObject ClickTarget, ref GameObject NewTarget)
    {
        NewTarget = GetClosestValidTargetScreenClick(ClickTarget);
    }
    
    void OnSetDragonLordModePosition(ref Vector3 NewPosition)
	{
		// One helper object is created lazily and moved on every new click.
		if(null == m_DragonLordTarget)
		{
			m_DragonLordTarget = new GameObject("DragonLordModeTarget").transform;
		}
		m_DragonLordTarget.position = NewPosition;
		m_MoveToData.ResetNextPoint();
		m_ChosenRequest.Invalidate();
		m_MySentRequest.Invalidate(); //this includes only our signal, not any other responses
		m_MoveToData.Target = m_DragonLordTarget;
		m_MoveToData.NextPoint = m_DragonLordTarget.position;
	}
    
    void OnSetDragonLordModeNewTarget(ref GameObject NewTarget)
    {
		m_ChosenRequest.Invalidate();
		m_MySentRequest.Invalidate(); //this includes only our signal, not any other responses
        if (null != NewTarget)
        {
			// In click-to-move or joystick override, movement comes from elsewhere and only the
			// live target changes.
			if( GlobalSettings.GetClickToMove() || m_JoystickOverridingAI )
			{
				//nothing, movement is separate
			}
			else
			{
				m_MoveToData.Target = NewTarget.transform;
        		m_MoveToData.NextPoint = NewTarget.transform.position;
			}
        	UpdateLiveTarget(NewTarget.transform);
        }
        else
        {
            UpdateLiveTarget(null);
            m_MoveToData.ResetNextPoint();
        }
    }

	//do a raycast to check for targets under icon
	void OnDragonLordModeTestTargetClick(ref Ray ClickRay, ref float CheckRadius, ref LayerMask LayerToCheck, ref GameObject NewTarget)
	{
		//Get the point from the click ray at 0
		float Distance = (-ClickRay.origin.z / ClickRay.direction.z);
		Vector3 CalcedPoint = ClickRay.GetPoint(Distance);
		
		//Do a sphere cast at 0
		Collider[] Colliders = Physics.OverlapSphere(CalcedPoint, CheckRadius, LayerToCheck);
		// The first valid collider overlapping that point wins.
		for (int i=0; i < Colliders.Length; ++i)
		{
			if (null == Colliders[i] || null == Colliders[i].gameObject)
				continue;
			if (IsValidTarget(Colliders[i].transform))
			{
				NewTarget = Colliders[i].gameObject;
				break;
			}
		}
		
		//if no hit, check using raycast down and find the first collider with target script, if no script, take root and find target script
		if (null == NewTarget)
		{
			//could wind up logically using ray to sphere for a cleaner check, as well as check for things in blind spot
			float FarAway = 500.0f;
			float MaxCheckLength = (Distance + FarAway);
			RaycastHit[] Hits = Physics.RaycastAll(ClickRay, MaxCheckLength, LayerToCheck);
			for (int i=0; i < Hits.Length; ++i)
			{
				if (IsValidTarget(Hits[i].transform))
				{
					NewTarget = Hits[i].transform.gameObject;
					break;
				}
			}
		}
	}
    /// <summary>
    /// Teammembers go coordinate infront of me position
    /// </summary>
    void OnTeamCordReq(ref STeamCordReq req)
    {
        // Ignored without a player node or navigator, from this ship itself, in dragon lord mode,
        // and while this ship's own request is still outstanding.
        if (null != m_AIPlayerNode && null != m_Navigator && req.sender != gameObject && false == m_DragonLordMode)
        {
            if( !m_MySentRequest.IsValid() || m_MySentRequest.Expired() )
            {
                int outTeam = -1;
                Messenger<int>.Broadcast(req.sender, "GetTeam", ref outTeam, true);
                // Only teammates' requests are queued; the team query stays -1 if the sender gives
                // no answer.
                if (m_Team == outTeam)
                {
                    m_TeamRequests.Enqueue(req);
                }
            }
        }
    }
    /// <summary>
    /// Responded coordinating position
    /// </summary>
	void OnTeamCordRes(ref int id, ref GameObject obj)
	{
        LogAI("received response from:"+obj.name+","+id);
		
		if(m_DragonLordMode)
		{
            return;
        }

        // As the responder: the sender echoed our chosen ID, so the request becomes active and
        // FindNextTarget heads for its location.
        if ( m_ChosenRequest.IsValid() && id == m_ChosenRequest.reqID )
        {
            LogAI("Res confirmed:"+id);
            m_ChosenRequest.reqActive = true;
            m_MoveToData.Target = null;
        }
        else if (m_MySentRequest.IsValid() && id == m_MySentRequest.reqID && !m_MySentRequest.reqActive)
        {
            m_TeamResponses.Enqueue(obj);
            LogAI("Queing response:"+id);
        }
	}
	/// <summary>
	/// Called when a nearby coordinated member is attacked.  
	/// </summary>
	void OnAlert(ref Alert alert)
	{
		if(null == m_AIPlayerNode || m_DragonLordMode)
            return;
		
		LogAI("received alert:"+(alert.teamID == m_Team)+","+alert.typeOfAlert);
		
		if(alert.teamID != m_Team)
            return;
		
		if (alert.typeOfAlert == Alert.AlertType.UnderAttack_ShieldBattery || alert.typeOfAlert == Alert.AlertType.UnderAttack_ShieldEmitter || alert.typeOfAlert == Alert.AlertType.UnderAttack_Base)
		{
			if (null != alert.victim && alert.victim.activeInHierarchy)
			{
				float Dist = (MyPosition() - GetPosition(alert.victim)).sqrMagnitude;
				
				// Squared distances: respond only when the victim is beyond detect range but
				// within twice the forget range. With defaults that means between 250 and 900
				// units.
				if (Dist > m_DistActiveTest && Dist < m_DistForgetTest*4.0f)
				{
					LogAI("received alert and responding to:"+alert.victim.name);
                    UpdateLiveTarget(null);
                    m_ChosenRequest.Invalidate();
                    m_MySentRequest.Invalidate(); //this includes only our signal, not any other responses
					m_MoveToData.Target = alert.victim.transform;
				}
			}
		}
	}

    void OnSetSafetyZones(ref Transform[] zones)
    {
        m_SafetyZones = zones;
    }
	
	void OnLevelAltered(ref int level)
	{
        if (m_DragonLordMode)
        {
            return;
        }

		Stats myStats = GetComponent<Stats>();
		Hardpoints hardpoints = GetComponent<Hardpoints>();
		if (null == hardpoints || null == myStats)
		{
			return;
		}
		
		int upgradePoints = myStats.GetUpgradePoints();
		
		// Runs once per upgrade point held on entry, whether or not an upgrade spends it.
		while ((upgradePoints-=1) >=0 )
		{

			// A ship package upgrade has a 1 in (loadouts + 1) chance; e.g. 3 loadouts give 25%.
			if (Random.value < 1.0f/(float)(hardpoints.GetLoadoutCount() + 1))
			{
				hardpoints.UpgradeShipUpgradePackage(true);//Don't save to profile, not needed here
			}
			else
			{
                // Starts at a random loadout and walks the ring until one upgrade succeeds, points
                // run out or the start is reached again.
                int first = Random.Range(0, hardpoints.GetLoadoutCount());
                int trys = first;

                //try upgrade random
                //We only track the actual upgrade so the math doesn't deal with the avg % invested
                bool update = false;
                do
                {
                    if (hardpoints.UpgradeLoadout(trys, true))//Don't save to profile, not needed here
                    {
                        if (m_AIPlayerNode == null)
                        {
                            Debug.LogError("AI Received LevelAltered without Player Node (" + name + ")");
                        }
                        else
                        {
                            m_AIPlayerNode.Metrics.UpgradeLoadout(trys, Vector3.zero);
                        }
                        update = true;
                        break;
                    }
                    ++trys;
                    if (trys == hardpoints.GetLoadoutCount())
                    {
                        trys = 0;
                    }
                } while (myStats.GetUpgradePoints() > 0 && trys != first);

				
				//try upgrade ship
				if (!update && myStats.GetUpgradePoints() > 0 && hardpoints.UpgradeShipUpgradePackage(true))
				{
					if (m_AIPlayerNode != null)
					{
						m_AIPlayerNode.Metrics.UpgradeLoadout(10, Vector3.zero);
					}
				}
			}
		}
	}

	
	void OnSetTargets( ref Transform[] Targets )
	{		
		m_Targets = Targets;
	}
	
	void OnSetSecondaryTargets( ref Transform[] Targets )
	{		
		m_SecondaryTargets = Targets;
	}

	void OnSetPatrols( ref Transform[] Patrols, ref float Distance )
	{
		m_Patrols = Patrols;
		m_PatrolDistance = Distance;	
	}
	
	void OnPlayersConnected( ref int Players )
	{
		if( Players < 1 )
		{
			m_Paused = true;	
		}
		else
		{
			m_Paused = false;
		}
	}
	
	/// <summary>
	/// Picks where to go without a live target. An active team request, ours or one we answered,
	/// wins first. After that the last entry of m_Targets is taken as the depot.
	/// </summary>
	protected virtual Transform FindNextTarget()
	{
		//never ignore requests
		if( m_ChosenRequest.reqActive )
		{
            if( m_ChosenRequest.IsValid() )
			{
                LogAI("targeting req:"+m_ChosenRequest.reqID);
				return m_ChosenRequest.location;
			}
			else
			{
				m_ChosenRequest.Invalidate();
			}
		}
		else if( m_MySentRequest.reqActive )
		{
			if( m_MySentRequest.IsValid() )
			{
                LogAI("targeting res:"+m_MySentRequest.reqID);
				return m_MySentRequest.location;
			}
			else
			{
				m_MySentRequest.Invalidate();
			}
		}

		
		if( null != m_Targets && m_Targets.Length > 0 )
		{
			System.Collections.Generic.List<Transform> potentialTargets = new System.Collections.Generic.List<Transform>(m_TargetsToConsider);
			//First assume the depot is the last in the list of target objects
			Transform depot = m_Targets[m_Targets.Length-1];
			bool depotInvuln = false;
			
			if(null != depot)
			{
				EnergyPool.Type type = EnergyPool.Type.HEALTH;
				Messenger<EnergyPool.Type, bool>.Broadcast(depot.gameObject, MsgKeys.GetInvulnerable, ref type, ref depotInvuln, true);
			}

			if( depotInvuln ) //if the depot (no matter what game mode) is invulnerable this means all points are invulnerable
			{
				// Capture points are tried only in Capture mode, by ships that don't follow an
				// originator, unless m_IgnoreCapturePoints is set.
				if( GameMode.GameModeEnum.Capture == m_CurrentGameType && 0.0f == m_DistanceToFollowOriginator && !m_IgnoreCapturePoints )
				{
					Transform CPTarget = GetCPTarget();
					if( null != CPTarget )
					{
						return CPTarget;
					}
				}
					
				//if depot invulnerable, means game mode is not capture. attack any inner turrets
				Transform tmpTarget = BuildPotentialTargetList(m_Targets, potentialTargets, m_TargetsToConsider);
				if(null != tmpTarget)
				{
					return tmpTarget;
				}
				else if (0 == potentialTargets.Count && null != m_SecondaryTargets && m_SecondaryTargets.Length > 0)
				{
					tmpTarget = BuildPotentialTargetList(m_SecondaryTargets, potentialTargets, m_TargetsToConsider);
					if( null != tmpTarget )
					{
						return tmpTarget;
					}
				}
			}
			else
			{
				//This is the Depot, The "OriginTarget"
				potentialTargets.Add(depot);
			}
			
			if (0 < potentialTargets.Count)
			{
				// Chooses uniformly among the candidates. With a player node, 45% of picks
				// (Random.value above 0.55) also ask teammates to attack.
				Transform TargetCP = potentialTargets[Random.Range(0, potentialTargets.Count)] ;
				if (null != m_AIPlayerNode && Random.value > 0.55f)
				{
					SendRequest(STeamCordReq.ECordType.ATTACK, TargetCP);
				}
				return TargetCP;
			}
		}
		else if ( GameMode.GameModeEnum.Capture == m_CurrentGameType && 0.0f == m_DistanceToFollowOriginator )
		{
			return GetCPTarget();
		}

		return null;
	}
	
	Transform GetCPTarget()
	{
		//check which capture point we should be going for
		CapturePoint[] cps = GetCapturePoints();
		if( null != cps )
		{
			Transform closestCP = GetClosestCPTarget(cps);
			if( null != closestCP && null != m_AIPlayerNode && Random.value > 0.55f )
			{
				SendRequest(STeamCordReq.ECordType.ATTACK, closestCP);
			}
			return closestCP;
		}
		return null;
	}

    CapturePoint[] GetCapturePoints()
    {
        CapturePoint[] capturePoints = null;
        Messenger<CapturePoint[]>.BroadcastToAllListeners("GetCapturePoints", ref capturePoints);
        return capturePoints;
    }

    Transform GetClosestCPTarget(CapturePoint[] capturePoints)
    {
        if (capturePoints == null || capturePoints.Length == 0)
        {
            return null;
        }

        CapturePoint cp = null;
        Transform cpTransform = null;
        float closestDistance = float.MaxValue;

        for (int i = 0; i < capturePoints.Length; ++i)
        {
            CapturePoint capturePoint = capturePoints[i];
            if (null == capturePoint)
            {
                continue;
            }
            // Only points not owned by this team are candidates.
            if (m_Team != capturePoint.m_OwningTeam )
            {
                Transform tmpTransform = capturePoint.transform;
                float distance = (GetPosition(tmpTransform) - MyPosition()).sqrMagnitude;

                if (distance < closestDistance)
                {
                    cp = capturePoint;
                    cpTransform = tmpTransform;
                    closestDistance = distance;
                }
            }
        }

        // A spawner on the chosen point redirects to its nearest spawned turret.
        if (null != cp && null != cp.m_Spawner && m_Team != cp.m_OwningTeam)
        {
            Transform[] turrets = cp.m_Spawner.GetSpawnedTurrets();
            if (turrets != null)
            {
                closestDistance = float.MaxValue;
                for (int i = 0; i < turrets.Length; ++i)
                {
                    if (turrets[i] != null)
                    {
                        float distance = (GetPosition(turrets[i]) - MyPosition()).sqrMagnitude;
                        if (distance < closestDistance)
                        {
                            cpTransform = turrets[i];
                            closestDistance = distance;
                        }
                    }
                }
            }
        }
        //if we got this far, take a random capture point.
        if (cp == null)
        {
            cp = capturePoints[Random.Range(0, capturePoints.Length)];
            if (cp != null)
            {
                cpTransform = cp.transform;
            }
        }

        return cpTransform;
    }

	/// <summary>
	/// The sub call from FindNextTarget to cycle through potential targets
	/// </summary>
	Transform BuildPotentialTargetList(Transform[] Targets, System.Collections.Generic.List<Transform> potentialTargets, int considerTargets )
	{
		//Make a list of potential targets
		for( int i = 0; i < Targets.Length; ++i )
		{
			if( null == Targets[i] )
			{
				continue;
			}
			
            //Determine if our target is Invulnerable
			bool IsInvulnerable = false;
			EnergyPool.Type type = EnergyPool.Type.HEALTH;
			Messenger<EnergyPool.Type, bool>.Broadcast(Targets[i].gameObject, MsgKeys.GetInvulnerable, ref type, ref IsInvulnerable, true);
			if (IsInvulnerable)
				continue;
            
			//Determine if the target is in a depot with invulnerability, this doesn't necessarily mean its invulnerable
			type = EnergyPool.Type.HEALTH;
			Messenger<bool, EnergyPool.Type>.Broadcast(Targets[i].gameObject, MsgKeys.GetDepotInvulnerable, ref IsInvulnerable, ref type, true);
			if (IsInvulnerable)
				continue;

			//dont' attack minions
			bool isAI = false;
			Messenger<bool>.Broadcast(Targets[i].gameObject, "GetIsAI", ref isAI, true);
			if( false == isAI )
			{
				return Targets[i];
			}			
			
			potentialTargets.Add(Targets[i]);
						
			// Only equality is tested, so a limit of 0 or less collects every AI target.
			if(potentialTargets.Count == considerTargets)
			{
				//All done consider
				break;
			}
		}
		
		return null;
	}
   
	void SendRequest(STeamCordReq.ECordType type, Transform finalTarget)
    {
		//overwrite our request instead of waiting for it to expire
		m_MySentRequest = new STeamCordReq(type, finalTarget, gameObject);
		LogAI("sending request:" + m_MySentRequest.reqID);
		Messenger<STeamCordReq>.BroadcastToAllListeners(MsgKeys.TeamCoordinateReq, ref m_MySentRequest);
		//clear any current res
		m_ChosenRequest.Invalidate();
		
		//our last best guess at where we desired to be, is fine just remove
		m_TeamResponses.Clear();
        // Pending requests from others are dropped too, so this ship doesn't answer one while its
        // own is out.
        m_TeamRequests.Clear();
	}
	
	Transform FindNextPatrol()
	{
		//Find the next patrol if any
		if( null != m_Patrols )
		{
			// Returns the first non-null patrol at or after m_PatrolIndex. Since the index only
			// grows, no patrol is returned once past the end.
			for( int i = m_PatrolIndex; i < m_Patrols.Length; ++i )
			{
				if( null == m_Patrols[i] )
				{
					continue;
				}
				
				return m_Patrols[i];
			}
		}
		
		return null;
	}
	
	Transform GetClosestValidTarget()
	{
		float ClosestDistance = float.MaxValue;
		Transform ClosestTransform = null;

        HashSet<Collider> nearbyEnemies = null;
        Messenger<HashSet<Collider>>.Broadcast(gameObject, "GetNearEnemies", ref nearbyEnemies, true);
        // Candidates come from this ship's near-enemy set and must lie within detect range (250
        // squared, 62500, by default) and pass IsValidTarget.
        if (nearbyEnemies == null || nearbyEnemies.Count == 0)
        {
            return null;
        }

        foreach( Collider tmpCollider in nearbyEnemies )
        {
            if( null == tmpCollider )
            {
                continue;
            }
            Transform tmpTransform = tmpCollider.transform;
            //Testing position instead of collider directly
            
            float distance = (GetPosition(tmpTransform) - MyPosition()).sqrMagnitude;
            if (distance < ClosestDistance && distance <= m_DistActiveTest && IsValidTarget(tmpTransform))
            {
                ClosestDistance = distance;
                ClosestTransform = tmpTransform;
            }
        }

		return ClosestTransform;
	}
    /// <summary>
    /// Gets the closest target with a screen click target to use as a reference point
    /// </summary>
    GameObject GetClosestValidTargetScreenClick(GameObject ClickTarget)
    {
        float ClosestDistance = float.MaxValue;
		GameObject ClosestObject = null;

        HashSet<Collider> nearbyEnemies = null;
        Messenger<HashSet<Collider>>.Broadcast(ClickTarget, "GetNearEnemies", ref nearbyEnemies, true);
        if (nearbyEnemies == null)
        {
            return null;
        }

        foreach( Collider tmpCollider in nearbyEnemies )
        {
            if( null == tmpCollider )
            {
                continue;
            }
            Transform tmpTransform = tmpCollider.transform;
            //Testing position instead of collider directly
            
            float distance = (GetPosition(tmpTransform) - GetPosition(ClickTarget)).sqrMagnitude;
            if (distance < ClosestDistance && distance <= m_DragonLordTargetClickRange && IsValidTarget(tmpTransform))
            {
                ClosestDistance = distance;
                ClosestObject = tmpTransform.gameObject;
            }
        }

		return ClosestObject;
    }
	
	/// <summary>
	/// A valid target is active and on another team, or teamless and not AI. It must also have
	/// positive weight in m_TargetWeights (teamless objects skip that check) and not be cloaked
	/// unless m_SeesThroughStealth. It must carry an EnergyPool and, unless m_IgnoreInvuln, not be
	/// invulnerable.
	/// </summary>
	bool IsValidTarget(Transform TestTransform)
	{
		GameObject TestObject = TestTransform.gameObject;
		
		bool valid = false;
		if (TestObject.activeInHierarchy)
		{		
			// -1 is what an object with no GetTeam listener reports.
			int Team = -1;
			Messenger<int>.Broadcast(TestObject, "GetTeam", ref Team, true);
			if (Team != m_Team)
			{
                float weight = Projectile.GetTargetDistribution(m_TargetWeights, TestObject);
                if (weight <= 0.0f)
                {
                    return false;
                }
				//do we see through stealth?
				if (m_SeesThroughStealth)
				{
					valid = true;
				}
				else
				{
					//If not ours, check if the target is cloaked
					bool isCloaked = false;
					Messenger<bool>.Broadcast(TestObject, "GetIsCloaked", ref isCloaked, true);
					if (!isCloaked)
					{
						valid = true;
					}
				}
			}	
			else if (Team == -1)
			{
				bool isAI = false;
				Messenger<bool>.Broadcast(TestObject, "GetIsAI", ref isAI, true);
				if (isAI)
				{
					return false;
				}

				//do we see through stealth?
				if (m_SeesThroughStealth)
				{
					valid = true;
				}
				else
				{
					//If not ours, check if the target is cloaked
					bool isCloaked = false;
					Messenger<bool>.Broadcast(TestObject, "GetIsCloaked", ref isCloaked, true);
					if (!isCloaked)
					{
						valid = true;
					}
				}
			}
			
			if (valid)
			{//Filter out some safety stuff
				EnergyPool EmergencyPoolTest = TestObject.GetComponent<EnergyPool>();
				if (null != EmergencyPoolTest)
				{
						if (!m_IgnoreInvuln)
						{
							//Determine if our target is Invulnerable
							bool IsInvulnerable = false;
							EnergyPool.Type type = EnergyPool.Type.HEALTH;
							Messenger<EnergyPool.Type, bool>.Broadcast(TestObject, MsgKeys.GetInvulnerable, ref type, ref IsInvulnerable, true);
							if (IsInvulnerable)
								return false;
				            
							//Determine if the target is in a depot with invulnerability, this doesn't necessarily mean its invulnerable
							type = EnergyPool.Type.HEALTH;
							Messenger<bool, EnergyPool.Type>.Broadcast(TestObject, MsgKeys.GetDepotInvulnerable, ref IsInvulnerable, ref type, true);
							if (IsInvulnerable)
								return false;
						}
				}
				else
				{
					valid = false;
				}
			}
		}
		
		return valid;
	}
	
	/// <summary>
	/// Keeps the live target while it stays valid and within forget range, unless ForceClosest.
	/// Otherwise it switches to the closest valid target, which may be null.
	/// </summary>
	void UpdateBestTarget(bool ForceClosest)
	{
		if( null != m_MoveToData.LiveTarget && !ForceClosest )
		{
			Vector3 LiveTargetPostion = GetPosition(m_MoveToData.LiveTarget);
			float Dist = (MyPosition() - LiveTargetPostion).sqrMagnitude;
			
			if (Dist <= m_DistForgetTest && IsValidTarget(m_MoveToData.LiveTarget))
			{
				return;
			}
		}
		
		UpdateLiveTarget(GetClosestValidTarget());
	}
	
	public void OnDestroy()
	{
		// Only a standalone game, neither server nor connected client, announces the destruction.
		if(!uLink.Network.isServerOrCellServer)
		{
			if(!(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected))
			{
				Messenger.BroadcastToAllListeners("TutorialAIDestroyed");
			}
		}
	}

	void OnNewPath(PathRuntime.Path path)
	{
		m_CurrentPath = path;
		
		// The segments are copied, so the pruning below leaves the path's own segment list
		// untouched.
		m_Connections.Clear();
		foreach(Connection connection in path.Segments)
		{
			m_Connections.Add(connection);
		}
		
		if( null != m_CurrentPath && m_Connections.Count > 0)
		{
			//Ok, for now, we are going to potentially change the path, build direct
			Vector3 lastPoint = m_CurrentPath.EndPosition;
			// Walks from the end toward the start and drops each connection whose To node contains
			// the last kept point or whose From has a direct line to it. This skips nodes the ship
			// can fly past. Index 0 is never removed by this loop.
			for (int i = m_Connections.Count - 1; i > 0; --i)
			{
				bool DirectPath = m_Navigator.DirectPath(lastPoint, m_Connections[i].From.Position);

				if( m_Connections[i].To.Contains(lastPoint) || DirectPath)
				{
					m_Connections.RemoveAt(i);
				}
				else
				{
					lastPoint = m_Connections[i].To.Position;
				}
			}

			Vector3 beginPoint = m_CurrentPath.StartPosition;
			bool StartDirectPath = m_Navigator.DirectPath(lastPoint, beginPoint);
			// The first connection is only dropped while at least two remain, so a one-connection
			// path keeps its node.
			if (m_Connections.Count > 1)
			{
				if( m_Connections[0].From.Contains(beginPoint) || StartDirectPath)
				{
					m_Connections.RemoveAt(0);
				}
			}
		}

		// Restarts progress at STARTUP and clears the pending-seek flag, which lets FindNewPath
		// seek again.
		ResetPathData();
	}

	void OnPathUnavailable()
	{
		Vector3 pos = MyPosition();
        LogAI(pos.x+","+pos.y+",:Pathfinding unavailable.");
		//Triggered when we can never pathfind, try to clear target
		OnTargetUnreachable();
	}
	
	void OnTargetUnreachable()
	{
		Vector3 pos = MyPosition();

		LogAI(pos.x+","+pos.y+",:Could not pathfind to target:"+m_LastPathLocation);
		// Clearing the path and the pending flag lets a later cycle seek again.
		m_CurrentPath = null;
		m_WaitingOnPath = false;
		m_LastPathLocation = Vector3.zero;
	}

	/// <summary>
	/// Gets the path to target destination
	/// also considers flee/deposit movements
	/// </summary>
	IEnumerator DecideMoveTo()
	{
		// A random start delay spreads the cycles of many ships apart.
		yield return new WaitForSeconds(Random.Range(0.0f, 0.35f));
		
		while( true )
		{
			//Has distraction time passed
			bool forceLookForClosest = false;
			// Outside custom dragon lord targeting, the live target is re-chosen once
			// m_DistractionTime (2 s) has passed since it was acquired.
			if( !m_DragonLordMode || !m_DragonLordCustomTargetting)
			{
				if( Time.time - m_MoveToData.TargetAquiredTime > m_DistractionTime )
				{
					forceLookForClosest = true;
				}
			}
				
			UpdateBestTarget(forceLookForClosest);
			
			//reset patrol status
			bool atPatrol = false;
			
			//IF we do not have a target, check patrols then possible turret seek
			if (null == m_MoveToData.LiveTarget || (m_DragonLordMode && m_MoveToData.Target == m_DragonLordTarget))
			{
				//do we have a patrol, if so, go there
				Transform goTo = FindNextPatrol();
				if( null == goTo )
				{
					//look for my team members who need help
					if( m_TeamRequests.Count > 0 && !m_ChosenRequest.IsValid() && 
                        ( !m_MySentRequest.IsValid() || m_MySentRequest.Expired() ) )
					{
					 	//select closest request
						float distLeast = float.MaxValue;
						STeamCordReq selReq = new STeamCordReq();
						foreach(STeamCordReq req in m_TeamRequests)
						{
							if( !req.IsValid() || req.Expired() )//just iteratte all
							{
								continue;
							}
							float dist = (MyPosition()-GetPosition(req.location)).sqrMagnitude;
							if( dist < distLeast )
							{
								distLeast = dist;
								selReq = req;
							}
						}
						//clear teamrequests
						m_TeamRequests.Clear();
						
						// float.MaxValue still here means every queued request was stale.
						if( distLeast != float.MaxValue )
						{
							m_ChosenRequest = selReq;
							LogAI("responding to:"+selReq.sender.name+","+selReq.reqID);
							GameObject childTarget = gameObject;
							// The response goes only to the sender with its reqID; the sender
							// confirms by echoing the same ID back.
							Messenger<int, GameObject>.Broadcast(selReq.sender, MsgKeys.TeamCoordinateRes, ref selReq.reqID, ref childTarget, true);
						}
					}
				
					// A chosen request the sender never confirmed within its two seconds is
					// abandoned.
					if( m_ChosenRequest.IsValid() && m_ChosenRequest.Expired() )
					{
						LogAI("no response from:"+m_ChosenRequest.sender.name+","+m_ChosenRequest.reqID);
						m_ChosenRequest.Invalidate();
					}
					
                    //pick a member who responded the closest 
					if(  m_MySentRequest.IsValid() && (!m_MySentRequest.Expired()) && m_TeamResponses.Count > 0 )
					{
						//select
						m_MySentRequest.reqActive = true;
						m_MoveToData.Target = null;
						//select closest response
						GameObject bestTarget = null;
						float distLeast = float.MaxValue;
						foreach(GameObject obj in m_TeamResponses)
						{
							if( null == obj )
							{
								continue;
							}
							float dist = (MyPosition()-GetPosition(obj)).sqrMagnitude;
							if( dist < distLeast )
							{
								distLeast = dist;
								bestTarget = obj;
							}
						}
						//clear teamrequests
						m_TeamResponses.Clear();
						
						if( null != bestTarget )
						{
							LogAI("Responding to closest helper("+bestTarget.name+"):"+m_MySentRequest.reqID);
                            
							GameObject childTarget = gameObject;
							Messenger<int, GameObject>.Broadcast(bestTarget, MsgKeys.TeamCoordinateRes, ref m_MySentRequest.reqID, ref childTarget, true);
						}
					}
					
				
					//if we don't have a target (after request and patrol checked)
					if( null == m_MoveToData.Target )
					{
						m_MoveToData.Target = FindNextTarget();
					}
					//clear team request if we're done
					else
					{
						//if targeting a friendly, make sure to clear it when we've reached it
						int cordTeam = -2;
						Messenger<int>.Broadcast(m_MoveToData.Target.gameObject, "GetTeam", ref cordTeam, true);
						if(cordTeam == m_Team || cordTeam == -2) //-2 is depot
						{
							// Arrival at a friendly or teamless target is measured in XY only,
							// within 75 units by default.
							Vector3 to = MyPosition() - GetPosition(m_MoveToData.Target);
							to.z = 0.0f;
							float dist = to.sqrMagnitude;	
							float testWithin = 75.0f;
							if (m_DragonLordMode && m_MoveToData.Target == m_DragonLordTarget)
							{
								if( GlobalSettings.GetClickToMove() || m_JoystickOverridingAI )
								{
									testWithin = 5.0f; 
								}
								else if( null == m_MoveToData.LiveTarget )
								{
									testWithin = 5.0f; 
								}
								else
								{
									testWithin = 50.0f; //this should be more than FindNewPathDistance, because nav can push away from reaching the target. if it keeps failing to find a path, its because it runs a goal within its paths it decided will take it outside of everything, so a near goal tells the nav system to just make the player NOT go to targets instead of say, overshoot.
								}
							}

							if (dist < (testWithin)*(testWithin))
							{
								LogAI("reached friendly target, clearing");
								// Reaching a request's location also ends that request.
								if( m_ChosenRequest.IsValid() && m_ChosenRequest.location == m_MoveToData.Target )
								{
									m_ChosenRequest.Invalidate();
								}
								
								m_MoveToData.Target = null;
								if (m_DragonLordMode)
								{
									Messenger.BroadcastToAllListeners(MsgKeys.UpdateClickToMovePositionArrived);
								}
							}
						}
					}
				}
				else
				{
					atPatrol = true;
				}
			}
			
			//check for fleeing and depositing towards target, 
			ConsiderTargets();
			
			// Each cycle restarts following the target's transform; path steps switch back to
			// NextPoint when needed.
			m_MoveToData.ResetNextPoint();
    
			//Only set this if Target  not set
			if( m_DistanceToFollowOriginator > 0.0f && null == m_Originator ) 
			{
				//Attempt to get our projectile to see if we have an originator
				Projectile selfProjectile = GetComponent<Projectile>();
				if(null != selfProjectile)
				{
					m_Originator = selfProjectile.GetOriginatingGameObject();
				}
			}
			
			//Go back to originator
			m_FlyingToOriginator = false;
			// With nothing else to do, a ship spawned from a projectile flies back to its
			// originator.
			if( null == m_MoveToData.Target && null != m_Originator )
			{
				m_MoveToData.Target = m_Originator.transform;
				m_FlyingToOriginator = true;
			}
				
			//Stop moving while paused or without a target
			//check again to make sure in case ConsiderTargets modifies paused
			if ((m_Paused && !m_DragonLordMode) || null == m_MoveToData.Target)
			{
				//if no destination, just stop all acceleration
				
				//Just do boost towards target, if target is null just do 0 boost
				if (!m_JoystickOverridingAI)
				{
					if(	!m_DragonLordMode || !GlobalSettings.GetMobileJoystick() )
					{
						m_LastThrust = 0;
						m_LastAfterburner = false;
						m_LastAfterBurnerTime = Time.time;
						Messenger<float, bool>.Broadcast(gameObject, "SetThrust", ref m_LastThrust, ref m_LastAfterburner, true);
						
						//Just do rotation towards target, if target is null just rotate 0
						m_LastRotate = 0;
						if (!InputHandler.swivelMode)
						{
							Messenger<float>.Broadcast(gameObject, "SetRotate", ref m_LastRotate, true);
						}						
					}
				}
				
				if (m_DragonLordMode)
				{
					yield return null;
				}
				else
				{
					// Idle waits last a full second outside dragon lord mode.
					yield return new WaitForSeconds(1.0f);
				}
			}
			else
			{
		        Vector3 Target = GetOutsidePosition( m_MoveToData.Target );
				Vector3 to = Target - MyPosition();
				if (atPatrol)
				{
					float DistanceToTarget = to.magnitude;
					// Patrol points advance once within m_PatrolDistance; zero keeps the ship on
					// the same point.
					if (m_PatrolDistance > 0.0f && DistanceToTarget < m_PatrolDistance)
					{
						m_PatrolIndex++;
					}
				}
				
				if( null != m_Navigator )
				{
					//Determine if we can direct our ship at the target or if we need to navigate there
					if (!m_DragonLordMode && !m_Navigator.DirectPath( MyPosition(), Target ) )
					{
						//Are we out of our path or collided with a target?
						if( null == m_CurrentPath || (Target - m_LastPathLocation).magnitude > m_FindNewPathDistance )
						{
							//Ok, we need a path, seek one out
							FindNewPath(Target);
							
							//Once we have found it, the connection point will be trackable and closer
						}
						else if( null != m_CurrentPath )
						{
							//either go to next path, or if on final path..go to target position
							//set our path
							m_MoveToData.NavUseTarget = false;
							float pathingDistance = m_PathDistance;
							if( m_Connections.Count > 0 )
							{
								// Runs once per path, moving the index from STARTUP to FIRSTRUN in
								// the same cycle.
								if (m_PathIndex == (int)EPathMode.STARTUP)
								{
									m_StartShortcut = m_Navigator.DirectPath(MyPosition(), m_Connections[0].To.Position);
									m_PathIndex++;
								}
								
								if (m_PathIndex == (int)EPathMode.FIRSTRUN)
								{
									//if this hit it means we're close to the start
									if (m_StartShortcut)
									{
										m_MoveToData.NextPoint = m_Connections[0].To.Position;
										pathingDistance = m_Connections[0].To.Radius;
									}
									else
									{
										m_MoveToData.NextPoint = m_Connections[0].From.Position;
										pathingDistance = m_Connections[0].From.Radius;
									}
								}
								else if (m_PathIndex < m_Connections.Count)
								{
									m_MoveToData.NextPoint = m_Connections[m_PathIndex].To.Position;
									pathingDistance = m_Connections[m_PathIndex].To.Radius;
								}
								else
								{
									m_MoveToData.NextPoint = m_CurrentPath.EndPosition;//Not in final yet
									
									if (null != m_CurrentPath.EndNode)
									{
										pathingDistance = m_CurrentPath.EndNode.Radius;
									}
								}
							}
							else
							{
								//no connections, figure out a way to get where we are going
								m_MoveToData.NextPoint = m_CurrentPath.EndPosition;
								
								//still need radius testing
								if (null != m_CurrentPath.EndNode)
								{
									pathingDistance = m_CurrentPath.EndNode.Radius;
								}
							}
							
							// Getting within the node's radius advances the index; e.g. with 3
							// connections it goes -1, 0, 1, 2, then 3 steers to the end.
							if ((MyPosition() - m_MoveToData.NextPoint).magnitude < pathingDistance)
							{
								m_PathIndex++;
								// Past the last connection the ship's own position becomes the
								// last path location, so the repath distance check measures from
								// here.
								if (m_PathIndex > m_Connections.Count)
								{
									m_LastPathLocation = MyPosition();
								}
							}
							
							//From the position we want to go to, see if its a clear path
							if( !m_Navigator.DirectPath( MyPosition(), m_MoveToData.NextPoint ))
							{
								//otherwise, find a new path
								FindNewPath(Target);
							}
						}
					}
					else
					{
						//Just move towards it
						m_MoveToData.NextPoint = Target;
						// Dropping the path makes the next blocked line seek afresh instead of
						// resuming old nodes.
						m_CurrentPath = null;
					}
				}
			}
			
			if( m_DragonLordMode )
			{
				yield return null;
			}
			else
			{
				// A random 0.25–0.35 s cadence keeps ships from updating in lockstep.
				yield return new WaitForSeconds(Random.Range(0.25f, 0.35f));
			}
		}
	}
	
	/// <summary>
	/// Sphere-casts between two points with half the navigator width as radius. Hits on targetObj's
	/// or this ship's own hierarchy are ignored, and any other hit means no direct line. With no
	/// blocking layers the line is always clear.
	/// </summary>
	public bool DirectPath(Vector3 fromPosition, Vector3 toPosition, Transform targetObj)
	{
		//this is the stupidest thing i've ever written for ai code...becuase godheads couldn't easily sort layers from one another
		if(0 == (int)m_Navigator.pathBlockingLayers)
		{
			return true;
		}
		
		//NOTE: There is a cast agains a turrets spaceship collider box, it should use the cast real spaceship collider
		
        Vector3 directLine = toPosition - fromPosition;
        RaycastHit[] hits = Physics.SphereCastAll(new Ray(fromPosition, directLine), m_Navigator.width/2, directLine.magnitude, m_Navigator.pathBlockingLayers);
		for (int i = 0; i < hits.Length; ++i)
		{
				if(!CheckAgainstParents(targetObj, hits[i].transform) && !CheckAgainstParents(m_Transform, hits[i].transform))
				{
					return false;
				}
		}
		
        return true;
	}
	
	/// <summary>
	/// True when objWithParents is targetObj or any ancestor of it; a null targetObj never matches.
	/// </summary>
	bool CheckAgainstParents(Transform targetObj, Transform objWithParents)
	{
		//start with the commander ship, test all the chilren to see if we hit it
		//this means a path cant go through detail turrets/parts on our ships..but who cares, we still have wings and can go around
		if (null != targetObj)
		{
			for(Transform tmpObj = objWithParents; null != tmpObj; tmpObj = tmpObj.parent)
			{
				if (tmpObj == targetObj)
				{
			        return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Negative sentinels ahead of the connection indexes. STARTUP decides once whether the first
	/// connection's To is directly reachable, and FIRSTRUN steers to the first node. Indexes
	/// 0..Count-1 steer to each To, and anything past that steers to the path end.
	/// </summary>
	private enum EPathMode
	{
		STARTUP = -2,
		FIRSTRUN = -1,
	}
	
	/// <summary>
	/// This begins the seek process to find a new path
	/// </summary>
    /// <param name="destLocation">The position that we want to find a path to</param>
	private void FindNewPath(Vector3 destLocation)
	{
		//this should be the shortest term tempfix for AI infinite mass seeking, eventually i want a spacing system in place with blur action and spawns
		//maybe if seeking is too low, then just check the path, then flee wherever, not seek
		if(Time.realtimeSinceStartup - m_LastSeekTime > m_SearchFrequency && !m_WaitingOnPath)
		{		
			m_LastSeekTime = Time.realtimeSinceStartup;
            //Reset the current path
            m_CurrentPath = null;
            // Stored so later cycles can tell how far the target has moved since this seek.
            m_LastPathLocation = destLocation;

            //Run seek and update on return
			m_WaitingOnPath = true;
            m_Navigator.targetPosition = destLocation;
            m_Navigator.ReSeek();
		}
	}
    
    /// <summary>
    /// This finds the closests safety zone
    /// </summary>
	private Transform FindClosestSafetyZone()
	{
		if( null != m_SafetyZones )
		{
			float closest = float.MaxValue;
			Transform safetyZone = null; 
			Vector3 pos = MyPosition();
			
			//Find out which safety zone is closest
			for( int i = 0; i < m_SafetyZones.Length; ++i )
			{
				if( null == m_SafetyZones[i] )
				{
					continue;
				}
				
				//Get the distance from myself to the safety zone
				float distance = (GetPosition(m_SafetyZones[i]) - pos).sqrMagnitude;
				if( distance < closest )
				{
					closest = distance;
					safetyZone = m_SafetyZones[i];
				}
			}
			
			return safetyZone;
		}
			
		return null;
	}

    /// <summary>
    /// This takes note of our health percent and considers fleeing and depositing
    /// </summary>
    protected virtual void ConsiderTargets()
    {
		//Only consider fleeing if our targets length is > 0
		if( 0.0f != m_FleePercent && null != m_SafetyZones && m_SafetyZones.Length > 0 )
		{
			EnergyPool.Type type = EnergyPool.Type.HEALTH;
	        float percentHealth = 0;
	        Messenger<EnergyPool.Type, float>.Broadcast(gameObject, "GetEnergyPercent", ref type, ref percentHealth, true);
	        // Fleeing starts under m_FleePercent (25%) health and, once begun, lasts across cycles
	        // until the stop test passes.
	        if (percentHealth < m_FleePercent || m_Fleeing)
	        {
				//Could be depot invulnerable, which setting to 0 
				//would effectively turns off warnings, but shouldn't really
				//meet this code block
				bool depotInvuln = false;
                type = EnergyPool.Type.HEALTH;

                Messenger<bool, EnergyPool.Type>.Broadcast(gameObject, MsgKeys.GetDepotInvulnerable, ref depotInvuln, ref type);
				//if depot invulnerable and we have near full health(only because i want it to stop instantly once it has full)
	            if((depotInvuln && (percentHealth >= 0.95f)) ||
                    (!depotInvuln && percentHealth > 0.5f))
                {
                    //We are fine break out of no targets
                    m_Fleeing = false;
                    m_MoveToData.Target = null;
                }
	            else
	            {		
			        //do not go to a safety zone as a low health, if we are near a target
	                if( null != m_MoveToData.Target )
		        	{
						//does our current target have a better health than us?
						float TargetPercentHealth = 0;
		            	Messenger<EnergyPool.Type, float>.Broadcast(m_MoveToData.Target.gameObject, "GetEnergyPercent", ref type, ref TargetPercentHealth, true);
		            	// A target with a lower health fraction than this ship keeps it fighting.
		            	if (TargetPercentHealth < percentHealth)
		            	{
							//current target worse than us, dont flee.
			        		return;
						}
					}
	                
	                Transform safetyZone = FindClosestSafetyZone();
	                // ARAM mode never flees; the deposit branch below has the same rule.
	                if(null != safetyZone && m_CurrentGameType != GameMode.GameModeEnum.ARAM)
	                {
	                    m_Fleeing = true;
	                    m_MoveToData.Target = safetyZone;
	                    return;
	                }
	            }
			}
		}

		if(null == m_MoveToData.LiveTarget )
		{
			//consider depositing only when we can not target anything, otherwise we stop when we have scrap and attack
	        //Only consider depositing if our targets length is > 0
	        if( 0.0f != m_DepositPercent && null != m_SafetyZones && m_SafetyZones.Length > 0 )
	        {
	            float percentScrap = 0;

                Messenger<float>.Broadcast(gameObject, "GetScrapPercent", ref percentScrap, true);
                // Depositing starts at m_DepositPercent (80%) scrap and continues until scrap is
                // exactly 0.
                if (percentScrap >= m_DepositPercent || m_Depositing)
		    	{
		            if (percentScrap == 0)
		            {
		                m_Depositing = false;
		                m_MoveToData.Target = null;
		            }
		            else
		            {
						Transform depositZone = FindClosestSafetyZone();
						//deposit are also free. always take them
		                if (null != depositZone && m_CurrentGameType != GameMode.GameModeEnum.ARAM)
		                {
		                    m_Depositing = true;
		                    m_MoveToData.Target = depositZone;
		                    return;
		                }
		            }
		    	}
			}
		}
		else if (!m_DragonLordMode)
		{
			// With a live target outside dragon lord mode, the live target overrides patrols and
			// requests. Fleeing and depositing return before this point.
			m_MoveToData.SetTargetToLive();
		}
    }

	/// <summary>
	/// Responsible for actually navigation towards the given target
	/// </summary>
	IEnumerator MoveToDestination()
	{
		//Delay to update
		yield return new WaitForSeconds(Random.Range(0.0f, 0.1f));
		
		while (true)
		{
			//joystick is steering, wait for it
			if ((m_DragonLordMode || m_JoystickOverridingAI) && (!GlobalSettings.GetMobileAutoFire() && GlobalSettings.GetMobileJoystick()))
			{
				yield return null;
				continue;
			}
			
			float DistanceToPlayer = 0.0f;
			float ToPlayerDOT = 0.0f;
			Vector3 RigidBodyForward = Vector3.right;
			
			Vector3 dest = m_MoveToData.GetPosition();
			bool useMouseTarget = false;
			// A zero destination gets no thrust, and weapons then fire only with a live target or
			// auto fire.
			if ((m_Paused && !m_DragonLordMode) || Vector3.zero == dest)
			{
				//just point forward with no thrust
				useMouseTarget = true;
			}
			
			//check if we are in mobile joystick mode dragonlord only, then we need the ship to face towards target
			if (m_DragonLordMode && GlobalSettings.GetMobileJoystick() && !GlobalSettings.GetMobileAutoFire())
			{
			 	useMouseTarget = true;
				RigidBodyForward = this.transform.right;
				if (false == Utilities.AreFloatsEqual(RigidBodyForward.z, 0.0f))
				{
					RigidBodyForward.z = 0.0f;
					RigidBodyForward.Normalize();
				}
				Vector2 normalizedLiveTargetDirection;
				if (null != m_MoveToData.LiveTarget)
				{
					Vector3 myPos = MyPosition();
					normalizedLiveTargetDirection = new Vector2(dest.x - myPos.x, dest.y - myPos.y);
				    normalizedLiveTargetDirection.Normalize();
				}
				else
				{
					normalizedLiveTargetDirection = new Vector2(RigidBodyForward.x, RigidBodyForward.y);
				}
				float angle = InputHandler.AngleFromDirection(normalizedLiveTargetDirection);
	            Messenger<float>.Broadcast(gameObject, "SetDesiredRotation", ref angle, true);
			}
			//check if we are in click to move mode dragonlord only, then we need the ship to face towards target
			else if (m_DragonLordMode)
			{
				if( GlobalSettings.GetClickToMove() || m_JoystickOverridingAI )
				{
					useMouseTarget = true;
					RigidBodyForward = this.transform.right;
					if (false == Utilities.AreFloatsEqual(RigidBodyForward.z, 0.0f))
					{
						RigidBodyForward.z = 0.0f;
						RigidBodyForward.Normalize();
					}
					//Got a new right click position or have multiple targets
					if (Vector3.zero != dest || null != m_MoveToData.LiveTarget)
					{
						Vector3 myPos = MyPosition();
						Vector2 normalizedDirection = new Vector2(dest.x - myPos.x, dest.y - myPos.y);
					    normalizedDirection.Normalize();
						
						Vector2 normalizedLiveTargetDirection;
						if (null != m_MoveToData.LiveTarget)
						{
							Vector3 position = GetPosition(m_MoveToData.LiveTarget);
							normalizedLiveTargetDirection = new Vector2(position.x - myPos.x, position.y - myPos.y);
						    normalizedLiveTargetDirection.Normalize();
						}
						else
						{
							normalizedLiveTargetDirection = normalizedDirection;
						}
						
						float angle = InputHandler.AngleFromDirection(normalizedLiveTargetDirection);
						if (!InputHandler.swivelMode)
						{
	            			Messenger<float>.Broadcast(gameObject, "SetDesiredRotation", ref angle, true);
						}
						//We know how to go towards normalized direction
						//modifier is dependent on how close the angle is
						float ScaleModifier = 1.0f;
						if (null != m_MoveToData.LiveTarget)
						{
							// No extra turning within 10 degrees of the live target and full
							// beyond 20, linear between; e.g. 15 degrees gives 0.5.
							float angleTest = Vector3.Angle(normalizedLiveTargetDirection, RigidBodyForward);
							if (angleTest < 10.0f)
							{
								ScaleModifier = 0.0f;
							}
							else if (angleTest < 20.0f)
							{
								ScaleModifier = Mathf.Lerp(0.0f, 1.0f, ((angleTest-10.0f)/10.0f));
							}
						}
						Messenger<float>.Broadcast(gameObject, "SetDesiredRotateScale", ref ScaleModifier, true);
						
		            	Vector2 thrustDir = normalizedDirection;
						if (!m_JoystickOverridingAI && !GlobalSettings.GetMobileJoystick() )
						{
		            		Messenger<Vector2>.Broadcast(gameObject, "SetThrustDirection", ref thrustDir, true);
							
							// Thrust only toward a clicked position; with a target object set, or no
							// destination yet (a live target before any click), the ship turns but doesn't thrust.
							float thrust = (Vector3.zero != dest && m_DragonLordTarget == m_MoveToData.Target) ? 1.0f : 0.0f;
							bool thrustAfterburner = false;
	                        Messenger<float, bool>.Broadcast(gameObject, "SetThrust", ref thrust, ref thrustAfterburner, true);
						}
					}
				}
			}
			
			if( false == useMouseTarget && (false == GlobalSettings.GetMobileAutoFire() || false == m_DragonLordMode) )
			{
	            float Rotate = CalculateRotationParameters(ref DistanceToPlayer, ref ToPlayerDOT, ref RigidBodyForward, dest);
				bool AfterburnerEnable = false;
				float Thrust = 0.0f;
				
				
				if( !InputHandler.swivelMode ||  false == m_DragonLordMode )
				{
	            	Messenger<float>.Broadcast(gameObject, "SetRotate", ref Rotate, true);
				}
                m_LastRotate = Rotate;
				
				//Just do boost towards target, if target is null just do 0 boost		
				float dotProduct = (null == rigidbody ? 0.0f : Vector3.Dot(RigidBodyForward, rigidbody.velocity));
				AfterburnerEnable = false;
				Thrust = 1.0f;
				if (dotProduct > 0.8f) //Velocity already, no need to waste gas
				{
					AfterburnerEnable = true;
				}
				
				//if we're chasing, and we are not pointing right for a little bit when getting close or reached already, start reversing
	            if( m_MoveToData.Chasing() && (ToPlayerDOT > 0.9f && DistanceToPlayer < m_ReverseDistance))
	            {
                    if (DistanceToPlayer < m_MedThrustDistance)
                    {
                        Thrust = -1.0f;
                    }
                    else if (DistanceToPlayer > m_ThrustDistance && m_LastThrust > 0.0f)
                    {
                        Thrust = 0.1f;
                    }
                    else
                    {
                        Thrust = m_LastThrust;
                    }
                    
	            }
	            else if (DistanceToPlayer < m_ThrustDistance)
	            {
                    //within 0.1 of stop, this formula is pretty strange, we get nan/stuttering stuff if this is an exact 0.
                    Thrust = 0.1f + (DistanceToPlayer/m_ThrustDistance)*(0.5f - 0.1f);
                    
					AfterburnerEnable = false;
					
					//Check if behind target
					if (ToPlayerDOT < 0.0f)
					{
						Thrust = (Thrust * -1.0f);
					}
	            }
	            else if (DistanceToPlayer < m_MedThrustDistance)
	            {
					AfterburnerEnable = false;
                    
                    // Scales from 0.5 toward 1.0 at m_MedThrustDistance; e.g. 30 of 50 gives 0.5 +
                    // 0.6 * 0.5 = 0.8, and 25 gives 0.75.
                    Thrust = 0.5f + (DistanceToPlayer/m_MedThrustDistance)*(1.0f - 0.5f);//could use this formula for med to far, but its a bit more math when we don't need it, but i did for fewer constance
					
					//Check if behind target
					if (ToPlayerDOT < 0.0f)
					{
						Thrust = (Thrust * -1.0f);
					}
	            }
	            else if (DistanceToPlayer < m_FarThrustDistance)
	            {
					// Thrust stays full without afterburner here; only beyond m_FarThrustDistance
					// can the afterburner stay on.
					AfterburnerEnable = false;
					
					//Max speed
					//Check if behind target
					if (ToPlayerDOT < 0.0f)
					{
						Thrust = (Thrust * -1.0f);
					}
	            }

				// A ship returning to its originator stops thrusting inside
				// m_DistanceToFollowOriginator.
				if (m_FlyingToOriginator && null != m_Originator)
				{
					float distToOriginator = Vector3.Distance(gameObject.transform.position, m_Originator.transform.position);
					if (distToOriginator < m_DistanceToFollowOriginator)
					{
						Thrust = 0;
					}
				}					
				// Switching the afterburner on needs more than a second since the last change,
				// while switching off is immediate. Otherwise the previous state is held.
				bool afterBurnerChange = AfterburnerEnable != m_LastAfterburner && (Time.time - m_LastAfterBurnerTime > 1.0f || !AfterburnerEnable);
				if (afterBurnerChange)
				{
					m_LastAfterBurnerTime = Time.time;
				}
				else
				{
					AfterburnerEnable = m_LastAfterburner;
				}
				
                Messenger<float, bool>.Broadcast(gameObject, "SetThrust", ref Thrust, ref AfterburnerEnable, true);
				
				m_LastThrust = Thrust;
				m_LastAfterburner = AfterburnerEnable;
			}
			else if (m_DragonLordMode && GlobalSettings.GetMobileJoystick() && GlobalSettings.GetMobileAutoFire())
			{
				CalculateRotationParameters(ref DistanceToPlayer, ref ToPlayerDOT, ref RigidBodyForward, dest);
			}
			
			// Every trigger starts off each cycle; only those CheckWeapons turns on stay on.
			for (int i=0; i < m_FiringTriggers.Length; ++i)
			{
				m_FiringTriggers[i] = false;
			}
			
			//OK we need to turn off firing if we pause
			if (false == useMouseTarget || null != m_MoveToData.LiveTarget || GlobalSettings.GetMobileAutoFire())
			{
				if (false == m_DragonLordMode || GlobalSettings.GetMobileAutoFire())
				{
					//aim the weapons at what we are fighting rather than where we are flying
					float weaponDistance = DistanceToPlayer;
					float weaponDOT = ToPlayerDOT;
					// Weapons aim at the live target, or at a target reached through path nodes,
					// rather than at the navigation point.
					if ((!m_MoveToData.NavUseTarget && null != m_MoveToData.Target) || null != m_MoveToData.LiveTarget)
					{
						Vector3 weaponTarget = GetPosition(null != m_MoveToData.LiveTarget ? m_MoveToData.LiveTarget : m_MoveToData.Target);
						Vector3 toWeaponTarget = weaponTarget - MyPosition();
						toWeaponTarget.z = 0.0f;
						weaponDistance = toWeaponTarget.magnitude;
						if (weaponDistance > float.Epsilon)
						{
							toWeaponTarget /= weaponDistance;
						}
						weaponDOT = Vector3.Dot(RigidBodyForward, toWeaponTarget);
					}
					CheckWeapons(weaponDistance, weaponDOT);
				}
			}
			
            for(int i = 0; i < m_FiringTriggers.Length; ++i)
            {
                // Only changes are broadcast, so a held trigger sends nothing more.
                if (m_FiringTriggers[i] != m_LastFireTriggers[i])
                {
                    bool ignored = false;
					if ((uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected))
                    {    
                        Messenger<int, bool>.Broadcast(gameObject, "FireLoadoutNetwork", ref i, ref m_FiringTriggers[i], true);
                    }
                    Messenger<int, bool, bool>.Broadcast(gameObject, "FireLoadoutTrigger", ref i, ref m_FiringTriggers[i], ref ignored, true);
                    m_LastFireTriggers[i] = m_FiringTriggers[i];
                }
				m_LastFrameFireTriggers[i] = m_FiringTriggers[i];
            }
			
			if (m_DragonLordMode)
			{
				yield return null;
			}
			else
			{
				//Delay to update loop
				yield return new WaitForSeconds(Random.Range(0.075f, 0.125f));
			}
		}
	}

    /// <summary>
    /// Fills the distance to dest, the cosine between the flattened forward (transform.right) and
    /// the goal, and that forward itself. Returns a rotate value in -1..1 according to
    /// m_RotateCalculation.
    /// </summary>
    float CalculateRotationParameters(ref float DistanceToPlayer, ref float ToPlayerDOT, ref Vector3 RigidBodyForward, Vector3 dest)
    {
        Vector3 GoalDirection = Vector3.up;

        GoalDirection = dest - MyPosition();
        GoalDirection.z = 0.0f;
        DistanceToPlayer = GoalDirection.magnitude;
        // A destination on top of the ship leaves a zero vector instead of dividing by zero.
        if (DistanceToPlayer > float.Epsilon)
        {
            GoalDirection /= DistanceToPlayer;
        }

        RigidBodyForward = transform.right;
        if (false == Utilities.AreFloatsEqual(RigidBodyForward.z, 0.0f))
        {
            RigidBodyForward.z = 0.0f;
            RigidBodyForward.Normalize();
        }

        ToPlayerDOT = Vector3.Dot(RigidBodyForward, GoalDirection);

        //the DOT (cosine), is greater when the vector is closer to the target...dot product greater with our "up" vector when we are on a target
        //I wonder if it makes since to deal more with sin, since if we are at -90.0f our cosine will treat that the same as 90.0f
        //an option would be to DOT with our "right" vector against our forward, but the math seems non appealing.
        Vector3 up = transform.up;
        if (false == Utilities.AreFloatsEqual(up.z, 0.0f))
        {
            up.z = 0.0f;
            up.Normalize();
        }
        float UpRightDOT = Vector3.Dot(up, GoalDirection);

        float Rotate = 0;
        if (m_RotateCalculation == RotateCalculation.SHARP)
        {
            //if we are near the target, we don't want too much rotation either. 1.0(to 180 degrees) - DOT(0 to 1.0(0-90 degrees)) and then times that by dot with up 
            //cosine and sine only make up in the 0-90 range, flip it if the target is behind us and we need to rotate the other way to get to it
            Rotate = -UpRightDOT;  //This is ultra sharp, at higher rotations the max sharpness makes it very hard to aim
            // With the goal behind, the cosine shrinks toward zero near 180 degrees, so only the
            // sign is kept and the magnitude is forced to full.
            if (ToPlayerDOT < 0.0f)
            {
                //problem, cos doesn't rotate positive and negative from the same location/normal
                Rotate = (Rotate < 0.0f) ? -1.0f : 1.0f;
            }
        }
        else
        {
            //This is possibly smooter
            Rotate = (1.0f - Mathf.Max(ToPlayerDOT, 0.0f));
            if (UpRightDOT > 0.0f)
            {
                Rotate = -Rotate;
            }
        }


        // Keeps the previous full turn when the new value jumps straight to the opposite extreme.
        // This happens when the goal sits almost directly behind and the sign flips between
        // cycles; e.g. last -1.0 and new 1.0 keeps -1.0.
        if (m_LastRotate <= -0.999f && Rotate >= 0.999f)
        {
            Rotate = m_LastRotate;
        }
        else if (m_LastRotate >= 0.999f && Rotate <= -0.999f)
        {
            Rotate = m_LastRotate;
        }
        return Rotate;
    }

    protected virtual void CheckWeapons(float DistanceToPlayer, float ToPlayerDOT)
    {
		//this will check for proper weapons to fire
		if (!m_InDepot)
		{
			if (null != m_Hardpoints)
			{
				// A slot that fired last cycle is skipped and stays off, so a slot fires at most
				// every other cycle. The length bound keeps loadout indexes inside the slot
				// arrays.
				for (int i=0; i < m_Hardpoints.GetLoadoutCount() && i < m_LastFrameFireTriggers.Length; ++i)
				{
					if (null != m_Hardpoints.GetLoadout(i) && false == m_LastFrameFireTriggers[i])
					{
						// In dragon lord mode only slot 0 fires automatically.
						if (0 == i || false == m_DragonLordMode)
						{
							m_FiringTriggers[i] = m_Hardpoints.GetLoadout(i).ShouldAIFire(null != m_MoveToData.LiveTarget, DistanceToPlayer, ToPlayerDOT);
						}
					}
				}
			}
		}
    }
	
	void OnSetInDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
	{
		// Only depots that lock loadouts affect firing.
		if (DepotDef.locksLoadouts)
		{
			m_InDepot = true;
		}
	}
	
	void OnSetOutDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
	{
		if (DepotDef.locksLoadouts)
		{
			m_InDepot = false;
		}	
	}
	
	/// <summary>
	/// Editor path view: red for a path without connections, blue for the start leg, shaded lines
	/// for connections and green for the last leg.
	/// </summary>
	void OnDrawGizmos()
	{
		if(null == m_CurrentPath)
		{
			return;
		}
		
		if( m_DrawDebugPath )
		{
			if (m_Connections.Count == 0)
			{
				Gizmos.color = Color.red;
				Gizmos.DrawLine(m_CurrentPath.StartPosition, m_CurrentPath.EndPosition);
				return;
			}
			
			Vector3 lastPoint = m_Connections[0].From.Position;
        	//Potential speedup, instead of pathfinding twice, store it, these tests are not free
			bool foundFirst = false;
			if (m_Navigator.DirectPath( m_CurrentPath.StartPosition, m_Connections[0].To.Position) )
			{
				lastPoint = m_Connections[0].To.Position;
				foundFirst = true;
			}

			Gizmos.color = Color.blue;
			Gizmos.DrawLine(m_CurrentPath.StartPosition, lastPoint);
			
			int shadeCount = 0;
			foreach (Connection connection in m_Connections)
			{
				if (!foundFirst)
				{
					Gizmos.color = new Color(1.0f, 1.0f, 1.0f - (shadeCount*0.3f));
					Gizmos.DrawLine (connection.To.Position, lastPoint);
				}
				foundFirst = false;
				
				lastPoint = connection.To.Position;
				shadeCount++;
			}
			
			Gizmos.color = Color.green;
			Gizmos.DrawLine(lastPoint, m_CurrentPath.EndPosition);
		}
	}
	
	void OnGetIsAI(ref bool IsAI)
	{
		IsAI = true;
	}
	
	void UpdateLiveTarget(Transform newTarget)
	{
		Transform PreviousLiveTarget = m_MoveToData.LiveTarget;
		
		m_MoveToData.SetNewLiveTarget(newTarget);
		// Listeners hear about the live target only in dragon lord or joystick override mode, and
		// only when it changes.
		if( m_DragonLordMode || m_JoystickOverridingAI )
		{
			if (PreviousLiveTarget != m_MoveToData.LiveTarget)
			{
        		GameObject LiveTarget = (null != m_MoveToData.LiveTarget ? m_MoveToData.LiveTarget.gameObject : null);
				Messenger<GameObject>.BroadcastToAllListeners(MsgKeys.UpdateTargetObject, ref LiveTarget);
       		}
		}
	}
	
	
	
	class TestSampler : System.IDisposable
	{
		public TestSampler(string Name)
		{
		}
		public void Dispose()
		{
		}
	}
}
