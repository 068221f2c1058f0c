/*
 * Builds three stats for a launcher loadout: the main projectile's damage per second, and the
 * damage per second and lifetime of the sticky projectile that the main projectile spawns. Other
 * fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_InnerFire : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;			
		}

		LoadoutLauncher itemInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != itemInstance) ? (Projectile)itemInstance.m_ProjectilePrefab : null;
        Projectile leftOverBullet = (null != projectile) ? (Projectile)projectile.m_SpawnStickyProjectile : null;


	    // ----
	    switch (EnumIndex)
	    {
	        case UITooltip.StatFields.Text_Stats1:
			    // energy damage / cooldown
			    if ((LoadoutInstance.m_IsPlaceholder) || (null == projectile))
			    {
                    return "---";
			    }
				else
				{
					// Damage per second: 30 damage with a cooldown of 0.5 gives "60", then "/" and
					// the translated unit.
					return (projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
				}
			case UITooltip.StatFields.Text_Stats2:
				// miasma dps = miasma damage / miasma cooldown (aka frequency)
				if ((LoadoutInstance.m_IsPlaceholder) || (null == leftOverBullet))
				{
                    return "---";
				}
			    else
			    {
					// Area damage divided by its frequency: 10 damage at a frequency of 0.5 gives
					// "20".
					return (leftOverBullet.m_AreaOfEffectEnergyDamage / leftOverBullet.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
	            }
			case UITooltip.StatFields.Text_Stats3:
				// miasma life (lifetime)
				if ((LoadoutInstance.m_IsPlaceholder) || (null == leftOverBullet))
				{
                    return "---";
				}
			    else
			    {
					// Here the unit follows the lifetime directly, with no "/".
					return leftOverBullet.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
	            }
        }

	    return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}


}
