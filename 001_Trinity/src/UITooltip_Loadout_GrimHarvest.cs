/// <summary>
/// Shows the damage and speed of a launcher loadout's projectile prefab as whole numbers. A
/// placeholder or a missing prefab shows "---", and other fields go to the base tooltip.
/// </summary>
public class UITooltip_Loadout_GrimHarvest : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: dmg
		// stat 2: speed
		LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				// "F0" rounds to a whole number, e.g. 24.6 shows as "25".
				return Launcher.m_ProjectilePrefab.m_EnergyDamage.ToString( "F0" );
			case StatFields.Text_Stats2:
				if ( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				return Launcher.m_ProjectilePrefab.m_Speed.ToString( "F0" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
