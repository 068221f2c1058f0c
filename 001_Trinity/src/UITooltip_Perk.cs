using UnityEngine;

/// <summary>
/// specializes the tooltip for Perk-type loadouts.  This is currently only used in exactly one way - it
/// recalculates the time teams have to wait to purchase the perk.
/// </summary>
public class UITooltip_Perk : UITooltip
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}

		switch(EnumIndex)
		{
        // The energy slot shows the perk's cooldown to three significant digits, e.g. 45.27 gives
        // "45.3" plus the translated suffix.
        case StatFields.Text_StatsEnergy:
            return LoadoutInstance.m_Cooldown.ToString("G3") + LocalizationManager.Translate("Tooltip_s");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
