/*
 * Builds tooltip stats for a launcher whose projectile prefab itself carries Hardpoints with a
 * second, inner launcher. Some stats come from the outer launcher and its prefab, others from the
 * inner launcher and the projectile it fires. The inner launcher is resolved first, and if it
 * cannot be found every field, including ones the base tooltip would handle, shows the dash text.
 * A null loadout still returns null.
 */
using UnityEngine;

public class UITooltip_Loadout_CLaW : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        LoadoutLauncher projLauncher = null;
        if (null != launcher.m_ProjectilePrefab)
        {
            Hardpoints hp = launcher.m_ProjectilePrefab.GetComponent<Hardpoints>();
            if (null != hp)
            {
                // Slot 0 of the prefab's Hardpoints is taken as the inner launcher; the cast
                // throws if that slot holds a loadout that is not a launcher.
                projLauncher = (LoadoutLauncher)hp.GetPrefabLoadout(0);
            }
        }

        if (null == projLauncher)
        {
            return "---";
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if ((null == projLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // Damage per second is damage times shots per second: 40 damage with a 0.5 s
                // cooldown gives 40 * 2 = 80. A cooldown of zero or less leaves it at 0 instead of
                // dividing.
                float totalDPS = 0f;
                if (projLauncher.m_Cooldown > 0f)
                {
                    totalDPS = projLauncher.m_ProjectilePrefab.m_EnergyDamage * (1f/projLauncher.m_Cooldown);
                }
                return totalDPS.ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_Stats2:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_Stats3:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder || (null == projLauncher.m_ProjectilePrefab.collider))
                {
                    return "---";
                }
                // The inner projectile's box collider x size is shown as a whole number; Stats5
                // reads the y size of the same collider with one decimal.
                BoxCollider col = (BoxCollider)projLauncher.m_ProjectilePrefab.collider;
                return col.size.x.ToString("F0");
            case StatFields.Text_Stats4:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // The outer launcher's charge count, formatted with no decimals.
                return launcher.m_MaxCharges.ToString("F0");
            case StatFields.Text_Stats5:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder || (null == projLauncher.m_ProjectilePrefab.collider))
                {
                    return "---";
                }
                BoxCollider col2 = (BoxCollider)projLauncher.m_ProjectilePrefab.collider;
                return col2.size.y.ToString("F1");
            case StatFields.Text_Stats6:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder || (null == projLauncher.m_ProjectilePrefab.collider) || (null == projLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile))
                {
                    return "---";
                }
                // The sticky projectile spawned by the inner projectile supplies the total damage
                // over time, shown whole with a slash and the translated suffix.
                return projLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile.CalculateDoTTotalDamage().ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s", null);
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
