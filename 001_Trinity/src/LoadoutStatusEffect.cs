/*
 * Applies pooled status-effect instances to the root of this object's hierarchy when fired, either
 * a fixed set or one chosen by charge count in build-up mode. Effects with no duration are
 * permanent and are ceased at the next fire, on destroy or pool return, and on interrupt when
 * m_InterruptCancelsEffects is set. Timed effects are tracked only when that flag is set, and they
 * are pruned against the ship's own effect list before being ceased.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadoutStatusEffect : Loadout
{
    public bool m_IsBuildUp = false;

    [System.Serializable]
    public class StatusEffectList
    {
        public StatusEffect[] Effects;
    };
    /// <summary>
    /// One effect set per charge level, used only in build-up mode.
    /// </summary>
    public StatusEffectList[] m_BuildUpEffectsOriginator;
    public StatusEffect[] m_StatusEffectsOriginator;

    public bool m_InterruptCancelsEffects = false;

    protected List<StatusEffect> m_ActivePermanentEffects = new List<StatusEffect>();
    protected List<StatusEffect> m_ActiveTempEffects = new List<StatusEffect>();

    protected override void OnDestroy()
    {
        UnapplyPermanentEffects();
    }

    protected override void OnPoolDestroy()
    {
        UnapplyPermanentEffects();
    }

    public override void DoActualFire()
    {
        // Ceases the previous firing's permanent effects first, so repeated fires do not stack
        // them.
        UnapplyPermanentEffects();
        GameObject invoker = transform.root.gameObject;

        if (m_IsBuildUp && m_BuildUpEffectsOriginator.Length > 0 && m_NumCharges > 0)
        {
            // The index is clamped to the last set: 5 charges with 3 sets use index 2.
            int index = Mathf.Min(m_NumCharges - 1, m_BuildUpEffectsOriginator.Length - 1);

            // An empty set returns early, skipping both the ConsumableFired broadcast and
            // base.DoActualFire.
            if (m_BuildUpEffectsOriginator[index].Effects.Length <= 0)
                return;

            foreach (StatusEffect fxPrefab in m_BuildUpEffectsOriginator[index].Effects)
            {
                ApplyStatusEffect(fxPrefab, invoker);
            }
        }
        else
        {
            if (m_StatusEffectsOriginator.Length <= 0)
                return;

            foreach (StatusEffect fxPrefab in m_StatusEffectsOriginator)
            {
                ApplyStatusEffect(fxPrefab, invoker);
            }
        }

        Messenger<int>.BroadcastToAllListeners("ConsumableFired", ref m_HardpointSlotIndex);

        base.DoActualFire();
    }

    protected override void DecrementChargesOnFire()
    {
        if (m_IsBuildUp)
        {
            if (!m_AutoFireOnce)
            {
                // Build-up firing uses up all charges, unless auto-fire-once is on.
                m_NumCharges = 0;
            }
        }
        else
        {
            base.DecrementChargesOnFire();
        }
    }

    protected override void IncrementCharges()
    {
        if (m_NumCharges < m_MaxCharges)
        {
            base.IncrementCharges();

            // In build-up auto-fire mode each new charge below the maximum fires at once.
            if (m_IsBuildUp && m_AutoFireOnce)
            {
                Fire();
            }
        }
    }

    protected void ApplyStatusEffect(StatusEffect prefab, GameObject target)
    {
        if (null == prefab) return;

        // Takes an effect instance from the pool at this loadout's position and rotation.
        StatusEffect sfx = GameObjectPoolManager.Instantiate(prefab.gameObject, transform.position, transform.rotation).GetComponent<StatusEffect>();

        sfx.SetOriginator(m_Owner, m_OwnerPlayerNode, this);

        sfx.Fire(target);

        // A duration of zero or less marks a permanent effect; timed effects are kept only if an
        // interrupt may later cancel them.
        if (sfx.m_Duration <= 0.0f)
        {
            m_ActivePermanentEffects.Add(sfx);
        }
        else if (m_InterruptCancelsEffects)
        {
            RemoveExpiredTempEffects();
            m_ActiveTempEffects.Add(sfx);
        }
    }

    protected void RemoveExpiredTempEffects()
    {
        // An expired effect has left the ship's list and gone back to the pool, where another
        // ship may take it.
        List<StatusEffect> shipEffects = null;
        Messenger<List<StatusEffect>>.Broadcast(transform.root.gameObject, "GetStatusEffectList", ref shipEffects, true);
        // Keeps an entry only if it is non-null and still in the ship's list; if the ship returns
        // no list, every entry is dropped.
        m_ActiveTempEffects.RemoveAll(fx => null == fx || null == shipEffects || !shipEffects.Contains(fx));
    }

    protected void UnapplyEffects(List<StatusEffect> effectList)
    {
        foreach (StatusEffect fx in effectList)
        {
            // Only active instances are ceased, but the list is cleared either way.
            if (null != fx && fx.gameObject.activeInHierarchy)
            {
                fx.CeaseFire();
            }
        }
        effectList.Clear();
    }

    protected void UnapplyPermanentEffects()
    {
        UnapplyEffects(m_ActivePermanentEffects);
    }

    protected void UnapplyTemporaryEffects()
    {
        UnapplyEffects(m_ActiveTempEffects);
    }

    public override void Interrupt()
    {
        base.Interrupt();

        if (m_InterruptCancelsEffects)
        {
            UnapplyPermanentEffects();
            // Pruning comes before ceasing, so an instance now in use by another ship is not
            // stopped.
            RemoveExpiredTempEffects();
            UnapplyTemporaryEffects();
        }
    }
}
