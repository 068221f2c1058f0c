/*
 * Adjusts stats on the target while active by broadcasting one m_DeltaAdjust to each enabled
 * channel in Apply and the negated value in UnApply. The channels are damage taken, repair, damage
 * dealt, healing dealt, cooldown and respawn, plus a separate energy steal percentage. Removal
 * sends the exact opposite of what Apply sent, so the receivers' totals return to their earlier
 * values only if the flags, delta and loadout selection stay unchanged while the effect is active.
 * CompareToOther decides between same-named instances by delta magnitude, then steal percentage,
 * then remaining time, and GetDescriptor turns the configured values into tooltip lines.
 */
using UnityEngine;

public class StatusEffectEnergyDeltaAdjust : StatusEffect
{
    /// <summary>
    /// On by default, unlike the other channels; when set, Apply sends AddDamageAdjust for
    /// m_DamageEnergyType.
    /// </summary>
    public bool                     m_AppliesToDamage = true;
    /// <summary>
    /// One value shared by every enabled channel; zero disables all of them, leaving only steal and
    /// dynamic modifiers active.
    /// </summary>
    public float                    m_DeltaAdjust;
    /// <summary>
    /// Pool the damage adjust is sent for; HEALTH or MANA also chooses between the Armor and Mana
    /// Cost tooltip lines.
    /// </summary>
    public EnergyPool.Type          m_DamageEnergyType;
    public bool                     m_AppliesToRepair;
    /// <summary>
    /// Pool for the repair channel, labelled as health or mana regen in the tooltip.
    /// </summary>
    public EnergyPool.Type          m_RepairEnergyType;
    /// <summary>
    /// This and healing dealt are the only channels that honour m_UseLoadoutIndexStatusEffect.
    /// </summary>
    public bool                     m_AppliesToDamageDealt;
    public bool                     m_AppliesToHealingDealt;
    public bool                     m_AppliesToCooldownReduction;
    public bool                     m_AppliesToRespawnReduction;
    /// <summary>
    /// Fraction stolen; 0.2 is shown as +20% and is broadcast as AddEnergySteal for
    /// m_LifeStealEnergyType.
    /// </summary>
    public float                    m_LifeStealPercent;
    public EnergyPool.Type          m_LifeStealEnergyType;

