/*
 * Reads Ice Stars stats from the first launcher under the loadout: its projectile's damage, that
 * projectile's chance to apply a sticky projectile, and the same chance on the sticky projectile
 * it spawns. Chances are fractions shown as percents. Missing pieces or a placeholder launcher
 * show "---".
 */
using UnityEngine;

public class UITooltip_Loadout_Icestars : UITooltip_Loadout
{

	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher primaryLauncher = (launchers.Length > 0) ? launchers[0] : null;

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
                return (null == primaryLauncher || primaryLauncher.m_IsPlaceholder || null == primaryLauncher.m_ProjectilePrefab)
					? "---"
					: primaryLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");

            case StatFields.Text_Stats2:
                return (null == primaryLauncher || primaryLauncher.m_IsPlaceholder || null == primaryLauncher.m_ProjectilePrefab)
                    ? "---"
                    : (primaryLauncher.m_ProjectilePrefab.m_ChanceToApplySticky * 100.0f).ToString( "G4" ) + "%";

            case StatFields.Text_Stats3:
                // This stat also needs the spawned sticky projectile, so it can show "---" while
                // the other two show values.
                return (null == primaryLauncher || primaryLauncher.m_IsPlaceholder || null == primaryLauncher.m_ProjectilePrefab || null == primaryLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile)
                    ? "---"
                    : (primaryLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile.m_ChanceToApplySticky * 100.0f).ToString( "G4" ) + "%";

			default:
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
