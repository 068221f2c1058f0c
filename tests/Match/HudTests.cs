// HUD, radar, pings, cameras: in the run/ zone the HUD follows the match — the clock counts down, the local ship's health (not a bot's) shows and drops
// when it is hit, a ping lands on the minimap (the camera: CameraTests); the low-health alert.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchHudTests
{
    static string Text(string path) => GameObject.Find(path).GetComponent<SpriteText>().Text;

    [Fact]
    public void Zone_HudShowsClockHealthAndPings()
    {
        using var zone = ZoneMatch.Load();
        GameObject ship = ZoneMatch.Ship(ZoneMatch.Me);
        MatchScene.Run(6f);   // (the bots' ships spawn meanwhile: the HUD keeps to the local ship)
        Assert.StartsWith("09:5", Text("Clock"));
        string health = Text("Health/Value");
        Assert.Equal(MatchCombatTests.Energy(ship, EnergyPool.Type.HEALTH), float.Parse(health), 0);
        MatchScene.Hit(ship, -100f);
        MatchScene.Run(0.1f);
        Assert.Equal(float.Parse(health) - 100f, float.Parse(Text("Health/Value")), 0);

        Vector3 at = Vector3.zero; bool silent = false;
        Messenger<Vector3, bool>.BroadcastToAllListeners(MsgKeys.ShowPingFromWorldSpace, ref at, ref silent);
        Assert.Contains(Object.FindObjectsOfType<BasicEffect>(), e => e.name == "PingFX(Clone)");
        Assert.Empty(MatchScene.Errors);
    }

    static void Energy(EnergyPool.Type type, float current)
    {
        float max = 100f;
        Messenger<EnergyPool.Type, float, float>.BroadcastToAllListeners("LocalPlayerEnergyAltered", ref type, ref current, ref max);
        MatchScene.Run(1.1f);   // a stopped pulse finishes its period, then hides
    }

    [Fact]
    public void HealthAlert_PulsesBelowThreshold_NotWhenEmptyOrForMana_StopsOnDeath_AndStaysOffAfterTheMatch()
    {
        MatchScene.Reset();
        TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
        var low = MatchScene.Count("TutorialHealthLow");
        var panel = MatchScene.Off<PanelHealthAlert>("health alert");
        panel.m_EnergyType = EnergyPool.Type.HEALTH;
        panel.m_PulseEffect = MatchScene.Add<PulseColor>("pulse", panel.gameObject);
        var glow = MatchScene.Add<SpriteText>("glow", panel.m_PulseEffect.gameObject);
        GameObject pulse = panel.m_PulseEffect.gameObject;
        MatchScene.Wake(panel);
        Assert.False(pulse.activeSelf);

        Energy(EnergyPool.Type.HEALTH, 20f);
        Assert.True(pulse.activeSelf);
        Assert.InRange(glow.Color.a, 0.1f, 0.5f);
        Assert.Single(low);
        Energy(EnergyPool.Type.HEALTH, 0f);
        Assert.False(pulse.activeSelf);
        Energy(EnergyPool.Type.MANA, 10f);
        Assert.False(pulse.activeSelf);

        Energy(EnergyPool.Type.HEALTH, 25f);
        var me = new PlayerNode { m_IsMe = true };
        GameObject ship = null; float respawn = 5f;
        Messenger<GameObject, PlayerNode, float>.BroadcastToAllListeners("PlayerDied", ref ship, ref me, ref respawn);
        MatchScene.Run(1.1f);
        Assert.False(pulse.activeSelf);

        Messenger.BroadcastToAllListeners("MatchOver");
        Energy(EnergyPool.Type.HEALTH, 10f);
        Assert.False(pulse.activeSelf);
        MatchScene.Reset();
    }
}
