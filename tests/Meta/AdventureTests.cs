// Adventure: pick a stage's challenge, its time challenge fails the run, the paid continue (or the premium currency pack a shortfall offers), hearts, the stage chest.
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaAdventureTests
{
    /// <summary>
    /// Builds a sleeping HeartKeeper with three hearts, its three panels and a resume button that
    /// calls ResumePlay. The panels are dismissed after waking so each test starts with none shown.
    /// </summary>
    static HeartKeeper Stage(out UIButton resume)
    {
        GameObject go = MetaScene.Asleep("hearts");
        var hearts = go.AddComponent<HeartKeeper>();
        hearts.m_Hearts = new GameObject[3];
        for (int i = 0; i < 3; i++) { hearts.m_Hearts[i] = new GameObject("heart" + i); hearts.m_Hearts[i].AddComponent<MeshRenderer>(); }
        hearts.m_DiedPanel = MetaScene.Add<UIPanel>("died", go);
        hearts.m_OutOfLivesPanel = MetaScene.Add<UIPanel>("out", go);
        hearts.m_TimeFailedPanel = MetaScene.Add<UIPanel>("timeFailed", go);
        hearts.m_TimeFailedPanel.deactivateAllOnDismiss = true;
        resume = MetaScene.Button(hearts, "ResumePlay", go);
        MetaScene.Wake(go);
        hearts.m_DiedPanel.Dismiss(); hearts.m_OutOfLivesPanel.Dismiss(); hearts.m_TimeFailedPanel.Dismiss();
        return hearts;
    }

    // The start program's menu and act scenes: act 1's map button lists its stages, a stage's first challenge loads "Act1-BG" with the stage's
    // sub-map; the challenge's time runs out, a paid continue resumes; once won, the act's page offers the next stage (a death's heart: the hearts test).
    [Fact]
    public void Adventure_Act1StageLoads_ItsTimeChallengeFails_PaidContinueResumes_AWinOffersTheNextStage()
    {
        RunMenu.Load();
        Option act = MetaScene.Opt(1210, "act");
        act.Extras["act"] = "1"; act.AutoSet = true; act.Visible = true;
        Option stage = MetaScene.Opt(1211, "stage");
        // "cA1" = "time@1" makes the stage's first challenge a time challenge. Parent and Children
        // link the act and stage both ways.
        stage.Extras["stage"] = "1"; stage.Extras["cA1"] = "time@1"; stage.AutoSet = true; stage.Visible = true; stage.Parent = act;
        act.Children = new Dictionary<int, Option> { { 1211, stage } };
        // A continue costs 20 premium currency. The user starts with none, and 25 later covers it.
        MetaScene.Opt(4513, "continue", pc: 20);
        var continues = MetaScene.Record<int, int, int, int>("EndAPI:RequestStageContinue");
        RunMenu.Press("ButtonAdventure.OnPress");
        RunMenu.Press("Act1.BringInActStages");
        UnityEngine.PlayerLoop.RunFrames(5);
        RunMenu.Press("ActStage(Clone).LoadStage");
        RunMenu.Press("ChallengeButton(Clone).LoadStage");
        UnityEngine.PlayerLoop.RunFrames(5);
        // Act 1, stage 1 gives map "Act1-BG" and sub-map "Act1-1".
        Assert.Equal(("Act1-BG", "Act1-1"), (GlobalSettings.sAdventureMapName, GlobalSettings.sSubMapName));

        try
        {
            ZoneScenes.Register();
            AdventureScenes.Register();
            Object.DontDestroyOnLoad(ZoneScenes.Ships().gameObject);   // the ship registry, which the start scene holds
            TutorialManager.SetTutorialActive(true, TutorialManager.Type.ADVENTURE);   // as the lobby client's offline start loads it
            Application.LoadLevel(GlobalSettings.sAdventureMapName);
            UnityEngine.PlayerLoop.RunFrames(10);
            Assert.NotNull(GameObject.Find("Stage"));   // the sub-map came in (its chest waits for the stage's end)
            HeartKeeper hearts = Object.FindObjectOfType<HeartKeeper>();
            // Enough frames for the time challenge to fail. The failure panel pauses the game
            // (time scale 0).
            UnityEngine.PlayerLoop.RunFrames(150);
            Assert.True(hearts.m_TimeFailedPanel.gameObject.activeSelf);
            Assert.Equal(0f, Time.timeScale);

            // Short of premium currency: the stage's purchase box offers the backend catalogue's real-money pack of it (the purchase stays unpaid).
            foreach (var o in new Backend.Store(null, "127.0.0.1").Options.Values)
            {
                // Catalogue options go into the same dictionary the queries read. TryAdd keeps the
                // test's own options (1210, 1211, 4513) where IDs clash. Each option gets a fresh
                // UserOption so user lookups find one.
                Option option = Newtonsoft.Json.JsonConvert.DeserializeObject<Option>(o.ToJsonString());
                option.UserValues = new UserOption(option.OptionID);
                MetaScene.Options.TryAdd(option.OptionID, option);
            }
            Messenger<Dictionary<int, Option>>.AddListener(MetaScene.Api, "EndAPI:GetAllOptions", (ref Dictionary<int, Option> d) => d = MetaScene.Options);
            RunMenu.Press("AdventureUI.PlayerRestart");
            // With no premium currency, a restart sends no continue request.
            Assert.Empty(continues);
            var box = GameObject.Find("PurchaseDialog").GetComponent<PurchaseDialogListener>();
            Option pack = Assert.Single(MetaScene.Options.Values, o => o.Name == box._itemNameText.Text);
            // The pack offered must cover the 20 a continue costs.
            Assert.True(pack.IapCost > 0 && pack.PcReward >= 20 && box._panelBuyWithIap.gameObject.activeSelf);
            RunMenu.Press("PurchaseDialog.OnCancel");

            MetaScene.User.PcBalance = 25;
            RunMenu.Press("AdventureUI.PlayerRestart");
            // 25 covers the 20, so this time a continue is requested.
            Assert.Equal(new[] { (1, 1, 0, 0) }, continues);
            var answer = new StageContinueResponse { success = true };
            Messenger<StageContinueResponse>.BroadcastToAllListeners("StageContinueResponse", ref answer);
            Assert.False(hearts.m_TimeFailedPanel.gameObject.activeSelf);
            // A successful answer closes the panel and unpauses.
            Assert.Equal(1f, Time.timeScale);

            // The stage won (its star kept on the stage's user option, as the backend stores it): back in the menu, the act's page offers stage 1-2's unlock for its price.
            Option next = MetaScene.Options[1212];
            next.Parent = act; act.Children[1212] = next;
            act.UserValues.Children = new Dictionary<int, UserOption> { { 1211, new UserOption(1211) { Data = "{\"Difficulty\":[{\"Stars\":[1,0,0,0,0]}]}" } } };
            Application.LoadLevel("UI - Main Menu");
            UnityEngine.PlayerLoop.RunFrames(5);
            RunMenu.Press("ButtonAdventure.OnPress");
            RunMenu.Press("Act1.BringInActStages");
            UnityEngine.PlayerLoop.RunFrames(5);
            ActStageItem second = System.Array.Find(GameObject.Find("PanelAct").GetComponentsInChildren<ActStageItem>(), s => s.m_StageTitle.Text.StartsWith("1-2"));
            Assert.True(second.m_UnlockMode[0].activeSelf);
            Assert.Equal("10", second.m_UnlockPcCost.Text);
        }
        finally
        {
            // The stage load changed these globals, so they are set back whatever the outcome.
            Time.timeScale = 1f;
            GlobalSettings.sAdventureMapName = GlobalSettings.sSubMapName = string.Empty;
            TutorialManager.SetTutorialActive(false, TutorialManager.Type.NOT_SET);
            OfflineManager.SetOfflineMode(false);
        }
    }

    [Fact]
    public void Hearts_EachDeathTakesOne_ChestRewardsOnce()
    {
        MetaScene.Reset();
        var boosts = MetaScene.Record<int[]>("GotBoostsFromChest");
        var chests = MetaScene.Record<int, int, int, int>("EndAPI:RequestStageChest");
        HeartKeeper hearts = Stage(out UIButton resume);
        for (int death = 1; death <= 3; death++)
        {
            Messenger.BroadcastToAllListeners("LocalPlayerDied");
            // Hearts go from last to first: death 1 hides heart 2, death 3 hides heart 0.
            Assert.False(hearts.m_Hearts[3 - death].GetComponent<Renderer>().enabled);
            Assert.True(hearts.m_DiedPanel.gameObject.activeSelf);
            MetaScene.Tap(resume);
            Assert.Equal(1f, Time.timeScale);
        }
        // A fourth death, with no hearts left, shows out-of-lives instead of the died panel.
        Messenger.BroadcastToAllListeners("LocalPlayerDied");
        Assert.True(hearts.m_OutOfLivesPanel.gameObject.activeSelf);
        // Out-of-lives has no resume, so the time scale is set back by hand before the chest part.
        Time.timeScale = 1f;

        // These name the act and stage the chest request is for.
        GlobalSettings.sAdventureAct = 1; GlobalSettings.sAdventureStage = 3;
        MetaScene.Add<BoostCollectable>("chest");
        UnityEngine.PlayerLoop.RunFrames(1);
        // Adding the chest sends exactly one chest request.
        Assert.Equal(1, chests.Count);
        var opened = new StageChestResponse { AlreadyOpened = true, RewardOptionIDs = new[] { 7 } };
        Messenger<StageChestResponse>.BroadcastToAllListeners("StageChestResponse", ref opened);
        // An already-opened chest grants nothing.
        Assert.Empty(boosts);
        opened.AlreadyOpened = false;
        Messenger<StageChestResponse>.BroadcastToAllListeners("StageChestResponse", ref opened);
        // A fresh chest passes its reward IDs on as boosts.
        Assert.Equal(new[] { 7 }, boosts[0]);
    }

    [Fact]
    public void ChallengeNeedingItems_ShowsDontOwn_AndBuyNowOpensTheMissingOne()
    {
        MetaScene.Reset();
        var details = MetaScene.Record<int>("OpenWebDetails");
        MetaScene.Opt(30, "ship", count: 1);
        MetaScene.Opt(31, "weapon");
        Option stage = MetaScene.Opt(120, "stage");
        // Needs options 30 and 31. Only 30 is held (count 1), so the button shows "don't own" and
        // BuyNow opens 31.
        stage.Extras["cA1"] = "require@30,31";
        GameObject cm = MetaScene.Asleep("challenges");
        cm.AddComponent<ChallengeManager>().m_ChallengeList = new[] { new ChallengeManager.ChallengeEntry { label = "require", challenge = PlayerLoop.MakePrefab("req").AddComponent<ChallengeRequire>() } };
        MetaScene.Wake(cm);
        var pick = MetaScene.Add<PanelActChallengeButton>("easy1");
        pick.m_ShowDontOwn = new[] { new GameObject("buyNow") };
        pick.m_ShowUnlocked = new[] { new GameObject("play") };
        pick.SetFromOption(stage, 1, 2, 0, 0);
        Assert.True(pick.m_ShowDontOwn[0].activeSelf);
        Assert.False(pick.m_ShowUnlocked[0].activeSelf);
        pick.BuyNow();
        Assert.Equal(new[] { 31 }, details);
    }
}
