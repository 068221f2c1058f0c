/*
 * Builds tooltip text for a launcher loadout. The first field is its projectile's energy damage.
 * The second is a heal percentage, found by following the launcher's fire-on-others'-death loadout
 * into a LoadoutMulti and searching that multi's children for a LoadoutHeal.
 */
using UnityEngine;

public class UITooltip_Loadout_BattleChop : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		// When LoadoutToFire is set it must be a LoadoutMulti, or the cast throws; when it is
		// unset, the heal search is skipped.
		LoadoutMulti loadoutMulti = ((!(null != loadoutLauncher) || !(null != loadoutLauncher.m_FireOnOthersDeath.LoadoutToFire)) ? null : ((LoadoutMulti)loadoutLauncher.m_FireOnOthersDeath.LoadoutToFire));
		LoadoutHeal loadoutHeal = null;
		float healPercent = 0f;
		if (null != loadoutMulti)
		{
			// Only the first child with a LoadoutHeal is used. If no child has one, healPercent stays 0
			// and the field shows "0%" rather than a dash.
			foreach (Transform item in loadoutMulti.transform)
			{
				Transform transform = item;
				if (null == loadoutHeal)
				{
					loadoutHeal = transform.GetComponent<LoadoutHeal>();
					if (null != loadoutHeal)
					{
						// A heal fraction of 0.25 becomes 25 and shows as "25%".
						healPercent = loadoutHeal.m_PercentageHeal * 100f;
					}
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			// G4 keeps at most four significant digits, so 12.5 shows as "12.5".
			return projectile.m_EnergyDamage.ToString("G4");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return healPercent.ToString("G4") + "%";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
