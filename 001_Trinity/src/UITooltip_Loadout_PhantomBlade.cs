/// <summary>
/// Shows the damage of a launcher loadout's projectile prefab and the share of damage it returns. A
/// placeholder or a missing prefab gives "---".
/// </summary>
public class UITooltip_Loadout_PhantomBlade : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: dmg
		// stat 2: damage returned
		LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				return Launcher.m_ProjectilePrefab.m_EnergyDamage.ToString( "F0" );
			case StatFields.Text_Stats2:
				if ( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				// The fraction is turned into a whole percent, e.g. 0.3 gives "30%".
				return ( Launcher.m_ProjectilePrefab.m_PercentDmgReturned * 100.0f ).ToString( "F0" ) + "%";
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
