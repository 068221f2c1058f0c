using System.Collections;
using System.Collections.Generic;
using UnityEngine;


// IComparer for ArrayLists containing PlayerNodes that we
// will Sort to create the scoreboard during 
// the gameover screen
public class SortComparerPlayerNodeByKDRatio : IComparer
{	
	/// <summary>
	/// Highest KdRatio first. Equal ratios return 0, with no further tie-break.
	/// </summary>
	public int Compare( object x, object y )
	{
		PlayerNode AA = (PlayerNode)x;
		PlayerNode BB = (PlayerNode)y;
        
        if (AA.Metrics.Totals.KdRatio > BB.Metrics.Totals.KdRatio)
        {
            return -1;
        }
        if (AA.Metrics.Totals.KdRatio < BB.Metrics.Totals.KdRatio)
        {
            return 1;
        }
  
		return 0;
	}
}
