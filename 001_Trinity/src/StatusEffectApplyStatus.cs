using UnityEngine;
 
/// <summary>
/// Holds effects that are handed to the target while this effect is active and taken back when it
/// ends.
/// </summary>
public class StatusEffectApplyStatus : StatusEffect
{
    public enum WhenToApply
    {
        ON_HIT = 0,
    }

    public StatusEffect[]       m_EffectsToApply;

    public WhenToApply          m_WhenToApply;


    public override CompareResult CompareToOther(StatusEffect OtherEffect)
    {
        // If there is another status effect here, and it's short lived, then add the new one
        if (null == OtherEffect || OtherEffect.m_Stacks || m_Stacks)
        {
            return CompareResult.Add;
        }

        // Same status of this kind: keep the one with more time remaining
        if (OtherEffect is StatusEffectApplyStatus && m_StatusName.Equals(OtherEffect.m_StatusName))
        {
            StatusEffectApplyStatus otherApplyStatus = (StatusEffectApplyStatus)OtherEffect;
            // If this status has less time remaining than the other one, replace it
            if (m_DurationTimer.GetRemaining() < otherApplyStatus.m_DurationTimer.GetRemaining())
            {
                return CompareResult.Replace;
            }
            // Otherwise delete the other one
            else
            {
                return CompareResult.Ignore;
            }
        }

        //Otherwise, add the status
        return CompareResult.Add;
    }

    protected override void Apply()
    {
        base.Apply();

        if (null != m_TargetGameObject)
        {
            Messenger<StatusEffect[], WhenToApply>.Broadcast(m_TargetGameObject, "AddStatusEffectsToApply", ref m_EffectsToApply, ref m_WhenToApply, true);
        }
    }

    protected override void UnApply()
    {
        base.UnApply();

        if (null != m_TargetGameObject)
        {
            // Passes the same array and timing as Apply, so the removal mirrors the add.
            Messenger<StatusEffect[], WhenToApply>.Broadcast(m_TargetGameObject, "RemoveStatusEffectsToApply", ref m_EffectsToApply, ref m_WhenToApply, true);
        }
    }
}
