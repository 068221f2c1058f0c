/*
 * Builds tooltip stat text for a loadout whose launcher is on the loadout or one of its children,
 * inactive ones included. Stats1 and Stats2 come from the first launcher's projectile, and other
 * fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Arrowstorm : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }
		LoadoutLauncher[] l_comps = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher launcher = l_comps.Length > 0 ? l_comps[0] : null;
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			// A missing launcher, a missing projectile or a placeholder launcher shows "---"
			// instead of a number.
			if (null == launcher || launcher.m_IsPlaceholder || null == launcher.m_ProjectilePrefab) { return "---"; }
			return launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
		case StatFields.Text_Stats2:
			if (null == launcher || launcher.m_IsPlaceholder  || null == launcher.m_ProjectilePrefab ) { return "---"; }
			// Falloff is scaled to a percentage with three significant digits, so 0.125 shows as
			// "12.5".
			return (launcher.m_ProjectilePrefab.m_AreaOfEffectFalloff * 100).ToString("G3"); //*100
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
