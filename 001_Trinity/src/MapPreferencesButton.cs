using UnityEngine;

public class MapPreferencesButton : MonoBehaviour
{
	protected UIPanel mapVotePanel;
	
	// Use this for initialization
	void Start ()
	{
		MainMenuManager.Menu panelID = MainMenuManager.Menu.MapVote;
		// The panel comes back through the ref argument. If no listener answers, it stays null and
		// the first-run branch below is skipped.
		Messenger<MainMenuManager.Menu, UIPanel>.BroadcastToAllListeners("GetPanelFromMainMenu", ref panelID, ref mapVotePanel);
	 	string mapPrefs = GlobalSettings.GetMapPreferencesString();
		// First run with no saved preferences: default to every map. Outside adventure and
		// tutorial, also show the panel so the player can narrow the list.
		if(string.IsNullOrEmpty(mapPrefs) && mapVotePanel != null)
		{
		 	bool adventureMode = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
		 	bool tutorialMode = TutorialManager.IsTutorialActive();
		
			mapPrefs = GlobalSettings.GetAllMaps();
			GlobalSettings.SetMapPreferences(mapPrefs);
			
			if (!adventureMode && !tutorialMode)
			{
				mapVotePanel.BringIn();
			}
		}					
		  // This runs on every start, not only the first, so the items always refresh from the
		  // stored preferences.
		  Invoke("DelayedUpdateMapPrefs", 0.5f);
	}
	
	void DelayedUpdateMapPrefs()
	{
		Messenger.BroadcastToAllListeners("UpdateMapPrefsItems");
	}
	
	void PVPButtonPressed()
	{
		//if we are a mobile device don't show them the map selection panel, just send the confirmed message and join
		if(PlatformExtraInfo.IsMobile(true))
		{
			Messenger.BroadcastToAllListeners("MPModePVPConfirmed");
		}
		else
		{		
			bool doShow = true;
			string messageToSendOnConfirmation = "MPModePVPConfirmed";
			Messenger<bool, string>.BroadcastToAllListeners("ShowMapVotePanel", ref doShow, ref messageToSendOnConfirmation);
		}
	}
	
	void COOPButtonPressed()
	{
		//if we are a mobile device don't show them the map selection panel, just send the confirmed message and join
		if(PlatformExtraInfo.IsMobile(true))
		{
			Messenger.BroadcastToAllListeners("MPModeCOOPConfirmed");
		}
		else
		{
			bool doShow = true;
			string messageToSendOnConfirmation = "MPModeCOOPConfirmed";
			Messenger<bool, string>.BroadcastToAllListeners("ShowMapVotePanel", ref doShow, ref messageToSendOnConfirmation);
		}
	}
}
