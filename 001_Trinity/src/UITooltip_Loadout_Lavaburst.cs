/*
 * Fills three Lavaburst tooltip stats from the launchers found under a loadout: the second
 * launcher supplies an area damage rate and a lifetime, and the first supplies its area damage.
 * Any other field is left to the base tooltip. Each stat shows "---" when its launcher is absent,
 * is a placeholder, or has no projectile prefab.
 */
using UnityEngine;

public class UITooltip_Loadout_Lavaburst : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if(null == LoadoutInstance)
        {
            return null;
        }

        // Inactive children are included, so disabled launchers still count; index 0 is treated as
        // primary and index 1 as auxiliary purely by position.
        LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>( true );
        LoadoutLauncher primaryLauncher = (launchers.Length > 0) ? launchers[0] : null;
        LoadoutLauncher auxLauncher = (launchers.Length > 1) ? launchers[1] : null;

        switch(EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    // Area damage is divided by frequency, so 12 damage with a frequency of 0.5
                    // gives 24, shown as "24/" plus the translated seconds suffix; a frequency of
                    // exactly 0 shows "---" instead of dividing.
                    return (null != auxLauncher && !auxLauncher.m_IsPlaceholder && null != auxLauncher.m_ProjectilePrefab && 0.0f != auxLauncher.m_ProjectilePrefab.m_AreaOfEffectFrequency) ? (auxLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage / auxLauncher.m_ProjectilePrefab.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s") : "---";
                }

            case StatFields.Text_Stats2:
                {
                    return (null != auxLauncher && !auxLauncher.m_IsPlaceholder && null != auxLauncher.m_ProjectilePrefab) ? auxLauncher.m_ProjectilePrefab.m_Lifetime.ToString("F0") : "---";
                }

            case StatFields.Text_Stats3:
                {
                    return (null != primaryLauncher && !primaryLauncher.m_IsPlaceholder && null != primaryLauncher.m_ProjectilePrefab) ? primaryLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0") : "---";
                }

            default:
                {
                    return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
                }
        }
    }
}
