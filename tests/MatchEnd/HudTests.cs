// Job 36 (HUD, radar, pings, cameras; its job test is in tests/Match): minimap pings, and the low-health alert.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EndHudTests
{
    static BasicEffect Fx(string name) => PlayerLoop.MakePrefab(name, go =>
    {
        go.AddComponent<BasicEffect>();
        go.AddComponent<AudioSource>().clip = new AudioClip { length = 1f };
    }).GetComponent<BasicEffect>();

    [Fact]
    public void Ping_FromTheWorldLandsOnTheMinimapPanel_AndASilentPingWithoutItsOwnEffectUsesTheNormalOne()
    {
        EndScene.Reset();
        var map = EndScene.Off<Camera>("minimap camera");   // looks along +z over a 100 x 100 area centred on the origin
        map.orthographic = true; map.orthographicSize = 50f; map.targetTexture = new RenderTexture(256, 256, 0);
        map.transform.position = new Vector3(0f, 0f, -10f);
        map.gameObject.AddComponent<MinimapCamera>();
        EndScene.Wake(map);
        var ui = EndScene.Add<Camera>("ui camera");
        ui.tag = "MainCamera"; ui.transform.position = new Vector3(100f, 0f, -10f);
        var panel = EndScene.Off<UIInteractivePanel>("minimap panel");
        panel.transform.position = new Vector3(100f, 0f, 0f);
        panel.transform.localScale = new Vector3(20f, 20f, 1f);
        var ping = panel.gameObject.AddComponent<PingDisplay>();
        ping._PingFX = Fx("ping");
        EndScene.Wake(panel);
        PlayerLoop.RunFrames(1);

        var at = new Vector3(25f, -25f, 0f);   // three quarters across, one quarter up the map
        bool silent = true;
        Messenger<Vector3, bool>.BroadcastToAllListeners(MsgKeys.ShowPingFromWorldSpace, ref at, ref silent);
        BasicEffect shown = Assert.Single(Object.FindObjectsOfType<BasicEffect>());
        Assert.Equal(new Vector3(105f, -5f, -0.1f), shown.transform.position);
        Assert.Equal("ping(Clone)", shown.name);
        EndScene.Reset();
    }

    static void Energy(EnergyPool.Type type, float current)
    {
        float max = 100f;
        Messenger<EnergyPool.Type, float, float>.BroadcastToAllListeners("LocalPlayerEnergyAltered", ref type, ref current, ref max);
        EndScene.Run(1.1f);   // a stopped pulse finishes its period, then hides
    }

    [Fact]
    public void HealthAlert_PulsesBelowThreshold_NotWhenEmptyOrForMana_StopsOnDeath_AndStaysOffAfterTheMatch()
    {
        EndScene.Reset();
        TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
        var low = EndScene.Count("TutorialHealthLow");
        var panel = EndScene.Off<PanelHealthAlert>("health alert");
        panel.m_EnergyType = EnergyPool.Type.HEALTH;
        panel.m_PulseEffect = EndScene.Add<PulseColor>("pulse", panel.gameObject);
        var glow = EndScene.Add<SpriteText>("glow", panel.m_PulseEffect.gameObject);
        GameObject pulse = panel.m_PulseEffect.gameObject;
        EndScene.Wake(panel);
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
        EndScene.Run(1.1f);
        Assert.False(pulse.activeSelf);

        Messenger.BroadcastToAllListeners("MatchOver");
        Energy(EnergyPool.Type.HEALTH, 10f);
        Assert.False(pulse.activeSelf);
        EndScene.Reset();
    }
}
