/*
 * Shows five tooltip stats for a launcher loadout. They are the projectile's energy damage and its
 * chance to apply effects, plus the top speed, rotation and duration values of the projectile's
 * first target status effect.
 */
using UnityEngine;

public class UITooltip_Loadout_PoisonSpit : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher Launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile missile = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		// The projectile must have at least one target status effect, and the explicit cast
		// requires that effect to be a StatusEffectMovementAdjust.
		StatusEffectMovementAdjust statusEffectAdjust = (null != missile) 
			? (StatusEffectMovementAdjust)missile.m_TargetStatusEffects[0] : null;
		
		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == missile)
					? "---" : missile.m_EnergyDamage.ToString("G4");
			}
			case StatFields.Text_Stats2:
			{
				// The adjust is scaled by 100, so -0.3 shows as "-30%".
				return (LoadoutInstance.m_IsPlaceholder || null == statusEffectAdjust)
					? "---" : (statusEffectAdjust.m_TopSpeedAdjust * 100.0f).ToString("G4") + "%";
			}
			case StatFields.Text_Stats3:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == statusEffectAdjust)
					? "---" : (statusEffectAdjust.m_RotateAdjust * 100.0f).ToString("G4") + "%";
			}
			case StatFields.Text_Stats4:
			{
				// Unlike the other duration stats, this one places a "/" before the localized
				// suffix.
				return (LoadoutInstance.m_IsPlaceholder || null == statusEffectAdjust)
					? "---" : statusEffectAdjust.m_Duration.ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s", null);
			}
			case StatFields.Text_Stats5:
			{
				// A chance of 0.35 shows as "35%".
				return (LoadoutInstance.m_IsPlaceholder || null == missile)
					? "---" : (missile.m_ChanceToApplyStatusEffects * 100.0f).ToString("G4") + "%";
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
