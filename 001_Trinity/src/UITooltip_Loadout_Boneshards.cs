/*
 * Reads a multi-loadout whose children hold launchers. The first child carrying a LoadoutLauncher
 * supplies the projectile damage for Stats1, and the number of children is shown in Stats2.
 */
using UnityEngine;

public class UITooltip_Loadout_Boneshards : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        // This is a direct cast, so the loadout must be a LoadoutMulti.
        LoadoutMulti multiLoadout = (LoadoutMulti)LoadoutInstance;
        Projectile projectileInstance = null;
        LoadoutLauncher launcherInstance = null;

        // Check for launcher child
        if (0 >= multiLoadout.transform.childCount)
        {
            // With no children every field returns "---", including those the base class would
            // otherwise fill.
            return "---";
        }
        foreach (Transform child in multiLoadout.transform)
        {
            // The guard keeps the first launcher found; later children are still visited but
            // ignored.
            if (null == launcherInstance)
            {
                launcherInstance = child.GetComponent<LoadoutLauncher>();
                if (null != launcherInstance)
                {
                    projectileInstance = launcherInstance.m_ProjectilePrefab;
                }
            }
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == projectileInstance)
                    {
                        return "---";
                    }
                    return (projectileInstance.m_EnergyDamage.ToString(@"F0"));
                }
            case StatFields.Text_Stats2:
                {
                    if (LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // Counts every child transform, whether or not it carries a launcher, so three
                    // children show "3".
                    return (multiLoadout.transform.childCount.ToString(@"F0"));
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
