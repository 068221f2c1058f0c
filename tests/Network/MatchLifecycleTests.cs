// Beside MatchCycleTests: the server's clock waits for players, places newcomers on teams and ends the match
// on time.
using System.Collections;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class NetMatchLifecycleTests : System.IDisposable
{
    public void Dispose() => NetScene.End();

    static T Mode<T>(float timeLimit) where T : GameMode
    {
        var go = new GameObject("mode");
        // Kept inactive until both components are set, so their Awake/OnEnable run with the time
        // limit and the arbiter's mode already in place.
        go.SetActive(false);
        var mode = go.AddComponent<T>();
        mode.m_MatchTimeLimit = timeLimit;
        go.AddComponent<Arbiter>().m_GameMode = mode;
        go.SetActive(true);
        return mode;
    }

    static bool Over()
    {
        bool over = false;
        Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref over);
        return over;
    }

    static PlayerNode OnTeam(int team)
    {
        var node = new PlayerNode();
        node.Metrics.Team = team;
        return node;
    }

    [Fact]
    public void ServerClock_WaitsForPlayers_ThenTimesOut_AndANewPlayerJoinsTheSmallerTeam()
    {
        NetScene.World();
        int port = NetScene.FreePort();
        Assert.Equal(uLink.NetworkConnectionError.NoError, uLink.Network.InitializeServer(4, port, port, false));
        Mode<GameModeSurvival>(2f);
        int overs = 0;
        Messenger.AddListener(NetScene.Keep("ear"), "MatchOver", () => overs++);
        var players = new ArrayList { OnTeam(0), OnTeam(0), OnTeam(1) };
        // Two players on team 0 and one on team 1, so the smaller team is 1.
        Messenger<ArrayList>.AddListener(NetScene.Keep("players"), "GetPlayerList", (ref ArrayList list) => list = players);

        // No PlayersConnected has been said yet, so the 2 s clock must not end the match however
        // many frames pass.
        UnityEngine.PlayerLoop.RunFrames(240);
        Assert.Equal(0, overs);
        NetScene.Say("PlayersConnected", 1);
        // Team -1 is the unplaced case and gets the smaller team; a player already on a team keeps
        // it.
        var newcomer = OnTeam(-1);
        Messenger<PlayerNode>.BroadcastToAllListeners("NewPlayerCreated", ref newcomer);
        Assert.Equal(1, newcomer.Metrics.Team);
        var settled = OnTeam(0);
        Messenger<PlayerNode>.BroadcastToAllListeners("NewPlayerCreated", ref settled);
        Assert.Equal(0, settled.Metrics.Team);

        // The clock's end falls between frames 100 and 130 after PlayersConnected, and MatchOver
        // is counted exactly once.
        UnityEngine.PlayerLoop.RunFrames(100);
        Assert.Equal(0, overs);
        UnityEngine.PlayerLoop.RunFrames(30);
        Assert.Equal(1, overs);
        Assert.True(Over());
    }
}
