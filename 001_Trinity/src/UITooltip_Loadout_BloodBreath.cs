/*
 * Fills tooltip stat lines for a multi-part loadout by sorting its child launchers on the sign of
 * their projectile's energy damage. A positive value fills the damage slot, and zero or negative
 * fills the heal slot. Stats1 shows the damage value and Stats2 shows the heal value with its sign
 * flipped. Every other field falls back to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BloodBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance ) { return null; }
		LoadoutMulti Multi = LoadoutInstance as LoadoutMulti;
		LoadoutLauncher LauncherDamage = null;
		LoadoutLauncher LauncherHeal = null;
		Projectile ProjectilePrefab_Damage = null;
		Projectile ProjectilePrefab_Heal = null;

		// A multi-loadout with no children has no launchers to read, so every field shows dashes
		// here, even ones the base class would otherwise fill.
		if( Multi.transform.childCount <= 0 ) { return "---"; }

		foreach ( Transform Child in Multi.transform ) 
		{
			// Children are skipped only after both slots hold a launcher; until then a later child
			// of the same kind overwrites the earlier one. With children damaging 10, -5, 20 the
			// damage slot keeps 10, but with 10, 20, -5 it ends at 20.
			if( (null == LauncherDamage) || (null == LauncherHeal) ) 
			{
				LoadoutLauncher Launcher = Child.GetComponent<LoadoutLauncher>();
				if( null != Launcher && null != Launcher.m_ProjectilePrefab ) 
				{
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
			// Heal projectiles carry non-positive energy damage, so negating shows a positive
			// amount: -15.4 becomes 15 after F0 rounding.
			return (-1.0f * ProjectilePrefab_Heal.m_EnergyDamage).ToString("F0");

		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
