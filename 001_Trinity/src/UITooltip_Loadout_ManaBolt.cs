using UnityEngine;

/// <summary>
/// Reads the first launcher child of this multi-loadout and shows its projectile's damage and
/// lifetime and the loadout's child count. The projectile lookup runs before the switch, and a
/// missing projectile or a placeholder loadout shows "---". Other fields go to the base tooltip.
/// </summary>
public class UITooltip_Loadout_ManaBolt : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }

		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile proj = null;
		LoadoutLauncher launcher = null;

		// Without children there is no launcher to read, so every field, including base ones,
		// shows "---".
		if (loadoutMulti.transform.childCount <= 0) { return "---"; }
		

		// Only the first child carrying a LoadoutLauncher sets the projectile, and later children
		// are ignored.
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
			return proj.m_EnergyDamage.ToString("F0");
		case StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == proj) { return "---"; }
			return proj.m_Lifetime.ToString("G4") + 	LocalizationManager.Translate("Tooltip_s", null);
		case StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == proj) { return "---"; }
			// Every child is counted, whether or not it has a launcher, so five children show as
			// "5".
			return loadoutMulti.transform.childCount.ToString("G4");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
