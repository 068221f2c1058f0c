/*
 * Formats tooltip stats for a launcher loadout. Most of them come from the sticky projectile that
 * the launcher's projectile prefab spawns: its area-of-effect frequency, lifetime and area damage.
 * The rest are the loadout cooldown and the prefab's own area radius and area energy damage.
 * Placeholders and missing prefabs give "---", and any other field is handed to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_Firey_Death : UITooltip_Loadout
{
    //--------------------------
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // The cast throws InvalidCastException if this tooltip is given a loadout that is not a
        // LoadoutLauncher.
        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                // Stats 1 to 3 also check the spawned sticky projectile, because their values are
                // read through it.
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab || 
                    null == launcher.m_ProjectilePrefab.m_SpawnStickyProjectile)
                {
                    return "---";
                }
                // "G2" keeps two significant digits: a frequency of 0.25 shows as "0.25" and 1.234
                // as "1.2".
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
                // Cooldown is read from the loadout itself, yet it is still hidden when the
                // launcher has no projectile prefab.
                return LoadoutInstance.m_Cooldown.ToString("G3") + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats5:
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab)
                {
                    return "---";
                }
                // "F0" rounds to a whole number, so a radius of 7.4 shows as "7".
                return launcher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
            case UITooltip.StatFields.Text_StatsEnergy:
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
            default: return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
    //--------------------------
}
