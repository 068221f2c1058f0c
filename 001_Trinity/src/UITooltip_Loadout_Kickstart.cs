/*
 * Builds tooltip stat text for a loadout that combines a launcher and a vorpal line, using the
 * first of each found anywhere in its hierarchy, inactive objects included. Stats1 and Stats2 come
 * from the launcher's projectile, and Stats3 and Stats4 come from the vorpal line.
 */
using UnityEngine;

public class UITooltip_Loadout_Kickstart : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		// GetComponentsInChildren also checks the instance's own object, so a loadout that is
		// itself a launcher or a vorpal line is found too.
		LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutVorpalLine[] vorpallines = LoadoutInstance.GetComponentsInChildren<LoadoutVorpalLine>(true);

		Projectile projectileLauncher = (0 < launchers.Length) ? launchers[0].m_ProjectilePrefab : null;
		LoadoutVorpalLine vorpalLine = (0 < vorpallines.Length) ? vorpallines[0] : null;

		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (null == projectileLauncher || LoadoutInstance.m_IsPlaceholder)
							? "---"
							: projectileLauncher.m_EnergyDamage.ToString("F0");

		case UITooltip.StatFields.Text_Stats2:
			return (null == projectileLauncher || LoadoutInstance.m_IsPlaceholder)
							? "---"
							: projectileLauncher.m_Lifetime.ToString("G4")+ LocalizationManager.Translate("Tooltip_s");

		// Each half is checked separately, so a missing vorpal line blanks only Stats3 and Stats4.
		case UITooltip.StatFields.Text_Stats3:
			return (LoadoutInstance.m_IsPlaceholder || null == vorpalLine)
							? "---"
							: vorpalLine.m_TempMaxSpeed.ToString("F0");

		case UITooltip.StatFields.Text_Stats4:
			return (LoadoutInstance.m_IsPlaceholder || null == vorpalLine)
							? "---"
							: vorpalLine.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
