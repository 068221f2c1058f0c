/// <summary>
/// Shows a heal loadout's static heal, plus the area heal and radius of the projectile fired by a
/// LoadoutLauncher within the loadout's hierarchy. Rather than casting the loadout itself, it finds
/// both parts with GetComponentsInChildren.
/// </summary>
public class UITooltip_Loadout_Heal : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// Passing true includes inactive objects, and the search also covers the loadout's own
		// object; only the first result of each search is used.
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = ((componentsInChildren.Length <= 0) ? null : componentsInChildren[0]);
		LoadoutHeal[] componentsInChildren2 = LoadoutInstance.GetComponentsInChildren<LoadoutHeal>(true);
		LoadoutHeal loadoutHeal = ((componentsInChildren2.Length <= 0) ? null : componentsInChildren2[0]);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutHeal || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutHeal.m_StaticHeal.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher || null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// The area damage is negated for display, so a stored -40 shows as "40".
			return (0f - loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage).ToString("F0");
		case UITooltip.StatFields.Text_Stats3:
			if (null == loadoutLauncher || null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
