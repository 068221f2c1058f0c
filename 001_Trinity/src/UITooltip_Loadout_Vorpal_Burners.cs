/*
 * Shows stats for a launcher whose projectile prefab spawns a sticky projectile. Stats 1 to 3 read
 * that sticky projectile's area frequency, lifetime and area damage. Stats 4 and 5 read the
 * prefab's own lifetime and direct energy damage. Placeholders and missing prefabs give "---", and
 * other fields go to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_Vorpal_Burners : UITooltip_Loadout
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
                // Stats 1 to 3 also require the sticky projectile, since they read through it;
                // stats 4 and 5 need only the prefab.
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab ||
                    null == launcher.m_ProjectilePrefab.m_SpawnStickyProjectile)
                {
                    return "---";
                }
                // "G2" keeps two significant digits: a frequency of 0.125 shows "0.13" or "0.12"
                // depending on rounding, and 2 shows "2".
                return launcher.m_ProjectilePrefab.m_SpawnStickyProjectile.m_AreaOfEffectFrequency.ToString("G2") + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab ||
                    null == launcher.m_ProjectilePrefab.m_SpawnStickyProjectile)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_SpawnStickyProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab ||
                    null == launcher.m_ProjectilePrefab.m_SpawnStickyProjectile)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_SpawnStickyProjectile.m_AreaOfEffectEnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats4:
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab)
                {
                    return "---";
                }
                // This is the launched prefab's lifetime, separate from the sticky projectile's
                // lifetime in stat 2.
                return launcher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats5:
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab)
                {
                    return "---";
                }
                // "F0" rounds to a whole number: a damage of 8.2 shows "8".
                return launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
            default: return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
    //--------------------------
}
