/*
 * Builds tooltip stat text for a vorpal-line loadout by following a chain of prefabs. The vorpal
 * line's projectile carries Hardpoints, whose loadout 0 is a launcher. That launcher's projectile
 * is the shockwave, and the shockwave's sticky projectile is the lingering field. The stats come
 * from the vorpal line itself, the shockwave's first target effect and the sticky projectile.
 */
using UnityEngine;

public class UITooltip_Loadout_Future_Drive : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutVorpalLine loadoutVorpal = (LoadoutVorpalLine)LoadoutInstance;
		LoadoutLauncher loadoutLauncher = null;
		Projectile projectileLauncher = null;
		Projectile projectileShockwave = null;
		Projectile subShockwave = null;
		StatusEffectMovementAdjust movementAdjustLauncher = null;

		projectileLauncher = loadoutVorpal.m_ProjectilePrefab;
		if(null != projectileLauncher)
		{
			Hardpoints hp = projectileLauncher.GetComponent<Hardpoints>();
			if(null != hp)
			{
				loadoutLauncher = (LoadoutLauncher)hp.GetPrefabLoadout(0);
			}
		}
		// If any link up to the hardpoint launcher is missing, every field reads ---.
		if (null == loadoutLauncher)
			return "---";

		projectileShockwave = loadoutLauncher.m_ProjectilePrefab;

		if (null != projectileShockwave)
		{
			// The sticky and status-effect lookups may stay null. In that case only the fields
			// that need them show ---.
			subShockwave = projectileShockwave.m_SpawnStickyProjectile;

			if (projectileShockwave.m_TargetStatusEffects != null && projectileShockwave.m_TargetStatusEffects.Length > 0)
			{
				movementAdjustLauncher = (StatusEffectMovementAdjust)projectileShockwave.m_TargetStatusEffects[0];
			}
		}

		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == subShockwave)
				return "---";

			// Total damage is damage per tick times the number of ticks in the lifetime. For
			// example, 10 damage, a 3 s lifetime and a 0.5 s frequency give 10 × 6 = 60.
			float totalDamage = subShockwave.m_AreaOfEffectEnergyDamage * ( subShockwave.m_Lifetime / subShockwave.m_AreaOfEffectFrequency );
			return totalDamage.ToString("F0");

		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == loadoutVorpal)
				return "---";

			return loadoutVorpal.m_TempMaxSpeed.ToString("F0");

		case UITooltip.StatFields.Text_Stats3:
			if(LoadoutInstance.m_IsPlaceholder || null == movementAdjustLauncher)
				return "---";

			// A top speed adjust of -0.5 shows as 50%.
			return (movementAdjustLauncher.m_TopSpeedAdjust*-100).ToString("F0") + "%";

		case UITooltip.StatFields.Text_Stats4:
			if(LoadoutInstance.m_IsPlaceholder || null == movementAdjustLauncher)
				return "---";

			// This is the slow's own duration, separate from the vorpal line duration shown in
			// Stats5.
			return (movementAdjustLauncher.m_Duration).ToString("G4") + LocalizationManager.Translate("Tooltip_s");

		case UITooltip.StatFields.Text_Stats5:
			if(LoadoutInstance.m_IsPlaceholder || null == loadoutVorpal)
				return "---";

			return loadoutVorpal.m_Duration.ToString("G4")+ LocalizationManager.Translate("Tooltip_s");

		case UITooltip.StatFields.Text_Stats6:
			if (LoadoutInstance.m_IsPlaceholder || null == subShockwave)
				return "---";

			return subShockwave.m_Lifetime.ToString ("G4") + LocalizationManager.Translate ("Tooltip_s");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
