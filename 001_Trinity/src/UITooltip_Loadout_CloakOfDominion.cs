/*
 * Produces the Stats1 text for this loadout from the first status effect it originates, shown as a
 * whole-number percentage. All other fields fall back to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_CloakOfDominion : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }

		LoadoutStatusEffect loadoutStatusEffect = LoadoutInstance as LoadoutStatusEffect;
		// The effect stays null when the loadout is not a LoadoutStatusEffect or has no
		// originators, and the Stats1 case then shows "---".
		StatusEffectEnergyDeltaAdjust statusEffect = null != loadoutStatusEffect && loadoutStatusEffect.m_StatusEffectsOriginator.Length > 0 ? (StatusEffectEnergyDeltaAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0] : null;
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == statusEffect) { return "---"; }
			// For example, a delta adjust of 0.3 becomes "30%".
			return(statusEffect.m_DeltaAdjust * 100).ToString("F0") + "%";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
