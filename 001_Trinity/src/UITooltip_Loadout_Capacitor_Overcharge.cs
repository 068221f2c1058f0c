/*
 * Builds tooltip stat text for a multi loadout whose direct child launchers split into an aura
 * projectile, tagged burst, and a discharge projectile. The aura supplies the area damage in
 * Stats1. The discharge supplies area damage, radius, frequency and lifetime in Stats2 through
 * Stats5.
 */
using UnityEngine;

public class UITooltip_Loadout_Capacitor_Overcharge : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectileLauncherAura = null;
		Projectile projectileLauncherDischarge = null;

		LoadoutLauncher loadoutLauncher = null;

		// With no children, every field reads ---, including the ones the base tooltip would
		// otherwise fill.
		if (loadoutMulti.transform.childCount <= 0)
			return "---";

		// Iterating a Transform visits only its direct children. If several launchers fall into
		// the same role, the last one visited wins.
		foreach (Transform loadout in loadoutMulti.transform)
		{
			loadoutLauncher = loadout.GetComponent<LoadoutLauncher>();

			if (null != loadoutLauncher)
			{
				ENDTags endTags = loadout.GetComponent<ENDTags>();
				// A child with no ENDTags, or with tags that are not burst, counts as the
				// discharge launcher.
				if (endTags != null && endTags.IsA("burst"))
				{
					projectileLauncherAura = loadoutLauncher.m_ProjectilePrefab;
				}
				else
				{
					projectileLauncherDischarge = loadoutLauncher.m_ProjectilePrefab;
				}
			}
		}

		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			// Each field falls back to --- only when the projectile it reads was not found, so a
			// missing aura blanks Stats1 alone.
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncherAura)
							? "---"
							: projectileLauncherAura.m_AreaOfEffectEnergyDamage.ToString("F0");

		case UITooltip.StatFields.Text_Stats2:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncherDischarge)
							? "---"
							: projectileLauncherDischarge.m_AreaOfEffectEnergyDamage.ToString("F0");

		case UITooltip.StatFields.Text_Stats3:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncherDischarge)
							? "---"
							: projectileLauncherDischarge.m_AreaOfEffectRadius.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

		case UITooltip.StatFields.Text_Stats4:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncherDischarge)
							? "---"
							: projectileLauncherDischarge.m_AreaOfEffectFrequency.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

		case UITooltip.StatFields.Text_Stats5:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncherDischarge)
							? "---"
							: projectileLauncherDischarge.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
