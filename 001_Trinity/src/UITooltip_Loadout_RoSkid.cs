/*
 * Builds tooltip stat text for a launcher loadout: its projectile's sphere radius and lifetime,
 * plus the loadout's charge count and recharge time.
 */
using UnityEngine;

public class UITooltip_Loadout_RoSkid : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectileLauncher = (null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null;
		// The as cast yields null for a collider that is not a sphere, so Stats1 then reads ---
		// instead of throwing.
		SphereCollider projectileRadius = (null != projectileLauncher) ? projectileLauncher.collider as SphereCollider : null;

		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileRadius)
							? "---"
							: projectileRadius.radius.ToString("F0");

		case UITooltip.StatFields.Text_Stats2:
			return (LoadoutInstance.m_IsPlaceholder || null == projectileLauncher)
							? "---"
							: projectileLauncher.m_Lifetime.ToString("G4")+ LocalizationManager.Translate("Tooltip_s");

		case UITooltip.StatFields.Text_Stats3:
			// The charge fields read the loadout itself, so they show even when the launcher has
			// no projectile prefab.
			return (LoadoutInstance.m_IsPlaceholder || null == LoadoutInstance)
							? "---"
							: LoadoutInstance.m_MaxCharges.ToString();

		case UITooltip.StatFields.Text_Stats4:
			// Charge time is formatted like the lifetime: G4 plus the translated seconds suffix.
			return (LoadoutInstance.m_IsPlaceholder || null == LoadoutInstance)
							? "---"
							: LoadoutInstance.m_ChargeTime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
