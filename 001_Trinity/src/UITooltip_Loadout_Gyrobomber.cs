/*
 * Follows two launchers found under the loadout. The first launcher's projectile holds an
 * EnergyPool that gives the capacity. The second launcher's projectile has Hardpoints whose first
 * prefab loadout fires the bullet that gives the damage and the firing rate. Any missing link in
 * either chain makes the stats that depend on it show "---".
 */
using UnityEngine;

public class UITooltip_Loadout_Gyrobomber : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;			
		}

		// Inactive children are included. The order returned decides which launcher counts as the
		// first and which as the second.
		LoadoutLauncher [] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);

		LoadoutLauncher itemInstance = (0 < launchers.Length) ? launchers[0] : null;
		Projectile projectile = (null != itemInstance) ? itemInstance.m_ProjectilePrefab : null;
		EnergyPool energypool = (null != projectile) ? projectile.GetComponent<EnergyPool>() : null;
		
		LoadoutLauncher itemInstance2 = 1 < launchers.Length ? launchers[1] : null;
		Projectile projectile2 = (null != itemInstance2) ? itemInstance2.m_ProjectilePrefab : null;
		Hardpoints[] hardpoints = (null != projectile2) ? projectile2.GetComponentsInChildren<Hardpoints>(true) : null;
		Hardpoints hardpoint = (null != hardpoints && 0 < hardpoints.Length) ? hardpoints[0] : null;
		// The "as" cast yields null when prefab loadout 0 is not a launcher. The damage and rate
		// then show "---".
		LoadoutLauncher bulletLauncher = (null != hardpoint) ? hardpoint.GetPrefabLoadout(0) as LoadoutLauncher : null;
		Projectile bulletProjectile = (null != bulletLauncher) ? bulletLauncher.m_ProjectilePrefab : null;

		
		// ----
		switch(EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1:
				// bubble damage
				if ((null == bulletProjectile) || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				else
				{
					return bulletProjectile.m_EnergyDamage.ToString("F0");
				}
			case UITooltip.StatFields.Text_Stats2:
				// bubble rate
				if ((null == bulletLauncher) || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				else
				{				
					// Rate is shots per second from the cooldown: a cooldown of 0.25 gives "4",
					// then "/" and the translated unit.
					return (1.0f / bulletLauncher.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
				}
			case UITooltip.StatFields.Text_Stats3:
				// capacity
				if ((null == energypool) || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				else
				{				
					return energypool.m_Max.ToString("F0");
				}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
