/*
 * Shows the duration and strength of an energy-delta effect taken from a launcher loadout's
 * projectile target effects; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Stoneform : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		// The effect comes from index 1 of the target effect list, so the prefab needs at least
		// two entries and that entry must be a StatusEffectEnergyDeltaAdjust.
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = (((bool)projectile) ? ((StatusEffectEnergyDeltaAdjust)projectile.m_TargetStatusEffects[1]) : null);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == statusEffectEnergyDeltaAdjust)) ? statusEffectEnergyDeltaAdjust.m_Duration.ToString("G4") : "---";
		case UITooltip.StatFields.Text_Stats2:
			// The delta is negated and scaled, so -0.3 shows as "30%".
			return (!LoadoutInstance.m_IsPlaceholder && !(null == statusEffectEnergyDeltaAdjust)) ? (statusEffectEnergyDeltaAdjust.m_DeltaAdjust * -100f).ToString("G4") + "%" : "---";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
