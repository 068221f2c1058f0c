/*
 * Shows two five-step percentage lists for the Avenger loadout, read from its build-up effect
 * originators. Each originator must hold a StatusEffectEnergyDeltaAdjust at index 0 and another at
 * index 1. The first set feeds Text_Stats1 and the second feeds Text_Stats2, while other fields
 * use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Avenger : UITooltip_Loadout
{

	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutStatusEffect effect = (LoadoutStatusEffect)LoadoutInstance;
		if (null == effect)
		{
			return null;
		}
		// There is one entry per build-up stack, and the switch below reads stacks 0 to 4, so five
		// originators are expected.
		int stacks = effect.m_BuildUpEffectsOriginator.Length;
		StatusEffectEnergyDeltaAdjust[] normalEffects = new StatusEffectEnergyDeltaAdjust[stacks];
		StatusEffectEnergyDeltaAdjust[] alEffects = new StatusEffectEnergyDeltaAdjust[stacks];

		for (int i = 0; i < stacks; ++i)
		{
			// Effects[0] and Effects[1] are cast directly, so both must be
			// StatusEffectEnergyDeltaAdjust.
			normalEffects[i] = (StatusEffectEnergyDeltaAdjust)effect.m_BuildUpEffectsOriginator[i].Effects[0];
			alEffects[i] = (StatusEffectEnergyDeltaAdjust)effect.m_BuildUpEffectsOriginator[i].Effects[1];
		}

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
                // Each delta is scaled to a percent with no decimals, so deltas of 0.1, 0.2, 0.3,
                // 0.4 and 0.5 give "10%/20%/30%/40%/50%".
                return (null == normalEffects || LoadoutInstance.m_IsPlaceholder)
                    ? "---"
                    : (normalEffects[0].m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%/" +
					(normalEffects[1].m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%/" +
					(normalEffects[2].m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%/" +
					(normalEffects[3].m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%/" +
					(normalEffects[4].m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%";

            case StatFields.Text_Stats2:
                // This list uses the second effect of each stack, in the same five-step format.
                return (null == alEffects || LoadoutInstance.m_IsPlaceholder)
                    ? "---"
                    : (alEffects[0].m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%/" +
					(alEffects[1].m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%/" +
					(alEffects[2].m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%/" +
					(alEffects[3].m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%/" +
					(alEffects[4].m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%";

			default:
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
