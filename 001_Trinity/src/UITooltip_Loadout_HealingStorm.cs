/*
 * Shows a launcher loadout's heal rate and duration, both read from its projectile prefab. A
 * placeholder or a missing prefab gives "---", and other fields go to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_HealingStorm : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: heal rate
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
				// The area damage is divided by the frequency and negated to give a positive rate,
				// e.g. damage -20 with frequency 0.5 gives "40/" plus the translated suffix.
				return ( ( Prefab.m_AreaOfEffectEnergyDamage / Prefab.m_AreaOfEffectFrequency ) * -1.0f ).ToString( "F0" ) + "/" + LocalizationManager.Translate( "Tooltip_s" );
			case StatFields.Text_Stats2:
				if ( null == Prefab || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				return Prefab.m_Lifetime.ToString( "F0" ) + LocalizationManager.Translate( "Tooltip_s" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
