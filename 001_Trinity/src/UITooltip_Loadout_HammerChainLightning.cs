/// <summary>
/// Reports the area damage of a launcher's projectile prefab. The number of jumps comes from the
/// propagation charges of the sticky projectile that prefab spawns. Other fields are left to the
/// base tooltip.
/// </summary>
public class UITooltip_Loadout_HammerChainLightning : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: AOE damage
		// stat 2: # of jumps

		LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
		Projectile PrefabFireball = null != Launcher ? Launcher.m_ProjectilePrefab : null;
		// This stays 0 when either prefab link is missing, so the jumps stat shows "0" rather than
		// "---" unless the loadout is a placeholder.
		int NumChargePrefab = 0;
		if ( null != PrefabFireball )
		{
			Projectile PrefabBolt = PrefabFireball.m_SpawnStickyProjectile;
			if ( null != PrefabBolt )
			{
				NumChargePrefab = PrefabBolt.m_StickyPropagationCharges;
			}
		}
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabFireball )
				{
					return "---";
				}
				return PrefabFireball.m_AreaOfEffectEnergyDamage.ToString( "G4" );
			case StatFields.Text_Stats2:
				if ( LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				return NumChargePrefab.ToString( "G4" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
