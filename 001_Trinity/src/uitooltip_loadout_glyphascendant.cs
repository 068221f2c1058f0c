/*
 * Shows the Glyph Ascendant's area damage per second and lifetime, both taken from the loadout's
 * own projectile prefab once the loadout is cast to LoadoutLauncher; other fields go to the base
 * tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_GlyphAscendant : UITooltip_Loadout
{

	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != launcher) ? launcher.m_ProjectilePrefab : null;
		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
                return (null == projectile || LoadoutInstance.m_IsPlaceholder)
                    ? "---"
                    : (projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency).ToString( "F0" ) + "/" + LocalizationManager.Translate("Tooltip_s");

            case StatFields.Text_Stats2:
                return (null == projectile || LoadoutInstance.m_IsPlaceholder)
                    ? "---"
                    : projectile.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");

			default:
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
