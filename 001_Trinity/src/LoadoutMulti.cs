/*
 * Groups the Loadout components on its direct child objects and acts for them. Firing fires every
 * child together. Cooldown and energy-cost reductions, the hardpoint slot and upgrades are passed
 * to each child before its own base handling, and interrupts are passed on only when
 * m_InterruptAppliesToChildren is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadoutMulti : Loadout
{
    public bool m_InterruptAppliesToChildren;

    private List<Loadout> childrenLoadouts = new List<Loadout>();

    public override void Awake()
    {
        base.Awake();

        // Indices start at 1 so that 0 can mean the parent in GetLoadoutByChildIndex. Children
        // follow transform order, and a child with no Loadout uses no index, so the children with
        // loadouts get 1, 2 and so on.
        int childLoadoutIndex = 1;

        foreach (Transform child in transform)
        {
            Loadout pLoadout = child.gameObject.GetComponent<Loadout>();
            if (null != pLoadout)
            {
                childrenLoadouts.Add(pLoadout);
                pLoadout.SetChildLoadoutIndex(childLoadoutIndex++);
            }
        }
    }

    public override void Start()
    {
        base.Start();

        // A passive, triggered parent is disarmed when any child fires on afterburner, death or
        // another's death.
        if (m_Passive && m_IsTriggered)
        {
            foreach (Loadout loadout in childrenLoadouts)
            {
                if (loadout.m_FireOnAfterburner ||
                    loadout.m_FireOnDeath ||
                    loadout.m_FireOnOthersDeath.DoesFireOnOthersDeath())
                {
                    m_IsTriggered = false;
                    break;
                }
            }
        }
    }

    public override void DoActualFire()
    {
        FireMultipleLoadouts(childrenLoadouts, true);

        base.DoActualFire();
    }

    public override bool IsChildLoadout(int LoadoutInstanceID)
    {
        foreach (Loadout childLoadout in childrenLoadouts)
        {
            if (childLoadout.gameObject.GetInstanceID() == LoadoutInstanceID)
            {
                return true;
            }
        }
        return false;
    }

    public override void AddCooldownReduction(float reduction)
    {
        foreach (Loadout childLoadout in childrenLoadouts)
        {
            childLoadout.AddCooldownReduction(reduction);
        }
        base.AddCooldownReduction(reduction);
    }

    public override void AddEnergyCostReduction(float reduction)
    {
        foreach (Loadout childLoadout in childrenLoadouts)
        {
            childLoadout.AddEnergyCostReduction(reduction);
        }
        base.AddEnergyCostReduction(reduction);
    }

    public override void SetHardpointSlotIndex(int slot)
    {
        foreach (Loadout childLoadout in childrenLoadouts)
        {
            childLoadout.SetHardpointSlotIndex(slot);
        }
        base.SetHardpointSlotIndex(slot);
    }

    public override Loadout GetLoadoutByChildIndex(int childIndex)
    {
        // An index of zero or less, or one that matches no child, returns the parent itself.
        if (childIndex > 0)
        {
            foreach (Loadout childLoadout in childrenLoadouts)
            {
                if (childLoadout.GetChildLoadoutIndex() == childIndex)
                {
                    return childLoadout;
                }
            }
        }
        return this;
    }

    public override void InstallUpgrade(Loadout oldLoadout, bool isChild)
    {
        foreach (Loadout childLoadout in childrenLoadouts)
        {
            // Children always receive isChild true, whatever this call was given.
            childLoadout.InstallUpgrade(oldLoadout, true);
        }

        base.InstallUpgrade(oldLoadout, isChild);
    }

    public override void Interrupt()
    {
        if(m_InterruptAppliesToChildren)
        {
            foreach (Loadout childLoadout in childrenLoadouts)
            {
                childLoadout.Interrupt();
            }
        }

        base.Interrupt();
    }
}
