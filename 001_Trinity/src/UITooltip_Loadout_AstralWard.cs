/*
 * Builds tooltip stat text for a single-launcher loadout from its projectile prefab: the
 * projectile lifetime and the height of a box collider found under that projectile.
 */
using UnityEngine;

public class UITooltip_Loadout_AstralWard : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
			return null;

		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectileLauncher = (null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null;
		// Stats2 shows the box's y size. With no projectile or no box, it reads ---.
		BoxCollider boxNova = (null != projectileLauncher) ? Utilities.GetComponentInChildren< BoxCollider >( projectileLauncher.gameObject, true ) : null;

		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1:
				// F1 keeps one decimal, so a lifetime of 2.5 shows as 2.5 followed by the
				// translated seconds suffix.
				return (null == projectileLauncher || LoadoutInstance.m_IsPlaceholder) ? "---"
					: projectileLauncher.m_Lifetime.ToString("F1")+ LocalizationManager.Translate("Tooltip_s");

			case UITooltip.StatFields.Text_Stats2:
				return (null == boxNova || LoadoutInstance.m_IsPlaceholder) ? "---"
					: (boxNova.size.y).ToString("F0");
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
