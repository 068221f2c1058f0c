/*
 * Shows the damage and lifetime of a launcher loadout's projectile prefab. A placeholder or a
 * missing prefab gives "---", and other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_PlungingStab : UITooltip_Loadout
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
				if ( LoadoutInstance.m_IsPlaceholder || null == Prefab )
				{
					return "---";
				}
				return Prefab.m_EnergyDamage.ToString( "G4" );
			case StatFields.Text_Stats2:
				if ( LoadoutInstance.m_IsPlaceholder || null == Prefab )
				{
					return "---";
				}
				// E.g. a lifetime of 1.5 shows as "1.5" followed by the translated suffix.
				return Prefab.m_Lifetime.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
