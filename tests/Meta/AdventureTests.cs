// Job 17: adventure: pick a stage's challenge, its time challenge fails the run, hearts and the paid continue, the stage chest.
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaAdventureTests
{
    static HeartKeeper Stage(out UIButton resume, out UIButton restart)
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
        restart = MetaScene.Button(hearts, "PlayerRestart", go);
        MetaScene.Wake(go);
        hearts.m_DiedPanel.Dismiss(); hearts.m_OutOfLivesPanel.Dismiss(); hearts.m_TimeFailedPanel.Dismiss();
        MetaScene.Opt(4513, "continue", pc: 20);
        return hearts;
    }

    [Fact]
    public void Adventure_StageChallengeTimesOut_PaidContinueResumes()
    {
        MetaScene.Reset();
        MetaScene.Opt(100, "act").Extras["act"] = "1";
        Option stage = MetaScene.Opt(120, "stage");
        stage.Extras["stage"] = "2"; stage.Extras["cB1"] = "time@90";
        MetaScene.Options[100].Children = new Dictionary<int, Option> { { 120, stage } };
        float elapsed = 0;
        Messenger<float>.AddListener(MetaScene.Api, MsgKeys.GetGameTimeElapsed, (ref float t) => t = elapsed);
        var continues = MetaScene.Record<int, int, int, int>("EndAPI:RequestStageContinue");
        var locks = MetaScene.Record<bool>("SetPlayerControlsLocked");
        GameObject cm = MetaScene.Asleep("challenges");
        cm.AddComponent<ChallengeManager>().m_ChallengeList = new[] { new ChallengeManager.ChallengeEntry { label = "time", challenge = PlayerLoop.MakePrefab("time").AddComponent<ChallengeTime>() } };
        MetaScene.Wake(cm);
        var pick = MetaScene.Add<PanelActChallengeButton>("normal1");
        pick.SetFromOption(stage, 1, 2, 0, 1);
        pick.LoadStage();
        Assert.Equal("Act1-2", GlobalSettings.sSubMapName);

        // In the stage: the map load activates the chosen challenge.
        HeartKeeper hearts = Stage(out UIButton resume, out UIButton restart);
        Assert.True(ChallengeManager.Instance.ActivateChallenges(GlobalSettings.sAdventureAct, GlobalSettings.sAdventureStage, GlobalSettings.sAdventureChallenge, GlobalSettings.sAdventureDifficulty));
        UnityEngine.PlayerLoop.RunFrames(2);
        Assert.False(hearts.m_TimeFailedPanel.gameObject.activeSelf);
        elapsed = 91;
        UnityEngine.PlayerLoop.RunFrames(2);
        Assert.True(hearts.m_TimeFailedPanel.gameObject.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(new[] { true }, locks);

        MetaScene.User.PcBalance = 25;
        MetaScene.Tap(restart);
        MetaScene.Tap(restart);   // one request until the answer
        Assert.Equal(new[] { (1, 2, 1, 0) }, continues);
        var answer = new StageContinueResponse { success = true };
        Messenger<StageContinueResponse>.BroadcastToAllListeners("StageContinueResponse", ref answer);
        Assert.False(hearts.m_TimeFailedPanel.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(new[] { true, false }, locks);
    }

    [Fact]
    public void Hearts_EachDeathTakesOne_ContinueWithoutFundsOffersBucks_ChestRewardsOnce()
    {
        MetaScene.Reset();
        var buys = MetaScene.Record<int, PurchaseDialogListener.Currency>("PurchaseDialog");
        var continues = MetaScene.Record<int, int, int, int>("EndAPI:RequestStageContinue");
        var boosts = MetaScene.Record<int[]>("GotBoostsFromChest");
        var chests = MetaScene.Record<int, int, int, int>("EndAPI:RequestStageChest");
        Option bucks = MetaScene.Opt(900, "dragonbucks");
        bucks.IapCost = 199; bucks.PcReward = 50; bucks.Visible = true;
        Messenger<Dictionary<int, Option>>.AddListener(MetaScene.Api, "EndAPI:GetAllOptions", (ref Dictionary<int, Option> d) => d = MetaScene.Options);
        HeartKeeper hearts = Stage(out UIButton resume, out UIButton restart);
        for (int death = 1; death <= 3; death++)
        {
            Messenger.BroadcastToAllListeners("LocalPlayerDied");
            Assert.False(hearts.m_Hearts[3 - death].GetComponent<Renderer>().enabled);
            Assert.True(hearts.m_DiedPanel.gameObject.activeSelf);
            MetaScene.Tap(resume);
            Assert.Equal(1f, Time.timeScale);
        }
        Messenger.BroadcastToAllListeners("LocalPlayerDied");
        Assert.True(hearts.m_OutOfLivesPanel.gameObject.activeSelf);
        MetaScene.User.PcBalance = 5;
        MetaScene.Tap(restart);
        Assert.Empty(continues);
        Assert.Equal(new[] { (900, PurchaseDialogListener.Currency.AUTO) }, buys);
        Time.timeScale = 1f;

        GlobalSettings.sAdventureAct = 1; GlobalSettings.sAdventureStage = 3;
        MetaScene.Add<BoostCollectable>("chest");
        UnityEngine.PlayerLoop.RunFrames(1);
        Assert.Equal(1, chests.Count);
        var opened = new StageChestResponse { AlreadyOpened = true, RewardOptionIDs = new[] { 7 } };
        Messenger<StageChestResponse>.BroadcastToAllListeners("StageChestResponse", ref opened);
        Assert.Empty(boosts);
        opened.AlreadyOpened = false;
        Messenger<StageChestResponse>.BroadcastToAllListeners("StageChestResponse", ref opened);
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
