/*
 * Lists four whole-number stats of a launcher loadout's projectile prefab: direct damage, area
 * damage, speed and area radius. Each field shows dashes for placeholders or when no prefab is
 * set, and other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_FireBall : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutLauncher Launcher = LoadoutInstance as LoadoutLauncher;

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // Damage
			// Each field is requested on its own call, so every case repeats the same prefab and
			// placeholder guard.
			if( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			return Launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2: // Explosion
			if( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// This is the area-of-effect damage, kept apart from the direct hit damage shown in
			// Stats1.
			return Launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats3: // Speed
			if( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			return Launcher.m_ProjectilePrefab.m_Speed.ToString("F0");
		case UITooltip.StatFields.Text_Stats4: // Explosion radius
			if( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// F0 rounds the radius to a whole number, so 2.6 shows as 3.
			return Launcher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
