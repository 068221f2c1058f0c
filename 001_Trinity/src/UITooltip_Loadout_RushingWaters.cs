/*
 * Shows four tooltip stats for a launcher loadout from its projectile prefab and the projectiles
 * under it. These are the base area damage and lifetime, the reverse wave's area damage, and an
 * energy delta adjust taken from a status effect.
 */
using UnityEngine;

public class UITooltip_Loadout_RushingWaters : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher Launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile baseProjectile = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		Projectile reverseWaveProjectile = null;
		StatusEffectEnergyDeltaAdjust energyStatusEffect = null;

		if (null != baseProjectile)
		{
			// The search includes the prefab itself and its inactive children, and later matches
			// replace earlier ones.
			Projectile[] getAllProjectiles = baseProjectile.GetComponentsInChildren<Projectile>(true);

			foreach (Projectile p in getAllProjectiles)
			{
				// Negative area damage marks the reverse wave. Any other projectile with target
				// effects supplies the energy effect, and its explicit cast requires a
				// StatusEffectEnergyDeltaAdjust.
				if (p.m_AreaOfEffectEnergyDamage < 0.0f)
				{
					reverseWaveProjectile = p;
				}
				else if (p.m_TargetStatusEffects.Length > 0)
				{
					energyStatusEffect = (StatusEffectEnergyDeltaAdjust) p.m_TargetStatusEffects[0];
				}
			}
		}

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				return (null == baseProjectile || LoadoutInstance.m_IsPlaceholder)
					? "---" : baseProjectile.m_AreaOfEffectEnergyDamage.ToString("F0");
			}

			case StatFields.Text_Stats2:
			{
				return (null == reverseWaveProjectile || LoadoutInstance.m_IsPlaceholder)
					? "---" : (reverseWaveProjectile.m_AreaOfEffectEnergyDamage * -1.0f).ToString("F0");
			}
			case StatFields.Text_Stats3:
			{
				return (null == baseProjectile || LoadoutInstance.m_IsPlaceholder)
					? "---" : baseProjectile.m_Lifetime.ToString("F0");
			}
			case StatFields.Text_Stats4:
			{
				// The adjust is scaled by -100, so a delta adjust of -0.3 shows as "30%".
				return (null == energyStatusEffect || LoadoutInstance.m_IsPlaceholder)
					? "---" : (energyStatusEffect.m_DeltaAdjust * -100.0f).ToString("F0") + "%";
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
