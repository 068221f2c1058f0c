using UnityEngine;

/// <summary>
/// Shows the percentage change applied by the first status effect on the launcher projectile's
/// targets, and the loadout's energy cost per second. Other fields go to the base tooltip.
/// </summary>
public class UITootip_Loadout_WudengsMantle : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }

		LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = null != launcher ? launcher.m_ProjectilePrefab : null;
		// The effect is null when there is no projectile or the target status effect array is
		// empty.
		StatusEffectEnergyDeltaAdjust statusEffect = null != projectile && projectile.m_TargetStatusEffects.Length > 0 ? (StatusEffectEnergyDeltaAdjust)projectile.m_TargetStatusEffects[0] : null;
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (null == statusEffect || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// The delta is negated before it becomes a percentage, so -0.2 shows as "20%".
			return (-statusEffect.m_DeltaAdjust * 100).ToString("F0")+ "%";
		case StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder) { return "---"; }
			// Energy cost per shot divided by cooldown gives the cost per second with up to four
			// significant digits, so 30 over 2 shows as "15/" plus the seconds suffix.
			return (LoadoutInstance.m_EnergyCostPerShot / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s", null);	
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
