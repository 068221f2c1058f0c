/*
 * Shows a launcher loadout's direct DPS and sticky chance, both read from its projectile prefab,
 * and the area damage of the sticky projectile that prefab spawns. A missing sticky projectile
 * blanks only the poison field.
 */
using UnityEngine;

public class UITooltip_Loadout_RotBreath : UITooltip_Loadout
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
			// Direct DPS: 25 damage with a 1.25 cooldown shows 20, followed by a slash and the
			// localized Tooltip_s text.
			return (ProjectilePrefab.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2: // Sticky chance
			if( LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefab ) { return "---"; }
			// The chance is read from the launched projectile, so it shows even without a sticky
			// projectile; 0.15 shows as 15%.
			return (ProjectilePrefab.m_ChanceToApplySticky * 100).ToString("G4") + "%";
		case UITooltip.StatFields.Text_Stats3: // Sticky poison
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// The poison amount is the sticky projectile's area damage as stored, with no rate
			// conversion.
			return SpawnProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("G4");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
