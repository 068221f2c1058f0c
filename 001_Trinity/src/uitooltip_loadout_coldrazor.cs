/*
 * Fills three Cold Razor stats. Damage and lifetime come from the first launcher's projectile, and
 * a third damage comes from the projectile of the launcher in that projectile's first hardpoint
 * slot. Each shows "---" when the primary launcher is missing or a placeholder, or the needed
 * projectile is null, and other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ColdRazor : UITooltip_Loadout
{

	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher primaryLauncher = (launchers.Length > 0) ? launchers[0] : null;

        Projectile projectile = (null != primaryLauncher) ? primaryLauncher.m_ProjectilePrefab : null;
		Hardpoints hardpoints = (null != projectile) ? projectile.GetComponent<Hardpoints>() : null;
        // Slot 0 of the hardpoints is cast straight to LoadoutLauncher; an empty slot list leaves
        // auxLauncher null, so Text_Stats3 shows "---".
        LoadoutLauncher auxLauncher = (null != hardpoints && hardpoints.m_LoadoutPrefabs.Length > 0) ? (LoadoutLauncher)hardpoints.m_LoadoutPrefabs[0] : null;
		Projectile auxProjectile = (null != auxLauncher) ? auxLauncher.m_ProjectilePrefab : null;

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
                return (null == primaryLauncher || primaryLauncher.m_IsPlaceholder || null == projectile)
                    ? "---"
                    : projectile.m_EnergyDamage.ToString( "F0" );

            case StatFields.Text_Stats2:
                return (null == primaryLauncher || primaryLauncher.m_IsPlaceholder || null == projectile)
                    ? "---"
                    : projectile.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");

            case StatFields.Text_Stats3:
                return (null == primaryLauncher || primaryLauncher.m_IsPlaceholder || null == auxProjectile)
                    ? "---"
                    : auxProjectile.m_EnergyDamage.ToString( "F0" );

			default:
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
