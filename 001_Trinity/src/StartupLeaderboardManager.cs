/*
 * Shows a startup leaderboard panel for one game mode. A show or hide message either dismisses the
 * panel or, on the first show, broadcasts a refresh request and waits. The LeaderboardRefreshed
 * reply is parsed from XML into ranked entries, the local player is found through GetLoginInfo,
 * and a window of rows is filled, with the player's row in its own colour. The flags m_Loaded,
 * m_WaitingData, m_Showing and m_DismissOnReceive link the two handlers, so a hide that arrives
 * while data is pending keeps the panel away when results land.
 */
using UnityEngine;
using System.Collections.Generic;

public class StartupLeaderboardManager : MonoBehaviour
{
    /// <summary>
    /// The one mode this panel answers; show messages for other modes hide it.
    /// </summary>
    public GameMode.GameModeEnum m_Mode = GameMode.GameModeEnum.All;

    /// <summary>
    /// Rank, name and score rows are indexed together by m_Names.Length, so the three arrays must
    /// be at least that long.
    /// </summary>
    public SpriteText[] m_Ranks;
    public SpriteText[] m_Names;
    public SpriteText[] m_Score;

    public Color m_TextColorNormal;
    public Color m_TextColorSelf;

    protected class PlayerEntry
    {
        public string   Name;
        public float    Score;
        public string   ID;
        public int      Rank;
    }

    protected UIPanelBase m_Panel;

    /// <summary>
    /// Once true, later shows reuse the filled rows without fetching again.
    /// </summary>
    protected bool m_Loaded;
    protected bool m_WaitingData;
    protected bool m_Showing;
    protected bool m_DismissOnReceive;

    public void Awake()
    {
        m_Panel = GetComponent<UIPanelBase>();
    }

    public void OnEnable()
    {
        Messenger<bool, GameMode.GameModeEnum>.AddListener(gameObject, MsgKeys.UIShowStartupLeaderboard, OnUIShowStartupLeaderboard);
        Messenger<string, GameMode.GameModeEnum>.AddListener(gameObject, MsgKeys.LeaderboardRefreshed, OnReceiveResults);
    }

    public void OnDisable()
    {
        Messenger<bool, GameMode.GameModeEnum>.RemoveListener(gameObject, MsgKeys.UIShowStartupLeaderboard, OnUIShowStartupLeaderboard);
        Messenger<string, GameMode.GameModeEnum>.RemoveListener(gameObject, MsgKeys.LeaderboardRefreshed, OnReceiveResults);
    }

    public void OnUIShowStartupLeaderboard(ref bool Enabled, ref GameMode.GameModeEnum Type)
    {
        if (null == m_Panel) {
            return;
        }

        // Another mode, or a hide for this mode, takes the dismiss path.
        if (Type != m_Mode || (!Enabled && Type == m_Mode)) {
            // A fetch is outstanding, so its arrival must not bring the panel in.
            if (m_WaitingData) {
                m_DismissOnReceive = true;
            }

            if (m_Showing) {
                m_Showing = false;
                m_Panel.Dismiss();
            }
        }
        else {
            // A fresh show cancels any pending dismissal.
            m_DismissOnReceive = false;

            if (!m_Loaded) {
                // m_WaitingData makes the refresh request go out once until a reply comes.
                if (!m_WaitingData) {
                    m_WaitingData = true;
                    Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("RefreshLeaderboard", ref Type);
                }
            }
            else if (!m_Showing && !m_Names[0].IsHidden()) {
                m_Showing = true;
                m_Panel.BringIn();
            }
        }
    }

