/*
 * Shows four figures of a launcher loadout's projectile prefab: direct energy damage, area energy
 * damage, speed and area radius, each rounded to a whole number; other fields go to the base
 * tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Netherburst : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The cast requires the loadout to be a LoadoutLauncher; each case then rereads the prefab
		// and shows "---" if it is unset or the loadout is a placeholder.
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder) ? "---" : loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			return (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder) ? "---" : loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats3:
			// F0 rounds to a whole number, so a speed of 120.4 shows as "120".
			return (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder) ? "---" : loadoutLauncher.m_ProjectilePrefab.m_Speed.ToString("F0");
		case UITooltip.StatFields.Text_Stats4:
			return (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder) ? "---" : loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
