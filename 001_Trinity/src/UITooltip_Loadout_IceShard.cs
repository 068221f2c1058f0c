/*
 * Shows the damage of a launcher's main projectile and of two kinds of projectile fired by
 * launchers nested inside it. The nested launchers are sorted by name into a shard one and a
 * bubble one.
 */
using System;
using UnityEngine;

public class UITooltip_Loadout_IceShard : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projInstance = launcherInstance.m_ProjectilePrefab;
        Projectile bubbleProjInstance = null;
        Projectile shardProjInstance = null;

        if (null != projInstance)
        {
            // Passing true includes inactive objects, so launchers on disabled children are still
            // found.
            LoadoutLauncher[] contentLaunchers = projInstance.GetComponentsInChildren<LoadoutLauncher>(true);
            foreach (LoadoutLauncher contentLauncher in contentLaunchers)
            {
                // Launchers with no projectile are skipped so they cannot replace one already
                // found.
                if (null == contentLauncher.m_ProjectilePrefab)
                {
                    continue;
                }
                // string.Contains is case-sensitive, so only a name holding "Shard" in that exact
                // casing counts as the shard launcher, and every other launcher is taken as the
                // bubble one. With no break, the last match of each kind wins.
                if (contentLauncher.name.Contains("Shard"))
                {
                    shardProjInstance = contentLauncher.m_ProjectilePrefab;
                }
                else
                {
                    bubbleProjInstance = contentLauncher.m_ProjectilePrefab;
                }
            }
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == projInstance)
                    {
                        return "---";
                    }
                    return projInstance.m_EnergyDamage.ToString(@"F0");
                }
            case StatFields.Text_Stats2:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == bubbleProjInstance)
                    {
                        return "---";
                    }
                    // The bubble slot shows area damage, while the shard slot below shows direct
                    // damage.
                    return bubbleProjInstance.m_AreaOfEffectEnergyDamage.ToString(@"F0");
                }
            case StatFields.Text_Stats3:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == shardProjInstance)
                    {
                        return "---";
                    }
                    return shardProjInstance.m_EnergyDamage.ToString(@"F0");
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
