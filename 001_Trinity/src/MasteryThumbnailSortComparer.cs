/*
 * Orders PanelLord.MasterySortInfo entries by descending MasteryXP for a non-generic sort. Entries
 * with equal XP compare as equal.
 */
using System.Collections;

public class MasteryThumbnailSortComparer : IComparer
{
	public int Compare(object x, object y)
	{
		PanelLord.MasterySortInfo masterySortInfo = (PanelLord.MasterySortInfo)x;
		PanelLord.MasterySortInfo masterySortInfo2 = (PanelLord.MasterySortInfo)y;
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
