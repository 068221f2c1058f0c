/*
 * Reports a charge-based launcher's damage, charge capacity, projectile lifetime, safety timer and
 * charge time. Fields that read the projectile prefab also show the dash when it is missing, while
 * the charge fields only need the launcher.
 */
using UnityEngine;

public class UITooltip_Loadout_Packfire_Rockets : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Casting throws unless the loadout is a LoadoutLauncher.
        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || (null == launcher.m_ProjectilePrefab))
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
            case StatFields.Text_Stats4:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return launcher.m_MaxCharges.ToString("F0");
            case StatFields.Text_Stats5:
                if (LoadoutInstance.m_IsPlaceholder || (null == launcher.m_ProjectilePrefab))
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_Stats6:
                if (LoadoutInstance.m_IsPlaceholder || (null == launcher.m_ProjectilePrefab))
                {
                    return "---";
                }
                // The safety timer is formatted like the lifetime: G4 keeps four significant
                // digits, so 0.75 stays 0.75 and 1.23456 becomes 1.235.
                return launcher.m_ProjectilePrefab.m_SafetyTimer.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_StatsCooldown:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // The cooldown field shows the charge time rather than the loadout cooldown, so
                // the base tooltip's cooldown text is never used by this class.
                return launcher.m_ChargeTime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
