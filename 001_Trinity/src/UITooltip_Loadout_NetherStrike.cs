using UnityEngine;

/// <summary>
/// Shows the direct area damage of a launcher's projectile and the per-second damage of the sticky
/// projectile that it spawns. Each value is checked for null separately, and other fields go to the
/// base tooltip.
/// </summary>
public class UITooltip_Loadout_NetherStrike : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }

		LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = null != launcher ? launcher.m_ProjectilePrefab : null;
		// Stats2 reads the spawned sticky projectile, not the launcher's own projectile, and a
		// null sticky projectile shows "---".
		Projectile sub_bullet = null != projectile ? projectile.m_SpawnStickyProjectile : null;
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (null == projectile || launcher.m_IsPlaceholder  ) { return "---"; }
			return projectile.m_AreaOfEffectEnergyDamage.ToString("F0");
		case StatFields.Text_Stats2:
			if (null == sub_bullet || launcher.m_IsPlaceholder) { return "---"; }
			// Damage per tick over the tick interval, rounded, so 10 over 0.5 shows as "20/" plus
			// the seconds suffix.
			return (sub_bullet.m_AreaOfEffectEnergyDamage / sub_bullet.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s", null);
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
