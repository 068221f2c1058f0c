using UnityEngine;

/// <summary>
/// Shows the launcher projectile's area effect as a per-second restore rate, and sends every other
/// field to the base tooltip.
/// </summary>
public class UITooltip_Loadout_ManaFocus : UITooltip_Loadout
{	
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }

		LoadoutLauncher launcher =  (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = null != launcher ? launcher.m_ProjectilePrefab : null;
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile) { return "---"; }
			// The damage is negated and then divided by the tick interval, so -5 every 0.5 seconds
			// shows as "10/" plus the seconds suffix.
			return (projectile.m_AreaOfEffectEnergyDamage * -1 /projectile.m_AreaOfEffectFrequency ).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s", null);
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
