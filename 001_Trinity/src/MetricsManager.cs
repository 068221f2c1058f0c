/*
 * Holds one player's match statistics and score and computes rating changes at the end of a match.
 * Kill, death and assist events update both the lifetime Totals and the per-level
 * CurrentLevelTotals, then adjust Score by fixed point values. When metrics are enabled, these
 * events are also reported to MetricsAPI from the server, and AddKill and AddDeath also report
 * from the owning player's own client. LevelUp swaps in a fresh CurrentLevelTotals, so per-level
 * data covers only play since the last level. At match end, DoMatchEndAchievements asks listeners
 * to check achievements, SaveScore sets the AFK value and XP, and the static
 * CalculateAndApplyRatings splits team rating deltas among players' user records. Game time, the
 * player list and user records all arrive through Messenger broadcasts with ref parameters, so
 * results depend on listeners filling them in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MetricsManager
{
	/// <summary>
	/// Matches the slot number 10 that UpgradeLoadout and GetLoadoutLevel map to ShipLevel.
	/// </summary>
	public const int sUpgradeShip = 10;

	private const int cNewPlayers = 2;

	private const int cNormalPlayers = 5;

	/// <summary>
	/// AddScore_Kill, AddScore_Assist and AddScore_Death use literal numbers equal to these
	/// constants rather than the constants themselves, so changing a constant here does not change
	/// scoring.
	/// </summary>
	public const int killPlayer = 100;

	public const int killAI = 20;

	public const int killStructure = 150;

	public const int assistPlayer = 35;

	public const int assistAI = 8;

	public const int assistStructure = 50;

	public const int deathPlayer = -45;

	public const int deathAI = -25;

	public const int deathStructure = -35;

	public const int deathSelf = -45;

	public static bool BonusSystemEnabled = false;

	public static bool BoostSystemEnabled = true;

	/// <summary>
	/// When true, CalculateAndApplyRatings makes no rating changes for any match that contains a
	/// bot.
	/// </summary>
	public static bool sm_BotsCancelRating = true;

	/// <summary>
	/// Scale of the logistic expected-score curve: a rating gap of 400 gives the stronger side
	/// about 10-to-1 expected odds.
	/// </summary>
	private static float cRatingConst = 400f;

	/// <summary>
	/// Rating used as a team's average when the team has no counted players, and the threshold
	/// above which KValue returns the smaller factor.
	/// </summary>
	private static int cDefaultRating = 1200;

	/// <summary>
	/// Rating given to bots, and the value toward which a partly disconnected player's rating is
	/// blended during team averaging.
	/// </summary>
	public static int sm_BotRating = 600;

	/// <summary>
	/// In DoMatchEndAchievements, only values above 0 count as a player account for First Win of
	/// the Day; -999 is also accepted for the tutorial broadcast.
	/// </summary>
	public long EndAccountID;

	public string PlatformUserID = string.Empty;

	public string Handle = string.Empty;

	public bool Founder;

	public bool IsDead;

	public int AccountLevel;

	public int Rating;

	/// <summary>
	/// Written at the end of CalculateAndApplyRatings with the player's final integer share of the
	/// team delta.
	/// </summary>
	public int RatingDelta;

	/// <summary>
	/// JsonIgnore keeps the fields it marks out of JsonFx serialization; SessionID is still sent to
	/// MetricsAPI calls.
	/// </summary>
	[JsonFx.Json.JsonIgnore]
	public long SessionID;

	public int ShipOptionID;

	public int ShipType;

	public int SkinType;

	public int ShipMasteryLevel;

	public int ShipTier;

	public int WeaponOptionID;

	public int WeaponType;

	public int WeaponMasteryLevel;

	public int AvatarType;

	public int Level;

	public int Score;

	public float IgcEarned = 0f;

	public int XpEarned;

	/// <summary>
	/// -1 until a team is assigned. CalculateAndApplyRatings uses Team as an index into two-element
	/// arrays, so each counted player must be on team 0 or 1.
	/// </summary>
	public int Team = -1;

	public int WeaponSkinType = -1;

	public int AvatarSkinType = -1;

	public int AvgLatency;

	/// <summary>
	/// CalculateAndApplyRatings subtracts this from match time to get connected time, and SaveScore
	/// compares it with the leaver time.
	/// </summary>
	public float DisconnectTime;

	/// <summary>
	/// SaveScore resets this to 1 and lowers it to 0 or -5 for a qualifying disconnect.
	/// </summary>
	public short AfkVal = 1;

	[JsonFx.Json.JsonIgnore]
	public int SpeedHackTriggers;

	[JsonFx.Json.JsonIgnore]
	public int SpeedHackBans;

	/// <summary>
	/// Loadout slot 0 starts at level 1; the other slots and ShipLevel start at 0.
	/// </summary>
	[JsonFx.Json.JsonIgnore]
	public int Loadout0 = 1;

	[JsonFx.Json.JsonIgnore]
	public int Loadout1;

	[JsonFx.Json.JsonIgnore]
	public int Loadout2;

	[JsonFx.Json.JsonIgnore]
	public int Loadout3;

	[JsonFx.Json.JsonIgnore]
	public int ShipLevel;

	[JsonFx.Json.JsonIgnore]
	public int UpgradePoints;

	/// <summary>
	/// Game time at the current respawn; AddDeath subtracts it to report how long this life lasted.
	/// </summary>
	[JsonFx.Json.JsonIgnore]
	public float LifeStartSeconds;

	public int HonorFriendly;

	public int HonorHelpful;

	public int HonorOpponent;

	public int HonorTeamwork;

	public MetricsData Totals;

	public MetricsData CurrentLevelTotals;

	/// <summary>
	/// Keyed by the achievement enum name; each entry accumulates its unlock count and IGC value.
	/// </summary>
	public Dictionary<string, UnlockedAchievement> UnlockedAchievements;

	[JsonFx.Json.JsonIgnore]
	protected PlayerNode m_Owner;

	/// <summary>
	/// -1 until OnLoadDragonPlayerStats stores the server's leave count, which then picks the ban
	/// length.
	/// </summary>
	private int m_leaveScore = -1;

	public MetricsManager()
	{
		Init(null);
	}

	public MetricsManager(PlayerNode owner)
	{
		Init(owner);
	}

	/// <summary>
	/// Level is not reset here, so calling Init a second time raises Level again.
	/// </summary>
	public void Init(PlayerNode owner)
	{
		m_Owner = owner;
		Totals = new MetricsData();
		// Takes Level from 0 to 1 and creates CurrentLevelTotals. Because Level is 1, the Level >
		// 1 test short-circuits and m_Owner is not read, so a null owner is not dereferenced.
		LevelUp(0, default(Vector3));
		UnlockedAchievements = new Dictionary<string, UnlockedAchievement>();
	}

	/// <summary>
	/// Updates counts and score for one assist. Only the server or cell server reports it, through
	/// MetricsAPI.AddKill with the final flag set to true and empty loadout fields.
	/// </summary>
	public void AddAssist(GameObject opponent, GameObject self, PlayerNode opponentPlayer)
	{
		Stats.OpponentType opponentType = Stats.GetOpponentType(opponent, self, opponentPlayer, m_Owner);
		Totals.AddAssist(opponentType);
		// Both Totals and CurrentLevelTotals must be updated; CurrentLevelTotals exists from Init
		// onward.
		CurrentLevelTotals.AddAssist(opponentType);
		AddScore_Assist(opponentType, 1);
		if (MetricsAPI.s_MetricsEnabled && uLink.Network.isServerOrCellServer)
		{
			long opponentSessionID = 0L;
			byte opponentLevel = 0;
			if (opponentPlayer != null)
			{
				opponentSessionID = opponentPlayer.Metrics.SessionID;
				opponentLevel = (byte)opponentPlayer.Metrics.Level;
			}
			string loadoutKey = string.Empty;
			string loadoutOriginator = string.Empty;
			byte loadoutLevel = 0;
			MetricsAPI.AddKill(SessionID, (byte)Level, opponentType.ToString(), loadoutOriginator, loadoutKey, loadoutLevel, GetTimeElapsed(), opponent.transform.position, opponentSessionID, opponentLevel, true);
		}
	}

	/// <summary>
	/// Updates counts and score for one kill, then reports it to MetricsAPI with details of the
	/// weapon or ship projectile that made it. A null loadout is recorded with originator NONE and
	/// empty loadout fields.
	/// </summary>
	public void AddKill(GameObject opponent, GameObject self, Projectile loadout, PlayerNode opponentPlayer)
	{
		Stats.OpponentType opponentType = Stats.GetOpponentType(opponent, self, opponentPlayer, m_Owner);
		Projectile.OriginatorType originatorType = ((null != loadout) ? loadout.m_MetricOriginator : Projectile.OriginatorType.NONE);
		// Passing IsDead keeps kills made after this player has died from extending the kill
		// streak.
		Totals.AddKill(opponentType, IsDead, originatorType);
		CurrentLevelTotals.AddKill(opponentType, IsDead, originatorType);
		AddScore_Kill(opponentType);
		if (!MetricsAPI.s_MetricsEnabled)
		{
			return;
		}
		// On a client, only the owning player's own kills are reported; m_Owner must be set for
		// this check.
		if (!uLink.Network.isServerOrCellServer)
		{
			if (!m_Owner.m_IsMe)
			{
				return;
			}
		}
		long opponentSessionID = 0L;
		byte opponentLevel = 0;
		if (opponentPlayer != null)
		{
			opponentSessionID = opponentPlayer.Metrics.SessionID;
			opponentLevel = (byte)opponentPlayer.Metrics.Level;
		}
		string loadoutKey = string.Empty;
		byte loadoutLevel = 0;
		string loadoutOriginator = string.Empty;
		if (null != loadout)
		{
			// If m_MetricKey is empty, the Unity object name is used as the key. AddDeath has no
			// such fallback.
			loadoutKey = ((!string.IsNullOrEmpty(loadout.m_MetricKey)) ? loadout.m_MetricKey : loadout.name);
			loadoutLevel = (byte)loadout.m_MetricLevel;
			loadoutOriginator = loadout.m_MetricOriginator.ToString();
		}
		MetricsAPI.AddKill(SessionID, (byte)Level, opponentType.ToString(), loadoutOriginator, loadoutKey, loadoutLevel, GetTimeElapsed(), opponent.transform.position, opponentSessionID, opponentLevel, false);
	}

	/// <summary>
	/// Updates counts and score for one death, then reports it with the killer's loadout and the
	/// length of the life that ended. Client reporting follows the same rule as AddKill.
	/// </summary>
	public void AddDeath(GameObject opponent, GameObject self, Projectile loadout, PlayerNode opponentPlayer)
	{
		Stats.OpponentType opponentType = Stats.GetOpponentType(opponent, self, opponentPlayer, m_Owner);
		Totals.AddDeath(opponentType);
		CurrentLevelTotals.AddDeath(opponentType);
		AddScore_Death(opponentType);
		if (!MetricsAPI.s_MetricsEnabled)
		{
			return;
		}
		if (!uLink.Network.isServerOrCellServer)
		{
			if (!m_Owner.m_IsMe)
			{
				return;
			}
		}
		long opponentSessionID = 0L;
		byte opponentLevel = 0;
		if (opponentPlayer != null)
		{
			opponentSessionID = opponentPlayer.Metrics.SessionID;
			opponentLevel = (byte)opponentPlayer.Metrics.Level;
		}
		string loadoutKey = string.Empty;
		byte loadoutLevel = 0;
		string loadoutOriginator = string.Empty;
		if (null != loadout)
		{
			loadoutKey = loadout.m_MetricKey;
			loadoutLevel = (byte)loadout.m_MetricLevel;
			loadoutOriginator = loadout.m_MetricOriginator.ToString();
		}
		float timeElapsed = GetTimeElapsed();
		// For example, with a respawn at 120 s and a death at 200 s, lifetimeSeconds is 80.
		float lifetimeSeconds = timeElapsed - LifeStartSeconds;
		MetricsAPI.AddDeath(SessionID, (byte)Level, opponentType.ToString(), loadoutOriginator, loadoutKey, loadoutLevel, GetTimeElapsed(), lifetimeSeconds, self.transform.position, opponentSessionID, opponentLevel);
	}

	/// <summary>
	/// Call this at each spawn, so that AddDeath measures lifetime from this point.
	/// </summary>
	public void Respawn()
	{
		LifeStartSeconds = GetTimeElapsed();
	}

	/// <summary>
	/// Reports only levels above 1, so the initial level that Init sets is not sent. The report
	/// goes before CurrentLevelTotals is replaced, so the new per-level data starts at this moment.
	/// </summary>
	public void LevelUp(int upgradePoints, Vector3 position)
	{
		Level++;
		UpgradePoints += upgradePoints;
		float timeElapsed = GetTimeElapsed();
		if (Level > 1 && MetricsAPI.s_MetricsEnabled && (uLink.Network.isServerOrCellServer || m_Owner.m_IsMe))
		{
			MetricsAPI.AddLevel(SessionID, (byte)Level, timeElapsed, position);
		}
		CurrentLevelTotals = new MetricsData();
		CurrentLevelTotals.TimestampSeconds = timeElapsed;
	}

	public void UpgradeLoadout(int loadout, Vector3 position)
	{
		// Slots 0 to 3 are loadouts and 10 is the ship. Any other value changes nothing, but it is
		// still reported with a previous level of 0.
		int previousLevel = 0;
		switch (loadout)
		{
		case 0:
			// Post-increment records the level before the upgrade: if Loadout0 is 1, previousLevel
			// is 1 and Loadout0 becomes 2.
			previousLevel = Loadout0++;
			break;
		case 1:
			previousLevel = Loadout1++;
			break;
		case 2:
			previousLevel = Loadout2++;
			break;
		case 3:
			previousLevel = Loadout3++;
			break;
		case 10:
			previousLevel = ShipLevel++;
			break;
		}
		if (MetricsAPI.s_MetricsEnabled && (uLink.Network.isServerOrCellServer || m_Owner.m_IsMe))
		{
			// The slot is reported as loadout + 1, so the ship slot 10 is sent as 11.
			MetricsAPI.AddUpgrade(SessionID, (byte)(loadout + 1), (byte)Level, (byte)previousLevel, GetTimeElapsed(), position);
		}
	}

	public int GetLoadoutLevel(int loadout)
	{
		// Returns 0 for any slot number other than 0 to 3 and 10.
		return loadout switch
		{
			0 => Loadout0, 
			1 => Loadout1, 
			2 => Loadout2, 
			3 => Loadout3, 
			10 => ShipLevel, 
			_ => 0, 
		};
	}

	public void LeftMatch(GameMode.GameModeEnum gameMode)
	{
		if (!MetricsAPI.s_MetricsEnabled)
		{
			return;
		}
	}

	/// <summary>
	/// Records one unlock. If the achievement is already in the dictionary, its Count goes up and
	/// this reward is added to its IGC total. Nothing is recorded or scored when
	/// UnlockedAchievements is null.
	/// </summary>
	public void AchievementUnlocked(Constants.Achievements achievement)
	{
		if (UnlockedAchievements == null)
		{
			return;
		}
		string key = achievement.ToString();
		// The reward is computed without any boost.
		int finalIgcReward = AchievementManager.GetFinalIgcReward((int)achievement, EndAccountID, IncludeBoost: false);
		if (UnlockedAchievements.TryGetValue(key, out var value))
		{
			value.Count++;
			value.IgcValue += finalIgcReward;
		}
		else
		{
			value = new UnlockedAchievement
			{
				OptionID = (int)achievement,
				Count = 1,
				IgcValue = finalIgcReward
			};
			UnlockedAchievements.Add(key, value);
		}
		// Scores a separate single-unlock copy, so only this unlock's points and reward are added
		// rather than the cumulative totals in value.
		AddScore_Achievement(new UnlockedAchievement
		{
			OptionID = value.OptionID,
			Count = 1,
			IgcValue = finalIgcReward
		});
	}

	/// <summary>
	/// Asks listeners to evaluate each match-end achievement. This method only broadcasts the
	/// candidates; listeners such as AchievementTrigger decide whether each one is awarded. Nothing
	/// at all happens when an adventure map is set.
	/// </summary>
	public void DoMatchEndAchievements(int winningTeam, GameObject listener, ArrayList playerList, bool checkFirstWinOfTheDay, bool isPvP)
	{
		if (!string.IsNullOrEmpty(GlobalSettings.sAdventureMapName))
		{
			return;
		}
		// GetDeaths inserts a zero AI entry if none exists, so a player never killed by AI
		// qualifies here.
		if (Totals.GetDeaths(Stats.OpponentType.AI) == 0)
		{
			Constants.Achievements bestPractices = Constants.Achievements.BestPractices;
			Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref bestPractices);
		}
		if (TutorialManager.IsTutorialActive() && (EndAccountID > 0 || EndAccountID == -999))
		{
			Messenger<GameObject, long>.BroadcastToAllListeners("TutorialMatchEndAchievements", ref listener, ref EndAccountID);
		}
		float leaverTime = 0f;
		Messenger<float>.BroadcastToAllListeners("GetLeaverTime", ref leaverTime);
		// Medal ranks 0, 1 and 2 are checked against players ordered by score, using the leaver
		// time gathered just above.
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.GoldMedal, new SortComparerPlayerNodeByScore(leaverTime), 0, playerList, EndAccountID, ResetProgressIfNotAwarded: false);
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.SilverMedal, new SortComparerPlayerNodeByScore(leaverTime), 1, playerList, EndAccountID, ResetProgressIfNotAwarded: false);
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.BronzeMedal, new SortComparerPlayerNodeByScore(leaverTime), 2, playerList, EndAccountID, ResetProgressIfNotAwarded: false);
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.NiceGuy, new SortComparerPlayerNodeByKillsPlayer(), -1, playerList, EndAccountID, ResetProgressIfNotAwarded: false);
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.DroneWars, new SortComparerPlayerNodeByKillsAI(), 0, playerList, EndAccountID, ResetProgressIfNotAwarded: false);
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.TopGun, new SortComparerPlayerNodeByKDRatio(), 0, playerList, EndAccountID, ResetProgressIfNotAwarded: false);
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.ATOMHound, new SortComparerPlayerNodeByATOMS(), 0, playerList, EndAccountID, ResetProgressIfNotAwarded: false);
		Constants.Achievements achievement = Constants.Achievements.CleanFinish;
		Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref achievement);
		// Uses KdRatio, so this counts only player kills against all deaths. A ratio above 1
		// qualifies for InTheBlack, and a ratio of 2 or more also qualifies for
		// SkillsToPayTheBills.
		if (Totals.KdRatio > 1f)
		{
			achievement = Constants.Achievements.InTheBlack;
			Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref achievement);
			if (Totals.KdRatio >= 2f)
			{
				achievement = Constants.Achievements.SkillsToPayTheBills;
				Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref achievement);
			}
		}
		// Requires no deaths of any kind and at least one kill of any opponent type.
		if (Totals.TotalDeaths == 0 && Totals.TotalKills >= 1)
		{
			achievement = Constants.Achievements.StayinAlive;
			Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref achievement);
		}
		if (Team == winningTeam)
		{
			achievement = Constants.Achievements.VictoryMedal;
			Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref achievement);
			// First Win of the Day needs a PvP win, a real account and the checkFirstWinOfTheDay
			// flag. It is granted when no earlier record exists, or when the earlier one is at
			// least 24 hours old.
			if (checkFirstWinOfTheDay && EndAccountID > 0 && isPvP)
			{
				achievement = Constants.Achievements.FirstWinOfTheDay;
				int achievementID = (int)achievement;
				QuavaVoAPIModels.UserOption option = null;
				Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref EndAccountID, ref achievementID, ref option);
				bool awardFirstWin = true;
				TimeSpan timeSpan = new TimeSpan(0L);
				if (option != null)
				{
					DateTime utcNow = DateTime.UtcNow;
					timeSpan = new TimeSpan(utcNow.Ticks - option.DateObtained.Ticks);
					// For example, a record obtained 20 hours ago gives TotalDays of about 0.83,
					// so the award is withheld.
					if (timeSpan.TotalDays < 1.0)
					{
						awardFirstWin = false;
					}
				}
				if (awardFirstWin)
				{
					Debug.Log("Awarding First Win of the Day (" + EndAccountID + ")");
					Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref achievement);
				}
				else
				{
					Debug.Log("Hasn't been Long Enough For New First Win Of the Day: " + timeSpan.TotalDays.ToString("F2") + " days (" + EndAccountID + ")");
				}
			}
			else if (!isPvP)
			{
				Debug.Log("Not a PVP match - No First Win of the Day (" + EndAccountID + ")");
			}
			else if (EndAccountID <= 0)
			{
				Debug.Log("Not a player account - No First Win of the Day (" + EndAccountID + ")");
			}
		}
		else if (checkFirstWinOfTheDay)
		{
			Debug.Log("Not on winning team - no First Win of the Day (" + EndAccountID + ")");
		}
		// These four are broadcast after every eligible match, whatever the result; listeners
		// decide whether each one applies.
		achievement = Constants.Achievements.Recreational;
		Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref achievement);
		achievement = Constants.Achievements.SemiPro;
		Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref achievement);
		achievement = Constants.Achievements.Veteran;
		Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref achievement);
		achievement = Constants.Achievements.Legend;
		Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref achievement);
		ArrayList teamZeroPlayers = new ArrayList();
		ArrayList teamOnePlayers = new ArrayList();
		// Players whose Team is neither 0 nor 1 are left out of the per-team checks below.
		foreach (PlayerNode player in playerList)
		{
			if (player.Metrics.Team == 0)
			{
				teamZeroPlayers.Add(player);
			}
			else if (player.Metrics.Team == 1)
			{
				teamOnePlayers.Add(player);
			}
		}
		// KindOfABigDeal is checked separately for the top player killer on each team, and
		// progress resets for anyone who does not earn it.
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.KindOfABigDeal, new SortComparerPlayerNodeByKillsPlayer(), 0, teamZeroPlayers, EndAccountID, ResetProgressIfNotAwarded: true);
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.KindOfABigDeal, new SortComparerPlayerNodeByKillsPlayer(), 0, teamOnePlayers, EndAccountID, ResetProgressIfNotAwarded: true);
		if (isPvP)
		{
			achievement = Constants.Achievements.PvP;
			Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref achievement);
		}
	}

	/// <summary>
	/// Records latency and sets AfkVal and XpEarned for the end of the match. A disconnect after
	/// the leaver time sets AfkVal to 0 once GameOverCounter is 2 or more. Otherwise it sets AfkVal
	/// to -5 and requests the player's stats, and OnLoadDragonPlayerStats uses them to issue a ban.
	/// </summary>
	public void SaveScore(float leaverTime, int avgLatency, bool disconnected, float elapsedGameTime, int winningTeam, bool isPVP)
	{
		AvgLatency = avgLatency;
		AfkVal = 1;
		if (disconnected && DisconnectTime > leaverTime)
		{
			if (GameMode.GameOverCounter >= 2)
			{
				AfkVal = 0;
			}
			else
			{
				AfkVal = -5;
				QuavaVoAPIModels.ResponseDelegate callback = OnLoadDragonPlayerStats;
				Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDragonPlayerStats", ref EndAccountID, ref callback);
			}
		}
		// The win bonus applies only when winningTeam equals this player's Team, so a draw (-1)
		// gives no win bonus to players on team 0 or 1.
		XpEarned = CalcXpForMatch(elapsedGameTime, winningTeam == Team, isPVP);
		Debug.Log("Saving Player Score (" + EndAccountID + ") [" + Handle + "]: " + Score + ", " + SessionID + ", " + AfkVal + ", " + SpeedHackTriggers + ", " + SpeedHackBans + ", " + avgLatency + ", " + disconnected + ", " + DisconnectTime);
	}

	/// <summary>
	/// Minutes are floored and capped before they are multiplied. For example, 150 s counts as 2
	/// minutes, giving 2 × XP_PER_MINUTE plus any win and PvP bonuses.
	/// </summary>
	public static int CalcXpForMatch(float TimeElapsed, bool OnWinningTeam, bool isPVP)
	{
		int xp = XpRewards.XP_PER_MINUTE * Mathf.Min((int)(TimeElapsed / 60f), XpRewards.MAX_MATCH_LENGTH);
		if (OnWinningTeam)
		{
			xp += XpRewards.WIN_MATCH;
		}
		if (isPVP)
		{
			xp += XpRewards.PVP_BONUS;
		}
		return xp;
	}

	/// <summary>
	/// Gives each team a single rating delta from the two teams' average ratings using the logistic
	/// expected-score formula with K = 10, then splits each team's total among its players. Players
	/// who were disconnected longer absorb more of a loss and receive less of a gain. Each split is
	/// corrected so that the rounded shares add up to the team total, and the results are written
	/// to user records and RatingDelta.
	/// </summary>
	public static void CalculateAndApplyRatings()
	{
		Debug.Log("Beginning Rating Calculations -------");
		ArrayList players = null;
		// Assumes a listener fills in the list; a null list would throw in MatchContainsBots or in
		// the loop below.
		Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref players);
		if (sm_BotsCancelRating && MatchContainsBots(players))
		{
			Debug.Log("Match Contained Bots - Skipping Rating");
			return;
		}
		int winningTeam = -1;
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);
		float timeElapsed = GetTimeElapsed();
		// A duration of 0 is replaced by 1, so the connection percentage below never divides by
		// zero.
		if (timeElapsed == 0f)
		{
			Debug.LogError("Got Invalid Match Duration During Rating Calculation");
			timeElapsed = 1f;
		}
		Debug.Log("Winning Team: " + winningTeam + ", Match Duration: " + timeElapsed + ", Player Count: " + players.Count);
		// Index 0 and 1 are the two teams; every counted player's Team must be 0 or 1.
		int[] teamRatings = new int[2];
		int[] teamPlayerCounts = new int[2];
		int[] teamLeaverCounts = new int[2];
		int[] teamStayerCounts = new int[2];
		float[] teamRatingPortions = new float[2];
		List<PlayerRatingInfo>[] teamRatingInfos = new List<PlayerRatingInfo>[2]
		{
			new List<PlayerRatingInfo>(),
			new List<PlayerRatingInfo>()
		};
		foreach (PlayerNode player in players)
		{
			QuavaVoAPIModels.UserRecord userInfo = null;
			Messenger<long, QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetSpecificUserInfo", ref player.Metrics.EndAccountID, ref userInfo);
			// A human with no user record or a rating of 0 is skipped completely: the player is
			// not averaged, not given a delta, and keeps RatingDelta unchanged.
			if (!player.m_IsBot)
			{
				if (userInfo == null)
				{
					Debug.LogError("Missing Player API Info (" + player.Metrics.EndAccountID + ")");
					continue;
				}
				if (userInfo.Rating == 0f)
				{
					Debug.LogError("Player API Has 0 Rating! (" + player.Metrics.EndAccountID + ")");
					continue;
				}
			}
			PlayerRatingInfo playerRatingInfo = new PlayerRatingInfo();
			playerRatingInfo.userInfo = userInfo;
			playerRatingInfo.playerNode = player;
			int baseRating = (player.m_IsBot ? sm_BotRating : userInfo.Rating);
			playerRatingInfo.rating = baseRating;
			// Connected time is clamped at 0. For example, with 600 s elapsed and DisconnectTime
			// 150, the percentage is 0.75, and a 1400 rating is blended to 600 + 0.75 × 800 = 1200
			// for the team average.
			float connectedTime = Mathf.Max(timeElapsed - player.Metrics.DisconnectTime, 0f);
			playerRatingInfo.connectionPercent = connectedTime / timeElapsed;
			if (playerRatingInfo.connectionPercent < 1f)
			{
				playerRatingInfo.rating = (int)Mathf.Lerp(sm_BotRating, baseRating, playerRatingInfo.connectionPercent);
			}
			// Weights for splitting the team total. On a non-winning team a fully connected player
			// weighs 1 and a fully absent one weighs 5, so at 0.75 the weight is 2. On the winning
			// team the weight runs from 0 to 1, so absent winners gain less. In a draw (-1), both
			// teams use the losing formula.
			if (player.Metrics.Team != winningTeam)
			{
				playerRatingInfo.ratingPortion = Mathf.Lerp(5f, 1f, playerRatingInfo.connectionPercent);
			}
			else
			{
				playerRatingInfo.ratingPortion = Mathf.Lerp(0f, 1f, playerRatingInfo.connectionPercent);
			}
			teamRatingPortions[player.Metrics.Team] += playerRatingInfo.ratingPortion;
			// A player counts as a leaver only if still disconnected and if DisconnectTime exceeds
			// the reward expiration time. This flag affects only the order used to correct
			// rounding on a gaining team.
			if (player.IsDisconnected() && player.Metrics.DisconnectTime > PlayerNode.sm_DisconnectRewardExpirationTime)
			{
				teamLeaverCounts[player.Metrics.Team]++;
				playerRatingInfo.leaver = true;
			}
			else
			{
				teamStayerCounts[player.Metrics.Team]++;
				playerRatingInfo.leaver = false;
			}
			teamRatings[player.Metrics.Team] += playerRatingInfo.rating;
			teamPlayerCounts[player.Metrics.Team]++;
			Debug.Log("Player " + player.Metrics.EndAccountID + " (" + player.Metrics.Team + ") R:" + playerRatingInfo.rating + "/" + baseRating + ", %:" + playerRatingInfo.connectionPercent + ", L:" + playerRatingInfo.leaver + ", Disc:" + player.Metrics.DisconnectTime);
			teamRatingInfos[player.Metrics.Team].Add(playerRatingInfo);
		}
		for (int i = 0; i < teamRatings.Length; i++)
		{
			// Integer division gives the average; for example, ratings 1201 and 1200 average to
			// 1200.
			teamRatings[i] = ((teamPlayerCounts[i] > 0) ? (teamRatings[i] / teamPlayerCounts[i]) : cDefaultRating);
		}
		Debug.Log("Rating Avg: (0) " + teamRatings[0] + " / " + teamPlayerCounts[0] + ", (1) " + teamRatings[1] + " / " + teamPlayerCounts[1]);
		int[] teamRatingDeltas = new int[2];
		int[] teamRatingTotals = new int[2];
		for (int j = 0; j < teamRatings.Length; j++)
		{
			int otherTeam = ((j == 0) ? 1 : 0);
			// Example: averages of 1300 and 1200 give an expected score of about 0.64 for the
			// stronger team. If it wins, its delta is round(10 × 0.36) = 4, and the other team's
			// is -4. Each team total is that delta times its player count.
			float expectedScore = GetExpectedRatingScore(teamRatings[j], teamRatings[otherTeam]);
			float actualScore = GetActualRatingScore(j == winningTeam, -1 == winningTeam);
			float kValue = 10f;
			float rawDelta = kValue * (actualScore - expectedScore);
			teamRatingDeltas[j] = Mathf.RoundToInt(rawDelta);
			teamRatingTotals[j] = teamRatingDeltas[j] * teamPlayerCounts[j];
			Debug.Log("Rating Sum: (" + j + ") E:" + expectedScore + ", A:" + actualScore + ", K" + kValue + ", R:" + rawDelta + ", D:" + teamRatingDeltas[j] + " => " + teamRatingTotals[j]);
		}
		// This only logs; the calculation continues either way.
		if (teamRatingDeltas[0] != -teamRatingDeltas[1])
		{
			Debug.LogError("Bad Rating Formula!  " + teamRatingDeltas[0] + " vs " + teamRatingDeltas[1]);
		}
		for (int k = 0; k < teamRatingTotals.Length; k++)
		{
			// Losing branch: each player takes a share of the negative total in proportion to
			// ratingPortion, and any share that rounds to 0 becomes -1, so every counted member
			// loses at least one point. leftover holds what the rounded shares failed to cover.
			if (teamRatingTotals[k] < 0)
			{
				int leftover = teamRatingTotals[k];
				foreach (PlayerRatingInfo info in teamRatingInfos[k])
				{
					float share = info.ratingPortion / teamRatingPortions[k];
					info.ratingDeltaPreRounding = share * (float)teamRatingTotals[k];
					info.ratingDelta = Mathf.RoundToInt(info.ratingDeltaPreRounding);
					if (info.ratingDelta == 0)
					{
						info.ratingDelta = -1;
					}
					leftover -= info.ratingDelta;
					Debug.Log("PRating " + info.playerNode.Metrics.EndAccountID + ": P:" + info.ratingPortion + ", %:" + share + ", Dp:" + info.ratingDeltaPreRounding + ", D:" + info.ratingDelta);
				}
				Debug.Log("Leftover Sum (Team " + k + "): " + leftover);
				// Only players whose unrounded share is a bigger loss than the per-player team
				// delta are adjusted. For example, with a team delta of -4, a player at -7.6
				// qualifies and one at -2.1 does not. With no such players, the mismatch is logged
				// and left in place.
				if (leftover != 0)
				{
					List<PlayerRatingInfo> candidates = new List<PlayerRatingInfo>();
					foreach (PlayerRatingInfo candidate in teamRatingInfos[k])
					{
						if (candidate.ratingDeltaPreRounding < (float)teamRatingDeltas[k])
						{
							candidates.Add(candidate);
						}
					}
					if (candidates.Count == 0)
					{
						Debug.LogWarning("Had invalid number of players in sum redistribution calculation");
					}
					else if (leftover > 0)
					{
						// Points are returned first to the player with the largest loss, and on
						// ties to the higher scorer. A player leaves the pool once their loss
						// shrinks to the team delta, and index stays put after the removal because
						// the next player shifts into that slot.
						candidates.Sort((PlayerRatingInfo a, PlayerRatingInfo b) => (a.ratingDelta != b.ratingDelta) ? a.ratingDelta.CompareTo(b.ratingDelta) : b.playerNode.Metrics.Score.CompareTo(a.playerNode.Metrics.Score));
						int index = 0;
						while (leftover-- > 0)
						{
							candidates[index].ratingDelta++;
							Debug.Log("Add Point To " + candidates[index].playerNode.Metrics.EndAccountID + " (now " + candidates[index].ratingDelta + ")");
							if (candidates[index].ratingDelta >= teamRatingDeltas[k])
							{
								candidates.RemoveAt(index);
								if (candidates.Count == 0)
								{
									Debug.Log("No More Players To Give Points To (" + leftover + " remaining)");
									break;
								}
							}
							else
							{
								index++;
							}
							if (index >= candidates.Count)
							{
								index = 0;
							}
						}
					}
					else if (leftover < 0)
					{
						// Extra points are taken round-robin, starting with the largest loss, and
						// on ties from the lower scorer. Unlike the branch above, players here are
						// never removed from the pool.
						candidates.Sort((PlayerRatingInfo a, PlayerRatingInfo b) => (a.ratingDelta != b.ratingDelta) ? a.ratingDelta.CompareTo(b.ratingDelta) : a.playerNode.Metrics.Score.CompareTo(b.playerNode.Metrics.Score));
						int index = 0;
						while (leftover++ < 0)
						{
							candidates[index].ratingDelta--;
							Debug.Log("Remove Point From " + candidates[index].playerNode.Metrics.EndAccountID + " (now " + candidates[index].ratingDelta + ")");
							if (++index >= candidates.Count)
							{
								index = 0;
							}
						}
					}
				}
				foreach (PlayerRatingInfo finalInfo in teamRatingInfos[k])
				{
					// The new rating is built from the stored record rating, not from the
					// connection-blended rating used for the average, and is cast to short. Bots
					// have no record, so only logging uses their value.
					short oldRating = (short)((finalInfo.userInfo == null) ? sm_BotRating : finalInfo.userInfo.Rating);
					short newRating = (short)(oldRating + finalInfo.ratingDelta);
					Debug.Log("Final: " + finalInfo.playerNode.Metrics.EndAccountID + "... (" + finalInfo.ratingDelta + ") + " + oldRating + " => " + newRating);
					if (finalInfo.userInfo != null)
					{
						finalInfo.userInfo.Rating = newRating;
					}
				}
			}
			else
			{
				// A zero team total (for example, a rounded delta of 0) skips the team, so its
				// players keep ratingDelta 0.
				if (teamRatingTotals[k] <= 0)
				{
					continue;
				}
				// Gaining branch: shares are proportional to ratingPortion with no minimum. For
				// example, a total of 8 split over portions 1 and 0.5 gives 5.33 → 5 and 2.67 → 3,
				// leaving 0 over.
				int leftover = teamRatingTotals[k];
				foreach (PlayerRatingInfo info in teamRatingInfos[k])
				{
					float share = info.ratingPortion / teamRatingPortions[k];
					info.ratingDeltaPreRounding = share * (float)teamRatingTotals[k];
					info.ratingDelta = Mathf.RoundToInt(info.ratingDeltaPreRounding);
					leftover -= info.ratingDelta;
					Debug.Log("PRating " + info.playerNode.Metrics.EndAccountID + ": P:" + info.ratingPortion + ", %:" + share + ", Dp:" + info.ratingDeltaPreRounding + ", D:" + info.ratingDelta);
				}
				Debug.Log("Leftover Sum (Team " + k + "): " + leftover);
				if (leftover > 0)
				{
					// Leftover points go to players who stayed before leavers, and higher scorers
					// first within each group, round-robin until none remain.
					teamRatingInfos[k].Sort((PlayerRatingInfo a, PlayerRatingInfo b) => (a.leaver && !b.leaver) ? 1 : ((b.leaver && !a.leaver) ? (-1) : b.playerNode.Metrics.Score.CompareTo(a.playerNode.Metrics.Score)));
					int index = 0;
					while (leftover-- > 0)
					{
						teamRatingInfos[k][index].ratingDelta++;
						Debug.Log("Add Point To " + teamRatingInfos[k][index].playerNode.Metrics.EndAccountID + " (now " + teamRatingInfos[k][index].ratingDelta + ")");
						if (++index >= teamRatingInfos[k].Count)
						{
							index = 0;
						}
					}
				}
				else if (leftover < 0)
				{
					// Excess points are taken from leavers first, and lower scorers first within
					// each group.
					teamRatingInfos[k].Sort((PlayerRatingInfo a, PlayerRatingInfo b) => (a.leaver && !b.leaver) ? (-1) : ((b.leaver && !a.leaver) ? 1 : a.playerNode.Metrics.Score.CompareTo(b.playerNode.Metrics.Score)));
					int index = 0;
					while (leftover++ < 0)
					{
						teamRatingInfos[k][index].ratingDelta--;
						Debug.Log("Remove Point From " + teamRatingInfos[k][index].playerNode.Metrics.EndAccountID + " (now " + teamRatingInfos[k][index].ratingDelta + ")");
						if (++index >= teamRatingInfos[k].Count)
						{
							index = 0;
						}
					}
				}
				foreach (PlayerRatingInfo finalInfo in teamRatingInfos[k])
				{
					short oldRating = (short)((finalInfo.userInfo == null) ? sm_BotRating : finalInfo.userInfo.Rating);
					short newRating = (short)(oldRating + finalInfo.ratingDelta);
					Debug.Log("Final: " + finalInfo.playerNode.Metrics.EndAccountID + "... (" + finalInfo.ratingDelta + ") + " + oldRating + " => " + newRating);
					if (finalInfo.userInfo != null)
					{
						finalInfo.userInfo.Rating = newRating;
					}
				}
			}
		}
		// Runs for both teams, so a skipped team's players get a RatingDelta of 0 here.
		foreach (List<PlayerRatingInfo> teamInfos in teamRatingInfos)
		{
			foreach (PlayerRatingInfo info in teamInfos)
			{
				info.playerNode.Metrics.RatingDelta = info.ratingDelta;
			}
		}
	}

	/// <summary>
	/// Returns true as soon as any entry is a bot; an empty list gives false.
	/// </summary>
	private static bool MatchContainsBots(ArrayList Players)
	{
		foreach (PlayerNode Player in Players)
		{
			if (Player.m_IsBot)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Coroutine that adjusts this player's own rating against each opponent on another team and
	/// applies the rounded average result. An opponent of level 2 or lower counts only if this
	/// player is also at level 2 or lower. Nothing changes without a user record, without a player
	/// list, or when any bot is present.
	/// </summary>
	public IEnumerator GameOver()
	{
		int winningTeam = -1;
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);
		QuavaVoAPIModels.UserRecord record = null;
		Messenger<long, QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetSpecificUserInfo", ref EndAccountID, ref record);
		if (record == null)
		{
			yield break;
		}
		ArrayList players = null;
		Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref players);
		if (players != null)
		{
			if (!MatchContainsBots(players))
			{
				int ratingsToCount = 0;
				float subMatch = 0f;
				foreach (PlayerNode existingPlayer in players)
				{
					// Skips this player and teammates; every other entry counts as an opponent,
					// including one with an unassigned team.
					if (existingPlayer.Metrics == this || existingPlayer.Metrics.Team == Team)
					{
						continue;
					}
					QuavaVoAPIModels.UserRecord userInfo = null;
					Messenger<long, QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetSpecificUserInfo", ref existingPlayer.Metrics.EndAccountID, ref userInfo);
					if (userInfo != null && (userInfo.Lvl > 2 || record.Lvl <= 2))
					{
						float expectedRatingScore = GetExpectedRatingScore(record.Rating, userInfo.Rating);
						float actualRatingScore = GetActualRatingScore(Team == winningTeam, -1 == winningTeam);
						// Example: at rating 1200 and level 10 against a 1400 opponent, the
						// expected score is about 0.24 and K is 15, so a win gives 15 × 0.76 ≈
						// 11.4.
						float K = KValue(record.Lvl <= 5, record.Rating);
						float result = K * (actualRatingScore - expectedRatingScore);
						Debug.Log($"A({record.EndAccountID}):{record.Rating} B({userInfo.EndAccountID}):{userInfo.Rating}-{userInfo.Lvl}, {expectedRatingScore} {actualRatingScore} {K} {result}");
						subMatch += result;
						ratingsToCount++;
					}
				}
				// The rating is applied one frame after the results are gathered.
				yield return null;
				if (ratingsToCount > 0)
				{
					// Results from all opponents are averaged and rounded to the nearest whole
					// number: 11.4 and 6.2 over two opponents give 8.8, which rounds to 9.
					float avgVal = (float)Math.Round(subMatch / (float)ratingsToCount);
					record.Rating += (short)avgVal;
					Debug.Log($"Delta rating: {record.Rating}+{avgVal} for player:{record.EndAccountID}");
				}
			}
			else
			{
				yield return null;
			}
		}
		else
		{
			yield return null;
		}
	}

	/// <summary>
	/// Coroutine that asks a listener to save this account, then yields each frame until the
	/// request is marked finished. If no listener ever sets finished, it keeps waiting.
	/// </summary>
	public IEnumerator SafeSaveUser()
	{
		QuavaVoAPI.QueuedRequest request = new QuavaVoAPI.QueuedRequest();
		Messenger<long, QuavaVoAPI.QueuedRequest>.BroadcastToAllListeners("EndAPI:SafeSaveUser", ref EndAccountID, ref request);
		while (!request.finished)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Count lets CalculateScore add a whole tally at once. Opponent types not listed here add
	/// nothing.
	/// </summary>
	protected void AddScore_Kill(Stats.OpponentType type, int Count = 1)
	{
		switch (type)
		{
		case Stats.OpponentType.Player:
			Score += 100 * Count;
			break;
		case Stats.OpponentType.AI:
			Score += 20 * Count;
			break;
		case Stats.OpponentType.Structure:
			Score += 150 * Count;
			break;
		}
	}

	protected void AddScore_Assist(Stats.OpponentType type, int Count = 1)
	{
		switch (type)
		{
		case Stats.OpponentType.Player:
			Score += 35 * Count;
			break;
		case Stats.OpponentType.AI:
			Score += 8 * Count;
			break;
		case Stats.OpponentType.Structure:
			Score += 50 * Count;
			break;
		}
	}

	/// <summary>
	/// Unlike kills and assists, self-inflicted deaths also cost points here.
	/// </summary>
	protected void AddScore_Death(Stats.OpponentType type, int Count = 1)
	{
		switch (type)
		{
		case Stats.OpponentType.Player:
			Score += -45 * Count;
			break;
		case Stats.OpponentType.AI:
			Score += -25 * Count;
			break;
		case Stats.OpponentType.Structure:
			Score += -35 * Count;
			break;
		case Stats.OpponentType.Self:
			Score += -45 * Count;
			break;
		}
	}

	/// <summary>
	/// Adds the option's achievement score times Count. IgcValue is added once, and only for
	/// repeatable options, even when Count is above 1. If the option lookup fails, nothing is
	/// added.
	/// </summary>
	protected void AddScore_Achievement(UnlockedAchievement AchievementInstance, int Count = 1)
	{
		QuavaVoAPIModels.Option option;
		if (QuavaVoAPIUtilities.GetOption(AchievementInstance.OptionID, out option, QuavaVo.Localization.Locale.xx))
		{
			Score += (int)option.AchievementScore * Count;
			if (option.IsRepeatable)
			{
				IgcEarned += AchievementInstance.IgcValue;
			}
		}
	}

	/// <summary>
	/// Rebuilds Score and IgcEarned from Totals and the achievement tallies instead of adding to
	/// the running values. For example, 3 player kills and 1 AI death give 300 - 25 = 275. The
	/// GetKills, GetAssists and GetDeaths calls insert zero entries for missing types.
	/// </summary>
	public void CalculateScore()
	{
		Score = 0;
		IgcEarned = 0f;
		AddScore_Kill(Stats.OpponentType.Player, Totals.GetKills(Stats.OpponentType.Player));
		AddScore_Kill(Stats.OpponentType.AI, Totals.GetKills(Stats.OpponentType.AI));
		AddScore_Kill(Stats.OpponentType.Structure, Totals.GetKills(Stats.OpponentType.Structure));
		AddScore_Assist(Stats.OpponentType.Player, Totals.GetAssists(Stats.OpponentType.Player));
		AddScore_Assist(Stats.OpponentType.AI, Totals.GetAssists(Stats.OpponentType.AI));
		AddScore_Assist(Stats.OpponentType.Structure, Totals.GetAssists(Stats.OpponentType.Structure));
		AddScore_Death(Stats.OpponentType.Player, Totals.GetDeaths(Stats.OpponentType.Player));
		AddScore_Death(Stats.OpponentType.AI, Totals.GetDeaths(Stats.OpponentType.AI));
		AddScore_Death(Stats.OpponentType.Structure, Totals.GetDeaths(Stats.OpponentType.Structure));
		AddScore_Death(Stats.OpponentType.Self, Totals.GetDeaths(Stats.OpponentType.Self));
		// Without an achievement dictionary, only the combat score is kept and IgcEarned stays 0.
		if (UnlockedAchievements == null)
		{
			return;
		}
		foreach (UnlockedAchievement value in UnlockedAchievements.Values)
		{
			AddScore_Achievement(value, value.Count);
		}
	}

	public static void LogPlay(GameMode.GameModeEnum gameMode)
	{
		if (!MetricsAPI.s_MetricsEnabled)
		{
			return;
		}
	}

	public static void LogOfflineMatchEnd()
	{
		if (!MetricsAPI.s_MetricsEnabled || !OfflineManager.IsOfflineMode())
		{
			return;
		}
	}

	/// <summary>
	/// Returns 0 if no listener answers the broadcast.
	/// </summary>
	public static float GetTimeElapsed()
	{
		float timeElapsed = 0f;
		Messenger<float>.BroadcastToAllListeners("GetGameTimeElapsed", ref timeElapsed);
		return timeElapsed;
	}

	/// <summary>
	/// For equal ratings the result is 0.5; when ratingA is 400 below ratingB, the result is 1/11 ≈
	/// 0.09.
	/// </summary>
	protected static float GetExpectedRatingScore(int ratingA, int ratingB)
	{
		float ratingDifference = ratingB - ratingA;
		float exponent = ratingDifference / cRatingConst;
		return 1f / (1f + Mathf.Pow(10f, exponent));
	}

	public static float GetActualRatingScore(bool win, bool draw)
	{
		if (win)
		{
			return 1f;
		}
		if (draw)
		{
			return 0.5f;
		}
		return 0f;
	}

	/// <summary>
	/// New players get 25. Others get 10 above the default rating and 15 at or below it, so exactly
	/// 1200 gives 15.
	/// </summary>
	public static int KValue(bool newPlayer, int rating)
	{
		if (newPlayer)
		{
			return 25;
		}
		if (rating > cDefaultRating)
		{
			return 10;
		}
		return 15;
	}

	/// <summary>
	/// Thresholds on the stored leave score: -10 or below gives 1440 minutes, -5 to -9 gives 30,
	/// and anything higher gives 15.
	/// </summary>
	private int CalculateBanTimeInMinutes()
	{
		if (m_leaveScore <= -10)
		{
			return (int)TimeSpan.FromHours(24.0).TotalMinutes;
		}
		if (m_leaveScore <= -5)
		{
			return (int)TimeSpan.FromMinutes(30.0).TotalMinutes;
		}
		return (int)TimeSpan.FromMinutes(15.0).TotalMinutes;
	}

	/// <summary>
	/// Response handler for the stats request that SaveScore sends. It ignores stats for any other
	/// account, stores the leave count, and broadcasts a ban whose length comes from
	/// CalculateBanTimeInMinutes.
	/// </summary>
	private void OnLoadDragonPlayerStats(object objResponse)
	{
		QuavaVoAPIModels.PlayerStatsResponse playerStatsResponse = objResponse as QuavaVoAPIModels.PlayerStatsResponse;
		QuavaVoAPIModels.PlayerStats stats = playerStatsResponse.Stats;
		if (stats == null || stats.EndAccountID != EndAccountID)
		{
			return;
		}
		m_leaveScore = stats.Leaves;
		int banMinutes = CalculateBanTimeInMinutes();
		// Durations over 60 minutes are shown in whole hours, so 1440 becomes "24 hours".
		string duration = ((banMinutes <= 60) ? (banMinutes + " minutes") : (banMinutes / 60 + " hours"));
		Debug.Log("Banning Player (" + EndAccountID + ") " + duration + " minutes for leaver score " + m_leaveScore);
		string message = "You have been banned for " + duration + " for leaving a match";
		int banType = 2;
		PlatformExtraInfo.Platform platform = PlatformExtraInfo.Platform.AUTO;
		Messenger<long, int, int, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("EndAPI:BanPlayer", ref EndAccountID, ref banMinutes, ref banType, ref message, ref platform);
	}
}
