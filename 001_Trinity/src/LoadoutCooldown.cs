/*
 * A loadout that, when fired, tells its owner to reset or shorten its cooldowns, optionally
 * including operatives, and then runs the base fire. A reset takes precedence over a reduction,
 * and a reduction happens only when m_ReduceCooldowns is positive. CanFire can refuse to fire when
 * the owner reports that no cooldown is running.
 */
using UnityEngine;

public class LoadoutCooldown : Loadout
{
    public float m_ReduceCooldowns; // Reduce by this many seconds, min 0.
    public bool m_IncludeOps; // Should reduction also apply to operattives?
    public bool m_ResetCooldowns = true; // Takes precedence over ReduceCooldowns if true?
    public bool m_AllowFireIfNoCoolDowns = true;

    public override void DoActualFire()
    {
        if (null != m_Owner)
        {
            if (m_ResetCooldowns)
            {
                Messenger<bool>.Broadcast(m_Owner, "ResetCooldowns", ref m_IncludeOps, true);
                Messenger<int>.BroadcastToAllListeners("ConsumableFired", ref m_HardpointSlotIndex);
            }
            else if (m_ReduceCooldowns > 0.0f)
            {
                Messenger<float, bool>.Broadcast(m_Owner, "ReduceCooldowns", ref m_ReduceCooldowns, ref m_IncludeOps, true);
            }
        }

        base.DoActualFire();
    }

    protected override bool CanFire()
    {
        if (!m_AllowFireIfNoCoolDowns && !CooldownsInProgress())
        {
            return false;
        }

        return base.CanFire();
    }

    bool CooldownsInProgress()
    {
        // Defaults to false, so with no owner or no responder it reports no cooldowns. CanFire
        // then blocks firing when m_AllowFireIfNoCoolDowns is off.
        bool hasCooldownRemaining = false;
        if (null != m_Owner)
        {
            Messenger<bool>.Broadcast(m_Owner, "HasCooldownRemaining", ref hasCooldownRemaining, true);
        }

        return hasCooldownRemaining;
    }
}
