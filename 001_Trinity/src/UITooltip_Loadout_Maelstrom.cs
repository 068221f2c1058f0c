/*
 * Reports an area-of-effect launcher's damage per second, radius and lifetime, all from its
 * projectile prefab. Other slots go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Maelstrom : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutSpecificInstance = (LoadoutLauncher)LoadoutInstance;
		Projectile _projectilePrefab = loadoutSpecificInstance.m_ProjectilePrefab;
		
		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
				// A zero tick interval is rejected here before it is used as a divisor.
				if( null == _projectilePrefab || 0f == _projectilePrefab.m_AreaOfEffectFrequency || LoadoutInstance.m_IsPlaceholder)
					return "---";
				// Per-tick damage is divided by the interval: 12 damage every 0.5 seconds reads
				// "24/" plus the translated seconds suffix.
				return  (_projectilePrefab.m_AreaOfEffectEnergyDamage/_projectilePrefab.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
			case StatFields.Text_Stats2:
				if( null == _projectilePrefab || LoadoutInstance.m_IsPlaceholder  )
					return "---";
				return  _projectilePrefab.m_AreaOfEffectRadius.ToString("F0");
			case StatFields.Text_Stats3:
				if( null == _projectilePrefab || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// Lifetime is rounded to whole seconds with F0.
				return  _projectilePrefab.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}
	}
}
