/*
 * Shows damage per cooldown, the chance to apply a sticky projectile, and the duration of the
 * movement effect listed first among that sticky projectile's target effects; other fields go to
 * the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_JungleMist : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		Projectile projectile2 = ((!(null != projectile)) ? null : projectile.m_SpawnStickyProjectile);
		// The first target effect must be a StatusEffectMovementAdjust for the cast to succeed; a
		// missing sticky projectile or an empty effect list leaves it null and Stats3 shows "---".
		StatusEffectMovementAdjust statusEffectMovementAdjust = (((bool)projectile2 && projectile2.m_TargetStatusEffects.Length > 0) ? ((StatusEffectMovementAdjust)projectile2.m_TargetStatusEffects[0]) : null);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s") : "---";
		case UITooltip.StatFields.Text_Stats2:
			// A sticky chance of 0.4 shows as "40%".
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (projectile.m_ChanceToApplySticky * 100f).ToString("G4") + "%" : "---";
		case UITooltip.StatFields.Text_Stats3:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == statusEffectMovementAdjust)) ? (statusEffectMovementAdjust.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
