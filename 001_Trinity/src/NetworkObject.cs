using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;
using System.IO;


//Handles client to server connection requests.
public partial class NetworkObject : uLink.MonoBehaviour
{
	/// <summary>
	/// Caps the connections passed to InitializeServer or InitializeCellServer, and on the server
	/// Awake also uses it as the handshake retry count.
	/// </summary>
	private const int m_MaxUserConnections = 20;

	//Networking.
	//Please update in .dll's in server release also if you update network lib or you'll have issues!
	public string m_NetworkVersion = "1.0.1.11";
	//Internal network revision. Increment this every time you extend the network protocol. Will prevent
	//incompatible client versions from communicating with a server. Restart client or server to fix.
	private string m_InternalNetwork = ".c";
	/// <summary>
	/// Built in Awake as m_NetworkVersion followed by m_InternalNetwork; the server sends it to
	/// every connecting client, and the client compares it with its own copy.
	/// </summary>
	private string m_NetworkCheckVersion;

	/// <summary>
	/// Chooses cell-server mode: InitializeServerConnection then calls InitializeCellServer at the
	/// uStream address, and Connect uses m_UStreamClientPort instead of m_ConnectPort.
	/// </summary>
	public bool m_UseUStream = false;
	public int m_ConnectPort = 5150;
	public string m_UStreamServerIP = "127.0.0.1";
	public int m_UStreamServerPort = 4002; // client connect and message
	public int m_UStreamClientPort = 4001;

	private const int m_AuthRetries = 3;

	/// <summary>
	/// Added to m_ConnectPort to give the second port number passed to InitializeServer, so the
	/// default values pass 5150 and 5278.
	/// </summary>
	private int m_HostTries = 128;

	/// <summary>
	/// Copy of m_ConnectPort taken in Awake. A disconnect or a failed match restores m_ConnectPort
	/// from it, and uLink_OnFailedToConnect shows the servers-full banner instead of the
	/// unavailable banner when the two differ.
	/// </summary>
	private int m_InitialPort;

	/// <summary>
	/// Default uLink send rate set in Awake; the server config's SendRate replaces it when above
	/// zero. StoreStats also adds this value, as seconds, to the shutdown deadline.
	/// </summary>
	public const float sm_DefaultNetworkSendRate = 30f;
	/// <summary>
	/// Overwritten by the AISendRate config key.
	/// </summary>
	public static float sm_AINetworkSendRate = 15f;

	/// <summary>
	/// Static overrides that can be set before this object exists; Connect uses the IP when it is
	/// non-empty and the port when it is above zero, ahead of every other source.
	/// </summary>
	protected static int sm_ServerPortOverride = 0;
	protected static string sm_ServerIPOverride = string.Empty;
	/// <summary>
	/// Scene that OnLeaveMatch loads when the player leaves a match that isn't over.
	/// </summary>
	protected static string sm_ClientStartZone = "UI - Main Menu";
	/// <summary>
	/// Set through SetMatchType; StoreStats treats PVP and PVP_WITH_AI as player-versus-player.
	/// </summary>
	protected static NetworkLobbyBase.MatchTypes sm_MatchTypeStarted = NetworkLobbyBase.MatchTypes.COOP;

	/// <summary>
	/// Applied in Awake to every log flag, but only while uLink is still disconnected.
	/// </summary>
	public static uLink.NetworkLogLevel sm_NetworkLogLevel = uLink.NetworkLogLevel.Info;

	/// <summary>
	/// Everything needed to build one player's ship. The server fills it in RPCClientLogin or
	/// CheckPlayers and AddPlayer passes it to uLink.Network.Instantiate as the ship's initial
	/// data; team -1 and the -1 skin and mastery values are the defaults when no lobby entry
	/// supplies them.
	/// </summary>
	[Serializable]
	public class LoginParameters
	{
		public long uid;
		public long sessionID;
		public string token;
		public string UserHandle;
		public int ShipType;
		public int ShipSkinType;
		public int WeaponType;
		public int WeaponSkinType;
		public int AvatarType;
		public int AvatarSkinType;
		public int Perk1;
		public int Perk2;
		public int Boost1;
		public int Boost2;
		public string Tech;
		public int Team;
		public int ShipMasteryLevel;
		public int WeaponMasteryLevel;
		public int ShipTier;
		public string ForgeLoadout;
		/// <summary>
		/// Connection the login came from. FinishLogin won't add a login whose player is
		/// unassigned, and AddPlayer compares it with uLink.Network.player to find the local ship.
		/// </summary>
		public uLink.NetworkPlayer player;
		public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;
	};

	/// <summary>
	/// A login held back while the world is paused, carrying what FinishPlayerToServer needs;
	/// AddPlayerToServer fills it and CheckPlayers either finishes it or drops it.
	/// </summary>
	private class PendingPlayerContainer
	{
		public int PendingPlayerID;
		public LoginParameters Params;
		public PlayerNode PlayerNode;
		public Dictionary<int, QuavaVoAPIModels.UserOption> PlayerOptions;
		/// <summary>
		/// When true, FinishPlayerToServer skips sending the other players' state and the logged-in
		/// notice to this client.
		/// </summary>
		public bool AlreadyLoggedIn;
	}

	/// <summary>
	/// One name in the kill message; count merges repeated non-player damagers that share a
	/// descriptor text, while player names are never merged.
	/// </summary>
	private class KillerNameInfo
	{
		public string name;
		public bool player;
		public int count = 1;

		public KillerNameInfo(string n, bool p)
		{
			name = n;
			player = p;
		}
	}

	/// <summary>
	/// In OnRequestDisconnectPlayer only SILENT leads to a non-forced CloseConnection; the other
	/// reasons differ only in what is logged.
	/// </summary>
	public enum EDisconnectReason
	{
		SILENT = 0,
		AFK = 1,
		BANNED = 2,
		CHEATING = 3,
	}

	public bool m_ShowGUI = false;
	/// <summary>
	/// Set from the Lobby config key. It turns on the roster check in RPCClientLogin and the wait
	/// for a full roster in PauseGameWorld.
	/// </summary>
	protected bool m_UseLobby = false;
	/// <summary>
	/// Lobby roster of humans and bots. OnRestrictedPlayerList stores it and makes placeholder
	/// nodes from it, and login, loading status and unpausing all read it.
	/// </summary>
	protected NetworkLobbyBase.ServerPlayerInfo[] m_RestrictedPlayerList = null;

	public LayerMask m_NoCollisionLayer;
	/// <summary>
	/// Index of the lowest layer in m_NoCollisionLayer, worked out in Start by
	/// ConvertLayerMaskToInt and handed out through GetNoCollisionLayer.
	/// </summary>
	protected int m_NoCollisionLayerInt;

	public LayerMask m_NoShipCollisionLayer;
	protected int m_NoShipCollisionLayerInt;

	/// <summary>
	/// Set by the ApiHost config key and handed to the API listeners by SetApiHost.
	/// </summary>
	public string m_ApiHost;

	//Reference for GameMode path.
	public GameMode m_GameMode;

	//DEBUG FPS stuff
	float m_FPS;
	/// <summary>
	/// Averaging state for UpdateFPS: m_Accum sums the per-frame rates, m_Frames counts them, and
	/// m_Timeleft counts down to the next average.
	/// </summary>
	float m_Accum;
	int m_Frames;
	float m_Timeleft;

	/// <summary>
	/// Stops OnLeaveMatch from running again while its own Disconnect call is still in progress.
	/// </summary>
	private bool m_DisconnectLoopLock = false;
	/// <summary>
	/// Set once in Awake. OnEnable and OnDisable choose which listeners to add and remove from it,
	/// so both must see the same value.
	/// </summary>
	private bool m_IAmServer = false;
	/// <summary>
	/// Real-time deadline after which CheckServerShutdown stops waiting for stats submissions;
	/// ServerShutdownFinal logs how far past it the quit came.
	/// </summary>
	private float m_ServerShutdownTime;
	private bool m_ServerStarted = false;
	/// <summary>
	/// Set by RPCMatchOver on clients and read through GetLastMatchPVP.
	/// </summary>
	private bool m_matchOverWasPVP = false;

	//Player info.
	public ArrayList m_PlayerList;

	//Tracks the tech death perks we know about. Created from one of hte TechMaster
	//lists in the scene hierarchy. We could have done it from a configured .xml file
	//in the res but this method gives better control.
	//Used on the server only.
	public TechProgression m_TechProgression;

	// Ditto above comment with forge instead of tech death. Though no longer a separate file!
	// Still needed to serialize forge loadouts properly.
	public ForgeDefinition m_ForgeDefinition = null;

	//The last time we sent out stats, so we can send them after the timeout.
	protected float m_LastStatsSendTime = 0f;

	//Fast reference to us for statics.
	public static NetworkObject sm_Self;

	/// <summary>
	/// Prefabs that clients can spawn by index. The one-off RPCs send only the index, so the lists
	/// on server and client must be in the same order.
	/// </summary>
	public GameObject[] m_PrefabList;
	/// <summary>
	/// Prefab name to index into m_PrefabList, built in Awake. A duplicate name makes Add throw,
	/// which is logged, and the first index is kept.
	/// </summary>
	private Dictionary<string, int> m_PrefabHash = new Dictionary<string, int>();
	/// <summary>
	/// Network-spawned objects keyed by NetworkViewID: OnClientSpawnObject adds them,
	/// OnClientDestroyObject removes them and GetSpawnedFromInstance looks them up.
	/// </summary>
	public Hashtable m_SpawnedObjects = new Hashtable();
	/// <summary>
	/// View ID of the local player's ship on a client, cleared when that player dies. The server
	/// passes its value to FinishPlayerToServer, where AddPlayer replaces it with the new ship's
	/// ID.
	/// </summary>
	public uLink.NetworkViewID m_MyViewID;

	/// <summary>
	/// Stats login read from the User and Password config keys; OnGetOptionsWebInfo encodes it only
	/// when the user is non-empty.
	/// </summary>
	private string m_ServerStatsUser = string.Empty;
	private string m_ServerStatsPW = string.Empty;

	public float m_DisconnectedPlayerTime = 300f;
	public string m_DBHost = "http://backend.example";
	public string m_StatsURL = "/Server/SubmitStats";
	public string m_MatchURL = "/Server/NewMatch";
	public string m_UserURL = "/Server/Details";
	public string m_OptionsURL = "/Server/UserSetOption";
	public string m_GetOptionsURL = "/Server/UserGetOptions";
	/// <summary>
	/// AFK kick time in seconds, handed out through GetAFKKickTime; the AFKKickTimeOverride config
	/// key replaces it.
	/// </summary>
	public float m_AFKKickTime = 120f;
	public float m_FPSUpdateInterval = 0.5f;

	/// <summary>
	/// Fallback handle. On a client it is replaced before login by the user record's handle, or by
	/// Anonymous followed by the uid; on the server it fills in empty or rejected handles.
	/// </summary>
	private string m_UserHandle = "Anonymous";
	/// <summary>
	/// Team the local client is loading into, received through RPCUpdateLoadingTeam. It stays -1
	/// until then, and RPCUpdateLoadingPlayer ignores updates while it is -1.
	/// </summary>
	private int m_LoadingTeam = -1;

	/// <summary>
	/// Logins waiting for their user record, keyed by account ID. A second login for the same ID
	/// replaces the first, and a disconnect removes the entry.
	/// </summary>
	protected Dictionary<long, LoginParameters> m_PendingLogins = new Dictionary<long, LoginParameters>();
	/// <summary>
	/// Source of PendingPlayerID values; starts at 1 and is only ever increased.
	/// </summary>
	protected int m_PendingPlayerID = 1;
	/// <summary>
	/// Logins held while the world is paused, keyed by account ID, so a later login for the same
	/// account replaces the earlier one. CheckPlayers finishes the entries whose connection is
	/// still alive and then clears the whole table.
	/// </summary>
	private Dictionary<long, PendingPlayerContainer> m_PendingPlayers = new Dictionary<long, PendingPlayerContainer>();

	/// <summary>
	/// Seconds. StoreStats drops the conceded team when the match was shorter than this and did not
	/// end with a concede. Set by the ConcedeMatchEndRewardThreshold config key.
	/// </summary>
	protected float m_ConcedeMatchEndRewardThreshold = 600f;
	/// <summary>
	/// Time scale captured in Awake before any pause; UnpauseServer restores it.
	/// </summary>
	protected float m_OriginalTimeScale = 1f;
	
	/// <summary>
	/// Guards OnEnable and OnDisable so listeners are never added twice or removed twice in a row.
	/// </summary>
	protected bool m_Enabled = false;

	private static string sLogFile;
	private static string sChatLogFile;
	/// <summary>
	/// Sets the role and the network defaults. Offline mode destroys this object at once and stops.
	/// The server set-up runs only while uLink is still disconnected, and its order matters:
	/// LoadServerConfigFile runs before SetApiHost, which takes m_ApiHost by value, so the ApiHost
	/// key is used. InitializeServerConnection comes last and quits the application if hosting
	/// fails.
	/// </summary>
	virtual protected void Awake()
	{
		if(OfflineManager.IsOfflineMode())
		{
			DestroyImmediate(base.gameObject);
			return;
		}

		// Static handle through which static helpers such as GiveXpToInactivePlayer reach this
		// object's networkView.
		sm_Self = this;

		for(int Index = 0 ; Index < m_PrefabList.Length ; ++Index)
		{
			try
			{
				m_PrefabHash.Add(m_PrefabList[Index].name, Index);
			}
			catch(Exception ex)
			{
				Debug.LogError("Failed (" + ex.ToString() + ") on :" + m_PrefabList[Index].name);
			}
		}

		m_NetworkCheckVersion = m_NetworkVersion + m_InternalNetwork;

		// A listener may fill in a zone name. A non-empty name, or a NetworkLobby_Server or
		// ServerSelectZone object in the scene, marks this process as the server.
		string ZoneName = string.Empty;
		//Check for if this would be the null zone for dev
		Messenger<string>.BroadcastToAllListeners("GetServerZone", ref ZoneName);
		if((ZoneName.Length > 0) ||
		   (null != FindObjectOfType(typeof(NetworkLobby_Server))) ||
		   (null != FindObjectOfType(typeof(ServerSelectZone))))
		{
			//Set the server bool
			m_IAmServer = true;
		}

		//Initialize networking.
		m_InitialPort = m_ConnectPort;

		//Initialize the player list.
		m_PlayerList = new ArrayList();

		// Saved before PauseGameWorld can set the scale to zero, so UnpauseServer has the value to
		// restore.
		m_OriginalTimeScale = Time.timeScale;
			
		//Set defaults, those might (and will) change
		uLink.Network.config.timeMeasurementFunction = uLink.NetworkTimeMeasurementFunction.Standard;
		uLink.Network.sendRate = sm_DefaultNetworkSendRate;
		
		// Only a disconnected peer is configured, so the settings of a session that is already
		// running are left alone.
		if(uLink.Network.peerType == uLink.NetworkPeerType.Disconnected)
		{
			// A minLevel of zero with every log flag set to sm_NetworkLogLevel makes every
			// category log at that level.
			uLink.NetworkLog.minLevel = (uLink.NetworkLogLevel)0;
			
			uLink.NetworkLog.SetLevel((uLink.NetworkLogFlags)(~0), sm_NetworkLogLevel);			
			
			uLink.Network.isAuthoritativeServer = true;

			//Initialize the connection.
			if(m_IAmServer)
			{
				uLink.Network.config.handshakeRetriesMaxCount = m_MaxUserConnections;
				uLink.Network.config.handshakeRetryDelay	= 1.0f;
				uLink.Network.trackRate = 0.0f;

				LoadServerConfigFile();
				base.StartCoroutine(SetApiHost(m_ApiHost));
				InitializeServerConnection();
			}
		}
	}

	/// <summary>
	/// Only the instance held in sm_Self clears the static and disconnects, so destroying a second
	/// copy leaves the live session alone.
	/// </summary>
	virtual protected void OnDestroy()
	{
		if(sm_Self == this)
		{
			sm_Self = null;
			Debug.Log("NetworkObject Destroy - Disconnecting");
			uLink.Network.Disconnect();
		}
	}

	public static void SetupServerLogs()
	{
	}

	public static void LogChat(long chatUserID, string chatSender, string chatMessage)
	{
	}
	
	// Use this for initialization
	virtual protected void Start()
	{
		//If we're the client, we need to connect after the level has been loaded.
		if(!m_IAmServer)
		{
			// A client connects a moment after start, once the level has loaded. The server starts
			// its metrics timer, the 0.25 s CheckPlayers poll, and the POI manager set-up one
			// second later. Invoke timers run on scaled time, so they stop while PauseGameWorld
			// holds the time scale at zero.
			Invoke("Connect", 0.001f);
		}
		else
		{
			if(uLink.Network.isServerOrCellServer)
			{
				base.InvokeRepeating("ServerMetrics", m_MetricsCollectionPeriod, m_MetricsCollectionPeriod);
				base.InvokeRepeating("CheckPlayers", 0.0f, 0.25f);
				base.Invoke("SetUpServerPOIManager", 1.0f);
			}
		}

		// Resets the FPS countdown and turns both collision layer masks into single layer indexes.
		m_Timeleft = m_FPSUpdateInterval;
		m_NoCollisionLayerInt = ConvertLayerMaskToInt(m_NoCollisionLayer);
		m_NoShipCollisionLayerInt = ConvertLayerMaskToInt(m_NoShipCollisionLayer);

		//Server side memory fixes
		if(uLink.Network.isServerOrCellServer)
		{
			if(!Application.isEditor)
			{
				Invoke("HACKServerMemoryFix", 0.001f);
			}
			// Server only: the world freezes one second after start and then waits for players, as
			// described at PauseGameWorld.
			Invoke("PauseGameWorld", 1.0f);
		}
	}
	protected void HACKServerMemoryFix()
	{
	}

