/*
 * Broadcasts the configured message each time Unity calls OnPreCull on this camera's script.
 */
using UnityEngine;

public class SendPreCullMessage : MonoBehaviour
{
	public string m_MessageToSend;

	void OnPreCull()
	{
		Messenger.BroadcastToAllListeners( m_MessageToSend );
	}
}
