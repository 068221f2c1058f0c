/*
 * Shows only the direct damage of a launcher's projectile in Stats1, with at most four significant
 * digits; placeholders or a missing prefab show "---", and every other slot comes from the base
 * tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ThornBreath : UITooltip_Loadout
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
                    return projectileInstance.m_EnergyDamage.ToString(@"G4");
                }
            default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
