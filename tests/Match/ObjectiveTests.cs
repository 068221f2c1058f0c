// Job 31: map objectives (shield batteries feed the base shields, which keep the core immune until they fall).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchObjectiveTests
{
    static GameObject Structure(string name, int team, params GameObject[] immuneWhile)
    {
        GameObject go = MatchScene.Inactive(name);
        Spawnable s = go.AddComponent<Spawnable>();
        s.m_Team = team;
        s.m_ImmunityObjects = System.Array.ConvertAll(immuneWhile, o => o.transform);
        go.AddComponent<EnergyPool>().m_RegenerationAmount = 0f;
        return go;
    }

    static float Shields(int team)
    {
        float current = -1f, max = -1f;
        Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.GetCapitalShields, ref team, ref current, ref max);
        return current;
    }

    [Fact]
    public void Base_BatteriesDrainTheShields_ThenTheCoreCanDie_AndTheMatchEnds()
    {
        MatchScene.Reset();
        GameObject[] batteries = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            batteries[i] = Structure("battery" + i, 1);
            var b = batteries[i].AddComponent<ShieldBattery>();
            b.teamID = 1; b.shieldsLostOnDestroy = -600f;
            batteries[i].SetActive(true);
        }
        GameObject shields = Structure("shields", 1, batteries);
        var pool = shields.AddComponent<CapitalShieldsPool>();
        pool.m_TeamID = 1; pool.m_DecayAmount = 0f;
        shields.SetActive(true);
        GameObject core = Structure("core", 1, shields);
        core.AddComponent<KillGameOver>().m_WinningTeam = 0;
        core.SetActive(true);
        var down = MatchScene.Record<int>(MsgKeys.CapitalShieldsDown);
        var winners = MatchScene.Record<int>("NotifyWinningTeam");
        var endMatch = MatchScene.Count("RequestEndMatch");
        MatchScene.Run(0.5f);

        MatchScene.Hit(core, -5000f);
        Assert.Equal(1000f, MatchCombatTests.Energy(core, EnergyPool.Type.HEALTH));   // immune behind its shields
        MatchScene.Hit(batteries[0], -5000f);
        MatchScene.Run(0.5f);
        Assert.Equal(400f, Shields(1));
        MatchScene.Hit(batteries[1], -5000f);
        MatchScene.Run(1.5f);
        Assert.Equal(new[] { 1 }, down);
        Assert.True(shields == null);

        MatchScene.Hit(core, -5000f);
        Assert.Equal(new[] { 0 }, winners);
        Assert.Single(endMatch);
        Assert.Empty(MatchScene.Errors);
    }

    static Collider Dragon(int team)
    {
        Collider c = MatchScene.Add<SphereCollider>("dragon" + team);
        c.gameObject.AddComponent<Spawnable>().m_Team = team;
        c.gameObject.AddComponent<KillTag>().m_KillTagType = KillTag.KillTagType.Player;
        return c;
    }

    [Fact]
    public void CapturePoint_OutnumberingTeamGainsProgress_RivalsPushItBack_FullProgressTakesIt()
    {
        MatchScene.Reset();
        CapturePoint point = MatchScene.Add<SphereCollider>("point").gameObject.AddComponent<CapturePoint>();
        point.m_UnitsToCapture = 10;
        var progress = MatchScene.Record<float, int>(MsgKeys.CaptureStatusUpdate, point.gameObject);
        var gone = MatchScene.Record<CapturePoint>(MsgKeys.UnregisterCapturePoint);
        Collider a = Dragon(0), b = Dragon(0), c = Dragon(1), d = Dragon(1), e = Dragon(1);
        foreach (Collider x in new[] { a, b, c }) point.SendMessage("OnTriggerEnter", x);
        MatchScene.Run(5f);   // 2 against 1: one unit a second
        Assert.InRange(progress[progress.Count - 1].Item1, 0.48f, 0.52f);

        point.SendMessage("OnTriggerEnter", d); point.SendMessage("OnTriggerEnter", e);
        MatchScene.Run(2f);   // now 2 against 3: pushed back
        Assert.InRange(progress[progress.Count - 1].Item1, 0.28f, 0.32f);

        foreach (Collider x in new[] { c, d, e }) point.SendMessage("OnTriggerExit", x);
        MatchScene.Run(6.5f);   // 2 alone: 1.2 a second
        Assert.Same(point, Assert.Single(gone));
        Assert.Equal(0, point.m_OwningTeam);
        Assert.True(point == null);   // removed from the map
    }
}
