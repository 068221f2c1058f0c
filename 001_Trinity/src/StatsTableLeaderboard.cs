/*
 * Fills a leaderboard table from XML. DownloadLeaderboard gets the current game mode and
 * broadcasts "RefreshLeaderboard". The reply comes back as a "LeaderboardRefreshed" message.
 * OnReceiveResults parses that reply into PlayerInfo records, then adds up to eight rows that end
 * at the local player's entry. Only the Survival and DOTA modes produce rows.
 */
using System;
using System.Collections.Generic;
using QuavaVo.Helper;
using UnityEngine;

public class StatsTableLeaderboard : StatsTable
{
    /// <summary>
    /// One parsed leaderboard entry. Survival fills kills, deaths and scrap; the DOTA path fills
    /// kills, highKills, scrap and highScrap. Fields that are not read keep their 0 default.
    /// </summary>
    private class PlayerInfo
    {
        public string handle;
        public int kills = 0;
        public int deaths = 0;
        public int scrap = 0;
        public int highScrap = 0;
        public int highKills = 0;
        public int rank = 0;
        public string endAccountID;
        public bool founder = false;

        /// <summary>
        /// Both layouts give six columns. Survival gives rank, handle, kills, deaths, kill ratio
        /// and scrap. Any other mode gives rank, handle, kills, highKills, scrap and highScrap.
        /// Founders have "F:" put before the handle.
        /// </summary>
        public string[] CreateRow(GameMode.GameModeEnum GameType)
        {
            if (GameType == GameMode.GameModeEnum.Survival)
            {
                // The ratio has one decimal, so 7 kills over 2 deaths shows "3.5". With 0 deaths,
                // the kill count is shown instead, which avoids dividing by zero.
                return new string[]
                {
                    rank.ToString(),
                    founder ? string.Format("F:{0}", handle) : handle,
                    kills.ToString(),
                    deaths.ToString(),
                    (deaths > 0) ? string.Format("{0:0.0}", ((float)kills / (float)deaths)) : kills.ToString(),
                    scrap.ToString()
                };
            }
            else
            {
                return new string[]
                {
                    rank.ToString(),
                    founder ? string.Format("F:{0}", handle) : handle,
                    kills.ToString(),
                    highKills.ToString(),
                    scrap.ToString(),
                    highScrap.ToString()
                };
            }
        }
    }

    public void OnEnable()
    {
        Messenger<string, GameMode.GameModeEnum>.AddListener(gameObject, "LeaderboardRefreshed", OnReceiveResults);
    }

    public void OnDisable()
    {
        Messenger<string, GameMode.GameModeEnum>.RemoveListener(gameObject, "LeaderboardRefreshed", OnReceiveResults);
    }

