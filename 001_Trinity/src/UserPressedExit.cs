using UnityEngine;


/// <summary>
/// MonoBehaviour to connect to a UIButton that exits the game.
/// </summary>
public class UserPressedExit : MonoBehaviour
{
    public string m_StartupScene = "Zone-Startup";
	
	public float m_Delay;
	
	public UIPanel m_LeaverMenu;

    public void OnEnable()
    {
        Messenger<bool>.AddListener(this.gameObject, "OnLeaverHide", HideLeaverMenu);
        Messenger.AddListener(this.gameObject, "OnLeaverShow", ShowLeaverMenu);
    }

    public void OnDisable()
    {
        Messenger<bool>.RemoveListener(this.gameObject, "OnLeaverHide", HideLeaverMenu);
        Messenger.RemoveListener(this.gameObject, "OnLeaverShow", ShowLeaverMenu);
    }

    /// <summary>
    /// Offline play leaves at once; online play shows the leaver menu and hides options so the
    /// player chooses.
    /// </summary>
    private void UserClickedExit()
    {
        if (OfflineManager.IsOfflineMode())
        {
            UIButton button = GetComponent<UIButton>();
            if (null != button)
            {
                // Disabled so further clicks during m_Delay cannot schedule more loads.
                button.controlIsEnabled = false;
            }
            // Invoke delays run on scaled time, so with timeScale at 0 the load would never fire.
            Time.timeScale = 1.0f;
            Invoke("LoadStartupScene", m_Delay);
        } 
        else
        {
            Messenger.BroadcastToAllListeners("OnLeaverShow");
            Messenger.BroadcastToAllListeners(MsgKeys.HideOptions);
        }
    }

    private void UserClickedExitGame()
    {
        Application.Quit();
    }

    private void LoadStartupScene()
    {
        UserPressedExit.LoadScene(m_StartupScene);
        
    }

	public static void LoadScene(string sceneName)
	{
		PlayerNode playerNode = null;
		Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
		
		//check if we are trying to leave an active game in progress
		bool gameOver = false;
		Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref gameOver);
		if(null != playerNode && !gameOver)
		{
			float gameTime = 0.0f;
			Messenger<float>.BroadcastToAllListeners("GetGameTimeElapsed", ref gameTime);
		}
		
		// Stays true offline, on a server, and for a client leaving after the game is over.
		bool performLoad = true;
		
		// do server-exit recipe if we're a client
		if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			Messenger.BroadcastToAllListeners("LeaveMatch");
			
			// let the server do the next load if we're a client
			// if the game did *not* go into intermission
			if(!gameOver)
			{
				performLoad = false;
			}
		}
		
		if(performLoad)
		{
            //Determine the Zone this client should load into, either because they were server force transfered, or we externally loaded into the game for debugging purposes
            string clientStartZone = NetworkObject.GetClientStartZone();

			// A non-empty client start zone takes precedence over sceneName.
			if (clientStartZone != null && clientStartZone.Length > 0)
			{
				SceneLoader.GetInstance().LoadScene(clientStartZone, true, true, true, true);
			}
			else
			{
				SceneLoader.GetInstance().LoadScene(sceneName, true, true, true, true);
			}
		}
	}

    private void HideLeaverMenu(ref bool didPressBanMe)
    {
        // Only true leaves the match; both answers dismiss the menu.
        if(didPressBanMe)
        {
            UIButton button = GetComponent<UIButton>();
            if (null != button)
            {
                button.controlIsEnabled = false;
            }

			Invoke("LoadStartupScene", m_Delay);
		}

		if (null != m_LeaverMenu)
		{
			m_LeaverMenu.Dismiss();
		}
	}

	private void ShowLeaverMenu()
	{
		if (null != m_LeaverMenu)
		{
			m_LeaverMenu.BringIn();
		}
	}
}
