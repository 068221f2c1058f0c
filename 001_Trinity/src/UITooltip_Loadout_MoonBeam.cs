/*
 * Shows a launcher loadout's energy damage per cooldown for the enum's zero-valued stat field and
 * leaves every other field to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_MoonBeam : UITooltip_Loadout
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
		if (statFields != default(UITooltip.StatFields))
		{
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
		// For damage 45 and cooldown 2 this gives "22.5/" followed by the translated Tooltip_s
		// text; placeholders show "---".
		return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s") : "---";
	}
}
