using System.Collections.Generic;
using UnityEngine;
using QuavaVoAPIModels;

/// <summary>
/// Serializable definition of one achievement rule, plus the live progress it keeps while tracking:
/// awarded flags per account, timers per victim, hit groups, a damage history and elapsed times.
/// </summary>
[System.Serializable]
public class Achievement
{
    public enum AchievementType
    {
        Kill,
        Upgrade,
        Deposit,
        Special,
        Damage,
        MatchEnd,
        Energy,
        Damaged,
        Hit,
        Assist,
        TeamKill,
    }
    public enum KillFlag
    {
        None = 0,
        NoDamageFromVictim = 1, // achievement not granted if the victim ever damaged the killer before the killing blow
        NoDamageToVictimFromOtherPlayers = 2, // achievement not granted if the victim ever took damage from someone other than the killer before the killing blow (non-inclusive)
    }
    public enum ProjectileFlag
    {
        None = 0,
        IsReturning = 1, // the projectile has to be in a returning motion (from a dead ship) in order to kill.
        UndamagedByOtherProjectiles = 2, // the victim have no projectile damage taken from other projectiles before the killing blow
    }

    /// <summary>
    /// Counts recent hits per victim. A victim satisfies the group once it has at least m_HitCount
    /// hits that have not yet expired.
    /// </summary>
    [System.Serializable]
    public class HitGroup
    {
        public Projectile[] m_HitWithProjectiles;
        public int m_HitCount = 1;
        [System.Serializable]
        class State
        {
            public int m_VictimInstanceID;
            public float m_TimeToExpire;
            public State(int VictimInstanceID, float TimeToExpire)
            {
                m_VictimInstanceID = VictimInstanceID;
                m_TimeToExpire = TimeToExpire;
            }
        }

        List<State> m_States = new List<State>();

        public void AddState(int VictimInstanceID, float TimeToExpire)
        {
            m_States.Add(new State(VictimInstanceID, TimeToExpire));
        }

        /// <summary>
        /// Iterates backwards so that RemoveAt does not skip the element after a removed one. A
        /// state is dropped only when its time goes strictly below zero, so a time of exactly 0
        /// survives one more update.
        /// </summary>
        public void UpdateStates(float DeltaTime)
        {
            for (int i = m_States.Count - 1; i >= 0; --i)
            {
                State CurrState = m_States[i];
                CurrState.m_TimeToExpire -= DeltaTime;
                if (CurrState.m_TimeToExpire < 0.0f)
                    m_States.RemoveAt(i);
            }
        }

        /// <summary>
        /// Each AddState call counts as one hit, so repeated hits on the same victim add up.
        /// Example: m_HitCount 2 with states for victims 5, 5 and 7 returns [5].
        /// </summary>
        public List<int> GetVictimsForWhichSatisfied()
        {
            List<int> ReturnValue = new List<int>();
            Dictionary<int, int> HitCounts = new Dictionary<int, int>();

            foreach(State CurrState in m_States)
            {
                if(!HitCounts.ContainsKey(CurrState.m_VictimInstanceID))
                    HitCounts[CurrState.m_VictimInstanceID] = 1;
                else
                    HitCounts[CurrState.m_VictimInstanceID]++;
            }

            foreach(KeyValuePair<int, int> CurrEntry in HitCounts)
            {
                if(CurrEntry.Value >= m_HitCount)
                    ReturnValue.Add(CurrEntry.Key);
            }
            return ReturnValue;
        }
    }

    private class HistoricDamage
    {
        public HistoricDamage(float DamageAmount, float TimeToExpire)
        {
            m_DamageAmount = DamageAmount;
            m_TimeToExpire = TimeToExpire;
        }

        public float m_DamageAmount;
        public float m_TimeToExpire;
    }
    /// <summary>
    /// Keyed by account ID. An account with no entry reads as not awarded.
    /// </summary>
    Dictionary<long, bool> m_HasBeenAwarded = new Dictionary<long, bool>();

    public bool GetHasBeenAwarded(long accountID)
    {
        bool hasBeenAwarded;
        if (!m_HasBeenAwarded.TryGetValue(accountID, out hasBeenAwarded))
            hasBeenAwarded = false;
        return hasBeenAwarded;
    }

