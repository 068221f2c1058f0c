/*
 * Shows a launcher's projectile damage, lifetime and speed in the first three stat fields. A
 * missing projectile prefab or a placeholder loadout gives "---", and any other field gets the
 * base-class text.
 */
using UnityEngine;

public class UITooltip_Loadout_Pincer_Gun : UITooltip_Loadout
{
    //--------------------------
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // The cast throws InvalidCastException if the tooltip is given a loadout of another type.
        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // "F0" rounds to a whole number: a damage of 42.6 shows "43".
                return launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // "G4" keeps up to four significant digits, so a lifetime of 2.5 shows "2.5"
                // before the translated suffix.
                return launcher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats3:
                if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_Speed.ToString("F0");
            default: return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
    //--------------------------
}
