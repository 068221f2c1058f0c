/*
 * Turns a trigger volume into an on/off switch for a set of BatchSpawner objects. A collider
 * entering calls TriggerSpawn(true) on every listed spawner, and a collider leaving calls
 * TriggerSpawn(false). With m_OnlyPlayerTrigger set, only colliders whose GameObject carries a
 * Player component count.
 */
using UnityEngine;

public class BatchSpawnerTrigger : MonoBehaviour {

    void OnTriggerEnter(Collider other)
    {
        // A null list makes the trigger do nothing, and an empty one loops zero times.
        if (m_SpawnerToTriggers != null)
        {
            if (m_OnlyPlayerTrigger)
            {
                // GetComponent searches only the collider's own GameObject, not its parents, so a
                // player whose collider sits on a child object is not matched.
                Player foundPlayer = other.gameObject.GetComponent<Player>();
                if (foundPlayer != null)
                {
                    for (int spawners = 0; spawners < m_SpawnerToTriggers.Length; ++spawners)
                    {
                        m_SpawnerToTriggers[spawners].TriggerSpawn(true);
                    }
                }
            }
            else
            {
                for (int spawners = 0; spawners < m_SpawnerToTriggers.Length; ++spawners)
                {
                    m_SpawnerToTriggers[spawners].TriggerSpawn(true);
                }
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (m_SpawnerToTriggers != null)
        {
            if (m_OnlyPlayerTrigger)
            {
                Player foundPlayer = other.gameObject.GetComponent<Player>();
                if (foundPlayer != null)
                {
                    for (int spawners = 0; spawners < m_SpawnerToTriggers.Length; ++spawners)
                    {
                        m_SpawnerToTriggers[spawners].TriggerSpawn(false);
                    }
                }
            }
            else
            {
                for (int spawners = 0; spawners < m_SpawnerToTriggers.Length; ++spawners)
                {
                    m_SpawnerToTriggers[spawners].TriggerSpawn(false);
                }
            }
        }
    }

    public BatchSpawner[] m_SpawnerToTriggers;
    /// <summary>
    /// Defaults to player-only switching; set it to false to let any collider switch the spawners.
    /// </summary>
    public bool m_OnlyPlayerTrigger = true;
}
