/*
 * Reads the loadout's child launchers, inactive ones included, to report the main projectile's
 * damage, the small projectile's damage and how many small launchers exist. A launcher whose
 * object name contains "Small" counts as small. Any other launcher with a prefab becomes the main
 * one.
 */
using UnityEngine;
using System;

public class UITooltip_Loadout_ImpureCrystal : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		Projectile massProjectile = null;
		Projectile smallProjectile = null;
		int smallCount = 0;
		LoadoutLauncher[] loadoutLauncherArray = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		foreach(LoadoutLauncher launcher in loadoutLauncherArray)
		{
			if(null == launcher.m_ProjectilePrefab)
			{
				continue;
			}
			// Name matching is case-sensitive. When several launchers match, the last one found
			// supplies the small damage. Launchers with no prefab are never counted.
			if(launcher.name.Contains("Small"))
			{
				smallProjectile = launcher.m_ProjectilePrefab;
				smallCount++;
			}
			else
			{
				massProjectile = launcher.m_ProjectilePrefab;
			}	
		}

		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
				if( LoadoutInstance.m_IsPlaceholder || null == massProjectile)
					return "---";
				return  massProjectile.m_EnergyDamage.ToString("F0");
			case StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder )
					return "---";
				if(null == smallProjectile || 0 == smallCount)
				{
					return "0";
				}
				return  smallProjectile.m_EnergyDamage.ToString("F0");
			case StatFields.Text_Stats3:
				if( LoadoutInstance.m_IsPlaceholder )
					return "---";
				return smallCount.ToString();
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
