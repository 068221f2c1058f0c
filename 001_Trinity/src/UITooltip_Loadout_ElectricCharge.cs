/*
 * Reads two stats from the children of a LoadoutMulti: area-of-effect damage from a child
 * LoadoutLauncher's projectile, and maximum warp distance from a child LoadoutWarpDrive. Other
 * fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ElectricCharge : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutMulti itemInstance = (LoadoutMulti)LoadoutInstance;
        LoadoutLauncher bubbleInstance = null;

		LoadoutWarpDrive warpDriveInstance = null;
		
		Projectile origProjectile = null;


        // With no children, every field returns "---", including fields the base would otherwise
        // fill.
        if (itemInstance.transform.childCount <= 0)
        {
            return "---";
        }

        // The growth weapon has a bubble subobject to search through.
        foreach (Transform childTransform in itemInstance.transform)
        {
            if (childTransform.GetComponent<LoadoutLauncher>() != null)
            {
                bubbleInstance = (LoadoutLauncher)childTransform.GetComponent<LoadoutLauncher>();
            }
			else
			{
				warpDriveInstance = childTransform.GetComponent<LoadoutWarpDrive>();
			}
        }

		if (bubbleInstance != null)
		{
			origProjectile = (Projectile)bubbleInstance.m_ProjectilePrefab;
		}


        // ----
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                // bubbleInstance->m_ProjectilePrefab-> m_AreaOfEffectEnergyDamage
                if ((LoadoutInstance.m_IsPlaceholder) || (null == origProjectile))
                {
                    return "---";
                }
                else
                {                    
                    // "F0" rounds to a whole number: 12.6 shows as "13".
                    return origProjectile.m_AreaOfEffectEnergyDamage.ToString("F0");
                }
			case UITooltip.StatFields.Text_Stats2:
                // m_MaxWarpDistance
                if ((LoadoutInstance.m_IsPlaceholder) || (null == warpDriveInstance))
                {
                    return "---";
                }
                else
                {                 
				    return warpDriveInstance.m_MaxWarpDistance.ToString("F0");
                }
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }



}
