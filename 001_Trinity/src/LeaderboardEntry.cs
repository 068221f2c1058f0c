using UnityEngine;

/// <summary>
/// One row of the dragon leaderboard list: the leader's rank, handle and rating.
/// </summary>
public class LeaderboardEntry : MonoBehaviour
{
	public SpriteText m_Rank;
	public SpriteText m_Handle;
	public SpriteText m_Rating;

	public void SetFromLeader(QuavaVoAPIModels.Leader Leader)
	{
		if (null == Leader)
		{
			return;
		}
		if (null != m_Rank)
		{
			m_Rank.Text = Leader.Rank.ToString();
		}
		if (null != m_Handle)
		{
			m_Handle.Text = string.IsNullOrEmpty(Leader.Handle) ? string.Empty : Leader.Handle;
		}
		if (null != m_Rating)
		{
			m_Rating.Text = Leader.Rating.ToString();
		}
	}
}
