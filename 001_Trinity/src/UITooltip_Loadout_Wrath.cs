/// <summary>
/// Lists the energy-delta adjusts of a status-effect loadout. For each build-up entry, the first
/// effect is cast to StatusEffectEnergyDeltaAdjust, and the adjusts are shown as percentages joined
/// by "/".
/// </summary>
public class UITooltip_Loadout_Wrath : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		LoadoutStatusEffect LoadOut = (LoadoutStatusEffect) LoadoutInstance;
		if ( null == LoadOut ) { return null; }

		int LoadoutLength = LoadOut.m_BuildUpEffectsOriginator.Length;
		StatusEffectEnergyDeltaAdjust[] Effects = new StatusEffectEnergyDeltaAdjust[ LoadoutLength ];
		for ( int Index = 0; Index < LoadoutLength; ++Index )
		{
			// Each entry's Effects must hold at least one element, and the first must be a
			// StatusEffectEnergyDeltaAdjust, or this cast fails.
			Effects[ Index ] = (StatusEffectEnergyDeltaAdjust) LoadOut.m_BuildUpEffectsOriginator[ Index ].Effects[ 0 ];
		}

		// stat 1: health multiplier
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				// An empty build-up array gives "---".
				if ( null == Effects || 0 == Effects.Length || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				string Data = string.Empty;
				for ( int Index = 0; Index < Effects.Length; ++Index )
				{
					if ( null != Effects[ Index ] ) 
					{
						if ( 0 < Index )
							Data += "/";

						// Null effects are skipped. E.g. adjusts of 0.1, 0.25 and 0.5 give
						// "10%/25%/50%".
						Data += ( Effects[ Index ].m_DeltaAdjust * 100.0f ).ToString( "F0" ) + "%";
					}
				}
				return Data;
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
