/*
 * Fills the first stat field of a loadout tooltip with an energy-delta percentage read from the
 * loadout's first originator status effect, and hands other fields to the base tooltip.
 */
using UnityEngine;

public class Tooltip_Loadout_DragonSkull : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The explicit cast requires the loadout to be a LoadoutStatusEffect, or it throws.
		LoadoutStatusEffect loadoutStatusEffect = (LoadoutStatusEffect)LoadoutInstance;
		if ((bool)loadoutStatusEffect)
		{
			StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = ((loadoutStatusEffect.m_StatusEffectsOriginator.Length <= 0) ? null : ((StatusEffectEnergyDeltaAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0]));
			switch (EnumIndex)
			{
			case UITooltip.StatFields.Text_Stats1:
				if (LoadoutInstance.m_IsPlaceholder || null == statusEffectEnergyDeltaAdjust)
				{
					return "---";
				}
				// A delta of 0.3 shows as "30%".
				return (statusEffectEnergyDeltaAdjust.m_DeltaAdjust * 100f).ToString("F0") + "%";
			default:
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
		return null;
	}
}
