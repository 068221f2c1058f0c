/*
 * Sends uLink RPCs through static wrappers that measure each call before sending it, and reports
 * traffic per RPC name and in total. UpdateStatistics estimates a call's size by serializing its
 * name and arguments, adds a configured per-packet overhead, and records the result in static
 * PacketStat counters that every instance shares. Start copies the inspector settings into those
 * statics, recreates all counters and starts two coroutines. Every 10 seconds ResetStatistics
 * rolls the current counters into the previous-period ones. Every second AggregateStats turns the
 * counters into rates and percentages in DisplayStats rows, adding, dropping and re-sorting
 * per-RPC rows.
 */
using UnityEngine;
using System.Collections.Generic;
using uLink;
using MonoBehaviour = UnityEngine.MonoBehaviour;
using NetworkView = uLink.NetworkView;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkViewID = uLink.NetworkViewID;
using RPCMode = uLink.RPCMode;
using BitStream = uLink.BitStream;

public class NetworkManager : MonoBehaviour 
{
	public bool		m_CollectStatistics = true;
	public int		m_PacketOverhead	= 10;	// Additional data added to each packet when transmitted from server to client

	private const float c_StatCollectPeriod = 10f;

	protected float m_StartTime = 0f;
	protected float m_ResetTime = 0f;

	protected DisplayStats m_DisplayStats = new DisplayStats();
	protected List<DisplayStats> m_IndividualRPCStats = new List<DisplayStats>();
	protected DisplayStatsComparer m_DisplayStatsComparer = new DisplayStatsComparer();

	protected bool m_NeedDisplaySort = false;

	protected static Dictionary<string, PacketStat> s_DataPerRPC = new Dictionary<string, PacketStat>();
	protected static PacketStat s_TotalStats = new PacketStat();
	protected static bool s_CollectStatistics = false;
	protected static int s_PacketOverhead = 0;  // Size overhead of each packet, depends on which library you use for building packets

	// Wrappers so that it is possible to view this information
	public static void RPC(NetworkView nView, string rpcName, NetworkPlayer target, params object[] args)
	{
		// A view with an unassigned ID gets nothing sent and nothing counted.
		if (NetworkViewID.unassigned != nView.viewID)
		{
			UpdateStatistics(rpcName, args);
			nView.RPC(rpcName, target, args);
		}
	}
	
	/// <summary>
	/// Statistics are recorded once per call before the loop, so a call sent to five targets counts
	/// as one packet of one size.
	/// </summary>
	public static void RPC(NetworkView nView, string rpcName, IEnumerable<NetworkPlayerWrapper> targets, params object[] args)
	{
		if (NetworkViewID.unassigned != nView.viewID)
		{
			UpdateStatistics(rpcName, args);
			foreach (NetworkPlayerWrapper wrapper in targets)
			{
				nView.RPC(rpcName, wrapper.np, args);
			}
		}
	}
	
	public static void RPC(NetworkView nView, string rpcName, RPCMode mode, params object[] args)
	{
		if (NetworkViewID.unassigned != nView.viewID)
		{
			UpdateStatistics(rpcName, args);
			nView.RPC(rpcName, mode, args);
		}
	}

	public static void UnreliableRPC(NetworkView nView, string rpcName, NetworkPlayer target, params object[] args)
	{
		if (NetworkViewID.unassigned != nView.viewID)
		{
			UpdateStatistics(rpcName, args);
			nView.UnreliableRPC(rpcName, target, args);
		}
	}

	public static void UnreliableRPC(NetworkView nView, string rpcName, IEnumerable<NetworkPlayerWrapper> targets, params object[] args)
	{
		if (NetworkViewID.unassigned != nView.viewID)
		{
			UpdateStatistics(rpcName, args);
			foreach (NetworkPlayerWrapper wrapper in targets)
			{
				nView.UnreliableRPC(rpcName, wrapper.np, args);
			}
		}
	}
	
	public static void UnreliableRPC(NetworkView nView, string rpcName, RPCMode mode, params object[] args)
	{
		if (NetworkViewID.unassigned != nView.viewID)
		{
			UpdateStatistics(rpcName, args);
			nView.UnreliableRPC(rpcName, mode, args);
		}
	}

