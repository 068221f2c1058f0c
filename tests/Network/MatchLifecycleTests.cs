// Job 24: the match lifecycle: the zone's game mode runs the clock, places players on teams and ends the match
// (core destroyed, time over) with the result screen; the server's clock waits for players.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class NetMatchLifecycleTests : System.IDisposable
{
    public void Dispose() => NetScene.End();

    static T Mode<T>(float timeLimit) where T : GameMode
    {
        var go = new GameObject("mode");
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

    [Fact]
    public void OfflineZone_CoreDestroyed_EndsTheMatch_AndShowsTheWinner()
    {
        NetScene.World();
        OfflineManager.SetOfflineMode(true);
        Mode<GameModeDOTA>(600f);
        new GameObject("match").AddComponent<OfflineNetworkObject>();
        var core = new GameObject("core");
        core.AddComponent<EnergyPool>();
        core.AddComponent<KillGameOver>().m_WinningTeam = 1;
        var results = new List<int>();
        var stats = new List<string>();
        Messenger<int, string, string>.AddListener(NetScene.Keep("ear"), MsgKeys.DisplayVictoryOrDefeat, (ref int team, ref string s, ref string data) => { results.Add(team); stats.Add(s); });
        NetScene.LocalNode().Metrics.Handle = "pilot7";
        UnityEngine.PlayerLoop.RunFrames(2);
        Assert.False(Over());

        var hit = new EnergyPool.AlterEnergyParams { EnergyType = EnergyPool.Type.HEALTH, EnergyDelta = -5000f, Team = 0 };
        Messenger<EnergyPool.AlterEnergyParams>.Broadcast(core, "AlterEnergy", ref hit);
        UnityEngine.PlayerLoop.RunFrames(2);

        Assert.True(Over());
        Assert.Equal(new[] { 1 }, results);
        Assert.Contains("pilot7", stats[0]);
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
        Messenger<ArrayList>.AddListener(NetScene.Keep("players"), "GetPlayerList", (ref ArrayList list) => list = players);

        UnityEngine.PlayerLoop.RunFrames(240);
        Assert.Equal(0, overs);
        NetScene.Say("PlayersConnected", 1);
        var newcomer = OnTeam(-1);
        Messenger<PlayerNode>.BroadcastToAllListeners("NewPlayerCreated", ref newcomer);
        Assert.Equal(1, newcomer.Metrics.Team);
        var settled = OnTeam(0);
        Messenger<PlayerNode>.BroadcastToAllListeners("NewPlayerCreated", ref settled);
        Assert.Equal(0, settled.Metrics.Team);

        UnityEngine.PlayerLoop.RunFrames(100);
        Assert.Equal(0, overs);
        UnityEngine.PlayerLoop.RunFrames(30);
        Assert.Equal(1, overs);
        Assert.True(Over());
    }

    [Fact]
    public void OfflineExit_LeavesWithoutAsking_AfterItsDelay()
    {
        NetScene.World();
        OfflineManager.SetOfflineMode(true);
        Mode<GameModeSurvival>(600f);
        bool inMenu = false;
        UnityEngine.PlayerLoop.RegisterScene("UI - Main Menu", () => inMenu = true);
        UIPanel leaverMenu;
        var exit = NetScene.ExitButton(0.5f, out leaverMenu);
        UnityEngine.PlayerLoop.RunFrames(1);
        Time.timeScale = 0f;

        NetScene.Tap(exit);
        UnityEngine.PlayerLoop.RunFrames(20);
        Assert.False(inMenu);
        Assert.False(exit.controlIsEnabled);
        Assert.False(leaverMenu.gameObject.activeSelf);
        UnityEngine.PlayerLoop.RunFrames(20);
        Assert.True(inMenu);
    }
}
