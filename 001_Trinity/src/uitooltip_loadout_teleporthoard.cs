/*
 * Reads Teleport Hoard stats from two kinds of child loadouts. The first LoadoutWarpDrive gives
 * the fire delay. The first LoadoutStatusEffect's first originator effect gives the top speed
 * change, but only if it is a StatusEffectMovementAdjust. Missing pieces or a placeholder show
 * "---", and other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_TeleportHoard : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

        LoadoutWarpDrive[] warpDrives = LoadoutInstance.GetComponentsInChildren<LoadoutWarpDrive>( true );
        LoadoutWarpDrive warpDrive = (warpDrives.Length > 0) ? warpDrives[0] : null;
        LoadoutStatusEffect[] effects = LoadoutInstance.GetComponentsInChildren<LoadoutStatusEffect>( true );
        LoadoutStatusEffect effect = (effects.Length > 0) ? effects[ 0 ] : null;
        StatusEffect statusEffect = (null != effect && effect.m_StatusEffectsOriginator.Length > 0) ? effect.m_StatusEffectsOriginator[ 0 ] : null;
        // The type test makes any other effect type yield null rather than fail the cast, and a
        // null moveEffect shows "---".
        StatusEffectMovementAdjust moveEffect = (null != statusEffect && statusEffect is StatusEffectMovementAdjust) ? statusEffect as StatusEffectMovementAdjust : null;
		switch (EnumIndex)
		{
            #region teleport cooldown
            case StatFields.Text_Stats1:
                {
                    return (LoadoutInstance.m_IsPlaceholder || null == warpDrive)
                        ? "---"
                        : warpDrive.m_DelayOnFire.ToString( "G3" ) + LocalizationManager.Translate("Tooltip_s");
                }
			#endregion
            #region speed slow amt
            case StatFields.Text_Stats2:
                {
                    return (LoadoutInstance.m_IsPlaceholder || null == moveEffect)
                        ? "---"
                        : (moveEffect.m_TopSpeedAdjust * 100.0f).ToString( "G3" ) + "%";
                }
            #endregion
            default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
