/*
 * Reports four stats of the launcher's projectile prefab: area radius, lifetime, area-of-effect
 * frequency and area damage. Each first checks for a placeholder or a missing prefab, and fields
 * not listed here go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Nectron_Overload : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // The loadout must be a LoadoutLauncher or this cast throws.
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
                // N1 gives one decimal with the current culture's group separators, so 0.5 becomes
                // "x0.5" before the translated suffix.
                return "x" + launcher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_Stats5:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // Area damage is rounded to a whole number; Stats4 is not handled here and goes to
                // the base tooltip.
                return launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
