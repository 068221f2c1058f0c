/*
 * Walks from a launcher loadout through a Hardpoints component on its projectile prefab to the
 * first listed loadout prefab, which must be a multi-loadout. It then picks one launcher among
 * that multi's children to supply damage, lifetime and area damage. Hardpoints is read from the
 * projectile object itself rather than searched for among its children.
 */
using UnityEngine;

public class UITooltip_Loadout_Hoarfrost : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutLauncher Launcher = LoadoutInstance as LoadoutLauncher;
		Projectile ProjectilePrefab = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		Hardpoints SpawnHardpoints = (null != ProjectilePrefab) ? ProjectilePrefab.GetComponent<Hardpoints>() : null;
		LoadoutMulti SpawnMulti = (null != SpawnHardpoints) ? SpawnHardpoints.m_LoadoutPrefabs[0] as LoadoutMulti : null;
		// Passing true makes Unity include inactive children in the search.
		LoadoutLauncher[] SpawnLaunchers = (null != SpawnMulti) ? SpawnMulti.GetComponentsInChildren<LoadoutLauncher>(true) : null ;
		Projectile SpawnProjectilePrefab = null;
		if( null != SpawnLaunchers ) {
			for( int i=0; i<SpawnLaunchers.Length; ++i ) {
				LoadoutLauncher SpawnLauncher = SpawnLaunchers[i];
				// The first launcher with a projectile whose object name ends in "a" wins. Given
				// children Part_b then Part_a, Part_a is chosen even though it comes second. If
				// none match, every stat field shows dashes.
				if( (null != SpawnLauncher.m_ProjectilePrefab) && SpawnLauncher.name.EndsWith("a") ) {
					SpawnProjectilePrefab = SpawnLauncher.m_ProjectilePrefab;
					break;
				}
			}
		}

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // Damage
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// G4 keeps up to four significant digits, so 12.3456 shows as 12.35.
			return SpawnProjectilePrefab.m_EnergyDamage.ToString("G4");
		case UITooltip.StatFields.Text_Stats2: // Duration
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			return SpawnProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3: // Secondary Damage
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// Secondary damage is the area damage of the same chosen projectile, not of a
			// different launcher.
			return SpawnProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("G4");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