	void Start()
	{
		// Until Start runs, s_CollectStatistics is false, so wrapper calls made earlier are sent
		// but not counted.
		s_CollectStatistics = m_CollectStatistics;
		s_PacketOverhead = m_PacketOverhead;
		s_DataPerRPC = new Dictionary<string, PacketStat>();
		s_TotalStats = new PacketStat();
		m_DisplayStats = new DisplayStats();
		m_IndividualRPCStats = new List<DisplayStats>();
		m_DisplayStatsComparer = new DisplayStatsComparer();

		m_StartTime = Time.time;
		m_ResetTime = Time.time;

		m_NeedDisplaySort = false;

		StartCoroutine("ResetStatistics");
		StartCoroutine("AggregateStats");
	}

	System.Collections.IEnumerator ResetStatistics()
	{
		while (true)
		{
			// The first pass runs at once from Start, so the first period begins at start time;
			// setting the sort flag makes the next aggregation pass re-sort the rows.
			m_ResetTime = Time.time;
			foreach (PacketStat stat in s_DataPerRPC.Values)
			{
				stat.Reset();
			}
			s_TotalStats.Reset();
			m_NeedDisplaySort = true;
			yield return new WaitForSeconds(c_StatCollectPeriod);
		}
	}

	System.Collections.IEnumerator AggregateStats()
	{
		while (true)
		{
			float timeElapsed = Time.time - m_StartTime;
			float timeElapsedSinceReset = Time.time - m_ResetTime;
			m_DisplayStats.UpdateStats(s_TotalStats, timeElapsed, timeElapsedSinceReset);

			foreach (KeyValuePair<string, PacketStat> pair in s_DataPerRPC)
			{
				DisplayStats match = null;
				foreach (DisplayStats stats in m_IndividualRPCStats)
				{
					if (stats.name == pair.Key)
					{
						match = stats;
						break;
					}
				}
				
				// Didn't find a match, create new entry (only if stat is nonzero)
				if (match == null)
				{
					// An RPC name with no bytes in either the current or the previous period gets
					// no row.
					if (pair.Value.m_BytesSentInst == 0 && pair.Value.m_BytesSentLast == 0)
					{
						continue;
					}
					
					match = new DisplayStats();
					match.name = pair.Key;
					m_IndividualRPCStats.Add(match);
				}

				match.UpdateStats(pair.Value, timeElapsed, timeElapsedSinceReset);

				// Remove from our list if we are done (both stats are zero
				if (match.m_PacketsPerSecondInst == 0f && match.m_PacketsPerSecondLast == 0f)
				{
					m_IndividualRPCStats.Remove(match);
				}
			}

			// Rows are sorted only once per reset period; rows added in between stay at the end of
			// the list until the next sort.
			if (m_NeedDisplaySort)
			{
				m_IndividualRPCStats.Sort(m_DisplayStatsComparer);
				m_NeedDisplaySort = false;
			}
			
			yield return new WaitForSeconds(1f);
        }
	}
	
	protected static void UpdateStatistics(string rpcName, params object[] args)
	{
		if (!s_CollectStatistics)
		{
			return;
		}

		// This stream only measures the serialized size and is never sent.
		BitStream data = new BitStream(null, 0, 0, true, false);
		data.WriteString(rpcName);
		foreach (object arg in args)
		{
			data.WriteObject(arg);		// Make it possible to handle arrays and more
		}

		// For example, an overhead of 10 and 25 serialized bytes records 35 bytes for this call.
		int dataLength = s_PacketOverhead;
		if (data._data != null)
		{
			dataLength += data._data.Length;
		}

		// For individual RPCs
		PacketStat RPCstat;
		if (!s_DataPerRPC.TryGetValue(rpcName, out RPCstat))
		{
			RPCstat = new PacketStat();
			s_DataPerRPC.Add(rpcName, RPCstat);
		}
		RPCstat.RecordStat(rpcName, dataLength);

		// Update total amount of packets
		s_TotalStats.RecordStat(rpcName, dataLength);
	}

