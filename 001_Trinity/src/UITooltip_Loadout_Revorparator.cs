/*
 * Lists an area-effect launcher's radius, lifetime, tick rate and area damage for its tooltip,
 * reading each from the projectile prefab. Other slots go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Revorparator : UITooltip_Loadout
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
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
			case StatFields.Text_Stats2:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			case StatFields.Text_Stats3:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// N1 gives one decimal place: a frequency of 0.33 reads "x0.3" plus the seconds
				// suffix.
				return "x" + loadoutSpecificInstance.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + LocalizationManager.Translate("Tooltip_s");
			case StatFields.Text_Stats5:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// Area damage is negated for display, so a prefab value of -15 shows "15" and a
				// value of 15 shows "-15".
				return  (-loadoutSpecificInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage).ToString("F0");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
