// Start program: the commander page's profile parts — the rename panel, the match history list with its rows, and the match details panel.
using UnityEngine;
using static SceneKit;
using static MenuPanels;

public static class ProfilePanels
{
    /// <summary>Fills the commander page p (its PanelLord l) with the edit panel, the history list and the details panel.</summary>
    public static void Lord(PanelLord l, GameObject p)
    {
        // Rename: the name field, continue (renames, through the name change option) and cancel.
        GameObject edit = Obj("PanelLordEdit", p);
        l.m_EditProfile = Add<UIPanel>(edit);
        Add<PanelLordEdit>(edit, e =>
        {
            e.m_EditName = Add<UITextField>(Obj("Name", edit));
            e.m_BtnEditName = Add<UIButton>(Obj("Edit", edit)); e.m_BtnContinue = Add<UIButton>(Obj("Continue", edit)); e.m_BtnCancel = Add<UIButton>(Obj("Cancel", edit));
        });
        Add<UIButton>(Obj("ButtonEditProfile", p), b => { b.scriptWithMethodToInvoke = l.m_EditProfile; b.methodToInvoke = "BringIn"; });
        // Match history: the matches tab loads the player's matches into the list, a row per match; a row's details button opens the details.
        l.m_MatchesScrollList = Add<UIScrollList>(Obj("Matches", p));
        l.m_PlayerMatchThumbnailPrefab = Prefab<PlayerMatchThumbnail>("PlayerMatchRow", t =>
        {
            GameObject go = t.gameObject;
            Add<UIListItemContainer>(go);
            t.textName = Label("Name", go); t.textDate = Label("Date", go); t.textLength = Label("Length", go); t.textPlayers = Label("Players", go);
            t.textOutcome = Label("Outcome", go); t.textScore = Label("Score", go); t.textKDR = Label("KDR", go); t.textXP = Label("XP", go); t.textIGC = Label("IGC", go);
            t.buttonDetails = Add<UIButton>(Obj("Details", go)); t.buttonUnclaimed = Add<UIButton>(Obj("Unclaimed", go));
        });
        Add<UIButton>(Obj("ButtonMatches", p), b => { b.scriptWithMethodToInvoke = l; b.methodToInvoke = "LoadMatches"; });
        // The details panel listens while the page is up and brings itself in when a match's details arrive.
        GameObject details = Obj("PanelMatchDetails", p);
        Add<UIPanel>(details, d => d.deactivateAllOnDismiss = false);
        Add<PanelMatchDetails>(details, d =>
        {
            d.m_TextMatchID = Label("MatchID", details); d.m_TextMatchWinner = Label("Winner", details);
            d.m_TextMatchEndTime = Label("EndTime", details); d.m_TextMatchDuration = Label("Duration", details);
            d.m_Team0MatchWinnerText = "Team 1 won"; d.m_Team1MatchWinnerText = "Team 2 won";   // the teams of the first and second player lists
            d.m_ButtonClose = Add<UIButton>(Obj("Close", details));
            d.m_Team0Players = Players("Team0", details, d.m_Team0Players.Length);
            d.m_Team1Players = Players("Team1", details, d.m_Team1Players.Length);
            // Once in, it prints what it shows: the match, its winner, end time and length.
            details.GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionStartDelegate(t => System.Console.WriteLine("[panel] PanelMatchDetails "
                + d.m_TextMatchID.Text + ": " + d.m_TextMatchWinner.Text + ", ended " + d.m_TextMatchEndTime.Text + ", " + d.m_TextMatchDuration.Text));
        });
    }

    static readonly System.Collections.Generic.HashSet<PlayerMatchThumbnail> s_Rows = new System.Collections.Generic.HashSet<PlayerMatchThumbnail>();

    static readonly System.Collections.Generic.HashSet<AchievementThumbnail> s_Achievements = new System.Collections.Generic.HashSet<AchievementThumbnail>();

    /// <summary>The match history's rows, each printed once as it comes in: the match, its end, length, players (humans per team), outcome and score;
    /// and the achievement rows: the title, a done one's date and count (a repeatable one), the progress text, and the bar's fill.</summary>
    public static void Show()
    {
        foreach (PlayerMatchThumbnail t in Object.FindObjectsOfType<PlayerMatchThumbnail>())
            if (t.matchID >= 0 && s_Rows.Add(t))
                System.Console.WriteLine("[panel] PlayerMatchRow " + t.textName.Text + " " + t.textDate.Text + " " + t.textLength.Text + " " + t.textPlayers.Text + " " + t.textOutcome.Text + " " + t.textScore.Text);
        foreach (AchievementThumbnail t in Object.FindObjectsOfType<AchievementThumbnail>())
            if (t.textTitle.Text != "" && s_Achievements.Add(t))
                System.Console.WriteLine("[panel] AchievementRow " + string.Join(", ", System.Array.FindAll(new[] { t.textTitle.Text, t.textUnlockedOn.Text, t.textUnlockCount.Text, t.textProgress.Text }, s => s != ""))
                    + " (bar " + t.pbProgress.Value + ")");
    }

    static PlayerMatchDetailThumbnail[] Players(string team, GameObject parent, int n)
    {
        var players = new PlayerMatchDetailThumbnail[n];
        for (int i = 0; i < n; i++)
        {
            GameObject go = Obj(team + "-" + i, parent);
            players[i] = Add<PlayerMatchDetailThumbnail>(go, t => { t.textUsername = Label("Name", go); t.textScore = Label("Score", go); });
        }
        return players;
    }
}
