/*
 * Shows a launcher's projectile energy damage and lifetime as the first two tooltip stats.
 * Placeholders or a missing prefab show the dash, and the base tooltip handles other fields.
 */
using UnityEngine;

public class UITooltip_Loadout_KamiNoTori : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher Launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile protoMissile = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				return (null == protoMissile || LoadoutInstance.m_IsPlaceholder)
					? "---" : protoMissile.m_EnergyDamage.ToString("F0");
			}

			case StatFields.Text_Stats2:
			{
				// G4 keeps up to four significant digits, and the localized "Tooltip_s" text is
				// appended after them.
				return (null == protoMissile || LoadoutInstance.m_IsPlaceholder)
					? "---" : protoMissile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
