/*
 * Shows a launcher's damage per cooldown, the damage rate and lifetime of the sticky projectile
 * its projectile spawns, and the projectile's chance to apply status effects. Placeholders and
 * missing prefabs show "---", and other slots go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_NaturesBreath : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projInstance = (null != launcherInstance ? launcherInstance.m_ProjectilePrefab : null);
        // Null when there is no projectile or no sticky spawn; only Stats2 uses it.
        Projectile stickyProjInstance = (null != projInstance ? projInstance.m_SpawnStickyProjectile : null);

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == projInstance)
                    {
                        return "---";
                    }
                    // For example, 30 damage with a cooldown of 2 shows "15/" plus the localized
                    // Tooltip_s text.
                    return ((projInstance.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString(@"G4") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null));
                }
            case StatFields.Text_Stats2:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == stickyProjInstance)
                    {
                        return "---";
                    }
                    // Combines rate and lifetime: area damage 12 at frequency 2 with lifetime 5
                    // shows "(6/…) / 5…", each … being the Tooltip_s text.
                    return (@"("
                        + (stickyProjInstance.m_AreaOfEffectEnergyDamage / stickyProjInstance.m_AreaOfEffectFrequency).ToString(@"G4") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null)
                        + @") / " + stickyProjInstance.m_Lifetime.ToString(@"G4") + LocalizationManager.Translate(@"Tooltip_s", null)
                        );
                }
            case StatFields.Text_Stats3:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == projInstance)
                    {
                        return "---";
                    }
                    // The chance is a fraction scaled to a percentage, so 0.5 shows as "50%"; this
                    // slot uses default ToString without G4.
                    return ((projInstance.m_ChanceToApplyStatusEffects * 100).ToString() + @"%");
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