    public void OnReceiveResults(ref string XMLData, ref GameMode.GameModeEnum Type)
    {
        // Replies for other modes, or ones not asked for, are ignored.
        if (m_WaitingData && Type == m_Mode) {
            m_Loaded        = true;
            m_WaitingData   = false;

            List<PlayerEntry> Entries   = new List<PlayerEntry>();
            XMLParser Parser            = new XMLParser();

            XMLNode RootNode = Parser.Parse(XMLData);

            if (null != RootNode) {
                XMLNodeList Leaders = null;

                // Modes other than Survival and DOTA leave Leaders null, so every row is hidden.
                switch (m_Mode) {
                    case GameMode.GameModeEnum.Survival: {
                            Leaders = RootNode.GetNodeList("SurvivalModel>0>Leaders>0>Arcade1_TopKillRanked");
                            break;
                        }

                    case GameMode.GameModeEnum.DOTA: {
                            Leaders = RootNode.GetNodeList("DotaModel>0>Leaders>0>DotaStatRanked");
                            break;
                        }
                }

                if (null != Leaders) {
                    // Rank comes from list order, 1-based; Survival scores are AI kill counts and
                    // DOTA scores are wins.
                    for (int i = 0; i < Leaders.Count; ++i) {
                        XMLNode Leaderboard = (XMLNode)Leaders[i];

                        if (m_Mode == GameMode.GameModeEnum.Survival) {
                            PlayerEntry Entry = new PlayerEntry();

                            Entry.Score = System.Convert.ToInt32(Leaderboard.GetValue("highestKillsAI>0>_text"));
                            Entry.ID    = Leaderboard.GetValue("endAccountID>0>_text");
                            Entry.Rank  = i + 1;
                            Entry.Name  = Leaderboard.GetValue("handle>0>_text");

                            Entries.Add(Entry);
                        } else if (m_Mode == GameMode.GameModeEnum.DOTA) {
                            PlayerEntry Entry = new PlayerEntry();

                            Entry.Score = System.Convert.ToInt32(Leaderboard.GetValue("wins>0>_text"));
                            Entry.ID    = Leaderboard.GetValue("endAccountID>0>_text");
                            Entry.Rank  = i + 1;
                            Entry.Name  = Leaderboard.GetValue("handle>0>_text");

                            Entries.Add(Entry);
                        }
                    }
                }

                long ID = 0L;
                string DisplayName = string.Empty;
                string SecondaryID = string.Empty;

                // Listeners fill ID by reference; it stays 0 if none answers.
                Messenger<long, string, string>.BroadcastToAllListeners(MsgKeys.GetLoginInfo, ref ID, ref DisplayName, ref SecondaryID);
                
                int IndexOfMe = -1;

                for (int i = 0; i < Entries.Count; ++i) {
                    // IDs are compared as strings.
                    if (Entries[i].ID == ID.ToString()) {
                        IndexOfMe = i;
                        break;
                    }
                }

                // The window starts at the top unless the player is below it, in which case the
                // player lands on the last row. Example: 5 rows and the player at index 7 give
                // Start 3, so rows show ranks 4 to 8. A player not found gives Start 0.
                int Start = Mathf.Max(0, IndexOfMe - (m_Names.Length - 1));
                
                for (int i = Start; i - Start < m_Names.Length; i++) {
                    int Idx = i - Start;

                    // Rows past the end of the entries are hidden.
                    if (i < Entries.Count) {
                        if (Entries[i].ID == ID.ToString()) {
                            m_Names[Idx].SetColor(m_TextColorSelf);
                            m_Ranks[Idx].SetColor(m_TextColorSelf);
                            m_Score[Idx].SetColor(m_TextColorSelf);
                        }
                        else {
                            m_Names[Idx].SetColor(m_TextColorNormal);
                            m_Ranks[Idx].SetColor(m_TextColorNormal);
                            m_Score[Idx].SetColor(m_TextColorNormal);
                        }

                        m_Names[Idx].Text   = Entries[i].Name;
                        m_Score[Idx].Text   = Entries[i].Score.ToString();
                        m_Ranks[Idx].Text  = Entries[i].Rank.ToString();

                        m_Names[Idx].Hide(false);
                        m_Ranks[Idx].Hide(false);
                        m_Score[Idx].Hide(false);
                    }
                    else {
                        m_Names[Idx].Hide(true);
                        m_Ranks[Idx].Hide(true);
                        m_Score[Idx].Hide(true);
                    }
                }
            }

            // The panel comes in only when at least one entry parsed and no hide arrived during
            // the wait; the dismiss flag is cleared only in that case.
            if (Entries.Count > 0) {
                if (!m_DismissOnReceive) {
                    m_Showing = true;
                    m_Panel.BringIn();
                }

                m_DismissOnReceive = false;
            }
        }
    }
}
