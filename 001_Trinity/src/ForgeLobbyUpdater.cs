/*
 * Schedules a callback for one network peer when its forge work is due to finish.
 * InitFromInProgress stores the in-progress values and, for every timestamp still in the future,
 * uses Unity's Invoke to call RefreshUser after that many seconds. RefreshUser passes m_Client to
 * m_UpdateCallback if one is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using uLink;

public class ForgeLobbyUpdater : UnityEngine.MonoBehaviour
{
    public delegate void UpdateCallbackDelegate(NetworkPeer uid);

    public NetworkPeer m_Client;
    public UpdateCallbackDelegate m_UpdateCallback;

    protected ForgeDefinition.InProgressValues m_InProgressValues;

    public void InitFromInProgress(ForgeDefinition.InProgressValues inProgress)
    {
        // Cancels all pending RefreshUser calls from an earlier initialization before new ones are
        // scheduled.
        CancelInvoke();
        m_InProgressValues = inProgress;
        if (null != inProgress && inProgress.Count > 0)
        {
            DateTime serverUTCNow = DateTime.UtcNow;

            // Enumerate the timestamps, and find the soonest one to expire.
            // Then, active an invoke for that time, so the properties client can sync
            // with the server and update to natural (reversted) state.
            foreach (List<DateTime> times in inProgress.Values)
            {
                foreach (DateTime fTimestamp in times)
                {
                    // Timestamps are compared with DateTime.UtcNow, so they are taken as UTC; past
                    // ones schedule nothing.
                    if (fTimestamp <= serverUTCNow)
                    { continue; }

                    TimeSpan fDeltaInProgress = fTimestamp - serverUTCNow;

                    Invoke("RefreshUser", (float)fDeltaInProgress.TotalSeconds);
                }
            }
        }
    }

    public bool HasUpdateInProgress()
    {
        return null != m_InProgressValues && m_InProgressValues.Count > 0;
    }
    /// <summary>
    /// True when any in-progress key differs from the given option: keys {3, 5} excluding 3 give
    /// true, while keys {3} give false.
    /// </summary>
    public bool HasUpdateInProgress(int excludingThisOption)
    {
        if (null != m_InProgressValues)
        {
            foreach (int fOption in m_InProgressValues.Keys)
            {
                if (fOption != excludingThisOption)
                { return true; }
            }
        }

        return false;
    }

    private void RefreshUser()
    {
        if (null != this.m_UpdateCallback)
        {
            m_UpdateCallback(m_Client);
        }
    }
}
