/*
 * Builds tooltip stat text for a launcher whose projectile leaves a sticky mine. It shows the
 * direct hit damage, the mine's total area damage and lifetime, and the shot's range.
 */
using UnityEngine;

public class UITooltip_Loadout_Shoggspurt : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectileLauncher = loadoutLauncher.m_ProjectilePrefab;
		// The cast requires a launcher. A missing prefab leaves both projectiles null, which
		// blanks every handled field.
		Projectile projectileMine = (null != projectileLauncher) ? projectileLauncher.m_SpawnStickyProjectile : null;

		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncher)
							? "---"
							: projectileLauncher.m_EnergyDamage.ToString("F0");

		case UITooltip.StatFields.Text_Stats2:
			// A zero frequency is blanked so that it is never used as a divisor. Otherwise, 5
			// damage per tick over a 4 s lifetime at 0.5 s gives 5 × 8 = 40.
			if(LoadoutInstance.m_IsPlaceholder || null == projectileMine || 0 == projectileMine.m_AreaOfEffectFrequency)
				return "---";

			float totalDamage = projectileMine.m_AreaOfEffectEnergyDamage * ( projectileMine.m_Lifetime / projectileMine.m_AreaOfEffectFrequency );
			return totalDamage.ToString("F0");

		case UITooltip.StatFields.Text_Stats3:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileMine)
							? "---"
							: projectileMine.m_Lifetime.ToString("G4")+ LocalizationManager.Translate("Tooltip_s");

		case UITooltip.StatFields.Text_Stats4:
			// Range is speed times lifetime: 50 per second for 2 s gives 100.
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncher)
							? "---"
							: (projectileLauncher.m_Speed*projectileLauncher.m_Lifetime).ToString("F0");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
