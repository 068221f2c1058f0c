/*
 * Finds the area energy damage of a launcher loadout's nested projectile: the launcher's
 * projectile carries Hardpoints whose slot 0 is a multi-loadout, and the first launcher inside it
 * whose projectile deals area damage supplies the figure, shown for the enum's zero-valued field.
 */
using UnityEngine;

public class UITooltip_Rollover_MeteorShower : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile m_ProjectilePrefab = loadoutLauncher.m_ProjectilePrefab;
		LoadoutMulti loadoutMulti = null;
		if (m_ProjectilePrefab != null)
		{
			Hardpoints component = m_ProjectilePrefab.GetComponent<Hardpoints>();
			if (component != null)
			{
				loadoutMulti = (LoadoutMulti)component.m_LoadoutPrefabs[0];
			}
		}
		Projectile projectile = null;
		if (loadoutMulti != null)
		{
			LoadoutLauncher[] componentsInChildren = loadoutMulti.GetComponentsInChildren<LoadoutLauncher>(true);
			foreach (LoadoutLauncher loadoutLauncher2 in componentsInChildren)
			{
				projectile = loadoutLauncher2.m_ProjectilePrefab;
				if (projectile != null)
				{
					if (projectile.m_AreaOfEffectEnergyDamage > 0f)
					{
						break;
					}
					// A projectile without area damage is dropped, so after the loop the variable
					// holds either a qualifying projectile or null; e.g. launchers with area
					// damage 0 and then 40 yield "40".
					projectile = null;
				}
			}
		}
		UITooltip.StatFields statFields = EnumIndex;
		if (statFields != default(UITooltip.StatFields))
		{
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
		return (!(null != projectile) || loadoutLauncher.m_IsPlaceholder) ? "---" : projectile.m_AreaOfEffectEnergyDamage.ToString("F0");
	}
}
