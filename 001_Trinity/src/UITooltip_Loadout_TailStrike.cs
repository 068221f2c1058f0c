/*
 * Shows four tooltip stats for a multi loadout. From the first launcher child it takes the
 * projectile, that projectile's first target status effect and its sticky spawned projectile. From
 * the first child with status effect originators it takes a second movement adjust.
 */
using UnityEngine;

public class UITooltip_Loadout_TailStrike : UITooltip_Loadout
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
		StatusEffectMovementAdjust statusEffectAdjust1 = null;
		StatusEffectMovementAdjust statusEffectAdjust2 = null;
		LoadoutLauncher Launcher = null;
		LoadoutStatusEffect statusEffectLoadout = null;

		if (MultiLoadout.transform.childCount <= 0)
		{
			return "---";
		}

		foreach (Transform child in MultiLoadout.transform)
		{
			// Once a launcher is found, later children are not checked for one, but each child is
			// still searched for the status effect loadout until one is found.
			if (null == Launcher)
			{
				Launcher = child.GetComponent<LoadoutLauncher>();
				
				if (null != Launcher)
				{
					missile1 = Launcher.m_ProjectilePrefab;
					// The prefab must be set and must have at least one target effect of type
					// StatusEffectMovementAdjust, since nothing here checks or casts softly.
					statusEffectAdjust2 = (StatusEffectMovementAdjust) missile1.m_TargetStatusEffects[0];
					missile2 = missile1.m_SpawnStickyProjectile;
				}
			}
			
			if (null == statusEffectAdjust1)
			{
				statusEffectLoadout = child.GetComponent<LoadoutStatusEffect>();
				
				if (null != statusEffectLoadout && null != statusEffectLoadout.m_StatusEffectsOriginator
					&& statusEffectLoadout.m_StatusEffectsOriginator.Length > 0)
				{
					statusEffectAdjust1 = (StatusEffectMovementAdjust)statusEffectLoadout.m_StatusEffectsOriginator[0];
				}
			}
		}

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == missile1)
					? "---" : missile1.m_AreaOfEffectEnergyDamage.ToString("F0");
			}
			case StatFields.Text_Stats2:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == statusEffectAdjust1)
					? "---" : statusEffectAdjust1.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
			}
			case StatFields.Text_Stats3:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == statusEffectAdjust2)
					? "---" : statusEffectAdjust2.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
			}
			case StatFields.Text_Stats4:
			{
				// The sticky projectile's area damage is divided by its area frequency, so 30 over
				// 0.5 shows "60" before the "/" and the suffix.
				return (LoadoutInstance.m_IsPlaceholder || null == missile2)
					? "---" : (missile2.m_AreaOfEffectEnergyDamage / missile2.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s", null);
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
