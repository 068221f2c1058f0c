/*
 * Gathers a launcher and a status effect loadout from the loadout's children. It shows the
 * projectile's energy damage, two top speed adjusts as percentages, and the sticky projectile's
 * area damage over its frequency.
 */
using UnityEngine;

public class UITooltip_Loadout_TailThrash : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher Launcher = Utilities.GetComponentInChildren<LoadoutLauncher>(LoadoutInstance.gameObject, true);
		LoadoutStatusEffect statusEffectLoadout = Utilities.GetComponentInChildren<LoadoutStatusEffect>(LoadoutInstance.gameObject, true);
		// The as casts turn a first effect of another type into null, and the length checks cover
		// empty arrays, so those stats fall back to the dash.
		StatusEffectMovementAdjust statusEffect = (null != statusEffectLoadout && statusEffectLoadout.m_StatusEffectsOriginator.Length > 0)
			? statusEffectLoadout.m_StatusEffectsOriginator[0] as StatusEffectMovementAdjust : null;
		Projectile missile = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		Projectile dotStrike = (null != missile) ? missile.m_SpawnStickyProjectile : null;
		StatusEffectMovementAdjust baseStatusEffect = (null != missile && missile.m_TargetStatusEffects.Length > 0)
			? missile.m_TargetStatusEffects[0] as StatusEffectMovementAdjust : null;

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == missile)

					? "---" : missile.m_EnergyDamage.ToString("F0");
			}
			case StatFields.Text_Stats2:
			{
				// A leading "+" is added, so 0.2 shows as "+20%"; the third stat has no sign
				// prefix.
				return (LoadoutInstance.m_IsPlaceholder || null == statusEffect)
					? "---" : "+" + (statusEffect.m_TopSpeedAdjust * 100.0f).ToString("G4") + "%";
			}
			case StatFields.Text_Stats3:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == baseStatusEffect)
					? "---" : (baseStatusEffect.m_TopSpeedAdjust * 100.0f).ToString("G4") + "%";
			}
			case StatFields.Text_Stats4:
			{
				// An area damage of 30 with a frequency of 0.5 gives "60" before the "/" and the
				// suffix.
				return (LoadoutInstance.m_IsPlaceholder || null == dotStrike)
					? "---" : (dotStrike.m_AreaOfEffectEnergyDamage / dotStrike.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s", null);
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
