/// <summary>
/// Collects every LoadoutLauncher under the loadout, inactive ones included. The first one supplies
/// the candy projectile, whose spawned sticky projectile is the area candy. The launcher count is
/// shown as the number of candies.
/// </summary>
public class UITooltip_Loadout_Treat : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: candy damage
		// stat 2: candy AOE damage
		// stat 3: num candies

		LoadoutLauncher[] Launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>( true );
		LoadoutLauncher Launcher = Launchers.Length > 0 ? Launchers[ 0 ] : null;
		Projectile PrefabCandy = null != Launcher ? Launcher.m_ProjectilePrefab : null;
		Projectile PrefabAOECandy = null != PrefabCandy ? PrefabCandy.m_SpawnStickyProjectile : null;
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabCandy )
				{
					return "---";
				}
				// The damage is negated, e.g. -15 shows as "15".
				return ( -PrefabCandy.m_EnergyDamage ).ToString( "F0" );
			case StatFields.Text_Stats2:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabAOECandy )
				{
					return "---";
				}
				return ( -PrefabAOECandy.m_AreaOfEffectEnergyDamage ).ToString( "F0" );
			case StatFields.Text_Stats3:
				if ( LoadoutInstance.m_IsPlaceholder || null == Launchers )
				{
					return "---";
				}
				// This counts every launcher found, including ones without a projectile, e.g.
				// three launchers give "3".
				return Launchers.Length.ToString( "F0" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
