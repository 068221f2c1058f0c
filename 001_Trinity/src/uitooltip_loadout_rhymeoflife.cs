/*
 * Builds the Rhyme of Life tooltip from two projectiles: a per-second rate from the sticky
 * projectile spawned by the launcher's projectile, and the area radius of that launcher
 * projectile. A placeholder or a missing projectile shows "---", and remaining fields go to the
 * base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_RhymeOfLife : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != launcher) ? launcher.m_ProjectilePrefab : null;
        Projectile stickyProjectile = (null != projectile) ? projectile.m_SpawnStickyProjectile : null;
        switch (EnumIndex)
		{
            #region health drain amt
            case StatFields.Text_Stats1:
                {
                    return (LoadoutInstance.m_IsPlaceholder || null == stickyProjectile)
                        ? "---"
                        : (stickyProjectile.m_AreaOfEffectEnergyDamage * -1.0f / stickyProjectile.m_AreaOfEffectFrequency).ToString( "G4" ) + "/" + LocalizationManager.Translate("Tooltip_s");
                }
            #endregion
            #region health drain radius
            case StatFields.Text_Stats2:
                {
                    return (LoadoutInstance.m_IsPlaceholder || null == projectile)
                        ? "---"
                        : projectile.m_AreaOfEffectRadius.ToString( "G4" );
            }
                #endregion
            default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
