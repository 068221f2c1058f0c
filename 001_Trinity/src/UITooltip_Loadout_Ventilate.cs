/*
 * Formats slow percent, slow duration, impact force and a radius range for a launcher. Stats 1, 2
 * and 5 first call CheckReferences, which stores the prefab's first target effect as a movement
 * adjust in this instance's fields. It also stores the sphere colliders of the first and last
 * build-up projectile prefabs. The switch then reads those fields, so CheckReferences must run
 * before them, and the stored values carry over between calls on the same instance.
 */
using UnityEngine;

public class UITooltip_Loadout_Ventilate : UITooltip_Loadout
{
    /// <summary>
    /// This is rewritten on every CheckReferences call and becomes null when the prefab has no
    /// target effects.
    /// </summary>
    StatusEffectMovementAdjust m_TargetEffectSpecific = null;
    /// <summary>
    /// The two collider fields are assigned only when the build-up array has entries; otherwise
    /// they keep whatever an earlier call stored, which is null at first.
    /// </summary>
    SphereCollider m_SphereColliderMin = null;
    SphereCollider m_SphereColliderMax = null;
    //--------------------------
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcher = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                // Stat 1 checks the target effect array up front; stat 2 instead relies on
                // CheckReferences setting the effect to null when the array is missing or empty.
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab || null == launcher.m_ProjectilePrefab.m_TargetStatusEffects ||
                    launcher.m_ProjectilePrefab.m_TargetStatusEffects.Length == 0)
                {
                    return "---";
                }
                CheckReferences(launcher);
                if (null != m_TargetEffectSpecific)
                {
                    // The value is negated so a slowdown reads as a positive percent: -0.25 shows
                    // "25%".
                    return (m_TargetEffectSpecific.m_TopSpeedAdjust * -100f).ToString("F0") + "%";
                }
                return "---";
            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab)
                {
                    return "---";
                }
                CheckReferences(launcher);
                if (null != m_TargetEffectSpecific)
                {
                    return m_TargetEffectSpecific.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
                }
                return "---";
            case UITooltip.StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab)
                {
                    return "---";
                }
                // Force is shown in thousands: 25000 becomes "25K", and "F0" rounds 1400 to "1K".
                return (launcher.m_ProjectilePrefab.m_ImpactForce / 1000f).ToString("F0") + "K";
            case UITooltip.StatFields.Text_Stats5:
                if (LoadoutInstance.m_IsPlaceholder || null == launcher.m_ProjectilePrefab)
                {
                    return "---";
                }
                CheckReferences(launcher);
                if (null != m_SphereColliderMin && null != m_SphereColliderMax)
                {
                    // The first and last build-up colliders give the two ends of the range: radii
                    // of 5 and 20 show "5-20".
                    return m_SphereColliderMin.radius.ToString("F0") + "-" + m_SphereColliderMax.radius.ToString("F0");
                }
                return "---";
            default: return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
    //--------------------------
    private void CheckReferences(LoadoutLauncher LoadoutLauncherInstance)
    {
        // The cast throws if the first target effect is not a movement adjust.
        m_TargetEffectSpecific = (null != LoadoutLauncherInstance.m_ProjectilePrefab.m_TargetStatusEffects && LoadoutLauncherInstance.m_ProjectilePrefab.m_TargetStatusEffects.Length > 0)
            ? (StatusEffectMovementAdjust)LoadoutLauncherInstance.m_ProjectilePrefab.m_TargetStatusEffects[0] : null;

        if (null != LoadoutLauncherInstance.m_BuildUpProjectilePrefab && LoadoutLauncherInstance.m_BuildUpProjectilePrefab.Length > 0)
        {
            // These casts throw if a build-up prefab's collider is not a SphereCollider; with a
            // single entry, the minimum and maximum are the same collider.
            m_SphereColliderMin = (SphereCollider)LoadoutLauncherInstance.m_BuildUpProjectilePrefab[0].collider;
            m_SphereColliderMax = (SphereCollider)LoadoutLauncherInstance.m_BuildUpProjectilePrefab[LoadoutLauncherInstance.m_BuildUpProjectilePrefab.Length - 1].collider;
        }
    }
    //--------------------------
}
