/*
 * Shows the area healing rate and the radius of a launcher's projectile; placeholders or a missing
 * prefab show "---", and other slots go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_InexorableAura : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // The area value is negative for healing, so it is negated and then divided by
                    // frequency: -20 at frequency 4 shows "5/" plus the localized Tooltip_s text.
                    return ((launcherInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage * -1 / launcherInstance.m_ProjectilePrefab.m_AreaOfEffectFrequency).ToString(@"F0") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null));
                }
            case StatFields.Text_Stats2:
                {
                    if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // F0 drops decimals, so a radius of 7.2 shows as "7".
                    return (launcherInstance.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString(@"F0"));
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
