/// <summary>
/// Reads tooltip stats from a two-stage launcher. The area damage comes from the projectile of a
/// launcher nested inside the fired projectile prefab, and the duration comes from the outer
/// projectile's lifetime. Placeholders and broken links show "---", and other fields go to the base
/// class.
/// </summary>
public class UITooltip_Loadout_FractureBall : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: AOE dmg
		// stat 2: duration

		LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
		Projectile PrefabFireball = Launcher.m_ProjectilePrefab;
		LoadoutLauncher BurstLauncher = null;
		Projectile PrefabRock = null;
		if ( null != PrefabFireball )
		{
			// access the prefab burst Launcher (in order to access the prefab rock)
			BurstLauncher = Utilities.GetComponentInChildren<LoadoutLauncher>( PrefabFireball.gameObject, true );
			if ( null != BurstLauncher )
			{
				PrefabRock = BurstLauncher.m_ProjectilePrefab;
			}
		}
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( null == PrefabRock || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				return PrefabRock.m_AreaOfEffectEnergyDamage.ToString( "F0" );
			case StatFields.Text_Stats2:
				if ( null == PrefabFireball || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				// The lifetime is rounded to a whole number, e.g. 4.6 gives "5", followed by "/"
				// and the translated suffix.
				return PrefabFireball.m_Lifetime.ToString( "F0" ) + "/" + LocalizationManager.Translate( "Tooltip_s" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
