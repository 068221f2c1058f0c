/*
 * Builds tooltip stat text for a launcher loadout from its projectile prefab: the sphere collider
 * radius, the slow percentage from its first target effect, and its lifetime.
 */
using UnityEngine;

public class UITooltip_Loadout_Flux_Hole : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectileLauncher = null;
		StatusEffectMovementAdjust movementAdjustLauncher = null;

		projectileLauncher = loadoutLauncher.m_ProjectilePrefab;
		if(null != projectileLauncher)
		{
			if ( projectileLauncher.m_TargetStatusEffects != null && projectileLauncher.m_TargetStatusEffects.Length > 0 )
			{
				movementAdjustLauncher = (StatusEffectMovementAdjust) projectileLauncher.m_TargetStatusEffects[0];
			}
		}

		// Without a projectile or a movement adjust, every field reads ---, including those the
		// base tooltip would fill.
		if ((null == projectileLauncher) || (null == movementAdjustLauncher))
			return "---";

		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if(LoadoutInstance.m_IsPlaceholder)
				return "---";

			// The direct cast expects the prefab's collider to be a sphere.
			SphereCollider radius = (SphereCollider)projectileLauncher.collider;
			if(null != radius)
				return radius.radius.ToString("F0");
			else
				return "---";

		case UITooltip.StatFields.Text_Stats2:
			if(LoadoutInstance.m_IsPlaceholder)
				return "---";

			// Negating turns a speed cut into a positive percentage: -0.4 shows as 40%.
			return (movementAdjustLauncher.m_TopSpeedAdjust*-100).ToString("F0") + "%";

		case UITooltip.StatFields.Text_Stats3:
			if(LoadoutInstance.m_IsPlaceholder)
				return "---";

			return projectileLauncher.m_Lifetime.ToString("G4")+ LocalizationManager.Translate("Tooltip_s");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