	/// <summary>
	/// Destroys every object of the listed rendering, audio, particle and UI types and clears the
	/// light maps. Outside the editor it also searches loaded assets through
	/// Resources.FindObjectsOfTypeAll; in the editor it takes only scene objects, so project assets
	/// stay untouched. Assets are unloaded and the garbage collector is run only when at least one
	/// type had something to destroy, and the heap size is logged either way.
	/// </summary>
	public static void HACKServerMemoryFixActual()
	{
		bool bDestroyed = false;
		bool bDestroyInAssets = !Application.isEditor;

		//No point in any of the stuff that's scripted to do anything for the client, since we don't run it
		bDestroyed |= DestroyObjectsOfType<FitToScreen>("FitToScreen", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<ButtonControl>("ButtonControl", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<SpriteText>("SpriteTexts", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<SpriteRoot>("SpriteRoots", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<ParticleEmitter>("ParticleEmitters", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<ParticleAnimator>("ParticleAnimators", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<Lightning>("Lightning", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<LightningEmitter>("LightningEmitters", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<TrailManager>("TrailManagers", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<TrailEffect>("TrailEffect", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<Renderer>("Renderers", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<MeshCombine>("MeshCombiners", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<MeshFilter>("MeshFilters", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<AudioClip>("AudioClips", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<AudioSource>("AudioSources", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<AudioEvent>("AudioEvents", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<AudioEmitter>("AudioEmitters", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<WebUIImage>("WebUIImages", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<Material>("Materials", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<Texture>("Textures", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<CameraShakeEffect>("CameraShakeEffect", bDestroyInAssets);
		bDestroyed |= DestroyObjectsOfType<UsesAssetBundle>("UsesAssetBundle", bDestroyInAssets);

		//Blank out light maps
		LightmapSettings.lightmaps = new LightmapData[0];

		if(bDestroyed)
		{
			Resources.UnloadUnusedAssets();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
		
		Debug.Log("Memory Usage: " + System.GC.GetTotalMemory(true));
	}

	/// <summary>
	/// Freezes the game world by setting the time scale to zero. In lobby mode the
	/// CheckForFullPlayers coroutine keeps running while paused and decides when to unpause;
	/// outside lobby mode the first client login unpauses the world through RPCClientLogin.
	/// </summary>
	protected void PauseGameWorld()
	{
		Time.timeScale = 0.0f;
		Debug.Log("Game world paused");

		if(m_UseLobby)
		{
			base.StartCoroutine(CheckForFullPlayers());
		}
	}

	/// <summary>
	/// Polls every frame in real time, because Time.realtimeSinceStartup ignores the zero time
	/// scale. A roster entry counts as found when it is a bot or has a queued login in
	/// m_PendingPlayers, and the two-minute timer starts at the first human found, not at the
	/// pause. Example: a roster of 6 with 2 bots and 4 humans, 3 of them queued, gives 5, so the
	/// server waits for the fourth human or 120 s. With no roster nothing counts and the loop keeps
	/// waiting.
	/// </summary>
	private IEnumerator CheckForFullPlayers()
	{
		float foundFirst = float.MaxValue;
		while(true)
		{
			if(m_RestrictedPlayerList != null && m_RestrictedPlayerList.Length > 0)
			{
				int found = 0;
				foreach(NetworkLobbyBase.ServerPlayerInfo spi in m_RestrictedPlayerList)
				{
					if(spi.IsBot)
					{
						found += 1;
					}
					else if(m_PendingPlayers.ContainsKey(spi.Uid))
					{
						found += 1;
						if(foundFirst == float.MaxValue)
						{
							foundFirst = Time.realtimeSinceStartup;
						}
					}
				}

				if(found == m_RestrictedPlayerList.Length || Time.realtimeSinceStartup - foundFirst > 120f) // unpause if a full match of AI and players or 2 mins passes
				{
					UnpauseServer();
					yield break;
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// Shorthand that spares no object: null is passed as the exception, and no found object equals
	/// it.
	/// </summary>
	public static bool DestroyObjectsOfType<T>(string objTypeName, bool destroyInAssets) where T : UnityEngine.Object
	{
		return DestroyObjectsOfType<T>(objTypeName, destroyInAssets, null as T);
	}

	/// <summary>
	/// Immediately destroys every object of type T except the one given. destroyInAssets selects
	/// Resources.FindObjectsOfTypeAll, which also returns inactive objects and loaded assets,
	/// instead of FindObjectsOfType, which returns only active scene objects. Returns true when
	/// anything was found, even if the only object found was the exception; the count is logged
	/// when objTypeName is non-empty.
	/// </summary>
	public static bool DestroyObjectsOfType<T>(string objTypeName, bool destroyInAssets, T exception) where T : UnityEngine.Object
	{
		UnityEngine.Object[] objs = destroyInAssets ? Resources.FindObjectsOfTypeAll(typeof(T)) : UnityEngine.Object.FindObjectsOfType(typeof(T));

		if(null != objs && objs.Length > 0)
		{
			if(null != objTypeName && objTypeName.Length > 0)
			{
				Debug.Log("Destroying " + objTypeName + ": " + objs.Length);
			}
			for(int i = 0; i < objs.Length; ++i)
			{
				if(objs[i] != exception)
				{
					DestroyImmediate(objs[i]);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Registers this object's Messenger listeners once; because of the m_Enabled guard a second
	/// enable does nothing. The server-only and client-only sets depend on m_IAmServer, which Awake
	/// sets before Unity calls OnEnable. OnDisable must remove exactly the same set, so every
	/// listener added here needs a matching removal there.
	/// </summary>
	virtual public void OnEnable()
	{

		if(m_Enabled)
		{
			return;
		}

		m_Enabled = true;

		Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);
		Messenger<GameObject, bool, int>.AddListener(gameObject, "ClientSpawnObject", OnClientSpawnObject);
		Messenger<uLink.NetworkViewID>.AddListener(gameObject, "ClientDestroyObject", OnClientDestroyObject);
		Messenger<uLink.NetworkViewID, GameObject>.AddListener(gameObject, "GetSpawnedFromInstance", OnGetSpawnedFromInstance);
		Messenger<float, float>.AddListener(gameObject, "ScrapDepoted", SendDepositEffect);
		Messenger.AddListener(gameObject, "LeaveMatch", OnLeaveMatch);
		Messenger<int>.AddListener(gameObject, "GetNoCollisionLayer", OnGetNoCollisionLayer);
		Messenger<int>.AddListener(gameObject, "GetNoShipCollisionLayer", OnGetNoShipCollisionLayer);
		Messenger.AddListener(gameObject, "MatchOver", OnMatchOver);
		Messenger.AddListener(gameObject, "InitiateConcede", OnInitiateConcede);
		Messenger<bool>.AddListener(gameObject, "SendConcedeVote", OnSendConcedeVote);
		Messenger<bool, int>.AddListener(gameObject, "GetFinalConcedeState", OnGetFinalConcedeState);
		Messenger<int>.AddListener(gameObject, "SendLoadoutUpgraded", OnLoadoutUpgraded);
		Messenger.AddListener(gameObject, "SendShipUpgraded", OnShipUpgraded);
		Messenger<Vector3>.AddListener(gameObject, "SendPingToTeam", OnSendPingToTeam);	
		Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string,
			List<AggroList.DamagerInfo>>.AddListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);

		Messenger<GameObject, int>.AddListener(gameObject, "GetPrefabIndex", OnGetPrefabIndex);
		Messenger<int, GameObject>.AddListener(gameObject, "GetPrefabFromIndex", OnGetPrefabFromIndex);
		Messenger<string, string>.AddListener(gameObject, "GetServerStatsLogin", OnGetServerStatsLogin);
		Messenger<string>.AddListener(gameObject, "GetAveragePingString", OnGetAveragePingString);
		Messenger<string>.AddListener(gameObject, "GetAverageFPSString", OnGetAverageFPSString);
		Messenger<string>.AddListener(gameObject, "GetServerIPString", OnGetServerIPString);
		Messenger<ArrayList>.AddListener(gameObject, "GetPlayerList", OnGetPlayerList);
		Messenger<int>.AddListener(gameObject, "GetPlayerCount", OnGetPlayerCount);
		Messenger.AddListener(gameObject, "DoInstantRespawn", OnDoInstantRespawn);
		if(m_IAmServer)
		{
			Messenger<string, string>.AddListener(gameObject, "GetOptionsWebInfo", OnGetOptionsWebInfo);
			Messenger<BountyOnDeath.BountyParams>.AddListener(gameObject, MsgKeys.RewardTeamBounty, OnRewardTeamBounty);
			Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.AddListener(gameObject, "RestrictedPlayerList", OnRestrictedPlayerList);
			Messenger<long, NetworkObject.EDisconnectReason>.AddListener(gameObject, "RequestDisconnectPlayer", OnRequestDisconnectPlayer);
			Messenger<long>.AddListener(gameObject, "EndAPI:LoadUserInfoCompleteForUser", OnUserRecordRetrieved);
			Messenger<bool>.AddListener(gameObject, "IsServerStarted", OnIsServerStarted);
			Messenger<float>.AddListener(gameObject, "GetAFKKickTime", OnGetAFKKickTime);
			Messenger<PlayerNode, float>.AddListener(gameObject, "PlayerReplacedWithBot", CalculateRespawnTimeForPlayer);
		}
		else
		{
			Messenger<int, float>.AddListener(gameObject, MsgKeys.SendMatchRewardResponse, OnSendMatchRewardResponse);
			Messenger<bool>.AddListener(gameObject, "GetLastMatchPVP", OnGetLastMatchPVP);
		}

	}

	/// <summary>
	/// Mirror of OnEnable that removes the same listeners; the m_Enabled guard makes it do nothing
	/// unless OnEnable ran.
	/// </summary>
	virtual public void OnDisable()
	{
		if(!m_Enabled)
		{
			return;
		}

		m_Enabled = false;

		Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
		Messenger<GameObject, bool, int>.RemoveListener(gameObject, "ClientSpawnObject", OnClientSpawnObject);
		Messenger<uLink.NetworkViewID>.RemoveListener(gameObject, "ClientDestroyObject", OnClientDestroyObject);
		Messenger<float, float>.RemoveListener(gameObject, "ScrapDepoted", SendDepositEffect);
		Messenger<uLink.NetworkViewID, GameObject>.RemoveListener(gameObject, "GetSpawnedFromInstance", OnGetSpawnedFromInstance);
		Messenger.RemoveListener(gameObject, "LeaveMatch", OnLeaveMatch);
		Messenger<int>.RemoveListener(gameObject, "GetNoCollisionLayer", OnGetNoCollisionLayer);
		Messenger<int>.RemoveListener(gameObject, "GetNoShipCollisionLayer", OnGetNoShipCollisionLayer);
		Messenger.RemoveListener(gameObject, "MatchOver", OnMatchOver);
		Messenger.RemoveListener(gameObject, "InitiateConcede", OnInitiateConcede);
		Messenger<bool>.RemoveListener(gameObject, "SendConcedeVote", OnSendConcedeVote);
		Messenger<bool, int>.RemoveListener(gameObject, "GetFinalConcedeState", OnGetFinalConcedeState);
		Messenger<int>.RemoveListener(gameObject, "SendLoadoutUpgraded", OnLoadoutUpgraded);
		Messenger.RemoveListener(gameObject, "SendShipUpgraded", OnShipUpgraded);
		Messenger<Vector3>.RemoveListener(gameObject, "SendPingToTeam", OnSendPingToTeam);				
		Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string,
			List<AggroList.DamagerInfo>>.RemoveListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);

		Messenger<GameObject, int>.RemoveListener(gameObject, "GetPrefabIndex", OnGetPrefabIndex);
		Messenger<int, GameObject>.RemoveListener(gameObject, "GetPrefabFromIndex", OnGetPrefabFromIndex);
		Messenger<string, string>.RemoveListener(gameObject, "GetServerStatsLogin", OnGetServerStatsLogin);
		Messenger<string>.RemoveListener(gameObject, "GetAveragePingString", OnGetAveragePingString);
		Messenger<string>.RemoveListener(gameObject, "GetAverageFPSString", OnGetAverageFPSString);
		Messenger<string>.RemoveListener(gameObject, "GetServerIPString", OnGetServerIPString);
		Messenger<ArrayList>.RemoveListener(gameObject, "GetPlayerList", OnGetPlayerList);
		Messenger<int>.RemoveListener(gameObject, "GetPlayerCount", OnGetPlayerCount);
		Messenger.RemoveListener(gameObject, "DoInstantRespawn", OnDoInstantRespawn);
		if(m_IAmServer)
		{
			Messenger<string, string>.RemoveListener(gameObject, "GetOptionsWebInfo", OnGetOptionsWebInfo);
			Messenger<BountyOnDeath.BountyParams>.RemoveListener(gameObject, MsgKeys.RewardTeamBounty, OnRewardTeamBounty);
			Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.RemoveListener(gameObject, "RestrictedPlayerList", OnRestrictedPlayerList);
			Messenger<long, NetworkObject.EDisconnectReason>.RemoveListener(gameObject, "RequestDisconnectPlayer", OnRequestDisconnectPlayer);
			Messenger<long>.RemoveListener(gameObject, "EndAPI:LoadUserInfoCompleteForUser", OnUserRecordRetrieved);
			Messenger<bool>.RemoveListener(gameObject, "IsServerStarted", OnIsServerStarted);
			Messenger<float>.RemoveListener(gameObject, "GetAFKKickTime", OnGetAFKKickTime);
			Messenger<PlayerNode, float>.RemoveListener(gameObject, "PlayerReplacedWithBot", CalculateRespawnTimeForPlayer);
		}
		else
		{
			Messenger<int, float>.RemoveListener(gameObject, MsgKeys.SendMatchRewardResponse, OnSendMatchRewardResponse);
			Messenger<bool>.RemoveListener(gameObject, "GetLastMatchPVP", OnGetLastMatchPVP);
		}

	}

	void Update()
	{
		UpdateFPS();
	}	
	
	/*For debugging purposes.*/
	void OnGUI()
	{	
		// Debug overlay drawn only when m_ShowGUI is set on a server. Each player's ping is read
		// from the connection at the same position in uLink.Network.connections as the node in
		// m_PlayerList.
		if(m_ShowGUI)
		{
			if(uLink.Network.peerType == uLink.NetworkPeerType.Server)
			{
		
				GUILayout.Label("Server running at FPS" + m_FPS.ToString());
				GUILayout.Label("Connections: " + uLink.Network.connections.Length);
				//Iterate through each player list.
				int Counter = 0;
				foreach(PlayerNode Node in m_PlayerList)
				{
					GUILayout.Label("Player : " + Node.Metrics.Handle + " ping " + uLink.Network.GetAveragePing(uLink.Network.connections[Counter]));
					Counter++;
				}
			}
		}
	}

	/// <summary>
	/// Answers with every node, bots and disconnected placeholders included; BroadcastPlayerCount
	/// counts only the connected ones.
	/// </summary>
	void OnGetPlayerCount(ref int Count)
	{
		Count = m_PlayerList.Count;
	}

	/// <summary>
	/// Hands out the live list itself, so listeners see later changes and must not change it while
	/// this object is iterating it.
	/// </summary>
	void OnGetPlayerList(ref ArrayList List)
	{
		List = m_PlayerList;
	}

	/// <summary>
	/// Answers with the User and Password values read from the server config.
	/// </summary>
	void OnGetServerStatsLogin(ref string User, ref string Password)
	{
		User = m_ServerStatsUser;
		Password = m_ServerStatsPW;
	}

	/// <summary>
	/// Fills the text only on a connected client whose own ship is spawned, because the node is
	/// found from m_MyViewID; otherwise the caller's string is left unchanged.
	/// </summary>
	void OnGetAveragePingString(ref string AveragePingStringToFillIn)
	{
		if(uLink.Network.isClient)
		{
			if(uLink.Network.status == uLink.NetworkStatus.Connected)
			{
				PlayerNode my_node = GetPlayerNodeFromID(m_MyViewID);
				if(my_node != null)
				{
					AveragePingStringToFillIn = "uLink.Network Ping: " + uLink.Network.GetAveragePing(my_node.m_NetworkPlayer).ToString() + " ms";
				}
			}
		}
	}

	void OnGetAverageFPSString(ref string AverageFPSStringToFillIn)
	{
		AverageFPSStringToFillIn = "FPS: " + m_FPS;
	}

	/// <summary>
	/// Falls back to ??? when this object has no NetworkServerIP component.
	/// </summary>
	void OnGetServerIPString(ref string ServerIPStringToFillIn)
	{
		string server_ip = "???";
		NetworkServerIP networkServerIp = GetComponent<NetworkServerIP>();
		if(null != networkServerIp)
		{
			server_ip = networkServerIp.GetServerIP();
		}

		ServerIPStringToFillIn = "Server: " + server_ip;
	}

	/// <summary>
	/// Runs on both sides when a ship dies and matches PlayerObj against each node's ship. The
	/// respawn time is computed while the ship still exists, because CalculateRespawnTimeForPlayer
	/// reads its position and components. The server then destroys the ship over the network,
	/// clears the node's spawner so CheckPlayers respawns it at m_ReadyForRespawnTime, and sends
	/// the timer to a connected human; a client only clears its local references. It stops at the
	/// first match.
	/// </summary>
	void OnPlayerDied(ref GameObject PlayerObj, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
	{
		foreach(PlayerNode entry in m_PlayerList)
		{
			PlayerNode node = entry;
			if(((node.m_SpawnedObject != null)) && (node.m_SpawnedObject.m_ShipInstance != null) && ((node.m_SpawnedObject.m_ShipInstance.gameObject) == PlayerObj))
			{
				Messenger.Broadcast(PlayerObj, "ImpendingDestroy");
				CalculateRespawnTimeForPlayer(ref node, ref RespawnTime);
				if(uLink.Network.isServerOrCellServer)
				{
					uLink.Network.Destroy(node.m_SpawnedObject.m_ShipInstance.gameObject);
					node.m_SpawnedObject.m_NView = null;
					node.m_SpawnedObject.m_ShipInstance = null;
					node.m_SpawnedObject = null;
					node.m_PerkCooldownUpdateOnRespawn = -RespawnTime;
					node.m_RevealMap = false;

					if(!node.m_IsBot && !node.IsDisconnected())
					{
						NetworkManager.RPC(networkView, "RPCShowRespawnTimer", node.m_NetworkPlayer, RespawnTime);
					}
				}
				else if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
				{
					if(node.m_IsMe)
					{
						// On the local client, death switches to dead input and forgets the ship's
						// view ID, so lookups by m_MyViewID such as the ping text find no ship.
						CreateDeathObject(node);
						m_MyViewID = uLink.NetworkViewID.unassigned;
					}
					node.m_SpawnedObject = null;
				}
				break;
			}
		}
	}

	//Sends what's needed to reward team bounty (check to ensure objects not null)
	protected void OnRewardTeamBounty(ref BountyOnDeath.BountyParams p)
	{
		// Unpacks the bounty message into the arguments of RewardTeamBounty_Actual.
		RewardTeamBounty_Actual(p.DestroyedObject, p.BountyAmount, p.BountyRadius, p.ReceivingTeam, p.DestroyingPlayer, p.DestroyingPlayerNode, p.DestroyingAssists);
	}

	//Actually rewards the team bounty
	private void RewardTeamBounty_Actual(GameObject DestroyedObject, int BountyAmount, float BountyRadius, 
		int ReceivingTeam, GameObject DestroyingPlayer, PlayerNode DestroyingPlayerNode, List<AggroList.DamagerInfo> DestroyingAssists)
	{
		// Pays a bounty to ReceivingTeam when DestroyedObject dies. The credited destroyer gets
		// the full amount, and so does every team member when BountyRadius is negative. Otherwise
		// living members within BountyRadius, and living assisters at any distance, each get
		// BountyAmount / (count * 2) with integer division; for example 100 shared by three gives
		// each 100 / 6 = 16. Dead or out-of-range members get nothing, and a credited destroyer
		// without a ship gets XP through GiveXpToInactivePlayer.
		if(null == DestroyedObject)
		{
			Debug.LogError("Had Invalid (null) Object In OnRewardTeamBounty");
			return;
		}

		// With no credited destroyer, credit goes to the player damager with the latest
		// LastHitTime in the assist list.
		if(null == DestroyingPlayerNode && null != DestroyingAssists )		
		{
			// kill stats for mods didn't get credit because this only checked the last death, not the last damage!
			AggroList.DamagerInfo playerDamager = null;
			foreach(AggroList.DamagerInfo info in DestroyingAssists)
			{
				if(null != info.DamagerPlayer)
				{
					if(null == playerDamager || info.LastHitTime > playerDamager.LastHitTime)
					{
						playerDamager = info;
					}
				}
			}

			if(null != playerDamager)
			{
				DestroyingPlayer = playerDamager.Damager;
				DestroyingPlayerNode = playerDamager.DamagerPlayer;
			}
		}

		// Players who helped, minus the credited destroyer, so the destroyer isn't paid an area
		// share as well.
		HashSet<PlayerNode> DestroyingAssistsPlayers = new HashSet<PlayerNode>();
		if( null != DestroyingAssists)
		{
			foreach(AggroList.DamagerInfo info in DestroyingAssists)
			{
				if(null != info.DamagerPlayer && DestroyingPlayerNode != info.DamagerPlayer)
				{
					DestroyingAssistsPlayers.Add(info.DamagerPlayer);
				}
			}
		}

		List<PlayerNode> ExplicitPlayers = new List<PlayerNode>();
		List<PlayerNode> AreaPlayers = new List<PlayerNode>();

		foreach(PlayerNode node in m_PlayerList)
		{
			if(node.Metrics.Team == ReceivingTeam)
			{
				bool AwardedFromExplicitCredit = (DestroyingPlayerNode == node);
				if(AwardedFromExplicitCredit)
				{
					ExplicitPlayers.Add(node);
				}
				else if(BountyRadius < 0.0f)
				{
					ExplicitPlayers.Add(node);
				}
				else
				{
					bool IsInRange = true;
					if(!IsPlayerAlive(node))
					{
						IsInRange = false;
					}
					else
					{
						//Reject players that are 1) dead or 2) out of range, unless they are an assist
						float dist = Vector3.Distance(DestroyedObject.transform.position, node.m_SpawnedObject.m_ShipInstance.transform.position);
						if(dist > BountyRadius && !DestroyingAssistsPlayers.Contains(node))
						{
							IsInRange = false;
						}
					}

					if(IsInRange)
					{
						AreaPlayers.Add(node);
					}
				}
			}
		}

		foreach(PlayerNode node in ExplicitPlayers)
		{
			AwardPlayerBounty(node, BountyAmount);
		}

		foreach(PlayerNode node in AreaPlayers)
		{
			AwardPlayerBounty(node, BountyAmount / (AreaPlayers.Count * 2));
		}
	}

	/// <summary>
	/// A node counts as alive when it has a spawner and that spawner still holds a ship instance.
	/// </summary>
	private bool IsPlayerAlive(PlayerNode player)
	{
		return	((player.m_SpawnedObject != null) &&
				(player.m_SpawnedObject.m_ShipInstance != null));
	}

	/// <summary>
	/// A living player gets the amount as deposited scrap on the ship; a dead or unspawned one gets
	/// it straight into level progress.
	/// </summary>
	private void AwardPlayerBounty(PlayerNode player, int amount)
	{
		if(IsPlayerAlive(player))
		{
			Messenger<int>.Broadcast(player.m_SpawnedObject.m_ShipInstance.gameObject, MsgKeys.AlterDepositedScrap, ref amount);
		}
		else
		{
			GiveXpToInactivePlayer(player, amount);
		}
	}

	/// <summary>
	/// Gives exactly enough to finish the current level: the depot capacity at that level minus
	/// what is already deposited. Example: a capacity of 100 with 30 deposited sends 70, which
	/// GiveXpToInactivePlayer turns into one level-up.
	/// </summary>
	public static void GainLevelForInactivePlayer(PlayerNode player)
	{
		Ship targetShip = null;
		Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref player.Metrics.ShipType, ref targetShip);
		if(null != targetShip)
		{
			ScrapPool scrapPool = targetShip.GetComponent<ScrapPool>();
			Stats stats = targetShip.GetComponent<Stats>();
			if(null != scrapPool && null != stats && player.Metrics.Level < stats.m_MaxLevel)
			{
				int totalScrapForLevel = scrapPool.CalculateDepotCapacity(player.Metrics.Level);
				int amount = totalScrapForLevel - player.Metrics.Totals.AtomAtDepot;
				GiveXpToInactivePlayer(player, amount);
			}
		}
	}

	/// <summary>
	/// Adds amount to the deposited scrap of a player without a ship, then levels up while the
	/// total reaches the capacity of the current level, carrying the rest over. Example: level 3
	/// with capacity 100, 80 deposited and 50 added makes 130, which becomes level 4 with 30 left
	/// before the level-4 capacity is checked. A tutorial level cap holds the deposit one short of
	/// the capacity, and reaching the ship's max level empties it. Nothing happens at max level or
	/// when the ship can't be found.
	/// </summary>
	public static void GiveXpToInactivePlayer(PlayerNode player, int amount)
	{
		Ship targetShip = null;
		Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref player.Metrics.ShipType, ref targetShip);
		if(null != targetShip)
		{
			ScrapPool scrapPool = targetShip.GetComponent<ScrapPool>();
			Stats stats = targetShip.GetComponent<Stats>();
			if(null != scrapPool && null != stats && player.Metrics.Level < stats.m_MaxLevel)
			{
				bool leveled = false;
				player.Metrics.Totals.AtomAtDepot += amount;
				// With GoldCollectType OnDepositAny the amount also counts toward AtomCollected.
				if(Stats.sm_GoldCollectType == Stats.GoldCollectType.OnDepositAny)
				{
					player.Metrics.Totals.AtomCollected += amount;
				}
				int totalScrapForLevel = scrapPool.CalculateDepotCapacity(player.Metrics.Level);
				while(player.Metrics.Totals.AtomAtDepot >= totalScrapForLevel)
				{
					if(TutorialPopup.sm_PlayerMaxLevel > 0 && player.Metrics.Level >= TutorialPopup.sm_PlayerMaxLevel)
					{
						player.Metrics.Totals.AtomAtDepot = totalScrapForLevel - 1;
						break;
					}

					leveled = true;
					player.Metrics.Totals.AtomAtDepot -= totalScrapForLevel;
					player.Metrics.LevelUp(stats.m_UpgradePointsPerLevel, Vector3.zero);
					player.ApplyTechForLevelUp();
					if(player.Metrics.Level >= stats.m_MaxLevel)
					{
						player.Metrics.Totals.AtomAtDepot = 0;
					}
					totalScrapForLevel = scrapPool.CalculateDepotCapacity(player.Metrics.Level);
				}

				// The server sends the new totals to all clients for connected humans; a client
				// updates its local UI and announces a level change only when one happened.
				if(uLink.Network.isServerOrCellServer)
				{
					if(!player.IsDisconnected() && !player.m_IsBot && null != sm_Self)
					{
						NetworkManager.RPC(sm_Self.networkView, "RPCUpdateXp", uLink.RPCMode.Others, player.Metrics.EndAccountID, player.Metrics.Totals.AtomAtDepot, player.Metrics.Level, player.Metrics.UpgradePoints);
					}
				}
				else
				{
					if(player.m_IsMe)
					{
						Messenger<int,int>.BroadcastToAllListeners("LocalPlayerDepositedScrapAltered", ref player.Metrics.Totals.AtomAtDepot, ref totalScrapForLevel);
						if(leveled)
						{
							Messenger<int>.BroadcastToAllListeners("LocalPlayerLevelAltered", ref player.Metrics.Level);
						}
						Messenger<int>.BroadcastToAllListeners("LocalPlayerUpgradePointsAltered", ref player.Metrics.UpgradePoints);
					}
					if(leveled)
					{
						Messenger<PlayerNode>.BroadcastToAllListeners("PlayerLevelAltered", ref player);
					}
				}
			}
		}
	}

	/// <summary>
	/// Client side of the XP sync. Deposit, level and upgrade points are each applied only when
	/// they differ, so unchanged values raise no UI messages; a level change also reapplies tech
	/// for the new level.
	/// </summary>
	[RPC]
	void RPCUpdateXp(long uid, int AtomAtDepot, int Level, int RemainingUpgradePoints)
	{
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		PlayerNode node = GetPlayerNodeFromUserID(uid);
		if(null == node)
		{
			return;
		}

		if(node.Metrics.Totals.AtomAtDepot != AtomAtDepot)
		{
			node.Metrics.Totals.AtomAtDepot = AtomAtDepot;
			if(node.m_IsMe)
			{
				//-1 indicates we don't know how much energy is needed to level up - could send FROM the server, but don't need it at present
				int oLevelTotalEnergy = -1;
				Messenger<int,int>.BroadcastToAllListeners("LocalPlayerDepositedScrapAltered", ref node.Metrics.Totals.AtomAtDepot, ref oLevelTotalEnergy);
			}
		}
		if(node.Metrics.Level != Level)
		{
			node.Metrics.Level = Level;
			if(node.m_IsMe)
			{
				Messenger<int>.BroadcastToAllListeners("LocalPlayerLevelAltered", ref Level);
			}
			Messenger<PlayerNode>.BroadcastToAllListeners("PlayerLevelAltered", ref node);
			node.ApplyTechForLevelUp();
		}
		if(RemainingUpgradePoints != node.Metrics.UpgradePoints)
		{
			node.Metrics.UpgradePoints = RemainingUpgradePoints;
			if(node.m_IsMe)
			{
				Messenger<int>.BroadcastToAllListeners("LocalPlayerUpgradePointsAltered", ref RemainingUpgradePoints);
			}
		}
	}

	/// <summary>
	/// Makes a placeholder node for each roster entry that isn't already in m_PlayerList. Humans
	/// start marked disconnected, so their later login takes FinishLogin's rejoin path and reuses
	/// the node; bots start connected. Missing op or boost choices become -1. No ship is made here:
	/// UnpauseServer schedules the respawns, and CheckPlayers then spawns each node.
	/// </summary>
	private void OnRestrictedPlayerList(ref NetworkLobbyBase.ServerPlayerInfo[] playerList)
	{
		m_RestrictedPlayerList = playerList;
		for(int i = 0 ; i < playerList.Length ; ++i)
		{
			NetworkLobbyBase.ServerPlayerInfo info = playerList[i];
			PlayerNode foundNode = GetPlayerNodeFromUserID(info.Uid);
			if(null == foundNode)
			{
				PlayerNode node = new PlayerNode();
				node.SetDisconnected(info.IsBot ? false : true);
				node.m_SpawnedObject = null;
				node.Metrics.EndAccountID = info.Uid;
				SetPlayerNodeInfo(node, info.Username, info.SessionID, info.SelectedShip, info.SelectedShipSkin, info.SelectedWeapon, info.SelectedWeaponSkin, info.SelectedAvatar, info.SelectedAvatarSkin);

				node.m_Perks[0].Index = (0 < info.SelectedOps.Length) ? info.SelectedOps[0] : -1;
				node.m_Perks[1].Index = (1 < info.SelectedOps.Length) ? info.SelectedOps[1] : -1;

				node.m_Boosts[0].Index = (0 < info.SelectedBoosts.Length) ? info.SelectedBoosts[0] : -1;
				node.m_Boosts[1].Index = (1 < info.SelectedBoosts.Length) ? info.SelectedBoosts[1] : -1;

				node.UpdateTechLoadout(info.SelectedTech);
				node.UpdateForgeLoadout(info.ForgeLoadout);

				node.Metrics.Team = info.Team;
				node.Metrics.ShipMasteryLevel = info.ShipMasteryLevel;
				node.Metrics.WeaponMasteryLevel = info.WeaponMasteryLevel;
				node.Metrics.ShipTier = info.ShipTier;

				node.m_PlayerViewID = uLink.NetworkViewID.unassigned;
				node.m_NetworkPlayer = uLink.NetworkPlayer.unassigned;
				node.m_ReadyForRespawnTime = 0.0f;
				node.m_IsBot = info.IsBot;
				m_PlayerList.Add(node);
			}
		}
	}

	//A player's name, session, and the ship, weapon and avatar (with their skins) the player picked.
	private static void SetPlayerNodeInfo(PlayerNode node, string Username, long SessionID, int SelectedShip, int SelectedShipSkin, int SelectedWeapon, int SelectedWeaponSkin, int SelectedAvatar, int SelectedAvatarSkin)
	{
		node.Metrics.Handle = Username;
		node.Metrics.SessionID = SessionID;

		// Ship and weapon indexes are also turned into option IDs through the message bus; if no
		// listener answers, the option IDs keep their earlier values.
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref SelectedShip, ref node.Metrics.ShipOptionID);
		node.Metrics.ShipType = SelectedShip;
		node.Metrics.SkinType = SelectedShipSkin;

		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref SelectedWeapon, ref node.Metrics.WeaponOptionID);
		node.Metrics.WeaponType = SelectedWeapon;
		node.Metrics.WeaponSkinType = SelectedWeaponSkin;

		node.Metrics.AvatarType = SelectedAvatar;
		node.Metrics.AvatarSkinType = SelectedAvatarSkin;
	}

	//Network setup.
	public static void SetServerIPandPort(string IP, int Port)
	{
		sm_ServerIPOverride = IP;
		sm_ServerPortOverride = Port;
	}

	public static void SetClientStartZone(string ZoneName)
	{
		sm_ClientStartZone = ZoneName;
	}
	public static string GetClientStartZone()
	{
		return sm_ClientStartZone;
	}

	/// <summary>
	/// Stores the match type and announces it to every listener at once.
	/// </summary>
	public static void SetMatchType(NetworkLobbyBase.MatchTypes matchTypeStarted)
	{
		sm_MatchTypeStarted = matchTypeStarted;
		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners("SetMatchType", ref sm_MatchTypeStarted);
	}

	public static NetworkLobbyBase.MatchTypes GetMatchType()
	{
		return sm_MatchTypeStarted;
	}

	/// <summary>
	/// uLink callback once hosting works: marks the server as started for IsServerStarted and
	/// announces ServerStarted.
	/// </summary>
	void uLink_OnServerInitialized()
	{
		Debug.Log("Server initialized and ready on port " + uLink.Network.listenPort.ToString() + ", Network Version " + m_NetworkCheckVersion);
		m_ServerStarted = true;
		Messenger.BroadcastToAllListeners("ServerStarted");
	}

	void OnIsServerStarted(ref bool started)
	{
		started = m_ServerStarted;
	}

	void OnGetAFKKickTime(ref float time)
	{
		time = m_AFKKickTime;
	}

	/// <summary>
	/// In cell-server mode, collects the view IDs of every manually placed network view and sends
	/// them to the server in one +Create RPC on the first view. Nothing is sent when there are
	/// none, and ServerStarted is announced either way.
	/// </summary>
	void uLink_OnConnectedToPikkoServer(System.Net.IPEndPoint server)
	{
		Debug.Log("Connected to Pikko (uStream) Server");
		Debug.Log("Number of manual nv = " + uLink.Network.networkViews.Length);

		int index = 0;
		uLink.NetworkViewID[] ids = new uLink.NetworkViewID[uLink.Network.networkViews.Length];
		foreach(var nv in uLink.Network.networkViews)
		{
			ids[index++] = nv.viewID;
		}
		if(ids.Length > 0)	// must be at least one object, like world root
		{
			uLink.Network.networkViews[0].RPC<uLink.NetworkViewID[]>("+Create", uLink.RPCMode.Server, ids);
		}

		Messenger.BroadcastToAllListeners("ServerStarted");
	}

	//Client <-> login server.
	void uLink_OnPlayerConnected(uLink.NetworkPlayer Player)
	{
		// On the server, lets the ListenForPlayer listeners see the new connection, then starts
		// the login chain by sending the version check; the client answers with RPCClientLogin
		// only when the versions match.
		if(uLink.Network.isServerOrCellServer)
		{
			Debug.Log("Player connected from " + Player.ipAddress + ":" + Player.port + " GUID:" + Player.ToString());
			
			//Message any objects listening for this event, and whether or not to add this player to the
			//broadcast queue.
			bool AddToQueue = false;
			uLink.NetworkPlayerWrapper Wrapper =  new uLink.NetworkPlayerWrapper(ref Player);
			Messenger<uLink.NetworkPlayerWrapper, bool>.BroadcastToAllListeners("ListenForPlayer", ref Wrapper, ref AddToQueue);


			CheckClientVersionNumber(ref Player);
		}
	}

	/// <summary>
	/// Server clean-up for a dropped connection. It forgets any login still waiting for its user
	/// record, refreshes the loading panels while logins are queued, and turns the node into a
	/// disconnected placeholder or removes it. uLink then destroys the player's objects and
	/// buffered RPCs. A connection with no node yet gets only the uLink clean-up.
	/// </summary>
	void uLink_OnPlayerDisconnected(uLink.NetworkPlayer player)
	{
		PlayerNode node = GetPlayerNode(player);

		//Cleanup after the player
		Debug.Log("Clean up after player " + player + ", node:" + node);

		foreach(KeyValuePair<long, LoginParameters> kv in m_PendingLogins)
		{
			if(kv.Value.player.Equals(player))
			{
				// The removal inside foreach is followed at once by break, so the enumerator is
				// never advanced after the change.
				m_PendingLogins.Remove(kv.Key);
				break;
			}
		}

		if(m_PendingPlayers.Count > 0)
		{
			UpdateLoadingPlayers();	// update if disconnect, since that might trigger the server to unpause
		}

		if(null != node)
		{
			DisconnectPlayer(node, false);
			BroadcastPlayerCount();
		}

		uLink.Network.DestroyPlayerObjects(player);

		uLink.Network.RemoveRPCs(player);//Clear up any persistant messages being sent to this player

	}

	//Calculates the time a player must wait before respawning.
	void CalculateRespawnTimeForPlayer(ref PlayerNode playerNode, ref float RespawnTime)
	{
		// Needs the node's ship to still exist. Extra time is added before the ship's reduction
		// fraction is applied, so the reduction shrinks both parts. Example: a base of 10 with 5
		// extra and a reduction of 0.2 gives 15 minus 3 = 12 seconds. A reduction above 1 would
		// make the time negative, which the clamp stops.
		playerNode.m_LastDiedTime = Time.time;
		playerNode.m_LastDiedPosition = playerNode.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;

		//Check if player's ship has reduction to the respawn time.
		float reduction = 0.0f;
			
		//Ask the harpoints class for the TOTAL time - this will allow 
		//us to get around the order of messages
		Messenger<float>.Broadcast(playerNode.m_SpawnedObject.m_ShipInstance.gameObject, "GetRespawnTimeReduction", ref reduction);

		float extraTime = 0f;
		Messenger<float, int>.BroadcastToAllListeners("GetExtraRespawnTime", ref extraTime, ref playerNode.Metrics.Level);
		RespawnTime += extraTime;

		RespawnTime -= RespawnTime * reduction;
			
		//Make sure we're not a negative number.
		RespawnTime = Mathf.Max(RespawnTime, 0.0f);
			
		//Set the ready time.
		playerNode.m_ReadyForRespawnTime = Time.time + RespawnTime;
	}

	/// <summary>
	/// Tells clients the player left. On the server, if the player has a ship, the ship is
	/// destroyed and the node handed to bot control unless the game is over. A node with an account
	/// ID stays as a disconnected placeholder for rejoining unless forceRemove is set; other nodes
	/// are cleaned up and removed. The leaving-match stats and the connection announcement run only
	/// on the first disconnect.
	/// </summary>
	private void DisconnectPlayer(PlayerNode playerNode, bool forceRemove)
	{
		// Read before anything changes, so a second call for the same player doesn't count the
		// leave twice.
		bool wasAlreadyDisconnected = playerNode.IsDisconnected();

		NetworkManager.RPC(networkView, "RPCPlayerDisconnect", uLink.RPCMode.Others, playerNode.Metrics.EndAccountID);	
		float unused = 0;
		if(null != playerNode.m_SpawnedObject)
		{
			if(null != playerNode.m_SpawnedObject.m_ShipInstance)
			{
				Messenger.Broadcast(playerNode.m_SpawnedObject.m_ShipInstance.gameObject, "ImpendingDestroy");
				// Called for its side effect of setting the death time and the respawn ready time;
				// the base time is zero, so only the extra time minus the reduction counts.
				CalculateRespawnTimeForPlayer(ref playerNode, ref unused);
				if(uLink.Network.isServerOrCellServer)
				{
					uLink.Network.Destroy(playerNode.m_SpawnedObject.m_ShipInstance.gameObject);
					playerNode.m_SpawnedObject.m_NView = null;
					playerNode.m_SpawnedObject.m_ShipInstance = null;
					playerNode.m_SpawnedObject = null;
					playerNode.m_PerkCooldownUpdateOnRespawn = -unused;
					playerNode.m_RevealMap = false;
					if(!m_GameMode.m_GameOver) //Don't put a bot under control once the game is over
					{
						playerNode.m_IsPlayerUnderBotControl = true;
					}
				}
			}
			uLink.Network.Destroy(playerNode.m_PlayerViewID);
			playerNode.m_PlayerViewID = uLink.NetworkViewID.unassigned;
		}

		// A positive account ID keeps the node as a disconnected placeholder with its stats and
		// team slot, ready for a rejoin.
		if(playerNode.Metrics.EndAccountID > 0 && !forceRemove)
		{
			playerNode.SetDisconnected(true);
		}
		else
		{
			//Remove the player from the queue
			playerNode.Cleanup();
			m_PlayerList.Remove(playerNode);
		}

		if(uLink.Network.isServerOrCellServer && !wasAlreadyDisconnected)
		{
			if(!m_GameMode.m_GameOver)
			{
				GameMode.GameModeEnum gameMode = GameMode.GameModeEnum.All;
				m_GameMode.OnGetGameModeType(ref gameMode);
				playerNode.Metrics.LeftMatch(gameMode);
			}
				
			bool ProcessPlayerNodeStats = false;
			Messenger<string, long, bool>.BroadcastToAllListeners("PlayerConnectionAnnounce", ref playerNode.Metrics.Handle, ref playerNode.Metrics.EndAccountID, ref ProcessPlayerNodeStats);
		}

	}

	/// <summary>
	/// Server kick requested through the message bus. It is ignored after game over and for players
	/// already gone, and only SILENT passes false to CloseConnection.
	/// </summary>
	void OnRequestDisconnectPlayer(ref long UserID, ref NetworkObject.EDisconnectReason reason)
	{
		if(m_GameMode.m_GameOver)
		{
			Debug.LogWarning("Ignoring Disconnect Request (user: " + UserID + ", reason: " + reason + ") Because Game Over");
			return;
		}
		PlayerNode foundNode = GetPlayerNodeFromUserID(UserID);
		if(null != foundNode && !foundNode.IsDisconnected())
		{
			bool Force = (NetworkObject.EDisconnectReason.SILENT != reason);
			Debug.Log("Forcibly Disconnecting Player (" + UserID + ") because: " + reason);
			uLink.Network.CloseConnection(foundNode.m_NetworkPlayer, Force);
		}
	}

	/// <summary>
	/// Client: resets the port and leaves unless the match is already over; after game over the
	/// safe-to-save path does the leaving.
	/// </summary>
	void uLink_OnDisconnectedFromServer(uLink.NetworkDisconnection info)
	{
		m_ConnectPort = m_InitialPort;

		Debug.Log("Lost connection to the server");
		if(!m_GameMode.m_GameOver)
		{
			OnLeaveMatch();		
		}
	}

	void uLink_OnConnectedToServer()
	{
		//when the client is connected to the server, start a keepalive to avoid being timed out.
		string LoggingInToServer = "Logging in to Server";
		Messenger<string>.BroadcastToAllListeners(MsgKeys.ShowStatusBannerMessage, ref LoggingInToServer);


		// KeepAlive pings every 10 s until the game ends or the connection drops.
		InvokeRepeating("KeepAlive", 10.0f, 10.0f);
	}

	//Client handles network errors like timed out, connection failed etc.
	void uLink_OnFailedToConnect(uLink.NetworkConnectionError error) 
	{
		Debug.LogWarning("Failed to connect to server: " + error);

		// A port other than the starting one shows the servers-full banner; otherwise the error
		// itself is shown. MatchConnectFailed then resets the port and leaves two seconds later.
		if(m_ConnectPort != m_InitialPort)
		{
			string string_overload = "Servers Full\nPlease wait and try again!";
			Messenger<string>.BroadcastToAllListeners(MsgKeys.ShowStatusBannerMessage, ref string_overload);
		}
		else
		{
			string string_overload = "Servers Unavailable\n" + error;
			Messenger<string>.BroadcastToAllListeners(MsgKeys.ShowStatusBannerMessage, ref string_overload);
		}
	
		//the connection either failed or timed out - disconnect
		Invoke("MatchConnectFailed", 2.0f);
	}

	/// <summary>
	/// The client forwards the loadout upgrade to the server, which decides; nothing is applied
	/// locally until RPCLoadoutUpgradedToClients comes back.
	/// </summary>
	void OnLoadoutUpgraded(ref int Loadout)
	{
		if(uLink.Network.isClient)
		{
			if(uLink.Network.status == uLink.NetworkStatus.Connected)
			{
				NetworkManager.RPC(networkView, "RPCLoadoutUpgraded", uLink.RPCMode.Server, Loadout);
			}
		}
	}

	void OnShipUpgraded()
	{
		if(uLink.Network.isClient)
		{
			if(uLink.Network.status == uLink.NetworkStatus.Connected)
			{
				NetworkManager.RPC(networkView, "RPCShipUpgraded", uLink.RPCMode.Server);
			}
		}
	}

	void OnSendPingToTeam(ref Vector3 pingLoc)
	{
		if(uLink.Network.isClient)
		{
			if(uLink.Network.status == uLink.NetworkStatus.Connected)
			{
				//can't send a Vector3 via a net message
				Vector2 pingVector = new Vector2(pingLoc.x, pingLoc.y);
				// The z value is dropped; RPCClientPing rebuilds it as zero.
				NetworkManager.RPC(networkView, "RPCTeamPing", uLink.RPCMode.Server, pingVector);
			}
		}
	}

	/// <summary>
	/// On the server, match end starts StoreStats, which leads to shutdown; clients ignore this
	/// message and react to RPCMatchOver instead.
	/// </summary>
	void OnMatchOver()
	{
		Debug.Log("Received OnMatchOver Message");
		if(uLink.Network.isServerOrCellServer)
		{
			base.StartCoroutine(StoreStats());
		}
	}

	//Looks up the prefab list index for a spawned object.
	private void OnGetPrefabIndex(ref GameObject ServerObject, ref int ObjectIndex)
	{
		// Finds an object's m_PrefabList index by name. An instance name has (Clone) removed;
		// otherwise a PrefabPointer can supply the prefab name. Example: Mine(Clone) is looked up
		// as Mine. A name missing from m_PrefabHash is logged as an error.
		ObjectIndex = -1;
		string prefabName = ServerObject.name;
		if(prefabName.Contains("Clone"))
		{
			prefabName = prefabName.Replace("(Clone)", string.Empty);
		}
		else
		{
			PrefabPointer pointer = ServerObject.GetComponent<PrefabPointer>();
			if(null != pointer)
			{
				prefabName = pointer.GetPrefabName();
			}
		}

		if(!m_PrefabHash.TryGetValue(prefabName, out ObjectIndex) || ObjectIndex == -1)
		{
			Debug.LogError("Unable to find object in Prefab List (" + prefabName + ") : " + ServerObject);
		}
	}

	/// <summary>
	/// No range check: the index must be valid for m_PrefabList.
	/// </summary>
	public void OnGetPrefabFromIndex(ref int PrefabIndex, ref GameObject Prefab)
	{
		Prefab = m_PrefabList[PrefabIndex];
	}

	/// <summary>
	/// Records a network-spawned object under its view ID. Objects without a NetworkView or with a
	/// negative index are skipped. A view ID already recorded makes Hashtable.Add throw, which is
	/// caught and logged with the existing object, and the first entry is kept.
	/// </summary>
	public void OnClientSpawnObject(ref GameObject ServerObject, ref bool PersistToNewClients, ref int ObjectIndex)
	{
		if(null == ServerObject.GetComponent<uLink.NetworkView>() || ObjectIndex < 0)
		{
			return;
		}

		uLink.NetworkView nView = ServerObject.GetComponent<uLink.NetworkView>();
		uLink.NetworkViewID viewID = nView.viewID;
		try
		{
			m_SpawnedObjects.Add(viewID, ServerObject);
		}
		catch
		{
			GameObject existing = (GameObject)m_SpawnedObjects[viewID];
			Debug.LogError("Error Adding Spawned Object: " + ServerObject.name + " (viewID " + viewID + ") - existing obj: " + (null == existing ? "null" : existing.name));
		}
	}

	/// <summary>
	/// Leaves SpawnedObject untouched when the view ID is unknown.
	/// </summary>
	public void OnGetSpawnedFromInstance(ref uLink.NetworkViewID NViewID, ref GameObject SpawnedObject)
	{
		if(m_SpawnedObjects.ContainsKey(NViewID))
		{
			SpawnedObject = m_SpawnedObjects[NViewID] as GameObject;
		}
	}

	//Spawns a one off object on the clients (all others, or a single player).
	public void ClientSpawnOneOff(GameObject ServerObject, int UniqueID, int Team, byte[] data, uLink.NetworkPlayer Player)
	{
		// Server only. Sends CSO with the prefab index to every other peer, or to one client when
		// Player is assigned; the one-off is announced, not network-instantiated.
		if(!uLink.Network.isServerOrCellServer)
		{
			return;
		}

		int prefabIndex = -1;
		OnGetPrefabIndex(ref ServerObject, ref prefabIndex);
		if(prefabIndex < 0)
		{
			return;
		}

		if(Player == uLink.NetworkPlayer.unassigned)
		{
			NetworkManager.RPC(networkView, "CSO", uLink.RPCMode.Others, prefabIndex, UniqueID, Team, data);
		}
		else
		{
			NetworkManager.RPC(networkView, "CSO", Player, prefabIndex, UniqueID, Team, data);
		}
	}

	/// <summary>
	/// Client side of a one-off spawn. The prefab's own NetworkOneOff decodes the data before
	/// anything is instantiated, giving the position, rotation and velocity to spawn with. The
	/// instance comes from the object pool and is registered by UniqueID so that later CUO, CDO and
	/// COC calls can find it; a duplicate ID is caught and logged. Velocity is set only on
	/// non-kinematic rigidbodies, and the team is sent last.
	/// </summary>
	[RPC]
	protected void CSO(int ObjectIndex, int UniqueID, int Team, byte[] data)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		if(ObjectIndex < 0 || ObjectIndex >= m_PrefabList.Length || null == m_PrefabList[ObjectIndex])
		{
			Debug.Log("Invalid object index in RPCClientSpawnOneOff:" + ObjectIndex + " out of " + m_PrefabList.Length);
			return;
		}

		Vector3 position;
		Quaternion rotation;
		Vector3 velocity;
		m_PrefabList[ObjectIndex].GetComponent<NetworkOneOff>().DeserializeOneOff(data, out position, out rotation, out velocity);
		GameObject instance = GameObjectPoolManager.Instantiate(m_PrefabList[ObjectIndex], position, rotation);
		if(null == instance)
		{
			return;
		}

		NetworkOneOff oneOff = instance.GetComponent<NetworkOneOff>();
		if(null != oneOff)
		{
			oneOff.SetUniqueID(UniqueID);
			try
			{
				NetworkOneOffManager.GetSingleton().RegisterObject(UniqueID, instance);
			}
			catch
			{
				GameObject existing = NetworkOneOffManager.GetSingleton().GetRegisteredObject(UniqueID);
				Debug.LogError("CSO Exception: " + instance.name + " vs " + existing.name);
			}
		}

		if(null != instance.rigidbody && !instance.rigidbody.isKinematic)
		{
			instance.rigidbody.velocity = velocity;
		}

		Messenger<int>.Broadcast(instance, "SetTeam", ref Team);
	}

	/// <summary>
	/// Server only: sends new data for an existing one-off to every other peer, or to one client
	/// when Player is assigned.
	/// </summary>
	public void ClientUpdateOneOff(int UniqueID, byte[] data, uLink.NetworkPlayer Player)
	{
		if(!uLink.Network.isServerOrCellServer)
		{
			return;
		}

		if(Player == uLink.NetworkPlayer.unassigned)
		{
			NetworkManager.RPC(networkView, "CUO", uLink.RPCMode.Others, UniqueID, data);
		}
		else
		{
			NetworkManager.RPC(networkView, "CUO", Player, UniqueID, data);
		}
	}

	/// <summary>
	/// Client: passes the data to the registered one-off; unknown IDs are ignored.
	/// </summary>
	[RPC]
	protected void CUO(int UniqueID, byte[] data)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		GameObject oneOff = NetworkOneOffManager.GetSingleton().GetRegisteredObject(UniqueID);
		if(null != oneOff)
		{
			oneOff.GetComponent<NetworkOneOff>().UpdateFromOneOffData(data);
		}
	}

	public void ClientDestroyOneOff(int UniqueID)
	{
		if(!uLink.Network.isServerOrCellServer)
		{
			return;
		}

		NetworkManager.RPC(networkView, "CDO", uLink.RPCMode.Others, UniqueID);
	}

	/// <summary>
	/// Sets the destroy flag on the object before returning it to the pool, then unregisters the ID
	/// so later updates for it find nothing.
	/// </summary>
	[RPC]
	protected void CDO(int UniqueID)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		GameObject oneOff = NetworkOneOffManager.GetSingleton().GetRegisteredObject(UniqueID);
		if(null != oneOff)
		{
			bool destroyFlag = true;
			Messenger<bool>.Broadcast(oneOff, "SetDestroyFlag", ref destroyFlag);
			GameObjectPoolManager.Destroy(oneOff, true);
			NetworkOneOffManager.GetSingleton().UnregisterObject(UniqueID);
		}
	}

	public void ClientOneOffCollected(int UniqueID, uLink.NetworkViewID viewIDCollector)
	{
		if(!uLink.Network.isServerOrCellServer)
		{
			return;
		}

		NetworkManager.RPC(networkView, "COC", uLink.RPCMode.Others, UniqueID, viewIDCollector);
	}

	/// <summary>
	/// Passes the collector's view ID to the one-off's Collectable; unknown IDs are ignored.
	/// </summary>
	[RPC]
	protected void COC(int UniqueID, uLink.NetworkViewID viewIDCollector)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		GameObject oneOff = NetworkOneOffManager.GetSingleton().GetRegisteredObject(UniqueID);
		if(null != oneOff)
		{
			oneOff.GetComponent<Collectable>().RPCCollected(viewIDCollector);
		}
	}

	public void OnClientDestroyObject(ref uLink.NetworkViewID viewID)
	{
		m_SpawnedObjects.Remove(viewID);
	}

	private void OnPlayerDestroyedEvent(ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Destroyed, ref PlayerNode DestroyedPlayerNode, ref string DamageDisplay, ref List<AggroList.DamagerInfo> assists)
	{
		HandlePlayerDestroyedEvent(Instigator, InstigatorPlayerNode, Destroyed, DestroyedPlayerNode, DamageDisplay, assists);
	}

	//Builds the kill message listing the killer and the assists.
	public static void HandlePlayerDestroyedEvent(GameObject Instigator, PlayerNode InstigatorPlayerNode, GameObject Destroyed, PlayerNode DestroyedPlayerNode, string DamageDisplay, List<AggroList.DamagerInfo> assists)
	{
		// Builds and broadcasts the kill line. The killer text is the instigator's handle, or its
		// Spawnable descriptor when no player is behind it. Assists follow: player handles are
		// always listed, and repeated non-player descriptors are merged into a count. Example:
		// instigator player P1, assists Turret, Turret and player P2, and DamageDisplay laser give
		// P1 and Turretx2,P2 <laser> followed by the victim's handle. An empty or one-character
		// DamageDisplay shows destroyed instead. Nothing is sent without an instigator ship or
		// node, or without a destroyed player node.
		Spawnable instigatorSpawnable = null;
		if(null != InstigatorPlayerNode && null != InstigatorPlayerNode.m_SpawnedObject)
		{
			instigatorSpawnable = InstigatorPlayerNode.m_SpawnedObject.m_ShipInstance;
		}
		else if(null != Instigator)
		{
			instigatorSpawnable = Instigator.GetComponent<Spawnable>();
		}

		if(null == instigatorSpawnable && null == InstigatorPlayerNode)
		{
			return;
		}

		if(null == DestroyedPlayerNode)
		{
			return;
		}

		List<KillerNameInfo> killers = new List<KillerNameInfo>();
		string details = string.Empty;
		if(null != InstigatorPlayerNode)
		{
			killers.Add(new KillerNameInfo(InstigatorPlayerNode.Metrics.Handle, true));
		}
		else
		{
			killers.Add(new KillerNameInfo(instigatorSpawnable.m_DiscriptorText, false));
		}

		if(null != assists && assists.Count > 0)
		{
			foreach(AggroList.DamagerInfo info in assists)
			{
				PlayerNode damagerPlayer = info.DamagerPlayer;
				Spawnable damagerSpawnable = (null != info.Damager) ? info.Damager.GetComponent<Spawnable>() : null;
				if(null != damagerSpawnable || null != damagerPlayer)
				{
					if(null != damagerPlayer)
					{
						killers.Add(new KillerNameInfo(damagerPlayer.Metrics.Handle, true));
					}
					else
					{
						bool found = false;
						foreach(KillerNameInfo killer in killers)
						{
							if(!killer.player && killer.name == damagerSpawnable.m_DiscriptorText)
							{
								found = true;
								killer.count++;
							}
						}
						if(!found)
						{
							killers.Add(new KillerNameInfo(damagerSpawnable.m_DiscriptorText, false));
						}
					}
				}
			}
		}

		int index = 0;
		foreach(KillerNameInfo killer in killers)
		{
			if(index == 1)
			{
				details += " and ";
			}
			else if(index > 1)
			{
				details += ",";
			}
			details += killer.name;
			if(killer.count > 1)
			{
				details = details + "x" + killer.count;
			}
			index++;
		}

		if(DamageDisplay.Length > 1)
		{
			details = details + " <" + DamageDisplay + "> ";
		}
		else
		{
			details += " <destroyed> ";
		}
		details += DestroyedPlayerNode.Metrics.Handle;
		Messenger<string>.BroadcastToAllListeners("PlayerDestroyedDetails", ref details);
	}

	/// <summary>
	/// Client leave: stops the keepalive, halts uLink's message queue so no more RPCs are handled,
	/// and disconnects. The lock covers the Disconnect call because uLink_OnDisconnectedFromServer
	/// calls back into this method. The main menu loads only when the game isn't over, and Connect
	/// restarts the message queue next time.
	/// </summary>
	private void OnLeaveMatch()
	{
		if(m_DisconnectLoopLock)
		{
			return;
		}

		Debug.Log("OnLeaveMatch");
		CancelInvoke("KeepAlive");
		Resources.UnloadUnusedAssets();
		uLink.Network.isMessageQueueRunning = false;
		m_DisconnectLoopLock = true;
		uLink.Network.Disconnect();
		m_DisconnectLoopLock = false;
		if(!m_GameMode.m_GameOver)
		{
			Debug.Log("Leaving Match - Loading Main Menu");
			SceneLoader.GetInstance().LoadScene(sm_ClientStartZone, true, true, true, true);
		}
	}

	/// <summary>
	/// Gives the options URL and, when a stats user is configured, user:password encoded as UTF-8
	/// in Base64, the form used by HTTP Basic authentication; otherwise the caller's credential
	/// string is left unchanged.
	/// </summary>
	private void OnGetOptionsWebInfo(ref string BaseURL, ref string UserLoginPass)
	{
		BaseURL = m_DBHost + m_GetOptionsURL;
		if(m_ServerStatsUser.Length > 0)
		{
			UserLoginPass = Convert.ToBase64String(Encoding.UTF8.GetBytes(m_ServerStatsUser + ":" + m_ServerStatsPW));
		}
	}

	private void OnDoInstantRespawn()
	{
	}
	
	//Called on server to store match statistics upon match completion.
	//Uses "low overhead wait" to submit player stats.
	private IEnumerator StoreStats()
	{
		// Server end-of-match sequence. It gathers the winner, the concede state and the elapsed
		// time, then works on a copy of m_PlayerList so disconnects during the loop don't change
		// what is iterated. Every node saves its score and serializes its stats. Match-end
		// achievements go only to nodes that have a listener, are not on the conceded team, and
		// are connected or disconnected for less than sm_DisconnectRewardExpirationTime. After
		// RPCMatchOver and one frame, ratings are computed, each human's stats are stored, and
		// CheckServerShutdown polls; an empty list goes straight to shutdown.
		Debug.Log("StoreStats Debug 1");

		// Gather some global stats first
		int winningTeam = -1;
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);

		int ConcededTeam = -1;
		bool gameEndedWithConcede = false;
		Messenger<bool, int>.BroadcastToAllListeners("GetFinalConcedeState", ref gameEndedWithConcede, ref ConcededTeam);

		float elapsedGameTime = 0.0f;
		m_GameMode.OnGetGameTimeElapsed(ref elapsedGameTime);

		Debug.Log("StoreStats Debug 2");

		// The conceded team is kept only when the match lasted at least
		// m_ConcedeMatchEndRewardThreshold or actually ended with a concede; otherwise no team is
		// excluded.
		if(elapsedGameTime < m_ConcedeMatchEndRewardThreshold && !gameEndedWithConcede)
		{		
			ConcededTeam = -1;
		}

		// First, just make a copy so we don't cause issues with missing items that disconnect etc!
		int LocalPlayerIndex = 0;
		PlayerNode [] LocalPlayerList = new PlayerNode[m_PlayerList.Count];
		foreach(PlayerNode node in m_PlayerList)
		{
			LocalPlayerList[LocalPlayerIndex++] = node;
		}

		Debug.Log("StoreStats Debug 3");

		NetworkLobbyBase.MatchTypes matchType = GetMatchType();
		bool isPvP = matchType == NetworkLobbyBase.MatchTypes.PVP || matchType == NetworkLobbyBase.MatchTypes.PVP_WITH_AI;

		// PLAYER EXPEDITION/ACHIEVEMENT STATS
		float leaverTime = 300f;
		Messenger<float>.BroadcastToAllListeners("GetLeaverTime", ref leaverTime);

		List<string> playerStats = new List<string>();

		foreach(PlayerNode node in LocalPlayerList)  //Send player stats when match finishes.
		{
			if(null != node.Achievements.Listener && node.Metrics.Team != ConcededTeam)
			{
				if(!node.IsDisconnected() || Time.realtimeSinceStartup - node.m_DisconnectTime < PlayerNode.sm_DisconnectRewardExpirationTime)
				{
					node.Metrics.DoMatchEndAchievements(winningTeam, node.Achievements.Listener, m_PlayerList, true, isPvP);
				}
			}

			node.SaveScore(leaverTime, elapsedGameTime, winningTeam, isPvP);

			playerStats.Add(node.SerializeStats());
		}
		Debug.Log("StoreStats Debug 4");
		string GameData = string.Empty; // do this after all of the achievement data
		Messenger<string>.BroadcastToAllListeners("GetEndgameData", ref GameData);

		Debug.Log("Sending RPCMatchOver");
		NetworkManager.RPC(networkView, "RPCMatchOver", uLink.RPCMode.Others, JsonWrapper.Serialize(playerStats), GameData, winningTeam, MetricsAPI.s_MatchID, isPvP);
		yield return null;

		if(m_PlayerList.Count > 0)
		{
			MetricsManager.CalculateAndApplyRatings();

			foreach(PlayerNode node in m_PlayerList)  //Send player stats when match finishes.
			{
				if(!node.m_IsBot)
				{
					base.StartCoroutine(node.StoreStats(this));
				}
			}

			//This lets us delay the shutdown for a couple of seconds.  Specifically, this
			//lets us send the playerStats one more time, since the game ends at the very
			//tail end of a frame, which probably causes all of the packets to be flushed
			//immediately.
			m_ServerShutdownTime = Time.realtimeSinceStartup + sm_DefaultNetworkSendRate;
			// The deadline set just above adds sm_DefaultNetworkSendRate, so it is 30 s of real
			// time with the default. The check first runs after half a second and then every
			// second.
			base.InvokeRepeating("CheckServerShutdown", 0.5f, 1.0f);

			Debug.Log("Starting shutdown check");
		}
		else
		{
			Debug.Log("No Players In List - Proceeding Straight To Shutdown");
			base.StartCoroutine(ServerShutdown());
		}
	}

	/// <summary>
	/// Waits while any human node hasn't submitted its stats, logging how many remain. It shuts
	/// down when none remain or once real time passes m_ServerShutdownTime, cancelling itself first
	/// so that ServerShutdown starts only once. Example: 2 of 5 nodes still unsubmitted at the
	/// deadline log a warning, and shutdown goes ahead anyway.
	/// </summary>
	private void CheckServerShutdown()
	{
		bool ShouldShutdown = true;
		int ConnectedPlayers = 0;
		foreach(PlayerNode node in m_PlayerList)  //Send player stats when match finishes.
		{
			if(!node.m_IsBot && !node.GetStatsSubmitted())
			{
				++ConnectedPlayers;
			}
		}

		if(ConnectedPlayers > 0)
		{			
			ShouldShutdown = false;
			Debug.Log("Waiting for player saves(" + ConnectedPlayers +"/" + m_PlayerList.Count + ")");
		}

		if(ShouldShutdown || Time.realtimeSinceStartup > m_ServerShutdownTime)
		{
			if(!ShouldShutdown && ConnectedPlayers > 0)
			{
				Debug.LogWarning("Server took too long to save");
			}
			base.CancelInvoke("CheckServerShutdown");
			base.StartCoroutine(ServerShutdown());
		}
	}

	/// <summary>
	/// Leaves the lobby, reports the match result through MetricsAPI.FinishMatch and waits frame by
	/// frame for that request to finish. It then tells clients they may save and quits ten seconds
	/// later; clients leave the match when RPCSafeToSave arrives.
	/// </summary>
	private IEnumerator ServerShutdown()
	{
		Messenger.BroadcastToAllListeners("ServerDisconnectFromLobby");

		// Gather some global stats first
		int winningTeam = -1;
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);

		int ConcededTeam = -1;
		bool gameEndedWithConcede = false;
		Messenger<bool, int>.BroadcastToAllListeners("GetFinalConcedeState", ref gameEndedWithConcede, ref ConcededTeam);

		float elapsedGameTime = 0.0f;
		m_GameMode.OnGetGameTimeElapsed(ref elapsedGameTime);

		QuavaVoAPI.QueuedRequest request = new QuavaVoAPI.QueuedRequest();
		MetricsAPI.FinishMatch(elapsedGameTime, winningTeam, gameEndedWithConcede, m_PlayerList, request);

		while(!request.finished)
		{
			yield return null;
		}

		//Wait for all clients to ack they got data, then don't allow the server to send any more data.
		Debug.Log("Notifying Clients It's Safe To Save");
		NetworkManager.RPC(networkView, "RPCSafeToSave", uLink.RPCMode.Others);
		Invoke("ServerShutdownFinal", 10.0f);
	}

	void ServerShutdownFinal()
	{
		Debug.Log("Server shutting down: " + (Time.realtimeSinceStartup - m_ServerShutdownTime));
		Application.Quit();
	}

	/// <summary>
	/// Client: forwards the match reward response together with the current metrics match ID;
	/// elapsedTime isn't passed on.
	/// </summary>
	private void OnSendMatchRewardResponse(ref int response, ref float elapsedTime)
	{
		Messenger<long, int>.BroadcastToAllListeners("EndAPI:RequestOnlineMatchFinish", ref MetricsAPI.s_MatchID, ref response);
	}

	private void OnGetLastMatchPVP(ref bool wasLastPVP)
	{
		wasLastPVP = m_matchOverWasPVP;
	}

	/// <summary>
	/// Wraps a login for FinishPlayerToServer. While the world runs, the login finishes at once.
	/// While paused, it is queued by account ID, the client is told its roster team (0 when it
	/// isn't in the roster), and all clients get fresh loading statuses. CheckPlayers finishes the
	/// queued entries once the time scale is above zero again and its invoke runs.
	/// </summary>
	private void AddPlayerToServer(PlayerNode PlayNodeExisting, LoginParameters Params, Dictionary<int, QuavaVoAPIModels.UserOption> PlayerOptions, bool AlreadyLoggedIn)
	{
		// AddPlayer overwrites this value with the new ship's view ID before it is used.
		uLink.NetworkViewID ViewID = m_MyViewID;

		PendingPlayerContainer p = new PendingPlayerContainer();
		p.PendingPlayerID = m_PendingPlayerID++;
		p.Params = Params;
		p.PlayerNode = PlayNodeExisting;
		p.PlayerOptions = PlayerOptions;
		p.AlreadyLoggedIn = AlreadyLoggedIn;

		if(Time.timeScale > 0.0f)
		{
			FinishPlayerToServer(p, ViewID);
		}
		else
		{
			m_PendingPlayers[p.Params.uid] = p;
			int pendingTeam = 0;
			if(null != m_RestrictedPlayerList && m_RestrictedPlayerList.Length > 0)
			{
				foreach(NetworkLobbyBase.ServerPlayerInfo spi in m_RestrictedPlayerList)
				{
					if(spi.Uid == p.Params.uid)
					{
						pendingTeam = spi.Team;
						break;
					}
				}
			}

			NetworkManager.RPC(networkView, "RPCUpdateLoadingTeam", p.Params.player, pendingTeam);
			UpdateLoadingPlayers();
		}
	}

	/// <summary>
	/// Registers a player's ship with its player node. On the server (no SpawnerNode given) the ship is network-
	/// instantiated at a valid spawn position of the player's team, carrying the login parameters (the client whose
	/// player they name takes the ship as its own); each client's NetworkHints passes those back here with the SpawnerNode it built. The node is
	/// created when the player has none yet. viewID and SpawnPoint come back as the ship's.
	/// </summary>
	public void AddPlayer(ref uLink.NetworkViewID viewID, ref Vector3 SpawnPoint, LoginParameters Params, PlayerNode node, SpawnerNode spawnedObject)
	{
		// No spawner means the server is spawning: it finds the ship prefab for the ship type,
		// moves the requested point to a valid spawn position for the team, and
		// network-instantiates the ship with Params as initial data. A missing prefab logs and
		// returns with viewID and SpawnPoint unchanged.
		if(null == spawnedObject)
		{
			if(!uLink.Network.isServerOrCellServer)
			{
				return;
			}
			Spawnable shipPrefab = null;
			Messenger<int, Spawnable>.BroadcastToAllListeners(MsgKeys.GetShipSpawnableFromIndex, ref Params.ShipType, ref shipPrefab);
			if(null == shipPrefab)
			{
				Debug.LogError("AddPlayer: no ship prefab for ship type " + Params.ShipType + " (" + Params.uid + ")");
				return;
			}
			int team = Params.Team;
			Vector3 position = SpawnPoint;
			Messenger<Vector3, int>.BroadcastToAllListeners("GetValidSpawnPosition", ref position, ref team);
			Spawnable ship = uLink.Network.Instantiate(shipPrefab, position, Quaternion.identity, 0, Params);
			spawnedObject = new SpawnerNode();
			spawnedObject.m_ShipInstance = ship;
			spawnedObject.m_NView = ship.GetComponent<uLink.NetworkView>();
		}

		if(null == node)
		{
			node = new PlayerNode();
			node.Metrics.EndAccountID = Params.uid;
			// The team slot counts the other non-local nodes already on the same team: with two
			// there, the new node gets 3.
			int teamIndex = 1;
			foreach(PlayerNode pn in m_PlayerList)
			{
				if(pn.Metrics.Team == Params.Team && !pn.m_IsMe)
				{
					++teamIndex;
				}
			}
			node.m_TeamIndex = teamIndex;
			m_PlayerList.Add(node);
		}

		SetPlayerNodeInfo(node, Params.UserHandle, Params.sessionID, Params.ShipType, Params.ShipSkinType, Params.WeaponType, Params.WeaponSkinType, Params.AvatarType, Params.AvatarSkinType);
		node.Metrics.Team = Params.Team;
		node.Metrics.ShipMasteryLevel = Params.ShipMasteryLevel;
		node.Metrics.WeaponMasteryLevel = Params.WeaponMasteryLevel;
		node.Metrics.ShipTier = Params.ShipTier;
		node.m_Perks[0].Index = Params.Perk1;
		node.m_Perks[1].Index = Params.Perk2;
		node.m_Boosts[0].Index = Params.Boost1;
		node.m_Boosts[1].Index = Params.Boost2;
		if(!string.IsNullOrEmpty(Params.Tech))
		{
			node.UpdateTechLoadout(Params.Tech);
		}
		node.UpdateForgeLoadout(Params.ForgeLoadout);
		node.m_NetworkPlayer = Params.player;
		if(uLink.Network.isClient && Params.player == uLink.Network.player)
		{
			node.m_IsMe = true;
			NetworkHints hints = spawnedObject.m_ShipInstance.GetComponent<NetworkHints>();
			if(null != hints)
			{
				hints.SetIsLocalClient(true);
			}
		}
		else if(uLink.Network.isClient)
		{
			// Only the local ship keeps its Player (which speaks for the local player) on a client, as bots' ships offline.
			DestroyImmediate(spawnedObject.m_ShipInstance.GetComponent<Player>());
		}

		node.m_SpawnedObject = spawnedObject;
		// An unassigned viewID means GetPlayerNodeFromID won't find the node afterwards.
		viewID = (null != spawnedObject.m_NView) ? spawnedObject.m_NView.viewID : uLink.NetworkViewID.unassigned;

		GameObject shipObject = spawnedObject.m_ShipInstance.gameObject;
		SpawnPoint = shipObject.transform.position;
		spawnedObject.m_ShipInstance.m_Team = Params.Team;
		int shipTeam = Params.Team;
		Messenger<int>.Broadcast(shipObject, "SetTeam", ref shipTeam);
		// Each pool gets the node and starts network updates; the true argument includes inactive
		// children.
		foreach(EnergyPool pool in shipObject.GetComponentsInChildren<EnergyPool>(true))
		{
			pool.SetPlayerNode(node);
			pool.SetDoNetworkUpdates();
		}
		foreach(ScrapPool pool in shipObject.GetComponentsInChildren<ScrapPool>(true))
		{
			pool.SetDoNetworkUpdates();
		}
		// As LivesSpawner: PlayerSpawned first (a bot's spawner gives its ship the AIControl), then the node to all of the ship's parts.
		Messenger<PlayerNode>.BroadcastToAllListeners("PlayerSpawned", ref node);
		LivesSpawner.SetShipUser(shipObject, node);
		if(node.m_IsMe)
		{
			Messenger<int>.BroadcastToAllListeners("SetLocalTeam", ref node.Metrics.Team);
		}
		Messenger<PlayerNode>.BroadcastToAllListeners("AddedPlayer", ref node);   // the HUD's buttons learn the local player, as from the offline spawners
	}

	/// <summary>
	/// Spawns the player and brings everyone up to date. A login with no existing node gets the
	/// player assist when GameMode asks for it: the level of the lowest connected player, found
	/// before this node is added, plus upgrade points equal to that level minus one. Example: a
	/// lowest level of 5 gives level 5 and 4 extra points. A connected human gets the POI manager,
	/// game time and options, and unless already logged in, every other node's options and levels.
	/// Every spawn ends with FinishPlayerRespawn.
	/// </summary>
	private void FinishPlayerToServer(PendingPlayerContainer Container, uLink.NetworkViewID viewID)
	{
		string displayName = string.Empty;
		bool isPseudoBot = false;
		if(null != Container.PlayerNode)
		{
			displayName = Container.PlayerNode.Metrics.Handle;	//For PlayerNode those of us with exsiting usernames :)
			Container.Params.UserHandle = displayName;
		}
		else
		{
			displayName = Container.Params.UserHandle;
			isPseudoBot = true;
		}

		//Give the player the lowest level + 1
		int LowestLevel = 1;
		bool DoAssist = false;
		if(isPseudoBot && null != m_GameMode && m_GameMode.ShouldDoPlayerAssist())
		{
			if(GetLowestLevelPlayer(ref LowestLevel))
			{
				DoAssist = true;
			}
		}

		//Create a new player chicken.
		Vector3 newSpawnPoint = Vector3.zero;
		AddPlayer(ref viewID, ref newSpawnPoint, Container.Params, Container.PlayerNode, null);
		// The node is looked up again through the ship's view ID because AddPlayer creates it when
		// none was passed in.
		PlayerNode node = GetPlayerNodeFromID(viewID);

		if(null == node)
		{
			Debug.LogError("Failed to get Player Node in FinishPlayerToServer for " + displayName);
			return;
		}

		if(null != Container.PlayerOptions)
		{
			node.m_PlayerOptions = Container.PlayerOptions;
		}

		if(null == node.m_PlayerOptions)
		{
			node.m_PlayerOptions = new Dictionary<int,QuavaVoAPIModels.UserOption>();
			Debug.Log("Creating new playeroptions");
		}
			
		if(null == node.Achievements.Listener)
		{
			node.Achievements.InitListener();
		}

		node.m_PlayerViewID = viewID;		
		node.ApplyAllTech();
		node.ApplyForgeLoadout(m_ForgeDefinition);

		if(!node.m_IsBot && !node.IsDisconnected())
		{
			//Sent the POIManager viewID to the client
			SetUpClientPOIManager(Container.Params.player);
			NetworkManager.RPC(networkView, "RPCSetGameTime", Container.Params.player, m_GameMode.GetRemainingGameTime());
			NetworkManager.RPC(networkView, "RPCSetPlayerOptions", Container.Params.player, node.Metrics.EndAccountID, node.SerializeOptions());
		}
		
		//Send all the player nodes to joining client and all the loadouts
		if(!Container.AlreadyLoggedIn && !node.m_IsBot && !node.IsDisconnected())
		{
			foreach(PlayerNode entry in m_PlayerList)
			{
				if(entry.m_NetworkPlayer != Container.Params.player)
				{
					// Players with a live ship reach the joining client through that ship's
					// instantiate data in AddPlayer, so only shipless ones need RPCSetPlayerNode.
					// The respawn time is sent as seconds from now.
					if(entry.m_SpawnedObject == null)
					{
						//Player needs to be aware they are dead
						NetworkManager.RPC(networkView, "RPCSetPlayerNode", Container.Params.player,
							entry.Metrics.EndAccountID, entry.Metrics.Handle, entry.Metrics.Team, entry.IsDisconnected(), entry.m_ReadyForRespawnTime - Time.time, 
							entry.Metrics.ShipType, entry.Metrics.SkinType, entry.Metrics.WeaponType, entry.Metrics.WeaponSkinType,
							entry.Metrics.AvatarType, entry.Metrics.AvatarSkinType,
							entry.Metrics.ShipMasteryLevel, entry.Metrics.WeaponMasteryLevel, entry.Metrics.ShipTier);
					}
					NetworkManager.RPC(networkView, "RPCSetPlayerOptions", Container.Params.player, entry.Metrics.EndAccountID, entry.SerializeOptions());					
					NetworkManager.RPC(networkView, "RPCUpdatePlayerLvlLoadouts", Container.Params.player,
						(long) entry.Metrics.EndAccountID, entry.Metrics.Loadout0, entry.Metrics.Loadout1, entry.Metrics.Loadout2, entry.Metrics.Loadout3,
						entry.Metrics.ShipLevel, entry.Metrics.UpgradePoints,
						entry.Metrics.Level, entry.Metrics.Totals.GetKills(Stats.OpponentType.Player),
						entry.Metrics.Totals.CurrentKillStreak, entry.Metrics.Totals.AtomAtDepot,
						entry.m_Perks[0].CoolDown, entry.m_Perks[1].CoolDown
					);
					
				}
			}
		}
		if(!node.m_IsBot && !node.IsDisconnected())
		{
			NetworkManager.RPC(networkView, "ServerDoneLoading", Container.Params.player);
		}

		if(null != node)
		{
			if(DoAssist)
			{
				node.Metrics.Level = LowestLevel;
				node.Metrics.UpgradePoints += LowestLevel - 1;

			}
			// All other peers learn this node's levels and loadouts, including any assist level
			// just set.
			NetworkManager.RPC(networkView, "RPCUpdatePlayerLvlLoadouts", uLink.RPCMode.Others,
				(long)node.Metrics.EndAccountID, node.Metrics.Loadout0, node.Metrics.Loadout1, node.Metrics.Loadout2, node.Metrics.Loadout3,
				node.Metrics.ShipLevel, node.Metrics.UpgradePoints,
				node.Metrics.Level, node.Metrics.Totals.GetKills(Stats.OpponentType.Player),
				node.Metrics.Totals.CurrentKillStreak, node.Metrics.Totals.AtomAtDepot,
				node.m_Perks[0].CoolDown, node.m_Perks[1].CoolDown
			);
		}
			
		BroadcastPlayerCount();
		if(!Container.AlreadyLoggedIn && !node.m_IsBot && !node.IsDisconnected())
		{
			NetworkManager.RPC(networkView, "RPCToClientLoggedIn", node.m_NetworkPlayer, node.Metrics.Handle);

			bool IgnoreThis = true;
			uLink.NetworkPlayerWrapper Wrapper =  new uLink.NetworkPlayerWrapper(ref node.m_NetworkPlayer);
			Messenger<uLink.NetworkPlayerWrapper, bool>.BroadcastToAllListeners("ListenForPlayer", ref Wrapper, ref IgnoreThis);
		}

		// Runs for bots and disconnected placeholders too, so every spawn ends with upgrades
		// reapplied and energy filled.
		FinishPlayerRespawn(node);
	}

	/// <summary>
	/// Client: removes the connection status label and shows the respawn panel with zero seconds.
	/// </summary>
	[RPC]
	protected void ServerDoneLoading()
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		GameObject connectionStatus = GameObject.Find("UI_Label_Connection-Status");
		if(null != connectionStatus)
		{
			Destroy(connectionStatus);
		}

		m_GameMode.ShowRespawnPanel(0);
	}

	/// <summary>
	/// Client sync of one player's progress. With a ship present, the loadout levels are reset and
	/// replayed one step at a time up to the sent values, upgrading the ship's Hardpoints only
	/// while they are below the target; upgrade points are then changed by the difference, so 2 on
	/// the ship and 5 sent adds 3. Without a ship, only the metrics are overwritten and the score
	/// is recalculated. A ship without Stats ignores the message.
	/// </summary>
	[RPC]
	protected void RPCUpdatePlayerLvlLoadouts(long Uid, int Loadout0, int Loadout1, int Loadout2, int Loadout3, int ShipLevel, int RemainingUpgradePoints, int Level, int KillsPlayer, int KillsPlayerSuccessive, int Depot, float Perk1Cooldown, float Perk2Cooldown)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		PlayerNode node = GetPlayerNodeFromUserID(Uid);

		if(null != node)
		{
			if(node.m_SpawnedObject != null && null != node.m_SpawnedObject.m_ShipInstance)
			{
				Hardpoints Harps = node.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();

				Stats ShipStats = node.m_SpawnedObject.m_ShipInstance.GetComponent<Stats>();

				if(null == ShipStats)
				{
					return;
				}

				node.ResetLoadoutLevels();

				ShipStats.SetLevel(Level);

				while(node.Metrics.Loadout0 < Loadout0)
				{
					if(null != Harps && null != Harps.GetLoadout(0) && Harps.GetLoadout(0).GetUpgradeLevel() < Loadout0)
					{
						Harps.UpgradeLoadout(0, false);
					}
					node.Metrics.Loadout0++;
				}
				while(node.Metrics.Loadout1 < Loadout1)
				{
					if(null != Harps && null != Harps.GetLoadout(1) && Harps.GetLoadout(1).GetUpgradeLevel() < Loadout1)
					{
						Harps.UpgradeLoadout(1, false);
					}
					node.Metrics.Loadout1++;
				}
				while(node.Metrics.Loadout2 < Loadout2)
				{
					if(null != Harps && null != Harps.GetLoadout(2) && Harps.GetLoadout(2).GetUpgradeLevel() < Loadout2)
					{
						Harps.UpgradeLoadout(2, false);
					}
					node.Metrics.Loadout2++;
				}
				while(node.Metrics.Loadout3 < Loadout3)
				{
					if(null != Harps && null != Harps.GetLoadout(3) && Harps.GetLoadout(3).GetUpgradeLevel() < Loadout3)
					{
						Harps.UpgradeLoadout(3, false);
					}
					node.Metrics.Loadout3++;
				}
				while(node.Metrics.ShipLevel < ShipLevel)
				{
					if(null != Harps && null != Harps.GetUpgradePackage() && Harps.GetUpgradePackage().GetUpgradeLevel() < ShipLevel)
					{
						Harps.UpgradeShipUpgradePackage(false);
					}
					node.Metrics.ShipLevel++;
				}
				int currentPoints = ShipStats.GetUpgradePoints();
				int deltaPoints = RemainingUpgradePoints - currentPoints;
				if(deltaPoints != 0)
				{
					ShipStats.AddUpgradePoints(deltaPoints, true);
				}

				//Critical that this get sent AFTER ALL UPGRADES for the TutorialUpgradeController.cs UPGRADES COMPLETE logic
				Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");

				ShipStats.SetKills(KillsPlayer, KillsPlayerSuccessive);

				node.m_Perks[0].CoolDown = Perk1Cooldown;
				node.m_Perks[1].CoolDown = Perk2Cooldown;

				int slot1 = 4;
				int slot2 = 5;
				Messenger<int, float>.Broadcast(node.m_SpawnedObject.m_ShipInstance.gameObject, "SetCooldownRemaining", ref slot1, ref Perk1Cooldown, true);
				Messenger<int, float>.Broadcast(node.m_SpawnedObject.m_ShipInstance.gameObject, "SetCooldownRemaining", ref slot2, ref Perk2Cooldown, true);

				node.ApplyAllTech();
				node.ApplyForgeLoadout(m_ForgeDefinition);

				Messenger<int>.Broadcast(node.m_SpawnedObject.m_ShipInstance.gameObject, "SetDepositedScrap", ref Depot, true);
			}
			else
			{
				node.Metrics.Level = Level;
				node.Metrics.Loadout0 = Loadout0;
				node.Metrics.Loadout1 = Loadout1;
				node.Metrics.Loadout2 = Loadout2;
				node.Metrics.Loadout3 = Loadout3;
				node.Metrics.ShipLevel = ShipLevel;
				node.Metrics.UpgradePoints = RemainingUpgradePoints;
				node.Metrics.Totals.AtomAtDepot = Depot;
				node.Metrics.Totals.SetKills(Stats.OpponentType.Player, KillsPlayer);
				node.Metrics.Totals.CurrentKillStreak = KillsPlayerSuccessive;

				node.Metrics.CalculateScore();

				node.m_Perks[0].CoolDown = Perk1Cooldown;
				node.m_Perks[1].CoolDown = Perk2Cooldown;

				node.ApplyAllTech();
				node.ApplyForgeLoadout(m_ForgeDefinition);

				Messenger<PlayerNode>.BroadcastToAllListeners("UpdatePlayerStats", ref node);
			}
		}
	}

	[RPC]
	protected void RPCSetGameTime(float TimeLeftInMatch)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		if(m_GameMode)
		{
			m_GameMode.SetRemainingGameTime(TimeLeftInMatch);
		}
	}

	/// <summary>
	/// Client: unknown account IDs are ignored, so the options for a player only stick once the
	/// player's node exists.
	/// </summary>
	[RPC]
	protected void RPCSetPlayerOptions(long uid, string Options)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		//Locate players.
		PlayerNode node = GetPlayerNodeFromUserID(uid);

		if(node != null)
		{
			node.UnSerializeOptions(Options);
		}
	}

	//Sent by the server to a joining client to fill its player list.
	[RPC]
	protected void RPCSetPlayerNode(long uid, string Handle, int Team, bool isDisconnected, float respawnTime, 
		 int ShipType, int SkinType, int WeaponType, int WeaponSkinType,
		 int AvatarType, int AvatarSkinType,
		 int ShipMasteryLevel, int WeaponMasteryLevel, int ShipTier)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		//Locate players.
		PlayerNode node = GetPlayerNodeFromUserID(uid);

		// An unknown player gets a new node with the next team slot among non-local players. A
		// negative respawnTime means no respawn is pending: the server sends ready time minus now,
		// so a ready time of zero arrives below zero and the client stores zero.
		if(null == node)
		{
			int cpt = 1;
			foreach(PlayerNode pn in m_PlayerList)
			{
				if(pn.Metrics.Team == Team && !pn.m_IsMe)
				{
					++cpt;
				}
			}
			node = new PlayerNode();
			node.m_TeamIndex = cpt;

			node.Metrics.EndAccountID = uid;
			node.Metrics.Handle = Handle;
			node.Metrics.Team = Team;

			node.Metrics.ShipType = ShipType;
			Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref ShipType, ref node.Metrics.ShipOptionID);
			node.Metrics.SkinType = SkinType;

			node.Metrics.WeaponType = WeaponType;
			Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref WeaponType, ref node.Metrics.WeaponOptionID);
			node.Metrics.WeaponSkinType = WeaponSkinType;

			node.Metrics.AvatarType = AvatarType;
			node.Metrics.AvatarSkinType = AvatarSkinType;

			node.Metrics.ShipMasteryLevel = ShipMasteryLevel;
			node.Metrics.WeaponMasteryLevel = WeaponMasteryLevel;

			node.Metrics.ShipTier = ShipTier;
			m_PlayerList.Add(node);
		}
		
		node.SetDisconnected(isDisconnected);
		if(respawnTime >= 0)
		{
			node.m_ReadyForRespawnTime = Time.time + respawnTime;
		}
		else
		{
			node.m_ReadyForRespawnTime = 0;
		}
	}

	/// <summary>
	/// Sends every roster entry's loading status to all clients: bots show BOT, a queued login
	/// shows READY while its connection lives and DISCONNECTED after it drops, and everyone else
	/// shows LOADING. Does nothing without a roster.
	/// </summary>
	void UpdateLoadingPlayers()
	{
		if(null != m_RestrictedPlayerList && m_RestrictedPlayerList.Length > 0)
		{
			foreach(NetworkLobbyBase.ServerPlayerInfo spi in m_RestrictedPlayerList)
			{
				PanelLoading.LoadingStatus status = spi.IsBot ? PanelLoading.LoadingStatus.BOT : PanelLoading.LoadingStatus.LOADING;
				PendingPlayerContainer p = null;
				if(m_PendingPlayers.TryGetValue(spi.Uid, out p))
				{
					if(p.Params.player.isConnected)
					{
						status = PanelLoading.LoadingStatus.READY;
					}
					else
					{
						status = PanelLoading.LoadingStatus.DISCONNECTED;
					}
				}

				NetworkManager.RPC(networkView, "RPCUpdateLoadingPlayer", uLink.RPCMode.Others, 
					spi.Username, spi.Team, (long)spi.LobbyID, spi.SelectedShip, spi.SelectedShipSkin, spi.SelectedWeapon, spi.ShipMasteryLevel, spi.WeaponMasteryLevel, (int)status);
			}
		}
	}

	/// <summary>
	/// Client: the status arrives as an int and is cast back to PanelLoading.LoadingStatus, so both
	/// sides must share the enum's order.
	/// </summary>
	[RPC]
	private void RPCUpdateLoadingPlayer(string name, int team, long id, int ship, int shipSkin, int weapon, 
		int shipMasteryLevel, int weaponMasteryLevel, int status)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		Debug.Log("Got player loading update:" + id + "," + team + "," + m_LoadingTeam);
		PanelLoading.LoadingStatus newStatus = (PanelLoading.LoadingStatus)status;
		
		
		if(m_LoadingTeam == -1)	// Server only.
		{
			return;
		}

		//Our own team is shown as team zero, everyone else as team one.
		int loadingPanelTeam = ((team == m_LoadingTeam) ? 0 : 1);
			
		PanelLoading.Parameters Parameters = new PanelLoading.Parameters();
		Parameters.name = name;
		Parameters.team = loadingPanelTeam;
		Parameters.playerID = id;
		Parameters.shipIndex = ship;
		Parameters.shipSkinIndex = shipSkin;
		Parameters.weaponIndex = weapon;
		Parameters.shipMasteryLevel = shipMasteryLevel;
		Parameters.weaponMasteryLevel = weaponMasteryLevel;
		Parameters.curStatus = newStatus;
		Messenger<PanelLoading.Parameters>.BroadcastToAllListeners("UpdateLoadingShip", ref Parameters);
	}
	
	[RPC]
	private void RPCUpdateLoadingTeam(int team)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		Debug.Log("Got update loading team:" + team);
		m_LoadingTeam = team;
	}

	/// <summary>
	/// The server decides a loadout upgrade requested by the sending client. Nothing happens
	/// without upgrade points. Without a ship, a point is spent directly; with one,
	/// Hardpoints.UpgradeLoadout with true must succeed. On success the metrics record the upgrade
	/// and all clients are told; a request made with no points only logs a warning.
	/// </summary>
	[RPC]
	private void RPCLoadoutUpgraded(int Loadout, uLink.NetworkMessageInfo info)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isServerOrCellServer)
		{
			return;
		}

		PlayerNode playerNode = GetPlayerNode(info.sender);

		if(playerNode == null)
		{
			return;
		}

		if(playerNode.Metrics.UpgradePoints > 0)
		{
			Vector3 myPos = Vector3.zero;
			bool shouldBroadcast = false;
			if(playerNode.m_SpawnedObject == null || null == playerNode.m_SpawnedObject.m_ShipInstance)
			{
				shouldBroadcast = true;
				playerNode.Metrics.UpgradePoints--;
			}
			else
			{
				myPos = playerNode.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;
				Hardpoints harps = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
				if(null != harps && harps.UpgradeLoadout(Loadout, true))
				{
					shouldBroadcast = true;
				}
			}

			if(shouldBroadcast)
			{
				playerNode.Metrics.UpgradeLoadout(Loadout, myPos);
				NetworkManager.RPC(networkView, "RPCLoadoutUpgradedToClients", uLink.RPCMode.Others, Loadout, playerNode.Metrics.EndAccountID);
			}
		}
		else
		{
			Debug.LogWarning("Attempted to apply loadout upgrade, failed, points desync?" + playerNode.Metrics.Handle + ", pts:" + playerNode.Metrics.UpgradePoints);
		}
	}

	/// <summary>
	/// Client: a live ship is upgraded through its Hardpoints. Without a ship the point is taken
	/// here, never going below zero, and the local player's upgrade UI is refreshed.
	/// </summary>
	[RPC]
	private void RPCLoadoutUpgradedToClients(int Loadout, long uid)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		PlayerNode p = GetPlayerNodeFromUserID(uid);
		if(null != p)
		{
			bool bShipUpgraded = false;

			Vector3 x = Vector3.zero;

			if(p.m_SpawnedObject != null && null != p.m_SpawnedObject.m_ShipInstance)
			{
				x = p.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;

				Hardpoints HarpRef = p.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
				if(null != HarpRef)
				{
					HarpRef.UpgradeLoadout(Loadout, true);
					bShipUpgraded = true;
				}
			}
			p.Metrics.UpgradeLoadout(Loadout, x);
			
			if(!bShipUpgraded)
			{
				if(p.Metrics.UpgradePoints > 0)
				{
					--p.Metrics.UpgradePoints;
				}
				
				if(p.m_IsMe)
				{
					SendLocalLoadoutUpgradeMessages(p);
				}
			}
		}
	}	

	/// <summary>
	/// Relays a ping to every connected human on the sender's team, the sender included; a team of
	/// -1 sends nothing.
	/// </summary>
	[RPC]
	private void RPCTeamPing(Vector2 pingLoc, uLink.NetworkMessageInfo info)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isServerOrCellServer)
		{
			return;
		}

		PlayerNode playerNode = GetPlayerNode(info.sender);

		if(playerNode == null)
		{
			return;
		}

		int team = playerNode.Metrics.Team;
		if(team != -1)
		{
			foreach(PlayerNode node in m_PlayerList)
			{
				if(!node.m_IsBot && !node.IsDisconnected() && node.Metrics.Team == team)
				{
					NetworkManager.RPC(networkView, "RPCClientPing", node.m_NetworkPlayer, pingLoc);
				}
			}
		}
	}

	[RPC]
	private void RPCClientPing(Vector2 pingLoc, uLink.NetworkMessageInfo info)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		Vector3 location = new Vector3(pingLoc.x, pingLoc.y, 0.0f);
		bool showOnMinimap = false;
		Messenger<Vector3,bool>.BroadcastToAllListeners(MsgKeys.ShowPing, ref location, ref showOnMinimap);//Don't show on minimap
	}

	/// <summary>
	/// Same rules as RPCLoadoutUpgraded, applied to the ship upgrade package, which the metrics
	/// record under loadout 10.
	/// </summary>
	[RPC]
	private void RPCShipUpgraded(uLink.NetworkMessageInfo info)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isServerOrCellServer)
		{
			return;
		}

		PlayerNode playerNode = GetPlayerNode(info.sender);

		if(playerNode == null)
		{
			return;
		}

		if(playerNode.Metrics.UpgradePoints > 0)
		{
			Vector3 myPos = Vector3.zero;
			bool shouldBroadcast = false;
			if(playerNode.m_SpawnedObject != null && null != playerNode.m_SpawnedObject.m_ShipInstance)
			{
				myPos = playerNode.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;
				Hardpoints harps = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
				if(null != harps && harps.UpgradeShipUpgradePackage(true))
				{
					shouldBroadcast = true;
				}
			}
			else
			{
				playerNode.Metrics.UpgradePoints--;
				shouldBroadcast = true;
			}

			if(shouldBroadcast)
			{
				playerNode.Metrics.UpgradeLoadout(10, myPos);
				NetworkManager.RPC(networkView, "RPCShipUpgradedToClients", uLink.RPCMode.Others, playerNode.Metrics.EndAccountID);
			}
		}
		else
		{
			Debug.LogWarning("Attempted to apply ship upgrade, failed, points desync?" + playerNode.Metrics.Handle + ", pts:" + playerNode.Metrics.UpgradePoints);
		}
	}

