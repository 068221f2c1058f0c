/// <summary>
/// Shows the energy damage of a launcher loadout's projectile prefab in the first stat field. A
/// placeholder or a missing prefab gives "---", and every other field comes from the base tooltip.
/// </summary>
public class UITooltip_Loadout_HammerThrow : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: dmg

		LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
		Projectile PrefabHammer = null != Launcher ? Launcher.m_ProjectilePrefab : null;
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabHammer )
				{
					return "---";
				}
				// "G4" keeps fractions, e.g. 12.5 shows as "12.5".
				return PrefabHammer.m_EnergyDamage.ToString( "G4" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
