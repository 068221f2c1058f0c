/*
 * Builds tooltip stat text for a multi loadout from the projectile of its first direct child that
 * has a launcher: damage, speed and lifetime. Stats2 and Stats4 fall through to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Quantling_Guns : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectileLauncherLeft = null;

		LoadoutLauncher loadoutLauncher = null;

		// With no children, every field reads ---, base fields included.
		if (loadoutMulti.transform.childCount <= 0)
			return "---";

		// Children without a launcher are skipped. The loop stops at the first launcher, so any
		// later launchers are ignored.
		foreach (Transform loadout in loadoutMulti.transform)
		{
			loadoutLauncher = loadout.GetComponent<LoadoutLauncher>();

			if (null != loadoutLauncher)
			{
				projectileLauncherLeft = loadoutLauncher.m_ProjectilePrefab;
				break;
			}
		}

		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncherLeft)
							? "---"
							: projectileLauncherLeft.m_EnergyDamage.ToString("F0");

		case UITooltip.StatFields.Text_Stats3:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncherLeft)
							? "---"
							: projectileLauncherLeft.m_Speed.ToString("F0");

		case UITooltip.StatFields.Text_Stats5:
			// G4 keeps up to four significant digits, so a lifetime of 2.5 shows as 2.5 followed
			// by the translated seconds suffix.
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncherLeft)
							? "---"
							: projectileLauncherLeft.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
