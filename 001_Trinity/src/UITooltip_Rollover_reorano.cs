/*
 * Shows the energy damage of the projectile prefab held by the first LoadoutLauncher in the
 * loadout's hierarchy for the enum's zero-valued field; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Rollover_reorano : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = ((componentsInChildren.Length <= 0) ? null : componentsInChildren[0]);
		UITooltip.StatFields statFields = EnumIndex;
		if (statFields != default(UITooltip.StatFields))
		{
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
		// The placeholder flag is read from the found launcher rather than from LoadoutInstance,
		// and a missing launcher or prefab shows "---".
		return (!(null != loadoutLauncher) || loadoutLauncher.m_IsPlaceholder || !(null != loadoutLauncher.m_ProjectilePrefab)) ? "---" : loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
	}
}