    /// <summary>
    /// Like the base version, this is called on the existing effect with the incoming effect as
    /// OtherEffect. Only another StatusEffectEnergyDeltaAdjust with the same m_StatusName is
    /// weighed; any other effect is added alongside.
    /// </summary>
    public override CompareResult CompareToOther(StatusEffect OtherEffect)
    {
        // If there is another status effect here, and it's short lived, then add the new one
        if (null == OtherEffect || OtherEffect.m_Stacks || m_Stacks)
        {
            return CompareResult.Add;
        }

        // Otherwise, check for a compatible subclass
        if(OtherEffect is StatusEffectEnergyDeltaAdjust && m_StatusName.Equals(OtherEffect.m_StatusName))
        {   
            // The delta comparison applies only when both deltas are non-zero and the two share an
            // enabled channel, with matching pools where the test checks them. Once that test
            // passes every path returns, so the steal comparison below is reached only when it
            // fails.
            StatusEffectEnergyDeltaAdjust otherEdaEffect = (StatusEffectEnergyDeltaAdjust)OtherEffect;

            // Check for compatible STUFF
            if ((0.0f != m_DeltaAdjust) && (0.0f != otherEdaEffect.m_DeltaAdjust) &&
                (                               
                    (m_AppliesToDamage && otherEdaEffect.m_AppliesToDamage && m_DamageEnergyType == otherEdaEffect.m_DamageEnergyType) ||
                    (m_AppliesToHealingDealt && otherEdaEffect.m_AppliesToHealingDealt && m_DamageEnergyType == otherEdaEffect.m_DamageEnergyType) ||
                    (m_AppliesToRepair && otherEdaEffect.m_AppliesToRepair && m_RepairEnergyType == otherEdaEffect.m_RepairEnergyType) ||
                    (m_AppliesToDamageDealt && otherEdaEffect.m_AppliesToDamageDealt) ||
                    (m_AppliesToCooldownReduction && otherEdaEffect.m_AppliesToCooldownReduction) ||
                    (m_AppliesToRespawnReduction && otherEdaEffect.m_AppliesToRespawnReduction)
                ) 
            )
            {
                // if this effect has a magnitude greater than the other
                if (Mathf.Abs(m_DeltaAdjust) > Mathf.Abs(otherEdaEffect.m_DeltaAdjust))
                {
                    return CompareResult.Replace;
                }
                // if this effect has a magnitude less than the other
                else if (Mathf.Abs(m_DeltaAdjust) < Mathf.Abs(otherEdaEffect.m_DeltaAdjust))
                {
                    // Magnitudes compare by absolute value, so -0.3 and 0.3 tie and fall through
                    // to the steal percentages and then to remaining time.
                    return CompareResult.Ignore;
                }
                // if magnitudes are equal, check for lifesteal
                else
                {
                    // If this effect has less lifesteal than the other
                    if (m_LifeStealPercent < otherEdaEffect.m_LifeStealPercent)
                    {
                        // With equal deltas, the effect with the smaller steal gives way: existing
                        // 0.1 against incoming 0.2 returns Replace.
                        return CompareResult.Replace;
                    }
                    // if this effect has more lifesteal than the other
                    else if (m_LifeStealPercent > otherEdaEffect.m_LifeStealPercent)
                    {
                        return CompareResult.Ignore;
                    }
                    // if lifesteal is equal, check timer
                    else
                    {
                        // If this status has less time remaining than the old one, replace it
                        if (m_DurationTimer.GetRemaining() < otherEdaEffect.m_DurationTimer.GetRemaining())
                        {
                            // Unlike CompareToOtherTimer, no permanence check is made here, so
                            // remaining times are compared even when m_Duration is -1; a tie keeps
                            // the existing effect.
                            return CompareResult.Replace;
                        }
                        // Otherwise delete this one
                        else
                        {
                            return CompareResult.Ignore;
                        }
                    }
                }
            }

            // else if both effects have lifesteal
            if((0.0f != m_LifeStealPercent) && (0.0f != otherEdaEffect.m_LifeStealPercent))
            {
                // If this effect has less lifesteal than the other
                if (m_LifeStealPercent < otherEdaEffect.m_LifeStealPercent)
                {
                    // Reached when the deltas are not comparable but both effects steal; same
                    // ordering as above, with a lower existing steal giving Replace, a higher one
                    // Ignore, and a tie decided by remaining time.
                    return CompareResult.Replace;
                }
                // if this effect has more lifesteal than the other
                else if (m_LifeStealPercent > otherEdaEffect.m_LifeStealPercent)
                {
                    return CompareResult.Ignore;
                }
                // if lifesteal is equal, check timer
                else
                {
                    // If this status has less time remaining than the old one, replace it
                    if (m_DurationTimer.GetRemaining() < otherEdaEffect.m_DurationTimer.GetRemaining())
                    {
                        return CompareResult.Replace;
                    }
                    // Otherwise delete this one
                    else
                    {
                        return CompareResult.Ignore;
                    }
                }
            }
        }

        // else add
        return CompareResult.Add;
    }

