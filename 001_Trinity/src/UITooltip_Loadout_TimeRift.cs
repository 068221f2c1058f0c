/*
 * Shows a launcher loadout's projectile collider radius, the slow from its first target status
 * effect, and its lifetime. If either the projectile or that effect is missing, every field shows
 * "---", including fields the base tooltip would fill.
 */
using UnityEngine;

public class UITooltip_Loadout_TimeRift : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		projectile = loadoutLauncher.m_ProjectilePrefab;
		if ((bool)projectile && projectile.m_TargetStatusEffects != null && projectile.m_TargetStatusEffects.Length > 0)
		{
			// Index 0 must be a StatusEffectMovementAdjust, or the cast throws.
			statusEffectMovementAdjust = (StatusEffectMovementAdjust)projectile.m_TargetStatusEffects[0];
		}
		if (null == projectile || null == statusEffectMovementAdjust)
		{
			return "---";
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			Collider collider = projectile.collider;
			// The collider must be a SphereCollider or this cast throws; the radius is then
			// rounded to a whole number.
			SphereCollider sphereCollider = (SphereCollider)collider;
			if ((bool)sphereCollider)
			{
				return sphereCollider.radius.ToString("F0");
			}
			return "---";
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// A top-speed adjust of -0.3 shows as "30%".
			return (statusEffectMovementAdjust.m_TopSpeedAdjust * -100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
