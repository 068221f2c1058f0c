/*
 * Shows, with no decimals, the static heal of a LoadoutHeal found under the loadout's game object
 * in the first tooltip field; a missing heal or a placeholder loadout shows "---".
 */
using UnityEngine;

public class UITooltip_Loadout_PactOfLife : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutHeal componentInChildren = Utilities.GetComponentInChildren<LoadoutHeal>(LoadoutInstance.gameObject, true);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == componentInChildren || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return componentInChildren.m_StaticHeal.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
