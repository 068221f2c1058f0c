/*
 * Shows a launcher loadout's direct DPS from its projectile prefab, plus the area damage rate and
 * lifetime of the sticky projectile that prefab spawns. Placeholders show dashes in every stat
 * field, and unmatched fields fall back to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_NapalmBreath : UITooltip_Loadout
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
			// Direct DPS uses the loadout cooldown: 18 damage every 0.6 shows as 30.
			return (ProjectilePrefab.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2: // NapalmDPS
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// The sticky rate is area damage over m_AreaOfEffectFrequency: 4 over 0.2 gives 20, so
			// a zero frequency would make the division non-finite.
			return (SpawnProjectilePrefab.m_AreaOfEffectEnergyDamage / SpawnProjectilePrefab.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3: // NapalmDuration
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// Shows the sticky projectile's lifetime, up to four significant digits.
			return SpawnProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
