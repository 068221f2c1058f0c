// Job 16: achievements: the player's keeper loads the ship's achievements, deposits advance one, the award goes to the API and the banner shows.
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaAchievementTests
{
    const Constants.Achievements Hound = Constants.Achievements.ATOMHound;

    static PlayerNode Player(Achievement ach, Option option, UserOption progress = null)
    {
        option.ParentOptionID = 20;   // this ship's achievement
        var mine = new Dictionary<int, UserOption>();
        if (progress != null) mine[20] = new UserOption(20) { Children = new Dictionary<int, UserOption> { { option.OptionID, progress } } };
        Messenger<Dictionary<int, UserOption>>.AddListener(MetaScene.Api, "EndAPI:GetUserOptions", (ref Dictionary<int, UserOption> d) => d = mine);
        MetaScene.Add<AchievementList>("achievements").m_AchievementList = new[] { new Achievement(), ach };
        var node = new PlayerNode { m_IsMe = true };
        node.Metrics.ShipOptionID = 20;
        node.Achievements.InitListener();
        UnityEngine.PlayerLoop.RunFrames(2);
        return node;
    }

    static void Deposit(PlayerNode node, int amount) => Messenger<int>.Broadcast(node.Achievements.GetListener(null), "AchieveDepositATOM", ref amount, true);

    // The start program's zone: its list defines the catalogue's achievements; an offline match's end counts one, the API's answer shows the banner.
    [Fact]
    public void Zone_MatchEndCountsAnAchievement_AwardGoesToApi_AndBannerShows()
    {
        MetaScene.Reset();
        Object.DontDestroyOnLoad(MetaScene.Api);
        Option option = MetaScene.Opt((int)Constants.Achievements.CleanFinish, "achievement");
        option.Name = "Clean finish";
        option.IgcReward = 50;
        option.Extras["All"] = "";
        var mine = new Dictionary<int, UserOption>();
        Messenger<Dictionary<int, UserOption>>.AddListener(MetaScene.Api, "EndAPI:GetUserOptions", (ref Dictionary<int, UserOption> d) => d = mine);
        // The API's answer to an offline achievement: the client banner.
        var requests = new List<(int, int, bool)>();
        Messenger<int, int, bool>.AddListener(MetaScene.Api, "EndAPI:RequestOfflineAchievement", (ref int id, ref int index, ref bool first) =>
        {
            requests.Add((id, index, first));
            Messenger<int, bool>.BroadcastToAllListeners("DoClientUIAchievement", ref index, ref first);
        });
        OfflineManager.SetOfflineMode(true);
        GlobalSettings.sAdventureMapName = string.Empty;   // a match, not an adventure stage
        try
        {
            ZoneScenes.Register();
            Object.DontDestroyOnLoad(ZoneScenes.Ships().gameObject);   // the ship registry, which the start scene holds
            Application.LoadLevel("Zone-MOBA");
            UnityEngine.PlayerLoop.RunFrames(120);
            Messenger.BroadcastToAllListeners("MatchOver");
        }
        finally { OfflineManager.SetOfflineMode(false); }

        Assert.Contains(((int)Constants.Achievements.CleanFinish, 2, true), requests);
        var banner = Object.FindObjectOfType<AchievementManager>();
        Assert.True(banner.m_MasterPanel.gameObject.activeSelf);
        Assert.Equal("Clean finish", banner.m_TextHeader.Text);
        Assert.Equal("50", banner.m_TextBangAmount.Text);
    }

    [Fact]
    public void Achievement_CompletedOnesGetNoTracker_OnlineOnesNotAwardedOffline()
    {
        MetaScene.Reset();
        var requests = MetaScene.Record<int, int, bool>("EndAPI:RequestOfflineAchievement");
        Option option = MetaScene.Opt((int)Hound, "achievement");
        PlayerNode done = Player(new Achievement { m_OptionIndex = Hound, m_AchievementType = Achievement.AchievementType.Deposit, m_DepositAmount = 10 },
            option, new UserOption((int)Hound) { Progress = UserOption.s_ProgressCompleted, Unlocked = true });
        Assert.Null(done.Achievements.Listener.GetComponent<AchievementTrigger>());

        MetaScene.Reset();
        requests = MetaScene.Record<int, int, bool>("EndAPI:RequestOfflineAchievement");
        option = MetaScene.Opt((int)Hound, "achievement");
        option.Extras["online"] = "";
        OfflineManager.SetOfflineMode(true);
        PlayerNode node = Player(new Achievement { m_OptionIndex = Hound, m_AchievementType = Achievement.AchievementType.Deposit, m_DepositAmount = 10 }, option);
        Deposit(node, 20);
        OfflineManager.SetOfflineMode(false);
        Assert.NotNull(node.Achievements.Listener.GetComponent<AchievementTrigger>());
        Assert.Empty(requests);
    }
}
