// Job 39: anti-cheat and analytics (both live across scene loads; the analytics area follows the match being entered).
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchAnalyticsTests
{
    static void Static(System.Type t, string field, object value)
        => t.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

    [Fact]
    public void AntiCheatAndAnalytics_OutliveSceneLoads_AndTheAreaFollowsTheMatchEntered()
    {
        MatchScene.Reset();
        Static(typeof(CheatDetectionHandler), "sm_This", null);
        Static(typeof(MetricsAPI), "s_Init", false);
        try
        {
            GameObject tracker = PlayerLoop.MakePrefab("GA_Tracker");
            PlayerLoop.RegisterScene("Zone-T4Test", () =>
            {
                MatchScene.Add<CheatDetectionHandler>("anticheat (scene copy)");
                MatchScene.Add<MetricsAPI>("metrics (scene copy)");
            });
            CheatDetectionHandler guard = MatchScene.Add<CheatDetectionHandler>("anticheat");
            MetricsAPI metrics = MatchScene.Inactive("metrics").AddComponent<MetricsAPI>();
            metrics.m_GameAnalyticsEnabled = true; metrics.m_GameAnalyticsTracker = tracker;
            metrics.m_GameAnalyticsPlatforms = new[] { PlatformExtraInfo.GetPlatform(true) };
            metrics.gameObject.SetActive(true);
            MatchScene.Run(0.1f);
            string host = "127.0.0.1"; long id = 42; string token = "t", lang = "en";
            Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref host, ref id, ref token, ref lang);
            Assert.NotNull(GameObject.Find("GA_Tracker(Clone)"));   // analytics started on sign-in

            MetricsAPI.SetPendingGameStart("Zone-T4Test", NetworkLobbyBase.GameType.BATTLE, "DOTA", new NetworkLobby_Client.PlayerInfo());
            Application.LoadLevel("Zone-T4Test");
            MatchScene.Run(0.1f);
            Assert.Equal("Zone-T4Test-DOTA", GA.SettingsGA.CustomArea);
            Assert.Null(MetricsAPI.s_PendingArea);
            Assert.Same(guard, Assert.Single(Object.FindObjectsOfType<CheatDetectionHandler>()));   // the scene's copy went
            Assert.Same(metrics, Assert.Single(Object.FindObjectsOfType<MetricsAPI>()));
            Assert.Empty(MatchScene.Errors);
        }
        finally
        {
            MetricsAPI.s_MetricsEnabled = false;
            Static(typeof(MetricsAPI), "s_GameAnalyticsTracking", false);
        }
    }
}
