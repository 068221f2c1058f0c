/*
 * Builds tooltip damage and lifetime text from the projectile of the first launcher found anywhere
 * under the loadout, inactive objects included. Other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Switchblades : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		// With no launcher, both handled fields read --- instead of failing.
		Projectile projectileLauncher = (0 < launchers.Length) ? launchers[0].m_ProjectilePrefab : null;

		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (null == projectileLauncher || LoadoutInstance.m_IsPlaceholder)
							? "---"
							: projectileLauncher.m_EnergyDamage.ToString("F0");

		case UITooltip.StatFields.Text_Stats2:
			return (null == projectileLauncher || LoadoutInstance.m_IsPlaceholder)
							? "---"
							: projectileLauncher.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