    public void SetHasBeenAwarded(long accountID, bool Val)
    {
        m_HasBeenAwarded[accountID] = Val;
    }

    public string m_Title; // not really used in production - we use m_OptionIndex.
    public Constants.Achievements m_OptionIndex;
    public float m_DisplayTime = 10.0f; // Backends are supposed to override this 
    public Projectile[] m_KillWithProjectiles;
    public KillTag.KillTagType m_KillTag;
    public KillTag.KillTagSubType m_KillSubTag;
    public KillFlag m_KillFlag;
    public KillTag.KillTagType[] m_KillNearTags;
    public bool m_KillNearEnemy;
    public ProjectileFlag m_KillProjectileFlag;
    public bool m_KillResetProgressOnDeath = false;

    
    /// <summary>
    /// Maps a victim instance ID to the seconds left before that entry expires.
    /// </summary>
    Dictionary<int, float> m_States = new Dictionary<int, float>();

    int m_ParentOptionID;

    public void SetParentOptionID(int ParentID)
    {
        m_ParentOptionID = ParentID;
    }
    public int GetParentOptionID()
    {
        return m_ParentOptionID;
    }


    public AchievementType m_AchievementType = AchievementType.Special;
    public int m_KillCount = -1;
    public float m_KillNearDistance = -1;
    public float m_KillWithinDistance = -1; // violates the idea of a Special achievement because it explicitly stores a stage variable (gamesetup or current gameposition)
    public float m_KillOutisdeDistance = -1; // violates the idea of a Special achievement because it explicitly stores a stage variable (gamesetup or current gameposition)
    public int m_KillMinCollisionCount = -1;
    public float m_KillWithMinCargoPercent = -1.0f; // 0-100 exclusive percent of cargo of victim that must be lost
    public float m_KillDamageDoneToVictim = -1.0f; // fractional damage done to victim by killer (0-1) (divide by victim max hp)
    public int m_KillMultiCount = 1; // kill multi constitutes > 1
    public float m_KillMultiTime = -1; // seconds in which killmulticount kills must happen

    public int m_DepositAmount = -1;
    public int m_UpgradeSlotIndex = -1;
    public int m_UpgradeLevel = -1;

    public Projectile[] m_DamageWithProjectiles;
    public KillTag.KillTagType m_DamageTag;
    public KillTag.KillTagSubType m_DamageSubTag;
    public bool m_DamageResetProgressOnDeath = false;
    public float m_DamageCount;
    public int m_DamageMultiCount = 1; // damage multi constitutes > 1
    public float m_DamageTime = -1; // seconds in which damagemulticount damages must take place
    public float m_DamageContinuousTime = -1; // seconds in which there must be no gap between damage events.
    protected float m_DamageContinuousTimeElapsed = 0.0f;
    public float GetDamageContinuousTimeElapsed() { return m_DamageContinuousTimeElapsed; }
    public void SetDamageContinuousTimeElapsed(float DamageContinuousTimeElapsed) { m_DamageContinuousTimeElapsed = DamageContinuousTimeElapsed; }

    public float m_DamageVictimEnergyBelowPercent = -1.0f;

    public float m_MatchEndCount = -1; // distance/damage/hits/etc to be done in the match to satisfy 

    public float m_EnergyMinPercent = -1.0f;
    public float m_EnergyTime = -1;
    protected float m_EnergyTimeElapsed = -1.0f;
    public float GetEnergyTimeElapsed() { return m_EnergyTimeElapsed; }
    public void SetEnergyTimeElapsed(float EnergyTimeElapsed) { m_EnergyTimeElapsed = EnergyTimeElapsed; }
    
    public Projectile[] m_DamagedWithProjectiles;
    public KillTag.KillTagType m_DamagedTag;
    public KillTag.KillTagSubType m_DamagedSubTag;
    public bool m_DamagedResetProgressOnDeath = false;
    public bool m_DamagedResetProgressOnDepotHealing = false;