    /// <summary>
    /// Starts from the base text and appends one line for each enabled channel whose delta has the
    /// sign that channel displays; a channel with the other sign adds nothing. Percentages are the
    /// value times 100, rounded to whole numbers by F0.
    /// </summary>
    public override string GetDescriptor(string separator)
    {
        string result = base.GetDescriptor(separator);
        if (m_DeltaAdjust != 0f)
        {
            // Damage taken is shown only for negative deltas and printed as a reduction: -0.25 on
            // HEALTH gives "+25% Armor", and on MANA gives "-25% Mana Cost".
            if (m_AppliesToDamage && m_DeltaAdjust < 0.0f)
            {
                if (m_DamageEnergyType == EnergyPool.Type.HEALTH)
                {
                    AddToStringWithSeparator(ref result, separator, "+" + ((-m_DeltaAdjust) * 100.0f).ToString("F0") + "% Armor");
                }
                else if (m_DamageEnergyType == EnergyPool.Type.MANA)
                {
                    AddToStringWithSeparator(ref result, separator, "-" + ((-m_DeltaAdjust) * 100.0f).ToString("F0") + "% Mana Cost");
                }
            }
            // The remaining channels are shown only for positive deltas; 0.15 with repair on MANA
            // gives "+15% " followed by the translated mana regen label.
            if (m_AppliesToRepair && m_DeltaAdjust > 0.0f)
            {
                if (m_RepairEnergyType == EnergyPool.Type.HEALTH)
                {
                    AddToStringWithSeparator(ref result, separator, "+" + (m_DeltaAdjust * 100.0f).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_HealthRegen", null));
                }
                else if (m_RepairEnergyType == EnergyPool.Type.MANA)
                {
                    AddToStringWithSeparator(ref result, separator, "+" + (m_DeltaAdjust * 100.0f).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_ManaRegen", null));
                }
            }
            if (m_AppliesToDamageDealt && m_DeltaAdjust > 0.0f)
            {
                AddToStringWithSeparator(ref result, separator, "+" + (m_DeltaAdjust * 100.0f).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_Damage", null));
            }
            if (m_AppliesToHealingDealt && m_DeltaAdjust > 0.0f)
            {
                AddToStringWithSeparator(ref result, separator, "+" + (m_DeltaAdjust * 100.0f).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_Healing", null));
            }
            // Cooldown and respawn are reductions, so a positive delta is printed with a minus
            // sign.
            if (m_AppliesToCooldownReduction && m_DeltaAdjust > 0.0f)
            {
                AddToStringWithSeparator(ref result, separator, "-" + (m_DeltaAdjust * 100.0f).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_Cooldown", null));
            }
            if (m_AppliesToRespawnReduction && m_DeltaAdjust > 0.0f)
            {
                AddToStringWithSeparator(ref result, separator, "-" + (m_DeltaAdjust * 100.0f).ToString("F0") + "% Faster Respawn");
            }
        }

        // Only a positive steal is listed, and only for HEALTH or MANA.
        if (m_LifeStealPercent > 0.0f)
        {
            if (m_LifeStealEnergyType == EnergyPool.Type.HEALTH)
            {
                AddToStringWithSeparator(ref result, separator, "+" + (m_LifeStealPercent * 100.0f).ToString("F0") + "% Health Steal");
            }
            else if (m_LifeStealEnergyType == EnergyPool.Type.MANA)
            {
                AddToStringWithSeparator(ref result, separator, "+" + (m_LifeStealPercent * 100.0f).ToString("F0") + "% Mana Steal");
            }
        }
        return result;
    }

    protected override void Apply()
    {
        // Base Apply runs first, marking the effect active, starting its visual and setting
        // invulnerability, before the stat deltas go out.
        base.Apply();

        // Each enabled channel receives the same value, so enabling damage and repair together
        // sends 0.2 to both.
        if (0.0f != m_DeltaAdjust)
        {
            if (m_AppliesToDamage)
            {
                Messenger<EnergyPool.Type, float>.Broadcast(m_TargetGameObject, "AddDamageAdjust", ref m_DamageEnergyType, ref m_DeltaAdjust, true);
            }
            if (m_AppliesToRepair)
            {
                Messenger<EnergyPool.Type, float>.Broadcast(m_TargetGameObject, "AddRepairAdjust", ref m_RepairEnergyType, ref m_DeltaAdjust, true);
            }
            if (m_AppliesToDamageDealt)
            {
                // Loadout mode replaces the target-wide message with one message per true entry,
                // passing that index; flags [true, false, true] send to loadouts 0 and 2.
                if (!m_UseLoadoutIndexStatusEffect)
                {
                    Messenger<float>.Broadcast(m_TargetGameObject, "AddDamageIncrease", ref m_DeltaAdjust, true);
                }
                else
                {
                    for (int i = 0; i < m_LoadoutsToApplyEffect.Length; i++)
                    {
                        if (m_LoadoutsToApplyEffect[i])
                        {
                            Messenger<float, int>.Broadcast(m_TargetGameObject, "AddDamageIncreaseByLoadoutIndex", ref m_DeltaAdjust, ref i, true);
                        }
                    }   
                }
            }
            if (m_AppliesToHealingDealt)
            {
                // Same per-loadout routing as damage dealt, using the heal messages.
                if (!m_UseLoadoutIndexStatusEffect)
                {
                    Messenger<float>.Broadcast(m_TargetGameObject, "AddHealIncrease", ref m_DeltaAdjust, true);
                }
                else
                {
                    for (int i = 0; i < m_LoadoutsToApplyEffect.Length; i++)
                    {
                        if (m_LoadoutsToApplyEffect[i])
                        {
                            Messenger<float, int>.Broadcast(m_TargetGameObject, "AddHealIncreaseByLoadoutIndex", ref m_DeltaAdjust, ref i, true);
                        }
                    }   
                }
            }
            // Cooldown and respawn reductions are always target-wide, whatever
            // m_UseLoadoutIndexStatusEffect holds.
            if (m_AppliesToCooldownReduction)
            {
                Messenger<float>.Broadcast(m_TargetGameObject, "AddCooldownReduce", ref m_DeltaAdjust, true);
            }
            if (m_AppliesToRespawnReduction)
            {
                Messenger<float>.Broadcast(m_TargetGameObject, "AddRespawnTimeReduce", ref m_DeltaAdjust, true);
            }
        }

        // Steal is sent independently of m_DeltaAdjust, so a zero delta with a non-zero steal
        // still registers the steal.
        if (0.0f != m_LifeStealPercent)
        {
            Messenger<EnergyPool.Type, float>.Broadcast(m_TargetGameObject, "AddEnergySteal", ref m_LifeStealEnergyType, ref m_LifeStealPercent, true);
        }

        // With dynamic modifiers configured, this instance itself is sent with true; UnApply sends
        // the same message with false.
        if (null != m_DynamicModifiers && m_DynamicModifiers.Length > 0)
        {
            StatusEffectEnergyDeltaAdjust effect = this;
            bool apllied = true;
            Messenger<StatusEffectEnergyDeltaAdjust, bool>.Broadcast(m_TargetGameObject, "ModifierEffectEnergyDeltaAdjust", ref effect, ref apllied);
        }
    }

    protected override void UnApply()
    {
        // Runs after base UnApply, which has already cleared m_Active, stopped the visual and
        // played the death effect. Each message from Apply is repeated here with a negated value,
        // so additive totals on the target return to their earlier values: an Apply of 0.2 is
        // undone by -0.2.
        base.UnApply();

        // Unlike Apply, nothing is sent without a target, so ceasing after the target is gone
        // sends no reversal messages.
        if (null != m_TargetGameObject)
        {
            if (0.0f != m_DeltaAdjust)
            {
                // A ref argument needs a variable, so the negation is held in a local and
                // m_DeltaAdjust keeps its configured value.
                float thisInverse = -m_DeltaAdjust;

                if (m_AppliesToDamage)
                {
                    Messenger<EnergyPool.Type, float>.Broadcast(m_TargetGameObject, "AddDamageAdjust", ref m_DamageEnergyType, ref thisInverse, true);
                }
                if (m_AppliesToRepair)
                {
                    Messenger<EnergyPool.Type, float>.Broadcast(m_TargetGameObject, "AddRepairAdjust", ref m_RepairEnergyType, ref thisInverse, true);
                }
                if (m_AppliesToDamageDealt)
                {
                    if (!m_UseLoadoutIndexStatusEffect)
                    {
                        Messenger<float>.Broadcast(m_TargetGameObject, "AddDamageIncrease", ref thisInverse, true);
                    }
                    else
                    {
                        // Walks the same flags that Apply used; if m_LoadoutsToApplyEffect changed
                        // in between, some loadouts would keep their increase.
                        for (int i = 0; i < m_LoadoutsToApplyEffect.Length; i++)
                        {
                            if (m_LoadoutsToApplyEffect[i])
                            {
                                Messenger<float, int>.Broadcast(m_TargetGameObject, "AddDamageIncreaseByLoadoutIndex", ref thisInverse, ref i, true);
                            }
                        }   
                    }
                }
                if (m_AppliesToHealingDealt)
                {
                    if (!m_UseLoadoutIndexStatusEffect)
                    {
                        Messenger<float>.Broadcast(m_TargetGameObject, "AddHealIncrease", ref thisInverse, true);
                    }
                    else
                    {
                        for (int i = 0; i < m_LoadoutsToApplyEffect.Length; i++)
                        {
                            if (m_LoadoutsToApplyEffect[i])
                            {
                                Messenger<float, int>.Broadcast(m_TargetGameObject, "AddHealIncreaseByLoadoutIndex", ref thisInverse, ref i, true);
                            }
                        }   
                    }
                }
                if (m_AppliesToCooldownReduction)
                {
                    Messenger<float>.Broadcast(m_TargetGameObject, "AddCooldownReduce", ref thisInverse, true);
                }
                if (m_AppliesToRespawnReduction)
                {
                    Messenger<float>.Broadcast(m_TargetGameObject, "AddRespawnTimeReduce", ref thisInverse, true);
                }
            }

            if (0.0f != m_LifeStealPercent)
            {
                // Negated steal, with 0.2 becoming -0.2, to cancel the AddEnergySteal sent by
                // Apply.
                float lifeStealInverse = -1.0f * m_LifeStealPercent;
                Messenger<EnergyPool.Type, float>.Broadcast(m_TargetGameObject, "AddEnergySteal", ref m_LifeStealEnergyType, ref lifeStealInverse, true);
            }

            if (null != m_DynamicModifiers && m_DynamicModifiers.Length > 0)
            {
                StatusEffectEnergyDeltaAdjust effect = this;
                // Sent with false, matching the true that Apply sent for the same instance.
                bool applied = false;
                Messenger<StatusEffectEnergyDeltaAdjust, bool>.Broadcast(m_TargetGameObject, "ModifierEffectEnergyDeltaAdjust", ref effect, ref applied);
            }
        }
    }
}
