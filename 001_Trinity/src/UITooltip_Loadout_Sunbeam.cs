/*
 * Shows a launcher loadout's projectile energy damage divided by the loadout's cooldown as the
 * first tooltip stat, followed by "/" and the localized suffix.
 */
using UnityEngine;

public class UITooltip_Loadout_Sunbeam : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher Launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile MissileBase = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				// A damage of 5 with a cooldown of 0.25 gives "20".
				return (LoadoutInstance.m_IsPlaceholder || null == MissileBase)
					? "---" : (MissileBase.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s", null);
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
