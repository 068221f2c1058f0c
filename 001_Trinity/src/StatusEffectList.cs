using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// StatusEffectList is a serializable class to be attached to gameobjects that have statuseffects that can be applied
/// to themselves.
/// usage:  attach StatusEffectList as a component to a prefab
///         add this as a callback to handlers interested in keeping track of gameobjects status.
/// </summary>
public class StatusEffectList: MonoBehaviour
{
    /// <summary>
    /// Set only by entering a depot of our own team, or of team -1, whose definition clears
    /// negative effects. While true, CanApplyNegativeEffect answers false.
    /// </summary>
    protected bool m_InDepot;
    protected List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    protected List<StatusEffectEnergyDeltaAdjust> m_ModifiedEnergyDeltaAdjustEffects = new List<StatusEffectEnergyDeltaAdjust>();

    /// <summary>
    /// Add message handlers here.
    /// </summary>
    public void OnEnable()
    {
        Messenger<List<StatusEffect>>.AddListener(gameObject, "GetStatusEffectList", OnGetList);
        Messenger<int, int>.AddListener(gameObject, "GetStatusEffectBoost", OnGetBoost);
        Messenger<bool, bool, bool, int>.AddListener(gameObject, "DispelStatus", OnDispelStatus);

        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotEntered", OnSetInDepot);
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotExited", OnSetOutDepot);

        Messenger<bool>.AddListener(gameObject, "CanApplyNegativeEffect", OnCanApplyNegativeEffect);

        Messenger<List<StatusEffectEnergyDeltaAdjust>>.AddListener(gameObject, "GetModifiedEnergyDeltaAdjustEffects", OnGetModifiedEnergyDeltaAdjustEffects);
        Messenger<StatusEffectEnergyDeltaAdjust, bool>.AddListener(gameObject, "ModifierEffectEnergyDeltaAdjust", OnModifierEffectEnergyDeltaAdjust);
    }

    /// <summary>
    /// Remove message handlers here.
    /// </summary>
    public void OnDisable()
    {
        Messenger<List<StatusEffect>>.RemoveListener(gameObject, "GetStatusEffectList", OnGetList);
        Messenger<int, int>.RemoveListener(gameObject, "GetStatusEffectBoost", OnGetBoost);
        Messenger<bool, bool, bool, int>.RemoveListener(gameObject, "DispelStatus", OnDispelStatus);

        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotEntered", OnSetInDepot);
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotExited", OnSetOutDepot);

        Messenger<bool>.RemoveListener(gameObject, "CanApplyNegativeEffect", OnCanApplyNegativeEffect);

        Messenger<List<StatusEffectEnergyDeltaAdjust>>.RemoveListener(gameObject, "GetModifiedEnergyDeltaAdjustEffects", OnGetModifiedEnergyDeltaAdjustEffects);
        Messenger<StatusEffectEnergyDeltaAdjust, bool>.RemoveListener(gameObject, "ModifierEffectEnergyDeltaAdjust", OnModifierEffectEnergyDeltaAdjust);
    }

    /// <summary>
    /// Destroy must remove all the status effects.
    /// </summary>
    public void OnDestroy()
    {
        RemoveAllStatusEffects();
    }

    /// <summary>
    /// Because GameObjects are pooled, OnDestroy will not necessarily get called and so
    /// we need to handle cleanup as the GameObject get pooled.
    /// </summary>
    public void OnPoolDestroy()
    {
        RemoveAllStatusEffects();
    }
    
    /// <summary>
    /// Remove every status effect attached to this object.
    /// </summary>
    public void RemoveAllStatusEffects()
    {
        var WorkingList = m_StatusEffects;

        // the destroy call below will eventually call RemoveStatusFromList and since we are enumerating
        // through the list we are destroying, we cant just store the dead effects off to the side in a second
        // list because there is no way to guarantee we would catch new ones that appear while we are doing
        // the destroy - so, we create a whole new list for new effects and destroy the entire old one
        m_StatusEffects = new List<StatusEffect>();

        foreach (StatusEffect effect in WorkingList)
        {
            // Entries can already be destroyed Unity objects, which compare equal to null, so they
            // are skipped rather than destroyed twice.
            if (null != effect &&
                null != effect.gameObject)
            {
                Destroy(effect.gameObject);
            }
        }

        // do same as StatusEffects, create a new list since we are getting dynamic remove
        // calls (from stuff being deleted in the destroy call above) while we are enumerating
        m_ModifiedEnergyDeltaAdjustEffects = new List<StatusEffectEnergyDeltaAdjust>();
    }
    
