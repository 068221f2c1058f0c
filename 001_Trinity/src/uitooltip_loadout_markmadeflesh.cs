/*
 * Shows the Mark Made Flesh adjustment percent and duration. Both come from the first target
 * status effect of the loadout's projectile, which is cast directly to
 * StatusEffectEnergyDeltaAdjust.
 */
using UnityEngine;

public class UITooltip_Loadout_MarkMadeFlesh : UITooltip_Loadout
{

	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != launcher) ? launcher.m_ProjectilePrefab : null;
        StatusEffectEnergyDeltaAdjust energyDeltaAdjust = (null != projectile) ? (StatusEffectEnergyDeltaAdjust)projectile.m_TargetStatusEffects[ 0 ] : null;

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
                return (null == energyDeltaAdjust || LoadoutInstance.m_IsPlaceholder)
                    ? "---"
                    : (energyDeltaAdjust.m_DeltaAdjust * 100.0f).ToString() + "%";

            case StatFields.Text_Stats2:
                return (null == energyDeltaAdjust || LoadoutInstance.m_IsPlaceholder)
                    ? "---"
                    : energyDeltaAdjust.m_Duration.ToString();
			default:
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
