/*
 * For a multi-loadout, finds the first child with a LoadoutLauncher and shows that launcher
 * projectile's damage and the maximum of the EnergyPool on that projectile. Placeholders and
 * missing parts show "---", and other slots fall back to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BuzzBombs : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        LoadoutMulti multiLoadout = (LoadoutMulti)LoadoutInstance;
        LoadoutLauncher launcherInstance = null;

        // Check for launcher child
        if (0 >= multiLoadout.transform.childCount)
        {
            // No children means every field, base ones included, shows "---".
            return "---";
        }
        foreach (Transform child in multiLoadout.transform)
        {
            if (null != child.GetComponent<LoadoutLauncher>())
            {
                launcherInstance = child.GetComponent<LoadoutLauncher>();
                // Stops at the first child carrying a launcher, so child order decides which
                // launcher is read.
                break;
            }
        }

        // Stays null if no child has a launcher, which makes both slots below show "---".
        Projectile projInstance = (null != launcherInstance ? launcherInstance.m_ProjectilePrefab : null);
        EnergyPool energyPoolInstance = (null != projInstance ? projInstance.GetComponent<EnergyPool>() : null);

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (LoadoutInstance.m_IsPlaceholder || null == projInstance)
                    {
                        return "---";
                    }
                    return (projInstance.m_EnergyDamage.ToString(@"G4"));
                }
            case StatFields.Text_Stats2:
                {
                    if (null == energyPoolInstance || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // F0 drops decimals from the pool maximum, so 99.6 shows as "100".
                    return (energyPoolInstance.m_Max.ToString(@"F0"));
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
