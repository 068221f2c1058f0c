/// <summary>
/// Builds the tooltip stats of a launcher loadout from its projectile prefab: damage, speed, and a
/// movement slow with its duration taken from the prefab's first target status effect. Each stat
/// reads the prefab, not the live projectile, and shows "---" when the loadout is a placeholder or
/// the needed prefab data is missing. Any other field is left to the base tooltip.
/// </summary>
public class UITooltip_Loadout_BindingStrike : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: dmg
		// stat 2: speed
		// stat 3: slow amount
		// stat 4: slow duration

		LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
		Projectile Prefab = null != Launcher ? Launcher.m_ProjectilePrefab : null;
		StatusEffectMovementAdjust PrefabAdjustMovement = null;
		if ( null != Prefab )
		{
			// Only the first target status effect is read, and it is cast directly, so when
			// present it must be a StatusEffectMovementAdjust; an empty array leaves both slow
			// stats as "---".
			PrefabAdjustMovement = Prefab.m_TargetStatusEffects.Length > 0 ? (StatusEffectMovementAdjust)Prefab.m_TargetStatusEffects[ 0 ] : null;
		}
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
				return Launcher.m_ProjectilePrefab.m_Speed.ToString( "F0" );
			case StatFields.Text_Stats3:
				if ( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder || null == PrefabAdjustMovement )
				{
					return "---";
				}
				// A fractional adjust becomes a whole percent, e.g. 0.35 gives "35%".
				return ( PrefabAdjustMovement.m_TopSpeedAdjust * 100.0f ).ToString( "F0" ) + "%";
			case StatFields.Text_Stats4:
				if ( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder || null == PrefabAdjustMovement )
				{
					return "---";
				}
				return ( PrefabAdjustMovement.m_Duration ).ToString( "F1" ) + LocalizationManager.Translate( "Tooltip_s" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
