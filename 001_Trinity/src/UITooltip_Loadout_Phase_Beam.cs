/*
 * Lists an area-effect launcher's radius, lifetime, tick rate and per-tick damage for its tooltip,
 * each read from the projectile prefab. A placeholder loadout or a missing prefab shows "---"
 * instead.
 */
using UnityEngine;

public class UITooltip_Loadout_Phase_Beam : UITooltip_Loadout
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
				// Lifetime keeps up to four significant digits through G4.
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			case StatFields.Text_Stats3:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// N1 keeps one decimal, so a frequency of 0.33 shows "x0.3" followed by the
				// seconds suffix.
				return "x" + loadoutSpecificInstance.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + LocalizationManager.Translate("Tooltip_s");
			case StatFields.Text_Stats5:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// Per-tick area damage is printed as stored, with no decimals.
				return loadoutSpecificInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
