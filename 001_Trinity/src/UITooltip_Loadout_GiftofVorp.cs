/*
 * Shows one tooltip stat, the projectile's energy damage with its sign flipped, and passes every
 * other field to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_GiftofVorp : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        Projectile proj = (null != launcher) ? launcher.m_ProjectilePrefab : null;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || (null == proj))
                {
                    return "---";
                }
                // Negating flips the sign for display: -30 becomes "30" and 30 becomes "-30".
                return (-proj.m_EnergyDamage).ToString("F0");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
