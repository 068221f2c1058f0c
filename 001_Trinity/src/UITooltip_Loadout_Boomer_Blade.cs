/*
 * Gives a launcher loadout's tooltip its projectile damage, lifetime and speed, all read from the
 * projectile prefab. Unlisted slots fall back to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Boomer_Blade : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		// The cast expects a LoadoutLauncher. A null prefab or a placeholder loadout turns each
		// listed slot into "---".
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
				// Lifetime is printed with G4 plus the translated seconds suffix, so 1.25 reads
				// "1.25".
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			case StatFields.Text_Stats3:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_Speed.ToString("F0");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
