using UnityEngine;

/// <summary>
/// Shows three values from the launcher's projectile as whole numbers: area restore amount,
/// lifetime and area frequency. Each case shows "---" when the projectile is missing or the loadout
/// is a placeholder, and other fields go to the base tooltip.
/// </summary>
public class UITooltip_Loadout_RegenMana : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }

		LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// The area damage is negative for a restore, so negating it shows a positive amount:
			// -20 becomes "20".
			return (-launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage).ToString("F0");
		case StatFields.Text_Stats2:
			if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			return launcher.m_ProjectilePrefab.m_Lifetime.ToString("F0");
		case StatFields.Text_Stats3:
			if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// Frequency is rounded to a whole number, so 2.4 shows as "2".
			return launcher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
