/*
 * Shows three area-of-effect stats for a launcher loadout's projectile: damage per second, radius
 * and lifetime, each rounded to a whole number. Other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltop_Loadout_SandStorm : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;			
		}

		LoadoutLauncher itemInstance = (LoadoutLauncher)LoadoutInstance;
        // The cast throws InvalidCastException for a loadout that is not a launcher. Unlike the
        // other tooltips, there is no null guard before the projectile is read.
        Projectile projectile = itemInstance.m_ProjectilePrefab;

		// ----
		switch(EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1:
				// m_AreaOfEffectEnergyDamage / m_AreaOfEffectFrequency
				if ((null == projectile) || (0 == projectile.m_AreaOfEffectFrequency) || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				else
				{
                    return (projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency).ToString("F0") +"/" + LocalizationManager.Translate("Tooltip_s");
				}
			case UITooltip.StatFields.Text_Stats2:
				// area of effect radius
				if ((null == projectile) || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				else
				{				
					return projectile.m_AreaOfEffectRadius.ToString("F0");
				}
			case UITooltip.StatFields.Text_Stats3:
				if ((null == projectile) || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				else
				{				
					// The lifetime is rounded and followed by the unit, with no "/": 7.6 shows as
					// "8".
					return projectile.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
				}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
