/*
 * Collects three sources from the children of a LoadoutMulti. The first LoadoutLauncher supplies
 * its projectile prefab as the area projectile. The loadout that GetPrefabLoadout(0) returns from
 * that prefab's Hardpoints component supplies the base projectile. The first LoadoutStatusEffect's
 * first originator effect is read as a movement adjust. Stats 1 and 5 read the area projectile,
 * stats 2 to 4 the base projectile and stat 6 the effect duration; a placeholder or missing source
 * gives "---", and other fields go to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_Omen_Sphere : UITooltip_Loadout
{
    //--------------------------
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // The cast throws InvalidCastException when the loadout is not a LoadoutMulti.
        LoadoutMulti parentLoadout = (LoadoutMulti)LoadoutInstance;
        Projectile stingAoeProjectile = null;
        Projectile stingBaseProjectile = null;
        StatusEffectMovementAdjust stingStatusEffectMovement = null;

        LoadoutLauncher launcher = null;
        LoadoutStatusEffect loadoutStatusEffect = null;
        
        // With no children every field shows "---", including those the base class would handle.
        if (parentLoadout.transform.childCount <= 0)
        {
            return "---";
        }
        foreach (Transform child in parentLoadout.transform)
        {
            if (null == launcher)
            {
                launcher = child.GetComponent<LoadoutLauncher>();
                if (null != launcher)
                {
                    stingAoeProjectile = launcher.m_ProjectilePrefab;
                    // The base projectile is only reachable through this nested lookup, so a
                    // prefab without Hardpoints leaves stats 2 to 4 at "---".
                    Hardpoints aoeProjectileHardpointsInstance = stingAoeProjectile.GetComponent<Hardpoints>();
                    if (null != aoeProjectileHardpointsInstance)
                    {
                        // The cast throws if the returned loadout is not a LoadoutLauncher; a null
                        // return passes the cast and leaves the base projectile null.
                        LoadoutLauncher stingLauncher = (LoadoutLauncher)aoeProjectileHardpointsInstance.GetPrefabLoadout(0);
                        if (null != stingLauncher)
                        {
                            stingBaseProjectile = stingLauncher.m_ProjectilePrefab;
                        }
                    }
                }
            }
            
            if (null == stingStatusEffectMovement)
            {
                loadoutStatusEffect = child.GetComponent<LoadoutStatusEffect>();
                if (null != loadoutStatusEffect && null != loadoutStatusEffect.m_StatusEffectsOriginator &&
                    loadoutStatusEffect.m_StatusEffectsOriginator.Length > 0)
                {
                    // The cast throws if the first originator effect is a different status effect
                    // type.
                    stingStatusEffectMovement = (StatusEffectMovementAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0];
                }
            }
        }

        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == stingAoeProjectile)
                {
                    return "---";
                }
                return stingAoeProjectile.m_AreaOfEffectEnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == stingBaseProjectile)
                {
                    return "---";
                }
                return stingBaseProjectile.m_AreaOfEffectRadius.ToString("F0");
            case UITooltip.StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder || null == stingBaseProjectile)
                {
                    return "---";
                }
                return stingBaseProjectile.m_AreaOfEffectEnergyDamage.ToString("F0");
			case UITooltip.StatFields.Text_Stats4:
				if (LoadoutInstance.m_IsPlaceholder || null == stingBaseProjectile)
				{
					return "---";
				}
				// "G4" keeps up to four significant digits: a frequency of 0.5 shows "0.5" and
				// 1.23456 shows "1.235".
				return stingBaseProjectile.m_AreaOfEffectFrequency.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			case UITooltip.StatFields.Text_Stats5:
                if (LoadoutInstance.m_IsPlaceholder || null == stingAoeProjectile)
                {
                    return "---";
                }
                return stingAoeProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats6:
                if (LoadoutInstance.m_IsPlaceholder || null == stingStatusEffectMovement)
                {
                    return "---";
                }
                // Only this stat depends on the status-effect child, so a loadout without one
                // still shows stats 1 to 5.
                return stingStatusEffectMovement.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            default: return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
    //--------------------------
}
