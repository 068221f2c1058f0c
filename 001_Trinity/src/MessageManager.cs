using UnityEngine;

/// <summary>
/// Scene object "Message_Manager": shows again every faded message line carrying a given tag.
/// </summary>
public class MessageManager : MonoBehaviour
{
	public void UnFadeAllMessages(string messageTag)
	{
		foreach (GameObject line in GameObject.FindGameObjectsWithTag(messageTag))
		{
			Messenger.Broadcast(line, MsgKeys.UnFadeAllMessages);
		}
	}
}
