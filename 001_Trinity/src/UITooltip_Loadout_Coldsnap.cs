/*
 * Reads the sticky projectile spawned by a launcher loadout's projectile and shows its lifetime in
 * seconds and the maximum of the EnergyPool on it; a missing link in that chain or a placeholder
 * loadout shows "---".
 */
using UnityEngine;

public class UITooltip_Loadout_Coldsnap : UITooltip_Loadout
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
		EnergyPool energyPool = null;
		if (null != projectile2)
		{
			energyPool = projectile2.GetComponent<EnergyPool>();
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			// F1 keeps one decimal, so a lifetime of 2.5 shows as "2.5" followed by the translated
			// "Tooltip_s" suffix.
			return projectile2.m_Lifetime.ToString("F1") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == energyPool)
			{
				return "---";
			}
			return energyPool.m_Max.ToString();
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
