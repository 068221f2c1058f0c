/*
 * Shows a launcher projectile's area damage rate and the loadout's charge count and charge time;
 * placeholders show "---", and other slots go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Geyser : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;
        // The loadout must be a LoadoutLauncher; only the projectile is null-checked, and only in
        // Stats1.
        Projectile projectileInstance = launcherInstance.m_ProjectilePrefab;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    // A zero frequency is rejected because it is the divisor below.
                    if (null == projectileInstance || projectileInstance.m_AreaOfEffectFrequency == 0 || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // Area damage 30 at frequency 2 shows "15/" plus the Tooltip_s text; F0 drops
                    // any decimals of the rate.
                    return (projectileInstance.m_AreaOfEffectEnergyDamage / projectileInstance.m_AreaOfEffectFrequency).ToString(@"F0") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null);
                }
            case StatFields.Text_Stats2:
                {
                    if (LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    return LoadoutInstance.m_MaxCharges.ToString(@"F0");
                }
            case StatFields.Text_Stats3:
                {
                    if (LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // F0 rounds the charge time to whole units, so 2.4 shows as "2", followed by
                    // the Tooltip_s text with no slash.
                    return LoadoutInstance.m_ChargeTime.ToString(@"F0") + LocalizationManager.Translate(@"Tooltip_s", null);
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
