/*
 * Shows the loadout's fire delay, cooldown and energy cost in stats 1, 4 and StatsEnergy. The
 * values are read straight from the Loadout with no cast, so any loadout type works. Placeholders
 * show "---", and other fields go to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_Warp_Drive : UITooltip_Loadout
{
    //--------------------------
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // "G3" keeps three significant digits: a delay of 0.3333 shows "0.333" and 1.25
                // shows "1.25".
                return LoadoutInstance.m_DelayOnFire.ToString("G3") + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats4:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return LoadoutInstance.m_Cooldown.ToString("G3") + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_StatsEnergy:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // Unlike the warp part of the multi loadout tooltip, the cost is shown as stored,
                // without negation.
                return LoadoutInstance.m_EnergyCostPerShot.ToString("F0");
            default: return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
    //--------------------------
}
