/*
 * RPC receivers added to a debris shield's owner. Only on a connected client, they forward the
 * server's collect and remove calls as "ClientDebrisShieldCollect" and "ClientDebrisShieldRemove"
 * messages to listeners on this object.
 */
using UnityEngine;

public class LoadoutDebrisShieldNetwork : uLink.MonoBehaviour
{	
	[RPC]
	public void NetDebrisShieldCollect(int PrefabIndex, Vector3 Position, Quaternion Rotation)
	{
        if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
        {
            return;
        }

		Messenger<int, Vector3, Quaternion>.Broadcast(gameObject, "ClientDebrisShieldCollect", ref PrefabIndex, ref Position, ref Rotation, false);
	}

	[RPC]
	public void NetDebrisShieldRemove(int RemoveIndex, bool RemoveDeathEffect)
	{
        if (!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
        {
            return;
        }

		Messenger<int, bool>.Broadcast(gameObject, "ClientDebrisShieldRemove", ref RemoveIndex, ref RemoveDeathEffect);
	}
}
