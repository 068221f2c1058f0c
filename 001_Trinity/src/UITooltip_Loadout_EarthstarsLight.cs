/*
 * Shows a single-launcher loadout's projectile damage divided by its cooldown as the first stat
 * and leaves all other fields to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_EarthstarsLight : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutLauncher Launcher = LoadoutInstance as LoadoutLauncher;
		Projectile ProjectilePrefab = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // DPS
			if( LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefab ) { return "---"; }
			// With 30 damage and a 1.5 cooldown, this gives 20, formatted to at most four
			// significant digits. It is followed by a slash and the localized Tooltip_s text.
			return (ProjectilePrefab.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
