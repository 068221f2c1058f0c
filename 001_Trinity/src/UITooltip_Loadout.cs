/*
 * Turns a loadout's cooldown and energy or mana values into tooltip text; every other field falls
 * back to the base class, which returns an empty string.
 */
using UnityEngine;

public class UITooltip_Loadout : UITooltip
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}

		switch(EnumIndex)
		{
		case StatFields.Text_Stats4:   //cooldown
		case StatFields.Text_StatsCooldown:   //cooldown
			if(LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// G4 keeps at most four significant digits, so a cooldown of 1.23456 shows as 1.235
			// before the seconds suffix.
			return LoadoutInstance.m_Cooldown.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case StatFields.Text_StatsEnergy:
		case StatFields.Text_StatsMana:
			if(LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return LoadoutInstance.m_EnergyCostPerShot.ToString("F0");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
