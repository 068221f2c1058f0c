using System.Collections;
using System.Collections.Generic;
using UnityEngine;


// IComparer for ArrayLists containing PlayerNodes that we
// will Sort to create the scoreboard during 
// the gameover screen
public class SortComparerPlayerNodeByKillsAI : IComparer
{	
	/// <summary>
	/// Descending by kills against AI opponents only. Player kills play no part, and equal counts
	/// compare equal.
	/// </summary>
	public int Compare( object x, object y )
	{
		PlayerNode AA = (PlayerNode)x;
		PlayerNode BB = (PlayerNode)y;
        
        if (AA.Metrics.Totals.GetKills(Stats.OpponentType.AI) > 
            BB.Metrics.Totals.GetKills(Stats.OpponentType.AI))
        {
            return -1;
        }
        if (AA.Metrics.Totals.GetKills(Stats.OpponentType.AI) <
            BB.Metrics.Totals.GetKills(Stats.OpponentType.AI))
        {
            return 1;
        }
  
		return 0;
	}
}
