/*
 * Fills the stat fields of a multi-launcher loadout's tooltip from the projectile prefab of the
 * first launcher found under it. Any field it does not handle goes to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Ancients_Presence : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		LoadoutLauncher[] loadoutLaunchers = loadoutMulti.GetComponentsInChildren<LoadoutLauncher>(true);
		// The true argument also collects launchers on inactive children. Only the first launcher
		// found supplies the projectile.
		Projectile projectileLauncherLeft = (0 < loadoutLaunchers.Length) ? loadoutLaunchers[0].m_ProjectilePrefab : null;

		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncherLeft)
							? "---"
							: projectileLauncherLeft.m_EnergyDamage.ToString("F0");

		// The launcher count needs no projectile, so it shows even when it is zero.
		case UITooltip.StatFields.Text_Stats2:
			return (LoadoutInstance.m_IsPlaceholder)
							? "---"
							: loadoutLaunchers.Length.ToString();

		case UITooltip.StatFields.Text_Stats3:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncherLeft)
							? "---"
							: (projectileLauncherLeft.m_PercentDmgReturned*100).ToString("F0")+"%";
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
