/*
 * Shows a launcher loadout's projectile damage and its launcher's charge count in the first two
 * tooltip slots, leaving every other slot to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BileShot : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;
        // Null when the launcher has no prefab; only Stats1 needs it.
        Projectile projInstance = (null != launcherInstance ? launcherInstance.m_ProjectilePrefab : null);

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == projInstance)
                    {
                        return "---";
                    }
                    return projInstance.m_EnergyDamage.ToString(@"G4");
                }
            case StatFields.Text_Stats2:
                {
                    if (LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // m_MaxCharges is read from the launcher itself, so it is shown even when
                    // there is no projectile prefab.
                    return launcherInstance.m_MaxCharges.ToString(@"F0");
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
