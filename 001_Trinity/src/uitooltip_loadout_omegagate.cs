/*
 * Builds the Omega Gate tooltip from the projectile prefab of the loadout cast to LoadoutLauncher.
 * Hit points come from the projectile's EnergyPool, and recharge time comes from the first Portal
 * beneath it, inactive portals included. A placeholder or missing component gives "---", and other
 * fields fall through to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_OmegaGate : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != launcher) ? launcher.m_ProjectilePrefab : null;
        EnergyPool energyPool = (null != projectile) ? projectile.GetComponent<EnergyPool>() : null;
        Portal[] portals = (null != projectile) ? projectile.GetComponentsInChildren<Portal>( true ) : null;
        Portal portal = null;
        if (null != portals)
        {
            // An empty portal array leaves portal null, so the recharge stat shows "---".
            portal = (portals.Length > 0) ? portals[0] : null;
        }
        switch (EnumIndex)
        {
            #region HP
            case StatFields.Text_Stats1:
                {
                    return (LoadoutInstance.m_IsPlaceholder || null == energyPool)
                        ? "---"
                        : energyPool.m_Max.ToString( "G4" );
                }
            #endregion
            #region recharge
            case StatFields.Text_Stats2:
                {
                    return (LoadoutInstance.m_IsPlaceholder || null == portal) ? "---" : portal.m_RechargeDuration.ToString( "G4" ) + "/" + LocalizationManager.Translate("Tooltip_s");
                }
            #endregion
            default:
                return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
        }
    }
}
