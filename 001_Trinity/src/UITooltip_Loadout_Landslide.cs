/*
 * Reads a vorpal line loadout's projectile prefab and its first target status effect. It shows the
 * negated top speed adjust as a percentage, that effect's duration and the projectile's energy
 * damage.
 */
using UnityEngine;

public class UITooltip_Loadout_Landslide : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutVorpalLine LoadoutForTooltip = (LoadoutVorpalLine) LoadoutInstance;
		Projectile protoMissile = (null != LoadoutForTooltip) ? LoadoutForTooltip.m_ProjectilePrefab : null;
		// With as, a first effect of another type yields null, and so does an empty effects array;
		// the two stats that use the effect then show the dash.
		StatusEffectMovementAdjust statusEffectAdjust = (null != protoMissile && protoMissile.m_TargetStatusEffects.Length > 0)
			? protoMissile.m_TargetStatusEffects[0] as StatusEffectMovementAdjust : null;

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				// The adjust is negated before scaling, so -0.4 shows as "40%".
				return (LoadoutInstance.m_IsPlaceholder || null == statusEffectAdjust)
				? "---" : (-statusEffectAdjust.m_TopSpeedAdjust * 100.0f).ToString("F0") + "%";
			}

			case StatFields.Text_Stats2:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == statusEffectAdjust) 
					? "---" : statusEffectAdjust.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
			}
			case StatFields.Text_Stats3:
			{
				return (LoadoutInstance.m_IsPlaceholder || null == protoMissile)
					? "---" : protoMissile.m_EnergyDamage.ToString("F0");
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
