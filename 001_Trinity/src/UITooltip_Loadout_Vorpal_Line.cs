/*
 * Shows a vorpal-line loadout's temporary max speed, its duration in seconds and its projectile
 * damage in tooltip slots.
 */
using UnityEngine;

public class UITooltip_Loadout_Vorpal_Line : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		LoadoutVorpalLine loadoutSpecificInstance = (LoadoutVorpalLine)LoadoutInstance;	
		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
				// Speed and duration come from the loadout itself, so only the placeholder flag
				// can hide them. The projectile slot also needs a prefab.
				if( LoadoutInstance.m_IsPlaceholder )
					return "---";
				return  loadoutSpecificInstance.m_TempMaxSpeed.ToString("F0");
			case StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder )
					return "---";
				return  loadoutSpecificInstance.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			case StatFields.Text_Stats3:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
