/*
 * Shows tooltip stats for a status-effect loadout whose first originator effect is an energy-delta
 * adjuster: its duration, the loadout cooldown, and its delta as a percentage. CheckReferences
 * stores that effect in a field each time a slot needs it, so every read reflects the loadout
 * passed in that call.
 */
using UnityEngine;

public class UITooltip_Loadout_Dispersal_Shields : UITooltip_Loadout
{
	/// <summary>
	/// Holds the last effect resolved by CheckReferences. It is refreshed on every Stats1 or Stats5
	/// call before use.
	/// </summary>
	private StatusEffectEnergyDeltaAdjust m_TargetEffectSpecific;
	
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		LoadoutStatusEffect loadoutSpecificInstance = (LoadoutStatusEffect)LoadoutInstance;
		
		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
				if( LoadoutInstance.m_IsPlaceholder || loadoutSpecificInstance.m_StatusEffectsOriginator == null || null == loadoutSpecificInstance.m_StatusEffectsOriginator[0])
					return "---";
				CheckReferences(loadoutSpecificInstance);	
				if(null != m_TargetEffectSpecific)
					return m_TargetEffectSpecific.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
				return string.Empty;
			case StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder)
					return "---";
				// Cooldown needs only the placeholder check and keeps up to three significant
				// digits through G3.
				return LoadoutInstance.m_Cooldown.ToString("G3") + LocalizationManager.Translate("Tooltip_s");
			case StatFields.Text_Stats5:
				if( LoadoutInstance.m_IsPlaceholder  || loadoutSpecificInstance.m_StatusEffectsOriginator == null || null == loadoutSpecificInstance.m_StatusEffectsOriginator[0])
					return "---";
				CheckReferences(loadoutSpecificInstance);	
				if(null != m_TargetEffectSpecific)
					return (m_TargetEffectSpecific.m_DeltaAdjust * (-100)).ToString("F0") + "%";
				return string.Empty;
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}
		
	}	
	
	/// <summary>
	/// Casts originator 0 to StatusEffectEnergyDeltaAdjust and stores it for the calling slot.
	/// </summary>
	private void CheckReferences(LoadoutStatusEffect LoadoutSpecificInstance)
	{
		m_TargetEffectSpecific = (StatusEffectEnergyDeltaAdjust)LoadoutSpecificInstance.m_StatusEffectsOriginator[0];
	}
}
