using UnityEngine;

/// <summary>
/// Follows a chain of prefabs from the loadout's first launcher to its projectile, then through
/// that projectile's Hardpoints to a second launcher and projectile, and then through the second
/// projectile's Hardpoints to a third launcher. The chain gives the energy pool maxima of the first
/// two projectiles, the second launcher's active-use limit and the third projectile's damage. Each
/// link is null when the link before it is null or its Hardpoints has no loadout prefabs, so a
/// broken chain leaves later values empty. Other fields go to the base tooltip.
/// </summary>
public class UITooltip_Loadout_SkyRip : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance) { return null; }
        LoadoutLauncher[] l_comps = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher launcher = l_comps.Length > 0 ? l_comps[0] : null;
		Projectile proj = null != launcher ? launcher.m_ProjectilePrefab : null;
		EnergyPool launcherPool = null != proj ? proj.GetComponent<EnergyPool>() : null;
		Hardpoints launcherHardpoints = null != proj? proj.GetComponent<Hardpoints>() : null;
		// Only the first loadout prefab on the Hardpoints is followed, and it is cast to a
		// launcher.
		LoadoutLauncher subnukeLauncher = null != launcherHardpoints && launcherHardpoints.m_LoadoutPrefabs.Length > 0 ? (LoadoutLauncher)launcherHardpoints.m_LoadoutPrefabs[0] : null;
		// The count defaults to 0 when the second launcher is missing, so Stats2 then shows "0"
		// instead of "---".
		int maxActiveCount =  null != subnukeLauncher ?  subnukeLauncher.m_MaxActiveUses : 0;
		Projectile subnukeProj = null != subnukeLauncher ? subnukeLauncher.m_ProjectilePrefab : null;
		EnergyPool subnukePool = null != subnukeProj ? subnukeProj.GetComponent<EnergyPool>() : null;
		Hardpoints subnukeHardpoints = null != subnukeProj ? subnukeProj.GetComponent<Hardpoints>() : null;
		// The third link follows the same rule, using the second projectile's Hardpoints.
		LoadoutLauncher ripPiercingLauncher = null != subnukeHardpoints && subnukeHardpoints.m_LoadoutPrefabs.Length > 0 ? (LoadoutLauncher)subnukeHardpoints.m_LoadoutPrefabs[0] : null;
		Projectile ripPiercingProj = null != ripPiercingLauncher ? ripPiercingLauncher.m_ProjectilePrefab : null;
		switch (EnumIndex)
		{
		case StatFields.Text_Stats1:
			if (null == launcher || launcher.m_IsPlaceholder || null == launcherPool) { return "---"; }
			// The energy pool maximum of the first projectile is rounded to a whole number.
			return launcherPool.m_Max.ToString("F0");
		case StatFields.Text_Stats2:
			if (null == launcher || launcher.m_IsPlaceholder ) { return "---"; }
			return maxActiveCount.ToString("F0");
		case StatFields.Text_Stats3:
			if (null == launcher || launcher.m_IsPlaceholder || null == ripPiercingProj ) { return "---"; }
			return ripPiercingProj.m_EnergyDamage.ToString("F0");
		case StatFields.Text_Stats4:
			if (null == launcher || launcher.m_IsPlaceholder || null == subnukePool) { return "---"; }
			return	subnukePool.m_Max.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
