/*
 * Reads the child launchers of a multi-part loadout and splits them into one damaging and one
 * healing launcher by the sign of their projectile's energy damage. It shows the damage amount and
 * the flipped heal amount. Fields other than these two defer to the base tooltip, but only when
 * the loadout has children.
 */
using UnityEngine;

public class UITooltip_Loadout_SpiritBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutMulti Multi = LoadoutInstance as LoadoutMulti;
		LoadoutLauncher LauncherDamage = null;
		LoadoutLauncher LauncherHeal = null;
		Projectile ProjectilePrefab_Damage = null;
		Projectile ProjectilePrefab_Heal = null;

		// With no children, this returns dashes before the switch, so even base-class fields are
		// blank.
		if( Multi.transform.childCount <= 0 ) { return "---"; }

		foreach ( Transform Child in Multi.transform ) 
		{
			// The scan keeps overwriting a filled slot until both are set. Children damaging 8,
			// -3, 12 keep 8, while 8, 12, -3 end with 12.
			if( (null == LauncherDamage) || (null == LauncherHeal) ) 
			{
				LoadoutLauncher Launcher = Child.GetComponent<LoadoutLauncher>();
				if( null != Launcher && null != Launcher.m_ProjectilePrefab ) 
				{
					// Exactly zero energy damage counts as healing, so such a launcher lands in
					// the heal slot and shows as 0.
					if( Launcher.m_ProjectilePrefab.m_EnergyDamage > 0.0f ) 
					{
						LauncherDamage = Launcher;
						ProjectilePrefab_Damage = Launcher.m_ProjectilePrefab;
					}
					else 
					{
						LauncherHeal = Launcher;
						ProjectilePrefab_Heal = Launcher.m_ProjectilePrefab;
					}
				}
			}
		}

		switch( EnumIndex )
		{
		case UITooltip.StatFields.Text_Stats1: // Fires
			if( LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefab_Damage ) { return "---"; }
			return ProjectilePrefab_Damage.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2: // Heals
			if( LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefab_Heal ) { return "---"; }
			// Negating makes a heal stored as -22.7 show as 23 after F0 rounding.
			return (-1.0f * ProjectilePrefab_Heal.m_EnergyDamage).ToString("F0");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
