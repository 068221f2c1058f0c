/*
 * Shows a launcher loadout's energy damage per cooldown and its chance to apply status effects as
 * a percentage; other stat fields defer to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Fearswarm : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			// Energy damage divided by cooldown, e.g. 30 / 1.5 = 20, shown as "20/" plus the
			// translated Tooltip_s text.
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s") : "---";
		case UITooltip.StatFields.Text_Stats2:
			// The chance is multiplied by 100, so 0.25 becomes "25%".
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (projectile.m_ChanceToApplyStatusEffects * 100f).ToString("G4") + "%" : "---";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
