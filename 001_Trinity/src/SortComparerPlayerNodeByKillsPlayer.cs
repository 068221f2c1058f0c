/*
 * Orders PlayerNodes for a scoreboard. It sorts by player kills from most to fewest, then by
 * player deaths from fewest to most, then by score from highest to lowest. Nodes equal on all
 * three compare as 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


// IComparer for ArrayLists containing PlayerNodes that we
// will Sort to create the scoreboard during 
// the gameover screen
public class SortComparerPlayerNodeByKillsPlayer : IComparer
{	
	/// <summary>
	/// A negative result puts x first. Both arguments must be PlayerNode, or the casts throw.
	/// </summary>
	public int Compare( object x, object y )
	{
		PlayerNode AA = (PlayerNode)x;
		PlayerNode BB = (PlayerNode)y;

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
  
        // Deaths compare the other way round. With both nodes on 5 kills, one with 2 deaths
        // returns -1 against one with 4, so it is listed first.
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
  
        // Score only breaks ties left after both kills and deaths are equal.
        if (AA.Metrics.Score > BB.Metrics.Score)
        {
            return -1;
        }
        if (AA.Metrics.Score < BB.Metrics.Score)
        {
            return 1;
        }

        return 0;
	}
}
