/*
 * Describes a projectile that carries its own launchers. The main prefab gives direct damage, and
 * launchers nested under that prefab give impact-fragment area damage and shard damage. A nested
 * launcher whose name contains "Shard" supplies the shard, and any other one with a prefab
 * supplies the fragments.
 */
using UnityEngine;
using System;

public class UITooltip_Loadout_RazorShard : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutSpecificInstance = (LoadoutLauncher)LoadoutInstance;
		Projectile _projectilePrefab = loadoutSpecificInstance.m_ProjectilePrefab;
		Projectile impactFragments = null;
		Projectile shardProjectile = null;
		// Without a main prefab the search is skipped, and all three listed slots show "---".
		if(null != _projectilePrefab)
		{
			// Inactive children are included. When several launchers match one kind, the last one
			// found is kept.
			LoadoutLauncher[] loadoutLauncherArray = _projectilePrefab.GetComponentsInChildren<LoadoutLauncher>(true);
			foreach(LoadoutLauncher launcher in loadoutLauncherArray)
			{
				if(null == launcher.m_ProjectilePrefab)
				{
					continue;
				}

				if(launcher.name.Contains("Shard"))
				{
					shardProjectile = launcher.m_ProjectilePrefab;
				}
				else
				{
					impactFragments = launcher.m_ProjectilePrefab;
				}				
			}		
		}
				
		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
				if( LoadoutInstance.m_IsPlaceholder || null == _projectilePrefab)
					return "---";
				return  _projectilePrefab.m_EnergyDamage.ToString("F0");
			case StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder || null == impactFragments)
					return "---";
				return  impactFragments.m_AreaOfEffectEnergyDamage.ToString("F0");
			case StatFields.Text_Stats3:
				if( LoadoutInstance.m_IsPlaceholder  || null == shardProjectile)
					return "---";
				return  shardProjectile.m_EnergyDamage.ToString("F0");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
