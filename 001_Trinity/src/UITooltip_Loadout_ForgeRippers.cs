/*
 * Shows the direct energy damage of the projectile fired by the first LoadoutLauncher child of a
 * LoadoutMulti, rounded to a whole number. Other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ForgeRippers : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;			
		}

		LoadoutMulti itemInstance = (LoadoutMulti)LoadoutInstance;
		Projectile projectile = null;
        LoadoutLauncher loadoutInstance = null;

		// With no children, every field returns "---", even those the base would fill.
		if (itemInstance.transform.childCount <= 0)
        {
            return "---";
        }

		// The growth weapon has a bubble subobject to search through.
		foreach (Transform childTransform in itemInstance.transform)
		{
			// Only the first child carrying a LoadoutLauncher is used. Later launchers are
			// ignored.
			if (null == loadoutInstance)
			{
				loadoutInstance = childTransform.GetComponent<LoadoutLauncher>();

				if (null != loadoutInstance)
				{
					projectile = loadoutInstance.m_ProjectilePrefab;
				}
			}
		}


	    // ----
	    switch (EnumIndex)
	    {
	        case UITooltip.StatFields.Text_Stats1:
			    // bubble energyDamage
			    if ((LoadoutInstance.m_IsPlaceholder) || (null == projectile))
			    {
                   return "---";
			    }
				else
				{
					return projectile.m_EnergyDamage.ToString("F0");
				}
		}

	    return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}



}
