/*
 * Reads tooltip stats for a multi-loadout whose children hold a launcher and a status-effect
 * loadout. The first launcher child supplies the primary projectile, and the launcher in slot 0 of
 * that projectile's Hardpoints supplies a second projectile. The first status-effect child with a
 * non-empty originator list supplies a movement-adjust effect. The switch maps six stat fields
 * onto these three sources and shows "---" when the loadout is a placeholder or a source is
 * missing; a loadout with no children shows "---" for every field.
 */
using UnityEngine;

public class UITooltip_Loadout_Eclipse : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectile = null;
		Projectile projectile2 = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		LoadoutLauncher loadoutLauncher = null;
		LoadoutStatusEffect loadoutStatusEffect = null;
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		foreach (Transform componentInChild in loadoutMulti.transform)
		{
			// Once a launcher is found, later children are not checked for one; the GetComponent
			// call on its projectile needs the launcher's prefab to be set.
			if (null == loadoutLauncher)
			{
				loadoutLauncher = componentInChild.GetComponent<LoadoutLauncher>();
				if (null != loadoutLauncher)
				{
					projectile = loadoutLauncher.m_ProjectilePrefab;
					Hardpoints component = projectile.GetComponent<Hardpoints>();
					if (null != component)
					{
						// The cast requires the slot-0 loadout to be a LoadoutLauncher; its prefab
						// becomes the second projectile used by Stats2 to Stats4.
						LoadoutLauncher loadoutLauncher2 = (LoadoutLauncher)component.GetPrefabLoadout(0);
						if (null != loadoutLauncher2)
						{
							projectile2 = loadoutLauncher2.m_ProjectilePrefab;
						}
					}
				}
			}
			if (null == statusEffectMovementAdjust)
			{
				loadoutStatusEffect = componentInChild.GetComponent<LoadoutStatusEffect>();
				if (null != loadoutStatusEffect && loadoutStatusEffect.m_StatusEffectsOriginator != null && loadoutStatusEffect.m_StatusEffectsOriginator.Length > 0)
				{
					// Only the first originator effect is read, and the cast requires it to be a
					// StatusEffectMovementAdjust.
					statusEffectMovementAdjust = (StatusEffectMovementAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0];
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? projectile.m_AreaOfEffectEnergyDamage.ToString("F0") : "---";
		case UITooltip.StatFields.Text_Stats2:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile2)) ? projectile2.m_AreaOfEffectRadius.ToString("F0") : "---";
		case UITooltip.StatFields.Text_Stats3:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile2)) ? projectile2.m_AreaOfEffectEnergyDamage.ToString("F0") : "---";
		case UITooltip.StatFields.Text_Stats4:
			// G4 keeps four significant digits, so a frequency of 0.75 shows as "0.75" followed by
			// the translated Tooltip_s text.
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile2)) ? (projectile2.m_AreaOfEffectFrequency.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---";
		case UITooltip.StatFields.Text_Stats5:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---";
		case UITooltip.StatFields.Text_Stats6:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == statusEffectMovementAdjust)) ? (statusEffectMovementAdjust.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
