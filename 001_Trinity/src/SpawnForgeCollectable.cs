/*
 * On the server or in offline mode, spawns a collectable for each player with an account ID at
 * regular intervals, up to a per-match cap. The cap is set in Start from the server's match type
 * and again on each SetMatchType message; COOP and PVP_WITH_AI use m_MaxSpawnsPvP and other types
 * use m_MaxSpawnsOther. A ForceSpawnForgeCollectable message spawns a chosen collectable for
 * everyone at once, without counting toward the cap. Each player's spawn depends on a mission
 * option, and the new object is told its team and player.
 */
using UnityEngine;
using System.Collections;
using QuavaVo.Localization;

public class SpawnForgeCollectable : MonoBehaviour
{
    public float m_SecondsBetweenSpawns = 120f;
    public int m_MaxSpawnsPvP = 4;
    public int m_MaxSpawnsOther = 2;
    int m_ForgeMissionOptionID = 4550;
    public Spawnable[] Collectables;

    public Transform[] ElementLocations;

    int m_SpawnedSoFar = 0;
    int m_MaxSpawnForThisMatch = 0;
    float m_TimeSinceLastSpawn = 0;

    QuavaVoAPIModels.Option m_ForgeMissionOption = null;

    #region Unity extension methods
    public void OnEnable()
    {
        Messenger<NetworkLobbyBase.MatchTypes>.AddListener(this.gameObject, "SetMatchType", OnSetMatchType);
        Messenger<int>.AddListener(this.gameObject, "ForceSpawnForgeCollectable", OnForceSpawnForgeCollectable);
    }

    public void OnDisable()
    {
        Messenger<NetworkLobbyBase.MatchTypes>.RemoveListener(this.gameObject, "SetMatchType", OnSetMatchType);
        Messenger<int>.RemoveListener(this.gameObject, "ForceSpawnForgeCollectable", OnForceSpawnForgeCollectable);
    }

    // Use this for initialization
    void Start()
    {
        m_MaxSpawnForThisMatch = m_MaxSpawnsOther;

        if (uLink.Network.isServerOrCellServer)
        {
            NetworkLobbyBase.MatchTypes TheMatchType = NetworkObject.GetMatchType();
            if ((NetworkLobbyBase.MatchTypes.COOP == TheMatchType) || (NetworkLobbyBase.MatchTypes.PVP_WITH_AI == TheMatchType))
            {
                m_MaxSpawnForThisMatch = m_MaxSpawnsPvP;
            }
        }

        // The timer starts here, so the first spawn comes only after a full interval.
        m_TimeSinceLastSpawn = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        if (OfflineManager.IsOfflineMode() || uLink.Network.isServerOrCellServer)
        {
            float deltaTime = Time.time - m_TimeSinceLastSpawn;
            // The comparison is strict. For example, with a cap of 2 and a 120 s interval, spawns
            // happen just after 120 s and 240 s, and then stop.
            if (m_SpawnedSoFar < m_MaxSpawnForThisMatch && deltaTime > m_SecondsBetweenSpawns)
            {
                m_SpawnedSoFar++;
                m_TimeSinceLastSpawn = Time.time;

                SpawnElementForAll();
            }
        }
    }
    #endregion

    #region Private Methods
    private void SpawnElementForAll(int elementOverride = -1)
    {
        System.Collections.ArrayList PlayerList = new System.Collections.ArrayList();
        // Listeners fill the list through the ref parameter, and it stays empty if no listener
        // answers.
        Messenger<System.Collections.ArrayList>.BroadcastToAllListeners("GetPlayerList", ref PlayerList);
        foreach (PlayerNode PN in PlayerList)
        {
            // Players without a positive account ID get no collectable.
            if (PN.Metrics.EndAccountID > 0)
            {
                SpawnElementByPlayer(PN.Metrics.Team, PN.Metrics.EndAccountID, elementOverride);
            }
        }
    }

    void SpawnElementByPlayer(int Team, long QuavaVoPlayerID, int elementOverride)
    {
        if (Collectables.Length > 0 && ElementLocations.GetLength(0) > 0)
        {
            // The option is looked up once and cached. If the lookup leaves it null, it is retried
            // on each spawn, and a null option lets every player through the check below.
            if (m_ForgeMissionOption == null && m_ForgeMissionOptionID > 0)
            {
                QuavaVoAPIUtilities.GetOption(m_ForgeMissionOptionID, out m_ForgeMissionOption);
            }

            if (m_ForgeMissionOption == null || m_ForgeMissionOption.AutoSet || QuavaVoAPIUtilities.GetOptionUnlocked(QuavaVoPlayerID, m_ForgeMissionOptionID))
            {
                // A non-negative override selects a specific collectable, and -1 picks one at
                // random.
                int spawnIndex = elementOverride >= 0 ? elementOverride : Random.Range(0, Collectables.Length);
                int locationIndex = Random.Range(0, ElementLocations.Length);

                Spawnable newSpawn;
                Quaternion NetQ;

                NetQ = new Quaternion();

                // A network instance is made only on the server when the prefab has a network
                // view, and it carries the team and player ID as instantiation data. Otherwise a
                // local pooled copy is used.
                if (uLink.Network.isServerOrCellServer && Collectables[spawnIndex].GetComponent<uLink.NetworkView>())
                {
                    newSpawn = uLink.Network.Instantiate(Collectables[spawnIndex], ElementLocations[locationIndex].position, NetQ, 0, new object[] { Team, QuavaVoPlayerID });
                }
                else // Offline mode
                {
                    newSpawn = GameObjectPoolManager.Instantiate(Collectables[spawnIndex].gameObject, ElementLocations[locationIndex].position, NetQ).GetComponent<Spawnable>();
                }

                // Both messages go to the new object so it knows its team and which player may
                // collect it.
                Messenger<int>.Broadcast(newSpawn.gameObject, "SetTeam", ref Team);
                Messenger<long>.Broadcast(newSpawn.gameObject, "SetCollectablePlayer", ref QuavaVoPlayerID);
            }
        }
    }

    void OnSetMatchType(ref NetworkLobbyBase.MatchTypes matchType)
    {
        if ((NetworkLobbyBase.MatchTypes.COOP == matchType) || (NetworkLobbyBase.MatchTypes.PVP_WITH_AI == matchType))
        {
            m_MaxSpawnForThisMatch = m_MaxSpawnsPvP;
        }
        else
        {
            m_MaxSpawnForThisMatch = m_MaxSpawnsOther;
        }
    }

    void OnForceSpawnForgeCollectable(ref int collectableOptionID)
    {
        // If no collectable has the requested option ID, match stays -1 and the force spawn picks
        // at random.
        int match = -1;

        for (int i = 0; i < Collectables.Length; i++)
        {
            if (null == Collectables[i])
                continue;

            ForgeElementCollectable FEC = Collectables[i].GetComponent<ForgeElementCollectable>();
            if (null != FEC && FEC.OptionID == collectableOptionID)
            {
                match = i;
                break;
            }
        }

        SpawnElementForAll(match);
    }
    #endregion
}
