/*
 * Shows the area damage of a launcher loadout's projectile and of the sticky projectile it spawns,
 * plus the chance read from that sticky projectile. Only the first field works without a sticky
 * projectile; the others show dashes.
 */
using UnityEngine;

public class UITooltip_Loadout_PutridBlast : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutLauncher Launcher = LoadoutInstance as LoadoutLauncher;
		Projectile ProjectilePrefab = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		Projectile SpawnProjectilePrefab = (null != ProjectilePrefab) ? ProjectilePrefab.m_SpawnStickyProjectile : null;

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // Immediate
			if( LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefab ) { return "---"; }
			// Immediate damage is the launched projectile's area damage, not its direct energy
			// damage.
			return ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("G4");
		case UITooltip.StatFields.Text_Stats2: // Sticky poison
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// Sticky poison is the spawned projectile's own area damage.
			return SpawnProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("G4");
		case UITooltip.StatFields.Text_Stats3: // Sticky chance
			if( LoadoutInstance.m_IsPlaceholder || null == SpawnProjectilePrefab ) { return "---"; }
			// The chance is read from the spawned sticky projectile rather than the launched one,
			// so 0.2 on the sticky prefab shows as 20%.
			return (SpawnProjectilePrefab.m_ChanceToApplySticky * 100).ToString("G4") + "%";

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
