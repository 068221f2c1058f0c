/// <summary>
/// Reads a two-level launcher. The outer projectile prefab carries Hardpoints, whose loadout prefab
/// at index 0 is an inner launcher. That inner launcher's projectile supplies the damage, and its
/// first target status effect supplies the slow and its duration. The outer prefab's lifetime and
/// the outer launcher's max charges fill the other stats. If no inner launcher is reached, every
/// field returns "---", including base-class ones.
/// </summary>
public class UITooltip_Loadout_Thresher : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: dmg
		// stat 2: lifetime
		// stat 3: #charges
		// stat 4: slow
		// stat 5: duration
		LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;

		LoadoutLauncher PrefabLauncher = null;
		if ( null != Launcher.m_ProjectilePrefab )
		{
			Hardpoints PrefabHardpoints = Launcher.m_ProjectilePrefab.GetComponent<Hardpoints>();
			if ( null != PrefabHardpoints )
			{
				// The cast requires the first hardpoint loadout prefab to be a LoadoutLauncher.
				PrefabLauncher = (LoadoutLauncher)PrefabHardpoints.GetPrefabLoadout( 0 );
			}
		}

		if ( null == PrefabLauncher )
		{
			return "---";
		}

		StatusEffectMovementAdjust PrefabAdjustMovement = null;
		if ( null != PrefabLauncher.m_ProjectilePrefab )
		{
			// The first status effect is cast directly, so when present it must be a
			// StatusEffectMovementAdjust; an empty array blanks stats 4 and 5.
			PrefabAdjustMovement = PrefabLauncher.m_ProjectilePrefab.m_TargetStatusEffects.Length > 0 ? (StatusEffectMovementAdjust)PrefabLauncher.m_ProjectilePrefab.m_TargetStatusEffects[ 0 ] : null;
		}

		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( null == PrefabLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				return PrefabLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString( "F0" );
			case StatFields.Text_Stats2:
				if ( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				return Launcher.m_ProjectilePrefab.m_Lifetime.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
			case StatFields.Text_Stats3:
				if ( null == Launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				// The charges come from the outer launcher itself, yet they still show "---" when
				// the outer launcher has no projectile prefab.
				return Launcher.m_MaxCharges.ToString( "F0" );
			case StatFields.Text_Stats4:
				if ( null == PrefabAdjustMovement || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				return ( PrefabAdjustMovement.m_TopSpeedAdjust * 100.0f ).ToString( "F0" ) + "%";
			case StatFields.Text_Stats5:
				if ( null == PrefabAdjustMovement || LoadoutInstance.m_IsPlaceholder )
				{
					return "---";
				}
				// The duration is rounded to a whole number, e.g. 2.4 gives "2" plus the suffix.
				return ( PrefabAdjustMovement.m_Duration ).ToString( "F0" ) + LocalizationManager.Translate( "Tooltip_s" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
