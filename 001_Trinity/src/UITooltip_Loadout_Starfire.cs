/*
 * Shows the energy damage and lifetime of the projectile prefab held by a multi-loadout's first
 * LoadoutLauncher child; other fields go to the base tooltip. The cast requires the loadout to be
 * a LoadoutMulti, and a loadout with no children short-circuits to "---" for every field,
 * including those the base would otherwise handle.
 */
using UnityEngine;

public class UITooltip_Loadout_Starfire : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectile = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		LoadoutLauncher loadoutLauncher = null;
		LoadoutStatusEffect loadoutStatusEffect = null;
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		foreach (Transform componentInChild in loadoutMulti.transform)
		{
			// Only the first child carrying a LoadoutLauncher is used; later launcher children are
			// skipped once one is found, and a missing prefab makes both stats show "---".
			if (null == loadoutLauncher)
			{
				loadoutLauncher = componentInChild.GetComponent<LoadoutLauncher>();
				if (null != loadoutLauncher)
				{
					projectile = loadoutLauncher.m_ProjectilePrefab;
				}
			}
			if (null == statusEffectMovementAdjust)
			{
				loadoutStatusEffect = componentInChild.GetComponent<LoadoutStatusEffect>();
				if (null != loadoutStatusEffect && loadoutStatusEffect.m_StatusEffectsOriginator != null && loadoutStatusEffect.m_StatusEffectsOriginator.Length > 0)
				{
					statusEffectMovementAdjust = (StatusEffectMovementAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0];
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? projectile.m_EnergyDamage.ToString("F0") : "---";
		case UITooltip.StatFields.Text_Stats2:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
