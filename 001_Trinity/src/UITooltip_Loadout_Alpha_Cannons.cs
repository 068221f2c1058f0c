/*
 * Supplies the stat strings for a loadout tooltip: three fields are read from the launcher's
 * projectile prefab, and every other field goes to the base tooltip. A null loadout yields null,
 * while a placeholder loadout or a missing prefab yields the dash text.
 */
using UnityEngine;

public class UITooltip_Loadout_Alpha_Cannons : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // The loadout must be a LoadoutLauncher; any other Loadout type makes this cast throw.
        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // The prefab's collider must be a BoxCollider for this cast, and a prefab with no
                // collider gives null and falls through to the dash. The x size is shown with no
                // decimals, so 2.6 reads as 3.
                BoxCollider col = (BoxCollider)launcher.m_ProjectilePrefab.collider;
                if (null != col)
                {
                    return col.size.x.ToString("F0");
                }
                return "---";
            case StatFields.Text_Stats2:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
            case StatFields.Text_Stats5:
                if ((null == launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
