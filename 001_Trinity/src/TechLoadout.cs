using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;

/// <summary>
/// TechLoadout is the class that encompasses all the tech socketed in the combiner and the gun loadouts.
/// This manages which tech is in which slot of combiner and gun loadout and can serialize and deserialize
/// itself between player prefs and server API (and does so from local prefs). 
/// </summary>
public class TechLoadout
{
    /// <summary>
    /// 30 gun-loadout slots and 3 combiner slots. An option ID of 0 means an empty slot.
    /// </summary>
    protected int[] m_LoadoutTech = new int[30];
    protected int[] m_CombinerTech = new int[3];

    /// <summary>
    /// Serializes the loadout data into a string.
    /// Each optionID is separated by a '/'
    /// </summary>
    /// <returns></returns>
    public string Serialize()
    {
        string result = string.Empty;

        for (int i = 0; i < m_LoadoutTech.Length; i++)
        {
            result += m_LoadoutTech[i];
            if (i+1 < m_LoadoutTech.Length)
            {
                result += "/";
            }
        }

        return result;
    }

    /// <summary>
    /// deserializes the given data in the same form as Serialize.
    /// </summary>
    /// <param name="loadout"></param>
    /// <returns></returns>
    public void Deserialize(string loadout)
    {
        if (loadout == null)
        {
            return;
        }

        int[] TempLoadoutData = new int[0];
        if (loadout.Length > 0)
        {
            string [] strIDs = loadout.Split(new char[]{'/'});
            if (strIDs.Length > 0)
            {
                TempLoadoutData = new int[strIDs.Length];
                for (int i = 0; i < strIDs.Length; i++)
                {
                    TempLoadoutData[i] = int.Parse(strIDs[i]);
                }
            }
        }

        int count = 0;
        for (int i = 0; i < m_LoadoutTech.Length; i++)
        {
            if (count < TempLoadoutData.Length)
            {
                m_LoadoutTech[i] = TempLoadoutData[count];
                count++;
            }
            else
            {
                m_LoadoutTech[i] = 0;
            }
        }
    }

