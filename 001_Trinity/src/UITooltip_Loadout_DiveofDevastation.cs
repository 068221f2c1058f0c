/*
 * Reads two parts from the children of a multi-part loadout: a vorpal line for a duration, and the
 * first originator effect of a status-effect part for a drain percentage. Placeholder loadouts and
 * loadouts without children show dashes in every field before any lookup or base handling.
 */
using UnityEngine;

public class UITooltip_Loadout_DiveofDevastation : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		// Because this check comes before the switch, even fields the base class would fill show
		// dashes for placeholders.
		if( LoadoutInstance.m_IsPlaceholder ) { return "---"; }

		LoadoutMulti BaseClass = LoadoutInstance as LoadoutMulti;
		LoadoutVorpalLine VorpalLine = null;
		LoadoutStatusEffect StatusEffectPlayer = null;
		StatusEffectEnergyDeltaAdjust EnergyDrainPlayer = null;

		if( BaseClass.transform.childCount <= 0 ) { return "---"; }

		// StatusEffectPlayer is overwritten by every child without a vorpal line, but
		// EnergyDrainPlayer is only ever set, never cleared. The drain therefore comes from the
		// last child whose first originator effect exists; that value is null if the effect is
		// another type.
		foreach( Transform Child in BaseClass.transform ) {
			if( null != Child.GetComponent<LoadoutVorpalLine>() ) {
				VorpalLine = Child.GetComponent<LoadoutVorpalLine>();
			}
			else {
				StatusEffectPlayer = Child.GetComponent<LoadoutStatusEffect>();
				if( null != StatusEffectPlayer && StatusEffectPlayer.m_StatusEffectsOriginator.Length>0 ) {
					EnergyDrainPlayer = StatusEffectPlayer.m_StatusEffectsOriginator[0] as StatusEffectEnergyDeltaAdjust;
				}
			}
		}

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // Drain zone duration
			if( null == VorpalLine ) { return "---"; }
			return VorpalLine.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2: // Drain Percent
			if( null == EnergyDrainPlayer ) { return "---"; }
			// Negating turns a draining adjust into a positive figure: a delta adjust of -0.25
			// shows as 25%.
			return (-EnergyDrainPlayer.m_DeltaAdjust * 100).ToString("F0") + "%";

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
