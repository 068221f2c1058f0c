/*
 * Builds tooltip stat text for a launcher whose projectile carries child projectiles, one of which
 * spawns a sticky projectile. The main projectile gives the lifetime and a damage-per-second rate,
 * and the sticky projectile gives its own rate. The loadout itself gives the charge count and
 * recharge time.
 */
using UnityEngine;

public class UITooltip_Loadout_StormofHorrors : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectileLauncher = (null != loadoutLauncher.m_ProjectilePrefab) ? (Projectile)loadoutLauncher.m_ProjectilePrefab : null;
		// The search includes inactive children and the main projectile itself. The loop skips the
		// main projectile so that only a child's sticky spawn is used, and the first such child
		// wins.
		Projectile[] childprojectiles = (projectileLauncher != null) ? projectileLauncher.GetComponentsInChildren<Projectile>(true) : null;

		Projectile projectileLauncherA = null;

		if ( childprojectiles != null && childprojectiles.Length > 0 )
		{
			foreach ( Projectile p in childprojectiles )
			{
				if ( p != projectileLauncher && null != p.m_SpawnStickyProjectile )
				{
					projectileLauncherA = p.m_SpawnStickyProjectile;
					break;
				}
			}
		}

		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1:
				return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncher) ? "---"
					: projectileLauncher.m_Lifetime.ToString("F0")+ LocalizationManager.Translate("Tooltip_s");

			case UITooltip.StatFields.Text_Stats2:
				// Damage per second is damage per tick divided by the tick interval. For example,
				// 8 every 0.25 s shows as 32, followed by / and the translated seconds suffix. A
				// zero frequency is blanked.
				return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncher || 0 == projectileLauncher.m_AreaOfEffectFrequency) ? "---"
					: (projectileLauncher.m_AreaOfEffectEnergyDamage/projectileLauncher.m_AreaOfEffectFrequency).ToString("G4")+ "/" + LocalizationManager.Translate("Tooltip_s");

			case UITooltip.StatFields.Text_Stats3:
				// The sticky projectile's rate uses F0, so it rounds to a whole number, while the
				// main projectile's rate uses G4.
				return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncherA || 0 == projectileLauncherA.m_AreaOfEffectFrequency) ? "---"
					: (projectileLauncherA.m_AreaOfEffectEnergyDamage/projectileLauncherA.m_AreaOfEffectFrequency).ToString("F0")+ "/" + LocalizationManager.Translate("Tooltip_s");

			case UITooltip.StatFields.Text_Stats4:
				// The charge fields need only the loadout, not a projectile.
				return (null == LoadoutInstance || LoadoutInstance.m_IsPlaceholder) ? "---" : LoadoutInstance.m_MaxCharges.ToString();

			case UITooltip.StatFields.Text_Stats5:
				return (null == LoadoutInstance || LoadoutInstance.m_IsPlaceholder) ? "---" : LoadoutInstance.m_ChargeTime.ToString("G4")+LocalizationManager.Translate("Tooltip_s");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
