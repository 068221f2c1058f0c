/*
 * Shows the charge time and projectile damage of the LoadoutLauncher on the first child of a
 * LoadoutMulti loadout. A loadout with no children shows "---" for every field, including those
 * the base tooltip would fill.
 */
using UnityEngine;

public class UITooltip_Loadout_TripletsWrath : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		LoadoutLauncher loadoutLauncher = null;
		if (loadoutMulti.transform.childCount > 0)
		{
			foreach (Transform item in loadoutMulti.transform)
			{
				if (null != item.GetComponent<LoadoutLauncher>())
				{
					loadoutLauncher = item.GetComponent<LoadoutLauncher>();
				}
				// The loop always stops after the first child, so a launcher on a later child is
				// never found and both fields show "---".
				break;
			}
		}
		else
		{
			return "---";
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ChargeTime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher || null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
