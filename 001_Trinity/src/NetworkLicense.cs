using UnityEngine;

public class NetworkLicense : MonoBehaviour 
{
	// You get the network license key after purchasing a license for your game.
	public string m_NetworkLicense = string.Empty;

	// Lobby token to access the matchmaking service.
	public string m_NetworkLobbyToken = string.Empty;

	// Make the token accessible from other classes
	public static string NetworkLobbyToken = string.Empty;

    void Start()
	{
		// A null or empty field leaves the library's license key, or the shared lobby token, as it
		// was.
		if (m_NetworkLicense != null && m_NetworkLicense.Length > 0)
		{
        	uLink.Network.licenseKey = m_NetworkLicense;
		}

		if (m_NetworkLobbyToken != null && m_NetworkLobbyToken.Length > 0)
		{
			NetworkLobbyToken = m_NetworkLobbyToken;
		}
    }
}
