/*
 * Tracks one ship's player statistics by reacting to messages sent to its own game object. Kills
 * and deaths arrive through the energy-pool-depleted message, level gains and upgrade spending
 * arrive through their own messages, and collected amounts arrive through the ATOM and scrap
 * messages. All of these are written into the PlayerNode that RestoreStats hands over; until then
 * most handlers do nothing and the getters return 0. After each change the class broadcasts an
 * ...Altered message on its own object, and on a server it also mirrors kill and death counts to
 * other peers by RPC, which connected clients then rebroadcast locally. On non-server peers it
 * also spawns a pooled display above the ship that shows the handle and level.
 */
using System.Collections;
using UnityEngine;

public class Stats : uLink.MonoBehaviour
{
	/// <summary>
	/// Categories for kills and deaths: GetOpponentType maps a target to one of these, and the
	/// totals' SetKills/GetKills are keyed by them.
	/// </summary>
	public enum OpponentType
	{
		AI = 0,
		Player = 1,
		Other = 2,
		Self = 3,
		Structure = 4
	}

	/// <summary>
	/// Chooses which message feeds AtomCollected. OnCollect counts AlterATOMs; OnDepositAny counts
	/// the deposited-scrap alter and set messages as well as this player's deposits; OnDepositHoard
	/// counts only PlayerDepositedScrap for this player.
	/// </summary>
	public enum GoldCollectType
	{
		OnCollect = 0,
		OnDepositHoard = 1,
		OnDepositAny = 2
	}

	public BasicEffect m_LevelUpEffect;

	public GameObject m_PlayerDisplay;

	/// <summary>
	/// Null until RestoreStats runs; the handlers that write stats check it before touching
	/// Metrics.
	/// </summary>
	private PlayerNode m_StatsNode;

	private GameObject m_AbovePlayerDisplay;

	/// <summary>
	/// Set by MatchOver, and nothing here clears it, so depletions stay ignored for the rest of
	/// this component's life.
	/// </summary>
	private bool m_DontRecord;

	private bool m_Founder;

	public int m_MaxLevel = 15;

	/// <summary>
	/// Static, so one setting is shared by every Stats instance.
	/// </summary>
	public static GoldCollectType sm_GoldCollectType = GoldCollectType.OnDepositHoard;

	public int m_UpgradePointsPerLevel = 1;

	/// <summary>
	/// -1 means not fetched yet. If no listener answers GetKillingSpreeThreshold it stays -1 and is
	/// asked for again on the next check; 0 or less disables sprees.
	/// </summary>
	private int m_KillingSpreeThreshold = -1;

