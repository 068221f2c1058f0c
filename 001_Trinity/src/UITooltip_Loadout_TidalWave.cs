/*
 * Shows the damage and lifetime of a launcher loadout's projectile prefab as whole numbers. A
 * placeholder or a missing prefab gives "---", and other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_TidalWave : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: dmg
		// stat 2: duration

		LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
		Projectile Prefab = null != Launcher ? Launcher.m_ProjectilePrefab : null;
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( null == Prefab || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				// "F0" rounds, e.g. 17.5 shows as "18".
				return Prefab.m_EnergyDamage.ToString( "F0" );
			case StatFields.Text_Stats2:
				if ( null == Prefab || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				// The lifetime is rounded to a whole number and followed by the translated suffix.
				return Prefab.m_Lifetime.ToString( "F0" ) + LocalizationManager.Translate( "Tooltip_s" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
