/*
 * Holds the configured Achievement definitions and a per-ship cache of achievement Option records,
 * and answers lookups through Messenger requests registered on its own GameObject. A
 * "LoadAchievementsForShip" request is served from m_ShipAchievements when that ship is already
 * cached. Otherwise ApiLoadAchievements fetches every "achievement" option, keeps those for that
 * ship or with no parent, caches them, and broadcasts "ShipAchievementsLoaded" back to the
 * requester. "GetAchOptionRecord" reads only from that cache, so it finds nothing for a ship until
 * that ship's load has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;


public class AchievementList : MonoBehaviour
{
    public Achievement[] m_AchievementList;
    /// <summary>
    /// Keyed first by ship option ID, then by achievement option ID; entries are added only by
    /// ApiLoadAchievements.
    /// </summary>
    public Dictionary<int, Dictionary<int, QuavaVoAPIModels.Option>> m_ShipAchievements = new Dictionary<int, Dictionary<int, QuavaVoAPIModels.Option>>();

    void OnEnable()
    {
        // The same keys and handlers are removed in OnDisable, so these lookups only answer while
        // this component is enabled.
        Messenger<AchievementList>.AddListener(gameObject, "GetAchievementList", OnGetAchievementList);
        Messenger<int, GameObject>.AddListener(gameObject, "LoadAchievementsForShip", OnLoadAchievementsForShip);
        Messenger<int, int, Option>.AddListener(gameObject, "GetAchOptionRecord", OnGetAchOptionRecord);
        Messenger<int, Achievement>.AddListener(gameObject, "GetAchievementFromID", OnGetAchievementFromID);
    }

    void OnDisable()
    {
        Messenger<AchievementList>.RemoveListener(gameObject, "GetAchievementList", OnGetAchievementList);
        Messenger<int, GameObject>.RemoveListener(gameObject, "LoadAchievementsForShip", OnLoadAchievementsForShip);
        Messenger<int, int, Option>.RemoveListener(gameObject, "GetAchOptionRecord", OnGetAchOptionRecord);
        Messenger<int, Achievement>.RemoveListener(gameObject, "GetAchievementFromID", OnGetAchievementFromID);
    }
    /// <summary>
    /// Handlers write their results into the caller's ref variables; this one hands back this
    /// component.
    /// </summary>
    void OnGetAchievementList(ref AchievementList ListRef)
    {
        ListRef = this;
    }

    /// <summary>
    /// Linear scan where the first match wins; returns null when no definition has that option
    /// index.
    /// </summary>
    public Achievement GetAchievementFromOption(Constants.Achievements OptionIndex)
    {
        foreach (Achievement CurrAchievement in m_AchievementList)
        {
            if (CurrAchievement.m_OptionIndex == OptionIndex)
                return CurrAchievement;
        }
        return null;
    }

    public Achievement GetAchievementFromIndex(int Index)
    {
        if (Index >= 0 && Index < m_AchievementList.Length)
            return m_AchievementList[Index];

        return null;
    }

    /// <summary>
    /// Compares by m_OptionIndex rather than by reference, so any Achievement carrying the same
    /// index maps to the same position; returns -1 when there is none.
    /// </summary>
    public int GetIndexFromAchievement(Achievement InputAchievement)
    {
        for (int i = 0; i < m_AchievementList.Length; ++i)
        {
            if (InputAchievement.m_OptionIndex == m_AchievementList[i].m_OptionIndex)
                return i;
        }
        return -1;
    }

    // player / server
    void OnLoadAchievementsForShip( ref int ShipOptionID, ref GameObject ReturnMessageTarget )
    {
        if( m_ShipAchievements.ContainsKey( ShipOptionID ) )
        {
            Dictionary<int, Option> Options = m_ShipAchievements[ ShipOptionID ];
            Messenger<Dictionary<int, Option>>.Broadcast(ReturnMessageTarget, "ShipAchievementsLoaded", ref Options, true);
        }
        else
        {
            // If two requests for the same uncached ship arrive before the first load finishes,
            // each starts its own coroutine.
            StartCoroutine( ApiLoadAchievements( ShipOptionID, ReturnMessageTarget ) );
        }
    }

    public IEnumerator ApiLoadAchievements(int ShipOptionID, GameObject ReturnMessageTarget)
    {
        var shipAchievements = new Dictionary<int, Option>();
        Dictionary<int, Option> achievements = null;

        // Re-broadcasts the backend request about every 0.033 seconds for as long as no listener
        // has filled achievements.
        while (true)
        {
            string achievement = "achievement";
            Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref achievement, ref achievements);
            if (null != achievements)
                break;
            yield return new WaitForSeconds(0.033f);
        }

        foreach (Option achievement in achievements.Values)
        {
            // A ParentOptionID of zero or below means the achievement applies to any ship. For
            // ship 12, options with parents 12 and 0 are kept and a parent of 7 is dropped.
            if (achievement.ParentOptionID == ShipOptionID ||
                achievement.ParentOptionID <= 0)
            {
                shipAchievements.Add(achievement.OptionID, achievement);
            }
        }

        // Only the first completed load for a ship is stored.
        if (!m_ShipAchievements.ContainsKey(ShipOptionID))
        {
            m_ShipAchievements.Add(ShipOptionID, shipAchievements);
        }

        // With a null target the result is only cached.
        if (null != ReturnMessageTarget)
        {
            Messenger<Dictionary<int, QuavaVoAPIModels.Option>>.Broadcast(ReturnMessageTarget, "ShipAchievementsLoaded", ref shipAchievements, true);
        }

        yield return null;
    }

    /// <summary>
    /// OptionRecord is left as the caller passed it when the ship or the option is not cached.
    /// </summary>
    void OnGetAchOptionRecord(ref int OptionID, ref int ParentOptionID, ref Option OptionRecord)
    {
        Dictionary<int, Option> Indexer;
        if (m_ShipAchievements.TryGetValue(ParentOptionID, out Indexer))
        {
            Indexer.TryGetValue(OptionID, out OptionRecord);
        }
    }

    void OnGetAchievementFromID( ref int OptionID, ref Achievement AchVisual )
    {
        // The option ID is cast directly to the Constants.Achievements enum.
        AchVisual = GetAchievementFromOption( (Constants.Achievements)OptionID );
    }
}
