/*
 * Shows the damage of the first child launcher's projectile and the loadout's shots per second;
 * other fields fall through to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Minigun : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher[] loadouts = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher launcher = (loadouts.Length > 0) ? loadouts[0] : null;
        Projectile proj = (null != launcher) ? launcher.m_ProjectilePrefab : null;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if ((null == proj) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return proj.m_EnergyDamage.ToString("F0");
            case StatFields.Text_Stats2:
                // Cooldowns at or below float.Epsilon show the dash, which keeps the division
                // below from producing infinity for a zero cooldown.
                if ((LoadoutInstance.m_Cooldown <= float.Epsilon) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // A 0.08 s cooldown gives 12.5 shots.
                return (1f/LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s", null);
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
