/*
 * Shows the damage and lifetime of a launcher loadout's projectile, and the damage of a deeper
 * projectile reached through a chain of prefabs. Any broken link in that chain leaves only the
 * third field as "---".
 */
using UnityEngine;

public class UITooltip_Loadout_SpiritAttack : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		Projectile projectile2 = null;
		// The chain runs from the projectile to its sticky spawn, then the LoadoutLauncher on that
		// spawn and that launcher's projectile. From there it goes to the projectile's Hardpoints
		// and the first hardpoint loadout as a LoadoutLauncher, ending at that launcher's
		// projectile.
		if (null != projectile)
		{
			Projectile spawnStickyProjectile = projectile.m_SpawnStickyProjectile;
			if (null != spawnStickyProjectile)
			{
				LoadoutLauncher component = spawnStickyProjectile.GetComponent<LoadoutLauncher>();
				if (null != component)
				{
					Projectile m_ProjectilePrefab = component.m_ProjectilePrefab;
					if (null != m_ProjectilePrefab)
					{
						Hardpoints hardpoints = m_ProjectilePrefab.GetComponent<Hardpoints>();
						if (null != hardpoints && hardpoints.m_LoadoutPrefabs.Length > 0)
						{
							// A first hardpoint loadout of any other type makes this cast throw.
							LoadoutLauncher loadoutLauncher2 = (LoadoutLauncher)hardpoints.m_LoadoutPrefabs[0];
							if (null != loadoutLauncher2)
							{
								projectile2 = loadoutLauncher2.m_ProjectilePrefab;
							}
						}
					}
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Lifetime is rounded to whole seconds, so 2.6 shows as "3".
			return projectile.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if (null == projectile2 || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile2.m_EnergyDamage.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
