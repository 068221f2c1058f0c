/*
 * Shows Minion Snap stats from the first two target status effects of the loadout's projectile.
 * Entry 0 is the minion buff and entry 1 is the target debuff, and both are cast directly to
 * StatusEffectEnergyDeltaAdjust. These stats do not read the placeholder flag; only a missing
 * effect shows "---".
 */
using UnityEngine;

public class UITooltip_Loadout_MinionSnap : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != launcher) ? launcher.m_ProjectilePrefab : null;
        StatusEffectEnergyDeltaAdjust minionBuff = (null != projectile) ? (StatusEffectEnergyDeltaAdjust)projectile.m_TargetStatusEffects[ 0 ] : null;
        StatusEffectEnergyDeltaAdjust targetDebuff = (null != projectile) ? (StatusEffectEnergyDeltaAdjust)projectile.m_TargetStatusEffects[ 1 ] : null;
        switch (EnumIndex)
        {
            #region mod amt
            case StatFields.Text_Stats1:
                {
                    return (null == minionBuff)
                        ? "---"
                        : ((minionBuff.m_DeltaAdjust + 1.0f) * 100.0f).ToString( "F0" ) + "%";
                }
            #endregion
            #region debuff amt
            case StatFields.Text_Stats2:
                {
                    return (null == targetDebuff)
                        ? "---"
                        : "+" + (targetDebuff.m_DeltaAdjust * -1.0f * 100.0f).ToString( "F0" ) + "%";
                }
            #endregion
            #region duration
            case StatFields.Text_Stats3:
                {
                    return (null == minionBuff)
                        ? "---"
                        : minionBuff.m_Duration.ToString( "F0" ) + LocalizationManager.Translate("Tooltip_s");
                }
            #endregion
            default:
                return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
        }
    }
}
