// Issue 27: the in-match controls of the run/ HUD and ship prefabs — the hull upgrade button spends an upgrade point and raises max health,
// a spell slot's perk puts its status effect on the ship, a hit plays the projectile's hit effect, an off-screen enemy gets a radar arrow.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchHudControlTests
{
    [Fact]
    public void Zone_HullUpgradeRaisesMaxHealth_SpellAppliesItsStatus_HitsPlayEffects_OffscreenEnemiesGetArrows()
    {
        using var zone = ZoneMatch.Load();
        GameObject ship = ZoneMatch.Ship(ZoneMatch.Me);
        MatchScene.Run(0.5f);
        EnergyPool health = ship.GetComponent<EnergyPool>();
        float max = health.m_Max;
        ZoneMatch.Me.Metrics.UpgradePoints = 1;
        GameObject.Find("ShipUpgrade").SendMessage("OnTAP");
        MatchScene.Run(0.2f);
        Assert.True(health.m_Max > max);

        PlayerNode me = ZoneMatch.Me;
        for (int i = 0; i < 2; i++) me.m_Perks[i] = new PlayerNode.PerkData { Index = i };   // the pre-room's picks
        Messenger<PlayerNode>.Broadcast(ship, "RestoreStats", ref me, true);   // as the spawner restores a spawned ship
        MatchCombatTests.Fire(ship, 5);   // F's slot: the shield
        var effects = new List<StatusEffect>();
        Messenger<List<StatusEffect>>.Broadcast(ship, "GetStatusEffectList", ref effects, true);
        Assert.Equal("Shield", Assert.Single(effects).m_StatusName);

        MatchScene.Run(20f);   // the bots meet in the middle, out of the local ship's view, and shoot
        Assert.Contains(Graphics.Drawn, d => d.texture.name == "EnemyArrow");
        MatchScene.Run(10f);
        Assert.Contains(Object.FindObjectsOfType<BasicEffect>(), e => e.name.EndsWith("HitFX(Clone)"));
        Assert.Empty(MatchScene.Errors);
    }
}
