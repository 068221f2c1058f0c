/*
 * Shows how many active uses a launcher loadout allows, then the area damage and radius of the
 * projectile fired by the first loadout mounted on its projectile's Hardpoints. Placeholders and
 * missing links show "---", and other slots go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_GasMines : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile projInstance = (null != launcherInstance ? launcherInstance.m_ProjectilePrefab : null);
        Hardpoints hardpointsInstance = (null != projInstance ? projInstance.GetComponent<Hardpoints>() : null);
        // Only the first hardpoint prefab is taken, after checking the array is not empty, and it
        // is cast directly, so that entry must be a LoadoutLauncher. Each link becomes null when
        // the one before it is missing.
        LoadoutLauncher contentLauncher = (null != hardpointsInstance && 0 < hardpointsInstance.m_LoadoutPrefabs.Length ? (LoadoutLauncher)hardpointsInstance.m_LoadoutPrefabs[0] : null);
        Projectile contentProjInstance = (null != contentLauncher ? contentLauncher.m_ProjectilePrefab : null);

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                {
                    if (LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // Read from the loadout itself, so it needs no projectile; plain ToString
                    // prints the number with no format.
                    return LoadoutInstance.m_MaxActiveUses.ToString();
                }
            case StatFields.Text_Stats2:
                {
                    if (null == contentProjInstance || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // F0 prints no decimals, so 25.7 becomes "26".
                    return contentProjInstance.m_AreaOfEffectEnergyDamage.ToString(@"F0");
                }
            case StatFields.Text_Stats3:
                {
                    if (null == contentProjInstance || LoadoutInstance.m_IsPlaceholder)
                    {
                        return "---";
                    }
                    // G3 keeps three significant digits, so 4.567 shows as "4.57".
                    return contentProjInstance.m_AreaOfEffectRadius.ToString(@"G3");
                }
                default:
                {
                    break;
                }
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
