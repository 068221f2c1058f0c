/*
 * Shows the maximum of the energy pool on a launcher loadout's projectile prefab as the first
 * stat. A missing launcher, prefab or pool, or a placeholder loadout, shows dashes; all other
 * fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_GoldenArmor : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutLauncher Launcher = LoadoutInstance as LoadoutLauncher;
		Projectile ProjectilePrefab = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		EnergyPool EPool = (null != ProjectilePrefab) ? ProjectilePrefab.GetComponent<EnergyPool>() : null;

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // Max Energy
			if( null == EPool || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// F0 rounds the pool maximum to a whole number, so 149.5 or more shows as 150.
			return EPool.m_Max.ToString("F0");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
