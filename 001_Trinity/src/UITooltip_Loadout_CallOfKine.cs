/*
 * Follows a chain of prefabs under a multi-loadout to fill four tooltip slots. The first
 * LoadoutLauncher found in it fires a projectile whose EnergyPool and Hardpoints are read. The
 * first hardpoint loadout is a launcher whose projectile holds a further launcher, and that
 * launcher's projectile spawns a sticky projectile. The stats come from that innermost launcher's
 * projectile, the sticky projectile, the pool and the first projectile. Each link is looked up
 * once before the switch, and a null link leaves every link after it null.
 */
using UnityEngine;

public class UITooltip_Loadout_CallOfKine : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        // This is a direct cast, so the loadout must be a LoadoutMulti.
        LoadoutMulti multiInstance = (LoadoutMulti)LoadoutInstance;
        LoadoutLauncher launcherInstance = Utilities.GetComponentInChildren<LoadoutLauncher>(multiInstance.gameObject, true);
        LoadoutLauncher stickyLauncherInstance = null;
        Projectile projInstance = null;
        Projectile stickyProjInstance = null;
        EnergyPool contentEnergyPool = null;
        Hardpoints contentHardpoints = null;
        LoadoutLauncher contentLauncher = null;

        if (null != launcherInstance)
        {
            projInstance = launcherInstance.m_ProjectilePrefab;
            if (null != projInstance)
            {
                contentEnergyPool = projInstance.GetComponent<EnergyPool>();
                contentHardpoints = projInstance.GetComponent<Hardpoints>();
                if (null != contentHardpoints)
                {
                    // Only the first entry of m_LoadoutPrefabs is used, and it is cast directly,
                    // so it must be a LoadoutLauncher.
                    contentLauncher = (LoadoutLauncher)contentHardpoints.m_LoadoutPrefabs[0];
                }
                if (null != contentLauncher)
                {
                    stickyLauncherInstance = Utilities.GetComponentInChildren<LoadoutLauncher>(contentLauncher.m_ProjectilePrefab.gameObject, true);
                    if (null != stickyLauncherInstance && null != stickyLauncherInstance.m_ProjectilePrefab)
                    {
                        stickyProjInstance = stickyLauncherInstance.m_ProjectilePrefab.m_SpawnStickyProjectile;
                    }
                }
            }
        }

        // This check runs after the lookups and before the switch, so a placeholder shows "---" in
        // every field, including those the base class would fill.
        if (multiInstance.m_IsPlaceholder)
        {
            return "---";
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (null == stickyLauncherInstance || null == stickyLauncherInstance.m_ProjectilePrefab)
                    {
                        return "---";
                    }
                    // Area damage of the innermost launcher's projectile, with F0 dropping
                    // decimals.
                    return (stickyLauncherInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString(@"F0"));
                }
            case StatFields.Text_Stats2:
                {
                    if (null == stickyProjInstance)
                    {
                        return "---";
                    }
                    // Damage divided by frequency, e.g. 30 and 2 give "15/" plus the localized
                    // Tooltip_s text.
                    return ((stickyProjInstance.m_AreaOfEffectEnergyDamage / stickyProjInstance.m_AreaOfEffectFrequency).ToString(@"G4") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null));
                }
            case StatFields.Text_Stats3:
                {
                    if (null == contentEnergyPool)
                    {
                        return "---";
                    }
                    // Shows the pool's current value, not its maximum.
                    return (contentEnergyPool.m_Current.ToString(@"F0"));
                }
            case StatFields.Text_Stats4:
                {
                    if (null == projInstance)
                    {
                        return "---";
                    }
                    return (projInstance.m_Lifetime.ToString(@"G4") + LocalizationManager.Translate(@"Tooltip_s", null));
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
