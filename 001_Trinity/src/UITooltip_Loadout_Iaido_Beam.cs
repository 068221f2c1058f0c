/*
 * Describes a build-up launcher in its tooltip. Damage is shown as a range from the first to the
 * last build-up projectile. The other slot shows the x size of the first projectile's box
 * collider.
 */
using UnityEngine;

public class UITooltip_Loadout_Iaido_Beam : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutSpecificInstance = (LoadoutLauncher)LoadoutInstance;	
		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
				if( null == loadoutSpecificInstance.m_BuildUpProjectilePrefab || loadoutSpecificInstance.m_BuildUpProjectilePrefab.Length <= 0 || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// With build-up damages 20, 35 and 60, the text reads "20-60". A single entry
				// gives "20-20".
				return  loadoutSpecificInstance.m_BuildUpProjectilePrefab[0].m_EnergyDamage.ToString("F0") + "-" + loadoutSpecificInstance.m_BuildUpProjectilePrefab[loadoutSpecificInstance.m_BuildUpProjectilePrefab.Length -1].m_EnergyDamage.ToString("F0");
			case StatFields.Text_Stats5:
				if( null == loadoutSpecificInstance.m_BuildUpProjectilePrefab || loadoutSpecificInstance.m_BuildUpProjectilePrefab.Length <= 0 || LoadoutInstance.m_IsPlaceholder )
					return "---";
				// The collider is cast to BoxCollider, and its x size is printed with no decimals.
				BoxCollider bc = (BoxCollider)(loadoutSpecificInstance.m_BuildUpProjectilePrefab[0] as Component).collider;
				if(null != bc)
				{
					return bc.size.x.ToString("F0");
				}
				return "---";
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
