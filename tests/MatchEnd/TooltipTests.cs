// Job 37 (loadout tooltips; its job test is in tests/Match): a heal's stats, next-level changes only where they differ, placeholders.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EndTooltipTests
{
    static readonly string[] Fields = { "Text_Stats1", "Text_Stats2", "Text_Stats3", "Text_StatsEnergy", "Text_StatsCooldown", "Text_StatsNext1", "Text_StatsNext2", "Text_StatsNext3", "Text_LevelReqNumber" };

    static Loadout Heal(float heal, float radius, int level, Loadout next = null, bool placeholder = false) => PlayerLoop.MakePrefab("heal" + level, go =>
    {
        var h = go.AddComponent<LoadoutHeal>();
        h.m_StaticHeal = heal; h.m_Cooldown = 12.5f; h.m_EnergyCostPerShot = 30.4f; h.m_UpgradeLevel = level; h.m_MinUpgradeLevel = level + 1;
        h.m_NextLevelLoadoutPrefab = next; h.m_IsPlaceholder = placeholder;
        var shot = PlayerLoop.MakePrefab("salve", s => s.AddComponent<Projectile>()).GetComponent<Projectile>();
        shot.m_AreaOfEffectEnergyDamage = -50f; shot.m_AreaOfEffectRadius = radius;
        var launcher = new GameObject("launcher");
        launcher.transform.parent = go.transform;
        launcher.AddComponent<LoadoutLauncher>().m_ProjectilePrefab = shot;
    }).GetComponent<Loadout>();

    static string Text(UITooltip tip, string field) => tip.transform.Find(field).GetComponent<SpriteText>().Text;

    [Fact]
    public void HealTooltip_ShowsHealAreaAndRadius_MarksOnlyChangedNextLevelStats_AndPlaceholdersShowDashes()
    {
        EndScene.Reset();
        var tip = EndScene.Add<UITooltip_Loadout_Heal>("tooltip");
        foreach (string f in Fields) EndScene.Add<SpriteText>(f, tip.gameObject);
        var owner = new PlayerNode();
        owner.Metrics.Level = 1;

        tip.UpdateTooltipValues(Heal(120f, 8f, 1, Heal(180f, 10f, 2)), owner);
        Assert.Equal(new[] { "120", "50", "8", "30", "12.5" + LocalizationManager.Translate("Tooltip_s") },
            new[] { Text(tip, "Text_Stats1"), Text(tip, "Text_Stats2"), Text(tip, "Text_Stats3"), Text(tip, "Text_StatsEnergy"), Text(tip, "Text_StatsCooldown") });
        Assert.Equal(new[] { "[#0066FF](180)", "", "[#0066FF](10)", "3" },
            new[] { Text(tip, "Text_StatsNext1"), Text(tip, "Text_StatsNext2"), Text(tip, "Text_StatsNext3"), Text(tip, "Text_LevelReqNumber") });

        tip.UpdateTooltipValues(Heal(120f, 8f, 0, placeholder: true), owner);
        Assert.Equal(new[] { "---", "---", "---", "", "" },
            new[] { Text(tip, "Text_Stats1"), Text(tip, "Text_Stats2"), Text(tip, "Text_StatsCooldown"), Text(tip, "Text_StatsNext1"), Text(tip, "Text_LevelReqNumber") });
        EndScene.Reset();
    }
}
