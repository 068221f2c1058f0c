/*
 * Reports a fixed bonus and the projectile damage for a launcher loadout's tooltip. Other slots go
 * to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_Sharper_Edges : UITooltip_Loadout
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
				// At upgrade level 0 this slot shows "---". At any other level it shows the
				// constant "100%", which is read from no field.
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder || LoadoutInstance.m_UpgradeLevel == 0 )
					return "---";
				return  "100%";
			case StatFields.Text_Stats2:
				if( null == loadoutSpecificInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// Damage is the prefab's direct energy damage with no decimals.
				return  loadoutSpecificInstance.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
