/*
 * A breakable networked object. When online and missing a network view, it destroys itself after a
 * few frames. When the server destroys it, it tells other peers to destroy their copies, and when
 * it is destroyed outside any network session it broadcasts a tutorial message.
 */
using UnityEngine;
using System.Collections;

public class Smashable : uLink.MonoBehaviour
{
	void OnEnable()
	{
		if ((uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected) || uLink.Network.isServerOrCellServer)
		{
			if (null == GetComponent<uLink.NetworkView>())
			{
				StartCoroutine(CheckForNullNetworkView());
			}
		}
	}
	
    int m_NullNetViewFrameCounter = 0;
	
	IEnumerator CheckForNullNetworkView()
	{
		while(null == GetComponent<uLink.NetworkView>())
		{
	    	m_NullNetViewFrameCounter++;
			int safetyFrameCount = 3;
			// The counter is incremented before the check, so the object is destroyed on the third
			// pass without a view. The counter is never reset, so passes add up across enables.
			if(m_NullNetViewFrameCounter >= safetyFrameCount)
            {
				Debug.Log("Destroying Smashable due to null GetComponent<uLink.NetworkView>()");
				Destroy(gameObject);
				yield break;
			}
			yield return null;
		}
	}
	
	void OnDestroy()
	{
		// The RPC is skipped when the view has no assigned ID, since other peers could not match
		// it.
		if(uLink.Network.isServerOrCellServer && networkView != null && networkView.viewID != uLink.NetworkViewID.unassigned)
		{
    		NetworkManager.RPC(networkView, "RPCClientDestroy", uLink.RPCMode.Others);
		}
		
		if(!(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected) && !uLink.Network.isServerOrCellServer)
		{
			Messenger.BroadcastToAllListeners("TutorialKilledSmashable");
		}
	}
	
	#region RPCs
	[RPC]
	protected void RPCClientDestroy()
	{
		// Do not run this on the server
		if(!(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected))
		{
			return;
		}
		
		Destroy(gameObject);
	}
	#endregion
}
