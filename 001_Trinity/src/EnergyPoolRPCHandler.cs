/*
 * Relays server RPCs on the client to the EnergyPool components on the same object, or to
 * Messenger listeners. Each handler does nothing unless it runs as a client that is connected.
 * Energy updates and depot notices go to every pool whose type matches the one sent. Alerts go
 * only to HEALTH pools. Kill counts, death and impending destruction are rebroadcast as messages.
 */
using UnityEngine;
using uLink;
using MonoBehaviour = UnityEngine.MonoBehaviour;

public class EnergyPoolRPCHandler : MonoBehaviour
{
    protected EnergyPool[] m_EnergyPools;
	// Use this for initialization
	void Awake () 
    {
        // The pools are gathered once here, so EnergyPool components added after Awake are never
        // reached by these handlers.
        m_EnergyPools = GetComponents<EnergyPool>();
    }

    [RPC]
    protected void RPCUpdateKillsPlayerWhileDead(int KillsPlayer)
    {
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            Messenger<int>.BroadcastToAllListeners("LocalPlayerNumKillsAltered", ref KillsPlayer);
        }
    }

    [RPC]
    protected  void RPCPlayerRemoveFromEnergy() 
    {
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            // The first pool serves only to look up the player node; with no pools the death
            // message is not sent. Damage is always sent as 0.
            if (m_EnergyPools.Length > 0)
            {
                float damage = 0;
                GameObject gameObject = base.gameObject;
                PlayerNode player = m_EnergyPools[0].GetPlayerNode();
                Messenger<GameObject, PlayerNode, float>.BroadcastToAllListeners("PlayerDied", ref gameObject, ref player, ref damage);
            }
        }
    }

    [RPC]
    protected void RPCAlterEnergy(float Energy, EnergyPool.Type EnergyType)
    {
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            for (int i = 0; i < m_EnergyPools.Length; ++i)
            {
                // Several pools can share a type, and each one that matches gets the value.
                if (EnergyType == m_EnergyPools[i].m_EnergyType)
                {
                    // The server sends the new absolute value, which the client takes as it is.
                    m_EnergyPools[i].SetServerEnergy(Energy);
                }
            }
        }
    }

    [RPC]
    protected void RPCDepotEnergy(EnergyPool.Type EnergyType)
    {
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            for (int i = 0; i < m_EnergyPools.Length; ++i)
            {
                if (EnergyType == m_EnergyPools[i].m_EnergyType)
                {
                    m_EnergyPools[i].ReportEnergyDepoted();
                }
            }
        }
    }

    [RPC]
    protected void RPCAlert(Alert.AlertType type)
    {
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            for (int i = 0; i < m_EnergyPools.Length; ++i)
            {
                // The alert type sent by the server does not pick the pool; only HEALTH pools
                // broadcast it.
                if (m_EnergyPools[i].m_EnergyType == EnergyPool.Type.HEALTH)
                {
                    m_EnergyPools[i].BroadcastAlert(type);
                }
            }
        }
    }

    [RPC]
    protected void RPCImpendingDestroy()
    {
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            // This broadcast is scoped to this object, unlike the other broadcasts here, which go
            // to all listeners.
            Messenger.Broadcast(base.gameObject, "ImpendingDestroy");
        }
    }
}
