// Match end — in the run/ zone the enemy core falls (its KillGameOver names the winner and ends the match); the winners'
// panel offers Continue, the reward choice shows the XP and crystals and sends the offline result with the chosen mark, and the
// scoreboard lists every player of the match; the reward choice's other ends, and the XP, rating and leaver rules.
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchEndTests
{
    /// <summary>
    /// GameObject.Find returns null for a missing path, so a panel that never appeared fails the
    /// test here with a null reference rather than at a later assert.
    /// </summary>
    static void Tap(string path) => MatchScene.Tap(GameObject.Find(path).GetComponent<UIButton>(), 3);

    // The catalogue's options as the boot's web API holds them (the match summary names the player's dragon and weapon by theirs).
    static void Catalogue() => Messenger<int, Option>.AddListener(MatchScene.Ears, "EndAPI:GetOption", (ref int id, ref Option o) => o ??= new Option { OptionID = id, Name = "Option " + id });

    [Fact]
    public void Zone_CoreFalls_VictoryThenRewardsThenScoreboard_ResultSentWithTheMark()
    {
        using var zone = ZoneMatch.Load();
        // Both answers carry the local ship's account ID, so the user record and the local account
        // agree.
        MatchScene.Answer("EndAPI:GetUserInfo", new UserRecord { EndAccountID = ZoneMatch.Me.Metrics.EndAccountID });
        MatchScene.Answer("EndAPI:GetLocalAccountID", ZoneMatch.Me.Metrics.EndAccountID);
        Catalogue();
        var sent = new List<(bool won, int mark)>();
        // This listener is added before the match ends so that the send made by the reward tap is
        // caught; only the win flag and the mark are kept.
        Messenger<bool, int, int, float, int, int>.AddListener(MatchScene.Ears, "EndAPI:RequestOfflineMatchFinish",
            (ref bool won, ref int score, ref int mark, ref float time, ref int ship, ref int weapon) => sent.Add((won, mark)));
        // The roster is counted before the end, and the scoreboard's row count is checked against
        // that number.
        int winner = ZoneMatch.Me.Metrics.Team, players = ZoneMatch.Players().Count;
        // The winner is broadcast before the end is requested. The victory panel below depends on
        // the local team already being the winner.
        Messenger<int>.BroadcastToAllListeners("NotifyWinningTeam", ref winner);
        Messenger.BroadcastToAllListeners("RequestEndMatch");
        MatchScene.Run(0.5f);

        // Exactly one of the two Continue buttons shows, the one matching the result.
        Assert.False(GameObject.Find("PanelVictory/Continue").GetComponent<UIButton>().IsHidden());
        Assert.True(GameObject.Find("PanelDefeat/Continue").GetComponent<UIButton>().IsHidden());
        Tap("PanelVictory/Continue");
        Assert.Equal("25", GameObject.Find("PanelRewardSelect/Xp").GetComponent<SpriteText>().Text);   // a win under a minute
        // Choosing the mark sends the result. Exactly one request is expected, carrying the win
        // and the chosen mark.
        Tap("PanelRewardSelect/BattleMark");
        Assert.Equal((true, 127), Assert.Single(sent));
        MatchScene.Run(2.5f);   // the scoreboard comes in after its delay
        Assert.Equal(players, GameObject.Find("PanelScoreboard/Table/Rows").GetComponent<UIScrollList>().Count);
        Assert.Empty(MatchScene.Errors);
    }

    // The match's end reaches the current mission (through the HUD's match summary): a played match counts one play.
    [Fact]
    public void Zone_MatchEnd_CountsAPlayForTheCurrentMission()
    {
        using var zone = ZoneMatch.Load();
        MatchScene.Answer("EndAPI:GetUserInfo", new UserRecord { EndAccountID = ZoneMatch.Me.Metrics.EndAccountID, Lvl = 1 });
        // The mission starts with fresh user values, so its progress begins at 0.
        var mission = new Option { OptionID = 1000, Type = "missions", Name = "First flight", Extras = new Dictionary<string, string> { { "mission", "play*all@2" } }, UserValues = new UserOption(1000) };
        // Only the "missions" type is answered; any other type leaves the dictionary as the caller
        // passed it.
        Messenger<string, Dictionary<int, Option>>.AddListener(MatchScene.Ears, "EndAPI:GetOptionsByType", (ref string type, ref Dictionary<int, Option> d) => { if (type == "missions") d = new Dictionary<int, Option> { { 1000, mission } }; });
        Catalogue();
        // Clearing the static init flag first makes Init run again even if an earlier test already
        // initialised MissionManager.
        BootScene.Static(typeof(MissionManager), "m_Init", false);
        MissionManager.Init();
        try
        {
            Assert.Equal(0, MissionManager.GetCurrentMission().Data.Progress);
            int winner = ZoneMatch.Me.Metrics.Team;
            Messenger<int>.BroadcastToAllListeners("NotifyWinningTeam", ref winner);
            Messenger.BroadcastToAllListeners("RequestEndMatch");
            MatchScene.Run(0.5f);
            // One played match moves progress from 0 to exactly 1.
            Assert.Equal(1, MissionManager.GetCurrentMission().Data.Progress);
            Assert.Empty(MatchScene.Errors);
        }
        finally { BootScene.Static(typeof(MissionManager), "m_Init", false); BootScene.Static(typeof(MissionManager), "m_CurrentMission", null); }
    }

    /// <summary>
    /// Builds a scoreboard row with 13 text cells whose column index matches their name, then fills
    /// it from the player.
    /// </summary>
    static UITableRow Row(PlayerNode player)
    {
        GameObject go = MatchScene.Inactive("row " + player.Metrics.Handle);
        for (int i = 0; i < 13; i++)
        {
            UITableCell cell = MatchScene.Add<UITableCell>("cell" + i, go);
            cell.m_ColumnIndex = i;
            cell.gameObject.AddComponent<SpriteText>();
        }
        // Only cell12 gets a button, so GetComponentInChildren<UIButton> below finds the
        // add-friend one.
        go.transform.Find("cell12").gameObject.AddComponent<UIButton>();   // add friend
        UITableRow row = go.AddComponent<UITableRow>();
        // The row is built on an inactive object and activated only after its cells exist, because
        // Unity runs Awake on activation.
        go.SetActive(true);
        row.SetData(player);
        return row;
    }

    [Fact]
    public void Scoreboard_RowsShowThePlayers_AndOfferAddFriendOnlyForStrangers()
    {
        MatchScene.Reset();
        MatchScene.Answer("EndAPI:IsUserLoaded", true);
        MatchScene.Answer("EndAPI:GetUserInfo", new UserRecord { EndAccountID = 42 });
        var friends = new FriendList { FriendInfo = new List<FriendRecord> { new FriendRecord { EndAccountID = 7, PlatformUserID = "p7", Handle = "Ann", IsAppUser = true, IsFriend = true } } };
        MatchScene.Answer("EndAPI:GetFriends", friends);
        // The manager is added after the answers and started by the short run, so it reads the
        // friend list when it loads.
        MatchScene.Add<FriendsManager>("friends");
        MatchScene.Run(0.1f);
        Messenger.BroadcastToAllListeners("EndAPI:LoadFriendsComplete");
        long id = 7; bool online = true, free = true; string pid = "p7", handle = "Ann";   // the lobby's status reply
        Messenger<long, bool, bool, string, string>.BroadcastToAllListeners("LobbyPlayerStatus", ref id, ref online, ref free, ref pid, ref handle);

        UITableRow ann = Row(new PlayerNode { Metrics = { EndAccountID = 7, Handle = "Ann", Level = 6 } });
        UITableRow bob = Row(new PlayerNode { Metrics = { EndAccountID = 9, Handle = "Bob", Level = 4 } });
        // cell2 holds the handle and cell1 the level.
        Assert.Equal("Ann", ann.transform.Find("cell2").GetComponent<SpriteText>().Text);
        Assert.Equal("4", bob.transform.Find("cell1").GetComponent<SpriteText>().Text);
        Assert.False(ann.GetComponentInChildren<UIButton>().controlIsEnabled);   // already a friend
        Assert.True(bob.GetComponentInChildren<UIButton>().controlIsEnabled);
    }

    // The run/ HUD scene, loaded beside the zone as the zone loads it: its reward choice.
    static void Hud()
    {
        // Application.LoadLevelAdditive finishes only when a frame runs, so one frame is stepped
        // before the HUD is looked up.
        HudScenes.Register();
        Application.LoadLevelAdditive(ZoneScenes.Hud);
        PlayerLoop.RunFrames(1);
    }

    static bool Choosing => HudScenes.InView(GameObject.Find("PanelRewardSelect"));

    /// <summary>
    /// The local team is answered as 0, so a winner of 0 is a win and 1 is a loss. All answers
    /// precede the broadcast because the panel reads them when shown.
    /// </summary>
    static void ShowRewards(int winner, float elapsed)
    {
        MatchScene.Answer(MsgKeys.GetWinningTeam, winner);
        MatchScene.Answer(MsgKeys.GetLocalTeam, 0);
        MatchScene.Answer("GetGameTimeElapsed", elapsed);
        string stats = "", data = "";
        Messenger<string, string>.BroadcastToAllListeners(MsgKeys.DisplayRewardSelectPanel, ref stats, ref data);
    }

    [Fact]
    public void Rewards_NothingEarnedGoesStraightToScoreboard_AnUnregisteredOfflineMatchGoesToMenu_SkipKeepsPlainRewards()
    {
        // Each of the three cases starts from a reset scene and records its own scoreboard
        // requests.
        MatchScene.Reset();
        Hud();
        var boards = MatchScene.Record<string, string>(MsgKeys.DisplayMatchEndScoreboard);
        ShowRewards(1, 59f);   // lost, under a minute: no XP, no IGC
        Assert.False(Choosing);
        Assert.Single(boards);

        MatchScene.Reset();
        BootScenes.Register(new BootScenes.Options());   // the run/ menu scene the match leaves for
        OfflineManager.SetOfflineMode(true);
        // Offline, with the match never registered, the reward choice is skipped and the scene
        // leaves for the menu instead.
        MatchScene.Add<OfflineNetworkObject>("OfflineNetworkObject").m_RegisterOfflineMatch = OfflineNetworkObject.RegisterOffline.NEVER;
        Hud();
        boards = MatchScene.Record<string, string>(MsgKeys.DisplayMatchEndScoreboard);
        ShowRewards(0, 300f);
        // Two frames let the level change complete before loadedLevelName is read.
        PlayerLoop.RunFrames(2);
        Assert.Equal("UI - Main Menu", Application.loadedLevelName);
        Assert.False(Choosing);
        Assert.Empty(boards);

        MatchScene.Reset();
        Hud();
        boards = MatchScene.Record<string, string>(MsgKeys.DisplayMatchEndScoreboard);
        var choices = MatchScene.Record<int, float>(MsgKeys.SendMatchRewardResponse);
        // The XP multiplier is raised before the panel shows, and Skip must put it back to 1.
        PanelRewardSelect.RewardMultiplers = new RewardMultipliers { XP = 3f };
        ShowRewards(0, 300f);
        Assert.True(Choosing);
        MatchScene.Tap(GameObject.Find("PanelRewardSelect/Skip").GetComponent<UIButton>(), 2);
        // Skip still answers the reward request, with choice 0 and the elapsed time.
        Assert.Equal(new[] { (0, 300f) }, choices);
        Assert.Equal(1f, PanelRewardSelect.RewardMultiplers.XP);
        Assert.Single(boards);
        MatchScene.Reset();
    }

    [Fact]
    public void MatchEndAchievements_LeaverCannotTakeGold_KillRatioEarnsItsAwards_FirstWinOnlyOncePerDay()
    {
        MatchScene.Reset();
        MatchScene.Answer("GetLeaverTime", 300f);
        UserOption lastWin = null;
        // A null last win means no earlier win is on record, so the first win of the day is due.
        Messenger<long, int, UserOption>.AddListener(MatchScene.Ears, "EndAPI:GetSpecificUserOption", (ref long id, ref int option, ref UserOption o) => o = lastWin);
        var me = MatchScene.Pilot(7, 0);
        me.Metrics.Score = 500;
        me.Metrics.Totals.SetKills(Stats.OpponentType.Player, 3);
        me.Metrics.Totals.AddDeath(Stats.OpponentType.Player);
        var leaver = MatchScene.Pilot(8, 0);
        // The leaver outscores the local pilot but has a disconnect time. The gold must still go
        // to the local pilot.
        leaver.Metrics.Score = 900; leaver.Metrics.DisconnectTime = 400f;
        var players = new ArrayList { leaver, MatchScene.Pilot(9, 1), me };
        var awards = new List<Constants.Achievements>();
        var listener = new GameObject("achievements");
        Messenger<Constants.Achievements>.AddListener(listener, "AchieveMatchEnd", (ref Constants.Achievements a) => awards.Add(a));
        // Every player reports to the same listener, so the awards list collects what any of them
        // earns.
        foreach (PlayerNode p in players) p.Achievements.Listener = listener;

        me.Metrics.DoMatchEndAchievements(0, listener, players, true, true);
        Assert.Contains(Constants.Achievements.GoldMedal, awards);
        Assert.Contains(Constants.Achievements.SkillsToPayTheBills, awards);
        Assert.Contains(Constants.Achievements.FirstWinOfTheDay, awards);
        Assert.DoesNotContain(Constants.Achievements.StayinAlive, awards);

        awards.Clear();
        // A win 20 hours ago falls within the day, so the second run must not award the first win
        // again.
        lastWin = new UserOption { DateObtained = System.DateTime.UtcNow.AddHours(-20) };
        me.Metrics.DoMatchEndAchievements(0, listener, players, true, true);
        Assert.Contains(Constants.Achievements.VictoryMedal, awards);
        Assert.DoesNotContain(Constants.Achievements.FirstWinOfTheDay, awards);
        MatchScene.Reset();
    }

    // A server's rated match: the players, their API records (rating 1200) and the result.
    static List<UserRecord> Rated(int winner, float elapsed, params PlayerNode[] players)
    {
        // Resetting first drops the previous call's answers and listeners, so only this match's
        // records are answered.
        MatchScene.Reset();
        var records = new List<UserRecord>();
        foreach (var p in players) records.Add(new UserRecord { EndAccountID = p.Metrics.EndAccountID, Rating = 1200 });
        MatchScene.Answer("GetPlayerList", new ArrayList(players));
        MatchScene.Answer(MsgKeys.GetWinningTeam, winner);
        MatchScene.Answer("GetGameTimeElapsed", elapsed);
        // A ref parameter cannot be captured by a lambda, so the ID is copied into a local first.
        Messenger<long, UserRecord>.AddListener(MatchScene.Ears, "EndAPI:GetSpecificUserInfo", (ref long id, ref UserRecord u) => { long k = id; u = records.Find(r => r.EndAccountID == k); });
        // Ratings are written into the returned records, in the order the players were given.
        MetricsManager.CalculateAndApplyRatings();
        return records;
    }

    [Fact]
    public void Ratings_EvenTeamsTradeFive_ALeaverWeakensItsTeamAndTakesTheBiggerLoss_BotsCancelRating()
    {
        var ratings = Rated(0, 600f, MatchScene.Pilot(1, 0), MatchScene.Pilot(2, 0), MatchScene.Pilot(3, 1), MatchScene.Pilot(4, 1));
        // Even teams at 1200 trade 5: winners go 1200 → 1205, losers 1200 → 1195.
        Assert.Equal(new short[] { 1205, 1205, 1195, 1195 }, ratings.ConvertAll(r => r.Rating));

        // Player 4 left half way: team 1 averages (1200 + 900) / 2, so the win is worth 3 each and
        // the loss of 6 is split 1:3 by connection (-1.5 and -4.5, rounded to even).
        ratings = Rated(0, 600f, MatchScene.Pilot(1, 0), MatchScene.Pilot(2, 0), MatchScene.Pilot(3, 1), MatchScene.Pilot(4, 1, 300f));
        Assert.Equal(new short[] { 1203, 1203, 1198, 1196 }, ratings.ConvertAll(r => r.Rating));

        // A bot in the match leaves every rating at 1200.
        ratings = Rated(0, 600f, MatchScene.Pilot(1, 0), MatchScene.Pilot(2, 1), MatchScene.Pilot(-5, 1, bot: true));
        Assert.All(ratings, r => Assert.Equal(1200, r.Rating));
        MatchScene.Reset();
    }

    [Fact]
    public void MatchXp_CapsAtTenMinutes_AndAnEarlyLeaverIsBannedByLeaverScore()
    {
        // 1800 s is capped at ten minutes: 5 × 10 + 25 = 75.
        Assert.Equal(5 * 10 + 25, MetricsManager.CalcXpForMatch(1800f, false, true));
        // 239 s counts as three whole minutes: 5 × 3 + 25 = 40.
        Assert.Equal(5 * 3 + 25, MetricsManager.CalcXpForMatch(239f, true, false));

        MatchScene.Reset();
        var bans = new List<(long, int)>();
        Messenger<long, int, int, string, PlatformExtraInfo.Platform>.AddListener(MatchScene.Ears, "EndAPI:BanPlayer",
            (ref long id, ref int minutes, ref int type, ref string text, ref PlatformExtraInfo.Platform p) => bans.Add((id, minutes)));
        // The stored leave counts differ per player (−12 for 8, −6 for 9), and the ban length
        // follows them.
        Messenger<long, ResponseDelegate>.AddListener(MatchScene.Ears, "EndAPI:LoadDragonPlayerStats", (ref long id, ref ResponseDelegate done) =>
            done(new PlayerStatsResponse { Stats = new PlayerStats { EndAccountID = id, Leaves = id == 8 ? -12 : -6 } }));
        foreach (long id in new long[] { 8, 9 })
        {
            var leaver = MatchScene.Pilot(id, 1);
            leaver.Metrics.DisconnectTime = 400f;
            leaver.Metrics.SaveScore(300f, 50, true, 600f, 0, true);
            Assert.Equal(-5, leaver.Metrics.AfkVal);
            // The leaver still earns the full ten-minute XP.
            Assert.Equal(5 * 10 + 25, leaver.Metrics.XpEarned);
        }
        // Player 8 is banned for a day (1440 minutes) and player 9 for 30 minutes.
        Assert.Equal(new[] { (8L, 24 * 60), (9L, 30) }, bans);
        MatchScene.Reset();
    }
}
