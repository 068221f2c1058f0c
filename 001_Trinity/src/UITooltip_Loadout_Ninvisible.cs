/*
 * Pulls warp distance and cloak time from the child loadouts of a multi-part loadout for its
 * tooltip. With no children, every slot shows "---".
 */
using UnityEngine;

public class UITooltip_Loadout_Ninvisible : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		LoadoutMulti loadoutSpecificInstance = (LoadoutMulti)LoadoutInstance;
		
		LoadoutCloak cloakChild = null;
		LoadoutWarpDrive warpDriveChild = null;
		
		if(loadoutSpecificInstance.transform.childCount > 0)
		{
			// A child with a LoadoutCloak becomes the cloak. Every other child overwrites the
			// warp-drive reference, so the last non-cloak child decides it, even when that child
			// has no LoadoutWarpDrive.
			foreach(Transform child in loadoutSpecificInstance.transform)
			{
					if(null != child.GetComponent<LoadoutCloak>())
					{
						cloakChild = child.GetComponent<LoadoutCloak>();
					}
					else
					{
						warpDriveChild = child.GetComponent<LoadoutWarpDrive>();
					}
			}
		}
		else
		{
			return "---";
		}
		
		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
				if( LoadoutInstance.m_IsPlaceholder || null == warpDriveChild)
					return "---";
				return  warpDriveChild.m_MaxWarpDistance.ToString("F0");
			case StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder || null == cloakChild)
					return "---";
				return  cloakChild.m_CloakTime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
