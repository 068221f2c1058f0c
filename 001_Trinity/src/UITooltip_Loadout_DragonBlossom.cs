/*
 * Reports the damage of one projectile and the number of launchers found on the loadout and its
 * children. Other fields are left to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_DragonBlossom : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }
		LoadoutLauncher[] l_comps = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		// Only the first launcher's projectile is read, on the assumption that every launcher
		// shares the same damage.
		Projectile singleProj = l_comps.Length > 0 && null != l_comps[0] ? l_comps[0].m_ProjectilePrefab : null;
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (null == singleProj || LoadoutInstance.m_IsPlaceholder) { return "---"; }
			return singleProj.m_EnergyDamage.ToString("F0");
		case StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// The count includes inactive launchers, so three launcher children give "3", even
			// when no projectile is set.
			return l_comps.Length.ToString();
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
