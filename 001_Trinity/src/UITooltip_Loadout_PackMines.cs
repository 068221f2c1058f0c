/*
 * Shows mine damage, how many launchers the pack has and how long a mine lives, all taken from the
 * LoadoutLauncher components under the loadout. Damage and lifetime come from the first launcher's
 * projectile only.
 */
using UnityEngine;

public class UITooltip_Loadout_PackMines : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher[] loadouts = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        Projectile proj = (loadouts.Length > 0) ? loadouts[0].m_ProjectilePrefab : null;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || (null == proj))
                {
                    return "---";
                }
                return proj.m_EnergyDamage.ToString("F0");
            case StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // The count is the number of launchers found, inactive ones included; it needs no
                // projectile, so a loadout with none shows 0.
                return loadouts.Length.ToString("G4");
            case StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder || (null == proj))
                {
                    return "---";
                }
                return proj.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
