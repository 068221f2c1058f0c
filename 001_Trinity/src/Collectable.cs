using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the pickups. A Collector in range collects it on the server or offline; clients hear of it by RPCCollected.
/// A pickup given to one player by "SetCollectablePlayer" can only be collected by that account.
/// </summary>
public class Collectable : ActOnDisable
{
	public static List<Collectable> sm_Active = new List<Collectable>();

	protected bool m_IsCollected = false;
	protected long m_ForAccountID = -1;

	public override void OnEnable()
	{
		base.OnEnable();
		m_IsCollected = false;
		m_ForAccountID = -1;
		sm_Active.Add(this);
		Messenger<long>.AddListener(gameObject, "SetCollectablePlayer", OnSetCollectablePlayer);
	}

	public override void OnDisable()
	{
		sm_Active.Remove(this);
		Messenger<long>.RemoveListener(gameObject, "SetCollectablePlayer", OnSetCollectablePlayer);
		base.OnDisable();
	}

	void OnSetCollectablePlayer(ref long EndAccountID)
	{
		m_ForAccountID = EndAccountID;
	}

	/// <summary>
	/// Called by a Collector in range with the collecting ship. Connected clients never collect themselves.
	/// </summary>
	public bool AttemptCollect(GameObject Collector)
	{
		if (m_IsCollected || (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected))
		{
			return false;
		}
		if (m_ForAccountID > 0 && GetAccountID(Collector) != m_ForAccountID)
		{
			return false;
		}
		if (TestifFull(Collector) || !Collect(Collector))
		{
			return false;
		}

		bool networked = null != networkView && networkView.viewID != uLink.NetworkViewID.unassigned;
		if (uLink.Network.isServerOrCellServer)
		{
			uLink.NetworkView collectorView = Collector.GetComponent<uLink.NetworkView>();
			uLink.NetworkViewID collectorID = (null != collectorView) ? collectorView.viewID : uLink.NetworkViewID.unassigned;
			NetworkOneOff oneOff = GetComponent<NetworkOneOff>();
			if (networked)
			{
				NetworkManager.RPC(networkView, "RPCCollected", uLink.RPCMode.Others, collectorID);
			}
			else if (null != oneOff && null != NetworkObject.sm_Self)
			{
				NetworkObject.sm_Self.ClientOneOffCollected(oneOff.GetUniqueID(), collectorID);
			}
		}

		if (uLink.Network.isServerOrCellServer && networked)
		{
			uLink.Network.Destroy(gameObject);
		}
		else
		{
			GameObjectPoolManager.Destroy(gameObject, true);
		}
		return true;
	}

	protected virtual bool Collect(GameObject Collector)
	{
		if (m_IsCollected)
		{
			return false;
		}
		m_IsCollected = true;
		if (m_ForAccountID <= 0)
		{
			m_ForAccountID = GetAccountID(Collector);
		}
		return true;
	}

	/// <summary>
	/// True when the collector has no room for this pickup; the base takes any amount.
	/// </summary>
	protected virtual bool TestifFull(GameObject Collector)
	{
		return false;
	}

	/// <summary>
	/// Client side: the server says who collected it; the server's destroy follows.
	/// </summary>
	[UnityEngine.RPC]
	public void RPCCollected(uLink.NetworkViewID viewIDCollector)
	{
		m_IsCollected = true;
		uLink.NetworkView collectorView = uLink.NetworkView.Find(viewIDCollector);
		if (m_ForAccountID <= 0 && null != collectorView)
		{
			m_ForAccountID = GetAccountID(collectorView.gameObject);
		}
	}

	protected static long GetAccountID(GameObject Collector)
	{
		PlayerNode pNode = null;
		if (null != Collector)
		{
			Messenger<PlayerNode>.Broadcast(Collector, "GetPlayerNode", ref pNode, true);
		}
		return (null != pNode) ? pNode.Metrics.EndAccountID : -1;
	}
}
