/*
 * Builds tooltip stat text for a loadout that must be a LoadoutMulti, whose parts sit on its child
 * objects. One pass over the children finds the first LoadoutLauncher, which supplies its
 * projectile prefab. The same pass finds the first LoadoutStatusEffect with at least one
 * originator effect, whose first effect is read as a movement adjust. The switch formats damage,
 * slow percent and lifetime from these two finds, and passes other fields to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_Bindu_Bolts : UITooltip_Loadout
{
    //--------------------------
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // The cast throws InvalidCastException when the loadout is not a LoadoutMulti, so this
        // tooltip only works on multi loadouts.
        LoadoutMulti parentLoadout = (LoadoutMulti)LoadoutInstance;
        Projectile FirebombProjectile = null;
        StatusEffectMovementAdjust FirebombDebuffStatusEffect = null;

        LoadoutLauncher launcher = null;
        LoadoutStatusEffect loadoutStatusEffect = null;
        
        // With no children nothing can be found, so every field shows "---", including the ones
        // the base class would otherwise format.
        if (parentLoadout.transform.childCount <= 0)
        {
            return "---";
        }
        foreach (Transform child in parentLoadout.transform)
        {
            // Once a launcher is found, later children are no longer checked for one, so only the
            // first launcher child is used.
            if (null == launcher)
            {
                launcher = child.GetComponent<LoadoutLauncher>();
                if (null != launcher)
                {
                    FirebombProjectile = launcher.m_ProjectilePrefab;
                }
            }
            
            if (null == FirebombDebuffStatusEffect)
            {
                loadoutStatusEffect = child.GetComponent<LoadoutStatusEffect>();
                if (null != loadoutStatusEffect && null != loadoutStatusEffect.m_StatusEffectsOriginator &&
                    loadoutStatusEffect.m_StatusEffectsOriginator.Length > 0)
                {
                    // This cast throws if the first originator effect is a different status effect
                    // type.
                    FirebombDebuffStatusEffect = (StatusEffectMovementAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0];
                }
            }
        }

        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == FirebombProjectile)
                {
                    return "---";
                }
                return FirebombProjectile.m_EnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == FirebombDebuffStatusEffect)
                {
                    return "---";
                }
                // The value is negated so a slowdown reads as a positive percent: an
                // m_TopSpeedAdjust of -0.3 gives 30 and shows "30%".
                return (FirebombDebuffStatusEffect.m_TopSpeedAdjust * -100f).ToString("F0") + "%";
            case UITooltip.StatFields.Text_Stats5:
                if (LoadoutInstance.m_IsPlaceholder || null == FirebombProjectile)
                {
                    return "---";
                }
                return FirebombProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            default: return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
