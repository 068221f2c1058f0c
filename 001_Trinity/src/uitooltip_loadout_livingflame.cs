/*
 * Shows four Living Flame stats from the loadout cast to LoadoutLauncher: projectile damage,
 * projectile lifetime, magnetize distance, and the launcher's maximum charges. Each shows "---"
 * for a placeholder or when no projectile prefab is set, and other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Livingflame : UITooltip_Loadout
{

	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
				return (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    ? "---"
				    : launcher.m_ProjectilePrefab.m_EnergyDamage.ToString( "F0" );

			case StatFields.Text_Stats2:
				return (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
					? "---"
					: launcher.m_ProjectilePrefab.m_Lifetime.ToString( "G4" ) + LocalizationManager.Translate("Tooltip_s");

			case StatFields.Text_Stats3:
                return (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    ? "---"
                    : launcher.m_ProjectilePrefab.m_MagnetizeDistance.ToString( "F0" );

            case StatFields.Text_Stats4:
                return (null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    ? "---"
				    : launcher.m_MaxCharges.ToString("F0");

			default:
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
