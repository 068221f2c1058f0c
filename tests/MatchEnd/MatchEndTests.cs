// Job 35 (match end; its job test is in tests/Match): the reward choice, results and scoreboard after the victory screen, and the XP, rating and leaver rules.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EndMatchEndTests
{
    static T Panel<T>(string name, List<string> shown) where T : Component
    {
        var c = EndScene.Off<T>(name);
        var panel = c.gameObject.AddComponent<UIPanel>();
        panel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionStartDelegate(t => shown.Add(name));
        return c;
    }

    static UIButton Button(Component owner, string method)
    {
        var b = EndScene.Add<UIButton>(method, owner.gameObject);
        b.scriptWithMethodToInvoke = (MonoBehaviour)owner; b.methodToInvoke = method;
        return b;
    }

    static PanelRewardSelect Rewards(List<string> shown)
    {
        var rewards = Panel<PanelRewardSelect>("rewards", shown);
        rewards.m_XpReward = EndScene.Add<SpriteText>("xp", rewards.gameObject);
        rewards.m_IgcReward = EndScene.Add<SpriteText>("igc", rewards.gameObject);
        return EndScene.Wake(rewards);
    }

    // A scoreboard row: a list item with one text cell per column.
    static GameObject Row() => PlayerLoop.MakePrefab("row", go =>
    {
        go.AddComponent<UIListItem>();
        go.AddComponent<UITableRow>();
        for (int i = 0; i < System.Enum.GetValues(typeof(UITableRow.DataColumns)).Length; i++)
        {
            var cell = new GameObject("cell" + i);
            cell.transform.parent = go.transform;
            cell.AddComponent<UITableCell>().m_ColumnIndex = i;
            cell.AddComponent<SpriteText>();
        }
    });

    static string Cell(UIScrollList rows, int row, UITableRow.DataColumns column)
    {
        foreach (var c in ((Component)rows.GetItem(row)).GetComponentsInChildren<UITableCell>(true))
            if (c.m_ColumnIndex == (int)column) return c.GetComponent<SpriteText>().Text;
        return null;
    }

    static PlayerNode Local()
    {
        var me = new PlayerNode { m_IsMe = true };
        me.Metrics.EndAccountID = 7; me.Metrics.Team = 0; me.Metrics.Handle = "pilot7"; me.Metrics.ShipOptionID = 100; me.Metrics.Score = 300;
        me.Metrics.Totals.SetKills(Stats.OpponentType.Player, 7);
        for (int i = 0; i < 3; i++) me.Metrics.Totals.AddDeath(Stats.OpponentType.Player);
        me.Metrics.UnlockedAchievements["Sniper"] = new MetricsManager.UnlockedAchievement { OptionID = 500, IgcValue = 30 };
        EndScene.Answer("GetOfflinePlayerNode", me);
        EndScene.Answer("EndAPI:GetUserInfo", new UserRecord { EndAccountID = 7 });
        EndScene.Answer("EndAPI:IsUserLoaded", true);
        EndScene.Options(new Dictionary<int, Option>
        {
            [500] = new Option { OptionID = 500, IsRepeatable = true },
            [127] = new Option { OptionID = 127, Extras = new Dictionary<string, string> { ["reward"] = "2" } },
        }, new Dictionary<int, int> { [127] = 1 });
        return me;
    }

    // After the victory screen (tests/Match covers the match's end up to it): the reward choice, the results sent, the scoreboard, the menu.
    [Fact]
    public void Rewards_BattleMarkScalesTheReward_SendsOfflineResults_ScoreboardRanksByTeamThenScore_ThenLeadsToMenu()
    {
        EndScene.Reset();
        OfflineManager.SetOfflineMode(true);
        var me = Local();
        bool menuLoaded = false;   // leaving goes to the client start zone (the menu unless a zone set another)
        PlayerLoop.RegisterScene("UI - Main Menu", () => menuLoaded = true);
        var results = new List<(bool won, int reward, float time)>();
        Messenger<bool, int, int, float, int, int>.AddListener(EndScene.Ears, "EndAPI:RequestOfflineMatchFinish",
            (ref bool won, ref int score, ref int reward, ref float time, ref int ship, ref int weapon) => results.Add((won, reward, time)));
        EndScene.Add<GameModeDOTA>("GameMode");
        EndScene.Wake(EndScene.Off<OfflineNetworkObject>("OfflineNetworkObject")).m_RegisterOfflineMatch = OfflineNetworkObject.RegisterOffline.ALWAYS;
        var shown = new List<string>();
        var rewards = Rewards(shown);
        var battleMark = Button(rewards, "BattleMark");
        var board = Panel<PanelScoreboard>("scoreboard", shown);
        board.m_DelayDisplayAtMatchEnd = 0f; board.m_PanelTabs = new UIPanelTab[0];
        var table = EndScene.Add<StatsTableMultiplayer>("table", board.gameObject);
        table.m_RowsScrollList = EndScene.Add<UIScrollList>("rows", table.gameObject);
        table.m_DataRowTemplatePrefab = Row();
        board.m_StatsTable = table;
        var toStart = Button(board, "Continue");
        EndScene.Wake(board);
        Messenger<int>.BroadcastToAllListeners("SetLocalTeam", ref me.Metrics.Team);
        EndScene.Run(125f);
        int winner = 0;
        Messenger<int>.BroadcastToAllListeners("NotifyWinningTeam", ref winner);
        Messenger.BroadcastToAllListeners("RequestEndMatch");

        var rival = Pilot(9, 1); rival.Metrics.Handle = "rival"; rival.Metrics.Score = 900;
        var mate = Pilot(8, 0); mate.Metrics.Handle = "mate"; mate.Metrics.Score = 100;
        string stats = JsonWrapper.Serialize(new List<string> { rival.SerializeStats(), mate.SerializeStats(), me.SerializeStats() }), data = "";
        Messenger<string, string>.BroadcastToAllListeners(MsgKeys.DisplayRewardSelectPanel, ref stats, ref data);
        Assert.Equal(new[] { "rewards" }, shown);
        Assert.Equal("35", rewards.m_XpReward.Text);    // 2 whole minutes at 5 XP, plus 25 for the win
        Assert.Equal("38", rewards.m_IgcReward.Text);   // a repeatable achievement's 30 IGC, plus 4 per minute

        EndScene.Tap(battleMark, 2);
        Assert.Single(results);
        Assert.True(results[0].won);
        Assert.Equal(127, results[0].reward);
        Assert.InRange(results[0].time, 124f, 126f);
        Assert.Equal(2f, PanelRewardSelect.RewardMultiplers.XP);
        Assert.Equal(new[] { "rewards", "scoreboard" }, shown);
        UIScrollList rows = table.m_RowsScrollList;   // by team, then score
        Assert.Equal(new[] { "pilot7", "mate", "rival" }, new[] { 0, 1, 2 }.Select(i => Cell(rows, i, UITableRow.DataColumns.Callsign)));
        Assert.Equal(new[] { "300", "7", "3", "2.3" }, new[] { UITableRow.DataColumns.Score, UITableRow.DataColumns.KillsPlayers, UITableRow.DataColumns.Deaths, UITableRow.DataColumns.KDRatio }.Select(c => Cell(rows, 0, c)));

        EndScene.Tap(toStart, 3);
        Assert.True(menuLoaded);
        EndScene.Reset();
    }

    static void ShowRewards(int winner, float elapsed)
    {
        EndScene.Answer(MsgKeys.GetWinningTeam, winner);
        EndScene.Answer(MsgKeys.GetLocalTeam, 0);
        EndScene.Answer("GetGameTimeElapsed", elapsed);
        string stats = "", data = "";
        Messenger<string, string>.BroadcastToAllListeners(MsgKeys.DisplayRewardSelectPanel, ref stats, ref data);
    }

    [Fact]
    public void Rewards_NothingEarnedGoesStraightToScoreboard_AnUnregisteredOfflineMatchGoesToMenu_SkipKeepsPlainRewards()
    {
        EndScene.Reset();
        var shown = new List<string>();
        Rewards(shown);
        var boards = EndScene.Record<string, string>(MsgKeys.DisplayMatchEndScoreboard);
        ShowRewards(1, 59f);   // lost, under a minute: no XP, no IGC
        Assert.Empty(shown);
        Assert.Single(boards);

        EndScene.Reset();
        bool menuLoaded = false;
        PlayerLoop.RegisterScene("UI - Main Menu", () => menuLoaded = true);
        OfflineManager.SetOfflineMode(true);
        EndScene.Add<OfflineNetworkObject>("OfflineNetworkObject").m_RegisterOfflineMatch = OfflineNetworkObject.RegisterOffline.NEVER;
        Rewards(shown);
        boards = EndScene.Record<string, string>(MsgKeys.DisplayMatchEndScoreboard);
        ShowRewards(0, 300f);
        PlayerLoop.RunFrames(2);
        Assert.True(menuLoaded);
        Assert.Empty(shown);
        Assert.Empty(boards);

        EndScene.Reset();
        var skip = Button(Rewards(shown), "Skip");
        boards = EndScene.Record<string, string>(MsgKeys.DisplayMatchEndScoreboard);
        var choices = EndScene.Record<int, float>(MsgKeys.SendMatchRewardResponse);
        PanelRewardSelect.RewardMultiplers = new RewardMultipliers { XP = 3f };
        ShowRewards(0, 300f);
        Assert.Equal(new[] { "rewards" }, shown);
        EndScene.Tap(skip, 2);
        Assert.Equal(new[] { (0, 300f) }, choices);
        Assert.Equal(1f, PanelRewardSelect.RewardMultiplers.XP);
        Assert.Single(boards);
        EndScene.Reset();
    }

    [Fact]
    public void MatchEndAchievements_LeaverCannotTakeGold_KillRatioEarnsItsAwards_FirstWinOnlyOncePerDay()
    {
        EndScene.Reset();
        EndScene.Answer("GetLeaverTime", 300f);
        UserOption lastWin = null;
        Messenger<long, int, UserOption>.AddListener(EndScene.Ears, "EndAPI:GetSpecificUserOption", (ref long id, ref int option, ref UserOption o) => o = lastWin);
        var me = Pilot(7, 0);
        me.Metrics.Score = 500;
        me.Metrics.Totals.SetKills(Stats.OpponentType.Player, 3);
        me.Metrics.Totals.AddDeath(Stats.OpponentType.Player);
        var leaver = Pilot(8, 0);
        leaver.Metrics.Score = 900; leaver.Metrics.DisconnectTime = 400f;
        var players = new ArrayList { leaver, Pilot(9, 1), me };
        var awards = new List<Constants.Achievements>();
        var listener = new GameObject("achievements");
        Messenger<Constants.Achievements>.AddListener(listener, "AchieveMatchEnd", (ref Constants.Achievements a) => awards.Add(a));
        foreach (PlayerNode p in players) p.Achievements.Listener = listener;

        me.Metrics.DoMatchEndAchievements(0, listener, players, true, true);
        Assert.Contains(Constants.Achievements.GoldMedal, awards);
        Assert.Contains(Constants.Achievements.SkillsToPayTheBills, awards);
        Assert.Contains(Constants.Achievements.FirstWinOfTheDay, awards);
        Assert.DoesNotContain(Constants.Achievements.StayinAlive, awards);

        awards.Clear();
        lastWin = new UserOption { DateObtained = System.DateTime.UtcNow.AddHours(-20) };
        me.Metrics.DoMatchEndAchievements(0, listener, players, true, true);
        Assert.Contains(Constants.Achievements.VictoryMedal, awards);
        Assert.DoesNotContain(Constants.Achievements.FirstWinOfTheDay, awards);
        EndScene.Reset();
    }

    // A server's rated match: the players, their API records (rating 1200) and the result.
    static List<UserRecord> Rated(int winner, float elapsed, params PlayerNode[] players)
    {
        EndScene.Reset();
        var records = new List<UserRecord>();
        foreach (var p in players) records.Add(new UserRecord { EndAccountID = p.Metrics.EndAccountID, Rating = 1200 });
        EndScene.Answer("GetPlayerList", new ArrayList(players));
        EndScene.Answer(MsgKeys.GetWinningTeam, winner);
        EndScene.Answer("GetGameTimeElapsed", elapsed);
        Messenger<long, UserRecord>.AddListener(EndScene.Ears, "EndAPI:GetSpecificUserInfo", (ref long id, ref UserRecord u) => { long k = id; u = records.Find(r => r.EndAccountID == k); });
        MetricsManager.CalculateAndApplyRatings();
        return records;
    }

    static PlayerNode Pilot(long id, int team, float leftAt = 0f, bool bot = false)
    {
        var p = new PlayerNode { m_IsBot = bot };
        p.Metrics.EndAccountID = id; p.Metrics.Team = team;
        if (leftAt > 0f) { p.SetDisconnected(true); p.Metrics.DisconnectTime = leftAt; }
        return p;
    }

    [Fact]
    public void Ratings_EvenTeamsTradeFive_ALeaverWeakensItsTeamAndTakesTheBiggerLoss_BotsCancelRating()
    {
        var ratings = Rated(0, 600f, Pilot(1, 0), Pilot(2, 0), Pilot(3, 1), Pilot(4, 1));
        Assert.Equal(new short[] { 1205, 1205, 1195, 1195 }, ratings.ConvertAll(r => r.Rating));

        // Player 4 left half way: team 1 averages (1200 + 900) / 2, so the win is worth 3 each and
        // the loss of 6 is split 1:3 by connection (-1.5 and -4.5, rounded to even).
        ratings = Rated(0, 600f, Pilot(1, 0), Pilot(2, 0), Pilot(3, 1), Pilot(4, 1, 300f));
        Assert.Equal(new short[] { 1203, 1203, 1198, 1196 }, ratings.ConvertAll(r => r.Rating));

        ratings = Rated(0, 600f, Pilot(1, 0), Pilot(2, 1), Pilot(-5, 1, bot: true));
        Assert.All(ratings, r => Assert.Equal(1200, r.Rating));
        EndScene.Reset();
    }

    [Fact]
    public void MatchXp_CapsAtTenMinutes_AndAnEarlyLeaverIsBannedByLeaverScore()
    {
        Assert.Equal(5 * 10 + 25, MetricsManager.CalcXpForMatch(1800f, false, true));
        Assert.Equal(5 * 3 + 25, MetricsManager.CalcXpForMatch(239f, true, false));

        EndScene.Reset();
        var bans = new List<(long, int)>();
        Messenger<long, int, int, string, PlatformExtraInfo.Platform>.AddListener(EndScene.Ears, "EndAPI:BanPlayer",
            (ref long id, ref int minutes, ref int type, ref string text, ref PlatformExtraInfo.Platform p) => bans.Add((id, minutes)));
        Messenger<long, ResponseDelegate>.AddListener(EndScene.Ears, "EndAPI:LoadDragonPlayerStats", (ref long id, ref ResponseDelegate done) =>
            done(new PlayerStatsResponse { Stats = new PlayerStats { EndAccountID = id, Leaves = id == 8 ? -12 : -6 } }));
        foreach (long id in new long[] { 8, 9 })
        {
            var leaver = Pilot(id, 1);
            leaver.Metrics.DisconnectTime = 400f;
            leaver.Metrics.SaveScore(300f, 50, true, 600f, 0, true);
            Assert.Equal(-5, leaver.Metrics.AfkVal);
            Assert.Equal(5 * 10 + 25, leaver.Metrics.XpEarned);
        }
        Assert.Equal(new[] { (8L, 24 * 60), (9L, 30) }, bans);
        EndScene.Reset();
    }
}
