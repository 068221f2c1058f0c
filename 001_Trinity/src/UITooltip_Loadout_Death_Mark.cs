/*
 * Builds tooltip text for a multi-part loadout whose first child holds a launcher. That launcher's
 * projectile is the mass shot, and the sticky projectile it spawns is the stack. The stack's total
 * damage is summed over its ticks, each tick scaling the one before it. With no children, every
 * slot shows "---", including slots the base tooltip would otherwise fill.
 */
using UnityEngine;

public class UITooltip_Loadout_Death_Mark : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutSpecificInstance = (LoadoutMulti)LoadoutInstance;
		
		Projectile massProjectile = null;
		Projectile stackProjectile = null;
		
		LoadoutLauncher launcherChild = null;
		// Only child 0 is inspected. If it has no LoadoutLauncher, both projectiles stay null and
		// their slots show "---".
		if(loadoutSpecificInstance.transform.childCount > 0)
		{
			Transform child = loadoutSpecificInstance.transform.GetChild(0);
			if(null != child)
			{
					launcherChild = child.GetComponent<LoadoutLauncher>();
			}
			if(null != launcherChild)
			{
				massProjectile = launcherChild.m_ProjectilePrefab;
		
				if(null != massProjectile)
				{
					stackProjectile = massProjectile.m_SpawnStickyProjectile;
				}		
			}
		}
		else
		{
			return "---";
		}
		
		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
				// The frequency check stops the division below from running on a zero or negative
				// interval.
				if( LoadoutInstance.m_IsPlaceholder || null == stackProjectile || 0f >= stackProjectile.m_AreaOfEffectFrequency)
					return "---";
				// Tick count is lifetime over tick interval, rounded down: a lifetime of 5 with a
				// frequency of 1.5 gives 3 ticks.
				int frequencyCount = Mathf.FloorToInt(stackProjectile.m_Lifetime / stackProjectile.m_AreaOfEffectFrequency);
				float[] areaOfEffectEnergyDamageArray = new float[frequencyCount];
				areaOfEffectEnergyDamageArray[0] = stackProjectile.m_AreaOfEffectEnergyDamage;
				float totalStackedEnergyDamage = areaOfEffectEnergyDamageArray[0];
				// Each tick is the previous one times the scale. With base 10, scale 2 and 3
				// ticks, the ticks are 10, 20 and 40, and the total reads "70".
				for(int e=1; e<areaOfEffectEnergyDamageArray.Length; e++)
				{
					areaOfEffectEnergyDamageArray[e] = areaOfEffectEnergyDamageArray[e-1] * stackProjectile.m_AreaOfEffectScaleDamagePerTick;
					totalStackedEnergyDamage+= areaOfEffectEnergyDamageArray[e];
				}
				return totalStackedEnergyDamage.ToString("F0");
			case StatFields.Text_Stats3:
				if( LoadoutInstance.m_IsPlaceholder || null == massProjectile)
					return "---";
				return  massProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			case StatFields.Text_Stats5:
				if( LoadoutInstance.m_IsPlaceholder || null == stackProjectile)
					return "---";
				// Stack lifetime uses F0 while mass lifetime uses G4, so 2.7 prints as "3" here
				// but as "2.7" in Stats3.
				return  stackProjectile.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
			default:
				return base.GetTooltipStatString( LoadoutInstance, EnumIndex);
		}	
	}
}
