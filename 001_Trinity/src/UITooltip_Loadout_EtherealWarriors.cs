/*
 * Walks a launcher loadout two levels down. Its projectile prefab supplies an energy pool and a
 * lifetime. A Hardpoints component found under that prefab supplies a second launcher whose
 * projectile damage is shown. Each lookup yields null when the one before it failed, so a broken
 * link shows dashes only in the fields that depend on it. The charge count is read from the
 * launcher itself.
 */
using UnityEngine;

public class UITooltip_Loadout_EtherealWarriors : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutLauncher Launcher = LoadoutInstance as LoadoutLauncher;
		Projectile ProjectilePrefab = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		EnergyPool EPool = (null != ProjectilePrefab) ? ProjectilePrefab.GetComponent<EnergyPool>() : null;

		Hardpoints SpawnHardpoints = (null != ProjectilePrefab) ? Utilities.GetComponentInChildren<Hardpoints>( ProjectilePrefab.gameObject, true ) : null;
		// Only the first loadout prefab listed on the Hardpoints is used, and only when it is a
		// launcher; an empty list or another loadout type gives null.
		LoadoutLauncher SpawnProjectile = ((null != SpawnHardpoints) && (SpawnHardpoints.m_LoadoutPrefabs.Length>0)) ? SpawnHardpoints.m_LoadoutPrefabs[0] as LoadoutLauncher : null;
		Projectile SpawnProjectilePrefab = (null != SpawnProjectile) ? SpawnProjectile.m_ProjectilePrefab : null;

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // Damage
			if( null == SpawnProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			return SpawnProjectilePrefab.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2: // Health
			if( null == EPool || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// Health is the energy pool maximum on the launched projectile prefab, not on the
			// spawned one.
			return EPool.m_Max.ToString("F0");
		case UITooltip.StatFields.Text_Stats3: // Charge
			if( LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// The charge count needs no projectile prefab, so it still shows when the other
			// lookups fail.
			return Launcher.m_MaxCharges.ToString("F0");
		case UITooltip.StatFields.Text_Stats4: // Range
			if( LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefab) { return "---"; }
			// Range here is the projectile lifetime rounded to a whole number, unlike the
			// one-decimal form used elsewhere.
			return ProjectilePrefab.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
