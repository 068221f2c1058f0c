/*
 * Holds a process-wide offline-mode flag behind a static getter and setter; Start on any instance
 * resets the flag to false.
 */
using UnityEngine;

public class OfflineManager : MonoBehaviour
{
    static bool m_IsOfflineMode = false;

    public static bool IsOfflineMode()
    {
        return m_IsOfflineMode;
    }

    public static void SetOfflineMode(bool offline)
    {
        m_IsOfflineMode = offline;
    }

    void Start()
    {
        m_IsOfflineMode = false;
    }
}
