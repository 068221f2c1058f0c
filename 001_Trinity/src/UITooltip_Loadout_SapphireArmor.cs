/*
 * Shows the maximum of the EnergyPool on the projectile fired by the loadout's first child
 * launcher, inactive children included.
 */
using UnityEngine;

public class UITooltip_Loadout_SapphireArmor : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher[] loadoutLauncherArray = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		// Each step from launcher to prefab to pool falls back to null, so any missing link leaves
		// Stats1 as "---".
		LoadoutLauncher launcher = 0 < loadoutLauncherArray.Length ? loadoutLauncherArray[0] : null;
		Projectile _projectilePrefab = null != launcher ? launcher.m_ProjectilePrefab : null;
		EnergyPool _ep = null != _projectilePrefab ? _projectilePrefab.GetComponent<EnergyPool>() : null;
		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
				if( LoadoutInstance.m_IsPlaceholder || null == _ep)
					return "---";
				return  _ep.m_Max.ToString("F0");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}
	}
}
