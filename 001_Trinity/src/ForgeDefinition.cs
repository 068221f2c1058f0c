/*
 * Holds the designer-set catalogue of forge elements, upgrades, rewards and ability bonuses, and
 * runs each per-weapon forge action against it. BuildDefinitions indexes the arrays by name once.
 * Every other public method calls it first, directly or through an overload, except
 * FinishAllRemainingUpgrades. A weapon's progress is a loadout string that is fetched and saved
 * through Messenger broadcasts to EndAPI listeners and parsed into a ForgeLoadout. In that loadout
 * an absent name is not started, an empty value is finished, and a value of 1/ followed by a tick
 * count is forging until that UTC tick. UpgradeForgeEntry starts entries, while
 * PlayerRequestFinishForgeEntry and UpdateAllPlayerForgeLoadouts complete them through
 * FinishForgeEntry, which also unlocks upgrades whose prerequisites are now met.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using QuavaVoAPIModels;

public class ForgeDefinition : MonoBehaviour
{
    #region CLASSES

    /// <summary>
    /// Maps a weapon loadout's OptionID to the finish times of its entries still forging, as filled
    /// by UpdateAllPlayerForgeLoadouts.
    /// </summary>
    public class InProgressValues : Dictionary<int, List<DateTime>> { }
    /// <summary>
    /// Maps a loadout OptionID to the names finished during UpdateAllPlayerForgeLoadouts, plus any
    /// upgrades those finishes unlocked.
    /// </summary>
    public class ModifiedValues : Dictionary<int, List<string>> { }
    /// <summary>
    /// Loadout OptionIDs that have due entries but were left unchanged because they are not the
    /// active weapon.
    /// </summary>
    public class RequireVisitValues : List<int> { }

    [System.Serializable]
    public class BaseDefinition
    {
        /// <summary>
        /// Key for every lookup and the name stored in loadouts. BuildDefinitions throws on a name
        /// repeated across elements, rewards and matched upgrades, because all of them share
        /// m_SortedBaseDefinitions.
        /// </summary>
        public string Name;
        /// <summary>
        /// True means every name in Prereqs must be finished; false means any one is enough (see
        /// CheckPrereqs).
        /// </summary>
        public bool RequiresAllPrereqs;
        public string[] Prereqs;
    }

    [System.Serializable]
    public class ElementDefinition : BaseDefinition
    {
        /// <summary>
        /// Option consumed, one unit per forge, when UpgradeForgeEntry starts this element.
        /// </summary>
        public int OptionID;
    }
    
    [System.Serializable]
    public class UpgradeDefinition : BaseDefinition
    {
        /// <summary>
        /// Name looked up in m_AbilityBonuses by BuildDefinitions. The match is stored in
        /// AbilityBonusDef, and an upgrade with no match is left out of the sorted tables.
        /// </summary>
        public string AbilityBonus;
        [HideInInspector]
        public AbilityBonusDefinition AbilityBonusDef;
    }

    [System.Serializable]
    public class RewardDefinition : BaseDefinition
    {
        /// <summary>
        /// Option granted, one unit at a time, when UnlockReward runs.
        /// </summary>
        public int OptionID;
    }
    
    [System.Serializable]
    public class AbilityBonusDefinition
    {
        public string Name;
        /// <summary>
        /// Broadcast to the weapon object by ApplyForgeLoadout, carrying Value by ref.
        /// </summary>
        public string Message;
        public float Value;
    }
    #endregion
    
    /// <summary>
    /// Forge duration on non-mobile platforms; zero or less makes an element finish at once.
    /// </summary>
    public float m_MinutesToUpgrade = 0;
    public bool m_DebugForceForgeSkins = false;
    /// <summary>
    /// Duration used when PlatformExtraInfo.IsMobile(true) is true; 240 minutes is 144,000,000,000
    /// ticks.
    /// </summary>
    public float m_MinutesToUpgradeMobile = 240;
    public ForgeDefinition.ElementDefinition[] m_Elements = new ForgeDefinition.ElementDefinition[0];
    public ForgeDefinition.UpgradeDefinition[] m_Upgrades = new ForgeDefinition.UpgradeDefinition[0];
    public ForgeDefinition.RewardDefinition[] m_Rewards = new ForgeDefinition.RewardDefinition[0];
    public ForgeDefinition.AbilityBonusDefinition[] m_AbilityBonuses = new ForgeDefinition.AbilityBonusDefinition[0];
    protected Dictionary<string, ForgeDefinition.ElementDefinition> m_SortedElements = new Dictionary<string, ForgeDefinition.ElementDefinition>();
    protected Dictionary<string, ForgeDefinition.UpgradeDefinition> m_SortedUpgrades = new Dictionary<string, ForgeDefinition.UpgradeDefinition>();
    protected Dictionary<string, ForgeDefinition.RewardDefinition> m_SortedRewards = new Dictionary<string, ForgeDefinition.RewardDefinition>();
    protected Dictionary<string, ForgeDefinition.AbilityBonusDefinition> m_SortedAbilityBonuses = new Dictionary<string, ForgeDefinition.AbilityBonusDefinition>();
    /// <summary>
    /// Holds elements, rewards and matched upgrades by name, but not ability bonuses. Its count
    /// serves both as the built flag and as the total that IsCompletelyForged compares against.
    /// </summary>
    protected Dictionary<string, ForgeDefinition.BaseDefinition> m_SortedBaseDefinitions = new Dictionary<string, ForgeDefinition.BaseDefinition>();

    private void Awake()
    {
        BuildDefinitions();
    }

    public void BuildDefinitions()
    {
        // A nonempty table means the indexes already exist. With all arrays empty nothing is
        // cached, so each call runs the empty loops again.
        if (m_SortedBaseDefinitions.Count > 0)
        {
            return;
        }
        
        foreach (ElementDefinition elementDef in m_Elements)
        {
            m_SortedElements.Add(elementDef.Name, elementDef);
            m_SortedBaseDefinitions.Add(elementDef.Name, elementDef);
        }

        foreach (RewardDefinition rewardDef in m_Rewards)
        {
            m_SortedRewards.Add(rewardDef.Name, rewardDef);
            m_SortedBaseDefinitions.Add(rewardDef.Name, rewardDef);
        }

        foreach (AbilityBonusDefinition abilityBonusDef in m_AbilityBonuses)
        {
            m_SortedAbilityBonuses.Add(abilityBonusDef.Name, abilityBonusDef);
        }

        foreach (UpgradeDefinition upgradeDef in m_Upgrades)
        {
            // Upgrades are indexed last because they need m_SortedAbilityBonuses filled.
            // TryGetValue writes the match, or null, straight into the upgrade's AbilityBonusDef.
            if (m_SortedAbilityBonuses.TryGetValue(upgradeDef.AbilityBonus, out upgradeDef.AbilityBonusDef))
            {
                m_SortedUpgrades.Add(upgradeDef.Name, upgradeDef);
                m_SortedBaseDefinitions.Add(upgradeDef.Name, upgradeDef);
            }
        }
    }

    public int GetTotalDefinitionCount()
    {
        BuildDefinitions();
        return m_SortedBaseDefinitions.Count;
    }

    public void ApplyForgeLoadout(GameObject obj, string loadout)
    {
        ForgeLoadout fLoadout = new ForgeLoadout(loadout);

        ApplyForgeLoadout(obj, fLoadout);
    }

    public void ApplyForgeLoadout(GameObject obj, ForgeLoadout fLoadout)
    {
        BuildDefinitions();

        // Only entries whose first character is U are treated as upgrade names, and names not in
        // m_SortedUpgrades are skipped.
        string[] entries = fLoadout.GetEntries();
        for (int i = 0; i < entries.Length; ++i)
        {
            if (entries[i][0] != 'U')
            {
                continue;
            }

            ForgeDefinition.UpgradeDefinition upgradeDef = null;
            if (!m_SortedUpgrades.TryGetValue(entries[i], out upgradeDef))
            {
                continue;
            }

            // Sends each owned upgrade's bonus message and Value to obj, for listeners on that
            // object to apply.
            Messenger<float>.Broadcast(obj, upgradeDef.AbilityBonusDef.Message, ref upgradeDef.AbilityBonusDef.Value, true);
        }
    }

    public bool IsCompletelyForged(string loadout)
    {
        ForgeLoadout fLoadout = new ForgeLoadout(loadout);
        return IsCompletelyForged(fLoadout);
    }

    public bool IsCompletelyForged(ForgeLoadout fLoadout)
    {
        BuildDefinitions();

        // Example: with five definitions, five entries that are all empty return true, while four
        // entries, or five with one still forging, return false.
        if (fLoadout.Entries.Count != m_SortedBaseDefinitions.Count)
        {
            return false;
        }

        foreach (string entryValue in fLoadout.Entries.Values)
        {
            if (!string.IsNullOrEmpty(entryValue))
            {
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Starts or grants one forge entry for a weapon and saves the new loadout. It returns false
    /// without changing anything if the name is unknown, the weapon option is missing or locked, no
    /// loadouts come back, the entry already exists in any state, or prerequisites fail. For an
    /// element it also fails if another weapon is forging or no element units remain. spentOption
    /// is set only for elements, and listModified names what changed.
    /// </summary>
    public bool UpgradeForgeEntry(long endAccountID, int weaponID, string entryName, bool hasAnotherWeaponInProgress, out int spentOption, out List<string> listModified)
    {
        BuildDefinitions();

        spentOption = -1;
        listModified = null;
        BaseDefinition bDef = null;
        if (m_SortedBaseDefinitions.TryGetValue(entryName, out bDef))
        {
            UserOption frogChestOption = null;
            // The listener fills the ref value; if none answers, it stays null and the method
            // fails.
            Messenger<long, int, UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref endAccountID, ref weaponID, ref frogChestOption);
            if (frogChestOption == null || !frogChestOption.Unlocked)
            {
                return false;
            }

            Dictionary<int, UserForgeLoadout> mapLoadouts = null;
            Messenger<long, Dictionary<int, UserForgeLoadout>>.BroadcastToAllListeners("EndAPI:GetUserForgeLoadouts", ref endAccountID, ref mapLoadouts);
            if (mapLoadouts == null)
            {
                return false;
            }

            string loadoutValue = string.Empty;
            UserForgeLoadout fLoadout = null;
            if (mapLoadouts.TryGetValue(weaponID, out fLoadout) && fLoadout != null && !string.IsNullOrEmpty(fLoadout.Loadout))
            {
                loadoutValue = fLoadout.Loadout;
            }

            ForgeLoadout forgeLoadout = new ForgeLoadout(loadoutValue);
            string curEntryValue;
            // Any existing value, finished or forging, means the entry was already started.
            if (forgeLoadout.TryGetValue(entryName, out curEntryValue))
            {
                return false;
            }

            if (!CheckPrereqs(bDef, forgeLoadout))
            {
                return false;
            }

            if (bDef is ElementDefinition)
            {
                if (hasAnotherWeaponInProgress)
                {
                    return false;
                }

                ElementDefinition element = bDef as ElementDefinition;
                UserOption originalForgeOption = null;
                // Looks up the element's own option, which must have at least one unit in stock.
                Messenger<long, int, UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref endAccountID, ref element.OptionID, ref originalForgeOption);
                if (originalForgeOption == null || originalForgeOption.Count <= 0)
                {
                    return false;
                }

                spentOption = originalForgeOption.OptionID;
                int optionDelta = -1;
                string iname = weaponID.ToString() + ":" + bDef.Name;
                // Takes one of the element option (optionDelta = -1), tagged "weaponID:name". For weapon
                // 12 that gives "12:Fire".
                Messenger<long, int, int, string>.BroadcastToAllListeners("EndAPI:ForgeOption", ref endAccountID, ref originalForgeOption.OptionID, ref optionDelta, ref iname);

                listModified = new List<string>();

                float minutesToUpgrade = PlatformExtraInfo.IsMobile(true) ? m_MinutesToUpgradeMobile : m_MinutesToUpgrade;
                if (minutesToUpgrade > 0)
                {
                    // Example: 240 minutes gives 144,000,000,000 ticks. The loadout stores the
                    // absolute finish tick, but listModified gets the duration, e.g.
                    // name:1/144000000000.
                    long ticksToUpgrade = TimeSpan.FromMinutes(minutesToUpgrade).Ticks;
                    long ticksWhenUpgraded = DateTime.UtcNow.Ticks + ticksToUpgrade;
                    string forgeState = "1/" + ticksWhenUpgraded.ToString();
                    forgeLoadout.SetValue(entryName, forgeState);

                    listModified.Add(entryName + ":1/" + ticksToUpgrade);
                }
                else
                {
                    // With no duration the element finishes now, which may also unlock dependent
                    // upgrades.
                    FinishForgeEntry(endAccountID, entryName, forgeLoadout, ref listModified);
                }

                loadoutValue = forgeLoadout.ToString();
                Messenger<long, int, string>.BroadcastToAllListeners("EndAPI:UpdateForgeLoadout", ref endAccountID, ref weaponID, ref loadoutValue);
            }
            else if (bDef is UpgradeDefinition)
            {
                UpgradeDefinition upgradeDef = bDef as UpgradeDefinition;
                // Upgrades and rewards cost no element units and have no wait; they are marked
                // finished straight away.
                UnlockUpgrade(upgradeDef, forgeLoadout, endAccountID);

                listModified = new List<string>();
                listModified.Add(entryName);

                loadoutValue = forgeLoadout.ToString();
                Messenger<long, int, string>.BroadcastToAllListeners("EndAPI:UpdateForgeLoadout", ref endAccountID, ref weaponID, ref loadoutValue);
            }
            else if (bDef is RewardDefinition)
            {
                RewardDefinition rewardDef = bDef as RewardDefinition;
                UnlockReward(rewardDef, forgeLoadout, endAccountID, weaponID);

                listModified = new List<string>();
                listModified.Add(entryName);

                loadoutValue = forgeLoadout.ToString();
                Messenger<long, int, string>.BroadcastToAllListeners("EndAPI:UpdateForgeLoadout", ref endAccountID, ref weaponID, ref loadoutValue);
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    private bool CheckPrereqs(BaseDefinition bDef, ForgeLoadout fLoadout)
    {
        // An empty Prereqs array always passes. A prerequisite counts only when it is present with
        // an empty value, meaning finished; one still forging does not count. Example: with
        // Prereqs A and B, A finished and B forging, the check fails in all mode but passes in any
        // mode.
        if (bDef.Prereqs.Length > 0)
        {
            string curEntryValue;
            if (bDef.RequiresAllPrereqs)
            {
                foreach (string prereq in bDef.Prereqs)
                {
                    if (!fLoadout.TryGetValue(prereq, out curEntryValue) || !string.IsNullOrEmpty(curEntryValue))
                    {
                        return false;
                    }
                }
            }
            else
            {
                bool foundVal = false;
                foreach (string prereq in bDef.Prereqs)
                {
                    if (fLoadout.TryGetValue(prereq, out curEntryValue) && string.IsNullOrEmpty(curEntryValue))
                    {
                        foundVal = true;
                        break;
                    }
                }

                if (!foundVal)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Completes a forging entry early for one unit of option 4342, whatever time is left. It fails
    /// without spending if that option has no units, no loadouts come back, or the entry is not
    /// forging.
    /// </summary>
    public bool PlayerRequestFinishForgeEntry(long endAccountID, int weaponID, string entryName, out List<string> listModified)
    {
        BuildDefinitions();

        listModified = null;
        int optionID = 4342;
        UserOption forgeTokens = null;
        Messenger<long, int, UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref endAccountID, ref optionID, ref forgeTokens);
        if (forgeTokens == null || forgeTokens.Count <= 0)
        {
            return false;
        }

        Dictionary<int, UserForgeLoadout> mapLoadouts = null;
        Messenger<long, Dictionary<int, UserForgeLoadout>>.BroadcastToAllListeners("EndAPI:GetUserForgeLoadouts", ref endAccountID, ref mapLoadouts);
        if (mapLoadouts == null)
        {
            return false;
        }

        string loadoutValue = string.Empty;
        UserForgeLoadout fLoadout = null;
        if (mapLoadouts.TryGetValue(weaponID, out fLoadout) && fLoadout != null && !string.IsNullOrEmpty(fLoadout.Loadout))
        {
            loadoutValue = fLoadout.Loadout;
        }

        ForgeLoadout forgeLoadout = new ForgeLoadout(loadoutValue);
        string curEntryValue;
        // A value starting with 1 is still forging; a missing or empty value means the entry is
        // not started or already finished.
        if (!forgeLoadout.TryGetValue(entryName, out curEntryValue) || string.IsNullOrEmpty(curEntryValue) || curEntryValue[0] != '1')
        {
            return false;
        }

        //spend our forge token
        int optionDelta = -1;
        string iname = weaponID.ToString() + ":" + entryName;
        // Spends one token, tagged weaponID:entryName, e.g. 12:Fire.
        Messenger<long, int, int, string>.BroadcastToAllListeners("EndAPI:ForgeOption", ref endAccountID, ref forgeTokens.OptionID, ref optionDelta, ref iname);

        listModified = new List<string>();
        FinishForgeEntry(endAccountID, entryName, forgeLoadout, ref listModified);

        loadoutValue = forgeLoadout.ToString();
        Messenger<long, int, string>.BroadcastToAllListeners("EndAPI:UpdateForgeLoadout", ref endAccountID, ref weaponID, ref loadoutValue);

        return true;
    }

    /// <summary>
    /// Marks the entry finished and records it. It then unlocks each upgrade that lists the entry
    /// as a prerequisite, is not yet in the loadout, and now meets all its prerequisites. It walks
    /// the m_Upgrades array, so upgrades left out of m_SortedUpgrades are included. It does not go
    /// on to upgrades that depend on the ones it unlocks. Callers ignore the returned value.
    /// </summary>
    private bool FinishForgeEntry(long endAccountID, string entryName, ForgeLoadout fLoadout, ref List<string> listModified)
    {
        fLoadout.SetValue(entryName, string.Empty);
        listModified.Add(entryName);
        
        foreach (UpgradeDefinition upgradeDef in m_Upgrades)
        {
            //if upgrade prereq = finished element
            if (ContainsPrereq(upgradeDef, entryName) && !fLoadout.Entries.ContainsKey(upgradeDef.Name) && CheckPrereqs(upgradeDef, fLoadout))
            {
                UnlockUpgrade(upgradeDef, fLoadout, endAccountID);

                listModified.Add(upgradeDef.Name);
            }
        }

        return false;
    }

    protected void UnlockReward(RewardDefinition def, ForgeLoadout fLoadout, long endAccountID, int weaponID)
    {
        int optionDelta = 1;
        string iname = weaponID.ToString() + ":" + def.Name;
        // Adds one unit of the reward option, tagged weaponID:name.
        Messenger<long, int, int, string>.BroadcastToAllListeners("EndAPI:ForgeOption", ref endAccountID, ref def.OptionID, ref optionDelta, ref iname);

        fLoadout.SetValue(def.Name, string.Empty);
    }

    /// <summary>
    /// Only writes the empty, finished value; nothing is granted here.
    /// </summary>
    protected void UnlockUpgrade(UpgradeDefinition def, ForgeLoadout fLoadout, long endAccountID)
    {
        fLoadout.SetValue(def.Name, string.Empty);
    }

    protected bool ContainsPrereq(BaseDefinition def, string entryName)
    {
        string[] prereqList = def.Prereqs;
        foreach (string prereq in prereqList)
        {
            if (entryName == prereq)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Scans every weapon's loadout, collecting finish times of entries still forging and spotting
    /// entries whose time has passed. Only the active weapon's due entries are finished and saved.
    /// Other weapons with due entries go into mapNeedsUpdate and are left as they are.
    /// </summary>
    public void UpdateAllPlayerForgeLoadouts(long endAccountID, int ActiveWeaponID, out InProgressValues mapInProgress, out ModifiedValues mapModified, out RequireVisitValues mapNeedsUpdate)
    {
        BuildDefinitions();

        mapInProgress = new InProgressValues();
        mapModified = new ModifiedValues();
        mapNeedsUpdate = new RequireVisitValues();

        Dictionary<int, UserForgeLoadout> mapLoadouts = null;
        Messenger<long, Dictionary<int, UserForgeLoadout>>.BroadcastToAllListeners("EndAPI:GetUserForgeLoadouts", ref endAccountID, ref mapLoadouts);
        if (mapLoadouts != null)
        {
            DateTime curTime = DateTime.UtcNow;
            long curTicks = curTime.Ticks;
            foreach (UserForgeLoadout fLoadout in mapLoadouts.Values)
            {
                List<string> listToUpdate = new List<string>();

                ForgeLoadout forgeLoadout = new ForgeLoadout(fLoadout.Loadout);
                foreach (KeyValuePair<string, string> kvp in forgeLoadout.Entries)
                {
                    if (string.IsNullOrEmpty(kvp.Value))
                    {
                        continue;
                    }

                    // Only values of the form 1/ followed by ticks are timers; anything else is
                    // ignored.
                    if (kvp.Value[0] != '1' || kvp.Value[1] != '/')
                    {
                        continue;
                    }

                    long timeToFinish = long.Parse(kvp.Value.Substring(2));
                    if (curTicks >= timeToFinish)
                    {
                        // Due entries are finished after the scan, because FinishForgeEntry
                        // changes the entries being enumerated.
                        listToUpdate.Add(kvp.Key);
                        continue;
                    }

                    //update our state to let them know they can speed it up
                    List<DateTime> inProgreessValues;
                    if (!mapInProgress.TryGetValue(fLoadout.OptionID, out inProgreessValues))
                    {
                        inProgreessValues = new List<DateTime>();
                        mapInProgress.Add(fLoadout.OptionID, inProgreessValues);
                    }
                    
                    // Stored as a DateTime built from the saved tick count.
                    inProgreessValues.Add(new DateTime(timeToFinish));
                }
                    
                if (listToUpdate.Count > 0)
                {
                    if (ActiveWeaponID == fLoadout.OptionID)
                    {
                        foreach (string element in listToUpdate)
                        {
                            List<string> listModified;
                            if (!mapModified.TryGetValue(fLoadout.OptionID, out listModified))
                            {
                                listModified = new List<string>();
                                mapModified.Add(fLoadout.OptionID, listModified);
                            }

                            FinishForgeEntry(endAccountID, element, forgeLoadout, ref listModified);
                        }

                        string persistString = forgeLoadout.ToString();
                        int writebackOptionID = fLoadout.OptionID;
                        Messenger<long, int, string>.BroadcastToAllListeners("EndAPI:UpdateForgeLoadout", ref endAccountID, ref writebackOptionID, ref persistString);
                    }
                    else
                    {
                        mapNeedsUpdate.Add(fLoadout.OptionID);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks every defined entry finished for the weapon. It saves a loadout that lists each name
    /// in m_SortedBaseDefinitions joined with |, e.g. A|B|C for three definitions. It does not call
    /// BuildDefinitions, so it relies on Awake or an earlier call having filled the table. The
    /// weapon option must be unlocked and loadouts must come back.
    /// </summary>
    public bool FinishAllRemainingUpgrades(long endAccountID, int weaponOptionID)
    {
        UserOption eqp = null;
        Messenger<long, int, UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref endAccountID, ref weaponOptionID, ref eqp);
        if (eqp == null || !eqp.Unlocked)
        {
            return false;
        }

        Dictionary<int, UserForgeLoadout> mapLoadouts = null;
        Messenger<long, Dictionary<int, UserForgeLoadout>>.BroadcastToAllListeners("EndAPI:GetUserForgeLoadouts", ref endAccountID, ref mapLoadouts);
        if (mapLoadouts == null)
        {
            return false;
        }

        string loadoutValue = string.Empty;
        foreach (KeyValuePair<string, BaseDefinition> kvp in m_SortedBaseDefinitions)
        {
            loadoutValue += (kvp.Key + "|");
        }

        loadoutValue = loadoutValue.TrimEnd('|');

        Messenger<long, int, string>.BroadcastToAllListeners("EndAPI:UpdateForgeLoadout", ref endAccountID, ref weaponOptionID, ref loadoutValue);
        return true;
    }
}
