/*
 * Shows the area radius and area damage of a second-stage projectile for a multi-loadout. The
 * first child with a LoadoutLauncher gives a projectile prefab; slot 0 of that prefab's Hardpoints
 * holds another launcher, whose prefab is the projectile read here. Any missing link in that chain
 * leaves it null and the stats show "---", while a loadout with no children shows "---" for every
 * field.
 */
using UnityEngine;

public class UITooltip_Loadout_Supernova : UITooltip_Loadout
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
			if (null == loadoutLauncher)
			{
				loadoutLauncher = componentInChild.GetComponent<LoadoutLauncher>();
				if (null != loadoutLauncher)
				{
					Projectile m_ProjectilePrefab = loadoutLauncher.m_ProjectilePrefab;
					if (null != m_ProjectilePrefab)
					{
						Hardpoints component = m_ProjectilePrefab.GetComponent<Hardpoints>();
						if (null != component)
						{
							// Slot 0 of the hardpoint list must hold a LoadoutLauncher for the
							// cast to succeed, and the list must not be empty.
							LoadoutLauncher loadoutLauncher2 = (LoadoutLauncher)component.m_LoadoutPrefabs[0];
							if (null != loadoutLauncher2)
							{
								projectile = loadoutLauncher2.m_ProjectilePrefab;
							}
						}
					}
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
		// Only Stats2 and Stats3 are overridden; Stats1 and all other fields fall through to the
		// base tooltip.
		case UITooltip.StatFields.Text_Stats2:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? projectile.m_AreaOfEffectRadius.ToString("F0") : "---";
		case UITooltip.StatFields.Text_Stats3:
			return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? projectile.m_AreaOfEffectEnergyDamage.ToString("F0") : "---";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
