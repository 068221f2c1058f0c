/*
 * Groups PlayerNodes by team, with the lower integer team value first. Inside a team, it orders by
 * player kills from most to fewest, then player deaths from fewest to most. Score is never
 * consulted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


// IComparer for ArrayLists containing PlayerNodes that we
// will Sort to create the scoreboard during 
// the gameover screen
public class SortComparerPlayerNodeByTeamThenKills : IComparer
{	
	public int Compare( object x, object y )
	{
		PlayerNode AA = (PlayerNode)x;
		PlayerNode BB = (PlayerNode)y;
        
        // Sort by team:
        if ((int)AA.Metrics.Team < (int)BB.Metrics.Team)
        {
            return -1;
        }
        if ((int)AA.Metrics.Team > (int)BB.Metrics.Team)
        {
            return 1;
        }

        // Only reached when both nodes are on the same team. A node on team 0 therefore always
        // comes before one on team 1, whatever their kills.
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
  
        // Fewer deaths wins after equal kills. If kills and deaths are both equal, 0 is returned
        // and the order is left to the sort.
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
