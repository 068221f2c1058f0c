/// <summary>
/// Takes the flame projectile from the first launcher under the multi loadout that has a projectile
/// prefab. The sticky projectile that flame spawns gives the area damage rate and the lifetime. A
/// missing piece blanks only the stats that need it, and other fields go to the base class.
/// </summary>
public class UITooltip_Loadout_SkyFire : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: flame damage
		// stat 2: sticky ao damage
		// stat 3: sticky duration
		LoadoutMulti LoadoutInstanceMulti = (LoadoutMulti)LoadoutInstance;
		// The true argument includes inactive children. The first launcher in this order with a
		// non-null prefab supplies the flame.
		LoadoutLauncher[] Launchers = LoadoutInstanceMulti.GetComponentsInChildren<LoadoutLauncher>( true );

		Projectile PrefabFlame = null;
		foreach ( LoadoutLauncher Launcher in Launchers )
		{
			if ( null != Launcher.m_ProjectilePrefab )
			{
				PrefabFlame = Launcher.m_ProjectilePrefab;
				break;
			}
		}
		Projectile PrefabScorch = null != PrefabFlame ? PrefabFlame.m_SpawnStickyProjectile : null;
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabFlame )
				{
					return "---";
				}
				return PrefabFlame.m_EnergyDamage.ToString( "G4" );
			case StatFields.Text_Stats2:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabScorch )
				{
					return "---";
				}
				// E.g. area damage 6 every 0.25 gives "24/" plus the translated suffix.
				return ( PrefabScorch.m_AreaOfEffectEnergyDamage / PrefabScorch.m_AreaOfEffectFrequency ).ToString( "G4" ) + "/" + LocalizationManager.Translate( "Tooltip_s" );
			case StatFields.Text_Stats3:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabScorch )
				{
					return "---";
				}
				return PrefabScorch.m_Lifetime.ToString( "G4" ) +  LocalizationManager.Translate( "Tooltip_s" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