    public void DownloadLeaderboard()
    {
        // DOTA is the fallback if no listener sets the mode.
        GameMode.GameModeEnum gameType = GameMode.GameModeEnum.DOTA;
        Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref gameType);

        Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("RefreshLeaderboard", ref gameType);
        
    }
    public void OnReceiveResults(ref string XMLData, ref GameMode.GameModeEnum Type)
    {
        // The Type argument is not used. The mode is asked for again, so parsing follows the mode
        // that is current when the reply arrives.
        GameMode.GameModeEnum gameType = GameMode.GameModeEnum.DOTA;
        Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref gameType);
        List<PlayerInfo> Infos = new List<PlayerInfo>();

        XMLParser parser = new XMLParser();
        XMLNode Node = parser.Parse(XMLData);

        if (Node != null)
        {
            XMLNodeList List = null;

            switch (gameType)
            {
                case GameMode.GameModeEnum.Survival:
                    List = Node.GetNodeList("SurvivalModel>0>Leaders>0>Arcade1_TopKillRanked");
                    break;
                case GameMode.GameModeEnum.DOTA:
                    List = Node.GetNodeList("DotaModel>0>Leaders>0>DotaStatRanked");
                    break;
                // Any other mode logs an error and leaves List null, so Infos stays empty and no
                // rows are created.
                default:
                    Utilities.LogDateError("Unsupported leaderboard type:" + gameType);
                    break;
            }
            

            if (List != null)
            {
                for (int i = 0; i < List.Count; ++i)
                {
                    XMLNode Parent = (XMLNode)List[i];
                    // Only Survival and DOTA can set List, so the else branch below only ever
                    // handles DOTA.
                    if (gameType == GameMode.GameModeEnum.Survival)
                    {
                        // Convert.ToInt32 throws on text that is not an integer, which ends the
                        // whole handler before any row is made. founder is true when founderSince
                        // has any text.
                        Infos.Add(new PlayerInfo()
                        {
                            kills = Convert.ToInt32(
                                Parent.GetValue("killsPlayer>0>_text")),
                            deaths = Convert.ToInt32(
                                Parent.GetValue("deathsPlayer>0>_text")),
                            scrap = Convert.ToInt32(
                                Parent.GetValue("scrapCollected>0>_text")),
                            rank = Convert.ToInt32(
                                Parent.GetValue("rank>0>_text")),
                            endAccountID = Parent.GetValue("endAccountID>0>_text"),
                            handle = Parent.GetValue("handle>0>_text"),
                            founder = Parent.GetValue("founderSince>0>_text").Length>0
                        });
                    }
                    else // Dota
                    {
                        // DOTA entries read the AI kill counters into kills and highKills. deaths
                        // stays 0.
                        Infos.Add(new PlayerInfo()
                        {
                            kills = Convert.ToInt32(
                                Parent.GetValue("killsAI>0>_text")),
                            highKills = Convert.ToInt32(
                                Parent.GetValue("highestKillsAI>0>_text")),
                            highScrap = Convert.ToInt32(
                                Parent.GetValue("highestScrapCollected>0>_text")),
                            scrap = Convert.ToInt32(
                                Parent.GetValue("scrapCollected>0>_text")),
                            rank = Convert.ToInt32(
                                Parent.GetValue("rank>0>_text")),
                            endAccountID = Parent.GetValue("endAccountID>0>_text"),
                            handle = Parent.GetValue("handle>0>_text"),
                            founder = Parent.GetValue("founderSince>0>_text").Length > 0
                        });
                    }
                }
            }
        }

        // Create the stats table rows:
        UIListItem container = null;
        UITableRow row = null;

        if ((null != m_RowsScrollList) && (null != m_DataRowTemplatePrefab))
        {
            // Only accountID is used from the login info. It is compared as a string against each
            // entry's endAccountID.
            long accountID = 0;
            string username = string.Empty;
            string token = string.Empty;
            Messenger<long, string, string>.BroadcastToAllListeners(MsgKeys.GetLoginInfo, ref accountID, ref username, ref token);
            
            // Stays -1 if the local player is not in the list.
            int playerRank = -1;
            for (int i = 0; i < Infos.Count; ++i)
            {
                if (Infos[i].endAccountID == accountID.ToString())
                {
                    playerRank = i;
                    break;
                }
            }

            int numRows = 8;
            // The window of eight rows ends at the player's entry. An index of 12 gives firstRow 5
            // and shows rows 5 to 12. An index of 3, or -1 when the player is not found, clamps to
            // 0 and shows the top eight.
            int firstRow = Mathf.Max(0, playerRank - (numRows - 1));

            // Stops early when fewer entries remain, so a list of 5 entries gives 5 rows.
            for (int i = 0; i < numRows && (i + firstRow) < Infos.Count; ++i)
            {
                container = (UIListItem)m_RowsScrollList.CreateItem(m_DataRowTemplatePrefab);
                row = container.GetComponent<UITableRow>();

                if (null != row)
                {
                    row.SetData(Infos[i+firstRow].CreateRow(gameType));
                }
                else
                {
                    // The list item has already been created at this point, so it stays in the
                    // list with no data.
                    Debug.LogError("Missing UITableRow component in stats template prefab.");
                }
            }
        }
    }
}
