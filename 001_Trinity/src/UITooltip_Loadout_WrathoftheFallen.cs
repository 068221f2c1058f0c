/*
 * Shows the life-steal percentage and duration of a status-effect loadout's first originator
 * effect, which must be a StatusEffectEnergyDeltaAdjust. Placeholders or an empty originator list
 * show "---", and other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_WrathoftheFallen : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutStatusEffect loadoutStatusEffect = (LoadoutStatusEffect)LoadoutInstance;
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = null;
		if (null != loadoutStatusEffect && loadoutStatusEffect.m_StatusEffectsOriginator.Length > 0)
		{
			statusEffectEnergyDeltaAdjust = (StatusEffectEnergyDeltaAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0];
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == statusEffectEnergyDeltaAdjust || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// A life-steal fraction of 0.15 shows as "15%"; the duration below is rounded to whole
			// seconds.
			return (statusEffectEnergyDeltaAdjust.m_LifeStealPercent * 100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats2:
			if (null == statusEffectEnergyDeltaAdjust || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return statusEffectEnergyDeltaAdjust.m_Duration.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
