/*
 * Shows Void Mines stats: the loadout's own maximum active uses, the damage of its projectile
 * prefab, and the top speed change from the projectile's first target status effect. The loadout
 * is cast to LoadoutLauncher to reach the projectile, and other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_VoidMines : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != launcher) ? launcher.m_ProjectilePrefab : null;
        // An empty effect list is checked first, and the as cast yields null when entry 0 is
        // another effect type, so both cases show "---".
        StatusEffectMovementAdjust speedEffect = (null != projectile && 0 < projectile.m_TargetStatusEffects.Length) ? projectile.m_TargetStatusEffects[ 0 ] as StatusEffectMovementAdjust : null;
		switch (EnumIndex)
		{
            #region mines alive
            case StatFields.Text_Stats1:
                {
                    return LoadoutInstance.m_IsPlaceholder
                        ? "---"
                        : LoadoutInstance.m_MaxActiveUses.ToString();
                }
			#endregion
            #region damage per mine
            case StatFields.Text_Stats2:
                {
                    return (null == projectile || LoadoutInstance.m_IsPlaceholder)
                        ? "---"
                        : projectile.m_EnergyDamage.ToString( "F0" );
                }
			#endregion
            #region slow time
            case StatFields.Text_Stats3:
                {
                    return (null == speedEffect || LoadoutInstance.m_IsPlaceholder)
                        ? "---"
                        : (speedEffect.m_TopSpeedAdjust * 100.0f).ToString( "G3" ) + "%";
                }
            #endregion
            default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
