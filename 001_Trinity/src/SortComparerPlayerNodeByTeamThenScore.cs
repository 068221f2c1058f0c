/*
 * Orders PlayerNode objects for a non-generic sort. Teams come first in ascending team number.
 * Within a team, nodes are ordered by descending score, then by descending kills against players,
 * then by ascending deaths against players. Nodes that tie on all four compare as 0.
 */
using UnityEngine;
using System.Collections;

public class SortComparerPlayerNodeByTeamThenScore : IComparer
{
    public int Compare(System.Object x, System.Object y)
    { 
        // Compare the two
        PlayerNode nodeX = (PlayerNode)x;
        PlayerNode nodeY = (PlayerNode)y;
        
        // Sort by team first
        if (nodeX.Metrics.Team < nodeY.Metrics.Team)
        {
            return -1;   
        }
        else if (nodeX.Metrics.Team > nodeY.Metrics.Team)
        {
            return 1;    
        }
        
        // Score
        if (nodeX.Metrics.Score > nodeY.Metrics.Score)
        {
            return -1;
        }
        else if (nodeX.Metrics.Score < nodeY.Metrics.Score)
        {
            return 1;   
        }
        
        // Kills
        if (nodeX.Metrics.Totals.GetKills(Stats.OpponentType.Player) > nodeY.Metrics.Totals.GetKills(Stats.OpponentType.Player))
        {
            return -1;    
        }
        else if (nodeX.Metrics.Totals.GetKills(Stats.OpponentType.Player) < nodeY.Metrics.Totals.GetKills(Stats.OpponentType.Player))
        {
            return 1;    
        }
        
        // Deaths
        if (nodeX.Metrics.Totals.GetDeaths(Stats.OpponentType.Player) < nodeY.Metrics.Totals.GetDeaths(Stats.OpponentType.Player))
        {
            return -1;
        }
        else if (nodeX.Metrics.Totals.GetDeaths(Stats.OpponentType.Player) > nodeY.Metrics.Totals.GetDeaths(Stats.OpponentType.Player))
        {
            return 1;    
        }
        
        return 0; 
    }
}
