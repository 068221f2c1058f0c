/*
 * Finds status-effect loadouts under this loadout by name suffix. One ending "invuln" supplies the
 * duration; one ending "speed" supplies a movement adjustment shown as a percentage increase.
 * Other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ShadowForm : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;			
		}
		
		LoadoutStatusEffect invulnLoadout = null;
		StatusEffectMovementAdjust movementStatus = null;
		
		LoadoutStatusEffect [] statusLoadouts = LoadoutInstance.GetComponentsInChildren<LoadoutStatusEffect>(true);
		
		foreach (LoadoutStatusEffect loadout in statusLoadouts)
		{
			// Only loadouts whose first originator effect is present are considered. Names are
			// compared in lower case, and a later match of the same suffix replaces an earlier
			// one.
			if (null != loadout && 0 < loadout.m_StatusEffectsOriginator.Length && null != loadout.m_StatusEffectsOriginator[0])
			{
				string strName = loadout.name.ToLower();
				
				if (strName.EndsWith("invuln")) 
				{
					invulnLoadout = loadout;
				}
				else if (strName.EndsWith("speed")) 
				{
					// The "as" cast leaves movementStatus null if that effect is not a movement
					// adjustment, so the speed stat shows "---".
					movementStatus = loadout.m_StatusEffectsOriginator[0] as StatusEffectMovementAdjust;
				}
			}
		}
		
		// ----
		switch(EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1:
				// cloak duration
				if (LoadoutInstance.m_IsPlaceholder || (null == invulnLoadout))
				{
					return "---";
				}
				else
				{		
                    return invulnLoadout.m_DelayOnFire.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
				}
			case UITooltip.StatFields.Text_Stats2:
				// speed increase
				if (LoadoutInstance.m_IsPlaceholder || (null == movementStatus))
				{
					return "---";
				}
				else
				{		
					// The adjustment is a fraction: 0.25 shows as "+25%".
					return "+" + (movementStatus.m_TopSpeedAdjust * 100.0f).ToString("G4") + "%";
				}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
