/*
 * Shows a launcher loadout's direct heal, the area heal of the sticky projectile its projectile
 * spawns, and its maximum charges; each field shows "---" for placeholders or when its own source
 * is missing.
 */
using UnityEngine;

public class UITooltip_Loadout_HealingSalve : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		Projectile projectile2 = ((!(null != projectile)) ? null : projectile.m_SpawnStickyProjectile);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			// Damage is negated for display, so -30 shows as "30"; the second field negates the
			// sticky projectile's area damage the same way.
			return (0f - projectile.m_EnergyDamage).ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			return (0f - projectile2.m_AreaOfEffectEnergyDamage).ToString("F0");
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == loadoutLauncher)
			{
				return "---";
			}
			return loadoutLauncher.m_MaxCharges.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
