using UnityEngine;

// Enable spawning by tag when a player enters the trigger region
public class AITriggerSpawnByTag : MonoBehaviour
{

	public string m_AISpawnTag = "";

	/// <summary>
	/// Latched on the first player entry and never reset, so each instance fires only once.
	/// </summary>
	private bool m_InTrigger = false;

	void OnTriggerEnter(Collider other)
	{
		// Only trigger on the player and only do it once
		if (!m_InTrigger && !string.IsNullOrEmpty(m_AISpawnTag))
		{
			Player player = other.gameObject.GetComponent<Player>();
			if (null != player)
			{
				m_InTrigger = true;
				BroadcastEnterTriggerMessage();
			}
		}
	}

	private void BroadcastEnterTriggerMessage()
	{
		if (!string.IsNullOrEmpty(m_AISpawnTag))
		{			
			bool enabled = true;
			// The same message TutorialManager sends with false and an empty requestor; here it
			// enables spawning for this tag.
			Messenger<bool, string>.BroadcastToAllListeners("SetAISpawningEnabled", ref enabled, ref m_AISpawnTag);
		}
	}
}
