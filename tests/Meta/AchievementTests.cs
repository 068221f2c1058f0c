// Achievements: the player's keeper loads the ship's achievements, deposits advance one, the award goes to the API and the banner shows.
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

/// <summary>
/// The Engine collection makes xUnit run these tests one after another with the other Engine tests,
/// never in parallel with them.
/// </summary>
[Collection("Engine")]
public class MetaAchievementTests
{
    const Constants.Achievements Hound = Constants.Achievements.ATOMHound;

    /// <summary>
    /// Builds the local player's node on ship 20. Its keeper's user-options request is answered
    /// with `mine`, and `ach` is the list's second entry after an empty one.
    /// </summary>
    static PlayerNode Player(Achievement ach, Option option, UserOption progress = null)
    {
        option.ParentOptionID = 20;   // this ship's achievement
        var mine = new Dictionary<int, UserOption>();
        // Without `progress`, `mine` stays empty, so ship 20 has no stored progress for the
        // achievement.
        if (progress != null) mine[20] = new UserOption(20) { Children = new Dictionary<int, UserOption> { { option.OptionID, progress } } };
        Messenger<Dictionary<int, UserOption>>.AddListener(MetaScene.Api, "EndAPI:GetUserOptions", (ref Dictionary<int, UserOption> d) => d = mine);
        MetaScene.Add<AchievementList>("achievements").m_AchievementList = new[] { new Achievement(), ach };
        var node = new PlayerNode { m_IsMe = true };
        node.Metrics.ShipOptionID = 20;
        node.Achievements.InitListener();
        // Two frames pass after the keeper's listener is set up and before any deposit reaches it.
        UnityEngine.PlayerLoop.RunFrames(2);
        return node;
    }

    /// <summary>
    /// Sends `amount` to the keeper's listener as a deposit message, e.g. 20 against a deposit goal
    /// of 10.
    /// </summary>
    static void Deposit(PlayerNode node, int amount) => Messenger<int>.Broadcast(node.Achievements.GetListener(null), "AchieveDepositATOM", ref amount, true);

    // The start's offline match (ZoneMatch): the zone's list defines the backend catalogue's achievements; the match's end counts one, the
    // web API client takes the award (batched for the match's finish request) and shows the banner.
    [Fact]
    public void Zone_MatchEndCountsAnAchievement_TheApiTakesItAndShowsTheBanner()
    {
        using var zone = ZoneMatch.Load();
        Messenger.BroadcastToAllListeners("MatchOver");
        var banner = Object.FindObjectOfType<AchievementManager>();
        // Waits, within a bound of 300, for the banner's panel to show after the match-over
        // broadcast.
        Assert.True(PlayerLoop.RunUntil(() => banner.m_MasterPanel.gameObject.activeSelf, 300));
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
        // A completed and unlocked achievement gets no trigger component on the listener.
        Assert.Null(done.Achievements.Listener.GetComponent<AchievementTrigger>());

        // The scene is reset so that the first case's listeners and records don't reach the second
        // case.
        MetaScene.Reset();
        requests = MetaScene.Record<int, int, bool>("EndAPI:RequestOfflineAchievement");
        option = MetaScene.Opt((int)Hound, "achievement");
        // The `online` extra marks the achievement as online-only.
        option.Extras["online"] = "";
        OfflineManager.SetOfflineMode(true);
        PlayerNode node = Player(new Achievement { m_OptionIndex = Hound, m_AchievementType = Achievement.AchievementType.Deposit, m_DepositAmount = 10 }, option);
        Deposit(node, 20);
        // Offline mode is cleared before the asserts, so a failing assert doesn't leave it on for
        // later tests.
        OfflineManager.SetOfflineMode(false);
        Assert.NotNull(node.Achievements.Listener.GetComponent<AchievementTrigger>());
        // The trigger exists and 20 passes the goal of 10, yet no offline award was requested.
        Assert.Empty(requests);
    }
}
