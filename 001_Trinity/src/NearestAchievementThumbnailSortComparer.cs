/*
 * Orders achievements so locked ones come before unlocked ones. Within the same lock state,
 * non-repeatable ones come before repeatable ones. Every remaining tie returns 0, which leaves
 * those entries in the order the sort gives them.
 */
using System.Collections;
using QuavaVoAPIModels;

public class NearestAchievementThumbnailSortComparer : IComparer
{
	public int Compare(object x, object y)
	{
		QuavaVoAPIModels.Achievement achievement = (QuavaVoAPIModels.Achievement)x;
		QuavaVoAPIModels.Achievement achievement2 = (QuavaVoAPIModels.Achievement)y;
		if (achievement.IsUnlocked && !achievement2.IsUnlocked)
		{
			return 1;
		}
		if (achievement2.IsUnlocked && !achievement.IsUnlocked)
		{
			return -1;
		}
		if (achievement.IsRepeatable && !achievement2.IsRepeatable)
		{
			return 1;
		}
		if (achievement2.IsRepeatable && !achievement.IsRepeatable)
		{
			return -1;
		}
		return 0;
	}
}
