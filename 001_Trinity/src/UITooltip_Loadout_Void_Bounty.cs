/*
 * Finds the heal children of a multi-part loadout and shows how much each restores: one fires on a
 * player's death, the other on a drone's. Children without LoadoutHeal are skipped.
 */
using UnityEngine;

public class UITooltip_Loadout_Void_Bounty : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		LoadoutMulti loadoutSpecificInstance = (LoadoutMulti)LoadoutInstance;
		
		LoadoutHeal healChildPlayer = null;
		LoadoutHeal healChildDrone = null;
		
		foreach(Transform child in loadoutSpecificInstance.transform)
		{
			LoadoutHeal tempLoadoutHeal = child.GetComponent<LoadoutHeal>();
			if(null != tempLoadoutHeal)
			{
				// The player flag is checked first, so a heal set for both kinds of death counts
				// only as the player heal. If several children share a kind, the last one wins.
				if(tempLoadoutHeal.m_FireOnOthersDeath.FireOnPlayerDeath != 0)
				{
					healChildPlayer = tempLoadoutHeal;
				}
				else if(tempLoadoutHeal.m_FireOnOthersDeath.FireOnDroneDeath != 0)
				{
					healChildDrone = tempLoadoutHeal;
				}
			}
		}
		
		
		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
				if( LoadoutInstance.m_IsPlaceholder || null == healChildPlayer)
					return "---";
				return  healChildPlayer.m_StaticHeal.ToString("F0");
			case StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder || null == healChildDrone)
					return "---";
				return  healChildDrone.m_StaticHeal.ToString("F0");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
