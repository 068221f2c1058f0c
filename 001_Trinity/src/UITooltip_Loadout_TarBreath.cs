/*
 * Builds three stats for a launcher loadout: the main projectile's damage per cooldown second, and
 * the sticky projectile's area damage rate and lifetime. Other fields use the base tooltip.
 */
using UnityEngine;


public class UITooltip_Loadout_TarBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;			
		}

		LoadoutLauncher itemInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != itemInstance) ? (Projectile)itemInstance.m_ProjectilePrefab : null;
        // The sticky projectile comes from the main projectile's prefab. If either is missing,
        // Stats2 and Stats3 show "---".
        Projectile stickyBullet = (null != projectile) ? (Projectile)projectile.m_SpawnStickyProjectile : null;


		// ----
		switch(EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1:
				// energy damage / cooldown
				if ((LoadoutInstance.m_IsPlaceholder) || (null == projectile))
				{
					return "---";
				}
				else
				{
					return (projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
				}
			case UITooltip.StatFields.Text_Stats2:
				// miasma dps = miasma damage / miasma cooldown (aka frequency)
				if ((LoadoutInstance.m_IsPlaceholder) || (null == stickyBullet))
				{
					return "---";
				}
				else
				{ 
					// Area damage divided by frequency: 8 damage at a frequency of 0.25 gives
					// "32", then "/" and the translated unit.
					return (stickyBullet.m_AreaOfEffectEnergyDamage / stickyBullet.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
				}
			case UITooltip.StatFields.Text_Stats3:
				// miasma life (lifetime)
				if ((LoadoutInstance.m_IsPlaceholder) || (null == stickyBullet))
				{
					return "---";
				}
				else
				{
					// The lifetime is followed directly by the unit, with no "/": 4.5 shows as
					// "4.5" and the unit.
					return stickyBullet.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
				}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
