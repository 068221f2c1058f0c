// Job 34: tutorial — the run/ tutorial zone, loaded as the lobby client loads it (tutorial on, no offline mode set): it plays offline,
// the welcome's Play starts the flight step with its gate in view, flying through the gate moves on, and the last step ends the
// match, which saves the tutorial as done (option 172).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchTutorialTests
{
    [Fact]
    public void TutorialZone_PlaysOffline_StepsAdvanceOnPlayAndTheGate_EndSavesCompletion()
    {
        MatchScene.Reset();
        Object.DontDestroyOnLoad(MatchScene.Ears);
        OfflineManager.SetOfflineMode(false);
        TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
        try
        {
            ZoneScenes.Register();
            ZoneScenes.Ships();
            MatchScene.Answer("EndAPI:IsUserLoaded", true);
            var shown = MatchScene.Record<string>("TutorialSequenceActivated");
            var saved = MatchScene.Record<int, int, float, string>("EndAPI:SetOption");
            Application.LoadLevel("Zone-Tutorial");
            PlayerLoop.RunUntil(() => (ZoneMatch.Me = ZoneMatch.Players().Find(p => p.m_IsMe)) != null && ZoneMatch.Ship(ZoneMatch.Me) != null, 600);
            ZoneMatch.Me.Metrics.EndAccountID = 42;   // the signed-in account
            MatchScene.Run(1.5f);
            Assert.True(OfflineManager.IsOfflineMode());
            Assert.Equal(new[] { "welcome" }, shown);
            Renderer gate = GameObject.Find("TutorialGate").GetComponent<Renderer>();
            Assert.False(gate.enabled);

            MatchScene.Tap(GameObject.Find("TutorialWelcome/Play").GetComponent<UIButton>(), 2);
            Assert.Equal(new[] { "welcome", "fly" }, shown);
            Assert.True(gate.enabled);
            ZoneMatch.Ship(ZoneMatch.Me).transform.position = gate.transform.position;
            MatchScene.Run(1.5f);
            Assert.Equal(new[] { "welcome", "fly", "done" }, shown);
            Assert.True(Object.FindObjectOfType<GameMode>().m_GameOver);
            Assert.Equal(172, Assert.Single(saved).Item1);
            Assert.Empty(MatchScene.Errors);
        }
        finally { TutorialManager.SetTutorialActive(false); }
    }
}
