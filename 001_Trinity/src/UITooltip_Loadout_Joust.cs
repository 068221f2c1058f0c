using UnityEngine;

/// <summary>
/// Looks up a LoadoutVorpalLine under the loadout and shows its temporary top speed, its duration
/// and its projectile's damage. A missing component, a missing projectile or a placeholder loadout
/// shows "---", and other fields go to the base tooltip.
/// </summary>
public class UITooltip_Loadout_Joust : UITooltip_Loadout
{	
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }

		// The helper receives the loadout's game object and true, and a null result sends all
		// three stat cases to "---".
		LoadoutVorpalLine vorpalLine = Utilities.GetComponentInChildren<LoadoutVorpalLine>(LoadoutInstance.gameObject, true);
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == vorpalLine) { return "---"; }
			return vorpalLine.m_TempMaxSpeed.ToString("F0");
		case StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == vorpalLine) { return "---"; }
			// Duration uses up to four significant digits and ends with the localized seconds
			// suffix.
			return vorpalLine.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
		case StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == vorpalLine || null == vorpalLine.m_ProjectilePrefab) { return "---"; }
			return vorpalLine.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");			
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
