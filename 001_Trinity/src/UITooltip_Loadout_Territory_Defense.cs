/*
 * Reports area radius, lifetime, area frequency and area damage from the launcher's projectile
 * prefab, with the same dash fallback for placeholders and missing prefabs. Other fields go to the
 * base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Territory_Defense : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // The loadout must be a LoadoutLauncher or the cast throws.
        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
            case StatFields.Text_Stats2:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_Stats3:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // N1 shows one decimal in the current culture's format, so 1.24 shows as "x1.2"
                // before the translated suffix.
                return "x" + launcher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_Stats5:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // The area damage is negated before display, so a stored -20 shows as 20 and a
                // stored 20 as -20.
                return (-launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage).ToString("F0");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