	/// <summary>
	/// Every registration here is mirrored in OnDisable, so a new listener must be added to both
	/// lists.
	/// </summary>
	public void OnEnable()
	{
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(base.gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
		Messenger.AddListener(base.gameObject, "GainLevel", OnGainLevel);
		Messenger<int>.AddListener(base.gameObject, MsgKeys.GetPlayerLevel, OnGetPlayerLevel);
		Messenger<int>.AddListener(base.gameObject, "LoadoutUpgraded", OnLoadoutUpgraded);
		Messenger.AddListener(base.gameObject, "ShipUpgraded", OnShipUpgraded);
		Messenger<PlayerNode>.AddListener(base.gameObject, "RestoreStats", OnRestoreStats);
		Messenger<int>.AddListener(base.gameObject, MsgKeys.AlterATOMs, OnAlterATOMs);
		Messenger<int>.AddListener(base.gameObject, MsgKeys.AlterDepositedScrap, OnAlterDepositedScrap);
		Messenger<int>.AddListener(base.gameObject, "SetDepositedScrap", OnSetDepositedScrap);
		Messenger<int, PlayerNode>.AddListener(base.gameObject, "PlayerDepositedScrap", OnPlayerDepositedScrap);
		Messenger.AddListener(base.gameObject, "MatchOver", OnMatchOver);
		Messenger<bool>.AddListener(base.gameObject, "VisibilityChanged", OnVisibilityChanged);
	}

	public void OnDisable()
	{
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(base.gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
		Messenger.RemoveListener(base.gameObject, "GainLevel", OnGainLevel);
		Messenger<int>.RemoveListener(base.gameObject, MsgKeys.GetPlayerLevel, OnGetPlayerLevel);
		Messenger<int>.RemoveListener(base.gameObject, "LoadoutUpgraded", OnLoadoutUpgraded);
		Messenger.RemoveListener(base.gameObject, "ShipUpgraded", OnShipUpgraded);
		Messenger<PlayerNode>.RemoveListener(base.gameObject, "RestoreStats", OnRestoreStats);
		Messenger<int>.RemoveListener(base.gameObject, MsgKeys.AlterATOMs, OnAlterATOMs);
		Messenger<int>.RemoveListener(base.gameObject, MsgKeys.AlterDepositedScrap, OnAlterDepositedScrap);
		Messenger<int>.RemoveListener(base.gameObject, "SetDepositedScrap", OnSetDepositedScrap);
		Messenger<int, PlayerNode>.RemoveListener(base.gameObject, "PlayerDepositedScrap", OnPlayerDepositedScrap);
		Messenger.RemoveListener(base.gameObject, "MatchOver", OnMatchOver);
		Messenger<bool>.RemoveListener(base.gameObject, "VisibilityChanged", OnVisibilityChanged);
	}

	/// <summary>
	/// Hands the above-ship display back to the pool rather than leaving it orphaned.
	/// </summary>
	private void OnDestroy()
	{
		if (null != m_AbovePlayerDisplay)
		{
			GameObjectPoolManager.Destroy(m_AbovePlayerDisplay, true);
		}
	}

	/// <summary>
	/// After this, OnEnergyPoolDepleted returns at once, so no further kills or deaths are
	/// recorded.
	/// </summary>
	private void OnMatchOver()
	{
		m_DontRecord = true;
	}

	public void OnAlterATOMs(ref int Amount)
	{
		if (m_StatsNode != null && sm_GoldCollectType == GoldCollectType.OnCollect)
		{
			m_StatsNode.Metrics.Totals.AtomCollected += Amount;
		}
	}

	private void OnAlterDepositedScrap(ref int DepositedScrapDelta)
	{
		if (m_StatsNode != null && sm_GoldCollectType == GoldCollectType.OnDepositAny)
		{
			m_StatsNode.Metrics.Totals.AtomCollected += DepositedScrapDelta;
		}
	}

	/// <summary>
	/// Overwrites rather than adds: in OnDepositAny mode, deltas of 5 and 3 followed by a set of 20
	/// leave AtomCollected at 20.
	/// </summary>
	private void OnSetDepositedScrap(ref int TotalDepot)
	{
		if (m_StatsNode != null && sm_GoldCollectType == GoldCollectType.OnDepositAny)
		{
			m_StatsNode.Metrics.Totals.AtomCollected = TotalDepot;
		}
	}

	/// <summary>
	/// Accepts both deposit modes, which makes it the only path that counts in OnDepositHoard mode.
	/// </summary>
	private void OnPlayerDepositedScrap(ref int DepositedScrapDelta, ref PlayerNode player)
	{
		if (player == m_StatsNode && (sm_GoldCollectType == GoldCollectType.OnDepositAny || sm_GoldCollectType == GoldCollectType.OnDepositHoard))
		{
			m_StatsNode.Metrics.Totals.AtomCollected += DepositedScrapDelta;
		}
	}

	/// <summary>
	/// May be called again with a new node, but the above-ship display is created only once, only
	/// on a non-server peer, and only if a prefab is assigned.
	/// </summary>
	public void OnRestoreStats(ref PlayerNode PlayerStats)
	{
		m_StatsNode = PlayerStats;
		if (!uLink.Network.isServerOrCellServer && m_StatsNode != null && null == m_AbovePlayerDisplay && null != m_PlayerDisplay)
		{
			m_AbovePlayerDisplay = GameObjectPoolManager.Instantiate(m_PlayerDisplay, base.gameObject.transform.position, Quaternion.identity);
			if (null != m_AbovePlayerDisplay)
			{
				UpdateAbovePlayerString();
				// With FollowShip the display tracks the ship by itself; without it, the display
				// is parented so that it moves with this transform.
				FollowShip followShip = m_AbovePlayerDisplay.GetComponent<FollowShip>();
				if (null != followShip)
				{
					followShip.ForceFollow(base.gameObject);
				}
				else
				{
					m_AbovePlayerDisplay.transform.parent = base.transform;
				}
				EnergyKeeper[] energyKeepers = m_AbovePlayerDisplay.GetComponentsInChildren<EnergyKeeper>(true);
				foreach (EnergyKeeper energyKeeper in energyKeepers)
				{
					energyKeeper.MonitorObject(base.gameObject);
				}
				ChangeMaterialByTeam[] teamMaterialChangers = m_AbovePlayerDisplay.GetComponentsInChildren<ChangeMaterialByTeam>(true);
				foreach (ChangeMaterialByTeam changeMaterialByTeam in teamMaterialChangers)
				{
					changeMaterialByTeam.SetObjectToMonitor(base.gameObject);
				}
				MasteryKeeper[] masteryKeepers = m_AbovePlayerDisplay.GetComponentsInChildren<MasteryKeeper>(true);
				foreach (MasteryKeeper masteryKeeper in masteryKeepers)
				{
					masteryKeeper.SetObjectToMonitor(base.gameObject);
				}
				m_Founder = PlayerStats.m_PlayerOptions != null && PlayerStats.m_PlayerOptions.ContainsKey(280);
				// The founder state is applied one frame later through the coroutine rather than
				// immediately.
				StartCoroutine(UpdateFounder());
			}
		}
		// Offline, on a server, or on a client that is not yet connected, the restored totals are
		// pushed out at once; a connected client relies on the server's RPCs instead.
		if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			SendNumKillsAlteredNotification();
			SendNumDeathsAlteredNotification();
			SendLevelAlteredNotification();
		}
	}

	public void OnVisibilityChanged(ref bool visible)
	{
		if (visible)
		{
			StartCoroutine(UpdateFounder());
		}
	}

	private void OnEnergyPoolDepleted(ref GameObject DepletedGameObject, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject ProjectileGameObject)
	{
		if (m_DontRecord)
		{
			return;
		}
		// This ship counts as the instigator when either the instigating object is this instance
		// or the instigating PlayerNode is this ship's node.
		bool isInstigator = (null != Instigator && Instigator.GetInstanceID() == base.gameObject.GetInstanceID()) || (InstigatorPlayerNode != null && InstigatorPlayerNode == m_StatsNode);
		bool isDepleted = DepletedGameObject.GetInstanceID() == base.gameObject.GetInstanceID();
		PlayerNode depletedPlayerNode = null;
		// The depleted object's PlayerNode is requested only when this ship is involved; it stays
		// null if nothing answers.
		if (isDepleted || isInstigator)
		{
			Messenger<PlayerNode>.Broadcast(DepletedGameObject, "GetPlayerNode", ref depletedPlayerNode, true);
		}
		// A self-kill is both depleted and instigator, so it records a death and then a kill.
		// GetOpponentType then returns Self, so it does not count as killing another player.
		if (isDepleted)
		{
			OnDied(DepletedGameObject, Instigator, ProjectileGameObject, depletedPlayerNode, InstigatorPlayerNode);
		}
		if (isInstigator)
		{
			if (m_StatsNode != null)
			{
				// Captured before AddKill so that OnKilledOtherPlayer can tell whether this kill
				// crossed the spree threshold.
				bool wasOnKillingSpree = GetIsOnKillingSpree();
				m_StatsNode.Metrics.AddKill(DepletedGameObject, Instigator, GetProjectileFromObject(ProjectileGameObject), depletedPlayerNode);
				if (GetOpponentType(DepletedGameObject, base.gameObject, depletedPlayerNode, m_StatsNode) == OpponentType.Player)
				{
					OnKilledOtherPlayer(DepletedGameObject, ProjectileGameObject, wasOnKillingSpree);
				}
			}
			SendNumKillsAlteredNotification();
		}
	}

	private void OnDied(GameObject DepletedGameObject, GameObject Instigator, GameObject ProjectileGameObject, PlayerNode DepletedPlayerNode, PlayerNode InstigatorPlayerNode)
	{
		if (m_StatsNode != null)
		{
			m_StatsNode.Metrics.AddDeath(Instigator, DepletedGameObject, GetProjectileFromObject(ProjectileGameObject), InstigatorPlayerNode);
			// The streak is checked after AddDeath. If it still meets the threshold, other peers
			// are told the spree ended.
			if (uLink.Network.isServerOrCellServer && GetIsOnKillingSpree())
			{
				NetworkManager.RPC(base.networkView, "RPCOnKillingSpreeEnded", uLink.RPCMode.Others, m_StatsNode.m_SpawnedObject.m_NView.viewID);
			}
		}
		SendNumDeathsAlteredNotification();
	}

	private void OnKilledOtherPlayer(GameObject OtherPlayerGameObject, GameObject ProjectileGameObject, bool isOnKillingSpree)
	{
		if (m_StatsNode != null)
		{
			int shipOptionID = -1;
			Messenger<int>.Broadcast(OtherPlayerGameObject, "GetCurrentShipOptionID", ref shipOptionID, true);
			// Taunts and spree announcements come only from the server, and only when the node has
			// a spawned object whose view ID can be sent.
			if (uLink.Network.isServerOrCellServer && m_StatsNode.m_SpawnedObject != null)
			{
				NetworkManager.RPC(base.networkView, "RPCPlayKillTaunt", uLink.RPCMode.Others, m_StatsNode.m_SpawnedObject.m_NView.viewID);
				// This fires only on the transition. For example, with a threshold of 3, a streak
				// of 2 before the kill and 3 after it.
				if (!isOnKillingSpree && GetIsOnKillingSpree())
				{
					NetworkManager.RPC(base.networkView, "RPCOnKillingSpreeBegun", uLink.RPCMode.Others, m_StatsNode.m_SpawnedObject.m_NView.viewID);
					string Announcement = m_StatsNode.Metrics.Handle + " is on a killing spree!";
					Messenger<string>.BroadcastToAllListeners("KillingSpreeAnnounce", ref Announcement);
				}
			}
		}
	}

	private void OnGetPlayerLevel(ref int CurrentLevel)
	{
		CurrentLevel = GetPlayerLevel();
	}

	private void OnLoadoutUpgraded(ref int LoadoutSlotIndex)
	{
		DeductUpgradePoint();
	}

	private void OnShipUpgraded()
	{
		DeductUpgradePoint();
	}

	/// <summary>
	/// At m_MaxLevel the level does not rise, but the display refresh and the PlayerLevelUp
	/// broadcast below still run.
	/// </summary>
	private void OnGainLevel()
	{
		if (m_StatsNode == null)
		{
			return;
		}
		if (m_StatsNode.Metrics.Level < m_MaxLevel)
		{
			m_StatsNode.Metrics.LevelUp(m_UpgradePointsPerLevel, base.gameObject.transform.position);
			m_StatsNode.ApplyTechForLevelUp();
			BasicEffect.PlayEffect(base.gameObject, m_LevelUpEffect);
			SendLevelAlteredNotification();
			SendUpgradePointsAlteredNotification();
			// Tutorial messages exist only for levels 2 through 7; other levels send nothing.
			if (m_StatsNode != null && m_StatsNode.m_IsMe && TutorialManager.IsTutorialActive())
			{
				switch (m_StatsNode.Metrics.Level)
				{
				case 2:
					Messenger.BroadcastToAllListeners("TutorialPlayerLevelTwo");
					break;
				case 3:
					Messenger.BroadcastToAllListeners("TutorialPlayerLevelThree");
					break;
				case 4:
					Messenger.BroadcastToAllListeners("TutorialPlayerLevelFour");
					break;
				case 5:
					Messenger.BroadcastToAllListeners("TutorialPlayerLevelFive");
					break;
				case 6:
					Messenger.BroadcastToAllListeners("TutorialPlayerLevelSix");
					break;
				case 7:
					Messenger.BroadcastToAllListeners("TutorialPlayerLevelSeven");
					break;
				}
			}
		}
		UpdateAbovePlayerString();
		if (m_StatsNode != null && m_StatsNode.m_IsMe)
		{
			// The Level field itself is passed by ref to every listener.
			Messenger<int>.BroadcastToAllListeners(MsgKeys.PlayerLevelUp, ref m_StatsNode.Metrics.Level);
		}
	}

	public int GetUpgradePoints()
	{
		if (m_StatsNode != null)
		{
			return m_StatsNode.Metrics.UpgradePoints;
		}
		return 0;
	}

	/// <summary>
	/// Points are added without clamping, and the notification goes out only when SendNotification
	/// is true.
	/// </summary>
	public void AddUpgradePoints(int Points, bool SendNotification)
	{
		if (m_StatsNode != null)
		{
			m_StatsNode.Metrics.UpgradePoints += Points;
		}
		if (SendNotification)
		{
			SendUpgradePointsAlteredNotification();
		}
	}

	/// <summary>
	/// NewLevel is stored as given, with no check against m_MaxLevel, and the level is rebroadcast
	/// and redrawn.
	/// </summary>
	public void SetLevel(int NewLevel)
	{
		if (m_StatsNode != null)
		{
			m_StatsNode.Metrics.Level = NewLevel;
		}
		SendLevelAlteredNotification();
		UpdateAbovePlayerString();
	}

	/// <summary>
	/// Restores the player-kill total and the current streak, then recomputes the score. If the
	/// restored streak already meets the threshold, only a local KillingSpreeBegun is raised; no
	/// RPC or announcement is sent.
	/// </summary>
	public void SetKills(int KillsPlayer, int KillsPlayerSuccessive)
	{
		if (m_StatsNode != null)
		{
			m_StatsNode.Metrics.Totals.SetKills(OpponentType.Player, KillsPlayer);
			m_StatsNode.Metrics.Totals.CurrentKillStreak = KillsPlayerSuccessive;
			m_StatsNode.Metrics.CalculateScore();
			if (GetIsOnKillingSpree())
			{
				Messenger.Broadcast(base.gameObject, "KillingSpreeBegun");
			}
		}
		SendNumKillsAlteredNotification();
	}

	public int GetPlayerLevel()
	{
		if (m_StatsNode == null)
		{
			return 0;
		}
		return m_StatsNode.Metrics.Level;
	}

	/// <summary>
	/// Children are matched by a substring of their name: a SpriteText whose name contains Name
	/// gets the handle, otherwise one containing Level gets the level number.
	/// </summary>
	private void UpdateAbovePlayerString()
	{
		if (null != m_AbovePlayerDisplay && m_StatsNode.Metrics.Handle != null)
		{
			SpriteText[] spriteTexts = m_AbovePlayerDisplay.GetComponentsInChildren<SpriteText>();
			foreach (SpriteText spriteText in spriteTexts)
			{
				if (((Object)spriteText).name.Contains("Name"))
				{
					spriteText.Text = m_StatsNode.Metrics.Handle;
				}
				else if (((Object)spriteText).name.Contains("Level"))
				{
					spriteText.Text = m_StatsNode.Metrics.Level.ToString();
				}
			}
		}
	}

	/// <summary>
	/// Waits one frame before applying m_Founder.
	/// </summary>
	private IEnumerator UpdateFounder()
	{
		yield return null;
		SetFounderVisible(m_Founder);
	}

	private void SetFounderVisible(bool visible)
	{
	}

	/// <summary>
	/// A PlayerNode takes precedence over components: a non-null opponent node gives Self when it
	/// equals SelfPlayer and Player otherwise. Without a node the opponent's KillTag decides, and a
	/// missing or unlisted tag gives Other. Player and Self tags are resolved by comparing
	/// instances, so a Self tag on another object still yields Player.
	/// </summary>
	public static OpponentType GetOpponentType(GameObject Opponent, GameObject Self, PlayerNode OpponentPlayer, PlayerNode SelfPlayer)
	{
		OpponentType result = OpponentType.Other;
		if (OpponentPlayer != null)
		{
			if (OpponentPlayer == SelfPlayer)
			{
				result = OpponentType.Self;
			}
			else
			{
				result = OpponentType.Player;
			}
		}
		else if (null != Opponent)
		{
			KillTag killTag = Opponent.GetComponent<KillTag>();
			if (null != killTag)
			{
				switch (killTag.m_KillTagType)
				{
				case KillTag.KillTagType.DotaTower:
				case KillTag.KillTagType.DotaBase:
				case KillTag.KillTagType.DotaShield:
					result = OpponentType.Structure;
					break;
				case KillTag.KillTagType.DotaCreep:
				case KillTag.KillTagType.Krill:
					result = OpponentType.AI;
					break;
				case KillTag.KillTagType.Player:
				case KillTag.KillTagType.Self:
					if (null != Self && Opponent.GetInstanceID() == Self.GetInstanceID())
					{
						result = OpponentType.Self;
					}
					else
					{
						result = OpponentType.Player;
					}
					break;
				case KillTag.KillTagType.Unset:
					result = OpponentType.Other;
					break;
				}
			}
		}
		return result;
	}

	private static Projectile GetProjectileFromObject(GameObject projectileObject)
	{
		if (null != projectileObject)
		{
			return projectileObject.GetComponent<Projectile>();
		}
		return null;
	}

	/// <summary>
	/// False while the threshold is unknown or not positive; a threshold of 5 needs a current
	/// streak of 5 or more. m_StatsNode is dereferenced here, so callers check it first.
	/// </summary>
	private bool GetIsOnKillingSpree()
	{
		GetKillingSpreeThresholdIfNecessary();
		return m_KillingSpreeThreshold > 0 && m_StatsNode.Metrics.Totals.CurrentKillStreak >= m_KillingSpreeThreshold;
	}

	/// <summary>
	/// Clamps at zero and logs an error if points were overspent. The notification is deferred
	/// through Invoke, which finds the method by name, so renaming
	/// SendUpgradePointsAlteredNotification would silently stop it.
	/// </summary>
	private void DeductUpgradePoint()
	{
		if (m_StatsNode != null)
		{
			m_StatsNode.Metrics.UpgradePoints--;
			if (m_StatsNode.Metrics.UpgradePoints < 0)
			{
				Debug.LogError("Upgrade Points went negative.  Something is wrong in the level up/upgrade allocation pipeline.");
				m_StatsNode.Metrics.UpgradePoints = 0;
			}
		}
		Invoke("SendUpgradePointsAlteredNotification", 0.001f);
	}

	private void SendNumDeathsAlteredNotification()
	{
		if (m_StatsNode != null)
		{
			int NumDeaths = m_StatsNode.Metrics.Totals.TotalDeaths;
			Messenger<int>.Broadcast(base.gameObject, "NumDeathsAltered", ref NumDeaths);
			if (uLink.Network.isServerOrCellServer)
			{
				NetworkManager.RPC(base.networkView, "RPCUpdateNumDeaths", uLink.RPCMode.Others, NumDeaths);
			}
		}
	}

	private void SendNumKillsAlteredNotification()
	{
		if (m_StatsNode != null)
		{
			// Offline (neither a connected client nor a server) the shown count is AI kills; on a
			// server or a connected client it is player kills.
			int numKills = ((!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected) && !uLink.Network.isServerOrCellServer) ? m_StatsNode.Metrics.Totals.GetKills(OpponentType.AI) : m_StatsNode.Metrics.Totals.GetKills(OpponentType.Player);
			Messenger<int>.Broadcast(base.gameObject, "NumKillsAltered", ref numKills);
			if (uLink.Network.isServerOrCellServer)
			{
				NetworkManager.RPC(base.networkView, "RPCUpdateNumKills", uLink.RPCMode.Others, numKills);
			}
		}
	}

	private void SendLevelAlteredNotification()
	{
		if (m_StatsNode != null)
		{
			int level = m_StatsNode.Metrics.Level;
			Messenger<int>.Broadcast(base.gameObject, "LevelAltered", ref level);
		}
	}

	private void SendUpgradePointsAlteredNotification()
	{
		if (m_StatsNode != null)
		{
			int upgradePoints = m_StatsNode.Metrics.UpgradePoints;
			Messenger<int>.Broadcast(base.gameObject, "UpgradePointsAltered", ref upgradePoints);
		}
	}

	private void GetKillingSpreeThresholdIfNecessary()
	{
		if (m_KillingSpreeThreshold == -1)
		{
			// Listeners write straight into the field through the ref argument.
			Messenger<int>.BroadcastToAllListeners("GetKillingSpreeThreshold", ref m_KillingSpreeThreshold);
		}
	}

	/// <summary>
	/// Sent by name from SendNumDeathsAlteredNotification on the server. Only a connected client
	/// rebroadcasts it, so local listeners receive it the same way they do on the server.
	/// </summary>
	[RPC]
	protected void RPCUpdateNumDeaths(int NumDeaths)
	{
		if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			Messenger<int>.Broadcast(base.gameObject, "NumDeathsAltered", ref NumDeaths);
		}
	}

	/// <summary>
	/// Counterpart of RPCUpdateNumDeaths for the kill count sent by
	/// SendNumKillsAlteredNotification.
	/// </summary>
	[RPC]
	protected void RPCUpdateNumKills(int NumKills)
	{
		if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			Messenger<int>.Broadcast(base.gameObject, "NumKillsAltered", ref NumKills);
		}
	}
}
