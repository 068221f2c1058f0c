// Tutorial — a new player's first start against the backend stand-in opens the run/ tutorial zone: it plays offline,
// the welcome's Play starts the flight step with its gate in view, flying through the gate moves on, and the last step names the
// player's team the winner and ends the match (the victory panel), which saves the tutorial as done (option 172); popup timing, skipped steps and late listeners; the gate's exit message waits for the player to leave.
using UnityEngine;
using Xunit;

/// <summary>
/// Shares the "Engine" xUnit collection with the other engine tests, so xUnit never runs them in
/// parallel; each test changes static scene, player-loop and tutorial state.
/// </summary>
[Collection("Engine")]
public class MatchTutorialTests
{
    [Fact]
    public void TutorialZone_PlaysOffline_StepsAdvanceOnPlayAndTheGate_EndSavesCompletion()
    {
        MatchScene.Reset();
        // The finally block runs even when an assert throws, so the backend process is killed, the
        // data path is restored and the tutorial flag is cleared before the next test.
        try
        {
            // With tutorial set, SignIn waits for the loaded level to be "Zone-Tutorial" instead
            // of for the main menu and its options.
            MenuBoot.SignIn(tutorial: true);   // a new player's first start
            MatchScene.Listen();
            var shown = MatchScene.Record<string>("TutorialSequenceActivated");
            var saved = MatchScene.Record<int, int, float, string>("EndAPI:SetOption");
            // SignIn left the loop paced for wall-clock web requests; the offline tutorial can now
            // run as fast as frames go.
            PlayerLoop.Paced = false;
            // The condition assigns ZoneMatch.Me while it polls, so later lines can use the local
            // player and its ship once either is found, within 600 frames.
            PlayerLoop.RunUntil(() => (ZoneMatch.Me = ZoneMatch.Players().Find(p => p.m_IsMe)) != null && ZoneMatch.Ship(ZoneMatch.Me) != null, 600);
            MatchScene.Run(1.5f);
            Assert.True(OfflineManager.IsOfflineMode());
            Assert.True(GameObject.Find("TutorialWelcome").activeInHierarchy);
            Renderer gate = GameObject.Find("TutorialGate").GetComponent<Renderer>();
            // The gate's renderer stays off until the flight step turns it on.
            Assert.False(gate.enabled);

            MatchScene.Tap(GameObject.Find("TutorialWelcome/Play").GetComponent<UIButton>(), 2);
            Assert.Equal(new[] { "fly" }, shown);
            Assert.True(gate.enabled);
            // Placing the ship on the gate stands in for flying through it; the gate's trigger
            // then advances the tutorial.
            ZoneMatch.Ship(ZoneMatch.Me).transform.position = gate.transform.position;
            MatchScene.Run(1.5f);
            Assert.Equal(new[] { "fly", "done" }, shown);
            Assert.True(Object.FindObjectOfType<GameMode>().m_GameOver);
            Assert.True(HudScenes.InView(GameObject.Find("PanelVictory")));   // the player's team named the winner
            Assert.False(HudScenes.InView(GameObject.Find("PanelDefeat")));
            // Each recorded SetOption call is a tuple whose first item is the option id, so this
            // only checks that option 172 was written.
            Assert.Contains(saved, o => o.Item1 == 172);   // beside the mission's progress (1000) the match end counts
            Assert.Empty(MatchScene.Errors);
        }
        finally
        {
            MenuBoot.Cleanup();
            // Clears the tutorial flag so the next test does not start in tutorial mode.
            TutorialManager.SetTutorialActive(false);
        }
    }

    [Fact]
    public void TutorialGate_SendsItsExitMessageWhenThePlayerLeaves_NotWhenAnotherColliderDoes()
    {
        MatchScene.Reset();
        try
        {
            MenuBoot.SignIn(tutorial: true);
            MatchScene.Listen();
            PlayerLoop.Paced = false;
            PlayerLoop.RunUntil(() => (ZoneMatch.Me = ZoneMatch.Players().Find(p => p.m_IsMe)) != null && ZoneMatch.Ship(ZoneMatch.Me) != null, 600);
            GameObject gate = GameObject.Find("TutorialGate");
            // A test-only message name means the counter only sees this gate listener's exit
            // broadcast.
            gate.GetComponent<TutorialListener>().m_TriggerExitBroadcastMessage = "TutorialGateLeft";
            var left = MatchScene.Count("TutorialGateLeft");
            MatchScene.Tap(GameObject.Find("TutorialWelcome/Play").GetComponent<UIButton>(), 2);
            GameObject ship = ZoneMatch.Ship(ZoneMatch.Me);
            ship.transform.position = gate.transform.position;   // the player flies in and stays
            // Unity only raises trigger events when one of the two colliders has a rigidbody; a
            // kinematic one stays where the test puts it.
            var rock = MatchScene.Add<Rigidbody>("rock");
            rock.isKinematic = true;
            rock.gameObject.AddComponent<SphereCollider>();
            rock.transform.position = gate.transform.position;
            MatchScene.Run(0.5f);
            // The rock leaving the gate fires a trigger exit too, which must not count as the
            // player leaving.
            rock.transform.position = new Vector3(0f, 0f, 1000f);   // something else passes through
            MatchScene.Run(0.5f);
            Assert.Empty(left);
            // Only the player's ship leaving the gate sends the message, exactly once.
            ship.transform.position = new Vector3(0f, 0f, -1000f);
            MatchScene.Run(0.5f);
            Assert.Single(left);
        }
        finally
        {
            MenuBoot.Cleanup();
            TutorialManager.SetTutorialActive(false);
        }
    }

