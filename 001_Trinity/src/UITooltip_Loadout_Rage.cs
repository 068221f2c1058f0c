/*
 * Looks up a status effect loadout and a launcher among the loadout's children. It shows the first
 * status effect's energy delta adjust, as a percentage or a percentage range, and the projectile's
 * area energy damage.
 */
using UnityEngine;

public class UITooltip_Loadout_Rage : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutStatusEffect statusEffectLoadout = Utilities.GetComponentInChildren<LoadoutStatusEffect>(LoadoutInstance.gameObject, true);
		LoadoutLauncher Launcher = Utilities.GetComponentInChildren<LoadoutLauncher>(LoadoutInstance.gameObject, true);
		StatusEffectEnergyDeltaAdjust statusEffect = (null != statusEffectLoadout && statusEffectLoadout.m_StatusEffectsOriginator.Length > 0)
			? statusEffectLoadout.m_StatusEffectsOriginator[0] as StatusEffectEnergyDeltaAdjust : null;
		Projectile missile = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				if (null == statusEffect || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}

				float minAdjust = statusEffect.m_DeltaAdjust;
				float maxAdjust = statusEffect.m_DeltaAdjust;

				// Only the first dynamic modifier is used; its two scalars turn the single adjust
				// into a low value and a high value.
				if (statusEffect.m_DynamicModifiers.Length > 0)
				{
					minAdjust *= Mathf.Min(statusEffect.m_DynamicModifiers[0].ScalarAtMin, statusEffect.m_DynamicModifiers[0].ScalarAtMax);
					maxAdjust *= Mathf.Max(statusEffect.m_DynamicModifiers[0].ScalarAtMin, statusEffect.m_DynamicModifiers[0].ScalarAtMax);
				}

				// A range is shown only when the high value exceeds the low one by more than
				// float.Epsilon. An adjust of 0.5 with scalars 0.5 and 2 gives "25% - 100%", while
				// equal scalars give a single value.
				return (maxAdjust > minAdjust + float.Epsilon)
					? (minAdjust * 100.0f).ToString("F0") + "% - " + (maxAdjust * 100.0f).ToString("F0") + "%"
					: (minAdjust * 100.0f).ToString("F0") + "%";
			}
			case StatFields.Text_Stats2:
			{
				return (null == missile || LoadoutInstance.m_IsPlaceholder)
					? "---" : missile.m_AreaOfEffectEnergyDamage.ToString("F0");
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