    public float m_DamagedCount;
    public int m_DamagedMultiCount = 1; // damaged multi constitutes > 1
    public float m_DamagedTime = -1; // seconds in which damagedmulticount damages must take place
    public float m_DamagedContinuousTime = -1; // seconds in which there must be no gap between damage events.
    protected float m_DamagedContinuousTimeElapsed = 0.0f;
    public float GetDamagedContinuousTimeElapsed() { return m_DamagedContinuousTimeElapsed; }
    public void SetDamagedContinuousTimeElapsed(float DamagedContinuousTimeElapsed) { m_DamagedContinuousTimeElapsed = DamagedContinuousTimeElapsed; }

    
    public HitGroup[] m_HitGroups;
    public KillTag.KillTagType m_HitTag;
    public KillTag.KillTagSubType m_HitSubTag;
    public int m_HitVictimCount = 1;
    public float m_HitTime = -1;

    public BasicEffect m_DisplayEffect; 

    public int GetStatesCount()
    {
        return m_States.Count;
    }

    public bool GetHasState(int InstanceID)
    {
        return m_States.ContainsKey(InstanceID);
    }

    public bool GetState(int InstanceID, out float TimeLeft)
    {
        if (!GetHasState(InstanceID))
        {
            TimeLeft = 0.0f;
            return false;
        }
        else
        {
            TimeLeft = m_States[InstanceID];
            return true;
        }
    }

    public bool GetState(int InstanceID)
    {
        float TimeLeft = 0.0f;
        return GetState(InstanceID, out TimeLeft);
    }

    /// <summary>
    /// Overwrites any existing timer for the instance, so a repeat event restarts its countdown
    /// instead of extending it.
    /// </summary>
    public void SetState(int InstanceID, float TimeToExpire)
    {
        if (!GetHasState(InstanceID))
            m_States.Add(InstanceID, TimeToExpire);
        m_States[InstanceID] = TimeToExpire;
    }

    /// <summary>
    /// Keys are collected first because changing a Dictionary while enumerating it throws. An entry
    /// is removed when its time left is at most DeltaTime. Example: 0.5 left and a delta of 0.5
    /// removes it, unlike the strict &lt; 0 test used by hit groups and damage history.
    /// </summary>
    public void UpdateStates(float DeltaTime)
    {
        if (m_States.Count > 0)
        {
            List<int> StatesToRemove = new List<int>();
            List<int> StatesToReduce = new List<int>();
            foreach (KeyValuePair<int, float> KVP in m_States)
            {
                KeyValuePair<int, float> currPair = KVP;
                if (currPair.Value <= DeltaTime)
                    StatesToRemove.Add(currPair.Key);
                else
                    StatesToReduce.Add(currPair.Key);
            }
            foreach (int InstanceID in StatesToRemove)
            {
                m_States.Remove(InstanceID);
            }
            foreach (int CurrHashKey in StatesToReduce)
            {
                m_States[CurrHashKey] -= DeltaTime;
            }
        }

        // m_HitGroups must be assigned before this runs; an empty array is fine.
        foreach (HitGroup currGroup in m_HitGroups)
            currGroup.UpdateStates(DeltaTime);

        UpdateHistoricDamages(DeltaTime);
    }

    /// <summary>
    /// Rolling window of damage. Each entry drops out when its own timer runs out.
    /// </summary>
    List<HistoricDamage> m_HistoricDamages = new List<HistoricDamage>();

    public void AddHistoricDamage(float DamageAmount, float TimeToExpire)
    {
        HistoricDamage NewDmg = new HistoricDamage(DamageAmount, TimeToExpire);
        m_HistoricDamages.Add(NewDmg);
    }
    public void UpdateHistoricDamages(float DeltaTime)
    {
        for (int i = m_HistoricDamages.Count - 1; i >= 0; --i)
        {
            HistoricDamage CurrHist = m_HistoricDamages[i];
            CurrHist.m_TimeToExpire -= DeltaTime;
            if (CurrHist.m_TimeToExpire < 0.0f)
            {
                m_HistoricDamages.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// Sums only the entries still alive. Example: 10 and 5 unexpired, with an expired 8, gives 15.
    /// </summary>
    public float GetHistoricDamageTotal()
    {
        float Ret = 0.0f;
        foreach (HistoricDamage CurrDamage in m_HistoricDamages)
            Ret += CurrDamage.m_DamageAmount;
        return Ret;
    }
}
