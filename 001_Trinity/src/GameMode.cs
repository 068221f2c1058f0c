/*
 * Base match controller: it runs the match and respawn timers, answers game-wide queries and
 * setters that arrive as Messenger events, assigns new players to teams and drives the
 * end-of-match sequence. OnEnable registers the handlers and OnDisable removes the same set, and
 * most handlers return values by writing their ref argument. Start builds the timers, and on
 * clients it finds the stats UI and binds its respawn gauge to m_RespawnTimer; on a server the
 * match timer stays paused until a positive PlayersConnected count arrives. Update advances the
 * timers and calls GameOver once the match timer elapses. A death watch coroutine, started when
 * the restricted player list arrives or a zero player count is reported and stopped by a positive
 * count, also ends the match after m_TimeToKillServer real seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameMode : uLink.MonoBehaviour
{
	public GameObject m_CircleUI;

	public enum GameModeEnum
	{
		DOTA,
		Survival,
		Campaign,
		Capture,
		ARAM,
		All
	};

	/// <summary>
	/// Static, so it counts SetGameOver(true) calls across every GameMode instance for the life of
	/// the process, not per match.
	/// </summary>
	public static int GameOverCounter = 0;

	public int m_NumTeams = 2;
	public bool m_FlipMapForTeams;

	/// <summary>
	/// -1 means no team has been reported as winner, and OnGetGamedata then reports the match as
	/// timed out.
	/// </summary>
	protected int m_WinningTeam = -1;
	private bool m_CameraIsRotated = false;
	/// <summary>
	/// Seconds of respawn delay per player level; OnGetExtraRespawnTime multiplies it by the level.
	/// </summary>
	public float m_TimeForRespawnPerLevel = 5f;
	/// <summary>
	/// Real-time seconds that DeathWatch waits before ending the match.
	/// </summary>
	public float m_TimeToKillServer = 180f;
	/// <summary>
	/// Handed out as a short by OnGetMapID, so it must fit in the short range.
	/// </summary>
	public int m_MapID = -1;
	/// <summary>
	/// Seconds; used to build m_MatchTimer in Start or SetRemainingGameTime when no timer has been
	/// assigned.
	/// </summary>
	public float m_MatchTimeLimit = 600f;
	public Timer m_MatchTimer;
	public Timer m_RespawnTimer;
	public float m_AssistTimeStart = 180f;
	public GameObject m_VisibilityTrigger;
	public bool m_GameOver = false;
	public int m_MinimumPlayers = 1;
	public int m_MaximumPlayers = 1;
	public string m_Title = string.Empty;
	public bool disableFullScreen = false;
	/// <summary>
	/// Five minutes in seconds (300), handed out unchanged by OnGetLeaverTime.
	/// </summary>
	public float m_LeaverTime = 5.0f * 60.0f;

	protected StatsKeeper m_StatsKeeperObject;
	protected UIGaugeTime m_UIGaugeMatchTime = null;
	protected UIGaugeTime m_UIGaugeRespawnTime = null;

	/// <summary>
	/// Set by subclasses in Awake, before Start reports it to JavaScriptCommunicator and
	/// MetricsManager.
	/// </summary>
	protected GameModeEnum m_GameModeTypeIndex ;
	public int m_PlayersTeam = -1;
	protected bool appIsQuitting = false;
	/// <summary>
	/// Gates only m_MatchTimer; the respawn timer keeps running while paused.
	/// </summary>
	protected bool m_Paused = false;
	/// <summary>
	/// Time.time at the last SetGameOver(true), the base for GetTimeElapsedSinceGameOver.
	/// </summary>
	protected float m_TimeAtGameOver = 0f;

	/// <summary>
	/// Case-insensitive match of a mode name: "ARAM" lowers to "aram" and gives ARAM. Null and any
	/// unlisted name, including "campaign", give All.
	/// </summary>
	public static GameModeEnum ConvertToGameType(string InputString)
	{

		if (InputString == null) {
			return GameModeEnum.All;
		}

		InputString = InputString.ToLower();

		switch (InputString) {
			case "survival":
				return GameModeEnum.Survival;
			case "dota":
				return GameModeEnum.DOTA;
			case "capture":
				return GameModeEnum.Capture;
			case "aram":
				return GameModeEnum.ARAM;
			default:
				return GameModeEnum.All;
		}
	}

	public virtual void Awake()
	{
	}

	public virtual void Start()
	{
		// A timer assigned beforehand, or created early by SetRemainingGameTime, is kept rather
		// than reset to the full limit.
		if (m_MatchTimer == null) {
			m_MatchTimer = new Timer(m_MatchTimeLimit);
		}
		// Created before FindUIObjects runs so that the respawn gauge can be bound to this
		// instance.
		m_RespawnTimer = new Timer(0f, true);
		
		if( !uLink.Network.isServerOrCellServer )
		{
			StartCoroutine(FindUIObjects());

			JavaScriptCommunicator.OnJoinedMatch(m_GameModeTypeIndex);

			CheckToApplyFullScreenMode();

			// log play metric
			MetricsManager.LogPlay(m_GameModeTypeIndex);
		}
		else
		{
			// Servers hold the match clock until PlayersConnectedHandler receives a positive
			// count.
			m_Paused=true;
		}

		// Let everybody know that the game mode has loaded
		GameMode outRef = this;
		// Passed by ref because the Messenger broadcast API takes its arguments by ref.
		Messenger<GameMode>.BroadcastToAllListeners(MsgKeys.GameModeLoaded, ref outRef);
	}

	public virtual void OnEnable()
	{
		// Every listener added here must be removed with the same key and handler in OnDisable.
		Messenger<short>.AddListener(gameObject, "GetMapID", OnGetMapID);
		Messenger.AddListener(gameObject, "RequestEndMatch", OnRequestEndMatch);
		Messenger<int>.AddListener(gameObject, "PlayersConnected", OnPlayersConnected);
		Messenger<float>.AddListener (gameObject, "GetGameTimeElapsed", OnGetGameTimeElapsed);
		Messenger<bool>.AddListener (gameObject, "IsGameOver", OnIsGameOver);
		Messenger<GameObject>.AddListener(gameObject, "GetVisibilityTrigger", OnGetVisibilityTrigger);
		Messenger<int>.AddListener( gameObject, MsgKeys.GetLocalTeam, OnGetPlayersTeam );
		Messenger<bool>.AddListener(gameObject, MsgKeys.SetIsFullScreenAllowed, OnSetIsFullScreenAllowed);
		Messenger<bool>.AddListener(gameObject, MsgKeys.GetIsFullScreenAllowed, OnGetIsFullScreenAllowed);
		Messenger<float>.AddListener(gameObject, "ShowRespawnPanel", OnShowRespawnPanel);
		Messenger<float>.AddListener(gameObject, "GetLeaverTime", OnGetLeaverTime);
		Messenger<float>.AddListener(gameObject, "GetTimeSinceGameOver", OnGetTimeSinceGameOver);
		Messenger<Timer>.AddListener(gameObject, "GetMatchTimer", OnGetMatchTimer);

		Messenger<PlayerNode>.AddListener (gameObject, "NewPlayerCreated", OnNewPlayer);
		Messenger<int>.AddListener (gameObject, "NotifyWinningTeam", OnWinningTeam);
		Messenger<GameObject>.AddListener (gameObject, "GetCircleUI", OnGetCircleUI);
		Messenger<int>.AddListener (gameObject, "SetLocalTeam", OnSetPlayersTeam);
		Messenger<float, int>.AddListener (gameObject, "GetExtraRespawnTime", OnGetExtraRespawnTime);
		Messenger<string>.AddListener (gameObject, "GetEndgameData", OnGetGamedata);
		Messenger<Camera, bool>.AddListener(gameObject, "SetupMinimapCamera", OnSetupUniqueCamera);
		Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.AddListener (gameObject, "RestrictedPlayerList", OnPlayerList);
		Messenger<int>.AddListener (gameObject, MsgKeys.GetWinningTeam, OnGetWinningTeam);
		Messenger<bool, bool>.AddListener (gameObject, MsgKeys.SetCameraIsRotated, OnSetCameraIsRotated);
		Messenger<bool>.AddListener (gameObject, MsgKeys.GetIsCameraRotated, OnGetIsCameraRotated);
	}

	public virtual void OnDisable()
	{
		Messenger<short>.RemoveListener(gameObject, "GetMapID", OnGetMapID);
		Messenger.RemoveListener(gameObject, "RequestEndMatch", OnRequestEndMatch);
		Messenger<int>.RemoveListener(gameObject, "PlayersConnected", OnPlayersConnected);
		Messenger<float>.RemoveListener( gameObject, "GetGameTimeElapsed", OnGetGameTimeElapsed);
		Messenger<bool>.RemoveListener(gameObject, "IsGameOver", OnIsGameOver);
		Messenger<GameObject>.RemoveListener(gameObject, "GetVisibilityTrigger", OnGetVisibilityTrigger);
		Messenger<int>.RemoveListener(gameObject, MsgKeys.GetLocalTeam, OnGetPlayersTeam);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.SetIsFullScreenAllowed, OnSetIsFullScreenAllowed);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.GetIsFullScreenAllowed, OnGetIsFullScreenAllowed);
		Messenger<float>.RemoveListener(gameObject, "ShowRespawnPanel", OnShowRespawnPanel);
		Messenger<float>.RemoveListener(gameObject, "GetLeaverTime", OnGetLeaverTime);
		Messenger<float>.RemoveListener(gameObject, "GetTimeSinceGameOver", OnGetTimeSinceGameOver);
		Messenger<Timer>.RemoveListener(gameObject, "GetMatchTimer", OnGetMatchTimer);

		Messenger<PlayerNode>.RemoveListener (gameObject, "NewPlayerCreated", OnNewPlayer);
		Messenger<int>.RemoveListener (gameObject, "NotifyWinningTeam", OnWinningTeam);
		Messenger<GameObject>.RemoveListener (gameObject, "GetCircleUI", OnGetCircleUI);
		Messenger<int>.RemoveListener (gameObject, "SetLocalTeam", OnSetPlayersTeam);
		Messenger<float, int>.RemoveListener (gameObject, "GetExtraRespawnTime", OnGetExtraRespawnTime);
		Messenger<string>.RemoveListener (gameObject, "GetEndgameData", OnGetGamedata);
		Messenger<Camera, bool>.RemoveListener(gameObject, "SetupMinimapCamera", OnSetupUniqueCamera);
		Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.RemoveListener (gameObject, "RestrictedPlayerList", OnPlayerList);
		Messenger<int>.RemoveListener (gameObject, MsgKeys.GetWinningTeam, OnGetWinningTeam);
		Messenger<bool, bool>.RemoveListener (gameObject, MsgKeys.SetCameraIsRotated, OnSetCameraIsRotated);
		Messenger<bool>.RemoveListener (gameObject, MsgKeys.GetIsCameraRotated, OnGetIsCameraRotated);
	}

	private void OnGetLeaverTime(ref float time)
	{
		time = m_LeaverTime;
	}

	private void OnGetTimeSinceGameOver(ref float time)
	{
		time = GetTimeElapsedSinceGameOver();
	}

	private void OnGetMatchTimer(ref Timer timer)
	{
		timer = m_MatchTimer;
	}

	public virtual void Update()
	{
		// Only update match timer if we haven't finished the game
		if (m_GameOver == false) 
		{
			// Update the timers
			if (m_RespawnTimer != null)
			{
				m_RespawnTimer.Update(Time.deltaTime);
			}

			if (m_MatchTimer != null)
			{
				if(!m_Paused)
				{
					m_MatchTimer.Update(Time.deltaTime);
				}

				// End the game if the match time has elapsed
				if (m_MatchTimer.GetIsElapsed())
				{
					Utilities.LogDate("Ending Game Due To Time Over");
					// GameOver sets m_GameOver, so this branch fires only once per match.
					GameOver();
				}
			}

			// Called only while the match runs, so the respawn gauge stops refreshing after game
			// over.
			UpdateStatsDisplays();
		}
	}

	public virtual void OnApplicationQuit()
	{
		appIsQuitting = true;
	}

	public void OnGetVisibilityTrigger(ref GameObject VisibilityTrigger)
	{
		VisibilityTrigger = m_VisibilityTrigger;
	}

	public void OnIsGameOver(ref bool GameOver)
	{
		// Also reports true once the application has begun quitting, so listeners treat shutdown
		// like the end of the match.
		GameOver = ( this.m_GameOver || this.appIsQuitting );
	}
	
	public void OnSetIsFullScreenAllowed(ref bool IsFullScreenAllowedInThisMode)
	{
		disableFullScreen = !IsFullScreenAllowedInThisMode;
	}
	
	public void OnGetIsFullScreenAllowed(ref bool IsFullScreenAllowedInThisMode)
	{
		IsFullScreenAllowedInThisMode = !disableFullScreen;
	}

	public void OnGetGameTimeElapsed( ref float TimePassed )
	{
		if (m_MatchTimer != null) 
		{
			// Leaves the caller's value unchanged when there is no match timer.
			TimePassed = m_MatchTimer.GetElapsed ();
		}
	}

	public void OnGetPlayersTeam( ref int PlayersTeam )
	{
		PlayersTeam = this.m_PlayersTeam;
	}

	private void OnPlayersConnected(ref int Players)
	{
		PlayersConnectedHandler(Players);
	}
	
	protected void PlayersConnectedHandler(int Players)
	{
		Debug.Log("Stopping Deathwatch Coroutine: Players connected(" + Players +").");
		// Stopping by name works because StartDeathWatch starts it by name; a count of zero or
		// less then restarts the watch from zero.
		StopCoroutine("DeathWatch");

		if(Players <= 0 )
		{
			// If no players are connected, we start a death watch
			StartDeathWatch();
		}
		else
		{
			m_Paused = false;
		}
	}

	// Handles map ID message
	public void OnGetMapID(ref short mapID)
	{
		mapID = (short)m_MapID;
	}

	public void OnGetGameModeType(ref GameModeEnum GameModeType)
	{
		GameModeType = m_GameModeTypeIndex;
	}

	protected void OnRequestEndMatch()
	{
		Utilities.LogDate("Ending Game Due To Request End Match");
		GameOver();
	}

	/// <summary>
	/// Assigns a team only to players still at -1. It counts members per team from the player list,
	/// adds zero entries for teams 0 to m_NumTeams-1, then picks the team with the fewest players,
	/// or a random team if every count is equal. Nothing happens if no listener supplies the list.
	/// </summary>
	public void OnNewPlayer( ref PlayerNode Player )
	{
		// if we know what team the new player is on, don't assign another
		if( Player.Metrics.Team != -1)
			return;
		
		// Come up with the nums of players connected on each team
		ArrayList PlayerList = null;
		Messenger<ArrayList>.BroadcastToAllListeners( "GetPlayerList", ref PlayerList );
		if( PlayerList != null )
		{
			Dictionary<int,int> TeamToPlayerCount = new Dictionary<int,int>();
			
			foreach( PlayerNode PlayerData in PlayerList )
			{
				if( TeamToPlayerCount.ContainsKey( PlayerData.Metrics.Team ) )
				{
					TeamToPlayerCount[PlayerData.Metrics.Team]++;
				}
				else
				{
					TeamToPlayerCount.Add( PlayerData.Metrics.Team, 1 );
				}
			}

			// Make sure that on every team has at least 0 players reported
			for( int i = 0; i < m_NumTeams; i++ )
			{
				if( !TeamToPlayerCount.ContainsKey( i ) )
				{
					TeamToPlayerCount.Add( i, 0 );
				}
			}
			
			// Make sure that we don't put people on the same teams if things are fairly balanced.
			int BestTeamIndex = -1;
			int NumPlayersOnBestTeam = int.MaxValue;
			bool TeamsEvenlyBalanced = true;
			foreach( KeyValuePair<int,int> NumPlayersForTeamPair in TeamToPlayerCount )
			{
				// Compares each count with the lowest seen so far, and any difference marks the
				// teams unbalanced. Example: counts {0:3, 1:1} set the best to 3, then 3 != 1
				// clears the flag and team 1 becomes best.
				if( NumPlayersOnBestTeam != int.MaxValue && NumPlayersOnBestTeam != NumPlayersForTeamPair.Value)
				{
					TeamsEvenlyBalanced = false;
				}
				
				// The strict comparison keeps the first team met among equal lowest counts.
				if( NumPlayersForTeamPair.Value < NumPlayersOnBestTeam )
				{
					BestTeamIndex = NumPlayersForTeamPair.Key;
					NumPlayersOnBestTeam = NumPlayersForTeamPair.Value;
				}
			}
			
			if( BestTeamIndex == -1 || TeamsEvenlyBalanced )
			{
				// Unity's integer Random.Range excludes the upper bound, giving 0 to m_NumTeams-1;
				// with counts {0:2, 1:2} either team can be picked.
				Player.Metrics.Team = UnityEngine.Random.Range(0, m_NumTeams );
			}
			else
			{
				Player.Metrics.Team = BestTeamIndex;
			}

			Utilities.LogDate(Player.Metrics.Handle + " assigned to team " + Player.Metrics.Team);
		}
	}

	public void OnWinningTeam(ref int Team)
	{
		m_WinningTeam = Team;
	}

	public void OnGetCircleUI(ref GameObject CircleUI)
	{
		CircleUI = m_CircleUI;
	}

	public void OnSetPlayersTeam(ref int PlayersTeam)
	{
		m_PlayersTeam = PlayersTeam;

		if (m_FlipMapForTeams) 
		{
			// Rotates only for team 1, only once, and only when m_FlipMapForTeams is set.
			if( m_PlayersTeam == 1 && !m_CameraIsRotated)
			{
				bool rotated = true;
				bool onlyIfTeam1 = true;
				// With onlyIfTeam1 true the call would be ignored for team 0; here the team is
				// already known to be 1.
				OnSetCameraIsRotated(ref rotated, ref onlyIfTeam1);
			}
		}
	}

	public void OnGetExtraRespawnTime(ref float ExtraTime, ref int PlayerLevel)
	{
		// Example: 5 seconds per level at level 4 gives 20 seconds.
		ExtraTime = m_TimeForRespawnPerLevel;
		ExtraTime = ExtraTime * PlayerLevel;
	}

	public void OnGetGamedata(ref string Gamedata)
	{
		if (m_WinningTeam != -1) 
		{
			// Gets the winner's display name through PlayerNode.GetTeamData.
			Gamedata = ("Team " + PlayerNode.GetTeamData(m_WinningTeam).name + " wins!");
		} 
		else 
		{
			Gamedata = "Time expired!";
		}
	}

	public void OnSetupUniqueCamera(ref Camera CurCamera, ref bool Stationary)
	{
		// Overwrites the camera passed in with a 111 degree field of view and a black background,
		// and marks it stationary.
		CurCamera.fieldOfView = 111f;
		CurCamera.backgroundColor = Color.black;
		Stationary = true;
	}

	private void OnPlayerList(ref NetworkLobbyBase.ServerPlayerInfo[] players)
	{
		// As soon as we've got playerlist, it means we've connected. Start a deathwatch
		StartDeathWatch();
	}

	public void OnGetWinningTeam(ref int WinningTeam)
	{
		WinningTeam = m_WinningTeam;
	}

	/// <summary>
	/// With onlyIfTeam1 set, the request does nothing when the local team is 0. Otherwise it stores
	/// the state and broadcasts RotateCameraForTeam, even if the state did not change.
	/// </summary>
	public void OnSetCameraIsRotated(ref bool isRotated, ref bool onlyIfTeam1)
	{
		if (m_PlayersTeam == 0) 
		{
			if(onlyIfTeam1)
			{
				return;
			}
		}

		m_CameraIsRotated = isRotated;

		Messenger.BroadcastToAllListeners(MsgKeys.RotateCameraForTeam);
	}

	public void OnGetIsCameraRotated(ref bool isRotated)
	{
		isRotated = m_CameraIsRotated;
	}

	/// <summary>
	/// The base mode returns false; subclasses override this to opt in.
	/// </summary>
	public virtual bool ShouldDoPlayerAssist()
	{
		return false;
	}

	public int GetMinPlayers()
	{
		return m_MinimumPlayers;
	}

	public int GetMaxPlayers()
	{
		return m_MaximumPlayers;
	}

	public void ShowRespawnPanel( float SecondsUntilRespawn )
	{
		if (m_RespawnTimer != null) 
		{
			// Both length and remaining are set, so the countdown restarts from the full
			// SecondsUntilRespawn.
			m_RespawnTimer.SetLength (SecondsUntilRespawn);
			m_RespawnTimer.SetRemaining (SecondsUntilRespawn);
		}

		if (null != m_StatsKeeperObject) 
		{
			// Zero or a negative value hides the panel; GameOver passes 0 for this.
			if (SecondsUntilRespawn > 0) 
			{
				m_StatsKeeperObject.ShowRespawnPanel(true);
			} 
			else 
			{
				m_StatsKeeperObject.ShowRespawnPanel(false);
			}
		}
	}

	protected void OnShowRespawnPanel( ref float SecondsUntilRespawn )
	{
		ShowRespawnPanel( SecondsUntilRespawn );
	}

	public float GetRemainingGameTime()
	{
		if (m_MatchTimer != null) 
		{
			return m_MatchTimer.GetRemaining();
		}

		// Returns 0 when no match timer exists.
		return 0f;
	}

	public void SetRemainingGameTime( float TimeLeftInMatch )
	{
		// Creates the timer on demand so that a remaining time received before Start is not lost,
		// because Start keeps an existing timer.
		if (m_MatchTimer != null) {
			m_MatchTimer.SetRemaining(TimeLeftInMatch);
		} else {
			m_MatchTimer = new Timer(m_MatchTimeLimit);
			m_MatchTimer.SetRemaining(TimeLeftInMatch);
		}
	}

	/// <summary>
	/// Only true stamps the time and increments GameOverCounter; false just clears the flag and
	/// leaves m_TimeAtGameOver as it was.
	/// </summary>
	public void SetGameOver( bool GameOver )
	{
		m_GameOver = GameOver;
		if( GameOver )
		{
			m_TimeAtGameOver = Time.time;
			GameOverCounter++;
		}
	}

	public float GetTimeElapsedSinceGameOver()
	{
		// Example: game over at Time.time 300 and queried at 312 gives 12.
		if (!m_GameOver) 
		{
			return 0f;
		}

		return Time.time - m_TimeAtGameOver;
	}

	/// <summary>
	/// Restarts rather than stacks: any running watch is stopped, so the countdown begins again
	/// from now.
	/// </summary>
	protected void StartDeathWatch()
	{
		StopCoroutine("DeathWatch");
		StartCoroutine("DeathWatch");
	}
	
	private IEnumerator DeathWatch()
	{
		// Real time since startup ignores Time.timeScale, so slowing or pausing the game does not
		// stretch the wait.
		float startTime = Time.realtimeSinceStartup;
		
		Debug.Log( "Starting deathwatch: " + startTime );
		float curTime = startTime;
		while( curTime - startTime < m_TimeToKillServer )
		{
			yield return null;
			curTime = Time.realtimeSinceStartup;
		}

		Debug.Log ("Server dying due to no players deathwatch: " + curTime + " - " + startTime + " = "+( curTime - startTime )+ " which is < " + m_TimeToKillServer );
		
		// Restores the normal time scale before ending the match.
		Time.timeScale = 1f;

		GameOver();
	}

	protected virtual void CheckToApplyFullScreenMode()
	{
		// Full screen only when the global in-game setting is on and this mode has not disabled
		// it.
		GlobalSettings.SetFullScreenTemporarily((GlobalSettings.GetIsFullScreenInGame() && !disableFullScreen));
	}

	protected virtual void ResetMatch()
	{
		Utilities.LogDate("Resetting match due to players leaving.");

		// we are going to quit now, so do not respawn at the last checkpoint
		Application.Quit();
	}

	protected virtual void UpdateStatsDisplays()
	{
		if( !uLink.Network.isServerOrCellServer )
		{
			// The StatsKeeper and its gauge can be missing until FindUIObjects has found them.
			if (null != m_StatsKeeperObject && null != m_StatsKeeperObject.m_RespawnTimeGauge)
			{
				m_StatsKeeperObject.m_RespawnTimeGauge.RefreshValueFromTimer();
			}
		}
	}
	
	/// <summary>
	/// Makes health invulnerable, sets the game-over flag, and broadcasts match-over and AI
	/// shutdown messages. Only clients then hide the respawn panel and, depending on player mode,
	/// build the scoreboard, store stats and set the fanfare.
	/// </summary>
	protected virtual void GameOver()
	{
		// Make map invulnerable immediately
		bool makeInvulnerable = true;
		EnergyPool.Type healthPool = EnergyPool.Type.HEALTH;
		Messenger<EnergyPool.Type, bool>.BroadcastToAllListeners(MsgKeys.SetInvulnerable, ref healthPool, ref makeInvulnerable);

		Utilities.LogDate("Intentional GameOver");
		// Sets m_GameOver before MatchOver goes out, so listeners that ask IsGameOver already get
		// true.
		SetGameOver (true);
		Utilities.LogDate("Broadcasting MatchOver");
		Messenger.BroadcastToAllListeners ("MatchOver");
		Utilities.LogDate("Disabling AI Spawning");
		bool spawningEnabled = false;
		string spawningDisabledReason = string.Empty;
		Messenger<bool, string>.BroadcastToAllListeners("SetAISpawningEnabled", ref spawningEnabled, ref spawningDisabledReason);
		Utilities.LogDate("Pausing AI");
		bool pauseAi = true;
		Messenger<bool>.BroadcastToAllListeners("PauseAI", ref pauseAi);
		Utilities.LogDate("Processing Client GameOver");

		if( !uLink.Network.isServerOrCellServer )
		{
			bool isPOIShown = false;
			Messenger<bool>.BroadcastToAllListeners (MsgKeys.GrayscalePOI, ref isPOIShown);
			ShowRespawnPanel (0.0f);
			// Stays Singleplayer if no listener answers GetPlayerMode.
			Arbiter.PlayerMode curMode = Arbiter.PlayerMode.Singleplayer;
			Messenger<Arbiter.PlayerMode>.BroadcastToAllListeners ("GetPlayerMode", ref curMode);
			if (curMode == Arbiter.PlayerMode.Singleplayer) 
			{
				ArrayList Players= new ArrayList ();
				Messenger<ArrayList>.BroadcastToAllListeners ("GetPlayerList", ref Players);
				List<string> stringyStats = new List<string> ();
                foreach (PlayerNode cur in Players)
                {
					// Each player's stats are serialized on their own, and the list is then
					// serialized as JSON for the scoreboard.
					stringyStats.Add (cur.SerializeStats());
                }

				string gamedata = string.Empty;
				// Answered by this object's own OnGetGamedata when it is registered, giving the
				// winner or "Time expired!".
				Messenger<string>.BroadcastToAllListeners ("GetEndgameData", ref gamedata);

				m_GameOver = true;
				ShowRespawnPanel (0.0f);
				DisplayMatchEndScoreboard (JsonWrapper.Serialize(stringyStats), gamedata);
				Messenger.BroadcastToAllListeners ("StoreOfflineStats");

				// The cleanup runs 2 seconds later unless this is a connected client.
				if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected )
				{
					Invoke("WipeSpawnables", 2f);
				}

				// Measure campaign metrics
				MetricsManager.LogOfflineMatchEnd();

				// No fanfare during a tutorial or when an adventure map name is set.
				if (!TutorialManager.IsTutorialActive () && string.IsNullOrEmpty(GlobalSettings.sAdventureMapName) )
				{
					string curFanfare = "battle";
					FanfareManager.SetPendingFanfare(curFanfare);
				}
			}
			else if (curMode == Arbiter.PlayerMode.Multiplayer) 
			{
				string curFanfare = "battle";
				FanfareManager.SetPendingFanfare(curFanfare);
			}
		}
	}

	protected void WipeSpawnables()
	{
		// Spawners are cleared before spawnables, and each one gets PrepareForSilentDeath before
		// it is destroyed.
		Spawner[] spawners = FindObjectsOfType(typeof(Spawner)) as Spawner[];
		foreach( Spawner curSpawner in spawners )
		{
			Messenger.Broadcast( curSpawner.gameObject, "PrepareForSilentDeath" );
			DestroyObject(curSpawner.gameObject);
		}

		Spawnable[] spawnables = FindObjectsOfType(typeof(Spawnable)) as Spawnable[];
		foreach( Spawnable curSpawnable in spawnables )
		{
			Messenger.Broadcast( curSpawnable.gameObject, "PrepareForSilentDeath" );
			DestroyObject(curSpawnable.gameObject);
		}
	}

	protected virtual void DisplayMatchEndScoreboard( string StatsString, string Gamedata )
	{
		// m_WinningTeam is passed by ref, so a listener can change it.
		Messenger<int, string, string>.BroadcastToAllListeners( MsgKeys.DisplayVictoryOrDefeat, ref m_WinningTeam, ref StatsString, ref Gamedata );
	}

	protected virtual void RestartMatch()
	{
		Debug.Log("Game over, reloading");
		// Reloads the scene that is currently loaded.
		Application.LoadLevel(Application.loadedLevel);
	}

	/// <summary>
	/// Waits one frame, then polls each frame for the object tagged StatsKeeper. It stops once
	/// found; if that object lacks a StatsKeeper component, it logs an error and gives up. A
	/// respawn gauge, when present, is bound to m_RespawnTimer.
	/// </summary>
	protected IEnumerator FindUIObjects()
	{
		yield return null;

		GameObject StatsKeeperGameObject = null;
		
		while( null == StatsKeeperGameObject )
		{
			StatsKeeperGameObject = GameObject.FindGameObjectWithTag("StatsKeeper");
			if( null != StatsKeeperGameObject )
			{
				m_StatsKeeperObject = StatsKeeperGameObject.GetComponent<StatsKeeper>();
				if( null != m_StatsKeeperObject )
				{
					if( null != m_StatsKeeperObject.m_RespawnTimeGauge )
					{
						m_StatsKeeperObject.m_RespawnTimeGauge.SetTimer(m_RespawnTimer);
					}
				}
				else
				{
					Debug.LogError("Failed to find a StatsKeeper component.");
					yield break;
				}
			}

			yield return null;
		}
	}
}
