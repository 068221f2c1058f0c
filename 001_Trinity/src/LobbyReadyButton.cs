/*
 * Answers the GetLobbyReadyButton request by writing this object's UIButton into the caller's ref
 * argument, and listens only while the object is enabled.
 */
using UnityEngine;

public class LobbyReadyButton : MonoBehaviour 
{
	public void OnEnable()
    {
        Messenger<UIButton>.AddListener(gameObject, "GetLobbyReadyButton", OnGetLobbyReadyButton);
    }

	public void OnDisable()
    {
        Messenger<UIButton>.RemoveListener(gameObject, "GetLobbyReadyButton", OnGetLobbyReadyButton);
    }
    
    private void OnGetLobbyReadyButton(ref UIButton button)
    {
        button = GetComponent<UIButton>();
    }
}
