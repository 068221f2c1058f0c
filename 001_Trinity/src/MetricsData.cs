/*
 * Accumulates one player's combat counters for a span of play: kills, deaths and assists keyed by
 * the opponent type's name, kill and death streaks, and damage and atom counts. Each Get method
 * inserts a zero entry for a missing key before reading it. The Add and Set methods call that
 * getter first, so the increment or assignment that follows never meets a missing key. The Total
 * properties sum the dictionary values afresh on every read. Kills and deaths reset each other's
 * current streak.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MetricsManager
{
	public class MetricsData
	{
		/// <summary>
		/// Game time at which this object began collecting; MetricsManager.LevelUp sets it when it
		/// creates a per-level instance.
		/// </summary>
		public float TimestampSeconds;

		public int CurrentKillStreak;

		public int HighestKillStreak;

		public int KillsWithShip;

		public int KillsWithWeapon;

		public int CurrentDeathStreak;

		public int HighestDeathStreak;

		public int DamageTaken;

		public int DamageDealt;

		public int DamageHealed;

		public int AtomBountyTotal;

		public int AtomDepositTotal;

		public int AtomCollected;

		public int AtomAtDepot;

		/// <summary>
		/// Keys are Stats.OpponentType.ToString() names, so each opponent type has its own running
		/// count.
		/// </summary>
		public Dictionary<string, int> Kills = new Dictionary<string, int>();

		public Dictionary<string, int> Deaths = new Dictionary<string, int>();

		public Dictionary<string, int> Assists = new Dictionary<string, int>();

		public int TotalKills
		{
			get
			{
				int totalKills = 0;
				foreach (int value in Kills.Values)
				{
					totalKills += value;
				}
				return totalKills;
			}
		}

		public int TotalDeaths
		{
			get
			{
				int totalDeaths = 0;
				foreach (int value in Deaths.Values)
				{
					totalDeaths += value;
				}
				return totalDeaths;
			}
		}

		public int TotalAssists
		{
			get
			{
				int totalAssists = 0;
				foreach (int value in Assists.Values)
				{
					totalAssists += value;
				}
				return totalAssists;
			}
		}

		/// <summary>
		/// Counts only kills of players but deaths of every type. With no deaths it returns the
		/// kill count itself: 3 kills and 0 deaths give 3, while 3 kills and 2 deaths give 1.5.
		/// </summary>
		public float KdRatio
		{
			get
			{
				int deaths = TotalDeaths;
				// GetKills inserts a zero "Player" entry if none exists, so reading this property
				// can add a key to Kills.
				int kills = GetKills(Stats.OpponentType.Player);
				if (deaths == 0)
				{
					return kills;
				}
				return (float)kills / (float)deaths;
			}
		}

		public void AddKill(Stats.OpponentType type, bool isDead, Projectile.OriginatorType originatorType)
		{
			// The return value is discarded; the call only guarantees that the key exists before
			// the ++ below.
			GetKills(type);
			Kills[type.ToString()]++;
			// Kills from any other originator type count toward Kills but toward neither
			// per-originator counter.
			if (originatorType == Projectile.OriginatorType.SHIP)
			{
				KillsWithShip++;
			}
			else if (originatorType == Projectile.OriginatorType.WEAPON)
			{
				KillsWithWeapon++;
			}
			// Only a player kill made while the killer is alive extends the kill streak and clears
			// the death streak; kills of AI or structures leave both streaks unchanged.
			if (type == Stats.OpponentType.Player && !isDead)
			{
				CurrentDeathStreak = 0;
				CurrentKillStreak++;
				HighestKillStreak = Mathf.Max(HighestKillStreak, CurrentKillStreak);
			}
		}

		public void SetKills(Stats.OpponentType type, int kills)
		{
			GetKills(type);
			Kills[type.ToString()] = kills;
		}

		public int GetKills(Stats.OpponentType type)
		{
			if (!Kills.ContainsKey(type.ToString()))
			{
				Kills.Add(type.ToString(), 0);
			}
			return Kills[type.ToString()];
		}

		/// <summary>
		/// The float is truncated toward zero before it is added, so 2.9 adds 2.
		/// </summary>
		public void AddDamageTaken(float amount)
		{
			DamageTaken += (int)amount;
		}

		/// <summary>
		/// Positive amounts go to DamageDealt; zero and negative amounts are added unchanged to
		/// DamageHealed.
		/// </summary>
		public void AddDamageDealt(float amount)
		{
			if (amount > 0f)
			{
				DamageDealt += (int)amount;
			}
			else
			{
				DamageHealed += (int)amount;
			}
		}

		/// <summary>
		/// A death of any opponent type ends the current kill streak.
		/// </summary>
		public void AddDeath(Stats.OpponentType type)
		{
			GetDeaths(type);
			Deaths[type.ToString()]++;
			CurrentKillStreak = 0;
			CurrentDeathStreak++;
			HighestDeathStreak = Mathf.Max(HighestDeathStreak, CurrentDeathStreak);
		}

		public int GetDeaths(Stats.OpponentType type)
		{
			if (!Deaths.ContainsKey(type.ToString()))
			{
				Deaths.Add(type.ToString(), 0);
			}
			return Deaths[type.ToString()];
		}

		public void AddAssist(Stats.OpponentType type)
		{
			GetAssists(type);
			Assists[type.ToString()]++;
		}

		public void SetAssists(Stats.OpponentType type, int assists)
		{
			GetAssists(type);
			Assists[type.ToString()] = assists;
		}

		public int GetAssists(Stats.OpponentType type)
		{
			if (!Assists.ContainsKey(type.ToString()))
			{
				Assists.Add(type.ToString(), 0);
			}
			return Assists[type.ToString()];
		}
	}
}
