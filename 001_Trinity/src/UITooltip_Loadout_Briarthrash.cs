/*
 * Shows a launcher loadout's projectile area-of-effect energy damage as the first tooltip stat,
 * with up to four significant digits, and leaves every other stat field to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Briarthrash : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;			
		}

		// The cast needs a LoadoutLauncher: any other loadout type throws InvalidCastException.
		LoadoutLauncher itemInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != itemInstance) ? (Projectile)itemInstance.m_ProjectilePrefab : null;


	    // ----
	    switch (EnumIndex)
	    {
	        case UITooltip.StatFields.Text_Stats1:
			    // AoE EnergyDamage
			    if ((LoadoutInstance.m_IsPlaceholder) || (null == projectile))
			    {
		            return "---";
			    }
				else
				{
			        return projectile.m_AreaOfEffectEnergyDamage.ToString("G4");
				}
		}

	    return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
