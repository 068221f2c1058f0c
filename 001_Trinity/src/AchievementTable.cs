using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scroll list of the achievements a player unlocked in the match, one template row (an AchievementThumbnail) each.
/// The current ship's own achievements come first, then the rest, each group in option order.
/// </summary>
public class AchievementTable : StatsTable
{
	public void CreateRows(Dictionary<string, MetricsManager.UnlockedAchievement> Achievements, int ShipOptionID)
	{
		// A missing list, scroll list or row template adds no rows at all; nothing is logged.
		if (null == Achievements || null == m_RowsScrollList || null == m_DataRowTemplatePrefab)
		{
			return;
		}

		List<MetricsManager.UnlockedAchievement> sorted = new List<MetricsManager.UnlockedAchievement>(Achievements.Values);
		sorted.Sort((a, b) =>
		{
			bool aShip = IsShipAchievement(a.OptionID, ShipOptionID);
			bool bShip = IsShipAchievement(b.OptionID, ShipOptionID);
			// Rows whose option belongs to the given ship sort first. Within each group, rows go
			// in ascending OptionID order.
			return (aShip != bShip) ? (aShip ? -1 : 1) : a.OptionID.CompareTo(b.OptionID);
		});

		foreach (MetricsManager.UnlockedAchievement unlocked in sorted)
		{
			UIListItem container = (UIListItem)m_RowsScrollList.CreateItem(m_DataRowTemplatePrefab);
			AchievementThumbnail thumbnail = (null != container) ? container.GetComponent<AchievementThumbnail>() : null;
			if (null == thumbnail)
			{
				Debug.LogError("Missing AchievementThumbnail component in achievement template prefab.");
				continue;
			}
			thumbnail.SetFromOption(unlocked.OptionID);
			if (null != thumbnail.textUnlockCount)
			{
				// A count of 1 shows no badge. A count of 3 shows "x3".
				thumbnail.textUnlockCount.Text = (unlocked.Count > 1) ? ("x" + unlocked.Count) : string.Empty;
			}
		}
	}

	public float GetScrollListPosition()
	{
		return (null != m_RowsScrollList) ? m_RowsScrollList.ScrollPosition : 0.0f;
	}

	public void ScrollListToPosition(float Position)
	{
		if (null != m_RowsScrollList)
		{
			m_RowsScrollList.ScrollPosition = Position;
		}
	}

	static bool IsShipAchievement(int OptionID, int ShipOptionID)
	{
		QuavaVoAPIModels.Option option;
		// An option that cannot be looked up counts as not belonging to the ship, so it sorts into
		// the second group.
		return QuavaVoAPIUtilities.GetOption(OptionID, out option) && null != option && option.ParentOptionID == ShipOptionID;
	}
}
