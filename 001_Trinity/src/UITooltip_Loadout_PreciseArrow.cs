using UnityEngine;

/// <summary>
/// Shows the damage and lifetime of the launcher's projectile as whole numbers. A missing
/// projectile or a placeholder loadout shows "---", and other fields go to the base tooltip.
/// </summary>
public class UITooltip_Loadout_PreciseArrow : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }
		LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) { return "---"; }
			return launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		case StatFields.Text_Stats2:
			if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) { return "---"; }
			// Lifetime is rounded and has no seconds suffix, unlike most other tooltips here.
			return  launcher.m_ProjectilePrefab.m_Lifetime.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
