/*
 * Shows how long a launcher loadout's projectile lives, and what share of damage is reflected by a
 * projectile one step further down. That second projectile comes from the first launcher listed on
 * a Hardpoints component found among the first projectile's children.
 */
using UnityEngine;

public class UITooltip_Loadout_Refraction : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutLauncher Launcher = LoadoutInstance as LoadoutLauncher;
		Projectile ProjectilePrefab = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		Hardpoints SpawnHardpoints = (null != ProjectilePrefab) ? Utilities.GetComponentInChildren<Hardpoints>( ProjectilePrefab.gameObject, true ) : null;
		// An empty Hardpoints list yields null here, and so does a first entry that is not a
		// launcher; either way only the reflect field shows dashes.
		LoadoutLauncher SpawnProjectile = ((null != SpawnHardpoints) && (SpawnHardpoints.m_LoadoutPrefabs.Length>0)) ? SpawnHardpoints.m_LoadoutPrefabs[0] as LoadoutLauncher : null;
		Projectile SpawnProjectilePrefab = (null != SpawnProjectile) ? SpawnProjectile.m_ProjectilePrefab : null;

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // Lifetime
			if( LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefab ) { return "---"; }
			// Lifetime comes from the first projectile, so it still shows when no Hardpoints link
			// exists.
			return ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2: // Reflect
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// The reflected share is a fraction: 0.5 shows as 50%.
			return (SpawnProjectilePrefab.m_PercentDamageReflected * 100).ToString("G4") + "%";

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
