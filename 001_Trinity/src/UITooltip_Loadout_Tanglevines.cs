/*
 * Shows slow, launcher count, lifetime and energy-delta stats for a loadout whose first
 * LoadoutLauncher fires a projectile that itself holds a LoadoutLauncher. The inner launcher's
 * projectile supplies the lifetime and two status effects. Unhandled fields go to the base
 * tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Tanglevines : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The search includes the loadout's own object and inactive children, and the number of
		// launchers found is also shown in the second field.
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = ((componentsInChildren.Length <= 0) ? null : componentsInChildren[0]);
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		Projectile projectile2 = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = null;
		if (null != projectile)
		{
			LoadoutLauncher[] componentsInChildren2 = projectile.GetComponentsInChildren<LoadoutLauncher>(true);
			LoadoutLauncher loadoutLauncher2 = ((componentsInChildren2.Length <= 0) ? null : componentsInChildren2[0]);
			if (null != loadoutLauncher2)
			{
				projectile2 = loadoutLauncher2.m_ProjectilePrefab;
				if (null != projectile2)
				{
					// Requires at least two target status effects, with a
					// StatusEffectMovementAdjust at index 0 and a StatusEffectEnergyDeltaAdjust at
					// index 1; otherwise indexing or casting throws.
					statusEffectMovementAdjust = (StatusEffectMovementAdjust)projectile2.m_TargetStatusEffects[0];
					statusEffectEnergyDeltaAdjust = (StatusEffectEnergyDeltaAdjust)projectile2.m_TargetStatusEffects[1];
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// Negated for display, so a top-speed adjust of -0.4 shows as "40%".
			return (statusEffectMovementAdjust.m_TopSpeedAdjust * -100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Three launchers found gives "3", even when the first has no projectile.
			return componentsInChildren.Length.ToString("G4");
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			return projectile2.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder || null == statusEffectEnergyDeltaAdjust)
			{
				return "---";
			}
			return (statusEffectEnergyDeltaAdjust.m_DeltaAdjust * 100f).ToString("G4") + "%";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
