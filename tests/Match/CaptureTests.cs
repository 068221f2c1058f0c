// Map objectives in the capture mode through the run/ zone: bots take a point (its spawner gives it to the team, with its turret and shield, and the
// HUD shows the team's disc), the points held drain the other team's capital shields, whose fall breaks its base's section and leaves its gate
// open: the gate's death ends the match for the team holding more.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchCaptureTests
{
    static float Shields(int team)
    {
        float current = 0f, max = 0f;
        Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.GetCapitalShields, ref team, ref current, ref max);
        return current;
    }

    static int Held(int team) => System.Array.FindAll(Object.FindObjectsOfType<CapturePointSpawner>(), s => s.GetSpawnedCapturePoint()?.m_OwningTeam == team).Length;

    [Fact]
    public void CaptureZone_BotsTakeAPoint_ItsHoldersDrainTheOtherShields_AndTheOpenGateFalls()
    {
        using var zone = ZoneMatch.Load(true, "MainMenu.JoinGameBox_SinglePlayer", "MapRow(Clone)#3.Tap", "MainMenu.OnReady");   // the developer's vote: the capture zone
        Assert.IsType<GameModeCapture>(Object.FindObjectOfType<GameMode>());
        var captured = new List<(int team, int point)>();
        Messenger<int, int, Transform>.AddListener(MatchScene.Ears, MsgKeys.CapturePointCaptured, (ref int team, ref int point, ref Transform exit) => { if (team >= 0) captured.Add((team, point)); });
        var winners = MatchScene.Record<int>("NotifyWinningTeam");
        Assert.True(PlayerLoop.RunUntil(() => captured.Count > 0, 120 * 60), "no point taken");
        (int team, int point) = captured[0];
        CapturePointSpawner spawner = System.Array.Find(Object.FindObjectsOfType<CapturePointSpawner>(), s => s.m_SpawnerID == point);
        Assert.Equal(team, spawner.GetSpawnedCapturePoint().m_OwningTeam);
        Assert.Single(spawner.GetSpawnedTurrets());
        Assert.NotNull(GameObject.Find("CaptureHUD/Point" + point + (team == 0 ? "/BluDisc" : "/RedDisc")));

        // The other team's bots sent home and left idle, the first team goes on to hold more points: in 1.5 s in which one team holds more
        // points than the other, the one holding fewer loses more shields.
        int other = 1 - team;
        foreach (AIControl bot in ZoneMatch.Bots(other)) { bot.transform.position = GameObject.Find("Core" + other).transform.position; Object.Destroy(bot); }
        bool seen = false;
        for (int tries = 0; tries < 60 && !seen; tries++)
        {
            int held0 = Held(0), held1 = Held(1);
            float shields0 = Shields(0), shields1 = Shields(1);
            MatchScene.Run(1.5f);
            if (held0 == held1 || held0 != Held(0) || held1 != Held(1)) continue;
            float lost0 = shields0 - Shields(0), lost1 = shields1 - Shields(1);
            Assert.True(held0 < held1 ? lost0 > lost1 + 2f : lost1 > lost0 + 2f, "the shields of the team holding fewer do not drain faster");
            seen = true;
        }
        Assert.True(seen, "no team held more points for 1.5 s");


        GameObject gate = GameObject.Find("Core" + other);
        System.Array.Find(Object.FindObjectsOfType<CapitalShieldsPool>(), p => p.m_TeamID == other).m_Current = 1f;
        MatchScene.Run(2.5f);
        Assert.Equal(0f, Shields(other));
        Assert.True(ModeScenes.Broken(other));   // its section broke away
        MatchScene.Hit(gate, -5000f);
        Assert.Equal(new[] { team }, winners);
        Assert.True(Object.FindObjectOfType<GameMode>().m_GameOver);
        Assert.Empty(MatchScene.Errors);
    }
}
