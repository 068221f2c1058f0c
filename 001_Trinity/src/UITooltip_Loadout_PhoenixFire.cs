/// <summary>
/// Follows a chain of prefabs to reach the fire projectile. It takes the first launcher with a
/// projectile under the multi loadout, then that projectile's Hardpoints, then the first loadout
/// prefab, then that prefab's first launcher. The fire projectile gives the flame damage, and the
/// sticky projectile it spawns gives the area damage rate and lifetime. A break in the chain up to
/// the fire projectile returns "---" for every field.
/// </summary>
public class UITooltip_Loadout_PhoenixFire : UITooltip_Loadout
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
		// non-null prefab wins.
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

		if ( null == PrefabFlame ) { return "---"; }
		Hardpoints PrefabHardpoints = PrefabFlame.GetComponent<Hardpoints>();
		if ( null == PrefabHardpoints ) { return "---"; }

		// The first hardpoint loadout prefab must be a LoadoutMulti for this cast to succeed.
		LoadoutMulti PrefabLoadout = (LoadoutMulti)PrefabHardpoints.m_LoadoutPrefabs[ 0 ];
		if ( null == PrefabLoadout ) { return "---"; }
		LoadoutLauncher[] PrefabLauncher = PrefabLoadout.GetComponentsInChildren<LoadoutLauncher>( true );
		// Only the first launcher found under the prefab loadout is used.
		if ( null == PrefabLauncher[ 0 ].m_ProjectilePrefab ) { return "---"; }

		Projectile PrefabFire = PrefabLauncher[ 0 ].m_ProjectilePrefab;
		Projectile PrefabScorch = null != PrefabFire ? PrefabFire.m_SpawnStickyProjectile : null;
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabFire )
				{
					return "---";
				}
				return PrefabFire.m_EnergyDamage.ToString( "G4" );
			case StatFields.Text_Stats2:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabScorch )
				{
					return "---";
				}
				// E.g. area damage 10 with frequency 0.5 gives "20/" plus the translated suffix.
				return ( PrefabScorch.m_AreaOfEffectEnergyDamage / PrefabScorch.m_AreaOfEffectFrequency ).ToString( "G4" ) +  "/" + LocalizationManager.Translate( "Tooltip_s" );
			case StatFields.Text_Stats3:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabScorch )
				{
					return "---";
				}
				return PrefabScorch.m_Lifetime.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
