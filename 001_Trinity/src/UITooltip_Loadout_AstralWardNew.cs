/*
 * Builds tooltip stat text from the first launcher under a loadout, searching inactive objects
 * too. It shows the slow percentage and energy change from its projectile's target status effects,
 * and the projectile lifetime. Stats2 and every other unhandled field go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_AstralWardNew : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutLauncher[] loadoutLaunchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = (0 < loadoutLaunchers.Length) ? loadoutLaunchers[0] : null;
		Projectile projectileLauncher = (null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null;

		StatusEffectMovementAdjust movementAdjustLauncher = null;
		StatusEffectEnergyDeltaAdjust energyAdjustLauncher = null;

		if (null != projectileLauncher)
		{
			// The projectile must list at least two target effects, a movement adjust first and an
			// energy delta adjust second; otherwise the index or the cast throws.
			movementAdjustLauncher = (StatusEffectMovementAdjust) projectileLauncher.m_TargetStatusEffects[0];
			energyAdjustLauncher = (StatusEffectEnergyDeltaAdjust) projectileLauncher.m_TargetStatusEffects[1];
		}

		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1:
				return (LoadoutInstance.m_IsPlaceholder || null == movementAdjustLauncher)
							? "---"
							: (movementAdjustLauncher.m_TopSpeedAdjust * -100).ToString("F0") + "%";

			case UITooltip.StatFields.Text_Stats3:
				return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncher)
							? "---"
							: projectileLauncher.m_Lifetime.ToString("G4")+ LocalizationManager.Translate("Tooltip_s");

			case UITooltip.StatFields.Text_Stats4:
				return (LoadoutInstance.m_IsPlaceholder || null == energyAdjustLauncher)
							? "---"
							: (energyAdjustLauncher.m_DeltaAdjust*100).ToString("G4") + "%";
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