	/// <summary>
	/// Client mirror of RPCLoadoutUpgradedToClients for the ship upgrade package.
	/// </summary>
	[RPC]
	private void RPCShipUpgradedToClients(long uid)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		PlayerNode p = GetPlayerNodeFromUserID(uid);
		if(null != p)
		{
			bool bShipUpgraded = false;

			Vector3 x = Vector3.zero;

			if(p.m_SpawnedObject != null && null != p.m_SpawnedObject.m_ShipInstance)
			{
				x = p.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;

				Hardpoints HarpRef = p.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
				
				if(null != HarpRef)
				{
					HarpRef.UpgradeShipUpgradePackage(true);
					bShipUpgraded = true;
				}
			}
			p.Metrics.UpgradeLoadout(10, x);

			if(!bShipUpgraded)
			{
				if(p.Metrics.UpgradePoints > 0)
				{
					--p.Metrics.UpgradePoints;
				}

				if(p.m_IsMe)
				{
					SendLocalLoadoutUpgradeMessages(p);
				}
			}
		}
	}

	//Upgrade stack / UI
	public static void SendLocalLoadoutUpgradeMessages(PlayerNode Player)
	{
		// Refreshes the upgrade buttons, reports a spent point to the tutorial when one is active,
		// and sends the current point count.
		Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");
		if(TutorialManager.IsTutorialActive())
		{
			Messenger.BroadcastToAllListeners("TutorialUpgradePointSpent");
		}
		int currentPoints = Player.Metrics.UpgradePoints;
		Messenger<int>.BroadcastToAllListeners("LocalPlayerUpgradePointsAltered", ref currentPoints);
	}

	[RPC]
	protected void RPCMatchOver(string PlayerStatsString, string Gamedata, int WinningTeam, long MetricsMatchID, bool isPVP)
	{
		Debug.Log("Received Match Over - Winner: " + WinningTeam.ToString());
		// Match end on a client: destroys network views other than this object's own, along with
		// hints, one-offs, input, projectiles and similar objects. It then freezes every
		// rigidbody, makes players invulnerable, stops fire, marks the game over and passes the
		// results to the victory screen. The server ignores this message.
		if(!uLink.Network.isServerOrCellServer)
		{
			Debug.Log("Match Over Part 2");
			
			m_matchOverWasPVP = isPVP;

			//Destroy all networkviews directed from the server to the client.
			DestroyObjectsOfType<uLink.NetworkView>("NetworkView", false, networkView);

			//Destroy all hints for server-side sanity.
			DestroyObjectsOfType<NetworkHints>("NetworkHints", false);

			//Destroy all 1 offs
			DestroyObjectsOfType<NetworkOneOff>("NetworkOneOff", false);

			//Destroy all input
			DestroyObjectsOfType<InputHandler>("InputHandler", false);

			DestroyObjectsOfType<Thruster>("Thruster", false);

			DestroyObjectsOfType<DebrisShieldCollectable>("DebrisShieldCollectable", false);
			DestroyObjectsOfType<AchievementTriggerSpecialProjectileLifetime>("AchievementTriggerSpecialProjectileLifetime", false);

			DestroyObjectsOfType<Projectile>("Projectile", false);

			//Stop all movement in the level - some of these might not be destroyed yet
			Rigidbody[] rigidBodies = FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];
			foreach(Rigidbody body in rigidBodies)
			{
				if(!body.isKinematic)
				{
					body.velocity = Vector3.zero;
					body.angularVelocity = Vector3.zero;
				}
				body.constraints |= RigidbodyConstraints.FreezeAll;
			}

			//Make player(s) invulnerable
			bool setInvulnerable = true;
			EnergyPool.Type setType = EnergyPool.Type.HEALTH;
			Messenger<EnergyPool.Type, bool>.BroadcastToAllListeners(MsgKeys.SetInvulnerable, ref setType, ref setInvulnerable);

			Messenger.BroadcastToAllListeners("CeaseFire");
			Messenger.BroadcastToAllListeners("DisableBasicEffectEvents");	

			m_GameMode.SetGameOver(true);

			m_GameMode.ShowRespawnPanel(0);
			
			Messenger<int>.BroadcastToAllListeners("NotifyWinningTeam", ref WinningTeam);

			Debug.Log("Setting Metrics Match ID: " + MetricsMatchID);
			MetricsAPI.SetMatchID(MetricsMatchID);

			//Stats
			Messenger<int, string, string>.BroadcastToAllListeners(MsgKeys.DisplayVictoryOrDefeat, ref WinningTeam, ref PlayerStatsString, ref Gamedata);

		}
	}

	/// <summary>
	/// The client leaves once the server reports the results stored; with the game over,
	/// OnLeaveMatch disconnects without loading the main menu.
	/// </summary>
	[RPC]
	protected void RPCSafeToSave()
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isServerOrCellServer)
		{
			Debug.Log("Received Save To Save");
			OnLeaveMatch();
		}
	}

	private void CreateDeathObject(PlayerNode playerNode)
	{
		Messenger<int>.BroadcastToAllListeners("StartDeadInput", ref playerNode.Metrics.Team);
	}

	//Unpredictable RPCs
	[RPC]
	protected void RPCPlayerDisconnect(long uid)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		// Client: warns the ship's components, marks the node disconnected and announces it,
		// keeping the node in m_PlayerList.
		PlayerNode node = GetPlayerNodeFromUserID(uid);
		if(node != null)
		{
			if(null != node.m_SpawnedObject && null != node.m_SpawnedObject.m_ShipInstance)
			{
				//Message any objects listening for this event.
				Messenger.Broadcast(node.m_SpawnedObject.m_ShipInstance.gameObject, "ImpendingDestroy");
			}

			node.SetDisconnected(true);

			//Message any interested objects.
			Messenger<PlayerNode>.BroadcastToAllListeners("PlayerDisconnected", ref node);

		}
	}

	//Join server.
	[RPC]
	public void RPCClientLogin(long uid, long sessionID, string token, string UserHandle, int ShipType, int ShipSkinType, int Perk1, int Perk2, int Boost1, int Boost2, PlatformExtraInfo.Platform Platform, uLink.NetworkMessageInfo info)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isServerOrCellServer)
		{
			return;
		}

		// Server login handler. The defaults cover a game without a lobby: team -1, no tech,
		// weapon and avatar 0, skins and masteries -1. In lobby mode the roster entry for this uid
		// must exist with a matching token, and its choices replace what the client sent;
		// otherwise the connection is closed. Outside lobby mode the first login unpauses the
		// world. The client then gets the match ID, and the user record lookup starts.
		Debug.Log("Client Login: " + uid + " | " + sessionID + " | " + Platform.ToString());

		int team = -1;
		string Tech = null;
		int WeaponType = 0;
		int WeaponSkinType = -1;
		int AvatarType = 0;
		int AvatarSkinType = -1;
		int ShipMasteryLevel = -1;
		int WeaponMasteryLevel = -1;
		int ShipTier = 0;
		string forgeLoadout = string.Empty;

		if(m_UseLobby)
		{
			bool Found = false;
			// Logged when the login is rejected: 1 means no roster yet, 2 a token mismatch, and 0
			// that the uid isn't a human in the roster.
			int ErrorCode = 0;
			if(null != m_RestrictedPlayerList)
			{
				for(int i = 0 ; i < m_RestrictedPlayerList.Length ; ++i)
				{
					NetworkLobbyBase.ServerPlayerInfo info2 = m_RestrictedPlayerList[i];
					if(!info2.IsBot)
					{
						if(info2.Uid == uid)
						{
							if(info2.Token == token)
							{
								Found = true;
								UserHandle = info2.Username;
								ShipType = info2.SelectedShip;
								ShipSkinType = info2.SelectedShipSkin;
								WeaponType = info2.SelectedWeapon;
								WeaponSkinType = info2.SelectedWeaponSkin;
								AvatarType = info2.SelectedAvatar;
								AvatarSkinType = info2.SelectedAvatarSkin;
								Perk1 = (0 < info2.SelectedOps.Length) ? info2.SelectedOps[0] : -1;
								Perk2 = (1 < info2.SelectedOps.Length) ? info2.SelectedOps[1] : -1;
								Boost1 = (0 < info2.SelectedBoosts.Length) ? info2.SelectedBoosts[0] : -1;
								Boost2 = (1 < info2.SelectedBoosts.Length) ? info2.SelectedBoosts[1] : -1;
								Tech = info2.SelectedTech;
								team = info2.Team;
								ShipMasteryLevel = info2.ShipMasteryLevel;
								WeaponMasteryLevel = info2.WeaponMasteryLevel;
								ShipTier = info2.ShipTier;
								forgeLoadout = info2.ForgeLoadout;
								// A session ID sent by the client wins; the roster's is used only
								// when the client sent zero or less.
								if(sessionID <= 0)
								{
									sessionID = info2.SessionID;
								}
							}
							else
							{
								ErrorCode = 2;
							}
							break;
						}
					}
				}
			}
			else
			{
				ErrorCode = 1;
			}

			if(!Found)
			{
				Debug.LogWarning("Invalid Player From Lobby: " + UserHandle + "[" + uid + "](error " + ErrorCode + ")");
				Debug.Log("Server running in Lobby mode - requires valid user login.  Disconnecting user.");
				uLink.Network.CloseConnection(info.sender, true);
				return;
			}
		}
		else
		{
			UnpauseServer();
		}

		if(UserHandle.Length == 0)
		{
			UserHandle = m_UserHandle;
		}

		//Need to let the client know the match ID.
		NetworkManager.RPC(networkView, "RPCMatch", info.sender, MetricsAPI.s_MatchID);

		LoginParameters Params = new LoginParameters();
		Params.uid = uid;
		Params.sessionID = sessionID;
		Params.token = token;
		Params.UserHandle = UserHandle;
		Params.ShipType = ShipType;
		Params.ShipSkinType = ShipSkinType;
		Params.Perk1 = Perk1;
		Params.Perk2 = Perk2;
		Params.Boost1 = Boost1;
		Params.Boost2 = Boost2;
		Params.Tech = Tech;
		Params.WeaponType = WeaponType;
		Params.WeaponSkinType = WeaponSkinType;
		Params.AvatarType = AvatarType;
		Params.AvatarSkinType = AvatarSkinType;
		Params.Team = team;
		Params.ShipMasteryLevel = ShipMasteryLevel;
		Params.WeaponMasteryLevel = WeaponMasteryLevel;
		Params.ShipTier = ShipTier;
		Params.ForgeLoadout = forgeLoadout;
		Params.player = info.sender;
		Params.Platform = Platform;
		//Retrieve user record from the archive service and create a new UserRecord.
		base.StartCoroutine(RetrieveUserRecord(Params));
	}

	[RPC]
	private void RPCMatch(long MatchID)
	{
		Debug.Log("(RPC) Setting Metrics Match ID: " + MatchID);
		MetricsAPI.SetMatchID(MatchID);
	}

	/// <summary>
	/// Restores the time scale if paused and cancels a PauseGameWorld that hasn't run yet, so a
	/// login without a lobby in the first second keeps the world running. Bots and disconnected
	/// nodes without a ship get a respawn one second ahead for CheckPlayers, and every node's
	/// disconnect time is reset.
	/// </summary>
	private void UnpauseServer()
	{
		if(0 == Time.timeScale)
		{
			Debug.Log("Server unpaused");
			CancelInvoke("PauseGameWorld");
			Time.timeScale = m_OriginalTimeScale;
		}

		if(null != m_PlayerList)
		{
			foreach(PlayerNode node in m_PlayerList)
			{
				if(node.m_IsBot || node.IsDisconnected())
				{
					if(node.m_SpawnedObject == null)
					{
						node.m_ReadyForRespawnTime = Time.time+1.0f;
					}
				}
				node.ResetDisconnectTime();
			}
		}

		BroadcastPlayerCount();
	}

	[RPC]
	public void RPCToClientLoggedIn(string UserName)
	{
		if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			Messenger<string>.BroadcastToAllListeners("PlayerNameChanged", ref UserName);
		}
	}

	[RPC]
	protected void RPCShowRespawnTimer(float SecondsUntilRespawn)
	{
		Debug.Log("RPCShowRespawnTimer time" + SecondsUntilRespawn);
		if(!uLink.Network.isServerOrCellServer && null != m_GameMode)
		{
			m_GameMode.ShowRespawnPanel(SecondsUntilRespawn);
		}
	}

	[RPC]
	protected void RPCPing()
	{

	}

	/// <summary>
	/// Reverses the server's encoding: CLZF2 decompression, then UTF-8 decoding of the JSON stats
	/// list.
	/// </summary>
	[RPC]
	protected void RPCUpdatedStats(byte[] PlayerStatsCompressed)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		byte[] decompressed = CLZF2.Decompress(PlayerStatsCompressed);
			
		string PlayerStats = Encoding.UTF8.GetString(decompressed);
			
		Messenger<string>.BroadcastToAllListeners("UpdatedStatsString", ref PlayerStats);//Used for mid-match or endgame stats viewing
	}	
	
	[RPC]
	private void RPCPlayDepotFX(float x, float y)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		Messenger<float, float>.BroadcastToAllListeners("ScrapDepoted", ref x, ref y);
	}
		
	/// <summary>
	/// Client answer to the server's version check. A mismatch disconnects and shows the banner.
	/// Otherwise the login details are gathered through listeners and sent as RPCClientLogin. The
	/// uid starts as the listen port; without a user record the handle becomes Anonymous followed
	/// by that uid. Perks and boosts come from the offline player node, or stay -1.
	/// </summary>
	[RPC]
	protected void RPCCheckVersionNumber(string ServerNetworkVersionNumber)
	{
		//Check for the message being intentionally intercepted
		if(uLink.Network.isServerOrCellServer)
		{
			return;
		}

		if(ServerNetworkVersionNumber != m_NetworkCheckVersion)
		{
			uLink.Network.Disconnect();
			string ErrorString = "Version does not match server version.";
			Debug.LogError(ErrorString + "(" + m_NetworkCheckVersion + "," + ServerNetworkVersionNumber + ")");
			Messenger<string>.BroadcastToAllListeners(MsgKeys.ShowStatusBannerMessage, ref ErrorString);
		}
		else
		{
			int ShipSkinType = 0;
			Messenger<int>.BroadcastToAllListeners("GetUserShipSkinType", ref ShipSkinType);
			int ShipType = 0;
			Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref ShipType);
			
			long uid = uLink.Network.listenPort;
			string token = string.Empty;
			string serverIP = string.Empty;
			Messenger<long, string, string>.BroadcastToAllListeners(MsgKeys.GetLoginInfo, ref uid, ref token, ref serverIP);
		
			QuavaVoAPIModels.UserRecord record = null;
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref record);
			if(null != record)
			{
				m_UserHandle = record.Handle;
			}
			else
			{
				m_UserHandle = "Anonymous" + uid;	//For debugging on local environment (no api) map the port to something
			}
			
			int perk1 = -1;
			int perk2 = -1;
			int boost1 = -1;
			int boost2 = -1;
			PlayerNode OfflineNode = null;
			Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref OfflineNode);
			if(null != OfflineNode)
			{
				perk1 = OfflineNode.m_Perks[0].Index;
				perk2 = OfflineNode.m_Perks[1].Index;
				boost1 = OfflineNode.m_Boosts[0].Index;
				boost2 = OfflineNode.m_Boosts[1].Index;
			}
			NetworkManager.RPC(networkView, 
				"RPCClientLogin", 
				uLink.RPCMode.Server, 
				uid,
				MetricsAPI.s_SessionID,
				token,
				m_UserHandle,
				ShipType,
				ShipSkinType,
				perk1,
				perk2,
				boost1,
				boost2,
				PlatformExtraInfo.GetPlatform(true)
				);
		}
	}

	[RPC]
	private void RPCSetUpClientPOIManager(uLink.NetworkViewID POIManagerViewID)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		POIManager.SetUpNetworkedPOIManagerGameObject(POIManagerViewID);
	}

	[RPC]
	private void UpdatePlayerName(long playerToChangeID, string newName)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}


		// Renames every node with that account ID.
		foreach(PlayerNode node in m_PlayerList)
		{
			if(node.Metrics.EndAccountID == playerToChangeID)
			{
				node.Metrics.Handle = newName;
			}
		}
	}

	//DEBUG method to send list of player names as annoucement messages to chat system.
	public void SendPlayerListingOverChat()
	{
		string annoucementString;

		foreach(PlayerNode node in m_PlayerList)
		{
			annoucementString = node.Metrics.Handle;
			GetComponent<ChatManager>().addGameChatMessage(annoucementString);
		}

	}
	public void SendFPSOverChat()
	{
		string annoucementString = "FPS: " + m_FPS;
		GetComponent<ChatManager>().addGameChatMessage(annoucementString);
	}

	public void SendIPAddressOverChat()
	{
		string annoucementString = "???";
		OnGetServerIPString(ref annoucementString);
		GetComponent<ChatManager>().addGameChatMessage(annoucementString);
	}

	public void SetMyViewID(uLink.NetworkViewID NViewID)
	{
		Debug.Log("received my view ID for new ship " + NViewID);
		m_MyViewID = NViewID;
	}

	//Used to find the lowest leveled player available
	public bool GetLowestLevelPlayer(ref int LowestLevel)
	{
		// Skips disconnected nodes; returns false and leaves LowestLevel at int.MaxValue when no
		// node is connected.
		LowestLevel = Int32.MaxValue;
		bool FoundOne = false;
		foreach(PlayerNode node in m_PlayerList)
		{
			if(node.IsDisconnected())
			{
				continue;
			}

			if(node.Metrics.Level < LowestLevel)
			{
				LowestLevel = node.Metrics.Level;
				FoundOne = true;
			}
		}
		return FoundOne;
	}

	/*
		PLAYER TRACKING
		These are used to locate a player node from the host while on the server
	*/

	public PlayerNode GetPlayerNodeFromUserID(long UserID)
	{
		// Linear search that returns the first node with that account ID, or null.
		foreach(PlayerNode node in m_PlayerList)
		{
			if(node.Metrics.EndAccountID == UserID)
			{
				return node;
			}
		}
		return null;
	}

	/// <summary>
	/// Unassigned never matches, so placeholder nodes without a connection can't be found this way.
	/// </summary>
	public PlayerNode GetPlayerNode(uLink.NetworkPlayer networkPlayer)
	{
		if(networkPlayer == uLink.NetworkPlayer.unassigned)
		{
			return null;
		}

		foreach(PlayerNode node in m_PlayerList)
		{
			if(node.m_NetworkPlayer == networkPlayer)
			{
				return node;
			}
		}
		return null;
	}

	/// <summary>
	/// Finds a node by its ship's view ID; nodes without a spawner are skipped and unassigned
	/// returns null.
	/// </summary>
	public PlayerNode GetPlayerNodeFromID(uLink.NetworkViewID viewID)
	{
		if(viewID == uLink.NetworkViewID.unassigned)
		{
			return null;
		}

		foreach(PlayerNode node in m_PlayerList)
		{
			if(node.m_SpawnedObject != null && node.m_SpawnedObject.m_NView.viewID == viewID)
			{
				return node;
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as GetPlayerNodeFromID, answering only whether a match exists.
	/// </summary>
	private bool DoesViewIDExist(uLink.NetworkViewID viewID)
	{
		if(viewID == uLink.NetworkViewID.unassigned)
		{
			return false;
		}

		foreach(PlayerNode node in m_PlayerList)
		{
			if(node.m_SpawnedObject != null && node.m_SpawnedObject.m_NView.viewID == viewID)
			{
				return true;
			}
		}
		return false;
	}	

	public void SendCPDestroyedRPC(int spawnerID)
	{
		NetworkManager.RPC(networkView, "CPSDstryd", uLink.RPCMode.Others, spawnerID);
	}

	[RPC]
	protected void CPSDstryd(int spawnerID)
	{
		CapturePointShield.OnCapturePointShieldDestroyed(spawnerID);
	}

	public void SendNetherDemonProgressupdate(int teamID, float current, float max)
	{
		NetworkManager.RPC(networkView, "SNDPU", uLink.RPCMode.Others, teamID, current, max);
	}

	[RPC]
	protected void SNDPU(int teamID, float currentValue, float maxValue)
	{
		Messenger<int, float, float>.BroadcastToAllListeners("NetherDemonProgressUpdate", ref teamID, ref currentValue, ref maxValue);
	}

	//Current only used for ammo types, but could be used for anything
	public void SendChargesUpdated(int newCharges, PlayerNode playerToUpdate)
	{
		// Sent only to the client that owns the node; a node with an unassigned player gets
		// nothing.
		if( playerToUpdate != null && playerToUpdate.m_NetworkPlayer != uLink.NetworkPlayer.unassigned)
		{
			NetworkManager.RPC(networkView, "ChargesUpdated", playerToUpdate.m_NetworkPlayer, newCharges);
		}
	}

	[RPC]
	protected void ChargesUpdated(int newCharges)
	{
		Messenger<int>.BroadcastToAllListeners("ChargesUpdated", ref newCharges);
	}

	/// <summary>
	/// Seconds between ServerMetrics calls, set up in Start.
	/// </summary>
	public float m_MetricsCollectionPeriod = 60.0f;

	//Sends the stats of every player to a single client.
	public void SendAllPlayersStatsToClient(PlayerNode ClientPlayerNode)
	{
		// Sends every node's stats to one connected client as a JSON list, encoded as UTF-8 and
		// compressed with CLZF2; RPCUpdatedStats undoes this. It also resets m_LastStatsSendTime,
		// which delays the next broadcast from CheckPlayers.
		if(null == ClientPlayerNode || !ClientPlayerNode.m_NetworkPlayer.isConnected)
		{
			return;
		}

		List<string> playerStats = new List<string>();
		m_LastStatsSendTime = Time.time;
		foreach(PlayerNode node in m_PlayerList)  //Send player stats to the new client.
		{
			playerStats.Add(node.SerializeStats());
		}
		if(playerStats.Count > 0)
		{
			string PlayerStats = JsonWrapper.Serialize(playerStats);
			byte[] PlayerStatsByte = System.Text.Encoding.UTF8.GetBytes(PlayerStats);
			byte[] compressed = CLZF2.Compress(PlayerStatsByte);
			NetworkManager.RPC(networkView, "RPCUpdatedStats", ClientPlayerNode.m_NetworkPlayer, compressed);//Send the new player the stats of everyone else.
		
		}
	}
	
	/*Periodically send stats to all clients.*/
	private void CheckPlayers()
	{
		// Server poll every 0.25 s. A human node with no network player that isn't under bot
		// control is marked disconnected. Every node whose ready time has passed is respawned with
		// a login rebuilt from the node. All stats are broadcast when more than 5 s have passed
		// since the last send. Queued logins from a pause are then finished if their connection is
		// still alive.
		ArrayList RespawnList = new ArrayList(); //Respawn List
		bool ForceStats = ((Time.time - m_LastStatsSendTime) > 5); //Send out stats every 5 seconds
		List<string> playerStats = new List<string>();
		foreach(PlayerNode node in m_PlayerList)
		{
			if(!node.m_IsPlayerUnderBotControl && !node.IsDisconnected() && !node.m_IsBot && node.m_NetworkPlayer == uLink.NetworkPlayer.unassigned)
			{
				//This player should have been disconnected, but we didn't hear about it - do it NOW!!!
				Debug.LogError("Had unassigned Network Player without disconnect flag (" + node.Metrics.Handle + ")/(" + node.Metrics.EndAccountID + ")");
				node.SetDisconnected(true);
			}

			if(node.m_ReadyForRespawnTime > 0.0f && node.m_ReadyForRespawnTime <= Time.time)
			{
				// Zeroing the ready time first stops the same node from respawning on the next
				// poll. A player who rejoined while waiting to respawn is passed as not logged in,
				// so FinishPlayerToServer sends that player the full player list.
				node.m_ReadyForRespawnTime = 0.0f;
				uLink.NetworkPlayer player = node.m_NetworkPlayer;
				AddPlayerToServer(
					node,
					new LoginParameters
					{
						uid = node.Metrics.EndAccountID, 
						UserHandle = node.Metrics.Handle,
						player = player,
						ShipType = node.Metrics.ShipType,
						ShipSkinType = node.Metrics.SkinType,
						WeaponType = node.Metrics.WeaponType,
						WeaponSkinType = node.Metrics.WeaponSkinType,
						AvatarType = node.Metrics.AvatarType,
						AvatarSkinType = node.Metrics.AvatarSkinType,
						Perk1 = node.m_Perks[0].Index,
						Perk2 = node.m_Perks[1].Index,
						Boost1 = node.m_Boosts[0].Index,
						Boost2 = node.m_Boosts[1].Index,
						Team = node.Metrics.Team,
						Tech = node.SerializeTech(),
						ShipMasteryLevel = node.Metrics.ShipMasteryLevel,
						WeaponMasteryLevel	= node.Metrics.WeaponMasteryLevel,
						ShipTier = node.Metrics.ShipTier,
						ForgeLoadout = node.GetForgeLoadout(),
					},
					null,
					!node.m_LoggedInWhileRespawn);
				node.m_LoggedInWhileRespawn = false;
			}

			
			if(ForceStats)
			{
				playerStats.Add(node.SerializeStats());
			}
		}
		if(RespawnList.Count > 0)
		{
			foreach(PlayerNode node in RespawnList)
			{
				Debug.Log("Removing inactive player:" + node.Metrics.Handle);
				node.Cleanup();
				m_PlayerList.Remove(node);
			}
			BroadcastPlayerCount();
		}
		if(playerStats.Count > 0) //Refresh the player stats every x seconds.
		{
			string PlayerStats = JsonWrapper.Serialize(playerStats);
			byte[] PlayerStatsByte = System.Text.Encoding.UTF8.GetBytes(PlayerStats);
			byte[] compressed = CLZF2.Compress(PlayerStatsByte);
			NetworkManager.RPC(networkView, "RPCUpdatedStats", uLink.RPCMode.Others, compressed);
		}
		if(ForceStats)
		{
			m_LastStatsSendTime = Time.time;
		}

		// Entries whose connection dropped while queued are thrown away by the Clear below, not
		// finished.
		foreach(KeyValuePair<long, PendingPlayerContainer> kv in m_PendingPlayers)
		{
			if(kv.Value.Params.player.isConnected)
			{
				FinishPlayerToServer(kv.Value, m_MyViewID);
			}
		}
		m_PendingPlayers.Clear();
	}

	/// <summary>
	/// Replays upgrades from the ship's current level up to the node's recorded level for each of
	/// the four loadouts and the ship package. Example: loadout 0 at level 1 on the ship and 3 in
	/// the metrics gets two upgrades. Skipped when the ship lacks Stats or Hardpoints.
	/// </summary>
	private void ApplyPreExistingShipUpgrades(PlayerNode entry, GameObject Ship)
	{
		Stats PlayerStats = Ship.GetComponent<Stats>();
		Hardpoints ShipHarps = Ship.GetComponent<Hardpoints>();
		if(null != ShipHarps && null != PlayerStats)
		{
			//push loadout levels if known before we can set cool downs based upon those levels
			for(int i = ShipHarps.GetLoadout(0).GetUpgradeLevel() ; i < entry.Metrics.Loadout0 ; ++i)
			{
				ShipHarps.UpgradeLoadout(0, false);
			}
			for(int i = ShipHarps.GetLoadout(1).GetUpgradeLevel() ; i < entry.Metrics.Loadout1 ; ++i)
			{
				ShipHarps.UpgradeLoadout(1, false);
			}
			for(int i = ShipHarps.GetLoadout(2).GetUpgradeLevel() ; i < entry.Metrics.Loadout2 ; ++i)
			{
				ShipHarps.UpgradeLoadout(2, false);
			}
			for(int i = ShipHarps.GetLoadout(3).GetUpgradeLevel() ; i < entry.Metrics.Loadout3 ; ++i)
			{
				ShipHarps.UpgradeLoadout(3, false);
			}
			for(int i = ShipHarps.m_ShipUpgradePackagePrefab.GetUpgradeLevel() ; i < entry.Metrics.ShipLevel ; ++i)
			{
				ShipHarps.UpgradeShipUpgradePackage(false);
			}
		}
	}
	
	/// <summary>
	/// Last step of every spawn: reapplies recorded upgrades, fills the ship's energy, announces
	/// the respawn and updates the metrics. The node must have a ship.
	/// </summary>
	private void FinishPlayerRespawn(PlayerNode entry)
	{
		GameObject o = entry.m_SpawnedObject.m_ShipInstance.gameObject;
		ApplyPreExistingShipUpgrades(entry, o);

		Messenger<GameObject>.Broadcast(o, "CompletelyFillEnergy", ref o);
		Messenger<GameObject>.BroadcastToAllListeners("PlayerRespawned", ref o); //Notify local GameObjects.
		entry.Metrics.Respawn();
	}

	private void PrintPlayerList()
	{
		Debug.Log("Player list has:" + m_PlayerList.Count);
		int counter = 0;
		foreach(PlayerNode node in m_PlayerList)
		{
			Debug.Log("Player:" + counter + ", " + node.Metrics.Handle + ", " + node.m_NetworkPlayer + ", " + node.m_SpawnedObject + ", " + node.m_ReadyForRespawnTime + ", " + node.m_IsMe);
			counter++;
		}
	}

	/// <summary>
	/// Counts nodes not marked disconnected, bots included; an empty list reports -1 instead of 0.
	/// Example: four nodes with one disconnected report 3.
	/// </summary>
	private void BroadcastPlayerCount()
	{
		int PlayerCount = m_PlayerList.Count;
		if(PlayerCount != 0)
		{
			PlayerCount = 0;
			foreach(PlayerNode Node in m_PlayerList)
			{
				if(!Node.IsDisconnected())
				{
					++PlayerCount;
				}
			}
		}
		else
		{
			PlayerCount = -1;
		}
		Messenger<int>.BroadcastToAllListeners("PlayersConnected", ref PlayerCount);	
	}

	//Gets the user record from the backend for the login, loading the account first if it isn't known yet.
	private IEnumerator RetrieveUserRecord(LoginParameters Params)
	{
		// Finishes the login at once when the user record is already cached. Otherwise the login
		// waits in m_PendingLogins, replacing any earlier one for the account, and an account load
		// with options, masteries and disciplines is requested. OnUserRecordRetrieved finishes the
		// login when the load-complete message arrives.
		long endAccountID = Params.uid;
		
		QuavaVoAPIModels.UserRecord user = null;
		Messenger<long, QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetSpecificUserInfo", ref Params.uid, ref user);

		if(null == user)
		{
			if(m_PendingLogins.ContainsKey(endAccountID))
			{
				m_PendingLogins[endAccountID] = Params;
			}
			else
			{
				m_PendingLogins.Add(endAccountID, Params);
			}
			
			QuavaVoAPIModels.LoadAccountFlags loadFlags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
			loadFlags.Options = true;
			loadFlags.Masteries = true;
			loadFlags.Disciplines = true;
			loadFlags.Platform = Params.Platform;
			
			Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.BroadcastToAllListeners("EndAPI:LoadAccount", ref endAccountID, ref loadFlags);
		}
		else
		{
			FinishLogin(Params);
		}
		
		//Server side only
		yield return null;
	}

	//Lookup the logged in player node, and if it exists, set the previous disconnect flag to false and send information.
	protected void OnUserRecordRetrieved(ref long endAccountID)
	{
		// A login removed by a disconnect in the meantime is ignored here.
		if(!m_PendingLogins.ContainsKey(endAccountID))
		{
			return;
		}

		FinishLogin(m_PendingLogins[endAccountID]);
		m_PendingLogins.Remove(endAccountID);
	}

	/// <summary>
	/// Decides what a login becomes. For a positive uid with a handle, an existing disconnected
	/// node is reclaimed: its bot-driven ship is destroyed, the connection is reattached, and the
	/// node's recorded ship, weapon, avatar and masteries override the login. A node with the same
	/// uid that is still connected, or an empty handle, makes the login invalid and sets uid to 0.
	/// A uid of 0 or less, or no connection, closes this connection and disconnects any node still
	/// connected under the account. Otherwise the player is added, unless a reclaimed node is
	/// waiting to respawn, which CheckPlayers handles.
	/// </summary>
	protected void FinishLogin(LoginParameters Params)
	{
		//Kick if duplicate user or invalid, which happens when an account has no name or a Steam Account has banned this game
		//Previously, empty names didn't hit the duplicate check and allowed duplicate users

		PlayerNode node = null;

		//Just don't try for the following circumstances (but let them connect!)
		//1) Steam Account Banned a game from their account
		//2) User has no username
		if(Params.uid > 0)
		{
			bool InvalidUser = false;
			if(Params.UserHandle.Length > 0)
			{
				node = GetPlayerNodeFromUserID(Params.uid);
				if(null != node)
				{
					//20150407: Check for user rejoins, we want to reconnect them and avoid sending them to a bot instead, previously all PVE players would
					//be booted on a PVE match 'rejoin'
					if(node.IsDisconnected())
					{
						Debug.Log("Found disconnected user");
						//Clean up disconnected player
						if(null != node.m_SpawnedObject && node.m_SpawnedObject.m_ShipInstance != null)
						{
							Messenger.Broadcast(node.m_SpawnedObject.m_ShipInstance.gameObject, "PrepareForSilentDeath");
							uLink.Network.Destroy(node.m_SpawnedObject.m_ShipInstance.gameObject);
							//Remove the bot control component AIControl - uncertain if this specific controller is stateful on the server.
							AIControl aiControl = node.m_SpawnedObject.m_ShipInstance.GetComponent<AIControl>();
							if(aiControl)
							{
								Destroy(aiControl);
							}
							node.m_IsPlayerUnderBotControl = false;
						}
						
						node.SetDisconnected(false);
						node.m_NetworkPlayer = Params.player;

						//20150411: Player reconnect syncronization issues
						node.m_IsPlayerUnderBotControl = false;

						// m_LoggedInWhileRespawn makes CheckPlayers send this client the full
						// player sync when the ship finally spawns.
						if(node.m_ReadyForRespawnTime != 0)
						{
							//Tell the client a respawn is coming, as it will assume they are a bot until they finish loading
							node.m_LoggedInWhileRespawn = true;
							NetworkManager.RPC(networkView, "RPCShowRespawnTimer", Params.player, node.m_ReadyForRespawnTime - Time.time);
						}
						
						Params.ShipType = node.Metrics.ShipType;
						Params.ShipSkinType = node.Metrics.SkinType;
						Params.WeaponType = node.Metrics.WeaponType;
						Params.WeaponSkinType = node.Metrics.WeaponSkinType;
						Params.AvatarType = node.Metrics.AvatarType;
						Params.AvatarSkinType = node.Metrics.AvatarSkinType;
						Params.ShipMasteryLevel = node.Metrics.ShipMasteryLevel;
						Params.WeaponMasteryLevel = node.Metrics.WeaponMasteryLevel;
						Params.ShipTier = node.Metrics.ShipTier;
					}
					else
					{
						Debug.Log("Invalid user due to already logged in UID that isn't disconnected, uid:" + Params.uid + ", name:" + Params.UserHandle);
						InvalidUser = true;
					}
				}
			}
			else
			{
				Debug.Log("Invalid user due to null player name, uid:" + Params.uid);
				InvalidUser = true;
			}

			if(InvalidUser)
			{
				Params.uid = 0;
				Params.sessionID = 0;
				Params.token = string.Empty;
				Params.UserHandle = m_UserHandle;
			}
		}

		if(Params.uid <= 0 || uLink.NetworkPlayer.unassigned == Params.player)
		{
			if(uLink.NetworkPlayer.unassigned != Params.player)
			{
				Debug.Log("Booting Previous Player On Login Overwrite (" + Params.uid + ")");
				uLink.Network.CloseConnection(Params.player, true);
			}

			if(null != node && !node.IsDisconnected())
			{
				DisconnectPlayer(node, false);
			}
		}
		else if(null == node || node.m_ReadyForRespawnTime == 0)	// if previous player is waiting to respawn, add the new player normally. if it respawns before the new player loads, they'll be a bot until the login finishes then take control
		{
			try
			{
				//Player is a valid connected user, retrieve their options list here and send it as messages to the client.
				long uid = Params.uid;
				Dictionary<int, QuavaVoAPIModels.UserOption> playerOptions = null;
				Messenger<long, Dictionary<int, QuavaVoAPIModels.UserOption>>.BroadcastToAllListeners("EndAPI:GetSpecificUserOptions", ref uid, ref playerOptions);	

				// A submitted tech loadout is validated against m_TechProgression and replaced by
				// the validated form when the two differ; a reclaimed node gets the same change.
				if(null != Params.Tech && 0 < Params.Tech.Length && null != m_TechProgression)
				{
					TechLoadout loadout = new TechLoadout();
					loadout.Deserialize(Params.Tech);
					loadout.Validate(m_TechProgression, uid);
					string newSelected = loadout.Serialize();
					if(Params.Tech != newSelected)
					{
						Params.Tech = newSelected;
						if(null != node)
						{
							node.UpdateTechLoadout(newSelected);
						}
					}
				}

				if(null != node)
				{
					node.UpdateForgeLoadout(Params.ForgeLoadout);
				}

				//Check for muted user!
				QuavaVoAPIModels.UserDiscipline discipline = null;
				if(null != node && QuavaVoAPIUtilities.GetUserDisciplined(uid, QuavaVoAPIModels.UserDiscipline.Action.MUTED, out discipline))
				{
					node.m_MutedUntil = discipline.DisciplineEndDate;
				}

				if(null != node)
				{
					node.Metrics.HonorFriendly = QuavaVoAPIUtilities.GetOptionCount(uid, 258);
					node.Metrics.HonorHelpful = QuavaVoAPIUtilities.GetOptionCount(uid, 260);
					node.Metrics.HonorOpponent = QuavaVoAPIUtilities.GetOptionCount(uid, 261);
					node.Metrics.HonorTeamwork = QuavaVoAPIUtilities.GetOptionCount(uid, 259);
				}


				AddPlayerToServer(node, Params, playerOptions, false);
			}
			catch(Exception e)
			{
				// Any failure while adding disconnects the node and closes the connection, so the
				// player isn't left half added.
				Debug.LogError("Exception In AddPlayerToServer: " + e.ToString());

				PlayerNode p = GetPlayerNodeFromUserID(Params.uid);
				if(null != p)
				{
					DisconnectPlayer(p, false);
				}

				if(uLink.NetworkPlayer.unassigned != Params.player)
				{
					uLink.Network.CloseConnection(Params.player, true);
				}
				return;
			}
			Debug.Log("Got user: " + Params.uid + "," + Params.UserHandle);
		}
	}

	private void MatchConnectFailed()
	{
		Debug.Log("Match Connect Failed");

		m_ConnectPort = m_InitialPort;
		OnLeaveMatch();
	}

	/// <summary>
	/// Pings the server while the match runs and the client is connected; otherwise it cancels
	/// itself.
	/// </summary>
	private void KeepAlive()
	{
		if(!m_GameMode.m_GameOver && uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			NetworkManager.RPC(networkView, "RPCPing", uLink.RPCMode.Server);
		}
		else
		{
			//This shouldn't happen.
			CancelInvoke("KeepAlive");
			Debug.Log("Keep alive auto-dying");
		}
	}
	//Used to determine if this game object is a valid spawnable, and returns the
	//valid prefab ID required to spawn it.
	private int GetCachedPrefabIndexFromObject(GameObject ServerObject)
	{
		//If the spawnable has NetworkHints, do not search!  
		NetworkHints Hints = ServerObject.GetComponent<NetworkHints>();
		// Only objects with NetworkHints have a cached index; every other object returns -1.
		if(null != Hints)
		{
			return Hints.GetPrefabIndex();
		}
		return -1;
	}

	//Called to make sure the client version number matches the server.
	private void CheckClientVersionNumber(ref uLink.NetworkPlayer PlayerToSendTo)
	{
		NetworkManager.RPC(networkView, "RPCCheckVersionNumber", PlayerToSendTo, m_NetworkCheckVersion);
	}

	private void SendDepositEffect(ref float x, ref float y)
	{
		// Only the server relays the position. Clients rebroadcast it as ScrapDepoted through
		// RPCPlayDepotFX, and this check stops that rebroadcast from going back out.
		if(uLink.Network.isServerOrCellServer)
		{
			NetworkManager.RPC(networkView, "RPCPlayDepotFX", uLink.RPCMode.Others, x, y);
		}
	}

	//Reads the key=value server config file.
	private void LoadServerConfigFile()
	{
		// Reads key=value lines from the server config. A line must split into exactly two parts
		// on '=', so blank lines and values that contain '=' are skipped. Booleans are true for
		// true or 1. Any exception, a missing file or a bad number alike, ends reading at that
		// point and logs the missing-file message; keys already read keep their values. SendRate
		// and FixedStepTime apply only when above zero, so SendRate=20 sets the uLink send rate to
		// 20.
		float sendRate = sm_DefaultNetworkSendRate;
		string configPath = ConfigHelper.GetServerConfig();
		try
		{
			StreamReader reader = File.OpenText(configPath);
			if(null != reader)
			{
				while(!reader.EndOfStream)
				{
					string line = reader.ReadLine();
					string[] parts = line.Split(new char[] { '=' });
					if(parts.Length == 2)
					{
						// Password values are masked in the log.
						Debug.Log("Config [" + parts[0] + "]:" + (parts[0] == "Password" ? "****" : parts[1]));
						switch(parts[0])
						{
						case "DBHost":
							m_DBHost = parts[1];
							break;
						case "Zone":
							break;
						case "User":
							m_ServerStatsUser = parts[1];
							break;
						case "Password":
							m_ServerStatsPW = parts[1];
							break;
						case "Lobby":
							m_UseLobby = parts[1] == "true" || parts[1] == "1";
							break;
						case "LobbyPort":
						case "LobbyIP":
						case "ExternalIP":
							break;
						case "UseULinkFrameRateFix":
						case "ServerFrameRate":
						case "Timeout":
						case "Watchdog":
						case "WatchdogCheckInterval":
						case "WatchdogMaxTime":
						case "WatchdogPrefix":
							break;
						case "DisconnectRewardExpirationTime":
							PlayerNode.sm_DisconnectRewardExpirationTime = float.Parse(parts[1]);
							break;
						case "ConcedeMatchEndRewardThreshold":
							m_ConcedeMatchEndRewardThreshold = float.Parse(parts[1]);
							break;
						case "ApiHost":
							m_ApiHost = parts[1];
							break;
						case "ApiPlatform":
							PlatformExtraInfo.SetPlatformOverride(parts[1], false);
							break;
						case "ApiMaxRequests":
							QuavaVoAPI.MaxSimultaneousUrlRequests = int.Parse(parts[1]);
							break;
						case "AFKKickTimeOverride":
							m_AFKKickTime = float.Parse(parts[1]);
							break;
						case "FixedStepTime":
							float fixedStep = float.Parse(parts[1]);
							if(fixedStep > 0f)
							{
								Time.fixedDeltaTime = fixedStep;
							}
							break;
						case "SendRate":
							sendRate = float.Parse(parts[1]);
							break;
						case "AISendRate":
							sm_AINetworkSendRate = float.Parse(parts[1]);
							break;
						case "BotsCancelRating":
							MetricsManager.sm_BotsCancelRating = parts[1] == "true" || parts[1] == "1";
							break;
						case "BotRating":
							MetricsManager.sm_BotRating = int.Parse(parts[1]);
							break;
						case "SpeedHacksBeforeBan":
							NetworkHints.m_AllowedTriggersBeforeBan = int.Parse(parts[1]);
							break;
						case "SpeedHackBanMinutes":
							NetworkHints.m_SpeedHackBanDurationMinutes = int.Parse(parts[1]);
							break;
						case "DevsTriggerSpeedHacks":
							NetworkHints.m_DevsTriggerSpeedHacks = parts[1] == "true" || parts[1] == "1";
							break;
						case "SpeedHackWarpCheckDelay":
							NetworkHints.c_WarpPositionCheckBuffer = double.Parse(parts[1]);
							break;
						case "SpeedHackMaxTriggerDelta":
							NetworkHints.m_SpeedHackMaxTriggerDelta = int.Parse(parts[1]);
							break;
						case "SpeedHackBansBeforeKick":
							NetworkHints.m_SpeedHackBansBeforeKick = int.Parse(parts[1]);
							break;
						case "SpeedHackBansBeforeBan":
							NetworkHints.m_SpeedHackBansBeforeBan = int.Parse(parts[1]);
							break;
						default:
							Debug.Log("Unknown config option. (" + line + ")");
							break;
						}
					}
				}
			}
		}
		catch(Exception)
		{
			Debug.Log("No server config file found:" + configPath);
		}

		if(sendRate > 0f)
		{
			uLink.Network.sendRate = sendRate;
		}
	}

	/// <summary>
	/// Waits one frame, then hands the API host to the listeners with an external ID of -999 and no
	/// token or language.
	/// </summary>
	private IEnumerator SetApiHost(string apiHost)
	{
		yield return null;

		long externalID = -999;
		string token = null;
		string language = null;
		Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref apiHost, ref externalID, ref token, ref language);
	}

	/// <summary>
	/// Hosts either as a cell server at the uStream address or as a normal server given
	/// m_ConnectPort and m_ConnectPort + m_HostTries; any error quits the application.
	/// </summary>
	private void InitializeServerConnection()
	{
		uLink.NetworkConnectionError error;
		if(m_UseUStream)
		{
			error = uLink.Network.InitializeCellServer(m_MaxUserConnections, m_UStreamServerIP, m_UStreamServerPort);
		}
		else
		{
			error = uLink.Network.InitializeServer(m_MaxUserConnections, m_ConnectPort, m_ConnectPort + m_HostTries, false);
		}

		if(error != uLink.NetworkConnectionError.NoError)
		{
			Debug.LogError("Couldn't host:" + error);
			Application.Quit();
		}
	}

	private void OnGetNoShipCollisionLayer(ref int NoShipCollisionLayer)
	{
		NoShipCollisionLayer = m_NoShipCollisionLayerInt;
	}

	private void OnGetNoCollisionLayer(ref int NoCollisionLayer)
	{
		NoCollisionLayer = m_NoCollisionLayerInt;
	}
	/// <summary>
	/// Returns the index of the lowest set layer bit. Example: a mask holding layers 8 and 9
	/// (0x300) gives 8; an empty mask gives 0, the same result as layer 0.
	/// </summary>
	private int ConvertLayerMaskToInt(LayerMask Layer)
	{
		for(int i = 0; i < 32 ; ++i)
		{
			int shifted = 1 << i;
			if((shifted & Layer) != 0)
			{
				return i;
			}
		}
		return 0;
	}

	private void ServerMetrics()
	{
	}

	//Client connects to the match server.
	private void Connect()
	{
		long uid = 0;
		string token = string.Empty;
		string serverIP = string.Empty;
		Messenger<long, string, string>.BroadcastToAllListeners(MsgKeys.GetLoginInfo, ref uid, ref token, ref serverIP);
		if(null == token)
		{
			token = string.Empty;
		}
		if(null == serverIP)
		{
			serverIP = string.Empty;
		}
		Debug.Log("Connect Login Info: " + uid + ", " + serverIP);

		m_GameMode.m_GameOver = false;

		string host = serverIP;
		int port = m_UseUStream ? m_UStreamClientPort : m_ConnectPort;
		if(string.IsNullOrEmpty(host))
		{
			NetworkServerIP networkServerIp = GetComponent<NetworkServerIP>();
			if(null != networkServerIp)
			{
				host = networkServerIp.GetServerIP();
			}
			else
			{
				host = "127.0.0.1";
			}
		}

		if(!string.IsNullOrEmpty(sm_ServerIPOverride))
		{
			host = sm_ServerIPOverride;
		}
		if(sm_ServerPortOverride > 0)
		{
			port = sm_ServerPortOverride;
		}

		Debug.Log("Connecting to Server - " + host + ":" + port);
		uLink.Network.isMessageQueueRunning = true;
		uLink.NetworkConnectionError error = uLink.Network.Connect(host, port);

		string ConnectingToServer = "Connecting to Server";
		Messenger<string>.BroadcastToAllListeners(MsgKeys.ShowStatusBannerMessage, ref ConnectingToServer);
		Debug.Log("Connect Status - " + error);
	}

	/// <summary>
	/// Averages the instantaneous frame rate, timeScale divided by deltaTime, over each
	/// m_FPSUpdateInterval. Example: 30 frames at 1/60 s with scale 1 sum to 1800, giving 60. The
	/// average is then broadcast and the counters reset.
	/// </summary>
	private void UpdateFPS()
	{
		m_Timeleft -= Time.deltaTime;
		m_Accum += Time.timeScale / Time.deltaTime;
		++m_Frames;

		if(m_Timeleft <= 0f)
		{
			m_FPS = m_Accum / m_Frames;
			m_Timeleft = m_FPSUpdateInterval;
			m_Accum = 0f;
			m_Frames = 0;
			Messenger<float>.BroadcastToAllListeners(MsgKeys.UpdateFPS, ref m_FPS);
		}
	}

	/// <summary>
	/// Server: gives the POI manager a freshly allocated view ID; SetUpClientPOIManager later sends
	/// that ID to each joining human.
	/// </summary>
	private void SetUpServerPOIManager()
	{
		POIManager.SetUpNetworkedPOIManagerGameObject(uLink.Network.AllocateViewID());
	}

	private void SetUpClientPOIManager(uLink.NetworkPlayer ClientNetworkPlayer)
	{
		NetworkManager.RPC(networkView, "RPCSetUpClientPOIManager", ClientNetworkPlayer, POIManager.GetPOIManagerGameObject().GetComponent<uLink.NetworkView>().viewID);
	}

	[RPC]
	protected void RPCClientDoAchievement(int ListIndex, bool FirstTime)
	{
		//Check for the message being intentionally intercepted
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}

		Messenger<int, bool>.BroadcastToAllListeners("DoClientUIAchievement", ref ListIndex, ref FirstTime);
	}
}