    public int GetUsedTechCount(int techID)
    {
        int count = 0;
        for (int i = 0; i < m_LoadoutTech.Length; i++)
        {
            if (techID == m_LoadoutTech[i])
            {
                count++;
            }
        }
        for (int i = 0; i < m_CombinerTech.Length; i++)
        {
            if (techID == m_CombinerTech[i])
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Negative indexes address the combiner: -1 is slot 0, -2 is slot 1, -3 is slot 2.
    /// Out-of-range indexes read as 0.
    /// </summary>
    public int GetSocketedTech(int index)
    {
        if (index < 0)
        {
            if ((-1 - index) < m_CombinerTech.Length)
            {
                return m_CombinerTech[(-1 - index)];
            }
        }

        else if (index < m_LoadoutTech.Length)
        {
            return m_LoadoutTech[index];
        }
        
        return 0;
    }

    /// <summary>
    /// Out-of-range indexes are ignored.
    /// </summary>
    public void SetSocketedTech(int optionID, int index)
    {
        if (index < 0)
        {
            if ((-1 - index) < m_CombinerTech.Length)
            {
                m_CombinerTech[(-1 - index)] = optionID;
            }
        }

        else if (index < m_LoadoutTech.Length)
        {
            m_LoadoutTech[index] = optionID;
        }
    }

    /// <summary>
    /// returns a copy of the combiner tech array.
    /// </summary>
    /// <returns></returns>
    public int[] GetCombinerTech()
    {
        int [] Result = new int[m_CombinerTech.Length];
        for (int i = 0; i < m_CombinerTech.Length; i++)
        {
            Result[i] = m_CombinerTech[i];
        }

        return Result;
    }

    /// <summary>
    /// Clears the combiner only, this is separated so that we can manage the combiner for when we want to craft something
    /// because we need to record transaction info and on success craft
    /// </summary>
    public void ClearCombinerTech()
    {
        for (int i = 0; i < m_CombinerTech.Length; i++)
        {
            m_CombinerTech[i] = 0;
        }
    }

    /// <summary>
    /// Usually this would be called after ClearCombinerTech and after a transaction as to fill out a recipe
    /// </summary>
    /// <param name="withOptionID"></param>
    public void AutoPopulateCombiner(int withOptionID)
    {
        // An ID of 0 or less leaves the combiner untouched. Otherwise every combiner slot gets the
        // same ID.
        for (int i = 0; i < m_CombinerTech.Length; i++)
        {
            if (withOptionID > 0)
            {
                m_CombinerTech[i] = withOptionID;
            }
        }
    }

    /// <summary>
    /// This iterates through gun and combiner slots and fires off a 'SocketTechSuccessful' message that the UI listens for
    /// in order to display all the info.
    /// </summary>
    /// <returns></returns>
    public System.Collections.IEnumerator BroadcastSocketStatus()
    {
        for (int i = 0; i < m_LoadoutTech.Length; i++)
        {
            Messenger<int, int>.BroadcastToAllListeners("SocketTechSuccessful", ref m_LoadoutTech[i], ref i);
            yield return null;
        }

        for (int i = 0; i < m_CombinerTech.Length; i++)
        {
            int index = -1 - i;
            Messenger<int, int>.BroadcastToAllListeners("SocketTechSuccessful", ref m_CombinerTech[i], ref index);
            yield return null;
        }
    }

    /// <summary>
    /// iterates through the data and validates various things like making sure items fall in their defined progression
    /// and that we have enough count of items and correct equipment to use certain items.
    /// </summary>
    /// <param name="progression"></param>
    /// <param name="EndAccountID"></param>
    public void Validate(TechProgression progression, long EndAccountID)
    {
        UserRecord UInfo = null;

        // get user info to see what level they are
        if (EndAccountID < 0)
        {
            Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref UInfo);
        }
        else
        {
            Messenger<long, UserRecord>.BroadcastToAllListeners("EndAPI:GetSpecificUserInfo", ref EndAccountID, ref UInfo);
        }
        
        int UserLevel = (null != UInfo) ? UInfo.Lvl : 0;

        Dictionary<int, int> optionUseCounts = new Dictionary<int, int>();

        // go through each slot on loadout and clear the entry if its not unlocked
        for (int i = 0; i < m_LoadoutTech.Length; i++)
        {
            // check for invalid item by restriction
            if (null != progression &&
                (progression.GetLevelRequirementForSlot(i) > UserLevel))
            {
                m_LoadoutTech[i] = 0;
            }

            // check the use count doesnt exceed what they own
            CheckOptionCount(optionUseCounts, ref m_LoadoutTech[i], EndAccountID);
        }
    }

    protected void CheckOptionCount(Dictionary<int, int> optionUseCounts, ref int techID, long EndAccountID)
    {
        if (techID != 0)
        {
            int count = 0;
            // TryGetValue leaves count at 0 on a first sighting.
            if (!optionUseCounts.TryGetValue(techID, out count))
            {
                optionUseCounts.Add(techID, 0);
            }

            if (count < GetUserOptionCount(techID, EndAccountID))
            {
                optionUseCounts[techID]++;
            }
            else
            {
                // they ran out, reset this slot
                techID = 0;
            }
        }
    }

    protected int GetUserOptionCount(int optionID, long EndAccountID)
    {
        UserOption uOption = null;
        if (EndAccountID < 0)
        {
            Messenger<int, UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref optionID, ref uOption);
        }
        else
        {
            Messenger<long, int, UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref EndAccountID, ref optionID, ref uOption);
        }

        // No option record counts as owning none.
        return (null != uOption) ? uOption.Count : 0;
    }

    public void ApplyAllTechToObj(GameObject obj, MetricsManager Metrics)
    {
        // this applies only the tech data based on how far they have leveled up
        for (int i = 0; i < m_LoadoutTech.Length && i < (Metrics.Level*2); i++)
        {
            Tech tech = GetTech(m_LoadoutTech[i]);
            if (tech != null)
            {
                tech.Apply(obj);
            }
        }
    }

    public void ApplyLevelUpTechToObj(GameObject obj, MetricsManager Metrics)
    {
        // this applies only the newer tech for this level up
        for (int i = ((Metrics.Level - 1)*2); i < m_LoadoutTech.Length && i < (Metrics.Level*2); i++)
        {
            Tech tech = GetTech(m_LoadoutTech[i]);
            if (tech != null)
            {
                tech.Apply(obj);
            }
        }
    }


    protected Tech GetTech(int optionID)
    {
        // 0 is an empty slot and is never looked up.
        if (optionID == 0)
        {
            return null;
        }

        Tech tech = null;
        Messenger<int, Tech>.BroadcastToAllListeners("GetTechByOptionID", ref optionID, ref tech);
        return tech;
    }
}
