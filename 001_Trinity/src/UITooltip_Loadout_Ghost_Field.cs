/*
 * Gathers up to three status effects before formatting. The launcher projectile's first two target
 * effects are read as an energy-delta adjust and then a movement adjust. The first direct child of
 * that projectile carrying a Projectile component supplies its first target effect as a second
 * movement adjust. Each stat shows one of these values, or the projectile lifetime, as a percent
 * or time. A placeholder or a source that was not found gives "---", and other fields go to the
 * base class.
 */
using UnityEngine;

public class UITooltip_Loadout_Ghost_Field : UITooltip_Loadout
{
    //--------------------------
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        // This is read before any placeholder check; a null prefab leaves every derived value
        // null, so stats 1 to 5 all show "---".
        Projectile GhostFieldProjectile = launcher.m_ProjectilePrefab;
        Projectile SlayStatusEffectProjectile = null;

        StatusEffectMovementAdjust SlayMovement = null;
        StatusEffectMovementAdjust GhostFieldMovement = null;
        StatusEffectEnergyDeltaAdjust GhostFieldEnergy = null;

        if (null != GhostFieldProjectile)
        {
            if (null != GhostFieldProjectile.m_TargetStatusEffects && GhostFieldProjectile.m_TargetStatusEffects.Length > 0)
            {
                // This expects an energy adjust first and a movement adjust second; the movement
                // adjust is read only when a second target effect exists.
                GhostFieldEnergy = (StatusEffectEnergyDeltaAdjust)GhostFieldProjectile.m_TargetStatusEffects[0];
                if (GhostFieldProjectile.m_TargetStatusEffects.Length > 1)
                {
                    GhostFieldMovement = (StatusEffectMovementAdjust)GhostFieldProjectile.m_TargetStatusEffects[1];
                }
            }
            
            // Only direct children are visited; children without a Projectile component are
            // skipped, and the break stops at the first child that has one.
            foreach (Transform child in GhostFieldProjectile.transform)
            {
                if (null == SlayStatusEffectProjectile)
                {
                    SlayStatusEffectProjectile = child.GetComponent<Projectile>();
                    if (null != SlayStatusEffectProjectile)
                    {
                        if (null != SlayStatusEffectProjectile.m_TargetStatusEffects && SlayStatusEffectProjectile.m_TargetStatusEffects.Length > 0)
                        {
                            // The cast throws if that first effect is not a movement adjust; a
                            // child projectile with no target effects leaves SlayMovement null.
                            SlayMovement = (StatusEffectMovementAdjust)SlayStatusEffectProjectile.m_TargetStatusEffects[0];
                        }
                        break;
                    }
                }
            }
        }

        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == GhostFieldEnergy)
                {
                    return "---";
                }
                // The value is negated so a drain reads as a positive percent: an m_DeltaAdjust of
                // -0.5 shows "50%".
                return (GhostFieldEnergy.m_DeltaAdjust * -100f).ToString("F0") + "%";
            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == SlayMovement)
                {
                    return "---";
                }
                return (SlayMovement.m_TopSpeedAdjust * -100f).ToString("F0") + "%";
            case UITooltip.StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder || null == GhostFieldMovement)
                {
                    return "---";
                }
                // Unlike the speed stat, this one is not negated: an m_RotateAdjust of -0.4 shows
                // "-40%" and 0.2 shows "20%".
                return (GhostFieldMovement.m_RotateAdjust * 100f).ToString("F0") + "%";
            case UITooltip.StatFields.Text_Stats4:
                if (LoadoutInstance.m_IsPlaceholder || null == SlayMovement)
                {
                    return "---";
                }
                // Both stat 2 and this stat read the child projectile's effect, so both show "---"
                // together when no such child exists.
                return SlayMovement.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats5:
                if (LoadoutInstance.m_IsPlaceholder || null == GhostFieldProjectile)
                {
                    return "---";
                }
                return GhostFieldProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            default: return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
    //--------------------------
}
