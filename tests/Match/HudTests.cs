// Job 36 (HUD): the match clock counts down from the game mode's timer; level and upgrade points follow the local ship.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchHudTests
{
    static T Gauge<T>(string name) where T : UIGaugeNumber
    {
        GameObject go = MatchScene.Inactive(name);
        go.AddComponent<SpriteText>();
        T g = go.AddComponent<T>();
        g.m_FormatString = "F0";
        return g;
    }

    [Fact]
    public void Hud_ClockCountsDownTheMatch_LevelAndPointsFollowTheLocalShip()
    {
        MatchScene.Reset();
        MatchScene.Add<GameModeDOTA>("gameMode");
        UIGaugeTime clock = MatchScene.Inactive("clock").AddComponent<SpriteText>().gameObject.AddComponent<UIGaugeTime>();
        clock.m_CooldownMode = false;
        clock.gameObject.AddComponent<MeshRenderer>();   // the text mesh
        clock.gameObject.AddComponent<GameTimerGauge>();
        clock.gameObject.SetActive(true);
        StatsKeeper hud = MatchScene.Add<StatsKeeper>("hud");
        hud.m_LevelUITextGauge = Gauge<UIGaugeNumber>("level");
        hud.m_UpgradesUITextGauge = Gauge<UIGaugeNumber>("points");
        hud.m_LevelUITextGauge.gameObject.SetActive(true); hud.m_UpgradesUITextGauge.gameObject.SetActive(true);
        GameObject ship = MatchScene.Inactive("ship");
        ship.AddComponent<Spawnable>().m_Team = 0;
        ship.AddComponent<Stats>();
        ship.AddComponent<ScrapPool>();
        ship.AddComponent<Player>();
        ship.SetActive(true);
        var node = new PlayerNode { m_IsMe = true };
        Messenger<PlayerNode>.Broadcast(ship, "SetPlayerNode", ref node);
        Messenger<PlayerNode>.Broadcast(ship, "RestoreStats", ref node);
        MatchScene.Run(65f);
        Assert.Equal("08:55", clock.GetComponent<SpriteText>().Text);   // 600 s less 65
        Assert.Equal("1", hud.m_LevelUITextGauge.GetComponent<SpriteText>().Text);

        int gold = 1000;
        Messenger<int>.Broadcast(ship, MsgKeys.AlterDepositedScrap, ref gold);
        Assert.Equal("2", hud.m_LevelUITextGauge.GetComponent<SpriteText>().Text);
        Assert.Equal("1", hud.m_UpgradesUITextGauge.GetComponent<SpriteText>().Text);
        Assert.Empty(MatchScene.Errors);
    }
}
