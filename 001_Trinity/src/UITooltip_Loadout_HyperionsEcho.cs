using UnityEngine;

/// <summary>
/// Finds the first launcher child of this multi-loadout and shows its projectile's area energy
/// damage with the sign flipped, so that a healing value reads as positive. Every other field is
/// passed to the base tooltip.
/// </summary>
public class UITooltip_Loadout_HyperionsEcho : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile proj = null; 
		LoadoutLauncher launcher = null;

		if (null == loadoutMulti) { return "---"; }
		if (loadoutMulti.transform.childCount <= 0) { return "---"; }

		// The search stops taking new launchers after the first match, but it still walks the
		// remaining children.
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
			// A stored value of -30 is negated and shows as "30".
			return (proj.m_AreaOfEffectEnergyDamage * -1).ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
