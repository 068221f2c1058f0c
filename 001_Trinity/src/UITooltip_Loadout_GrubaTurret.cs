/*
 * Walks a two-level chain of launchers to fill four tooltip stats. The first and second
 * LoadoutLauncher under the loadout each fire a projectile prefab whose first Hardpoints child
 * holds a further launcher. The first chain supplies a fire rate and the energy pool capacity, the
 * second supplies damage and a fire rate. Every lookup is null-propagated, so a missing link turns
 * only the stats that depend on it into the dash text.
 */
using UnityEngine;

public class UITooltip_Loadout_GrubaTurret : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Includes inactive children, and Unity searches the loadout's own object too, so if the
        // loadout is itself a LoadoutLauncher it is found first.
        LoadoutLauncher[] loadouts = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher launcher = (loadouts.Length > 0) ? loadouts[0] : null;
        Projectile proj = (null != launcher) ? launcher.m_ProjectilePrefab : null;
        Hardpoints[] hpArray = (null != proj) ? proj.GetComponentsInChildren<Hardpoints>(true) : null;
        Hardpoints hp = (null != hpArray) && (hpArray.Length > 0) ? hpArray[0] : null;
        LoadoutLauncher projLauncher = (null != hp) ? hp.GetPrefabLoadout(0) as LoadoutLauncher : null;
        // The energy pool is read from the first launcher's projectile, not from the inner one.
        EnergyPool pool = (null != proj) ? proj.GetComponent<EnergyPool>() : null;

        LoadoutLauncher launcher2 = (loadouts.Length > 1) ? loadouts[1] : null;
        Projectile proj2 = (null != launcher2) ? launcher2.m_ProjectilePrefab : null;
        Hardpoints[] hpArray2 = (null != proj2) ? proj2.GetComponentsInChildren<Hardpoints>(true) : null;
        Hardpoints hp2 = (null != hpArray2) && (hpArray2.Length > 0) ? hpArray2[0] : null;
        LoadoutLauncher projLauncher2 = (null != hp2) ? hp2.GetPrefabLoadout(0) as LoadoutLauncher : null;
        Projectile proj3 = (null != projLauncher2) ? projLauncher2.m_ProjectilePrefab : null;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if ((null == proj3) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return proj3.m_EnergyDamage.ToString("F0");
            case StatFields.Text_Stats2:
                if ((null == projLauncher2) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // Shots per second are the inverse of the inner cooldown: 0.25 s gives 4 with G4
                // formatting, followed by a slash and the translated suffix.
                return (1f/projLauncher2.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_Stats3:
                if ((null == projLauncher) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return (1f/projLauncher.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_Stats4:
                if ((null == pool) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return pool.m_Max.ToString("F0");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
