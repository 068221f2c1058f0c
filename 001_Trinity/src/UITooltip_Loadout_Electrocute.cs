using UnityEngine;

/// <summary>
/// Turns a launcher's projectile settings into four tooltip stats: area radius, lifetime, tick
/// interval and damage per second. Each case checks for a projectile and a placeholder on its own,
/// and other fields go to the base tooltip.
/// </summary>
public class UITooltip_Loadout_Electrocute : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }

		LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{	
		case StatFields.Text_Stats1:
			if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			return launcher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		case StatFields.Text_Stats2:
			if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// Lifetime keeps up to four significant digits and ends with the localized seconds
			// suffix.
			return (launcher.m_ProjectilePrefab.m_Lifetime).ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
		case StatFields.Text_Stats3:
			if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) { return "---"; }
			// The frequency is shown with one decimal after an "x", for example "x0.5" plus the
			// seconds suffix.
			return "x" + (launcher.m_ProjectilePrefab.m_AreaOfEffectFrequency).ToString("N1") + LocalizationManager.Translate("Tooltip_s", null);		
		case StatFields.Text_Stats4:
			// A zero frequency shows "---" so that Stats4 never divides by zero.
			if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder || launcher.m_ProjectilePrefab.m_AreaOfEffectFrequency == 0 ) { return "---"; }
			// Damage per tick divided by the tick interval gives a per-second rate, so 40 over 0.5
			// shows as "80/" plus the seconds suffix.
			return (launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage / launcher.m_ProjectilePrefab.m_AreaOfEffectFrequency ).ToString("F0") + "/"  + LocalizationManager.Translate("Tooltip_s", null);
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
