/*
 * Reads a LoadoutMulti whose children are sorted by type. A child with a LoadoutLauncher supplies
 * the projectile, and any other child is queried for a LoadoutWarpDrive. Stat 1 is the warp
 * drive's maximum distance, stats 2 to 4 come from the multi loadout itself, and stat 5 is the
 * projectile lifetime. Placeholders and missing parts show "---", and other fields go to the base
 * class.
 */
using UnityEngine;

public class UITooltip_Loadout_Space_Fold : UITooltip_Loadout
{
    //--------------------------
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // The cast throws InvalidCastException when the loadout is not a LoadoutMulti.
        LoadoutMulti parentLoadout = (LoadoutMulti)LoadoutInstance;
        LoadoutLauncher spaceFoldProjectileLoadout = null;
        LoadoutWarpDrive spaceFoldWarpLoadout = null;
        Projectile spaceFoldProjectile = null;
        
        if (parentLoadout.transform.childCount <= 0)
        {
            return "---";
        }
        // Later children overwrite earlier ones, so the last launcher child and the last
        // non-launcher child decide the result. A final non-launcher child without a
        // LoadoutWarpDrive sets the warp drive back to null.
        foreach (Transform child in parentLoadout.transform)
        {
            if (null != child.GetComponent<LoadoutLauncher>())
            {
                spaceFoldProjectileLoadout = child.GetComponent<LoadoutLauncher>();
            }
            else
            {
                spaceFoldWarpLoadout = child.GetComponent<LoadoutWarpDrive>();
            }
        }

        if (null != spaceFoldProjectileLoadout)
        {
            spaceFoldProjectile = spaceFoldProjectileLoadout.m_ProjectilePrefab;
        }

        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == spaceFoldWarpLoadout)
                {
                    return "---";
                }
                return spaceFoldWarpLoadout.m_MaxWarpDistance.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // The stored cost is negated: a cost of -20 shows "20", and a positive cost shows
                // with a minus sign.
                return (-1f * LoadoutInstance.m_EnergyCostPerShot).ToString("F0");
            case UITooltip.StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return LoadoutInstance.m_MaxCharges.ToString("F0");
            case UITooltip.StatFields.Text_Stats4:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // "G4" keeps up to four significant digits: a charge time of 1.25 shows "1.25".
                return LoadoutInstance.m_ChargeTime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats5:
                if (LoadoutInstance.m_IsPlaceholder || null == spaceFoldProjectile)
                {
                    return "---";
                }
                // The suffix here is the literal "s" rather than the translated suffix used by
                // stat 4.
                return spaceFoldProjectile.m_Lifetime.ToString("G4") + "s";
            default: return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
    //--------------------------
}
