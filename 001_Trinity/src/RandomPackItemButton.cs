using UnityEngine;

/// <summary>
/// Button that plugs into the <RandomPackItem> button
/// and will send it a message to open it. Attach this
/// component to a button and set the same identifier as
/// the <RandomPackItem> script.
/// </summary>
public class RandomPackItemButton : MonoBehaviour
{
	public string m_Identifier = "";

	void Start()
	{
	
	}

	private void OnButtonPress()
	{
		// An empty identifier sends nothing, so this button never opens slots left with the
		// default empty identifier.
		if (!string.IsNullOrEmpty(m_Identifier))
		{
			Messenger<string>.BroadcastToAllListeners("OpenRandomPackItem", ref m_Identifier);
		}
	}
}
