/*
 * Reads three stats from a launcher loadout's projectile prefab: its lifetime as the duration, the
 * regen percent from its first target status effect, and the max energy of an EnergyPool on it.
 * Each piece is resolved on its own, so a missing piece blanks only its own stat.
 */
using UnityEngine;

public class UITooltip_Loadout_Manawell : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: duration
		// stat 2: regen%
		// stat 3: max energy
		LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
		Projectile Prefab = null != Launcher ? Launcher.m_ProjectilePrefab : null;
		// The "as" cast yields null when the first effect is another type, so the regen stat shows
		// "---" instead of failing.
		StatusEffectEnergyDeltaAdjust PrefabStatusEffect = ( null != Prefab && Prefab.m_TargetStatusEffects.Length > 0 ) ? Prefab.m_TargetStatusEffects[ 0 ] as StatusEffectEnergyDeltaAdjust : null;
		EnergyPool PrefabEnergyPool = ( null != Prefab ) ? Prefab.GetComponent<EnergyPool>() : null;
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( LoadoutInstance.m_IsPlaceholder || null == Prefab )
				{
					return "---";
				}
				return Prefab.m_Lifetime.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
			case StatFields.Text_Stats2:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabStatusEffect )
				{
					return "---";
				}
				// E.g. 0.125 gives "12.5%", since "G4" keeps the fraction.
				return ( PrefabStatusEffect.m_DeltaAdjust * 100.0f ).ToString( "G4" ) + "%";
			case StatFields.Text_Stats3:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabEnergyPool )
				{
					return "---";
				}
				return PrefabEnergyPool.m_Max.ToString( "F0" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
