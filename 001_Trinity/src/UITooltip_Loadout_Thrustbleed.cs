/*
 * Shows a movement effect's rotation change and duration for a status-effect loadout. The effect
 * is not read from the loadout itself: CheckReferences follows the loadout's first boosted-loadout
 * entry to the player's ship, picks the numbered loadout from its Hardpoints and takes the status
 * effect its projectile applies at the boosted level, caching it in m_TargetEffectSpecific. Both
 * stats call CheckReferences before reading that field.
 */
using UnityEngine;

public class UITooltip_Loadout_Thrustbleed : UITooltip_Loadout
{
    /// <summary>
    /// Keeps the last effect found; a failed lookup does not clear it, so a stat can still show the
    /// previously found effect.
    /// </summary>
    private StatusEffectMovementAdjust m_TargetEffectSpecific = null;

    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }
        LoadoutStatusEffect loadoutEffect = (LoadoutStatusEffect)LoadoutInstance;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || (null == loadoutEffect.m_StatusEffectsOriginator) || (null == loadoutEffect.m_StatusEffectsOriginator[0]))
                {
                    return "---";
                }
                CheckReferences(loadoutEffect);
                if (null != m_TargetEffectSpecific)
                {
                    // m_RotateAdjust is scaled by -100, so -0.3 reads as "30%".
                    return (m_TargetEffectSpecific.m_RotateAdjust*-100f).ToString("F0") + "%";
                }
                // An empty string, not the dash, is shown when no effect has been found.
                return string.Empty;
            case StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || (null == loadoutEffect.m_StatusEffectsOriginator) || (null == loadoutEffect.m_StatusEffectsOriginator[0]))
                {
                    return "---";
                }
                CheckReferences(loadoutEffect);
                if (null != m_TargetEffectSpecific)
                {
                    return m_TargetEffectSpecific.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
                }
                return string.Empty;
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }

    private void CheckReferences(LoadoutStatusEffect LoadoutSpecificInstance)
    {
        int loadoutNumber = LoadoutSpecificInstance.m_StatusEffectsOriginator[0].m_BoostedLoadouts[0].LoadoutNumber;
        int level = LoadoutSpecificInstance.m_StatusEffectsOriginator[0].m_BoostedLoadouts[0].Level;
        GameObject go = null;
        // go stays null unless a listener fills it through the ref parameter; with no ship the
        // method returns without changing the cached effect.
        Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref go);
        if (null != go)
        {
            Hardpoints hardpoints = go.GetComponent<Hardpoints>();
            if (null != hardpoints)
            {
                Loadout projOwner = hardpoints.GetLoadout(loadoutNumber);

                if (null != projOwner)
                {
                    LoadoutLauncher projOwnerLauncher = (LoadoutLauncher)projOwner;
                    // Levels count from 1 here: level 1 reads entry 0 of the projectile's target
                    // status effects.
                    StatusEffect korEffect = (projOwnerLauncher.m_ProjectilePrefab.m_TargetStatusEffects[level-1]);
                    if (null != korEffect)
                    {
                        m_TargetEffectSpecific = (StatusEffectMovementAdjust)korEffect;
                    }
                }
            }
        }        
    }
}
