using UnityEngine;

/// <summary>
/// Shows stats for a launcher whose projectile may contain child projectiles that spawn a sticky
/// projectile. The main projectile supplies lifetime and damage per second, the sticky projectile
/// supplies its own damage rate, and the loadout supplies its charge count and charge time. All
/// lookups happen before the switch, and other fields go to the base tooltip.
/// </summary>
public class UITooltip_Loadout_LightningStorm : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }

		LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
		Projectile mainProj = null != launcher.m_ProjectilePrefab ? launcher.m_ProjectilePrefab : null;
		// GetComponentsInChildren also returns the main projectile itself, which is why the loop
		// below skips it.
		Projectile[] projList = null != mainProj ? mainProj.GetComponentsInChildren<Projectile>(true) : null;
		Projectile subProj = null;
		if ( null != projList && projList.Length > 0  )
		{
			foreach( Projectile item in projList)
			{
				// The value kept is the sticky projectile spawned by the first other projectile
				// that has one, not that child projectile itself, and the search stops at the
				// first match.
				if ( item != mainProj && null != item.m_SpawnStickyProjectile ) { subProj = item.m_SpawnStickyProjectile; break;};
			}
		}
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == mainProj) { return "---"; }
			return (mainProj.m_Lifetime).ToString("F0") + LocalizationManager.Translate("Tooltip_s", null);
		case StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == mainProj || mainProj.m_AreaOfEffectFrequency == 0) { return "---"; }
			// Damage over tick interval gives a rate with up to four significant digits, so 12
			// over 0.25 shows as "48/" plus the seconds suffix.
			return (mainProj.m_AreaOfEffectEnergyDamage / mainProj.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s", null);
		case StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == subProj || subProj.m_AreaOfEffectFrequency == 0) { return "---"; }
			// The sticky projectile's rate is rounded to a whole number instead.
			return (subProj.m_AreaOfEffectEnergyDamage /subProj.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s", null);
		case StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder || null == LoadoutInstance) { return "---"; }
			return  LoadoutInstance.m_MaxCharges.ToString();
		case StatFields.Text_Stats5:
			if (LoadoutInstance.m_IsPlaceholder || null == LoadoutInstance ) { return "---"; }
			// Charge time keeps up to four significant digits and is followed by the seconds
			// suffix.
			return  LoadoutInstance.m_ChargeTime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
