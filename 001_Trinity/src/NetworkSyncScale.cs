/*
 * Copies the object's local scale from server to clients by RPC: once to all other peers at Start,
 * and again to each player who starts listening. Both sends need a networkView with an assigned
 * view ID; on the receiver, the ScaleSync RPC simply sets localScale.
 */
using uLink;
using UnityEngine;
using Network = uLink.Network;
using RPCMode = uLink.RPCMode;
using NetworkViewID = uLink.NetworkViewID;

public class NetworkSyncScale : uLink.MonoBehaviour
{
    public void OnEnable()
    {
        Messenger<NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
    }

    public void OnDisable()
    {
        Messenger<NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
    }

    public void Start()
    {
        if (Network.isServerOrCellServer && null != networkView && networkView.viewID != NetworkViewID.unassigned)
        {
            NetworkManager.RPC(networkView, "ScaleSync", RPCMode.Others, transform.localScale);
        }
    }

    public void OnListenForPlayer(ref NetworkPlayerWrapper Player, ref bool Enabled)
    {
        // Only a player being enabled gets the scale; disabling sends nothing.
        if (!Enabled)
            return;

        if (Network.isServerOrCellServer && null != networkView && networkView.viewID != NetworkViewID.unassigned)
        {
            NetworkManager.RPC(networkView, "ScaleSync", Player.np, transform.localScale);
        }
    }

    [UnityEngine.RPC]
    void ScaleSync(Vector3 scale)
    {
        transform.localScale = scale;
    }
}
