/*
 * Fills four tooltip stat slots for a launcher loadout straight from its projectile prefab: direct
 * damage, area damage, speed and area radius, in that order. Each slot shows "---" for a
 * placeholder or a launcher with no prefab, and other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_AshBurst : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        // This is a direct cast, so the loadout must be a LoadoutLauncher; other Loadout types
        // throw here.
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // F0 prints no decimals, so 12.4 shows as "12"; all four slots use this same
                    // format.
                    return (launcherInstance.m_ProjectilePrefab.m_EnergyDamage.ToString(@"F0"));
                }
            case StatFields.Text_Stats2:
                {
                    if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    return (launcherInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString(@"F0"));
                }
            case StatFields.Text_Stats3:
                {
                    if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    return (launcherInstance.m_ProjectilePrefab.m_Speed.ToString(@"F0"));
                }
            case StatFields.Text_Stats4:
                {
                    if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    return (launcherInstance.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString(@"F0"));
                }
            default:
                {
                    break;
                }
        }
        // Slots beyond the four above are formatted by the base class.
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
