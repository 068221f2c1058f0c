/*
 * Shows a launcher's damage per cooldown plus the area radius and area damage of the sticky
 * projectile its projectile spawns. Placeholders and missing prefabs show "---", and other slots
 * go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_GasBreath : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projInstance = (null != launcherInstance ? launcherInstance.m_ProjectilePrefab : null);
        // Null when there is no projectile or it spawns no sticky projectile; Stats2 and Stats3
        // both depend on it.
        Projectile stickyProjInstance = (null != projInstance ? projInstance.m_SpawnStickyProjectile : null);

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == projInstance)
                    {
                        return "---";
                    }
                    // For example, 40 damage with a cooldown of 4 shows "10/" followed by the
                    // localized Tooltip_s text.
                    return ((projInstance.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString(@"G4") + @"/" + LocalizationManager.Translate(@"Tooltip_s", null));
                }
            case StatFields.Text_Stats2:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == stickyProjInstance)
                    {
                        return "---";
                    }
                    // G4 keeps at most four significant digits, so 3.14159 shows as "3.142".
                    return (stickyProjInstance.m_AreaOfEffectRadius.ToString(@"G4"));
                }
            case StatFields.Text_Stats3:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == stickyProjInstance)
                    {
                        return "---";
                    }
                    // Shown as the stored area damage, without dividing by frequency into a rate.
                    return (stickyProjInstance.m_AreaOfEffectEnergyDamage.ToString(@"G4"));
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
