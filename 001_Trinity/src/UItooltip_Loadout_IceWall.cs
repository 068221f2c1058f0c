/*
 * Shows the maximum of the EnergyPool on a launcher loadout's projectile prefab and the loadout's
 * maximum active uses; placeholders show "---", and other fields go to the base tooltip.
 */
using UnityEngine;

public class UItooltip_Loadout_IceWall : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		EnergyPool energyPool = null;
		if (null != projectile)
		{
			energyPool = projectile.GetComponent<EnergyPool>();
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == energyPool)
			{
				return "---";
			}
			return energyPool.m_Max.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Unlike the first field, this one needs only the loadout itself, so it shows even
			// when the projectile or pool is missing.
			return LoadoutInstance.m_MaxActiveUses.ToString();
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
