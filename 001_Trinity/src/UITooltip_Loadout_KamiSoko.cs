/*
 * Shows the maximum of the EnergyPool on a launcher's projectile prefab as the first tooltip stat.
 */
using UnityEngine;

public class UITooltip_Loadout_KamiSoko : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutLauncher Launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile Missile = (null != Launcher) ? Launcher.m_ProjectilePrefab : null;
		// The null checks chain from launcher to prefab to pool, so a prefab without an EnergyPool
		// shows the dash.
		EnergyPool Health = (null != Missile) ? Missile.GetComponent<EnergyPool>() : null;

		switch(EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				return (null == Health || LoadoutInstance.m_IsPlaceholder)
					? "---" : Health.m_Max.ToString("F0");
			}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
