using UnityEngine;

/// <summary>
/// Reads a launcher child of this multi-loadout and shows its projectile's damage and lifetime as
/// whole numbers. Other fields go to the base tooltip with the same loadout.
/// </summary>
public class UITooltip_Loadout_KillingShot : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{	
		if (null == LoadoutInstance) { return null; }
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		LoadoutLauncher launcher = null;

		// A loadout with no children shows "---" for every field, including those the base tooltip
		// would handle.
		if (loadoutMulti.transform.childCount <= 0) { return "---"; }
		
		// Each matching child overwrites the previous one, so the last child with a
		// LoadoutLauncher is the one used.
		foreach (Transform child in loadoutMulti.transform)
		{
			if (null != child.GetComponent<LoadoutLauncher>()) 
			{ 
				launcher = child.GetComponent<LoadoutLauncher>();
			}		
		}

		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (null == launcher.m_ProjectilePrefab || loadoutMulti.m_IsPlaceholder) { return "---"; }
			return launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		case StatFields.Text_Stats2:
			if (null == launcher.m_ProjectilePrefab || loadoutMulti.m_IsPlaceholder) { return "---"; }
			// Lifetime is rounded to a whole number with no unit suffix, so 2.6 shows as "3".
			return launcher.m_ProjectilePrefab.m_Lifetime.ToString("F0");
		default:
			return base.GetTooltipStatString(loadoutMulti, EnumIndex);
		}
	}
}
