/*
 * When pressed, broadcasts ReviewObjectives to all listeners with no data.
 */
using UnityEngine;

public class ObjectivesExpandButton : MonoBehaviour 
{
	private void OnPress()
	{
		Messenger.BroadcastToAllListeners("ReviewObjectives");
	}
}
