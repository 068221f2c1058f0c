/*
 * Builds the text for the stat slots of a launcher loadout's tooltip. The numbers come from the
 * fired projectile prefab, the EnergyPool on it, its sticky spawn and any projectiles nested under
 * it. Every source is resolved first, then a switch picks and formats one value per slot. A
 * placeholder loadout or a missing source yields "---", and slots not handled here fall through to
 * the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ArborWall : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        // A null loadout yields null rather than the "---" placeholder text.
        if (null == LoadoutInstance)
        {
            return null;
        }

        // This is a direct cast, so the loadout must be a LoadoutLauncher; any other Loadout
        // subtype throws here instead of becoming null.
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projInstance = (null != launcherInstance ? launcherInstance.m_ProjectilePrefab : null);
        EnergyPool energyPoolInstance = (null != projInstance ? projInstance.GetComponent<EnergyPool>() : null);

        Projectile stickyProjInstance = (null != projInstance ? projInstance.m_SpawnStickyProjectile : null);
        Projectile stickyHealthProj = null;
        Projectile stickyDOTProj = null;
        StatusEffectEnergyDeltaAdjust stickyStatusEffect = null;

        // Check for other projectiles
        Projectile[] allProjectiles = null;
        if (null != projInstance)
        {
            // Passing true includes inactive children, and the result also holds the prefab's own
            // Projectile, so the root is tested by the loop too.
            allProjectiles = projInstance.GetComponentsInChildren<Projectile>(true);
        }
        if (null != allProjectiles)
        {
            // There is no break, so when several projectiles pass the same test the last one in
            // the hierarchy wins. A projectile with status effects is taken as the
            // damage-over-time source even if its area damage is also negative, because that test
            // comes first.
            for (int ii = 0; ii < allProjectiles.Length; ii++)
            {
                if (0 < allProjectiles[ii].m_TargetStatusEffects.Length)
                {
                    // Only the first status effect is read, and the as cast leaves
                    // stickyStatusEffect null when it is not a StatusEffectEnergyDeltaAdjust,
                    // which Stats5 then shows as "---".
                    stickyDOTProj = allProjectiles[ii];
                    // Assuming its only one and only the end one uses that effect
                    stickyStatusEffect = stickyDOTProj.m_TargetStatusEffects[0] as StatusEffectEnergyDeltaAdjust;
                }
                else if (0 > allProjectiles[ii].m_AreaOfEffectEnergyDamage)
                {
                    // A negative area damage marks the healing projectile; Stats4 flips its sign
                    // for display.
                    stickyHealthProj = allProjectiles[ii];
                }
            }
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == energyPoolInstance)
                    {
                        return "---";
                    }
                    // G4 keeps at most four significant digits, so a maximum of 250.75 shows as
                    // "250.8".
                    return (energyPoolInstance.m_Max.ToString(@"G4"));
                }
            case StatFields.Text_Stats2:
                {
                    // A zero frequency is rejected here because it is the divisor below.
                    if (LoadoutInstance.m_IsPlaceholder || null == projInstance || 0 == projInstance.m_AreaOfEffectFrequency)
                    {
                        return "---";
                    }
                    // Area damage divided by frequency, e.g. 30 and 2 give "15/" plus the
                    // localized Tooltip_s text; this slot uses default ToString with no format.
                    return ((projInstance.m_AreaOfEffectEnergyDamage / projInstance.m_AreaOfEffectFrequency).ToString() + @"/" + LocalizationManager.Translate(@"Tooltip_s", null));
                }
            case StatFields.Text_Stats3:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == stickyProjInstance || 0 == stickyProjInstance.m_AreaOfEffectFrequency)
                    {
                        return "---";
                    }
                    // Shows the sticky projectile's rate and lifetime together: damage 12,
                    // frequency 2 and lifetime 5 give "(6/…) / 5…", with the Tooltip_s text in
                    // place of each ….
                    return (@"("
                        + (stickyProjInstance.m_AreaOfEffectEnergyDamage / stickyProjInstance.m_AreaOfEffectFrequency).ToString(@"G4") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null)
                        + @") / " + stickyProjInstance.m_Lifetime.ToString(@"G4") + LocalizationManager.Translate(@"Tooltip_s", null)
                        );
                }
            case StatFields.Text_Stats4:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == stickyHealthProj || 0 == stickyHealthProj.m_AreaOfEffectFrequency)
                    {
                        return "---";
                    }
                    // Multiplying by -1 turns the negative healing value positive, so -10 at
                    // frequency 2 gives "5/" plus the unit text.
                    return ((stickyHealthProj.m_AreaOfEffectEnergyDamage * -1 / stickyHealthProj.m_AreaOfEffectFrequency).ToString(@"G4") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null));
                }
            case StatFields.Text_Stats5:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == stickyStatusEffect)
                    {
                        return "---";
                    }
                    // Scales a fraction to a percentage, so 0.25 shows as "25%".
                    return ((stickyStatusEffect.m_DeltaAdjust * 100).ToString(@"G4") + @"%");
                }
                default:
                {
                    break;
                }
        }
        // Any field not matched above is formatted by the base class.
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
