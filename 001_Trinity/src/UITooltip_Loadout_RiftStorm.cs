/*
 * Shows the area damage rate of the projectile held by a multi-loadout's first launcher child for
 * the enum's zero-valued field; other fields go to the base tooltip, and a loadout with no
 * children shows "---" for every field, since that check runs before the field is examined.
 */
using UnityEngine;

public class UITooltip_Loadout_RiftStorm : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectile = null;
		LoadoutLauncher loadoutLauncher = null;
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
					projectile = loadoutLauncher.m_ProjectilePrefab;
				}
			}
		}
		UITooltip.StatFields statFields = EnumIndex;
		if (statFields != default(UITooltip.StatFields))
		{
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
		// Area damage over area frequency rounded to a whole number, e.g. 50 / 0.25 = 200 shows as
		// "200/" plus the translated Tooltip_s text.
		return (!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s") : "---";
	}
}
