/*
 * Fills three tooltip stats for a launcher loadout, using its projectile prefab and a child
 * projectile that is picked out by its negative area damage.
 */
using UnityEngine;

public class UITooltip_Loadout_ChurningSeas : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher Launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile protoMissile = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		Projectile reverseWaveProjectile = null;

		if (null != protoMissile)
		{
			// The search includes inactive children; the projectile with negative area damage
			// counts as the reverse wave, and a later match replaces an earlier one.
			Projectile[] getAllProjectiles = protoMissile.GetComponentsInChildren<Projectile>(true);
			
			foreach (Projectile p in getAllProjectiles)
			{
				if (p.m_AreaOfEffectEnergyDamage < 0.0f)
				{
					reverseWaveProjectile = p;
				}
			}
		}

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				return (null == protoMissile || LoadoutInstance.m_IsPlaceholder)
				? "---" : protoMissile.m_EnergyDamage.ToString("F0");
			}

			case StatFields.Text_Stats2:
			{
				// The value is negated for display, so an area damage of -40 shows as "40".
				return (null == reverseWaveProjectile || LoadoutInstance.m_IsPlaceholder)
					? "---" : (reverseWaveProjectile.m_AreaOfEffectEnergyDamage * -1.0f).ToString("F0");
			}
			case StatFields.Text_Stats3:
			{
				// F0 rounds the lifetime to whole units, so 2.6 shows as "3".
				return (null == protoMissile || LoadoutInstance.m_IsPlaceholder)
					? "---" : protoMissile.m_Lifetime.ToString("F0");
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
