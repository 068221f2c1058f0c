/*
 * Tracks damage dealt to the owner, with one record per damaging object, keyed by instance ID and
 * stamped with network time. AddDamage adds to a running total. GetHighestDamager later reads
 * those records to find a killer and assists. Records are never dropped because of time: stale
 * ones are only skipped when read. A record is replaced when the same player node deals damage
 * through a different object.
 */
using UnityEngine;
using System.Collections.Generic;

public class AggroList : MonoBehaviour {
    public float m_DecayTime = 10;

    Dictionary<int, DamagerInfo> m_DamagerList = new Dictionary<int, DamagerInfo>();
    public class DamagerInfo{
        public GameObject Damager;
        public PlayerNode DamagerPlayer;
        public double LastHitTime = 0;
        public float DamageAmount = 0;
        public string DamageDisplay;
    }

    public void AddDamage(float Damage, GameObject Damager, string DamageDisplay, PlayerNode DamagerPlayer)
    {
        DamagerInfo CurrentDamagerInfo = null;
        // A repeat hit from the same object adds to its total and refreshes the display string,
        // player node and hit time; for example, hits of 30 then 20 leave 50.
        if (m_DamagerList.TryGetValue(Damager.GetInstanceID(), out CurrentDamagerInfo))
        {
            CurrentDamagerInfo.DamageAmount += Damage;
            CurrentDamagerInfo.DamageDisplay = DamageDisplay;
            CurrentDamagerInfo.DamagerPlayer = DamagerPlayer;
            CurrentDamagerInfo.LastHitTime = uLink.Network.time;
        }
        else
        {
            //they used a different ship on the same pc, remove the record of them using the old ship, add new ship
            if (DamagerPlayer != null)
            {
                foreach(KeyValuePair<int, DamagerInfo> pair in m_DamagerList)
                {
                    DamagerInfo NextDamagerInfo = pair.Value;
                    if (NextDamagerInfo.DamagerPlayer == DamagerPlayer)
                    {
                        // Only the first record for this player is removed. Breaking right after
                        // Remove also stops the loop from enumerating a dictionary that was just
                        // changed.
                        m_DamagerList.Remove(pair.Key);
                        break;
                    }
                }
            }

            CurrentDamagerInfo = new DamagerInfo();
            CurrentDamagerInfo.DamageAmount = Damage;
            CurrentDamagerInfo.Damager = Damager;
            CurrentDamagerInfo.DamageDisplay = DamageDisplay;
            CurrentDamagerInfo.DamagerPlayer = DamagerPlayer;
            CurrentDamagerInfo.LastHitTime = uLink.Network.time;
            m_DamagerList.Add(Damager.GetInstanceID(), CurrentDamagerInfo);
        }
        
    }

    /// <summary>
    /// AssistList is always replaced with a new list. Returns true and fills Damager and
    /// DamageDisplay only when some live record has a positive total.
    /// </summary>
    public bool GetHighestDamager(ref GameObject Damager, ref string DamageDisplay, ref List<DamagerInfo> AssistList, GameObject filterKiller, PlayerNode filterKillerPlayer)
    {
        AssistList = new List<DamagerInfo>();

        double CurTime = uLink.Network.time;
        DamagerInfo HighestDamagerInfo = null;
        float HighestDamage = 0;
        foreach (DamagerInfo CurrentDamagerInfo in m_DamagerList.Values)
        {            
            // A record counts only if its last hit is newer than m_DecayTime; with a decay of 10,
            // a hit at time 100 counts until just before 110.
            if (CurrentDamagerInfo.LastHitTime + m_DecayTime > CurTime)
            {
                if (null != CurrentDamagerInfo.Damager || CurrentDamagerInfo.DamagerPlayer != null)
                {
                    // The highest total starts at 0, so records with zero or negative totals never
                    // win, and a tie keeps the record met first.
                    if (CurrentDamagerInfo.DamageAmount > HighestDamage)
                    {
                        HighestDamagerInfo = CurrentDamagerInfo;
                        HighestDamage = CurrentDamagerInfo.DamageAmount;
                    }

                    // A filtered killer can still be the top damager but stays out of the assists.
                    if (null != filterKiller && CurrentDamagerInfo.Damager == filterKiller)
                    {
                        continue;
                    }else if (filterKillerPlayer != null && CurrentDamagerInfo.DamagerPlayer == filterKillerPlayer)
                    {
                        continue;
                    }
                    AssistList.Add(CurrentDamagerInfo);
                }
            }
        }

        if (HighestDamagerInfo != null)
        {
            Damager = HighestDamagerInfo.Damager;
            DamageDisplay = HighestDamagerInfo.DamageDisplay;
            // With no filter given, the top damager is treated as the killer and removed from the
            // assists.
            if(null == filterKiller && filterKillerPlayer == null)
            {
                AssistList.Remove(HighestDamagerInfo);
            }
            return true;
        }
        return false;
    }
}
