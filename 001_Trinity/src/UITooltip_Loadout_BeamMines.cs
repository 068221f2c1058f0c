/// <summary>
/// Shows a launcher loadout's maximum charges and the energy damage of a second-stage projectile.
/// The launcher's projectile prefab must carry Hardpoints whose first loadout prefab is a
/// LoadoutLauncher, and that launcher's projectile supplies the damage.
/// </summary>
public class UITooltip_Loadout_BeamMines : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Hardpoints hardpoints = ((!(loadoutLauncher != null) || !(loadoutLauncher.m_ProjectilePrefab != null)) ? null : loadoutLauncher.m_ProjectilePrefab.GetComponent<Hardpoints>());
		// Only the first hardpoint loadout is read, and it must be a LoadoutLauncher or the cast
		// throws; an empty list leaves the damage field as "---".
		LoadoutLauncher loadoutLauncher2 = ((!(hardpoints != null) || hardpoints.m_LoadoutPrefabs.Length <= 0) ? null : ((LoadoutLauncher)hardpoints.m_LoadoutPrefabs[0]));
		Projectile projectile = ((null != loadoutLauncher2) ? loadoutLauncher2.m_ProjectilePrefab : null);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_MaxCharges.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
