// Anti-cheat and analytics — the run/ boot scene holds the analytics hub (metrics on) and the anti-cheat handler; both outlive
// the load of a match zone, whose copies (the boot scene loaded again) go, and the analytics area follows the match entered, its held
// client event reaching the SDK (GameAnalytics, on for the desktop platforms) once the sign-in has started the trackers;
// the server's match summary for the metrics store.
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchAnalyticsTests
{
    [Fact]
    public void BootScene_HoldsAnalyticsAndAntiCheat_TheyOutliveSceneLoads_AndTheAreaFollowsTheMatch()
    {
        MatchScene.Reset();
        BootScene.Static(typeof(CheatDetectionHandler), "sm_This", null);
        BootScene.Static(typeof(MetricsAPI), "s_Init", false);
        BootScene.Static(typeof(MetricsAPI), "s_GameAnalyticsTracking", false);
        BootScene.Static(typeof(PlatformExtraInfo), "s_Init", false);   // the boot scene's platform (Steam) taken again
        try
        {
            BootScenes.Register(new BootScenes.Options { ApiUrl = "http://127.0.0.1:9/" });
            ZoneScenes.Register();
            Application.LoadLevel("Zone-Startup");
            MatchScene.Run(0.2f);
            CheatDetectionHandler guard = Object.FindObjectOfType<CheatDetectionHandler>();
            MetricsAPI metrics = Object.FindObjectOfType<MetricsAPI>();
            Assert.True(MetricsAPI.s_MetricsEnabled);   // analytics calls no longer return early
            string host = "", token = "", lang = "en"; long id = 1001;
            Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref host, ref id, ref token, ref lang);   // the sign-in's: trackers start

            OfflineManager.SetOfflineMode(true);
            MetricsAPI.SetPendingGameStart("Zone-MOBA", NetworkLobbyBase.GameType.BATTLE, "DOTA", new NetworkLobby_Client.PlayerInfo());
            Application.LoadLevel("Zone-MOBA");
            MatchScene.Run(0.2f);
            Assert.Null(MetricsAPI.s_PendingArea);   // taken as the area on the zone's load, the held client event sent to the desktop's SDK
            Assert.Contains("Player:BATTLE:Zone-MOBA-DOTA", GA.Events);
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

    [Fact]
    public void FinishMatch_OnTheServerOnly_SavesEachPlayerWithMinimumIgc_SpeedHackCount_AndClampedLatency()
    {
        MatchScene.Reset();
        var saved = new List<SaveMatch>();
        Messenger<SaveMatch, QuavaVoAPI.QueuedRequest>.AddListener(MatchScene.Ears, "EndAPI:MetricsSaveMatch", (ref SaveMatch m, ref QuavaVoAPI.QueuedRequest r) => saved.Add(m));
        var cheat = MatchScene.Pilot(1, 0);
        cheat.Metrics.IgcEarned = 10.7f; cheat.Metrics.SpeedHackTriggers = 3; cheat.Metrics.SpeedHackBans = 1; cheat.Metrics.AvgLatency = 40000;
        var players = new ArrayList { cheat, MatchScene.Pilot(-2, 1, bot: true) };
        MetricsAPI.s_MetricsEnabled = true;
        MetricsAPI.SetMatchID(99);
        try
        {
            MetricsAPI.FinishMatch(301f, 0, true, players, new QuavaVoAPI.QueuedRequest());
            Assert.Empty(saved);   // not a server

            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start(); int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            Assert.Equal(uLink.NetworkConnectionError.NoError, uLink.Network.InitializeServer(4, port, port, false));
            MetricsAPI.FinishMatch(301f, 0, true, players, new QuavaVoAPI.QueuedRequest());
            SaveMatch match = Assert.Single(saved);
            Assert.Equal((99L, 301, 0, true), (match.MatchID, match.Length, match.WinningTeam, match.Conceded));
            SaveMatchPlayer p = match.Players[0];
            Assert.Equal(10 + 5 * 4, p.Igc);                                   // earned, plus 4 per whole minute
            Assert.Equal(3 + NetworkHints.m_AllowedTriggersBeforeBan, p.Speedhacks);   // a ban counts as a full set of triggers
            Assert.Equal(short.MaxValue, p.AvgLatency);
            Assert.True(match.Players[1].IsBot);
        }
        finally
        {
            MetricsAPI.s_MetricsEnabled = false;
            uLink.Network.Disconnect();
            MatchScene.Reset();
        }
    }
}
