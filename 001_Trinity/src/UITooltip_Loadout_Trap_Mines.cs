/*
 * Formats a launcher's projectile direct damage, area damage, area radius and lifetime, along with
 * the launcher's maximum active uses, into stats 1 to 5. A placeholder or missing prefab gives
 * "---", and other fields get the base-class text.
 */
using UnityEngine;

public class UITooltip_Loadout_Trap_Mines : UITooltip_Loadout
{
	//--------------------------
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		// The cast throws InvalidCastException if the loadout is not a LoadoutLauncher.
		LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
		
		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1:
				if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				return launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
			case UITooltip.StatFields.Text_Stats2:
				if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				return launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
			case UITooltip.StatFields.Text_Stats3:
				if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				return launcher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
			case UITooltip.StatFields.Text_Stats4:
				if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				// This value is read from the launcher rather than the prefab, but it is still
				// hidden when the prefab is missing.
				return launcher.m_MaxActiveUses.ToString("F0");
			case UITooltip.StatFields.Text_Stats5:
				if (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				// "G4" keeps up to four significant digits, so a lifetime of 30 shows "30" before
				// the translated suffix.
				return launcher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			default: return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
	//--------------------------
}
