using UnityEngine;

/// <summary>
/// Shows the damage of the projectile fired by the first launcher on the loadout or its children,
/// inactive ones included. A missing launcher, a missing projectile or a placeholder launcher shows
/// "---", and other fields go to the base tooltip.
/// </summary>
public class UITooltip_Loadout_Spreadshot : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }
        LoadoutLauncher[] l_comps = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher launcher = l_comps.Length > 0 ? l_comps[0] : null;
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (null == launcher || launcher.m_IsPlaceholder || null == launcher.m_ProjectilePrefab) { return "---"; }
			return launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
