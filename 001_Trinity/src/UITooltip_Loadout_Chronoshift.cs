/*
 * Describes a launcher loadout whose projectile carries movement and energy-delta status effects.
 * The first two fields come from the projectile's radius and lifetime. The last two come from
 * those effects, found by scanning the projectile's target status effects by type. Unhandled
 * fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Chronoshift : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = null;
		if (null != projectile)
		{
			StatusEffect[] targetStatusEffects = projectile.m_TargetStatusEffects;
			// Effects of other types are ignored, and if several match the same type the last one
			// wins.
			foreach (StatusEffect statusEffect in targetStatusEffects)
			{
				if (statusEffect is StatusEffectMovementAdjust)
				{
					statusEffectMovementAdjust = statusEffect as StatusEffectMovementAdjust;
				}
				else if (statusEffect is StatusEffectEnergyDeltaAdjust)
				{
					statusEffectEnergyDeltaAdjust = statusEffect as StatusEffectEnergyDeltaAdjust;
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// A top-speed adjust of 0.5 shows as "+50%".
			return "+" + (statusEffectMovementAdjust.m_TopSpeedAdjust * 100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats4:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder || null == statusEffectEnergyDeltaAdjust)
			{
				return "---";
			}
			// Turns the delta into a rate increase: a delta of 0.2 gives 100 / 0.8 - 100 = 25,
			// shown as "+25%", and a delta of 0.5 gives "+100%".
			return "+" + (100f / (1f - statusEffectEnergyDeltaAdjust.m_DeltaAdjust) - 100f).ToString("F0") + "%";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
