/*
 * Shows the first originator status effect of a status-effect loadout as a percentage in Stats1
 * and passes other fields to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Deflect : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutStatusEffect loadoutStatusEffect = (LoadoutStatusEffect)LoadoutInstance;

		if (loadoutStatusEffect != null)
		{
			// The first originator effect must be an energy delta adjust, or the cast throws. An
			// empty array gives ---, and 0.25 shows as 25%.
			StatusEffectEnergyDeltaAdjust effect = loadoutStatusEffect.m_StatusEffectsOriginator.Length > 0 ? (StatusEffectEnergyDeltaAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0] : null;

			switch (EnumIndex)
			{
				case UITooltip.StatFields.Text_Stats1:
					return (LoadoutInstance.m_IsPlaceholder || null == effect) ? "---"
					: (effect.m_DeltaAdjust * 100f).ToString ("F0") + "%";
			}

			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}

		return null;
	}
}
