/*
 * Reads a launcher loadout's projectile prefab to show its damage and its lifetime as the range
 * stat; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_EmporersSpear : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutLauncher Launcher = LoadoutInstance as LoadoutLauncher;

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // Damage
			if( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// F0 rounds to a whole number, so 12.6 damage shows as 13.
			return Launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2: // Range
			if( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// The range line shows projectile lifetime, not a distance, with one decimal: 2.46
			// shows as 2.5, followed by the localized Tooltip_s text.
			return Launcher.m_ProjectilePrefab.m_Lifetime.ToString("F1") + LocalizationManager.Translate("Tooltip_s");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
