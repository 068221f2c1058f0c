/*
 * Computes three stats from a launcher loadout and the sticky projectile spawned by its projectile
 * prefab. These are direct damage over cooldown, sticky area damage over its frequency, and sticky
 * lifetime. Each field needs only its own link, so a missing sticky projectile blanks the last two
 * fields alone.
 */
using UnityEngine;

public class UITooltip_Loadout_FlamesofPerdition : UITooltip_Loadout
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
			// Damage 40 with cooldown 2 gives 20; G4 keeps at most four significant digits before
			// the slash and localized Tooltip_s text.
			return (ProjectilePrefab.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s"); 
		case UITooltip.StatFields.Text_Stats2: // NapalmDPS
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// Area damage 9 divided by a frequency of 0.5 shows as 18.
			return (SpawnProjectilePrefab.m_AreaOfEffectEnergyDamage / SpawnProjectilePrefab.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3: // NapalmDuration
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// The sticky projectile's lifetime is shown as the duration, followed by the localized
			// Tooltip_s text.
			return SpawnProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
