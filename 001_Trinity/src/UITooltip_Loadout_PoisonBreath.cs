/*
 * Shows a launcher loadout's damage per cooldown, plus the area damage rate and lifetime of the
 * sticky projectile referenced by its projectile prefab; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_PoisonBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		// The sticky projectile is only reached through a non-null primary projectile, so either
		// missing link leaves it null and Stats2 and Stats3 show "---".
		Projectile projectile2 = ((!(null != projectile)) ? null : projectile.m_SpawnStickyProjectile);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s") : "---";
		case UITooltip.StatFields.Text_Stats2:
			// Area damage divided by area frequency, kept to two significant digits: 12 / 0.5 = 24
			// shows as "24/", while 7 / 3 shows as "2.3/", each followed by the translated
			// Tooltip_s text.
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile2)) ? (projectile2.m_AreaOfEffectEnergyDamage / projectile2.m_AreaOfEffectFrequency).ToString("G2") + "/" + LocalizationManager.Translate("Tooltip_s") : "---";
		case UITooltip.StatFields.Text_Stats3:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile2)) ? (projectile2.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
