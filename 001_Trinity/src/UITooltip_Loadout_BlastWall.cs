/*
 * Shows the wall's energy pool capacity and projectile lifetime, both read from the launcher's
 * projectile prefab. The prefab and its EnergyPool are looked up once before the switch, so each
 * case only checks for null; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BlastWall : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        Projectile proj = (null != launcher) ? launcher.m_ProjectilePrefab : null;
        // Stays null when there is no prefab or the prefab lacks an EnergyPool, which turns Stats1
        // into the dash.
        EnergyPool pool = (null != proj) ? proj.GetComponent<EnergyPool>() : null;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || (null == pool))
                {
                    return "---";
                }
                return pool.m_Max.ToString("F0");
            case StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || (null == proj))
                {
                    return "---";
                }
                return proj.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