	[System.Serializable]
	protected class DisplayStats
	{
		public float m_BytesPerSecondInst = 0f;
		public float m_BytesPerSecondLast = 0f;
		public float m_PacketsPerSecondInst = 0f;
		public float m_PacketsPerSecondLast = 0f;
		public float m_BytesPerPacketInst = 0f;
		public float m_BytesPerPacketLast = 0f;
		public float m_TrafficPercentInst = 0f;
		public float m_TrafficPercentLast = 0f;
		public string name = string.Empty;
		
		public void UpdateStats(PacketStat stats, float timeElapsed, float timeElapsedSinceReset)
		{
			// Current-period rates divide by the real time since the reset, and the guard gives 0
			// right after a reset: 500 bytes sent 4 seconds after a reset gives 125 bytes per
			// second. Previous-period rates divide by the fixed 10-second period.
			m_BytesPerSecondInst = timeElapsedSinceReset > float.Epsilon ? stats.m_BytesSentInst / timeElapsedSinceReset : 0f;
			m_BytesPerSecondLast = stats.m_BytesSentLast / c_StatCollectPeriod;
			m_PacketsPerSecondInst = timeElapsedSinceReset > float.Epsilon ? stats.m_NumSentInst / timeElapsedSinceReset : 0f;
			m_PacketsPerSecondLast = stats.m_NumSentLast / c_StatCollectPeriod;
			m_BytesPerPacketInst = stats.m_NumSentInst > 0 ? (float)stats.m_BytesSentInst / (float)stats.m_NumSentInst : 0f;
			m_BytesPerPacketLast = stats.m_NumSentLast > 0 ? (float)stats.m_BytesSentLast / (float)stats.m_NumSentLast: 0f;
			// Shares are taken against s_TotalStats, so the totals row always shows 100 once any
			// bytes are counted.
			m_TrafficPercentInst = s_TotalStats.m_BytesSentInst > 0 ? (float)(stats.m_BytesSentInst * 100) / (float)s_TotalStats.m_BytesSentInst : 0f;
			m_TrafficPercentLast = s_TotalStats.m_BytesSentLast > 0 ? (float)(stats.m_BytesSentLast * 100) / (float)s_TotalStats.m_BytesSentLast: 0f;
		}
	}
	
	protected class DisplayStatsComparer : IComparer<DisplayStats>
	{
		/// <summary>
		/// Sorts in descending order of previous-period traffic share, so the heaviest RPC comes
		/// first.
		/// </summary>
		public int Compare(DisplayStats a, DisplayStats b)
		{
			if (a.m_TrafficPercentLast > b.m_TrafficPercentLast)
			{
				return -1;
			}
			else if (a.m_TrafficPercentLast < b.m_TrafficPercentLast)
			{
				return 1;
			}
			return 0;
		}
	}
	
	protected class PacketStat
	{
		public int m_BytesSentTotal = 0;	// Total amount of data transferred
		public int m_BytesSentInst = 0;		// Amount of data transferred after last reset
		public int m_BytesSentLast = 0;		// Amount of data transferred between 2 reset
		public int m_NumSentTotal = 0;		// Total amount of packets sent
		public int m_NumSentInst = 0;		// Amount of packets sent since last reset
		public int m_NumSentLast = 0;		// Amount of packets sent between 2 resets
		
		/// <summary>
		/// Only the running totals and current-period counters grow here; the previous-period
		/// values change only in Reset.
		/// </summary>
		public void RecordStat(string rpcName, int dataLength)
		{
			m_BytesSentTotal += dataLength;
			m_BytesSentInst += dataLength;
			++m_NumSentTotal;
			++m_NumSentInst;
		}

		/// <summary>
		/// The current period is copied into the previous-period fields before being cleared, so
		/// these fields always hold the last complete 10-second period.
		/// </summary>
		public void Reset()
		{
			m_BytesSentLast = m_BytesSentInst;
			m_NumSentLast = m_NumSentInst;
			m_BytesSentInst = 0;
			m_NumSentInst = 0;
		}
	}
}
