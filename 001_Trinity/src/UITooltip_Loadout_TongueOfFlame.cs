/*
 * Looks two levels into a launcher's projectile. The first LoadoutLauncher found under that
 * projectile supplies area damage, and the sticky projectile spawned by that launcher's projectile
 * supplies the damage rate and lifetime. Lookups happen once before the switch, and any missing
 * link leaves the later ones null so their slots show "---".
 */
using UnityEngine;

public class UITooltip_Loadout_TongueOfFlame : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;
        LoadoutLauncher stickyLauncherInstance = null;
        Projectile stickyProjInstance = null;

        if (null != launcherInstance)
        {
            // launcherInstance.m_ProjectilePrefab is read here before any null test on it, so the
            // launcher must have a projectile prefab assigned.
            stickyLauncherInstance = Utilities.GetComponentInChildren<LoadoutLauncher>(launcherInstance.m_ProjectilePrefab.gameObject, true);
            if (null != stickyLauncherInstance && null != stickyLauncherInstance.m_ProjectilePrefab)
            {
                stickyProjInstance = stickyLauncherInstance.m_ProjectilePrefab.m_SpawnStickyProjectile;
            }
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (null == stickyLauncherInstance || null == stickyLauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // Area damage printed with F0, so decimals are dropped.
                    return (stickyLauncherInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString(@"F0"));
                }
            case StatFields.Text_Stats2:
                {
                    if (null == stickyProjInstance || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // Area damage 30 at frequency 2 shows "15/" plus the localized Tooltip_s text.
                    return ((stickyProjInstance.m_AreaOfEffectEnergyDamage / stickyProjInstance.m_AreaOfEffectFrequency).ToString(@"G4") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null));
                }
            case StatFields.Text_Stats3:
                {
                    if (null == stickyProjInstance || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // Lifetime with at most four significant digits, followed directly by the
                    // Tooltip_s text.
                    return (stickyProjInstance.m_Lifetime.ToString(@"G4") + LocalizationManager.Translate(@"Tooltip_s", null));
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
