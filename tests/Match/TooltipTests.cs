// Loadout tooltips (the run/ zone's HUD ability button shows the equipped launcher's tooltip, its hull button the hull's; the mobile full-screen tooltip;
// a heal's stats, next-level changes only where they differ, placeholders).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchTooltipTests
{
    /// <summary>
    /// These are the child names the launcher tooltip writes into.
    /// </summary>
    static readonly string[] Fields = { "Text_Name", "Text_Stats1", "Text_Stats3", "Text_StatsNext1", "Text_LevelReq", "Text_LevelReqNumber" };

    static GameObject Launcher(string name, float damage, int level, GameObject next, GameObject tooltip) => PlayerLoop.MakePrefab(name, go =>
    {
        var l = go.AddComponent<LoadoutLauncher>();
        l.m_ProjectilePrefab = MatchCombatTests.Fireball(damage).GetComponent<Projectile>();
        // The next level needs the owner to be one level above this one.
        l.m_DisplayName = "Breath"; l.m_UpgradeLevel = level; l.m_MinUpgradeLevel = level + 1;
        l.m_NextLevelLoadoutPrefab = next != null ? next.GetComponent<Loadout>() : null;
        l.m_TooltipPrefab = tooltip != null ? tooltip.GetComponent<UITooltip>() : null;
    });

    static string Text(UITooltip tip, string field) => tip.transform.Find(field).GetComponent<SpriteText>().Text;

    // The local ship with a level-1 breath launcher (next level at 450 damage), and its HUD ability button.
    static UIButtonLoadout Scene(out PlayerNode node, UIPanel mobileTooltip = null)
    {
        GameObject tooltip = PlayerLoop.MakePrefab("tooltip", go =>
        {
            go.AddComponent<UITooltip_Loadout_FireBall>();
            foreach (string f in Fields) { var t = new GameObject(f); t.transform.parent = go.transform; t.AddComponent<SpriteText>(); }
        });
        GameObject level1 = Launcher("breath", 300f, 1, Launcher("breath2", 450f, 2, null, null), tooltip);
        GameObject ship = MatchScene.Inactive("ship");
        Spawnable shipSpawn = ship.AddComponent<Spawnable>();
        // Hardpoint 0 holds the level-1 launcher, and the button shows that launcher.
        ship.AddComponent<Hardpoints>().m_LoadoutPrefabs = new[] { level1.GetComponent<Loadout>() };
        ship.SetActive(true);
        node = new PlayerNode { m_IsMe = true, m_SpawnedObject = new SpawnerNode { m_ShipInstance = shipSpawn } };
        UIButtonLoadout button = MatchScene.Inactive("ability1").AddComponent<UIButtonLoadout>();
        button.m_MobileToolTip = mobileTooltip;
        button.gameObject.SetActive(true);
        // The button must have started before AddedPlayer is broadcast, so that it is listening
        // for the local player.
        MatchScene.Run(0.1f);
        Messenger<PlayerNode>.BroadcastToAllListeners("AddedPlayer", ref node);
        return button;
    }

    // The run/ zone: hovering the HUD's first ability button shows the equipped launcher's tooltip (name, damage, the next level's
    // damage); leaving hides it.
    [Fact]
    public void Zone_HoveringTheAbilityShowsItsTooltip_LeavingHidesIt()
    {
        using var zone = ZoneMatch.Load();
        MatchScene.Run(0.5f);
        UIButtonLoadout button = GameObject.Find("Ability0").GetComponent<UIButtonLoadout>();
        // Passing true includes inactive children, so the hidden tooltip is found.
        UITooltip tip = button.GetComponentsInChildren<UITooltip>(true)[0];
        LoadoutLauncher launcher = (LoadoutLauncher)ZoneMatch.Ship(ZoneMatch.Me).GetComponent<Hardpoints>().GetLoadout(0);
        Assert.False(tip.gameObject.activeSelf);

        var hover = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.MOVE };
        button.OnInput(ref hover);
        // The tooltip appears only after the hover has lasted a while.
        MatchScene.Run(0.6f);
        Assert.True(tip.gameObject.activeSelf);
        Assert.Equal("[#00FF00]" + launcher.m_DisplayName, Text(tip, "Text_Name"));
        Assert.Equal(launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("0"), Text(tip, "Text_Stats1"));
        // The next level's value is shown in blue parentheses.
        Assert.StartsWith("[#0066FF](", Text(tip, "Text_StatsNext1"));
        var leave = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.MOVE_OFF };
        button.OnInput(ref leave);
        // Leaving hides the tooltip at once, with no frame run.
        Assert.False(tip.gameObject.activeSelf);

        // The hull button's tooltip: the ship's hull and the next level's.
        UIButtonShipUpgrade hull = GameObject.Find("ShipUpgrade").GetComponent<UIButtonShipUpgrade>();
        hull.OnInput(ref hover);
        MatchScene.Run(0.6f);
        // [^1] takes the last tooltip under the hull button.
        UITooltip hullTip = hull.GetComponentsInChildren<UITooltip>(true)[^1];
        Assert.True(hullTip.gameObject.activeSelf);
        Assert.Equal("1000", Text(hullTip, "Text_StatsEnergy"));
        Assert.StartsWith("[#00FF00](", Text(hullTip, "Text_StatsEnergyNext"));
        Assert.Empty(MatchScene.Errors);
    }

    [Fact]
    public void MobileTooltip_PressInTooltipMode_ShowsTheFullScreenTooltip_AndHidesTheDetailsOverlay()
    {
        MatchScene.Reset();
        UIPanel mobile = MatchScene.Add<UIPanel>("mobileTooltip");
        UIPanel overlay = MatchScene.Add<UIPanel>("detailsOverlay");
        overlay.deactivateAllOnDismiss = true;
        MatchScene.Add<PanelDetailsModeOverlay>("overlayListener").m_MyPanel = overlay;
        // In tooltip mode a press opens the full-screen tooltip instead of firing the ability.
        MatchScene.Answer("GetIsInShowTooltipMode", true);
        UIButtonLoadout button = Scene(out PlayerNode node, mobile);
        UITooltip tip = mobile.GetComponentsInChildren<UITooltip>(true)[0];

        button.OnPress();
        Assert.True(tip.gameObject.activeSelf);
        Assert.False(overlay.gameObject.activeSelf);
        // Closing the full-screen tooltip brings the details overlay back.
        Messenger.BroadcastToAllListeners(MsgKeys.FullScreenToolTipClosed);
        Assert.True(overlay.gameObject.activeSelf);
    }

    static readonly string[] HealFields = { "Text_Stats1", "Text_Stats2", "Text_Stats3", "Text_StatsEnergy", "Text_StatsCooldown", "Text_StatsNext1", "Text_StatsNext2", "Text_StatsNext3", "Text_LevelReqNumber" };

    static Loadout Heal(float heal, float radius, int level, Loadout next = null, bool placeholder = false) => PlayerLoop.MakePrefab("heal" + level, go =>
    {
        var h = go.AddComponent<LoadoutHeal>();
        // The energy cost of 30.4 is shown as "30" and the cooldown as "12.5" with the seconds
        // suffix.
        h.m_StaticHeal = heal; h.m_Cooldown = 12.5f; h.m_EnergyCostPerShot = 30.4f; h.m_UpgradeLevel = level; h.m_MinUpgradeLevel = level + 1;
        h.m_NextLevelLoadoutPrefab = next; h.m_IsPlaceholder = placeholder;
        var shot = PlayerLoop.MakePrefab("salve", s => s.AddComponent<Projectile>()).GetComponent<Projectile>();
        // The negative area damage is the heal, shown as "50".
        shot.m_AreaOfEffectEnergyDamage = -50f; shot.m_AreaOfEffectRadius = radius;
        var launcher = new GameObject("launcher");
        launcher.transform.parent = go.transform;
        // The stats are read from a child launcher's projectile.
        launcher.AddComponent<LoadoutLauncher>().m_ProjectilePrefab = shot;
    }).GetComponent<Loadout>();

    [Fact]
    public void HealTooltip_ShowsHealAreaAndRadius_MarksOnlyChangedNextLevelStats_AndPlaceholdersShowDashes()
    {
        MatchScene.Reset();
        var tip = MatchScene.Add<UITooltip_Loadout_Heal>("tooltip");
        foreach (string f in HealFields) MatchScene.Add<SpriteText>(f, tip.gameObject);
        var owner = new PlayerNode();
        owner.Metrics.Level = 1;

        // The next level changes the heal and the radius but not the area value, so only those two
        // are marked and Text_StatsNext2 stays empty.
        tip.UpdateTooltipValues(Heal(120f, 8f, 1, Heal(180f, 10f, 2)), owner);
        Assert.Equal(new[] { "120", "50", "8", "30", "12.5" + LocalizationManager.Translate("Tooltip_s") },
            new[] { Text(tip, "Text_Stats1"), Text(tip, "Text_Stats2"), Text(tip, "Text_Stats3"), Text(tip, "Text_StatsEnergy"), Text(tip, "Text_StatsCooldown") });
        // "3" is the next level's required level: its upgrade level 2 plus 1.
        Assert.Equal(new[] { "[#0066FF](180)", "", "[#0066FF](10)", "3" },
            new[] { Text(tip, "Text_StatsNext1"), Text(tip, "Text_StatsNext2"), Text(tip, "Text_StatsNext3"), Text(tip, "Text_LevelReqNumber") });

        // A placeholder shows dashes and has no next-level or level-requirement text.
        tip.UpdateTooltipValues(Heal(120f, 8f, 0, placeholder: true), owner);
        Assert.Equal(new[] { "---", "---", "---", "", "" },
            new[] { Text(tip, "Text_Stats1"), Text(tip, "Text_Stats2"), Text(tip, "Text_StatsCooldown"), Text(tip, "Text_StatsNext1"), Text(tip, "Text_LevelReqNumber") });
        MatchScene.Reset();
    }
}
