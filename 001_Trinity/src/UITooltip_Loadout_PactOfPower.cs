/*
 * Fills the first tooltip field with the whole-number static heal of the LoadoutHeal that
 * Utilities.GetComponentInChildren returns for the loadout's game object, or "---" when none is
 * found or the loadout is a placeholder.
 */
using UnityEngine;

public class UITooltip_Loadout_PactOfPower : UITooltip_Loadout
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
