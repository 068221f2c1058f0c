/*
 * Fills two tooltip stats for a status-effect loadout: the duration of the first originating
 * status effect and the loadout's own cooldown. Placeholders show the dash text and other fields
 * go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Insoulator : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Requires a LoadoutStatusEffect; any other loadout makes this cast throw.
        LoadoutStatusEffect loadoutEffect = (LoadoutStatusEffect)LoadoutInstance;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || (null == loadoutEffect.m_StatusEffectsOriginator) || (null == loadoutEffect.m_StatusEffectsOriginator[0]))
                {
                    return "---";
                }
                return loadoutEffect.m_StatusEffectsOriginator[0].m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // G3 keeps three significant digits, so 12.345 shows as 12.3.
                return LoadoutInstance.m_Cooldown.ToString("G3") + LocalizationManager.Translate("Tooltip_s", null);
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
