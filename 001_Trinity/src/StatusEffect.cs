/*
 * Attaches a timed or permanent effect to a target GameObject, keeps it on the target's position
 * and rotation each frame, and removes it when the target is gone or its timer elapses. Fire is
 * the entry point: it fetches the target's StatusEffect list through the Messenger and asks each
 * existing effect's CompareToOther how the new one should coexist. It then either adds and applies
 * the new effect or returns it to the pool. CeaseFire reverses Apply through UnApply, takes the
 * effect off the target's list and can free the GameObject to the pool. Subclasses override Apply,
 * UnApply, CompareToOther and GetDescriptor, while the nested DynamicModifier scales values by the
 * target's current health, mana or speed.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffect : MonoBehaviour
{
    /// <summary>
    /// Category that CheckDispel matches against the requested dispel flags.
    /// </summary>
    public StatusEffect.Type             m_Type = StatusEffect.Type.NEUTRAL;
    public string                        m_StatusName = string.Empty;
    public bool                          m_CanBeDispelled;
    public bool                          m_Invulnerable;
    /// <summary>
    /// When either the existing or the incoming effect has this set, the base CompareToOther
    /// returns Add, so both are kept.
    /// </summary>
    public bool                          m_Stacks;
    public DynamicModifier[]             m_DynamicModifiers;    // Some status effects can be modified by the user's current health or mana
    public BoostLoadout[]                m_BoostedLoadouts;     // Used to replace loadouts with another
    /// <summary>
    /// Read by StatusEffectEnergyDeltaAdjust to send one message per true entry of
    /// m_LoadoutsToApplyEffect instead of a single target-wide message.
    /// </summary>
    public bool                          m_UseLoadoutIndexStatusEffect;
    public bool[]                        m_LoadoutsToApplyEffect;
    /// <summary>
    /// Seconds the effect lasts; -1 marks a permanent effect that Update never times out and that
    /// CompareToOtherTimer answers with Add.
    /// </summary>
    public float                         m_Duration;
    public BasicEffect                   m_Effect;
    public BasicEffect                   m_DeathEffect;
    
    protected GameObject                 m_TargetGameObject;
    protected GameObject                 m_OriginatingObject;
    protected PlayerNode                 m_OriginatingPlayer;
    protected Loadout                    m_OriginatingLoadout;
    protected Timer                      m_DurationTimer;
    protected BasicEffect                m_PlayingEffect;
    /// <summary>
    /// Set by Apply and cleared by UnApply; CeaseFire only removes and unapplies while this is
    /// true, so repeated CeaseFire calls undo the effect once.
    /// </summary>
    protected bool                       m_Active;

    /// <summary>
    /// Multiplies the scalars of every DynamicModifier for the given target and returns 1 when none
    /// are configured; modifiers giving 1.5 and 0.5 yield 0.75.
    /// </summary>
    public float GetDynamicModifier(GameObject targetObject)
    {
        if (m_DynamicModifiers != null && m_DynamicModifiers.Length > 0)
        {
            float modifier = 1.0f;
            for (int i = 0; i < m_DynamicModifiers.Length; i++)
            {
                modifier *= m_DynamicModifiers[i].GetModifierScalar(targetObject);
            }
            return modifier;
        }

        return 1.0f;
    }

    #region Monobehavior Functions
    public virtual void Awake()
    {
        Init();
    }

    public virtual void PoolAwake()
    {
        Init();
    }

    /// <summary>
    /// Reached from both Unity's Awake and the pool's PoolAwake, so a reused pooled instance starts
    /// with no target, inactive, with no playing visual and with a fresh timer.
    /// </summary>
    public virtual void Init()
    {
        m_TargetGameObject  = null;
        // The timer is rebuilt from the serialized m_Duration; later changes must go through
        // SetDuration to reach it.
        m_DurationTimer     = new Timer(m_Duration, true);
        m_PlayingEffect     = null;
        m_Active            = false;
    }

    /// <summary>
    /// Fire must set the target before the first Update, otherwise the null-target branch ends the
    /// effect and frees it to the pool at once.
    /// </summary>
    public virtual void Update()
    {
        // If our target is not dead yet
        if (null != m_TargetGameObject)
        {
            transform.position = m_TargetGameObject.transform.position;
            transform.rotation = m_TargetGameObject.transform.rotation;
        }
        else
        {
            // Under Unity's overloaded equality a destroyed target also compares equal to null, so
            // this path ends the effect once its target is gone.
            CeaseFire();
            return;
        }

        // If this is a timed status
        if (-1 != m_Duration)
        {
            // Update timer
            m_DurationTimer.Update(Time.deltaTime);

            // When elapsed, remove timers
            if (m_DurationTimer.GetIsElapsed())
            {
                // Permanent effects skip the timer entirely; timed ones cease and return to the
                // pool on the frame the timer reports elapsed.
                CeaseFire();
            }
        }
    }

    public void OnDestroy()
    {
        // Passing false undoes the effect without asking the pool to destroy an object that is
        // already being torn down.
        CeaseFire(false);
    }

    public void OnPoolDestroy()
    {
        CeaseFire(false);
    }

    #endregion

    #region Apply/Remove Status Effects

    /// <summary>
    /// The answer an existing effect gives about an incoming one: Replace ceases the existing
    /// effect and keeps the incoming one, Add keeps both, Ignore frees the incoming one.
    /// </summary>
    public enum CompareResult
    {
        Replace = 0,    // Delete the old one
        Add = 1,        // Keep both
        Ignore = 2,     // Discard this one
    }

    /// <summary>
    /// Fire calls this on each effect already on the target, passing the incoming effect as
    /// OtherEffect, so this is the existing effect. Two invulnerability effects fall back to the
    /// timer comparison; otherwise boosted loadouts are compared index by index. Existing {loadout
    /// 2, level 1} against incoming {loadout 2, level 3} returns Replace, and the reverse returns
    /// Ignore.
    /// </summary>
    public virtual CompareResult CompareToOther(StatusEffect OtherEffect)
    {
        // If there is another status effect here, and it's short lived, then add the new one
        if (null == OtherEffect || OtherEffect.m_Stacks || m_Stacks)
        {
            return CompareResult.Add;
        }

        if(m_Invulnerable && OtherEffect.m_Invulnerable)
        {
            return CompareToOtherTimer(OtherEffect);
        }

        //Check to see if one contains loadout boosts and either replace or add that boost
        if (m_BoostedLoadouts.Length > 0 && OtherEffect.m_BoostedLoadouts.Length > 0)
        {
            for (int i = 0; i < m_BoostedLoadouts.Length; i++)
            {
                // Comparison stops at the shorter array; pairs with differing LoadoutNumber or
                // equal Level never decide, which leaves the default Add.
                if (OtherEffect.m_BoostedLoadouts.Length > i)
                {
                    if (OtherEffect.m_BoostedLoadouts[i].LoadoutNumber == m_BoostedLoadouts[i].LoadoutNumber)
                    {
                        if (OtherEffect.m_BoostedLoadouts[i].Level > m_BoostedLoadouts[i].Level)
                        {
                            return CompareResult.Replace; 
                        }
                        else if (OtherEffect.m_BoostedLoadouts[i].Level < m_BoostedLoadouts[i].Level)
                        {
                            return CompareResult.Ignore;                           
                        }
                    }
                }
                else
                {
                    break;
                }
            }
        }

        return CompareResult.Add;
    }

    /// <summary>
    /// Records what caused the effect; subclasses such as the dispel effect send activity reports
    /// to these.
    /// </summary>
    public void SetOriginator(GameObject Originator, PlayerNode OriginatingPlayer, Loadout OriginatingLoadout)
    {
        m_OriginatingObject = Originator;
        m_OriginatingPlayer = OriginatingPlayer;
        m_OriginatingLoadout = OriginatingLoadout;
    }

    /// <summary>
    /// The timer is reset before comparing, so the incoming effect's remaining time is its full
    /// duration when older effects weigh it in CompareToOtherTimer.
    /// </summary>
    public void Fire(GameObject Target)
    {
        m_TargetGameObject = Target;
        m_DurationTimer.Reset();

        // Get any status effects on this gameobject
        List<StatusEffect> theEffects = null;
        // A false return is treated as no list on the target: a StatusEffectList component is
        // added and the query repeated to obtain its list.
        if (!Messenger<List<StatusEffect>>.Broadcast(m_TargetGameObject, "GetStatusEffectList", ref theEffects, true))
        {
            m_TargetGameObject.AddComponent<StatusEffectList>();
            Messenger<List<StatusEffect>>.Broadcast(m_TargetGameObject, "GetStatusEffectList", ref theEffects, true);
        }

        // Add is the default; only the first Replace or Ignore answer changes it, and no later
        // effects are asked.
        CompareResult highestResult = CompareResult.Add;

        // iterate through all status effects on this gameobject
        for (int i = 0; i < theEffects.Count; i++)
        {
            // Handle the no old status effect first
            StatusEffect oldEffect = theEffects[i];
            if (null == oldEffect)
            {
                continue;
            }

            // Otherwise...
            CompareResult result = oldEffect.CompareToOther(this);
            // Replace the existing status effect with this one
            if (result == CompareResult.Replace)
            {
                highestResult = result;
                // Ceasing the old effect can remove it from theEffects, so the loop breaks at once
                // instead of continuing over the changed list.
                oldEffect.CeaseFire();
                break;
            }
            // ...or keep the old status effect and ignore this one
            else if(result == CompareResult.Ignore)
            {
                highestResult = result;
                break;
            }
            // ...else add the status effect
        }

        // Only if this should be added
        if (highestResult == CompareResult.Add || highestResult == CompareResult.Replace)
        {
            // Add this to the list
            theEffects.Add(this);

            // Start this status effect
            Apply();
        }
        // Nullify this
        else
        {
            // An ignored incoming effect was never applied, so it is freed directly without
            // CeaseFire.
            GameObjectPoolManager.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Only an active effect is removed from the list and unapplied, so a second call, or a call on
    /// a never-applied effect, at most frees the object. The list is touched only while the target
    /// is still active in the hierarchy, but UnApply runs either way.
    /// </summary>
    public virtual void CeaseFire(bool DestroyMe)
    {   
        if (m_Active)
        {
            // Get the list of all status effects on this object
            if (null != m_TargetGameObject && m_TargetGameObject.activeInHierarchy)
            {
                List<StatusEffect> theEffects = null;
                if (!Messenger<List<StatusEffect>>.Broadcast(m_TargetGameObject, "GetStatusEffectList", ref theEffects, true))
                {
                    m_TargetGameObject.AddComponent<StatusEffectList>();
                    Messenger<List<StatusEffect>>.Broadcast(m_TargetGameObject, "GetStatusEffectList", ref theEffects, true);
                }

                // Remove this from the list
                theEffects.Remove(this);
            }

            // Stop this status effect
            UnApply();
        }

        if (DestroyMe)
        {
            // Free to pool after our duration
            GameObjectPoolManager.Destroy(gameObject);
        }
    }

    public virtual void CeaseFire()
    {
        CeaseFire(true);
    }

    /// <summary>
    /// Keeps the field and the timer in step; Update and CompareToOtherTimer read the field to
    /// decide permanence.
    /// </summary>
    public virtual void SetDuration(float seconds)
    {
        m_Duration = seconds;
        m_DurationTimer.SetLength(m_Duration);
    }

    /// <summary>
    /// True only for a dispellable effect whose m_Type matches a requested category; a NEGATIVE
    /// effect checked with (false, true, false) returns true.
    /// </summary>
    public bool CheckDispel(bool DispelPositive, bool DispelNegative, bool DispelNeutral)
    {
        if (!m_CanBeDispelled)
        {
            return false;
        }

        if ((DispelPositive && m_Type == Type.POSITIVE) ||
            (DispelNegative && m_Type == Type.NEGATIVE) ||
            (DispelNeutral && m_Type == Type.NEUTRAL))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Base effects add no text; subclasses append their lines with AddToStringWithSeparator.
    /// </summary>
    public virtual string GetDescriptor(string separator)
    {
        return string.Empty;
    }

    protected virtual void Apply()
    {
        // Marked active first, so a later CeaseFire knows there is something to undo.
        m_Active = true;

        // Does not start the visual again while one is already playing.
        if (null != m_Effect && null == m_PlayingEffect)
        {
            m_PlayingEffect = BasicEffect.PlayEffect(m_TargetGameObject, m_Effect);
        }

        if (m_Invulnerable)
        {
            EnergyPool.Type type = EnergyPool.Type.HEALTH;
            // m_Invulnerable itself is passed by ref as the flag and is true here because of the
            // surrounding check.
            Messenger<EnergyPool.Type, bool>.Broadcast(m_TargetGameObject, MsgKeys.SetInvulnerable, ref type, ref m_Invulnerable, true);
        }
    }

    protected virtual void UnApply()
    {
        m_Active = false;

        // Allow status effects to use a "closing" animation before stopping the effect
        if (null != m_PlayingEffect)
        {
            BasicEffect.StopEffect(ref m_PlayingEffect);
            m_PlayingEffect = null;
        }

        // Plays whenever an active effect ends, whether by timeout, replacement or destruction.
        if (null != m_DeathEffect)
        {
            BasicEffect.PlayEffect(m_TargetGameObject, m_DeathEffect);
        }

        // Clears invulnerability on the same HEALTH pool that Apply set it on.
        if (null != m_TargetGameObject && m_Invulnerable)
        {
            bool activate = false;
            EnergyPool.Type type = EnergyPool.Type.HEALTH;
            Messenger<EnergyPool.Type, bool>.Broadcast(m_TargetGameObject, MsgKeys.SetInvulnerable, ref type, ref activate, true);
        }
    }

    /// <summary>
    /// Integer overload that converts both values and defers to the float version.
    /// </summary>
    protected virtual CompareResult CompareToOtherValues(StatusEffect OtherEffect, int Value, int OtherValue)
    {
        return CompareToOtherValues(OtherEffect, (float)Value, (float)OtherValue);
    }

    /// <summary>
    /// Also called on the existing effect with the incoming effect's value as OtherValue. A smaller
    /// existing magnitude gives Replace, a larger one gives Ignore, and equal magnitudes go to the
    /// timer; existing 0.2 against incoming -0.3 compares 0.2 &lt; 0.3 and returns Replace.
    /// </summary>
    protected virtual CompareResult CompareToOtherValues(StatusEffect OtherEffect, float Value, float OtherValue)
    {
        CompareResult result;

        // If this value is less than the other, replace
        if (Mathf.Abs(Value) < Mathf.Abs(OtherValue))
        {
            result = CompareResult.Replace;
        }
        // If this value is more than the other, discard
        else if (Mathf.Abs(Value) > Mathf.Abs(OtherValue))
        {
            result = CompareResult.Ignore;
        }
        // Otherwise, check the timer
        else
        {
            result = CompareToOtherTimer(OtherEffect);
        }

        return result;
    }

    /// <summary>
    /// Only the existing effect's m_Duration is checked for permanence. Otherwise the incoming
    /// effect replaces it only with more time left: existing 3 s against incoming 5 s gives
    /// Replace, and equal times give Ignore.
    /// </summary>
    protected virtual CompareResult CompareToOtherTimer(StatusEffect OtherEffect)
    {
        // If one of these is a permanent effect, forget it
        if (m_Duration == -1)
        {
            return CompareResult.Add;
        }

        CompareResult result;

        // If this status has less time remaining than the old one, replace it
        if (m_DurationTimer.GetRemaining() < OtherEffect.m_DurationTimer.GetRemaining())
        {
            result = CompareResult.Replace;
        }
        // Otherwise delete this one
        else
        {
            result = CompareResult.Ignore;
        }

        return result;
    }

    #endregion

    #region General Helpers

    /// <summary>
    /// Inserts the separator only between parts: starting from empty, adding A and then B with ", "
    /// gives "A, B".
    /// </summary>
    protected void AddToStringWithSeparator(ref string baseString, string separator, string toAdd)
    {
        if (!string.IsNullOrEmpty(baseString))
        {
            baseString = baseString + separator;
        }
        baseString = baseString + toAdd; 
    }

    #endregion

    #region Nested Classes/Enums

    public enum Type
    {
        NEUTRAL = 0,
        POSITIVE,
        NEGATIVE,
    }

    /// <summary>
    /// Maps one stat of the target linearly from the range [MinPercent, MaxPercent] onto
    /// [ScalarAtMin, ScalarAtMax].
    /// </summary>
    [System.Serializable]
    public class DynamicModifier
    {
        public enum Type
        {
            HEALTH = 0,
            MANA,
            SPEED,
        }

        public Type     ModifierType;
        public float    MinPercent;
        public float    ScalarAtMin;
        public float    MaxPercent = 1.0f;
        public float    ScalarAtMax = 1.0f;

        /// <summary>
        /// HEALTH and MANA use current over max energy, and SPEED uses the target's reported speed
        /// modifier as it is; values outside the range are clamped to its ends. Min 0, ScalarAtMin
        /// 2, Max 1, ScalarAtMax 1 and health 25 of 100 give percent 0.25 and a scalar of 2 + (1 -
        /// 2) * 0.25 = 1.75.
        /// </summary>
        public float GetModifierScalar(GameObject targetObject)
        {
            float percent = 0.0f;
            if (ModifierType == Type.HEALTH)
            {
                EnergyPool.Type eType = EnergyPool.Type.HEALTH;
                float current = 0.0f;
                float max = 0.0f;
                Messenger<EnergyPool.Type, float>.Broadcast(targetObject, "GetCurrentEnergy", ref eType, ref current, true);
                Messenger<EnergyPool.Type, float>.Broadcast(targetObject, "GetMaxEnergy", ref eType, ref max, true);
                // The max is floored at 1, so a max energy of zero divides by 1 rather than by
                // zero.
                percent = current / Mathf.Max(1.0f, max);
            }
            else if (ModifierType == Type.MANA)
            {
                EnergyPool.Type eType = EnergyPool.Type.MANA;
                float current = 0.0f;
                float max = 0.0f;
                Messenger<EnergyPool.Type, float>.Broadcast(targetObject, "GetCurrentEnergy", ref eType, ref current, true);
                Messenger<EnergyPool.Type, float>.Broadcast(targetObject, "GetMaxEnergy", ref eType, ref max, true);
                percent = current / Mathf.Max(1.0f, max);
            }
            else if (ModifierType == Type.SPEED)
            {
                Messenger<float>.Broadcast(targetObject, "GetCurrentSpeedModifier", ref percent, true);
            }

            float minPercent = MinPercent;
            float maxPercent = MaxPercent;
            float scalarMin = ScalarAtMin;
            float scalarMax = ScalarAtMax;
            // A reversed range is swapped together with its scalars, so each scalar stays tied to
            // its own end.
            if (MinPercent > MaxPercent)
            {
                minPercent = MaxPercent;
                maxPercent = MinPercent;
                scalarMin = ScalarAtMax;
                scalarMax = ScalarAtMin;
            }

            percent = Mathf.Clamp(percent, minPercent, maxPercent);
            
            float interpolatePercent = 0.0f;
            float percentWidth = maxPercent - minPercent;
            // A zero-width range skips the division and yields the scalar of the lower end.
            if (percentWidth > float.Epsilon)
            {
                interpolatePercent = (percent - minPercent) / percentWidth;
            }
            float modifier = scalarMin + (scalarMax - scalarMin) * interpolatePercent;

            return modifier;
        }
    }

    /// <summary>
    /// A loadout number paired with a level, which CompareToOther uses when two effects boost the
    /// same loadout.
    /// </summary>
    [System.Serializable]
    public class BoostLoadout
    {
        public int LoadoutNumber;
        public int Level;
    }

    #endregion
}
