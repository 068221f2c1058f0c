/*
 * Builds tooltip stat text for a multi loadout from a child launcher's projectile prefab. The
 * first stat is that projectile's lifetime, and the second is the top speed adjust of its first
 * target status effect, shown as a percentage.
 */
using UnityEngine;

public class UITooltip_Loadout_Charge : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}

		LoadoutMulti MultiLoadout = (LoadoutMulti) LoadoutInstance;

		// A multi loadout with no children gives the dash for every field, including fields the
		// base tooltip would otherwise fill.
		if (MultiLoadout.transform.childCount <= 0)
		{
			return "---";
		}

		LoadoutLauncher Launcher = null;
		
		// Each child overwrites Launcher, so the component from the last child is the one kept.
		foreach (Transform child in MultiLoadout.transform)
		{
			Launcher = child.GetComponent<LoadoutLauncher>();
		}

		float forwardSpeed = 0.0f;

		if (Launcher != null && Launcher.m_ProjectilePrefab != null && Launcher.m_ProjectilePrefab.m_TargetStatusEffects.Length > 0
		    && Launcher.m_ProjectilePrefab.m_TargetStatusEffects[0] != null)
		{
			StatusEffectMovementAdjust statusEffectAdjust = (StatusEffectMovementAdjust)Launcher.m_ProjectilePrefab.m_TargetStatusEffects[0];
			if (statusEffectAdjust != null)
			{
				// The adjust is scaled to a percentage, so 0.5 shows as "50%" after G4 formatting.
				forwardSpeed = statusEffectAdjust.m_TopSpeedAdjust * 100.0f;
			}
		}

		switch (EnumIndex)
		{
			case StatFields.Text_Stats1:
			{
				// The placeholder flag comes from the child launcher, not the multi loadout; with
				// no launcher both stats show the dash.
				return (null == Launcher || Launcher.m_IsPlaceholder || null == Launcher.m_ProjectilePrefab)
					? "---" : Launcher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
			}
			case StatFields.Text_Stats2:
			{
				return (null == Launcher || Launcher.m_IsPlaceholder)
					? "---" : forwardSpeed.ToString("G4") + "%";
			}
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
