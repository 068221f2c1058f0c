/*
 * Fills the area-of-effect tooltip stats of a launcher loadout from its projectile prefab: damage,
 * radius and frequency. Each shows "---" for a placeholder or a launcher with no prefab, and other
 * fields go to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_CavernBite : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: AOE dmg
		// stat 2: AOE radius
		// stat 3: AOE frequency
		LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
		Projectile Prefab = null != Launcher ? Launcher.m_ProjectilePrefab : null;
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( null == Prefab || Launcher.m_IsPlaceholder )
				{
					return "---";
				}
				// "G4" keeps up to four significant digits, so 2.5 stays "2.5" rather than
				// rounding to a whole number.
				return Prefab.m_AreaOfEffectEnergyDamage.ToString( "G4" );
			case StatFields.Text_Stats2:
				if ( null == Prefab || Launcher.m_IsPlaceholder )
				{
					return "---";
				}
				return Prefab.m_AreaOfEffectRadius.ToString( "G4" );
			case StatFields.Text_Stats3:
				if ( null == Prefab || Launcher.m_IsPlaceholder )
				{
					return "---";
				}
				// The frequency gets the translated Tooltip_s suffix.
				return Prefab.m_AreaOfEffectFrequency.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
