/*
 * Watches a set of Transforms and, once they fail the chosen rule, breaks a section of the level
 * by swapping its meshes or playing its effects and animation. The server or a standalone game
 * polls every frame; on failure it changes its own section and sends RPCStatus to the other
 * connections. The change happens once, because m_MonitorOkay stays false. Players that start
 * listening later get the RPC with immediate set, which skips the effects and sets the swap
 * directly.
 */
using UnityEngine;
using System.Collections;

public class BreakawaySectionMonitor : uLink.MonoBehaviour
{
    public enum MonitorStatus
    {
        WHILE_ALL,
        WHILE_ONE
    }

    public GameObject m_BreakawaySection;
    public Transform[] m_MonitorObjects;
    public MonitorStatus m_MonitorRequirement = MonitorStatus.WHILE_ALL;

    /// <summary>
    /// Stops the listener from being added twice, and stops OnDisable from removing a listener the
    /// delayed setup never added.
    /// </summary>
    protected bool m_IsEnabled = false;
    protected bool m_MonitorOkay = true;

    void OnEnable()
    {
        // Non-deterministic initialization order, so delay setup until
        // other objects are setup, like the networking stuff.
        StartCoroutine("DelayedOnEnable");
    }

    IEnumerator DelayedOnEnable()
    {
        yield return null; // wait 1 frame
        yield return null; // wait 1 frame
        yield return null; // wait 1 frame

        if (!m_IsEnabled)
        {
            m_IsEnabled = true;

            if (uLink.Network.isServerOrCellServer)
            {
                Messenger<uLink.NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
            }

            BeginMonitoring();
        }
    }

    void OnDisable()
    {
        if (m_IsEnabled)
        {
            m_IsEnabled = false;

            if (uLink.Network.isServerOrCellServer)
            {
                Messenger<uLink.NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
            }
        }
    }

    void BeginMonitoring()
    {
        if (!m_MonitorOkay)
        {
            return;
        }

        if (uLink.Network.isServerOrCellServer ||
            !uLink.Network.isClient)
        {
            StartCoroutine("DoMonitor");
        }
    }

    IEnumerator DoMonitor()
    {
        while(ObjectsOkay())
        {
            yield return null;
        }

        StatusChanged(false);
    }

    /// <summary>
    /// Unity reports a destroyed object as null. Under WHILE_ALL, one missing entry fails the
    /// check; under WHILE_ONE, it fails only when all entries are gone. An empty array never fails
    /// under WHILE_ALL and fails at once under WHILE_ONE.
    /// </summary>
    bool ObjectsOkay()
    {
        if (MonitorStatus.WHILE_ALL == m_MonitorRequirement)
        {
            for (int mo = 0; mo < m_MonitorObjects.Length; ++mo)
            {
                if (null == m_MonitorObjects[mo])
                {
                    return false;
                }
            }

            return true;
        }
        else
        {
            for (int mo = 0; mo < m_MonitorObjects.Length; ++mo)
            {
                if (null != m_MonitorObjects[mo])
                {
                    return true;
                }
            }

            return false;
        }
    }

    void StatusChanged(bool immediate)
    {
        // Cleared first so that later BeginMonitoring calls and newly listening players treat the
        // section as already broken.
        m_MonitorOkay = false;

        // flip our part
        if (null != m_BreakawaySection &&
            m_BreakawaySection.activeInHierarchy)
        {
            MeshSwapper[] swappers = m_BreakawaySection.GetComponentsInChildren<MeshSwapper>();
            if (immediate)
            {
                for (int sw = 0; sw < swappers.Length; ++sw)
                {
                    swappers[sw].m_DoTheSwap = 1.0f;
                }
            }
            else
            {
                for (int sw = 0; sw < swappers.Length; ++sw)
                {
                    swappers[sw].PlayStartFX();
                }
                Animation anim = m_BreakawaySection.GetComponent<Animation>();
                if (null != anim)
                {
                    anim.Play();
                }
            }
        }

        // tell the other side
        if (uLink.Network.isServerOrCellServer)
        {
            NetworkManager.RPC(networkView, "RPCStatus", uLink.RPCMode.Others, immediate);
        }
    }

    [RPC]
    private void RPCStatus(bool immediate)
    {
        // Servers ignore this call, since they broke their own section before sending it.
        if (uLink.Network.isServerOrCellServer)
        {
            return;
        }

        StatusChanged(immediate);
    }

    public void OnListenForPlayer(ref uLink.NetworkPlayerWrapper Player, ref bool Enabled)
    {
        if (uLink.Network.isServerOrCellServer)
        {
            if (Enabled &&
                !m_MonitorOkay)
            {
                NetworkManager.RPC(networkView, "RPCStatus", Player.np, true);
            }
        }
    }
}
