/*
 * Shows a launcher projectile's damage per cooldown and the share of damage it returns as a
 * percentage; other slots go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_UnholyMist : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        // This is a direct cast, so the loadout must be a LoadoutLauncher.
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projectileInstance = (null != launcherInstance ? launcherInstance.m_ProjectilePrefab : null);

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == projectileInstance)
                    {
                        return "---";
                    }
                    // For example, 30 damage with a cooldown of 2 shows "15/" plus the localized
                    // Tooltip_s text.
                    return ((projectileInstance.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString(@"G4") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null));
                }
            case StatFields.Text_Stats2:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == projectileInstance)
                    {
                        return "---";
                    }
                    // The returned share is a fraction, so 0.5 shows as "50%".
                    return ((projectileInstance.m_PercentDmgReturned * 100).ToString(@"G4") + @"%");
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
