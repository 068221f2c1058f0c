/*
 * Shows the area energy damage of the projectile fired by this multi-loadout's first launcher
 * child. The child loop runs before the switch so that Stats1 has its projectile ready, and every
 * other field goes to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_AstarothsEcho : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{	
		if (null == LoadoutInstance) { return null; }
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile proj = null;
		LoadoutLauncher launcher = null;

		if (null == loadoutMulti) { return "---"; }
		if (loadoutMulti.transform.childCount <= 0) { return "---"; }
		

		// Once a launcher is found, later children are skipped, so the first child with a
		// LoadoutLauncher decides the projectile.
		foreach (Transform child in loadoutMulti.transform)
		{
			if (null == launcher) 
			{ 
				launcher = child.GetComponent<LoadoutLauncher>();
				if (null != launcher) { proj = launcher.m_ProjectilePrefab; }
			}		
		}
		
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == proj) { return "---"; }
			// "F0" rounds to a whole number, so 24.6 shows as "25".
			return proj.m_AreaOfEffectEnergyDamage.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
