// Job 37: loadout tooltips (the run/ zone's HUD ability button shows the equipped launcher's tooltip; the mobile full-screen tooltip).
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MatchTooltipTests
{
    static readonly string[] Fields = { "Text_Name", "Text_Stats1", "Text_Stats3", "Text_StatsNext1", "Text_LevelReq", "Text_LevelReqNumber" };

    static GameObject Launcher(string name, float damage, int level, GameObject next, GameObject tooltip) => PlayerLoop.MakePrefab(name, go =>
    {
        var l = go.AddComponent<LoadoutLauncher>();
        l.m_ProjectilePrefab = MatchCombatTests.Fireball(damage).GetComponent<Projectile>();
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
        ship.AddComponent<Hardpoints>().m_LoadoutPrefabs = new[] { level1.GetComponent<Loadout>() };
        ship.SetActive(true);
        node = new PlayerNode { m_IsMe = true, m_SpawnedObject = new SpawnerNode { m_ShipInstance = shipSpawn } };
        UIButtonLoadout button = MatchScene.Inactive("ability1").AddComponent<UIButtonLoadout>();
        button.m_MobileToolTip = mobileTooltip;
        button.gameObject.SetActive(true);
        MatchScene.Run(0.1f);
        Messenger<PlayerNode>.BroadcastToAllListeners("AddedPlayer", ref node);
        return button;
    }

    // The run/ zone: hovering the HUD's first ability button shows the equipped launcher's tooltip (name, damage, the next level's
    // damage); leaving hides it.
    [Fact]
    public void Zone_HoveringTheAbilityShowsItsTooltip_LeavingHidesIt()
    {
        ZoneMatch.Load();
        MatchScene.Run(0.5f);
        UIButtonLoadout button = GameObject.Find("Ability0").GetComponent<UIButtonLoadout>();
        UITooltip tip = button.GetComponentsInChildren<UITooltip>(true)[0];
        LoadoutLauncher launcher = (LoadoutLauncher)ZoneMatch.Ship(ZoneMatch.Me).GetComponent<Hardpoints>().GetLoadout(0);
        Assert.False(tip.gameObject.activeSelf);

        var hover = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.MOVE };
        button.OnInput(ref hover);
        MatchScene.Run(0.6f);
        Assert.True(tip.gameObject.activeSelf);
        Assert.Equal("[#00FF00]" + launcher.m_DisplayName, Text(tip, "Text_Name"));
        Assert.Equal(launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("0"), Text(tip, "Text_Stats1"));
        Assert.StartsWith("[#0066FF](", Text(tip, "Text_StatsNext1"));
        var leave = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.MOVE_OFF };
        button.OnInput(ref leave);
        Assert.False(tip.gameObject.activeSelf);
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
        MatchScene.Answer("GetIsInShowTooltipMode", true);
        UIButtonLoadout button = Scene(out PlayerNode node, mobile);
        UITooltip tip = mobile.GetComponentsInChildren<UITooltip>(true)[0];

        button.OnPress();
        Assert.True(tip.gameObject.activeSelf);
        Assert.False(overlay.gameObject.activeSelf);
        Messenger.BroadcastToAllListeners(MsgKeys.FullScreenToolTipClosed);
        Assert.True(overlay.gameObject.activeSelf);
    }
}
