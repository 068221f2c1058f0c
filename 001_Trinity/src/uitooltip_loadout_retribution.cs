/*
 * Lists the Retribution loadout's five build-up area damages, taken from the first child carrying
 * a LoadoutLauncher under the loadout cast to LoadoutMulti. Up to five build-up prefabs are copied
 * into a fixed array. The stat shows values only when the launcher holds exactly five prefabs and
 * the loadout is not a placeholder, and other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Retribution : UITooltip_Loadout
{

	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutMulti multi = (LoadoutMulti)LoadoutInstance;
		LoadoutLauncher multiLauncher = null;

        // A loadout with no children returns "---" for every field, including the ones the base
        // tooltip would handle.
        if (multi.transform.childCount <= 0)
        {
            return "---";
        }

        Projectile[] projectiles = new Projectile[5];
        foreach (Transform t in multi.transform)
        {
            // Once a launcher is found, later children are skipped.
            if (null == multiLauncher)
            {
                multiLauncher = t.GetComponent<LoadoutLauncher>();
                if (null != multiLauncher)
                {
                    // The loop stops at the shorter of the prefab list and the five slots, so any
                    // extra prefabs are dropped.
                    for (int pIter = 0; pIter < multiLauncher.m_BuildUpProjectilePrefab.Length && pIter < projectiles.Length; ++pIter)
                    {
                        projectiles[pIter] = multiLauncher.m_BuildUpProjectilePrefab[pIter];
                    }
                }
            }

        }

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
                return (multiLauncher.m_BuildUpProjectilePrefab.Length != 5 || LoadoutInstance.m_IsPlaceholder)
                    ? "---"
                    : projectiles[0].m_AreaOfEffectEnergyDamage.ToString("F0") + "/" +
                    projectiles[1].m_AreaOfEffectEnergyDamage.ToString("F0") + "/" +
                    projectiles[2].m_AreaOfEffectEnergyDamage.ToString("F0") + "/" +
                    projectiles[3].m_AreaOfEffectEnergyDamage.ToString("F0") + "/" +
                    projectiles[4].m_AreaOfEffectEnergyDamage.ToString("F0") + string.Empty;

			default:
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
