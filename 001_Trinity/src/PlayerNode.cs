/*
 * Holds one player's per-match state: team, connection status, perks, boosts, tech and forge
 * loadouts, and user options, plus a MetricsManager and AchievementKeeper created with the node
 * itself. Disconnect handling stamps the time a player drops and adds each finished interval into
 * Metrics.DisconnectTime; SaveScore closes any open interval before handing the totals to Metrics.
 * Stats, options and tech loadouts are turned into strings for transfer and rebuilt from them.
 * Tech and forge loadouts are applied only once a spawned ship instance exists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVoAPIModels;

public class PlayerNode
{
    public const int NO_TEAM = -1;
    public const int UNINITIALIZED_TEAM = -2;
    public const char STATS_SERIALIZE_DELIM = '|';

    /// <summary>
    /// Display data for one team; the static table is indexed by team number, and its last entry is
    /// the fallback.
    /// </summary>
    public class TeamInfo
    {
        public Color color;
        public string name;
    };

    static TeamInfo[] Teams = new TeamInfo[]
    {
        new TeamInfo() { color = new Color( 0.243f, 0.29f, 0.635f, 1 ), name = "Good" },
        new TeamInfo() { color = new Color( 0.58f, 0.118f, 0.098f, 1 ), name = "Evil" },
        new TeamInfo() { color = Color.white, name = "None" }
    };

   
    /// <summary>
    /// Team 0 gives "Good" and 1 gives "Evil". NO_TEAM (-1), UNINITIALIZED_TEAM (-2) and any index
    /// of 2 or more fall through to the last entry, "None", because the upper bound excludes the
    /// final slot.
    /// </summary>
    public static TeamInfo GetTeamData( int team )
    {
        if ( team > NO_TEAM && team < Teams.Length - 1 )
            return Teams[team];
        return Teams[Teams.Length - 1];
    }

    public static Color GetRelativeTeamColor( bool sameTeam )
    {
        return sameTeam ? Color.green : Color.red;
    }

    /// <summary>
    /// Field initializers have already sized the perk and boost arrays to two slots of null, so
    /// each slot is filled here. Metrics and Achievements receive this node.
    /// </summary>
    public PlayerNode()
    {
        for ( int i = 0; i < m_Perks.Length; i++)
        {
            m_Perks[i] = new PerkData();
        }

        for ( int i = 0; i < m_Boosts.Length; i++ )
        {
            m_Boosts[i] = new BoostData();
        }

		Metrics = new MetricsManager(this);
        Achievements = new AchievementKeeper(this);
    }
	
	public bool m_IsMe = false;
    private bool m_Disconnected = false;

    public int m_TeamIndex = NO_TEAM;

    public float m_ReadyForRespawnTime = 0;
    public bool m_LoggedInWhileRespawn = false;
    public Vector3 m_LastDiedPosition = Vector3.zero;
    public float m_DisconnectTime = 0f;
    public static float sm_DisconnectRewardExpirationTime = 120f;
    public int m_AFKTimes = 0;
    public bool m_RevealMap = false;
    public bool m_IsBot = false;
    public DateTime? m_MutedUntil = null;
    
    public Dictionary<int, UserOption> m_PlayerOptions = null;
	public uLink.NetworkPlayer m_NetworkPlayer = uLink.NetworkPlayer.unassigned;
    public uLink.NetworkViewID m_PlayerViewID = uLink.NetworkViewID.unassigned;

    public SpawnerNode m_SpawnedObject = null;
    
    public float m_LastDiedTime = 0f;
    public bool m_IsPlayerUnderBotControl = false;
    public float m_PerkCooldownUpdateOnRespawn = 0f;

    
    public MetricsManager Metrics = null;
    public AchievementKeeper Achievements = null;

    public TechLoadout m_TechLoadout = null;

    private bool m_StatsSubmitted = false;

    public enum ConcedeVoteOptions
    {
        NO_VOTE = 0,
        FOR = 1,
        AGAINST = 2
    }

    public ConcedeVoteOptions m_ConcedeVote = ConcedeVoteOptions.NO_VOTE;
    public float m_LastConcedeVoteInitiate = 0;

    
    /// <summary>
    /// Setting the same state twice does nothing, so repeated reports do not restart the timer. For
    /// example, a disconnect at 100 s and a reconnect at 130 s add 30 s to Metrics.DisconnectTime.
    /// </summary>
    public void SetDisconnected(bool disconnected)
    {
        if (m_Disconnected == disconnected)
            return;
        
        m_Disconnected = disconnected;
        if (disconnected)
        {
            m_DisconnectTime= Time.realtimeSinceStartup;
            Debug.Log("Player Disconnected (" + Metrics.EndAccountID + ") [" + m_DisconnectTime + "]");
        }
        else if (m_DisconnectTime != 0)
        {
            float now_time = Time.realtimeSinceStartup;
            float duration = now_time - m_DisconnectTime;
            Metrics.DisconnectTime += duration;
            m_DisconnectTime = 0;
            Debug.Log("Player No Longer Disconnected (" + Metrics.EndAccountID + "), duration: " + duration + " [" + now_time + "]{" + Metrics.DisconnectTime + "}");
        }
    }

    public bool IsDisconnected()
    {
        return m_Disconnected;
    }

    /// <summary>
    /// If the player is still offline, the stamp restarts now so that only time after the reset is
    /// counted.
    /// </summary>
    public void ResetDisconnectTime()
    {
        Metrics.DisconnectTime = 0;
        m_DisconnectTime = m_Disconnected ? Time.realtimeSinceStartup : 0;
    }

    

    public void SaveScore(float leaverTime, float elapsedGameTime, int winningTeam, bool isPVP)
    {
        // Closes an interval that is still open so that the disconnect total passed to Metrics
        // includes time up to now.
        if (m_Disconnected && m_DisconnectTime > 0)
        {
            float now_time = Time.realtimeSinceStartup;
            float duration = now_time - m_DisconnectTime;
            Metrics.DisconnectTime += duration;
            m_DisconnectTime = 0;
            Debug.Log("Player Disconnected At SaveScore (" + Metrics.EndAccountID + "), duration: " + duration + " [" + now_time + "]{" + Metrics.DisconnectTime + "}");
        }

        // Ping stays 0 when no network player is assigned.
        int ping = 0;
        if (m_NetworkPlayer != uLink.NetworkPlayer.unassigned)
        {
            
            ping = m_NetworkPlayer.averagePing;
        }

        Metrics.SaveScore(leaverTime, ping, m_Disconnected, elapsedGameTime, winningTeam, isPVP);
    }

	public void Cleanup()
	{
        Achievements.DestroyListener();
	}

    public void ResetLoadoutLevels()
    {
        Metrics.Loadout0 = 1;
        Metrics.Loadout1 = 0;
        Metrics.Loadout2 = 0;
        Metrics.Loadout3 = 0;
        Metrics.ShipLevel = 0;
        Metrics.UpgradePoints = 0;
    }
    
    // Have one play inherit from another for testing offline play (perks/boost/etc.)
    public void InitializeOfflineFromLast(PlayerNode OtherNode)
    {
        // The perk and boost arrays are assigned by reference, so both nodes share the same
        // PerkData and BoostData objects.
        Metrics.EndAccountID = OtherNode.Metrics.EndAccountID;
        Metrics.SessionID = OtherNode.Metrics.SessionID;
        m_Perks = OtherNode.m_Perks;
        m_Boosts = OtherNode.m_Boosts;
        // The rune loadout the offline match start gave the node, kept across the zone's load.
        m_TechLoadout = OtherNode.m_TechLoadout;
    }

    public string SerializeStats()
    {
        return JsonWrapper.Serialize(Metrics);
    }
    
    /// <summary>
    /// If parsing throws, Metrics keeps its previous object and only an error is logged.
    /// </summary>
    public void UnSerializeStats(string SerializedPlayer)
    {
        try
        {
            Metrics = JsonWrapper.Deserialize<MetricsManager>(SerializedPlayer);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Bad deserialize of player stats: " + e.Message);
        }
    }

    /// <summary>
    /// Writes a comma-separated list of only the option ids picked out by the switch. For example,
    /// {5, 280} gives "280", and a null dictionary gives "".
    /// </summary>
    public string SerializeOptions()
    {
        string option_string = "";
        if(m_PlayerOptions == null)
            return option_string;

        foreach(int option_id in m_PlayerOptions.Keys)
        {
            bool bVisible = false;
            switch(option_id)
            {
                case 280:
                    bVisible = true;
                    break;
            }

            if(bVisible)
            {
                if(option_string.Length > 0)
                    option_string += ",";
                option_string += option_id;
            }
        }
        return option_string;
    }

    /// <summary>
    /// An empty string leaves m_PlayerOptions null. Each token must parse as an int, or
    /// Convert.ToInt32 throws. A repeated id overwrites its earlier entry.
    /// </summary>
    public void UnSerializeOptions(string SerializedPlayer)
    {
        m_PlayerOptions = null;
        if(SerializedPlayer.Length > 0)
        {
            m_PlayerOptions = new Dictionary<int, UserOption>();
            string[] tokens = SerializedPlayer.Split(new char[] { ',' });
            for (int i = 0; i < tokens.Length; i++)
            {
                int option_id = System.Convert.ToInt32(tokens[i]);
                m_PlayerOptions[option_id] = new UserOption(option_id);
            }
        }
    }
    
    /// <summary>
    /// Coroutine. When the account id is 0, the save is skipped and one frame is yielded. In both
    /// branches the submitted flag is set afterwards, so it marks completion rather than a
    /// successful save.
    /// </summary>
    public IEnumerator StoreStats(MonoBehaviour parent)
    {
        if (Metrics.EndAccountID == 0)
        {
            yield return null;
        }
        else
        {
            yield return parent.StartCoroutine(Metrics.SafeSaveUser());
        }
        m_StatsSubmitted = true;
    }

    public bool GetStatsSubmitted()
    {
        return m_StatsSubmitted;
    }


    /*
     *      Perks
     */
    public PerkData[] m_Perks = new PerkData[2];

    // Perk Data
    public class PerkData
    {
        /// <summary>
        /// -1 marks a slot with no perk assigned.
        /// </summary>
        public int Index = -1;
        public float CoolDown = 0f;
    };

    // Respawning resets perk cooldowns, so call this to update
    public void UpdatePerkCooldownsOnRespawn()
    {
        foreach ( PerkData perk in m_Perks )
        {
            perk.CoolDown = Mathf.Max(0f, perk.CoolDown + m_PerkCooldownUpdateOnRespawn);
        }

        m_PerkCooldownUpdateOnRespawn = 0f;
    }

    /*
     *      Boosts
     */

    // Boost Data
    public class BoostData
    {
        /// <summary>
        /// -1 in either field marks an empty boost slot.
        /// </summary>
        public int Index = -1;
        public int OptionID = -1;
    };
    public BoostData[] m_Boosts = new BoostData[2];



    /*
     *      TECHNOLOGY
     */

    public string SerializeTech()
    {
        if (m_TechLoadout != null)
        {
            return m_TechLoadout.Serialize();
        }
        return null;
    }

    /// <summary>
    /// Always replaces the loadout with a fresh object built from the string.
    /// </summary>
    public void UpdateTechLoadout(string serializedLoadout)
    {
        m_TechLoadout = new TechLoadout();
        m_TechLoadout.Deserialize(serializedLoadout);
    }

    public void ValidateTechLoadout(TechProgression progression)
    {
        if (m_TechLoadout != null)
        {
            // Checks the loadout against the given progression for this account.
            m_TechLoadout.Validate(progression, Metrics.EndAccountID);
        }
    }

    public void ApplyAllTech()
    {
        // Does nothing unless a loadout, a spawned object and its ship instance all exist.
        if (m_TechLoadout != null && m_SpawnedObject != null && null != m_SpawnedObject.m_ShipInstance)
        {
            m_TechLoadout.ApplyAllTechToObj(m_SpawnedObject.m_ShipInstance.gameObject, Metrics);
        }
    }

    public void ApplyTechForLevelUp()
    {
        if (m_TechLoadout != null && m_SpawnedObject != null && null != m_SpawnedObject.m_ShipInstance)
        {
            m_TechLoadout.ApplyLevelUpTechToObj( m_SpawnedObject.m_ShipInstance.gameObject, Metrics );
        }
    }



    /*
     *      FORGE LOADOUT
     */
    private string m_ForgeLoadout = string.Empty;
    public string m_AuthToken = string.Empty;

    public string GetForgeLoadout()
    {
        return m_ForgeLoadout;
    }

    /// <summary>
    /// Stores the string unchanged; it is read only when ApplyForgeLoadout passes it to a
    /// ForgeDefinition.
    /// </summary>
    public void UpdateForgeLoadout( string serializedLoadout )
    {
        m_ForgeLoadout = serializedLoadout;
    }

    public void ApplyForgeLoadout( ForgeDefinition fDef )
    {        
        // Silently skips the call if there is no ship instance yet or no definition.
        if ( m_SpawnedObject != null && null != m_SpawnedObject.m_ShipInstance && null != fDef)
        {
            fDef.ApplyForgeLoadout( m_SpawnedObject.m_ShipInstance.gameObject, m_ForgeLoadout );
        }
    }
}
