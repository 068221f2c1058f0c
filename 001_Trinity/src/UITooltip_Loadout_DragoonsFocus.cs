using UnityEngine;

/// <summary>
/// Gives the adjustment percentage and duration of a status-effect loadout's first originator
/// effect. The seconds suffix comes from the localization table, and any other field goes to the
/// base tooltip.
/// </summary>
public class UITooltip_Loadout_DragoonsFocus : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }

		LoadoutStatusEffect launcher = (LoadoutStatusEffect)LoadoutInstance;
		
		if (launcher != null)
		{
			// An empty originator array leaves the effect null, and both stat cases then show
			// "---".
			StatusEffectEnergyDeltaAdjust statusEffect = launcher.m_StatusEffectsOriginator.Length > 0 ? (StatusEffectEnergyDeltaAdjust)launcher.m_StatusEffectsOriginator[0] : null;
			switch (EnumIndex)
			{
				case StatFields.Text_Stats1:
					if (LoadoutInstance.m_IsPlaceholder  || null == statusEffect) { return "---"; }
					return (statusEffect.m_DeltaAdjust * 100).ToString("F0") + "%";
				case StatFields.Text_Stats2:
					if (LoadoutInstance.m_IsPlaceholder || null == statusEffect) { return "---"; }
					// "G4" keeps up to four significant digits, so a duration of 2.5 shows as
					// "2.5" followed by the translated "Tooltip_s" text.
					return (statusEffect.m_Duration).ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
				default:
					return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
		return null;
	
	}
}
