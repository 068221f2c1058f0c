/*
 * Reads area damage and radius from the first child launcher's projectile and the firing delay
 * from that launcher itself. A loadout with no child launcher shows the dash for all three; other
 * fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_OrbitalNuke : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Includes inactive children; the loadout's own object is searched too, so the loadout is
        // used if it is itself a LoadoutLauncher.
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
                return proj.m_AreaOfEffectEnergyDamage.ToString("F0");
            case StatFields.Text_Stats2:
                if ((null == proj) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return proj.m_AreaOfEffectRadius.ToString("F0");
            case StatFields.Text_Stats3:
                if ((null == launcher) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // The delay only needs the launcher, so it still shows when the launcher has no
                // projectile prefab.
                return launcher.m_DelayOnFire.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
