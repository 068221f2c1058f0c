// The in-match controls of the run/ HUD and ship prefabs — the hull upgrade button spends an upgrade point and raises max health, kept after a respawn
// (as a slot learned by a point: slots 1-3 start at level 0),
// a spell key's HUD button fires its perk, whose status effect goes on the ship, a hit plays the projectile's hit effect, an off-screen enemy gets a radar arrow;
// the options panel's exit leaves an offline match.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchHudControlTests
{
    [Fact]
    public void Zone_HullUpgradeRaisesMaxHealth_KeptAfterARespawn_AsALearnedSlot_SpellAppliesItsStatus_HitsPlayEffects_OffscreenEnemiesGetArrows_OptionsLeaveTheMatch()
    {
        using var zone = ZoneMatch.Load();
        GameObject ship = ZoneMatch.Ship(ZoneMatch.Me);
        MatchScene.Run(0.5f);
        EnergyPool health = ship.GetComponent<EnergyPool>();
        float max = health.m_Max;
        Assert.Equal(0, ship.GetComponent<Hardpoints>().GetLoadout(1).GetUpgradeLevel());
        ZoneMatch.Me.Metrics.UpgradePoints = 2;
        GameObject.Find("ShipUpgrade").SendMessage("OnTAP");
        GameObject.Find("Ability1").SendMessage("OnTAP");   // the second slot's button learns it
        MatchScene.Run(0.2f);
        Assert.True(health.m_Max > max);
        max = health.m_Max;
        MatchScene.Hit(ship, -100000f);
        MatchScene.Run(1.5f);   // respawned in its base, the ship keeps the upgrades
        ship = ZoneMatch.Ship(ZoneMatch.Me);
        Assert.Equal(max, ship.GetComponent<EnergyPool>().m_Max);
        Assert.Equal(1, ship.GetComponent<Hardpoints>().GetLoadout(1).GetUpgradeLevel());

        ship.transform.position = new Vector3(-400f, 200f, 0f);   // out of the base, whose depot locks the loadouts
        MatchScene.Run(0.2f);
        EnergyPool mana = ship.GetComponents<EnergyPool>()[1];
        float left = mana.m_Current, top = ship.GetComponent<Thruster>().GetCurrentMaxSpeed();
        int slot = 5;   // F, as the input handler sends it: the HUD's spell button fires the shield, for its mana
        Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref slot);
        var effects = new List<StatusEffect>();
        Messenger<List<StatusEffect>>.Broadcast(ship, "GetStatusEffectList", ref effects, true);
        Assert.Equal("Shield", Assert.Single(effects).m_StatusName);
        Assert.Equal(left - 60f, mana.m_Current);
        mana.m_Current = 0f; slot = 4;   // D: haste is refused without mana, then cast with it, a little faster
        Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref slot);
        Assert.Single(effects);   // the ship's live list: no haste
        mana.m_Current = mana.m_Max;
        Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref slot);
        MatchScene.Run(0.2f);
        Assert.InRange(ship.GetComponent<Thruster>().GetCurrentMaxSpeed(), top * 1.1f, top * 2f);

        // the bots fly out to meet, out of the local ship's view, and shoot each other
        Assert.True(PlayerLoop.RunUntil(() => Graphics.Drawn.Exists(d => d.texture.name == "EnemyArrow"), 1800));
        Assert.True(PlayerLoop.RunUntil(() => System.Array.Exists(Object.FindObjectsOfType<BasicEffect>(), e => e.name.EndsWith("HitFX(Clone)")), 3600));
        Assert.Empty(MatchScene.Errors);

        var loads = MatchScene.Count(QuavaVoAPI.NewSceneLoading);
        Assert.False(HudScenes.InView(GameObject.Find("Quit")));   // its panel out of view: the start program's hand waits for it
        GameObject.Find("ButtonOptions").SendMessage("OnPress");   // the options panel, then its exit: offline the match is left at once
        MatchScene.Run(0.1f);
        Assert.True(HudScenes.InView(GameObject.Find("PanelOptions")));
        MatchScene.Tap(GameObject.Find("Quit").GetComponent<UIButton>());
        MatchScene.Run(0.6f);
        Assert.NotEmpty(loads);
    }
}
