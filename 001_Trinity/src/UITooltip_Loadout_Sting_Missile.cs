/*
 * Formats a launcher's projectile direct damage, area damage, speed and area radius into stats 1,
 * 2, 3 and 5. Stat 4 and any other field fall through to the base class, and a placeholder or
 * missing prefab gives "---".
 */
using UnityEngine;

public class UITooltip_Loadout_Sting_Missile : UITooltip_Loadout
{
    //--------------------------
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        
        // The cast throws InvalidCastException if the loadout is not a LoadoutLauncher.
        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // "F0" rounds to a whole number: an area damage of 12.4 shows "12".
                return launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats3:
                if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_Speed.ToString("F0");
            // Stat 4 has no case here, so it is formatted by the base class.
            case UITooltip.StatFields.Text_Stats5:
                if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
            default: return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
    //--------------------------
}
