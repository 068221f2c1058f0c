// Job 31: map objectives (shield batteries keep the core immune and its shields up until they fall; capture points).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchObjectiveTests
{
    static float Shields(int team)
    {
        float current = -1f, max = -1f;
        Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.GetCapitalShields, ref team, ref current, ref max);
        return current;
    }

    // The run/ zone: team 1's core shrugs off hits while its shield batteries stand; their fall takes its shields down, and its death
    // ends the match for team 0.
    [Fact]
    public void Zone_BatteriesFall_CoreShieldsGoDown_ThenTheCoreDies_AndTeam0Wins()
    {
        using var zone = ZoneMatch.Load();
        BootScene.Static(typeof(LocalizationManager), "s_LocalizedStrings", Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(
            System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "lang", "en.json"))));   // the backend's language file, as the boot loads it
        GameObject core = GameObject.Find("Core1");
        var down = MatchScene.Record<int>(MsgKeys.CapitalShieldsDown);
        var winners = MatchScene.Record<int>("NotifyWinningTeam");
        MatchScene.Hit(core, -5000f);
        Assert.Equal(1200f, MatchCombatTests.Energy(core, EnergyPool.Type.HEALTH));   // immune behind its shields
        Assert.True(Shields(1) > 0f);

        MatchScene.Hit(GameObject.Find("ShieldBattery10"), -5000f);
        MatchScene.Hit(GameObject.Find("ShieldBattery11"), -5000f);
        MatchScene.Run(1.5f);
        Assert.Equal(new[] { 1 }, down);
        Assert.True(core.GetComponentInChildren<CapitalShieldsPool>() == null);   // gone with the last battery
        Assert.Contains("shield battery", GameObject.Find("PanelAlerts/Text").GetComponent<SpriteText>().Text);   // the HUD's alert, in the language file's text

        MatchScene.Hit(core, -5000f);
        Assert.Equal(new[] { 0 }, winners);
        Assert.True(Object.FindObjectOfType<GameMode>().m_GameOver);
        Assert.Empty(MatchScene.Errors);
        BootScene.Static(typeof(LocalizationManager), "s_LocalizedStrings", null);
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
