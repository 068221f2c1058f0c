/*
 * Shows a launcher's damage per cooldown. From the sticky projectile its projectile spawns, it
 * also shows the energy-delta effect's adjustment, that effect's duration and the chance that
 * effects apply.
 */
using UnityEngine;

public class UITooltip_Loadout_TorrentBreath : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projectileInstance = (null != launcherInstance ? launcherInstance.m_ProjectilePrefab : null);
        Projectile stickyProjectileInstance = (null != projectileInstance ? projectileInstance.m_SpawnStickyProjectile : null);
        // The first target status effect of the sticky projectile is taken with a direct cast. So
        // whenever a sticky projectile exists, its effect list must be non-empty and start with a
        // StatusEffectEnergyDeltaAdjust.
        StatusEffectEnergyDeltaAdjust statusEffectInstance = (null != stickyProjectileInstance ? (StatusEffectEnergyDeltaAdjust)stickyProjectileInstance.m_TargetStatusEffects[0] : null);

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
                    if (LoadoutInstance.m_IsPlaceholder || null == statusEffectInstance)
                    {
                        return "---";
                    }
                    // The adjustment is a fraction scaled to a percentage, so 0.25 shows as "25%".
                    return ((statusEffectInstance.m_DeltaAdjust * 100).ToString(@"G4") + @"%");
                }
            case StatFields.Text_Stats3:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == statusEffectInstance)
                    {
                        return "---";
                    }
                    // The duration is printed with G4, then "/" and the Tooltip_s text, so 3 shows
                    // as "3/…".
                    return (statusEffectInstance.m_Duration.ToString(@"G4") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null));
                }
            case StatFields.Text_Stats4:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == stickyProjectileInstance)
                    {
                        return "---";
                    }
                    // Read from the sticky projectile rather than the first one, and scaled to a
                    // percentage: 0.5 shows as "50%".
                    return ((stickyProjectileInstance.m_ChanceToApplyStatusEffects * 100).ToString(@"G4") + @"%");
                }
                default:
                {
                    break;
                }
        }

        // Slots not matched above use the base tooltip.
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
