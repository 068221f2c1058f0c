/*
 * Broadcasts MsgKeys.RequestMoveNextTeamPOI to all listeners when OnNextTeamPOI is called.
 */
using UnityEngine;

public class PanelRespawn : MonoBehaviour
{

	public void OnNextTeamPOI()
	{
		Messenger.BroadcastToAllListeners(MsgKeys.RequestMoveNextTeamPOI);
	}
}
