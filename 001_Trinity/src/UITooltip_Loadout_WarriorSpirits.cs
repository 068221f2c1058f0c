/*
 * Shows the area energy damage of a projectile spawned through the launcher prefab's Hardpoints,
 * and the maximum of the prefab's EnergyPool.
 */
using UnityEngine;

public class UITooltip_Loadout_WarriorSpirits : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher loadoutLauncher = (LoadoutLauncher) LoadoutInstance;
		Projectile protoMissile = (loadoutLauncher != null) ? loadoutLauncher.m_ProjectilePrefab : null;
		// These early returns give the dash for every field, including fields the base tooltip
		// would fill, whenever the prefab, its Hardpoints or the first hardpoint loadout's
		// projectile is missing.
		if (protoMissile == null)
		{
			return "---";
		}
		EnergyPool playerEnergyPool = protoMissile.GetComponent<EnergyPool>();
		Hardpoints ls8HardPoints = Utilities.GetComponentInChildren<Hardpoints>(protoMissile.gameObject, true);
		if (ls8HardPoints == null)
		{
			return "---";
		}

		// At least one loadout prefab must exist here, and the first one must be a
		// LoadoutLauncher.
		LoadoutLauncher lsLoadout = (LoadoutLauncher) ls8HardPoints.m_LoadoutPrefabs[0];

		if (lsLoadout.m_ProjectilePrefab == null)
		{
			return "---";
		}

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == lsLoadout.m_ProjectilePrefab )
                    ? "---" : lsLoadout.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("G4");
			}
			case StatFields.Text_Stats2:
			{
                return (LoadoutInstance.m_IsPlaceholder || null == protoMissile)
                    ? "---" : playerEnergyPool.m_Max.ToString("G4");
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
