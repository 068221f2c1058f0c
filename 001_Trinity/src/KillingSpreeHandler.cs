/*
 * Plays killing-spree effects on the ship this component sits on. A spree begins or ends when
 * KillingSpreeBegun or KillingSpreeEnded is delivered to this object. Clients deliver these from
 * RPCs carrying the spree owner's network view ID: the ID is resolved to a PlayerNode, and the
 * message is sent to that player's ship. The spree also ends when this object's spawnable is
 * destroyed.
 */
using UnityEngine;

[RequireComponent (typeof(Spawnable))]
public class KillingSpreeHandler : uLink.MonoBehaviour
{
    public BasicEffect m_KillingSpreeStartEffect;
    public BasicEffect m_KillingSpreeStopEffect;
    public BasicEffect m_KillingSpreeEffect;
    
    /// <summary>
    /// Guards both transitions so the start and stop effects play once each, even if a message
    /// repeats.
    /// </summary>
    private bool m_IsOnKillingSpree = false;
    private BasicEffect m_KillingSpreeEffectInstance;

    public void OnEnable()
    {
        Messenger<GameObject, GameObject, int>.AddListener(this.gameObject, "OnSpawnableDestroyed", new Callback<GameObject, GameObject, int>(this.OnSpawnableDestroyed));
        Messenger.AddListener(this.gameObject, "KillingSpreeEnded", new Callback(this.OnKillingSpreeEnded));
        Messenger.AddListener(this.gameObject, "KillingSpreeBegun", new Callback(this.OnKillingSpreeBegun));
    }

    public void OnDisable()
    {
        Messenger<GameObject, GameObject, int>.RemoveListener(this.gameObject, "OnSpawnableDestroyed", new Callback<GameObject, GameObject, int>(this.OnSpawnableDestroyed));
        Messenger.RemoveListener(this.gameObject, "KillingSpreeEnded", new Callback(this.OnKillingSpreeEnded));
        Messenger.RemoveListener(this.gameObject, "KillingSpreeBegun", new Callback(this.OnKillingSpreeBegun));
    }

    private void OnSpawnableDestroyed(ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int KillingTeam)
    {
        // Compares instance IDs so only this object's own destruction ends its spree.
        if (null != Spawnable && Spawnable.GetInstanceID() == this.gameObject.GetInstanceID())
        {
            OnKillingSpreeEnded();
        }
    }

    [RPC]
    private void RPCOnKillingSpreeEnded(uLink.NetworkViewID KillingSpreeOwnerNetworkViewID)
    {
        // Runs only on a connected client that has its own NetworkObject to resolve player IDs
        // with.
        if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected || null == NetworkObject.sm_Self)
        {
            return;
        }

        PlayerNode playerNode = NetworkObject.sm_Self.GetPlayerNodeFromID(KillingSpreeOwnerNetworkViewID);

        if (null != playerNode)
        {
            GameObject owner = playerNode.m_SpawnedObject.m_ShipInstance.gameObject;
            if (null != owner)
            {
                Messenger.Broadcast(owner, "KillingSpreeEnded");
            }
        }
    }

    private void OnKillingSpreeEnded()
    {
        if (m_IsOnKillingSpree)
        {
            // The stop effect is fire-and-forget, while the looping spree effect is stopped
            // through its kept instance.
            BasicEffect.PlayEffect(this.gameObject, m_KillingSpreeStopEffect);
            BasicEffect.StopEffect(ref m_KillingSpreeEffectInstance);

            m_IsOnKillingSpree = false;
        }
    }

    [RPC]
    private void RPCOnKillingSpreeBegun(uLink.NetworkViewID KillingSpreeOwnerNetworkViewID)
    {
        if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected || null == NetworkObject.sm_Self)
        {
            return;
        }

        PlayerNode playerNode = NetworkObject.sm_Self.GetPlayerNodeFromID(KillingSpreeOwnerNetworkViewID);

        if (null != playerNode)
        {
            GameObject owner = playerNode.m_SpawnedObject.m_ShipInstance.gameObject;
            if (null != owner)
            {
                Messenger.Broadcast(owner, "KillingSpreeBegun");
            }
        }
    }

    private void OnKillingSpreeBegun()
    {
        if (!m_IsOnKillingSpree)
        {
            BasicEffect.PlayEffect(this.gameObject, m_KillingSpreeStartEffect);
            // Only the looping effect's instance is kept, so OnKillingSpreeEnded can stop it
            // later.
            m_KillingSpreeEffectInstance = BasicEffect.PlayEffect(this.gameObject, m_KillingSpreeEffect);

            m_IsOnKillingSpree = true;
        }
    }
}
