/*
 * Turns the launcher's projectile prefab into three tooltip numbers: direct energy damage, area
 * damage and area radius, each rounded to a whole number. Placeholders and launchers without a
 * prefab show the dash text, a null loadout gives null, and other fields fall back to the base
 * tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BFG : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Casting throws unless the loadout is a LoadoutLauncher.
        LoadoutLauncher loadout = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if ((null == loadout.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return loadout.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
            case StatFields.Text_Stats2:
                if ((null == loadout.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // F0 rounds to a whole number, so an area damage of 149.7 displays as 150.
                return loadout.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
            case StatFields.Text_Stats3:
                if ((null == loadout.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return loadout.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
