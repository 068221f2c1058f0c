/*
 * Reads a multi loadout's boulder damage and shard area damage. The first child transform holding
 * a LoadoutLauncher gives the boulder projectile, and a launcher nested inside that boulder prefab
 * gives the shard projectile. A multi loadout with no child transforms returns "---" for every
 * field, including those the base class would fill.
 */
using UnityEngine;

public class UITooltip_Loadout_IronFist : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}

		// stat 1: boulder dmg
		// stat 2: shards ao dmg

		LoadoutMulti Multi = (LoadoutMulti)LoadoutInstance;
		Projectile PrefabBoulder = null;
		Projectile PrefabShard = null;
		LoadoutLauncher BoulderLauncher = null;
		LoadoutLauncher ShardLauncher = null;
		if ( Multi.transform.childCount <= 0 )
		{
			return "---";
		}
		foreach ( Transform ChildTransform in Multi.transform )
		{
			// Once a launcher is found, later children are passed over, so only the first child
			// with a LoadoutLauncher counts. Children without one leave the search open for the
			// next child.
			if ( null == BoulderLauncher )
			{
				BoulderLauncher = ChildTransform.GetComponent<LoadoutLauncher>();
				if ( null != BoulderLauncher )
				{
					PrefabBoulder = BoulderLauncher.m_ProjectilePrefab;
					if ( null != PrefabBoulder )
					{
						ShardLauncher = Utilities.GetComponentInChildren<LoadoutLauncher>( PrefabBoulder.gameObject, true );
						// Unity's implicit bool conversion is false for a null or destroyed
						// object.
						if ( ShardLauncher )
						{
							PrefabShard = ShardLauncher.m_ProjectilePrefab;
						}
					}
				}
			}
		}
		switch ( EnumIndex )
		{
			case StatFields.Text_Stats1:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabBoulder )
				{
					return "---";
				}
				return PrefabBoulder.m_EnergyDamage.ToString( "F0" );
			case StatFields.Text_Stats2:
				if ( LoadoutInstance.m_IsPlaceholder || null == PrefabShard )
				{
					return "---";
				}
				return PrefabShard.m_AreaOfEffectEnergyDamage.ToString( "F0" );
		}
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
