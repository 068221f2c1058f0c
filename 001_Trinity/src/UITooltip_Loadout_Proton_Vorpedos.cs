/*
 * Fills five tooltip slots for a launcher. Direct damage, area damage and radius come from the
 * projectile prefab, then come the launcher's active-use limit and the prefab lifetime in seconds.
 */
using UnityEngine;

public class UITooltip_Loadout_Proton_Vorpedos : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		// Every listed slot, the launcher's own use limit included, shows "---" when the prefab is
		// null or the loadout is a placeholder.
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
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
			case StatFields.Text_Stats3:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
			case StatFields.Text_Stats4:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// The use limit sits on the launcher itself and is printed with no decimals.
				return loadoutSpecificInstance.m_MaxActiveUses.ToString("F0");
			case StatFields.Text_Stats5:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// G4 keeps up to four significant digits: 1.25 reads "1.25" and 8 reads "8", each
				// followed by the translated suffix.
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");			
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
