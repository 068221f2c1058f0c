/*
 * Shows a launcher loadout's projectile damage and speed, plus the top-speed change and duration
 * of the projectile's first target status effect; placeholders or missing parts show "---", and
 * other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ShieldBash : UITooltip_Loadout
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
		if (null != projectile)
		{
			// Only index 0 is read, and it must be a StatusEffectMovementAdjust or the cast
			// throws; an empty array leaves the last two fields as "---".
			statusEffectMovementAdjust = ((projectile.m_TargetStatusEffects.Length <= 0) ? null : ((StatusEffectMovementAdjust)projectile.m_TargetStatusEffects[0]));
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Speed.ToString("F0");
		case UITooltip.StatFields.Text_Stats3:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// A top-speed adjust of -0.5 shows as "-50%".
			return (statusEffectMovementAdjust.m_TopSpeedAdjust * 100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats4:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// F0 rounds the duration, so 2.6 shows as "3" before the seconds suffix.
			return statusEffectMovementAdjust.m_Duration.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
