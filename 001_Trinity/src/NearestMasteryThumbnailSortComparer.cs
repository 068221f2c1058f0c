/*
 * Orders mastery entries so the one closest to its next level comes first. Entries with a next
 * threshold precede those whose MasteryNextXP is 0, and entries with some XP precede untouched
 * ones. After that, smaller remaining XP wins, and equal remaining XP falls back to higher
 * MasteryXP first.
 */
using System.Collections;

public class NearestMasteryThumbnailSortComparer : IComparer
{
	public int Compare(object x, object y)
	{
		PanelLord.MasterySortInfo masterySortInfo = (PanelLord.MasterySortInfo)x;
		PanelLord.MasterySortInfo masterySortInfo2 = (PanelLord.MasterySortInfo)y;
		if (masterySortInfo.MasteryNextXP == 0 && masterySortInfo2.MasteryNextXP > 0)
		{
			return 1;
		}
		if (masterySortInfo2.MasteryNextXP == 0 && masterySortInfo.MasteryNextXP > 0)
		{
			return -1;
		}
		if (masterySortInfo.MasteryXP == 0 && masterySortInfo2.MasteryXP > 0)
		{
			return 1;
		}
		if (masterySortInfo2.MasteryXP == 0 && masterySortInfo.MasteryXP > 0)
		{
			return -1;
		}
		// Remaining XP to the next threshold; for example NextXP 500 and XP 350 gives 150. A zero
		// threshold yields 0, and by this point either both entries have one or neither does.
		int xpNeeded = ((masterySortInfo.MasteryNextXP > 0) ? (masterySortInfo.MasteryNextXP - masterySortInfo.MasteryXP) : 0);
		int xpNeeded2 = ((masterySortInfo2.MasteryNextXP > 0) ? (masterySortInfo2.MasteryNextXP - masterySortInfo2.MasteryXP) : 0);
		if (xpNeeded > xpNeeded2)
		{
			return 1;
		}
		if (xpNeeded2 > xpNeeded)
		{
			return -1;
		}
		if (masterySortInfo.MasteryXP < masterySortInfo2.MasteryXP)
		{
			return 1;
		}
		if (masterySortInfo2.MasteryXP < masterySortInfo.MasteryXP)
		{
			return -1;
		}
		return 0;
	}
}
