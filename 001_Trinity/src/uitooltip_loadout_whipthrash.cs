/*
 * Shows Whip Thrash area damage per second and lifetime from the projectile prefab of the loadout
 * cast to LoadoutLauncher. The placeholder flag is not consulted, so only a missing projectile
 * shows "---". Other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_WhipThrash : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != launcher) ? launcher.m_ProjectilePrefab : null;

        switch (EnumIndex)
        {
            #region damage per second
            case StatFields.Text_Stats1:
                {
                    return (null == projectile)
                        ? "---"
                        : (projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
                }
            #endregion
            #region lifetime
            case StatFields.Text_Stats2:
                {
                    return (null == projectile)
                        ? "---"
                        : projectile.m_Lifetime.ToString( "F0" ) + LocalizationManager.Translate("Tooltip_s");
                }
            #endregion
            default:
                return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
        }
    }
}
