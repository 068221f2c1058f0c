/*
 * Fills tooltip stat slots for a launcher loadout. Damage, lifetime in seconds and magnetize
 * distance come from its projectile prefab, and the launcher's own active-use limit is added.
 * Slots not listed go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Bladies : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutSpecificInstance = (LoadoutLauncher)LoadoutInstance;	
		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
			case StatFields.Text_Stats2:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			case StatFields.Text_Stats3:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// F0 prints no decimals, so a distance of 12.6 reads "13".
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_MagnetizeDistance.ToString("F0");
			case StatFields.Text_Stats4:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// Stats4 reads the launcher, not the prefab, yet it still shows "---" when the
				// prefab is null. With F0, 3 uses print as "3".
				return loadoutSpecificInstance.m_MaxActiveUses.ToString("F0");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
