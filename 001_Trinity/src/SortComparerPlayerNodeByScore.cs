/*
 * Orders PlayerNodes by score from highest to lowest, then player kills from most to fewest, then
 * player deaths from fewest to most. An optional leaver cutoff first moves players whose
 * DisconnectTime is after the cutoff behind those whose time is at or before it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


// IComparer for ArrayLists containing PlayerNodes that we
// will Sort to create the scoreboard during 
// the gameover screen
public class SortComparerPlayerNodeByScore : IComparer
{
    private float _leaverTime = -1f; // players that left early should always be sorted after those who stayed

    /// <summary>
    /// A leaverTime of -1 or lower turns the leaver rule off. It replaces the field's -1 default.
    /// </summary>
    public SortComparerPlayerNodeByScore(float leaverTime)
    {
        _leaverTime = leaverTime;
    }
    		
	public int Compare( object x, object y )
	{
		PlayerNode AA = (PlayerNode)x;
		PlayerNode BB = (PlayerNode)y;

        // Example: with a cutoff of 100, A disconnected at 150 and B at 80, so A returns 1 and
        // sorts after B, whatever their scores. If both times fall on the same side of the cutoff,
        // neither rule fires and score decides.
        if (_leaverTime > -1f && AA.Metrics.DisconnectTime > _leaverTime && BB.Metrics.DisconnectTime <= _leaverTime)
        {
            return 1;
        }

        if (_leaverTime > -1f && BB.Metrics.DisconnectTime > _leaverTime && AA.Metrics.DisconnectTime <= _leaverTime)
        {
            return -1;
        }

        if (AA.Metrics.Score > BB.Metrics.Score)
        {
            return -1;
        }
        if (AA.Metrics.Score < BB.Metrics.Score)
        {
            return 1;
        }

        // Kills only matter when the scores are exactly equal.
        if (AA.Metrics.Totals.GetKills(Stats.OpponentType.Player) >
            BB.Metrics.Totals.GetKills(Stats.OpponentType.Player))
        {
            return -1;
        }
        if (AA.Metrics.Totals.GetKills(Stats.OpponentType.Player) <
            BB.Metrics.Totals.GetKills(Stats.OpponentType.Player))
        {
            return 1;
        }
  
        if (AA.Metrics.Totals.GetDeaths(Stats.OpponentType.Player) <
            BB.Metrics.Totals.GetDeaths(Stats.OpponentType.Player))
        {
            return -1;
        }
        if (AA.Metrics.Totals.GetDeaths(Stats.OpponentType.Player) >
            BB.Metrics.Totals.GetDeaths(Stats.OpponentType.Player))
        {
            return 1;
        }

        return 0;
	}
}
