/*
 * Shows a launcher loadout's projectile energy damage per second of cooldown as the first stat.
 * Other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ShockBreath : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // The cast throws InvalidCastException for any loadout that is not a LoadoutLauncher.
        LoadoutLauncher itemInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != itemInstance) ? (Projectile)itemInstance.m_ProjectilePrefab : null;


        // ----
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                // energy damage / cooldown
                if ((LoadoutInstance.m_IsPlaceholder) || (null == projectile))
                {
                    return "---";
                }
                else
                {
                    // For example, 15 damage with a cooldown of 0.5 gives "30", then "/" and the
                    // translated unit.
                    return (projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
                }
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }



}
