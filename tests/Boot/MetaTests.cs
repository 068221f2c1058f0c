// Beside tests/Menu/HomeTests.cs: the daily dice game, and the post-login popups.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BootMetaTests : BootTest
{
    static PanelDaily Daily()
    {
        var go = new GameObject("daily");
        // The object stays inactive while the fields are filled, so PanelDaily's Awake and Start
        // see them wired when it is activated at the end.
        go.SetActive(false);
        go.AddComponent<UIPanel>();
        var daily = go.AddComponent<PanelDaily>();
        // Empty dice and label arrays let the panel run without any dice or day labels.
        daily.m_Dice = new DailyGameDie[0];
        daily.m_DayLabels = daily.m_DailyStatus = new SpriteText[0];
        daily.m_DailyStatusLocalKeys = new string[0];
        daily.m_CrystalRewardText = BootScene.Label(null, go.transform);
        daily.m_RewardsSummary = BootScene.Add<UIPanel>("summary");
        daily.m_RewardsSummary.deactivateAllOnDismiss = true;
        daily.m_RewardsSummary.transform.parent = go.transform;
        // The summary starts hidden; its activation is the sign that a roll paid out.
        daily.m_RewardsSummary.gameObject.SetActive(false);
        go.SetActive(true);
        return daily;
    }

    [Fact]
    public void DailyDice_RollPaysTheDiceRewards_AndATooEarlyRollOpensAMessageBox()
    {
        BootScene.Reset();
        // The lambda captures reply, so reassigning it before the second roll changes the server's
        // answer.
        string reply = "{\"success\":true,\"Igc\":31,\"MatchToken\":\"045\"}";
        using var server = BootScene.SignIn("", (path, q, b) => path == "account/offlineaction" ? reply : null);
        var daily = Daily();
        var boxes = BootScene.Boxes();
        var roll = new GameObject("roll").AddComponent<UIButton>();
        roll.scriptWithMethodToInvoke = daily;
        roll.methodToInvoke = "PlayDice";
        PlayerLoop.RunFrames(1);

        BootScene.Tap(roll);
        Assert.True(BootScene.RunUntil(() => daily.m_RewardsSummary.gameObject.activeSelf, 3000));
        Assert.Contains("oAction=5", server.Requests.Find(r => r.StartsWith("account/offlineaction?")));
        // The reply's Igc is shown as the crystal reward.
        Assert.Equal("31", daily.m_CrystalRewardText.Text);
        QuavaVoAPIModels.UserRecord user = QuavaVoAPIUtilities.GetCurrentUser();
        Assert.Equal(131, user.IgcBalance);
        Assert.Equal(3, user.DailyConsecutive);

        // A refused roll opens a yes/no box and must leave the summary hidden.
        reply = "{\"success\":false,\"error\":9}";
        BootScene.Tap(roll);
        Assert.True(BootScene.RunUntil(() => boxes.Count == 1));
        Assert.Equal("MessageBox_YesNo", boxes[0].id);
        Assert.False(daily.m_RewardsSummary.gameObject.activeSelf);
    }

    // The run/ menu's popups.
    [Fact]
    public void Popups_ReturningToTheMenuShowsOnePopup_TheAdvancedTutorialBeforeTheBasicOne()
    {
        RunMenu.Load();
        // Two frames let the popup director bring its panel in.
        void Return(PopupDirector.DirectorParameters p) { Messenger<PopupDirector.DirectorParameters>.BroadcastToAllListeners("OnReturnToMainMenu", ref p); PlayerLoop.RunFrames(2); }
        GameObject Popup(string menu) => GameObject.Find("Panel" + menu);
        var user = new QuavaVoAPIModels.UserRecord();

        // Both tutorials qualify, but only the advanced popup shows: one popup per return,
        // advanced first.
        Return(new PopupDirector.DirectorParameters { userRecord = user, hasPlayedBasicTutorial = true, hasPassedAdvTutorial = true });
        Assert.NotNull(Popup("AdvTutorialComplete"));
        Assert.Null(Popup("BasicTutorialComplete"));
        // With the advanced tutorial already passed before this return, its popup is not shown
        // again, so the basic one comes; it is dismissed so the next return starts clean.
        Return(new PopupDirector.DirectorParameters { userRecord = user, hasPlayedBasicTutorial = true, hadPassedAdvTutorial = true, hasPassedAdvTutorial = true });
        Popup("BasicTutorialComplete").GetComponent<UIPanel>().Dismiss();
        PlayerLoop.RunFrames(2);
        // A basic tutorial already played before this return brings no basic popup.
        Return(new PopupDirector.DirectorParameters { userRecord = user, hadPlayedBasicTutorial = true, hasPlayedBasicTutorial = true });
        Assert.Null(Popup("BasicTutorialComplete"));

        // A level reached (2, the last known 1): the level-up popup shows level 2 and comes in.
        var levelUp = Popup("LevelUp").GetComponent<DisplayLevelPrefab>();
        bool came = false;
        // The start of the bring-in transition marks the popup's arrival.
        levelUp.GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionStartDelegate(t => came = true);
        DisplayLevelPrefab.SetLastKnownPlayerLevel(1);
        MetaScene.User.Lvl = 2; MetaScene.User.NextLvlXP = 100;
        Return(new PopupDirector.DirectorParameters { userRecord = MetaScene.User, hadPlayedBasicTutorial = true, hasPlayedBasicTutorial = true, leveledUp = true });
        Assert.True(PlayerLoop.RunUntil(() => came, 300));
        // Only the entry for the new level shows; the entry for the old level stays hidden.
        Assert.False(levelUp.LevelInfoPrefabList[2].GetComponent<SpriteText>().IsHidden());
        Assert.True(levelUp.LevelInfoPrefabList[1].GetComponent<SpriteText>().IsHidden());
    }
}
