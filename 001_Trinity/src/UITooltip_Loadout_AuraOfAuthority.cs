/*
 * Shows the percentage adjustment of a status-effect loadout's first originator effect as Stats1,
 * and lets the base tooltip handle every other field.
 */
using UnityEngine;

public class UITooltip_Loadout_AuraOfAuthority : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }

		LoadoutStatusEffect loadoutStatusEffect = LoadoutInstance as LoadoutStatusEffect;
		// The "as" cast gives null for loadouts that are not LoadoutStatusEffect, and an empty
		// originator array also leaves the effect null.
		StatusEffectEnergyDeltaAdjust statusEffect = null != loadoutStatusEffect && loadoutStatusEffect.m_StatusEffectsOriginator.Length > 0 ? (StatusEffectEnergyDeltaAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0] : null;
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == statusEffect) { return "---"; }
			// The fraction becomes a rounded percentage, so 0.15 shows as "15%".
			return (statusEffect.m_DeltaAdjust * 100).ToString("F0") + "%";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
