// Job 39: anti-cheat and analytics — the run/ boot scene holds the analytics hub (metrics on) and the anti-cheat handler; both outlive
// the load of a match zone, whose copies (the boot scene loaded again) go, and the analytics area follows the match entered.
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchAnalyticsTests
{
    static void Static(System.Type t, string field, object value)
        => t.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

    [Fact]
    public void BootScene_HoldsAnalyticsAndAntiCheat_TheyOutliveSceneLoads_AndTheAreaFollowsTheMatch()
    {
        MatchScene.Reset();
        Static(typeof(CheatDetectionHandler), "sm_This", null);
        Static(typeof(MetricsAPI), "s_Init", false);
        try
        {
            BootScenes.Register(new BootScenes.Options { ApiUrl = "http://127.0.0.1:9/" });
            ZoneScenes.Register();
            Application.LoadLevel("Zone-Startup");
            MatchScene.Run(0.2f);
            CheatDetectionHandler guard = Object.FindObjectOfType<CheatDetectionHandler>();
            MetricsAPI metrics = Object.FindObjectOfType<MetricsAPI>();
            Assert.True(MetricsAPI.s_MetricsEnabled);   // analytics calls no longer return early

            OfflineManager.SetOfflineMode(true);
            MetricsAPI.SetPendingGameStart("Zone-MOBA", NetworkLobbyBase.GameType.BATTLE, "DOTA", new NetworkLobby_Client.PlayerInfo());
            Application.LoadLevel("Zone-MOBA");
            MatchScene.Run(0.2f);
            Assert.Null(MetricsAPI.s_PendingArea);   // taken as the area on the zone's load
            Application.LoadLevel("Zone-Startup");
            MatchScene.Run(0.2f);
            Assert.Same(guard, Assert.Single(Object.FindObjectsOfType<CheatDetectionHandler>()));
            Assert.Same(metrics, Assert.Single(Object.FindObjectsOfType<MetricsAPI>()));
        }
        finally
        {
            MetricsAPI.s_MetricsEnabled = false;
            OfflineManager.SetOfflineMode(false);
        }
    }
}
