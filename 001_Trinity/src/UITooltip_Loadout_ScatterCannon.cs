/*
 * Describes a spread weapon made of several LoadoutLauncher components: damage of the first
 * launcher's projectile, the number of launchers, and the widest angle between any two of them.
 * Other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ScatterCannon : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher[] loadouts = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        Projectile proj = (loadouts.Length > 0) ? loadouts[0].m_ProjectilePrefab : null;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || (null == proj))
                {
                    return "---";
                }
                return proj.m_EnergyDamage.ToString("F0");
            case StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                return loadouts.Length.ToString();
            case StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return "---";
                }
                // Compares every pair once and keeps the largest rotation difference; three
                // launchers turned -15, 0 and +15 degrees give 30. With fewer than two launchers
                // the loops do not run and 0 is shown.
                float maxAngle = 0f;
                for (int i = 0; i < loadouts.Length-1; i++)
                {
                    for (int j = i+1; j < loadouts.Length; j++)
                    {
                        // Quaternion.Angle returns degrees between 0 and 180 whichever way the
                        // rotations differ.
                        float angle = Quaternion.Angle(loadouts[i].transform.rotation,loadouts[j].transform.rotation);
                        if (angle > maxAngle)
                        {
                            maxAngle = angle;
                        }
                    }
                }
                return maxAngle.ToString("F0"); //degrees
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