    /// <summary>
    /// handler to GetStatusEffects which takes a reference to our internal list of all attached statuseffects.
    /// </summary>
    /// <param name="List"></param>
    public void OnGetList(ref List<StatusEffect> List)
    {
        // Hands out the live list, not a copy. RemoveAllStatusEffects swaps in a new list, so a
        // reference held from before that goes stale.
        List = m_StatusEffects;
    }

    /// <summary>
    /// First effect in list order that boosts this loadout wins. Level is left at the caller's
    /// value when nothing matches.
    /// </summary>
    public void OnGetBoost(ref int Loadout, ref int Level)
    {
        foreach (StatusEffect effect in m_StatusEffects)
        {
            if (effect.m_BoostedLoadouts.Length > 0)
            {
                foreach (StatusEffect.BoostLoadout bLoadout in effect.m_BoostedLoadouts)
                {
                    if (bLoadout.LoadoutNumber == Loadout)
                    {
                        Level = bLoadout.Level;
                        return;
                    }
                }
            }
        }
    }

	/// <summary>
	/// ResultCount is added to, never reset, so the caller's starting value carries through.
	/// </summary>
	public void OnDispelStatus(ref bool DispelPositive, ref bool DispelNegative, ref bool DispelNeutral, ref int ResultCount)
    {
        // first get a list of all things we want to dispel
        // this also accumulates the number of StatusEffects that match what we want to dispel
        List<StatusEffect> DispelEffects = new List<StatusEffect>();
        foreach(StatusEffect effect in m_StatusEffects)
        {
            if (effect.CheckDispel(DispelPositive, DispelNegative, DispelNeutral))
            {
                ResultCount++;
                DispelEffects.Add(effect);
            }
        }

        // now destroy them.
        // Dont do it above because CeaseFire runs to check count/timer and
        // the call above to CheckDispel is designed to PeekTimer and
        // not cause other statuses to retest
        for (int i = 0; i < DispelEffects.Count; ++i)
        {
            DispelEffects[i].CeaseFire();
        }
    }

    void OnSetInDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
    {
        // A depot team of -1 counts as ours whatever our team is.
        bool isOurs = ((DepotTeam == MyTeam) || (DepotTeam == -1));

        if (isOurs)
        {
            // Depots that don't clear negative effects never touch the flag, on entry or exit.
            if (DepotDef.clearsNegativeEffects)
            {
                m_InDepot = true;
            }
        }
    }

    void OnSetOutDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
    {
        bool isOurs = ((DepotTeam == MyTeam) || (DepotTeam == -1));

        if (isOurs)
        {
            if (DepotDef.clearsNegativeEffects)
            {
                m_InDepot = false;
            }
        }
    }

    void OnCanApplyNegativeEffect(ref bool canApply)
    {
        canApply = (m_InDepot == false);
    }

    // 'EnergyDeltaAdjust' effects arent added to the list
    // until they are applied to an energy pool and are
    // removed when the pool is released
    // this allows us to just grab the total flat/scale
    // adjustments instead of polling the pools when we need
    // to display them
    void OnGetModifiedEnergyDeltaAdjustEffects(ref List<StatusEffectEnergyDeltaAdjust> List)
    {
        List = m_ModifiedEnergyDeltaAdjustEffects;    // sets output to our list not to content
    }

    /// <summary>
    /// Adding the same effect twice keeps two entries. Removing one that isn't listed does nothing.
    /// </summary>
    void OnModifierEffectEnergyDeltaAdjust(ref StatusEffectEnergyDeltaAdjust effect, ref bool adding)
    {
        if (adding)
        {
            m_ModifiedEnergyDeltaAdjustEffects.Add(effect);
        }
        else
        {
            m_ModifiedEnergyDeltaAdjustEffects.Remove(effect);
        }
    }
}
