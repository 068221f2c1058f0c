using UnityEngine;

public class FanfareManager : MonoBehaviour
{
	//PendingFocusKey is for options/npc render texture buttons which will fire on the frame(?) before the Fanfares will be initialized.  
	private static string m_PendingFocusKey = string.Empty;
	
	//This gives us a delay before the pending key is broadcast.  
	private void Start()
	{
		// This runs once per manager start. A key set after the delay waits for the next manager
		// to start.
		Invoke("DelayedPlay", 1.0f);
	}
	
	private void DelayedPlay()
	{
		if (!string.IsNullOrEmpty(m_PendingFocusKey))
		{
			// Only one pending key is held, and a later SetPendingFanfare replaces it. It is
			// cleared after broadcasting, so it plays at most once.
			Messenger<string>.BroadcastToAllListeners("PlayFanfare", ref m_PendingFocusKey);
			m_PendingFocusKey = string.Empty;
		}
	}
	
	
	public static void SetPendingFanfare(string focusKey)
	{
		m_PendingFocusKey = focusKey;
	}
	
	//To end all fanfares
	public static void StopAllFanfare()
	{
		Messenger.BroadcastToAllListeners("StopAllFanfare");
	}
}
