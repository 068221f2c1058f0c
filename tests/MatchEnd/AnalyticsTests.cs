// Job 39 (anti-cheat and analytics; its job test is in tests/Match): the server's match summary for the metrics store.
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;
using Xunit;

[Collection("Engine")]
public class EndAnalyticsTests
{
    static PlayerNode Pilot(long id, int team, bool bot = false)
    {
        var p = new PlayerNode { m_IsBot = bot };
        p.Metrics.EndAccountID = id; p.Metrics.Team = team;
        return p;
    }

    [Fact]
    public void FinishMatch_OnTheServerOnly_SavesEachPlayerWithMinimumIgc_SpeedHackCount_AndClampedLatency()
    {
        EndScene.Reset();
        var saved = new List<SaveMatch>();
        Messenger<SaveMatch, QuavaVoAPI.QueuedRequest>.AddListener(EndScene.Ears, "EndAPI:MetricsSaveMatch", (ref SaveMatch m, ref QuavaVoAPI.QueuedRequest r) => saved.Add(m));
        var cheat = Pilot(1, 0);
        cheat.Metrics.IgcEarned = 10.7f; cheat.Metrics.SpeedHackTriggers = 3; cheat.Metrics.SpeedHackBans = 1; cheat.Metrics.AvgLatency = 40000;
        var players = new ArrayList { cheat, Pilot(-2, 1, bot: true) };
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
            EndScene.Reset();
        }
    }
}
