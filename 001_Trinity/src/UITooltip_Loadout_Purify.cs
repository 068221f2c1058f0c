/// <summary>
/// Shows the radius, healing and maximum target count of a launcher loadout's projectile prefab.
/// Each shows "---" for a placeholder or a missing prefab, and other fields come from the base
/// class.
/// </summary>
public class UITooltip_Loadout_Purify : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: radius
		// stat 2: healing
		// stat 3: max targets

		LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
		Projectile PrefabBomb = null != Launcher ? Launcher.m_ProjectilePrefab : null;
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabBomb )
				{
					return "---";
				}
				return PrefabBomb.m_AreaOfEffectRadius.ToString( "G4" );
			case StatFields.Text_Stats2:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabBomb )
				{
					return "---";
				}
				// The area damage is negated, so a value of -30 shows as "30".
				return ( -PrefabBomb.m_AreaOfEffectEnergyDamage ).ToString( "G4" );
			case StatFields.Text_Stats3:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabBomb )
				{
					return "---";
				}
				// The target count is printed with the default format and no unit.
				return PrefabBomb.m_AreaOfEffectMaxTargets.ToString();
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
