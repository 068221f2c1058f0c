/*
 * Sorts the "ship" options into offense, defense and support pools of option IDs, using the role
 * in each dragon's shop detail. A getter picks a random ID from a pool and turns it into a ship
 * index through a broadcast. The pools are static and are filled once, by Init, on the first call
 * to any getter.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RandomComboSelector
{
	private static List<int> m_OffenseDragons = new List<int>();

	private static List<int> m_DefenseDragons = new List<int>();

	private static List<int> m_SupportDragons = new List<int>();

	private static List<int> m_AllDragons;

	/// <summary>
	/// Guards Init so the pools are filled once per run; later calls return immediately.
	/// </summary>
	private static bool m_hasBeenInitialized = false;

	private static Dictionary<string, int> md;

	public static void Init()
	{
		if (m_hasBeenInitialized)
		{
			return;
		}
		string TargetKey = "ship";
		Dictionary<int, QuavaVoAPIModels.Option> Options = null;
		// Options is filled by whichever listener answers this message.
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref TargetKey, ref Options);
		foreach (QuavaVoAPIModels.Option value in Options.Values)
		{
			QuavaVoAPIModels.DragonShopDetail DragonDetail = null;
			Messenger<int, QuavaVoAPIModels.DragonShopDetail>.BroadcastToAllListeners("EndAPI:GetDragonShopDetail", ref value.OptionID, ref DragonDetail);
			if (DragonDetail == null)
			{
				continue;
			}
			// Roles are compared in lowercase. Only options with AutoSet join a pool, and roles
			// not listed fall into offense.
			switch (DragonDetail.Role.ToLower())
			{
			case "fighter":
			case "brawler":
			case "offense/assassin":
			case "striker":
			case "ranged striker":
			case "attacker":
				if (value.AutoSet)
				{
					m_OffenseDragons.Add(value.OptionID);
				}
				break;
			case "support":
			case "striker support":
			case "support striker":
			case "fighter, support":
			case "carry":
				if (value.AutoSet)
				{
					m_SupportDragons.Add(value.OptionID);
				}
				break;
			case "defensive guardian":
			case "defender":
			case "fighter, defender":
			case "crowd control":
				if (value.AutoSet)
				{
					m_DefenseDragons.Add(value.OptionID);
				}
				break;
			default:
				if (value.AutoSet)
				{
					m_OffenseDragons.Add(value.OptionID);
				}
				break;
			}
		}
		m_AllDragons = new List<int>();
		// Combined pool for GetAnyDragonIndex. Each option joins at most one role pool, so it
		// appears here at most once.
		m_AllDragons.AddRange(m_DefenseDragons);
		m_AllDragons.AddRange(m_OffenseDragons);
		m_AllDragons.AddRange(m_SupportDragons);
		m_hasBeenInitialized = true;
	}

	public static int GetOffenseDragonIndex()
	{
		Init();
		// Random.Range with ints excludes the upper bound, so a pool of 3 yields positions 0 to 2.
		// An empty pool sends ID 0 instead, and Index stays -1 if no listener answers.
		int inBytes = (m_OffenseDragons.Count > 0) ? m_OffenseDragons[Random.Range(0, m_OffenseDragons.Count)] : 0;
		int Index = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref inBytes, ref Index);
		return Index;
	}

	public static int GetDefenseDragonIndex()
	{
		Init();
		int inBytes = (m_DefenseDragons.Count > 0) ? m_DefenseDragons[Random.Range(0, m_DefenseDragons.Count)] : 0;
		int Index = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref inBytes, ref Index);
		return Index;
	}

	public static int GetSupportDragonIndex()
	{
		Init();
		int inBytes = (m_SupportDragons.Count > 0) ? m_SupportDragons[Random.Range(0, m_SupportDragons.Count)] : 0;
		int Index = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref inBytes, ref Index);
		return Index;
	}

	public static int GetAnyDragonIndex()
	{
		Init();
		int inBytes = (m_AllDragons.Count > 0) ? m_AllDragons[Random.Range(0, m_AllDragons.Count)] : 0;
		int Index = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref inBytes, ref Index);
		return Index;
	}
}
