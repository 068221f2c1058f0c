/// <summary>
/// Shows the energy damage of the first launcher's projectile prefab under the loadout, and its
/// chance to apply status effects. Missing data or a placeholder gives "---".
/// </summary>
public class UITooltip_Loadout_Trick : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: energy damage
		// stat 2: chance to slow

		LoadoutLauncher[] Launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>( true );
		Projectile PrefabCandy = Launchers.Length > 0 ? Launchers[ 0 ].m_ProjectilePrefab : null;
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabCandy )
				{
					return "---";
				}
				return PrefabCandy.m_EnergyDamage.ToString( "G4" );
			case StatFields.Text_Stats2:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabCandy )
				{
					return "---";
				}
				// The chance is turned into a whole percent, e.g. 0.25 gives "25%".
				return ( PrefabCandy.m_ChanceToApplyStatusEffects * 100.0f ).ToString( "F0" ) + "%";
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
