/*
 * Shows a launcher's damage per cooldown and the top-speed change of the movement effect its
 * projectile applies; placeholders and missing parts show "---", and other slots go to the base
 * tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_FrostBreath : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projInstance = (null != launcherInstance ? launcherInstance.m_ProjectilePrefab : null);
        // The empty list is checked first, then only the first target status effect is read; as
        // leaves it null when that effect is not a StatusEffectMovementAdjust, which Stats2 shows
        // as "---".
        StatusEffectMovementAdjust statusEffectInstance = ((null != projInstance && 0 < projInstance.m_TargetStatusEffects.Length) ? projInstance.m_TargetStatusEffects[0] as StatusEffectMovementAdjust : null);

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == projInstance)
                    {
                        return "---";
                    }
                    // Damage divided by the loadout cooldown, e.g. 30 damage on a cooldown of 2
                    // shows "15/" plus the localized Tooltip_s text.
                    return ((projInstance.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString(@"G4") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null));
                }
            case StatFields.Text_Stats2:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == statusEffectInstance)
                    {
                        return "---";
                    }
                    // The adjustment is a fraction scaled to a percentage, so 0.25 shows as "25%".
                    return ((statusEffectInstance.m_TopSpeedAdjust * 100).ToString(@"G4") + @"%");
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
