using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StatsTableMultiplayer : StatsTable
{
	public SpriteText m_GameDataText;

    /// <summary>
    /// Unserializes a collection of player stats nodes tied to a specific game result into an arraylist
    /// </summary>
    public static ArrayList UnSerializePlayers(string PlayerStatsString)
    {
        // Stays 0 if no listener answers. Only an entry whose ID is 0 is then marked as the local
        // player.
        long LocalPlayerID = 0;

        Messenger<long>.BroadcastToAllListeners("EndAPI:GetLocalAccountID", ref LocalPlayerID);

        ArrayList PlayerStats = new ArrayList();

        // The input is a JSON array of strings, each holding one player's serialized stats.
        string[] Strings = JsonWrapper.Deserialize<string[]>(PlayerStatsString);


        foreach (string StatsStr in Strings)
        {
            PlayerNode Node = new PlayerNode();
            Node.UnSerializeStats(StatsStr);

            if (Node.Metrics.EndAccountID == LocalPlayerID)
            {
                Node.m_IsMe = true;
            }

            // A negative account ID marks a bot.
            if (Node.Metrics.EndAccountID < 0)
            {
                Node.m_IsBot = true;
            }

            PlayerStats.Add(Node);
        }
        return PlayerStats;
    }


	
    /// <summary>
    /// This function sorts the player stats for the current game mode, instantiates a template prefab with a
    /// stat row component for each player, and uses this component to update its display with that player's data.
    /// </summary>
    /// <param name="PlayerStats">The ArrayList of player stats</param>
    /// <param name="Gamedata">The game stats string</param>
    public override void CreateRows(ArrayList PlayerStats, string Gamedata)
	{
        // Create the stats table rows:
        UIListItem container = null;
        UITableRow row = null;
        
        if (null != m_GameDataText && Gamedata != null)
        {
            m_GameDataText.Text = Gamedata;
        }

        if ((null != m_RowsScrollList) && (null != m_DataRowTemplatePrefab))
        {
            GameMode.GameModeEnum gameMode = GameMode.GameModeEnum.DOTA;
            Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref gameMode);


            IComparer PlayerSort = null;

            // Team modes group players by team and then score. Every other mode ranks by player
            // kills.
            switch (gameMode)
            {
                case GameMode.GameModeEnum.DOTA:
                case GameMode.GameModeEnum.Capture:
                case GameMode.GameModeEnum.ARAM:
                    PlayerSort = new SortComparerPlayerNodeByTeamThenScore();
                    break;
                default:
                    PlayerSort = new SortComparerPlayerNodeByKillsPlayer();
                    break;
            }
            // Sorts the caller's list in place. ArrayList.Sort is not stable, so fully tied
            // players may swap order.
            PlayerStats.Sort(PlayerSort);

			foreach(PlayerNode playerNode in PlayerStats)
			{
				container = (UIListItem)m_RowsScrollList.CreateItem(m_DataRowTemplatePrefab);
				row = container.GetComponent<UITableRow>();

				if (null != row)
				{
                    row.SetData(playerNode, gameMode);
				}
				else
				{
					Debug.LogError("Missing UITableRow component in stats template prefab.");
				}
            }
		}
	}

	public override void DestroyRows()
	{
		base.DestroyRows();
	}
}
