/*
 * Runs on a game server as a lobby peer. Awake reads key=value settings from the server config
 * file, sets up logging, a watchdog and the API host, and Start sets the frame rate and, if lobby
 * use is enabled, connects to the lobby as a server. Once the lobby's VersionCheck matches, the
 * server logs in with a token, its external address, listen port, loaded level and current player
 * list. The lobby then drives the match through RPCs: LoadZone begins a zone load, and BeginMatch
 * waits for the ServerStarted message before unpacking the players and acknowledging. Removals,
 * token updates and bans change the list, and at match end the server logs in again in the editor
 * or asks the lobby to drop it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using uLink;

/// <summary>
/// Server effectively rejects connections if logged into the Lobby server
/// and only accepts if a match has been allocated.
/// </summary>
public class NetworkLobby_Server : NetworkLobbyPeer
{
	/// <summary>
	/// Used as the login token when non-empty; otherwise the token comes from NetworkLicense.
	/// </summary>
	public string m_ServerToken;
	public bool m_ConnectOnServerStart = true;

	/// <summary>
	/// Set only by the Lobby key of the config file. While false, ConnectToLobby returns false
	/// without connecting.
	/// </summary>
	protected bool m_UseLobby;

	protected string m_ApiHost;
	protected string m_ApiLanguage;

	protected string m_LobbyIP = "127.0.0.1";
	protected string m_ExternalIP = "127.0.0.1";
	protected int m_LobbyPort = -1;

	/// <summary>
	/// Player list for the current match. It starts empty, is replaced when BeginMatch completes,
	/// is filtered by RemovePlayer and is cleared at match end; its length and serialized form go
	/// with each login.
	/// </summary>
	protected NetworkLobbyBase.ServerPlayerInfo[] m_spiList = new NetworkLobbyBase.ServerPlayerInfo[0];

	/// <summary>
	/// Sent back in BeginMatchAck, and replaced by the zone name given to LoadZone.
	/// </summary>
	protected string m_MatchZoneLoaded = "Zone-MOBA";		// Default to "MOBA"

	/// <summary>
	/// Set by the ServerStarted message. BeginMatchWait blocks until it is set, and LoadZone
	/// refuses another load once it is.
	/// </summary>
	protected bool m_MatchServerLoaded;

	/// <summary>
	/// Set at match end outside the editor. It stops reconnect retries and makes a waiting
	/// BeginMatchWait give up.
	/// </summary>
	bool m_ShuttingDown;

	Watchdog m_WatchDog;

	/// <summary>
	/// Both values can be changed by the config file, which Awake reads before Start applies them.
	/// </summary>
	private bool m_UseULinkFrameRateFix = true;

	private int m_ServerFrameRate = 30;

	/// <summary>
	/// The watchdog must be added before LoadServerConfigFile, because several config keys call
	/// into it. The API host coroutine gets the host and language the config file has just set.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		NetworkObject.SetupServerLogs();
		m_WatchDog = gameObject.AddComponent<Watchdog>();
		LoadServerConfigFile();

		StartCoroutine(SetApiHost(m_ApiHost, m_ApiLanguage));

		DontDestroyOnLoad(gameObject);
	}

	protected override void OnEnable()
	{
		// Always call the baseclass enable
		base.OnEnable();

		Messenger.AddListener(gameObject, "ServerStarted", OnServerStarted);
		Messenger.AddListener(gameObject, "ServerDisconnectFromLobby", OnServerDisconnectFromLobby);
		Messenger.AddListener(gameObject, "MatchOver", OnMatchOver);
		Messenger<long>.AddListener(gameObject, "OnBannedPlayer", OnBannedPlayer);
	}

	protected override void OnDisable()
	{
		// Always call the baseclass disable
		base.OnDisable();

		Messenger.RemoveListener(gameObject, "ServerStarted", OnServerStarted);
		Messenger.RemoveListener(gameObject, "ServerDisconnectFromLobby", OnServerDisconnectFromLobby);
		Messenger.RemoveListener(gameObject, "MatchOver", OnMatchOver);
		Messenger<long>.RemoveListener(gameObject, "OnBannedPlayer", OnBannedPlayer);

	}

	protected override void Start()
	{
		// Call base implementation
		base.Start();

		m_WatchDog.StartWatchdog();

		if (m_UseULinkFrameRateFix)
		{
			uLinkTargetFrameRateFix.SetTargetFrameRate(m_ServerFrameRate);
		}
		else
		{
			Application.targetFrameRate = m_ServerFrameRate;
		}

		// Connects here only when the base class is not auto-connecting and uLink already reports
		// Connected.
		if (!m_AutoConnect && m_ConnectOnServerStart && (uLink.Network.status == NetworkStatus.Connected))
		{
			ConnectToLobby();
		}
	}

	protected override bool ConnectToLobby()
	{
		if (!m_UseLobby)
			return false;

		if (!base.ConnectToLobby())
			return false;

		// A config LobbyPort of zero or less, or the -1 default, falls back to the settings'
		// default lobby port.
		int lobbyPort = (m_LobbyPort > 0) ? m_LobbyPort : m_Settings.m_DefaultLobbyPort;

		return ConnectAsServer(m_LobbyIP, lobbyPort);
	}

	protected override void OnLobbyConnected()
	{
		// Call base implementation
		base.OnLobbyConnected();
	}

	protected override void OnLobbyDisconnected()
	{
		// Call base implementation
		base.OnLobbyDisconnected();

		// Skipped once shutdown has begun, so the server does not reconnect after asking the lobby
		// to drop it.
		if (!m_ShuttingDown)
		{
			// In editor, we want to retry if lobby server is down
			CheckRetryConnect();
		}
	}

	protected override void OnLobbyFailedToConnect(uLink.NetworkConnectionError error)
	{
		// Call base implementation
		base.OnLobbyFailedToConnect(error);
	}

	/// <summary>
	/// Each line is split on '=', and only lines with exactly one '=' are used, so a value
	/// containing '=' is ignored and unknown keys are skipped. Any exception, including a number
	/// that fails to parse, ends reading. It is logged with the same not-found message, and later
	/// lines keep their defaults.
	/// </summary>
	void LoadServerConfigFile()
	{
		string filePath = ConfigHelper.GetServerConfig();

		try
		{
			StreamReader sr = File.OpenText(filePath);
			if (null != sr)
			{
				while (!sr.EndOfStream)
				{
					string line = sr.ReadLine();
					string[] split = line.Split(new char[] { '=' });

					if (split.Length == 2)
					{
						switch (split[0])
						{
							case "Lobby":
								// Booleans accept only exactly "true" or "1"; anything else,
								// including "True", reads as false.
								m_UseLobby = (split[1] == "true" || split[1] == "1");
								break;

							case "LobbyIP":
								m_LobbyIP = split[1];
								break;

							case "ExternalIP":
								m_ExternalIP = split[1];
								break;

							case "LobbyPort":
								m_LobbyPort = Int32.Parse(split[1]);
								break;

							case "ApiHost":
								m_ApiHost = split[1];
								break;

							case "ApiLanguage":
								m_ApiLanguage = split[1];
								break;

							case "ApiPlatform":
								PlatformExtraInfo.SetPlatformOverride(split[1], false);
								break;

							case "Watchdog":
								m_WatchDog.SetEnabled(split[1] == "true" || split[1] == "1");
								break;

							case "WatchdogCheckInterval":
								m_WatchDog.SetCheckInterval(float.Parse(split[1]));
								break;

							case "WatchdogMaxTime":
								m_WatchDog.SetMaxTime(Int32.Parse(split[1]));
								break;

							case "WatchdogPrefix":
								m_WatchDog.SetFilePrefix(split[1]);
								break;

							case "UseULinkFrameRateFix":
								m_UseULinkFrameRateFix = (split[1] == "true" || split[1] == "1");
								break;

							case "ServerFrameRate":
								m_ServerFrameRate = Int32.Parse(split[1]);
								break;

							case "Timeout":
								float timeout = float.Parse(split[1]);

								// The timeout is applied to the uLink network config and, when a
								// P2P peer exists, to its config too.
								if (uLink.Network.config.timeoutDelay != timeout)
								{
									uLink.Network.config.timeoutDelay = timeout;
								}

								if (null != m_P2P && m_P2P.config.timeoutDelay != timeout)
								{
									m_P2P.config.timeoutDelay = timeout;
								}

								break;
						}
					}
				}
			}

		}
		catch (Exception)
		{
			Utilities.LogDate("No server config file found:" + filePath);
		}

	}

	System.Collections.IEnumerator SetApiHost(string apiHost, string lang)
	{
		// we need to delay this as there may not be anyone listening yet
		yield return null;

		// eid -999 and a null token are broadcast together with the host and language.
		long eid = -999;
		string token = null;

		Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref apiHost, ref eid, ref token, ref lang);
	}

	/// <summary>
	/// Does nothing when not connected to the lobby. It sends the external IP, the uLink listen
	/// port, the loaded level name and the player count with the serialized list; after a match
	/// ends in the editor, that list is empty.
	/// </summary>
	void SendLoginToLobby()
	{
		if (!IsConnected())
			return;

		// Live server will use CLI arguments
		string serverToken = m_ServerToken;
		if (serverToken == null || serverToken.Length == 0)
		{
			// Editor or legacy w/NetworkLicense
			serverToken = NetworkLicense.NetworkLobbyToken;
		}

		RPCtoLobby("ServerLogin", serverToken, m_ExternalIP, uLink.Network.listenPort, Application.loadedLevelName, m_spiList.Length, SerializePlayerInfo(m_spiList));
	}

	/// <summary>
	/// Started by the BeginMatch RPC. It polls every frame until OnServerStarted sets
	/// m_MatchServerLoaded or shutdown begins; if shutdown comes first, the match is ignored and no
	/// ack is sent.
	/// </summary>
	IEnumerator BeginMatchWait(int numPlayers, byte[] playerData, NetworkLobbyBase.MatchTypes matchType)
	{
		while (!m_MatchServerLoaded && !m_ShuttingDown)
		{
			yield return null;
		}

		Utilities.LogDate("BeginMatchWait: Match Server Loaded, commencing player unserialize...");

		if (m_ShuttingDown)
		{
			Debug.Log("Ignore match from lobby server due to shutdown.");
			yield break;
		}

		// The unpacked list replaces the old one and is broadcast as RestrictedPlayerList before
		// the match type is set and metrics start. BeginMatchAck reaches the lobby only after all
		// of this.
		m_spiList = UnserializePlayerInfo(numPlayers, playerData);

		Utilities.LogDate("Match Has Started (" + m_spiList.Length + " players)");
		foreach (NetworkLobbyBase.ServerPlayerInfo info in m_spiList)
		{
			Debug.Log("PlayerInfo: " + info.Username + " (" + info.Uid + "), Team: " + info.Team + ", Ship: " + info.SelectedShip + ", Skin: " + info.SelectedShipSkin + ", Weap: " + info.SelectedWeapon + ", WSkin: " + info.SelectedWeaponSkin + ", Avatar: " + info.SelectedAvatar + ", ASkin: " + info.SelectedAvatarSkin + ", Bot: " + info.IsBot + ", Session: " + info.SessionID);
		}

		Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.BroadcastToAllListeners("RestrictedPlayerList", ref m_spiList);

		NetworkObject.SetMatchType(matchType);

		short mapID = -1;
		// mapID stays -1 unless a listener fills it in through the ref argument.
		Messenger<short>.BroadcastToAllListeners("GetMapID", ref mapID);
		MetricsAPI.StartMatch(matchType.ToString(), mapID);
		RPCtoLobby("BeginMatchAck", m_MatchZoneLoaded, uLink.Network.listenPort);
	}

	[UnityEngine.RPC]
	void VersionCheck(string LobbyVersion)
	{
		// A version mismatch disconnects from the lobby, while a match sends the login.
		if (LobbyVersion != m_Settings.m_LobbyVersion)
		{
			Utilities.LogDateWarning("Lobby version mismatch (ours: " + m_Settings.m_LobbyVersion + ") (theirs: " + LobbyVersion +")");
			Disconnect();
		}
		else
		{
			SendLoginToLobby();
		}
	}

	[UnityEngine.RPC]
	void BeginMatch(int numPlayers, byte[] playerData, NetworkLobbyBase.MatchTypes matchType)
	{
		StartCoroutine(BeginMatchWait(numPlayers, playerData, matchType));
	}

	[UnityEngine.RPC]
	void UpdatePlayer(long Uid, string Token)
	{
		Utilities.LogDate("Lobby requested UpdatePlayer: " + Uid);
		// The player is disconnected silently, then every list entry with that Uid gets the new
		// token. Setting Token inside foreach compiles only because ServerPlayerInfo is a
		// reference type, so the entries are changed in place.
		var reason = NetworkObject.EDisconnectReason.SILENT;
		Messenger<long, NetworkObject.EDisconnectReason>.BroadcastToAllListeners("RequestDisconnectPlayer", ref Uid, ref reason);
		if (m_spiList != null)
		{
			foreach (NetworkLobbyBase.ServerPlayerInfo spi in m_spiList)
			{
				if (spi.Uid == Uid)
				{
					spi.Token = Token;
				}
			}
		}


	}
	[UnityEngine.RPC]
	void RemovePlayer(long Uid)
	{
		// Silently disconnects the player, rebuilds the list without any entry matching the Uid
		// and broadcasts it again. An unknown Uid leaves the contents unchanged but still
		// rebroadcasts.
		Utilities.LogDate("Lobby requested RemovePlayer: " + Uid);
		var reason = NetworkObject.EDisconnectReason.SILENT;
		Messenger<long, NetworkObject.EDisconnectReason>.BroadcastToAllListeners("RequestDisconnectPlayer", ref Uid, ref reason);
		List<NetworkLobbyBase.ServerPlayerInfo> spiNew = new List<NetworkLobbyBase.ServerPlayerInfo>();
		foreach (NetworkLobbyBase.ServerPlayerInfo spi in m_spiList)
		{
			if (spi.Uid != Uid)
			{
				spiNew.Add(spi);
			}
		}
		m_spiList = spiNew.ToArray();
		Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.BroadcastToAllListeners("RestrictedPlayerList", ref m_spiList);
	}
	[UnityEngine.RPC]
	void SpawnNewServer()
	{
		// Broadcasts the InstanceServerCommunicator new-process request with the name VorpServer
		// and useuLink set to false.
		string newServerName = "VorpServer";
		bool useuLink = false;
		Messenger<string, bool>.BroadcastToAllListeners(InstanceServerCommunicator.MsgRequestNewProcess, ref newServerName, ref useuLink);
	}

	[UnityEngine.RPC]
	void LoadZone(string zoneNameToLoad)
	{
		// A null or empty zone name falls back to Zone-MOBA.
		if (string.IsNullOrEmpty(zoneNameToLoad))
		{
			Debug.LogWarning("LoadZone is null or empty. Defaulting to Zone-MOBA");
			zoneNameToLoad = "Zone-MOBA";
		}

		// Only one load is accepted. m_MatchServerLoaded is not set here but later by
		// ServerStarted, so requests arriving before that still start a load.
		if (m_MatchServerLoaded)
		{
			Debug.LogWarning("Received LoadZone request from Lobby (" + zoneNameToLoad + ") but already had zone loaded (" + Application.loadedLevelName + ")!");
		}
		else
		{
			Debug.Log("Received LoadZone request from Lobby (" + zoneNameToLoad + ").  Beginning load... (current: " + Application.loadedLevelName + ")!");

			m_MatchZoneLoaded = zoneNameToLoad;
			Messenger<string>.BroadcastToAllListeners(MsgKeys.LoadZoneForMatch, ref zoneNameToLoad);

			Debug.Log("LoadZone complete");
		}
	}

	void OnServerStarted()
	{
		m_MatchServerLoaded = true;
	}

	void OnServerDisconnectFromLobby()
	{
		// Outside the editor this drops the lobby connection; in the editor the message is
		// ignored.
		if (!Application.isEditor)
		{
			Disconnect();
		}
	}

	void OnMatchOver()
	{
		// The player list is cleared first, so a login sent from the editor branch reports no
		// players.
		m_spiList = new NetworkLobbyBase.ServerPlayerInfo[0];

		if (Application.isEditor)
		{
			// We can retain connection/login in editor
			SendLoginToLobby();
		}
		else
		{
			// Set before ServerDisconnect, so the lobby disconnect that follows does not trigger a
			// retry in OnLobbyDisconnected.
			m_ShuttingDown = true;
			RPCtoLobby("ServerDisconnect");		// Causes lobby server to drop us and handle respawn
		}
	}

	void OnBannedPlayer(ref long endAccountID)
	{
		// The lobby is told to kick the account first, then a local disconnect with reason BANNED
		// is broadcast for the same id.
		RPCtoLobby("ServerKickByEndAccountID", endAccountID);
		var reason = NetworkObject.EDisconnectReason.BANNED;
		Messenger<long, NetworkObject.EDisconnectReason>.BroadcastToAllListeners("RequestDisconnectPlayer", ref endAccountID, ref reason);
	}
}