    /// <summary>
    /// Each field is set before the tests call MatchScene.Wake on the popup; a maxTime of 0 gives
    /// it no timeout.
    /// </summary>
    static TutorialPopup Popup(string id, string next, float minTime, float maxTime = 0f)
    {
        var p = MatchScene.Off<TutorialPopup>("popup " + id);
        p.gameObject.AddComponent<UIPanel>();
        p.m_SequenceID = id; p.m_NextSequence = next; p.m_MinTimeBeforeDismiss = minTime; p.m_MaxTimeToDismiss = maxTime;
        return p;
    }

    static TutorialManager Manager()
    {
        // Answering "GetPlayerShip" with a bare GameObject gives the manager a player ship without
        // a match.
        var ship = new GameObject("ship");
        Messenger<GameObject>.AddListener(ship, "GetPlayerShip", (ref GameObject s) => s = ship);
        return MatchScene.Add<TutorialManager>("TutorialManager");
    }

    [Fact]
    public void Tutorial_EarlyDismissWaitsOutTheMinimum_LockedControlsComeBack_AndATimedStepCountsDown()
    {
        MatchScene.Reset();
        TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
        var shown = MatchScene.Record<string>("TutorialSequenceActivated");
        var closed = MatchScene.Record<string>("TutorialSequenceDeactivated");
        var locks = MatchScene.Record<bool>("SetPlayerControlsLocked");
        var timers = MatchScene.Record<string, float>(MsgKeys.MissionTimerUpdate);
        Manager();
        var move = Popup("move", "shoot", 1f);
        move.m_IsFirstSequence = true; move.m_GenericDismissEvent = "PlayerMoved"; move.m_LockControls = true;
        MatchScene.Wake(move);
        // This second step has no minimum time and closes itself after 2 s.
        MatchScene.Wake(Popup("shoot", "", 0f, 2f));
        PlayerLoop.RunFrames(2);
        Assert.Equal(0.25f, BasicEffect.m_BasicEffectVolumeScalar);
        Assert.Equal(new[] { true }, locks);

        Messenger.BroadcastToAllListeners("PlayerMoved");   // too early: kept until the popup has shown 1 s
        PlayerLoop.RunFrames(2);
        Assert.Empty(closed);
        // After 1 s the early dismissal is honoured: "move" closes, the lock it took is released
        // (true, then false) and "shoot" opens.
        MatchScene.Run(1f);
        Assert.Equal(new[] { "move" }, closed);
        Assert.Equal(new[] { true, false }, locks);
        Assert.Equal(new[] { "move", "shoot" }, shown);
        // With a 2 s timeout, "shoot" must report, at least once, a remaining time strictly
        // between 1 and 2 seconds.
        Assert.Contains(timers, t => t.Item1 == "shoot" && t.Item2 > 1f && t.Item2 < 2f);
        MatchScene.Run(2f);                                  // the timed step closes itself
        Assert.Equal(new[] { "move", "shoot" }, closed);
        // The final timer update for "shoot" reports 0 remaining.
        Assert.Equal(("shoot", 0f), timers[timers.Count - 1]);
        MatchScene.Reset();
    }

    [Fact]
    public void Tutorial_PopupWithFailedConditionsPassesOn_LateListenersCatchUp_AndNoTutorialRemovesThem()
    {
        MatchScene.Reset();
        TutorialManager.SetTutorialActive(true, TutorialManager.Type.ADVANCED);
        var shown = MatchScene.Record<string>("TutorialSequenceActivated");
        Manager();
        var gone = new GameObject("gone");
        gone.SetActive(false);
        var guard = Popup("guard", "fight", 0f);
        // An inactive object fails the "must be alive" condition, so "guard" is never shown and
        // the manager goes on to "fight".
        guard.m_IsFirstSequence = true; guard.m_Conditions.AllOfTheseObjectsMustBeAlive = new[] { gone };
        MatchScene.Wake(guard);
        MatchScene.Wake(Popup("fight", "", 0f));
        PlayerLoop.RunFrames(2);
        Assert.Equal(new[] { "fight" }, shown);

        // This listener wakes after "fight" is already active; NOT_DURING_SEQUENCE must still hide
        // its renderer at once.
        var late = MatchScene.Off<TutorialListener>("late");
        late.m_SequenceID = "fight"; late.m_Visible = TutorialListener.Visibility.NOT_DURING_SEQUENCE;
        var look = late.gameObject.AddComponent<MeshRenderer>();
        MatchScene.Wake(late);
        PlayerLoop.RunFrames(1);
        Assert.False(look.enabled);

        TutorialManager.SetTutorialActive(false);
        // With no tutorial active, a listener that wakes deactivates its own GameObject.
        var outside = MatchScene.Wake(MatchScene.Off<TutorialListener>("outside"));
        PlayerLoop.RunFrames(1);
        Assert.False(outside.gameObject.activeSelf);
        MatchScene.Reset();
    }
}
