// Job 8: after sign-in: the daily dice game, and missions completed from the menus (the news: tests/Menu/HomeTests.cs).
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BootMetaTests : BootTest
{
    static PanelDaily Daily()
    {
        var go = new GameObject("daily");
        go.SetActive(false);
        go.AddComponent<UIPanel>();
        var daily = go.AddComponent<PanelDaily>();
        daily.m_Dice = new DailyGameDie[0];
        daily.m_DayLabels = daily.m_DailyStatus = new SpriteText[0];
        daily.m_DailyStatusLocalKeys = new string[0];
        daily.m_CrystalRewardText = BootScene.Label(null, go.transform);
        daily.m_RewardsSummary = BootMenuTests.Panel("summary", go.transform);
        go.SetActive(true);
        return daily;
    }

    [Fact]
    public void DailyDice_RollPaysTheDiceRewards_AndATooEarlyRollOpensAMessageBox()
    {
        BootScene.Reset();
        string reply = "{\"success\":true,\"Igc\":31,\"MatchToken\":\"045\"}";
        using var server = BootScene.SignIn("", (path, q, b) => path == "account/offlineaction" ? reply : null);
        var daily = Daily();
        var prefab = PlayerLoop.MakePrefab("MessageBox_YesNo", go => go.AddComponent<UIPanel>());
        BootMenuTests.MainMenu((MainMenuManager.Menu.MessageBoxYesNo, new MainMenuManager.PanelEntry { prefabPanel = prefab.GetComponent<UIPanel>() }));
        var roll = new GameObject("roll").AddComponent<UIButton>();
        roll.scriptWithMethodToInvoke = daily;
        roll.methodToInvoke = "PlayDice";
        PlayerLoop.RunFrames(1);

        BootScene.Tap(roll);
        Assert.True(BootScene.RunUntil(() => daily.m_RewardsSummary.gameObject.activeSelf, 3000));
        Assert.Contains("oAction=5", server.Requests.Find(r => r.StartsWith("account/offlineaction?")));
        Assert.Equal("31", daily.m_CrystalRewardText.Text);
        QuavaVoAPIModels.UserRecord user = QuavaVoAPIUtilities.GetCurrentUser();
        Assert.Equal(131, user.IgcBalance);
        Assert.Equal(3, user.DailyConsecutive);

        reply = "{\"success\":false,\"error\":9}";
        BootScene.Tap(roll);
        Assert.True(BootScene.RunUntil(() => GameObject.Find("MessageBox_YesNo") != null));
        Assert.False(daily.m_RewardsSummary.gameObject.activeSelf);
    }

    [Fact]
    public void Mission_VisitingItsMenuCompletesIt_AndClaimingSavesItAsDone()
    {
        BootScene.Reset();
        using var server = BootScene.SignIn("{\"OptionID\":900,\"Type\":\"missions\",\"Name\":\"Visit the shop\",\"Extras\":{\"mission\":\"menu*shop\"}}");
        var shop = BootMenuTests.Panel("Shop");
        BootMenuTests.MainMenu((MainMenuManager.Menu.Shop, new MainMenuManager.PanelEntry { scenePanel = shop, type = MainMenuManager.PanelEntry.Type.MAIN_PANEL }));
        var done = new List<int>();
        Messenger<int>.AddListener(new GameObject("ears"), MsgKeys.MissionComplete, (ref int id) => done.Add(id));
        PlayerLoop.RunFrames(1);
        MissionManager.Init();
        Assert.Equal(900, MissionManager.GetCurrentMission().Option.OptionID);
        Assert.Equal(900, GlobalSettings.GetCurrentMission());

        var lord = MainMenuManager.Menu.Lord;
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref lord);
        Assert.False(MissionManager.IsMissionComplete());
        var m = MainMenuManager.Menu.Shop;
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref m);
        Assert.True(MissionManager.IsMissionComplete());
        int id = 900; QuavaVoAPIModels.UserOption saved = null;
        Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref id, ref saved);
        Assert.Contains("\"Completed\":true", saved.Data);

        MissionManager.ClaimCurrentReward();
        Assert.Equal(new[] { 900 }, done);
        Assert.True(QuavaVoAPIUtilities.GetHasOption(900));
    }

    [Fact]
    public void Popups_ReturningToTheMenuShowsOnePopup_TheAdvancedTutorialBeforeTheBasicOne()
    {
        BootScene.Reset();
        UIPanel basic = BootMenuTests.Panel("basic"), adv = BootMenuTests.Panel("adv");
        BootMenuTests.MainMenu((MainMenuManager.Menu.BasicTutorialComplete, new MainMenuManager.PanelEntry { scenePanel = basic }),
                               (MainMenuManager.Menu.AdvTutorialComplete, new MainMenuManager.PanelEntry { scenePanel = adv }));
        BootScene.Add<PopupDirector>();
        PlayerLoop.RunFrames(1);
        void Return(PopupDirector.DirectorParameters p) => Messenger<PopupDirector.DirectorParameters>.BroadcastToAllListeners("OnReturnToMainMenu", ref p);
        var user = new QuavaVoAPIModels.UserRecord();

        Return(new PopupDirector.DirectorParameters { userRecord = user, hasPlayedBasicTutorial = true, hasPassedAdvTutorial = true });
        Assert.True(adv.gameObject.activeSelf);
        Assert.False(basic.gameObject.activeSelf);
        Return(new PopupDirector.DirectorParameters { userRecord = user, hasPlayedBasicTutorial = true, hadPassedAdvTutorial = true, hasPassedAdvTutorial = true });
        Assert.True(basic.gameObject.activeSelf);
        basic.Dismiss();
        Return(new PopupDirector.DirectorParameters { userRecord = user, hadPlayedBasicTutorial = true, hasPlayedBasicTutorial = true });
        Assert.False(basic.gameObject.activeSelf);
    }
}
