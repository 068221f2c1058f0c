/*
 * Formats one tooltip stat for a launcher loadout: the zero-valued stat field shows the energy
 * damage of its projectile prefab, and every other field is left to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BoulderBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		UITooltip.StatFields statFields = EnumIndex;
		// Only the enum's zero value is handled here; G4 keeps four significant digits, so 123.456
		// shows as "123.5".
		if (statFields != default(UITooltip.StatFields))
		{
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
		return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? projectile.m_EnergyDamage.ToString("G4") : "---";
	}
}
