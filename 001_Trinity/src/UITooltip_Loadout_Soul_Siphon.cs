/*
 * Shows four figures of a launcher loadout's projectile prefab: area radius, a
 * frequency-and-lifetime line, a returned-damage share beside area damage, and the area target
 * limit; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Soul_Siphon : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder) ? "---" : loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			// Frequency 0.5 and lifetime 6 give "x0.5s for 6" plus the translated Tooltip_s text;
			// N1 keeps one decimal and adds group separators.
			return (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder) ? "---" : ("x" + loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + "s for " + loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
		case UITooltip.StatFields.Text_Stats3:
			// A returned share of 0.2 and area damage 15.4 give "20%/15".
			return (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder) ? "---" : (loadoutLauncher.m_ProjectilePrefab.m_PercentDmgReturned * 100f).ToString("F0") + "%/" + loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats4:
			// The D format only accepts integer types, so the target limit is an integral field.
			return (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder) ? "---" : loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectMaxTargets.ToString("D");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
