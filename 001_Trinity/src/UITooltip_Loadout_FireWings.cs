/*
 * Shows the energy damage and lifetime of the projectile prefab held by the first LoadoutLauncher
 * found in the loadout's hierarchy; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_FireWings : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// Passing true includes inactive children, and the search also covers the loadout's own
		// object, so no cast to a loadout subclass is needed.
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		Projectile projectile = ((componentsInChildren.Length <= 0) ? null : componentsInChildren[0].m_ProjectilePrefab);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			// F0 rounds to a whole number, e.g. 37.6 shows as "38".
			return (!(null != projectile) || LoadoutInstance.m_IsPlaceholder) ? "---" : projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			return (!(null != projectile) || LoadoutInstance.m_IsPlaceholder) ? "---" : (projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
