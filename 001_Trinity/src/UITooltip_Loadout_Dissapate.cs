/*
 * Builds tooltip stats for a multi-loadout by scanning its direct children for a cloak and a warp
 * drive, then shows the maximum warp distance and the cloak time; other fields go to the base
 * tooltip, and a loadout with no children shows "---" for every field.
 */
using UnityEngine;

public class UITooltip_Loadout_Dissapate : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		LoadoutCloak loadoutCloak = null;
		LoadoutWarpDrive loadoutWarpDrive = null;
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		// Children with a LoadoutCloak set the cloak; every other child overwrites the warp drive,
		// so the last non-cloak child decides it, and it is null if that child has none.
		foreach (Transform componentInChild in loadoutMulti.transform)
		{
			if (null != componentInChild.GetComponent<LoadoutCloak>())
			{
				loadoutCloak = componentInChild.GetComponent<LoadoutCloak>();
			}
			else
			{
				loadoutWarpDrive = componentInChild.GetComponent<LoadoutWarpDrive>();
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == loadoutWarpDrive)) ? loadoutWarpDrive.m_MaxWarpDistance.ToString("F0") : "---";
		case UITooltip.StatFields.Text_Stats2:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == loadoutCloak)) ? (loadoutCloak.m_CloakTime.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
