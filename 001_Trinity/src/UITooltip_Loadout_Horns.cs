/*
 * Shows the launcher's projectile energy damage, rounded to a whole number, as the first tooltip
 * stat; all other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Horns : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		// The explicit cast requires the loadout to be a LoadoutLauncher.
		LoadoutLauncher Launcher = (LoadoutLauncher) LoadoutInstance;

		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				return (null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
					? "---" : Launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
