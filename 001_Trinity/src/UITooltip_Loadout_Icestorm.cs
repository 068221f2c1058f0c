/*
 * Reports a launcher loadout's direct damage per cooldown and its chance to apply a sticky
 * projectile. It then reads the first target status effect of that sticky projectile, when it is a
 * movement adjustment, for an effect duration and a speed change. Each field checks only the part
 * it reads, so a prefab without a sticky projectile still shows DPS and chance.
 */
using UnityEngine;

public class UITooltip_Loadout_Icestorm : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutLauncher Launcher = LoadoutInstance as LoadoutLauncher;
		Projectile ProjectilePrefab = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		Projectile SpawnProjectilePrefab = (null != ProjectilePrefab) ? ProjectilePrefab.m_SpawnStickyProjectile : null;
		// Only the first target status effect is read. If it is another effect type the cast gives
		// null, and both effect fields show dashes.
		StatusEffectMovementAdjust AdjustEffect = (null != SpawnProjectilePrefab && SpawnProjectilePrefab.m_TargetStatusEffects.Length>0) ? SpawnProjectilePrefab.m_TargetStatusEffects[0] as StatusEffectMovementAdjust : null;

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // DPS
			if( LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefab ) { return "---"; }
			return (ProjectilePrefab.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2: // Chance
			if( LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefab ) { return "---"; }
			// The chance is stored as a fraction: 0.35 shows as 35%.
			return (ProjectilePrefab.m_ChanceToApplySticky * 100).ToString("G4") + "%";
		case UITooltip.StatFields.Text_Stats3: // Effect Duration
			if( LoadoutInstance.m_IsPlaceholder || null == AdjustEffect ) { return "---"; }
			// This is the movement effect's duration, not the sticky projectile's lifetime.
			return AdjustEffect.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats4: // Effect Drain
			if( LoadoutInstance.m_IsPlaceholder || null == AdjustEffect ) { return "---"; }
			// The top-speed adjust is scaled by 100 without negation, so -0.4 shows as -40%.
			return (AdjustEffect.m_TopSpeedAdjust * 100).ToString("G4") + "%";

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
