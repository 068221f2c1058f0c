/*
 * Shows a launcher loadout's direct damage per cooldown, plus the area damage rate and lifetime of
 * the sticky projectile its prefab spawns. When the prefab spawns no sticky projectile, only the
 * two sticky fields show dashes while direct DPS still shows.
 */
using UnityEngine;

public class UITooltip_Loadout_FireBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutLauncher Launcher = LoadoutInstance as LoadoutLauncher;
		Projectile ProjectilePrefab = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		Projectile SpawnProjectilePrefab = (null != ProjectilePrefab) ? ProjectilePrefab.m_SpawnStickyProjectile : null;

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // DPS
			if( LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefab ) { return "---"; }
			// Direct DPS divides one projectile's damage by the cooldown: 12 damage with a 0.5
			// cooldown shows 24 followed by a slash and the localized Tooltip_s text.
			return (ProjectilePrefab.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2: // NapalmDPS
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// The sticky rate divides area damage by m_AreaOfEffectFrequency: 5 damage with a
			// frequency of 0.25 gives 20.
			return (SpawnProjectilePrefab.m_AreaOfEffectEnergyDamage / SpawnProjectilePrefab.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3: // NapalmDuration
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// Duration is simply the sticky projectile's lifetime, up to four significant digits.
			return SpawnProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
