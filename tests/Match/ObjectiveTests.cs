// Map objectives (shield batteries keep the core immune and its shields up until they fall; capture points: CaptureTests).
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
}
