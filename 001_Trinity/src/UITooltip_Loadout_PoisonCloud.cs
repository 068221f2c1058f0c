/*
 * Shows a launcher loadout's direct damage and projectile lifetime, plus the area damage rate and
 * lifetime of the projectile's sticky projectile; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_PoisonCloud : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The cast requires a LoadoutLauncher; each case rereads the prefab rather than holding it
		// in a local.
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == loadoutLauncher.m_ProjectilePrefab)) ? loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0") : "---";
		case UITooltip.StatFields.Text_Stats2:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == loadoutLauncher.m_ProjectilePrefab)) ? (loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---";
		case UITooltip.StatFields.Text_Stats3:
			// The && chain short-circuits, so the sticky projectile is only read once the prefab
			// is known to exist; the rate is area damage over area frequency in three significant
			// digits, e.g. 10 / 0.3 shows as "33.3/" plus the translated Tooltip_s text.
			return (!LoadoutInstance.m_IsPlaceholder && !(null == loadoutLauncher.m_ProjectilePrefab) && !(null == loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile)) ? (loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile.m_AreaOfEffectEnergyDamage / loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile.m_AreaOfEffectFrequency).ToString("G3") + "/" + LocalizationManager.Translate("Tooltip_s") : "---";
		case UITooltip.StatFields.Text_Stats4:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == loadoutLauncher.m_ProjectilePrefab) && !(null == loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile)) ? (loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
