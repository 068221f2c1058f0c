// Job 34 (tutorial; its job test is in tests/Match): popup timing, skipped steps, late listeners, and completion at match end.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EndTutorialTests
{
    static TutorialPopup Popup(string id, string next, float minTime, float maxTime = 0f)
    {
        var p = EndScene.Off<TutorialPopup>("popup " + id);
        p.gameObject.AddComponent<UIPanel>();
        p.m_SequenceID = id; p.m_NextSequence = next; p.m_MinTimeBeforeDismiss = minTime; p.m_MaxTimeToDismiss = maxTime;
        return p;
    }

    static TutorialManager Manager()
    {
        var ship = new GameObject("ship");
        Messenger<GameObject>.AddListener(ship, "GetPlayerShip", (ref GameObject s) => s = ship);
        return EndScene.Add<TutorialManager>("TutorialManager");
    }

    [Fact]
    public void Tutorial_EarlyDismissWaitsOutTheMinimum_LockedControlsComeBack_TimedStepCountsDown_AndCompletionAwaitsTheAccount()
    {
        EndScene.Reset();
        TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
        var shown = EndScene.Record<string>("TutorialSequenceActivated");
        var closed = EndScene.Record<string>("TutorialSequenceDeactivated");
        var locks = EndScene.Record<bool>("SetPlayerControlsLocked");
        var timers = EndScene.Record<string, float>(MsgKeys.MissionTimerUpdate);
        var options = new List<int>();
        Messenger<int, int, float, string>.AddListener(EndScene.Ears, "EndAPI:SetOption", (ref int id, ref int a, ref float b, ref string c) => options.Add(id));
        Manager().m_TutorialCompletionAchievement = Constants.Achievements.Advanced;
        var move = Popup("move", "shoot", 1f);
        move.m_IsFirstSequence = true; move.m_GenericDismissEvent = "PlayerMoved"; move.m_LockControls = true;
        EndScene.Wake(move);
        EndScene.Wake(Popup("shoot", "", 0f, 2f));
        PlayerLoop.RunFrames(2);
        Assert.Equal(0.25f, BasicEffect.m_BasicEffectVolumeScalar);
        Assert.Equal(new[] { true }, locks);

        Messenger.BroadcastToAllListeners("PlayerMoved");   // too early: kept until the popup has shown 1 s
        PlayerLoop.RunFrames(2);
        Assert.Empty(closed);
        EndScene.Run(1f);
        Assert.Equal(new[] { "move" }, closed);
        Assert.Equal(new[] { true, false }, locks);
        Assert.Equal(new[] { "move", "shoot" }, shown);
        Assert.Contains(timers, t => t.Item1 == "shoot" && t.Item2 > 1f && t.Item2 < 2f);
        EndScene.Run(2f);                                  // the timed step closes itself
        Assert.Equal(new[] { "move", "shoot" }, closed);
        Assert.Equal(("shoot", 0f), timers[timers.Count - 1]);

        var awards = new List<Constants.Achievements>();
        var listener = new GameObject("achievements");
        Messenger<Constants.Achievements>.AddListener(listener, "AchieveMatchEnd", (ref Constants.Achievements a) => awards.Add(a));
        bool menuLoaded = false;
        PlayerLoop.RegisterScene("UI - Main Menu", () => menuLoaded = true);
        long account = -999;   // not signed in yet: the award waits for the account
        Messenger<GameObject, long>.BroadcastToAllListeners("TutorialMatchEndAchievements", ref listener, ref account);
        Assert.Empty(awards);
        EndScene.Answer("EndAPI:GetUserInfo", new QuavaVoAPIModels.UserRecord { EndAccountID = 42 });
        Messenger.BroadcastToAllListeners("EndAPI:LoadUserInfoComplete");
        PlayerLoop.RunFrames(2);
        Assert.Equal(new[] { Constants.Achievements.Advanced }, awards);
        Assert.Equal(new[] { 172 }, options);
        Assert.True(menuLoaded);
        EndScene.Reset();
    }

    [Fact]
    public void Tutorial_PopupWithFailedConditionsPassesOn_LateListenersCatchUp_AndNoTutorialRemovesThem()
    {
        EndScene.Reset();
        TutorialManager.SetTutorialActive(true, TutorialManager.Type.ADVANCED);
        var shown = EndScene.Record<string>("TutorialSequenceActivated");
        Manager();
        var gone = new GameObject("gone");
        gone.SetActive(false);
        var guard = Popup("guard", "fight", 0f);
        guard.m_IsFirstSequence = true; guard.m_Conditions.AllOfTheseObjectsMustBeAlive = new[] { gone };
        EndScene.Wake(guard);
        EndScene.Wake(Popup("fight", "", 0f));
        PlayerLoop.RunFrames(2);
        Assert.Equal(new[] { "fight" }, shown);

        var late = EndScene.Off<TutorialListener>("late");
        late.m_SequenceID = "fight"; late.m_Visible = TutorialListener.Visibility.NOT_DURING_SEQUENCE;
        var look = late.gameObject.AddComponent<MeshRenderer>();
        EndScene.Wake(late);
        PlayerLoop.RunFrames(1);
        Assert.False(look.enabled);

        TutorialManager.SetTutorialActive(false);
        var outside = EndScene.Wake(EndScene.Off<TutorialListener>("outside"));
        PlayerLoop.RunFrames(1);
        Assert.False(outside.gameObject.activeSelf);
        EndScene.Reset();
    }
}
