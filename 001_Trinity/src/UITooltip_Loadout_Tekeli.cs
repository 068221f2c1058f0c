/*
 * Builds tooltip stat text for a launcher loadout from its projectile prefab: the slow and energy
 * percentages from its target status effects, its lifetime and its sphere collider radius.
 */
using UnityEngine;

public class UITooltip_Loadout_Tekeli : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		// The direct cast expects the prefab's collider to be a sphere.
		SphereCollider radiusLauncher = (null != loadoutLauncher.m_ProjectilePrefab) ? (SphereCollider)loadoutLauncher.m_ProjectilePrefab.collider : null;
		StatusEffectMovementAdjust movementAdjustLauncher = null;
		StatusEffectEnergyDeltaAdjust energyAdjustLauncher = null;

		if ((null != loadoutLauncher.m_ProjectilePrefab) && (null != loadoutLauncher.m_ProjectilePrefab.m_TargetStatusEffects))
		{
			// Effects are sorted by type, not by position. If several share a type, the last one
			// in the array wins, and effects of other types are ignored.
			foreach(StatusEffect s in loadoutLauncher.m_ProjectilePrefab.m_TargetStatusEffects)
			{
				if(s is StatusEffectMovementAdjust)
					movementAdjustLauncher = s as StatusEffectMovementAdjust;
				else if(s is StatusEffectEnergyDeltaAdjust)
					energyAdjustLauncher = s as StatusEffectEnergyDeltaAdjust;
			}
		}

		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1:
				// Negating the speed adjust makes a slow positive: -0.3 shows as 30%. A delta
				// adjust of 0.2 in Stats2 keeps its sign and shows as 20%.
				return (null == loadoutLauncher.m_ProjectilePrefab || null == movementAdjustLauncher || LoadoutInstance.m_IsPlaceholder) ? "---"
					: (-movementAdjustLauncher.m_TopSpeedAdjust*100).ToString("F0")+"%";

				case UITooltip.StatFields.Text_Stats2:
				return (null == loadoutLauncher.m_ProjectilePrefab || null == energyAdjustLauncher || LoadoutInstance.m_IsPlaceholder) ? "---"
						: (energyAdjustLauncher.m_DeltaAdjust*100).ToString("F0")+"%";

				case UITooltip.StatFields.Text_Stats3:
				return (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) ? "---"
					: loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4")+ LocalizationManager.Translate("Tooltip_s");

				case UITooltip.StatFields.Text_Stats4:
				// The radius reads --- when the prefab has no collider.
				return (null == loadoutLauncher.m_ProjectilePrefab || null == radiusLauncher || LoadoutInstance.m_IsPlaceholder) ? "---"
					: (radiusLauncher.radius).ToString("F0");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
