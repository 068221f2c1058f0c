/*
 * Formats four stats from the launcher's projectile prefab: area radius, area frequency with
 * lifetime, returned-damage share with area damage, and the maximum area target count.
 * Placeholders and missing prefabs show the dash; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Shadow_Circuit : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
            case StatFields.Text_Stats2:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // Builds one combined string: a frequency of 2 and a lifetime of 6 give "x2.0s for
                // 6" followed by the translated suffix. The "s for " text is fixed and not
                // translated.
                return "x" + launcher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + "s for " + launcher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_Stats3:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // A return fraction of 0.25 and area damage of 40 read as "25%/40".
                return (launcher.m_ProjectilePrefab.m_PercentDmgReturned*100f).ToString("F0") + "%/" + launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
            case StatFields.Text_Stats5:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // D formats an integer with no decimals, so this field has to be an integral type.
                return launcher.m_ProjectilePrefab.m_AreaOfEffectMaxTargets.ToString("D");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
