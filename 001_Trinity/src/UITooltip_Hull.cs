using UnityEngine;

/// <summary>
/// specialization of tooltip general class (UITooltip) for hulls
/// </summary>
public class UITooltip_Hull : UITooltip
{
	/// <summary>
	/// formats hull instance stat enumeration into display string
	/// delegate to unity side via the hull instance for data sensitive to current level
	/// </summary>
	/// <param name="HullInstance"></param>
	/// <param name="EnumIndex"></param>
	/// <returns></returns>
	protected override string GetTooltipStatString(ShipUpgradePackage HullInstance, StatFields EnumIndex)
	{
		if(null == HullInstance)
		{
			return null;
		}
        // Passes the level stored by the base fill, so stats are formatted for the requested level
        // rather than the hull's active one.
        return HullInstance.GetTooltipStatString(EnumIndex, this.GetLevel());
	}

}
