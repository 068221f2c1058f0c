using System.Collections;
using System.Collections.Generic;
using UnityEngine;


// IComparer for ArrayLists containing PlayerNodes that we
// will Sort to create the scoreboard during 
// the gameover screen
public class SortComparerPlayerNodeByATOMS : IComparer
{	
	/// <summary>
	/// Most atoms collected first. Ties compare equal, with no further tie-break.
	/// </summary>
	public int Compare( object x, object y )
	{
		PlayerNode AA = (PlayerNode)x;
		PlayerNode BB = (PlayerNode)y;
        
        if (AA.Metrics.Totals.AtomCollected > BB.Metrics.Totals.AtomCollected)
        {
            return -1;
        }
        if (AA.Metrics.Totals.AtomCollected < BB.Metrics.Totals.AtomCollected)
        {
            return 1;
        }
  
		return 0;
	}
}
