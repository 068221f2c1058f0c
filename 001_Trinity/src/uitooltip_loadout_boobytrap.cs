/*
 * Reads Boobytrap stats through a chain: the first launcher under the loadout, its projectile,
 * that projectile's Hardpoints, the first loadout prefab there cast to LoadoutLauncher, and that
 * launcher's projectile. The inner projectile supplies the EnergyPool maximum and the lifetime.
 * Any break in the chain, or a placeholder primary launcher, shows "---", and other fields use the
 * base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Boobytrap : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher primaryLauncher = (launchers.Length > 0) ? launchers[0] : null;

        Projectile projectile = (null != primaryLauncher) ? primaryLauncher.m_ProjectilePrefab : null;
        Hardpoints hardpoints = (null != projectile) ? projectile.GetComponent<Hardpoints>() : null;
        // Only hardpoint slot 0 is read, and it is cast directly, so it must be a LoadoutLauncher;
        // an empty slot list leaves the chain null.
        LoadoutLauncher auxLauncher = (null != hardpoints && hardpoints.m_LoadoutPrefabs.Length > 0) ? (LoadoutLauncher)hardpoints.m_LoadoutPrefabs[0] : null;
        Projectile auxProjectile = (null != auxLauncher) ? auxLauncher.m_ProjectilePrefab : null;
        EnergyPool energyPool = (null != auxProjectile) ? auxProjectile.GetComponent<EnergyPool>() : null;

        switch (EnumIndex)
        {
            #region explode health
            case StatFields.Text_Stats1:
                {
                    // The placeholder flag is taken from the primary launcher, not from the inner
                    // one.
                    return (null == primaryLauncher || primaryLauncher.m_IsPlaceholder || null == energyPool )
                        ? "---"
                        : energyPool.m_Max.ToString( "F0" );
                }
            #endregion
            #region LIFETIME
            case StatFields.Text_Stats2:
                {
                    return (null == primaryLauncher || primaryLauncher.m_IsPlaceholder || null == auxProjectile)
                        ? "---"
                        : auxProjectile.m_Lifetime.ToString( "F0" ) + LocalizationManager.Translate("Tooltip_s");
                }
            #endregion
            default:
                return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
        }
    }
}
