/// <summary>
/// Shows the radius, lifetime, area-of-effect frequency and area heal of a launcher loadout's
/// projectile prefab. Text_Stats4 is not handled here, so it falls to the base tooltip along with
/// any other field.
/// </summary>
public class UITooltip_Loadout_Sanctuary : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The cast requires a LoadoutLauncher, and every case then reads its projectile prefab
		// directly.
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// N1 gives one decimal with group separators, so 1.5 shows as "x1.5" plus the
			// translated "Tooltip_s" suffix.
			return "x" + loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats5:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// A stored area damage of -25 shows as "25".
			return (0f - loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage).ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
