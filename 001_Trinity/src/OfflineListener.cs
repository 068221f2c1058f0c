/*
 * Turns configured scene objects on or off once, at Start, depending on offline mode. The online
 * or offline lists are applied first, and the after-load lists are applied in every case. Awake
 * can force offline mode on. When the static sm_IsServer flag is set, Start first runs
 * NetworkObject's server memory routine.
 */
using System;
using UnityEngine;

public class OfflineListener : MonoBehaviour
{
    public bool m_ForceOfflineMode = false;

    public ToggleObject[] m_EnableIfOnline;
    public ToggleObject[] m_DisableIfOnline;

    public ToggleObject[] m_EnableIfOffline;
    public ToggleObject[] m_DisableIfOffline;

    public ToggleObject[] m_EnableAfterLoad;
    public ToggleObject[] m_DisableAfterLoad;

    [Serializable]
    public class ToggleObject
    {
        public GameObject Obj;
        public bool Recursively;

    }

    public static bool sm_IsServer = false;

    public void Awake()
    {
        // Done in Awake, which Unity runs before any Start in the scene.
        if (m_ForceOfflineMode)
        {
            OfflineManager.SetOfflineMode(true);
        }
    }

    void OnEnable()
    {
    }

    public void Start()
    {
        if (sm_IsServer)
        {
            NetworkObject.HACKServerMemoryFixActual();
        }

        Debug.Log("Offline Listener: Begin Object Activation:");

        if (OfflineManager.IsOfflineMode())
        {
            Debug.Log("Offline Listener: Enable If Offline");
            SetObjectsActive(m_EnableIfOffline, true);
            Debug.Log("Offline Listener: Disable If Offline");
            SetObjectsActive(m_DisableIfOffline, false);
        }
        else
        {
            Debug.Log("Offline Listener: Enable If Online");
            SetObjectsActive(m_EnableIfOnline, true);
            Debug.Log("Offline Listener: Disable If Online");
            SetObjectsActive(m_DisableIfOnline, false);
        }

        Debug.Log("Offline Listener: Enable After Load");
        // Applied after the mode lists, so an object that is in both a mode list and an after-load
        // list ends up in the after-load state.
        SetObjectsActive(m_EnableAfterLoad, true);
        Debug.Log("Offline Listener: Disable After Load");
        SetObjectsActive(m_DisableAfterLoad, false);

        Debug.Log("Offline Listener Complete");
    }

    public void SetObjectsActive(ToggleObject[] objs, bool shouldBeActive)
    {
        // Entries whose Obj is null are skipped.
        foreach (ToggleObject toggleObj in objs)
        {
            if (null != toggleObj.Obj)
            {
                toggleObj.Obj.SetActive(shouldBeActive);
            }
        }
    }

}
