/*
 * Sorts a multi loadout's launcher children by the sign of their projectile energy damage. For the
 * positive and the negative one, it shows energy damage divided by that launcher's cooldown,
 * followed by "/" and the localized suffix.
 */
using UnityEngine;

public class UITooltip_Loadout_SoulsLight : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		
		LoadoutMulti MultiLoadout = (LoadoutMulti) LoadoutInstance;
		Projectile reverseMissile = null, drainMissile = null;
		LoadoutLauncher reverseLauncher = null, drainLauncher = null;

		if (MultiLoadout.transform.childCount <= 0)
		{
			return "---";
		}
		
		foreach (Transform child in MultiLoadout.transform)
		{
			LoadoutLauncher Launcher = child.GetComponent<LoadoutLauncher>();

			if (null != Launcher)
			{
				Projectile missile = Launcher.m_ProjectilePrefab;

				if (null != missile)
				{
					// Projectiles with zero damage fit neither branch and are skipped; when
					// several children share a sign, the last one is kept together with its
					// launcher.
					if (missile.m_EnergyDamage > 0.0f)
					{
						drainMissile = missile;
						drainLauncher = Launcher;
					}
					else if(missile.m_EnergyDamage < 0.0f)
					{
						reverseMissile = missile;
						reverseLauncher = Launcher;
					}
				}
			}
		}

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				// A damage of 12 with a cooldown of 0.5 gives "24" before the suffix.
				return (LoadoutInstance.m_IsPlaceholder || null == drainMissile)
					? "---" : (drainMissile.m_EnergyDamage / drainLauncher.m_Cooldown).ToString("G4") 
						+ "/" + LocalizationManager.Translate("Tooltip_s", null);
			}
			case StatFields.Text_Stats2:
			{
				// The negative damage is negated first, so -6 with a cooldown of 2 shows "3".
				return (LoadoutInstance.m_IsPlaceholder || null == reverseMissile)
					? "---" : (reverseMissile.m_EnergyDamage * -1.0f / reverseLauncher.m_Cooldown).ToString("G4")
						+ "/" + LocalizationManager.Translate("Tooltip_s", null);
			}
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
