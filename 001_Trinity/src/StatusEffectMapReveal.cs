/*
 * A status effect that broadcasts SetMapReveal true to its target when applied and false when
 * unapplied.
 */
using UnityEngine;

/// <summary>
/// StatusEffectMapReveal is what the title says.
/// </summary>
public class StatusEffectMapReveal : StatusEffect 
{
    public override StatusEffect.CompareResult CompareToOther(StatusEffect OtherEffect)
    {
        if (null == OtherEffect || OtherEffect.m_Stacks || this.m_Stacks)
        {
            return CompareResult.Add;
        }

        if (OtherEffect is StatusEffectMapReveal && m_StatusName.Equals(OtherEffect.m_StatusName))
        {
            StatusEffectMapReveal OtherEffectMapReveal = OtherEffect as StatusEffectMapReveal;

            // Compares only non-stacking effects of this class with the same name: 3s remaining
            // here against 5s on the other returns Replace, while equal or longer remaining time
            // returns Ignore.
            if (m_DurationTimer.GetRemaining() < OtherEffectMapReveal.m_DurationTimer.GetRemaining())
            {
                return CompareResult.Replace;
            }

            return CompareResult.Ignore;
        }
        return CompareResult.Add;
    }

    protected override void Apply()
    {
        base.Apply();

        bool arg = true;
        Messenger<bool>.Broadcast(m_TargetGameObject, "SetMapReveal", ref arg, true);
    }

    protected override void UnApply()
    {
        base.UnApply();

        bool arg = false;
        Messenger<bool>.Broadcast(m_TargetGameObject, "SetMapReveal", ref arg, true);
    }
}
