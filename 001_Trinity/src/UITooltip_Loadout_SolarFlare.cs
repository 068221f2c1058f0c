/*
 * Shows six tooltip stats for a multi loadout built from two kinds of children. The first launcher
 * child supplies the primary projectile, whose Hardpoints give a second projectile, and the first
 * child with status effect originators supplies a movement adjust.
 */
using UnityEngine;

public class UITooltip_Loadout_SolarFlare : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutMulti MultiLoadout = (LoadoutMulti) LoadoutInstance;

		Projectile missile1 = null;
		Projectile missile2 = null;
		StatusEffectMovementAdjust statusEffectAdjust = null;
		LoadoutLauncher Launcher = null;
		LoadoutStatusEffect statusEffectLoadout = null;

		// With no children every field shows the dash, including fields the base tooltip would
		// fill.
		if (MultiLoadout.transform.childCount <= 0)
		{
			return "---";
		}

		foreach (Transform child in MultiLoadout.transform)
		{
			// The launcher search stops once one is found, so the first child with a
			// LoadoutLauncher wins. The status effect search below runs on the same child
			// independently.
			if (null == Launcher)
			{
				Launcher = child.GetComponent<LoadoutLauncher>();

				if (null != Launcher)
				{
					missile1 = Launcher.m_ProjectilePrefab;

					// The primary prefab must be set at this point, since GetComponent is called
					// on it directly.
					Hardpoints hps = missile1.GetComponent<Hardpoints>();

					if (null != hps)
					{
						// The second projectile comes from the prefab loadout at index 0 of the
						// primary projectile's Hardpoints, and the cast requires that loadout to
						// be a LoadoutLauncher.
						LoadoutLauncher Loadout2 = (LoadoutLauncher) hps.GetPrefabLoadout(0);

						if (null != Loadout2)
						{
							missile2 = Loadout2.m_ProjectilePrefab;
						}
					}
				}
			}

			if (null == statusEffectAdjust)
			{
				statusEffectLoadout = child.GetComponent<LoadoutStatusEffect>();

				if (null != statusEffectLoadout && null != statusEffectLoadout.m_StatusEffectsOriginator
					&& statusEffectLoadout.m_StatusEffectsOriginator.Length > 0)
				{
					// The first originator effect must be a StatusEffectMovementAdjust for this
					// explicit cast.
					statusEffectAdjust = (StatusEffectMovementAdjust)statusEffectLoadout.m_StatusEffectsOriginator[0];
				}
			}
		}

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == missile1)
					? "---" : missile1.m_EnergyDamage.ToString("F0");
			}
			// Stats 2 to 4 all read the second projectile's area of effect values, so without that
			// projectile all three show the dash.
			case StatFields.Text_Stats2:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == missile2)
					? "---" : missile2.m_AreaOfEffectRadius.ToString("F0");
			}
			case StatFields.Text_Stats3:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == missile2)
					? "---" : missile2.m_AreaOfEffectEnergyDamage.ToString("F0");
			}
			case StatFields.Text_Stats4:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == missile2)
					? "---" : missile2.m_AreaOfEffectFrequency.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
			}
			case StatFields.Text_Stats5:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == missile1)
					? "---" : missile1.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
			}
			case StatFields.Text_Stats6:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == statusEffectAdjust)
					? "---" : statusEffectAdjust.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
