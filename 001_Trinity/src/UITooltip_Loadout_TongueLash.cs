/*
 * Reads four stats from a launcher loadout. Two come from its projectile directly. One comes from
 * the projectile fired by the first prefab loadout of the projectile's Hardpoints. One comes from
 * the projectile fired by the first prefab loadout of the sticky projectile's Hardpoints. Every
 * link is null-checked, so a break in a chain shows "---" for the stats below it.
 */
using UnityEngine;

public class UITooltip_Loadout_TongueLash : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;			
		}

		// Using "as" means a loadout that is not a launcher yields null instead of throwing. Stats
		// 1 to 4 then show "---".
		LoadoutLauncher itemInstance = LoadoutInstance as LoadoutLauncher;
		Projectile projectile = (null != itemInstance) ? itemInstance.m_ProjectilePrefab : null;
		Hardpoints hardpoint = (null != projectile) ? projectile.GetComponent<Hardpoints>() : null;
		// The prefab loadout must be a LoadoutLauncher; otherwise the "as" cast gives null and
		// Stats2 shows "---".
		LoadoutLauncher firstLauncher = ((null != hardpoint) && (0 < hardpoint.m_LoadoutPrefabs.Length)) ? hardpoint.m_LoadoutPrefabs[0] as LoadoutLauncher : null;			// for the 'net' projectile.
		Projectile firstProjectile = (null != firstLauncher) ? firstLauncher.m_ProjectilePrefab : null;

		Projectile miasmaProjectile = (null != projectile) ? projectile.m_SpawnStickyProjectile : null;		// tongue
		Hardpoints miasmaHardpoint = (null != miasmaProjectile) ? miasmaProjectile.GetComponent<Hardpoints>() : null;
		// This second chain starts from the sticky projectile's own Hardpoints and feeds Stats4.
		LoadoutLauncher secondLauncher = ((null != miasmaHardpoint) && (0 < miasmaHardpoint.m_LoadoutPrefabs.Length)) ? miasmaHardpoint.m_LoadoutPrefabs[0] as LoadoutLauncher : null;
		Projectile netProjectile = (null != secondLauncher) ? secondLauncher.m_ProjectilePrefab : null;

		
		// ----
		switch(EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1:
				// damage tongue tip
				if (LoadoutInstance.m_IsPlaceholder || (null == projectile))
				{
					return "---";
				}
				else
				{
					return projectile.m_EnergyDamage.ToString("G4");
				}
			case UITooltip.StatFields.Text_Stats2:
				// damage tongue base
				if (LoadoutInstance.m_IsPlaceholder || (null == firstProjectile))
				{
					return "---";
				}
				else
				{		
					return firstProjectile.m_EnergyDamage.ToString("G4");
				}
			case UITooltip.StatFields.Text_Stats3:
				// chance to drag
				if (LoadoutInstance.m_IsPlaceholder || (null == projectile))
				{
					return "---";
				}
				else
				{		
					// The chance is a fraction: 0.35 shows as "35%".
					return (projectile.m_ChanceToApplySticky * 100.0f).ToString("G4") + "%";
				}
            case UITooltip.StatFields.Text_Stats4:
				// damage tongue net hit
				if (LoadoutInstance.m_IsPlaceholder || (null == netProjectile))
				{
					return "---";
				}
				else
				{
					// The sign is flipped for display: a stored -15 shows as "15", and a stored 15
					// as "-15".
					return (-netProjectile.m_EnergyDamage).ToString("G4");
				}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
