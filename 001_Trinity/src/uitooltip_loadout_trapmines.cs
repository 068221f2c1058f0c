/*
 * Shows Trap Mines stats from the first launcher under the loadout: its maximum active uses and
 * its projectile's damage. A missing or placeholder launcher shows "---", as does a missing
 * projectile for the damage stat, and other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_TrapMines : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher primaryLauncher = (launchers.Length > 0) ? launchers[0] : null;
        switch (EnumIndex)
        {
            #region mines alive
            case StatFields.Text_Stats1:
                {
                    return (null == primaryLauncher || primaryLauncher.m_IsPlaceholder)
                        ? "---"
                        : primaryLauncher.m_MaxActiveUses.ToString("F0");
                }
            #endregion
            #region damage per mine
            case StatFields.Text_Stats2:
                {
                    // Damage also needs the projectile prefab, so this stat can be "---" while the
                    // count shows.
                    return (null == primaryLauncher || primaryLauncher.m_IsPlaceholder || null == primaryLauncher.m_ProjectilePrefab)
                        ? "---"
                        : primaryLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString( "F0" );
                }
            #endregion
            default:
                return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
        }
    }
}
