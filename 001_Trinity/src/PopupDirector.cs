/*
 * Chooses which popup to show when the player returns to the main menu, and records the ship and
 * weapon last used in the lobby. OnReturnToMainMenu stores the user record and session flag, then
 * checks the cases in a fixed order and acts on the first that matches: new rotation offer,
 * advanced tutorial complete, basic tutorial complete, level-up. Unclaimed match rewards arrive
 * later through a response delegate, and OnLoadDragonPlayerMatches reads the stored userRecord and
 * firstTimeThisSession, so OnReturnToMainMenu must have run first. Every exchange goes through
 * Messenger broadcasts, several passing ref arguments that listeners fill in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PopupDirector : MonoBehaviour
{
	/// <summary>
	/// The had/has pairs are compared, so a tutorial popup fires only when the flag was false at
	/// login and is true now.
	/// </summary>
	public class DirectorParameters
	{
		public QuavaVoAPIModels.UserRecord userRecord;
		public bool specialsAllowed;
		public bool leveledUp;
		public bool firstTimeThisSession;
		public bool newRotationOffer;
		public bool hasPlayedBasicTutorial; // gets set to True after a player goes through basic tutorial
		public bool hadPlayedBasicTutorial; // whether player already ran through basic tutorial from login
		public bool hasPassedAdvTutorial;
		public bool hadPassedAdvTutorial;
		public bool dailyOfferAvailable;
	}
	
	/// <summary>
	/// One unclaimed match together with the rewards computed for it by
	/// Utilities.CalculatePreviousRewards.
	/// </summary>
	public class PreviousMatchInfo
	{
		public QuavaVoAPIModels.PlayerMatch match;
		public int unclaimedXP;
		public int unclaimedIGC;
	}
	
	QuavaVoAPIModels.UserRecord userRecord;
	/// <summary>
	/// Both lists are cleared and rebuilt on every match load response.
	/// </summary>
	List<PreviousMatchInfo> sortedUnclaimedMatches = new List<PreviousMatchInfo>();
	List<long> matchIDsForLeveling = new List<long>();
	
	private bool firstTimeThisSession;
	
	public void OnEnable()
	{
		Messenger<DirectorParameters>.AddListener( gameObject, "OnReturnToMainMenu", OnReturnToMainMenu );
		Messenger<NetworkLobby_Client.PlayerInfo>.AddListener( gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated );
	}

	public void OnDisable()
	{
		Messenger<DirectorParameters>.RemoveListener( gameObject, "OnReturnToMainMenu", OnReturnToMainMenu );
		Messenger<NetworkLobby_Client.PlayerInfo>.RemoveListener( gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated );
	}

	void OnReturnToMainMenu(ref DirectorParameters parameters)
	{
		userRecord = parameters.userRecord;
		firstTimeThisSession = parameters.firstTimeThisSession;
		
		// new rotation has precedence
		if(parameters.firstTimeThisSession && parameters.newRotationOffer)
		{
			// Surface new Rotation offer if player has only played 1 game this rotation
			ShowNewRotationOffer(parameters.specialsAllowed, userRecord);
			// Returning here means a new rotation suppresses every later popup, even when
			// specialsAllowed is false and ShowNewRotationOffer shows nothing.
			return;
		}

		// Check if player is done w/ advanced tutorial
		if(!parameters.hadPassedAdvTutorial && parameters.hasPassedAdvTutorial)
		{
			// trigger advanced tutorial complete popup
			MainMenuManager.Menu menu = MainMenuManager.Menu.AdvTutorialComplete;
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
			return;
		}

		// Check if player has passed basic tutorial. Will not be triggered after passing adv. tutorial
		if(!parameters.hadPlayedBasicTutorial && parameters.hasPlayedBasicTutorial)
		{
			// trigger basic tutorial complete popup
			MainMenuManager.Menu menu = MainMenuManager.Menu.BasicTutorialComplete;
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
			return;
		}

		// Leveled Up
		if(parameters.leveledUp)
		{
			// Level-up UI is skipped when the two XP values are equal. The panel comes from a
			// broadcast that fills the ref panel; with no answer it stays null and nothing is
			// sent.
			if(userRecord.NextLvlXP != userRecord.CurrentLvlXP)
			{
				MainMenuManager.Menu menu = MainMenuManager.Menu.LevelUp;
				UIPanel panel = null;
				Messenger<MainMenuManager.Menu, UIPanel>.BroadcastToAllListeners("GetPanelFromMainMenu", ref menu, ref panel);
				if(panel != null)
				{
					Messenger.Broadcast(panel.gameObject, "LevelUpdated");
					Messenger.BroadcastToAllListeners("AttemptAutoPopulateRuneCombiner");
				}
			}
		}
		else if(CheckMasteriesGained(!userRecord.PremiumUser && parameters.specialsAllowed))
		{

		}
	}
	
	/// <summary>
	/// Turns the selected ship and weapon indexes into option IDs through listeners that write into
	/// the static fields by ref, then caches the mastery level of each.
	/// </summary>
	void OnLobbyPlayerUpdated( ref NetworkLobby_Client.PlayerInfo playerInfo )
	{
		// Can't have this in another place since this script is only loaded in the main menu
		Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetShipIDFromIndex, ref playerInfo.SelectedShip, ref m_LastUsedDragonOptionID );
		Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetWeaponIDFromIndex, ref playerInfo.SelectedWeapon, ref m_LastUsedWeaponOptionID );
		m_LastDragonMasteryRank = QuavaVoAPIUtilities.GetMasteryLevel(m_LastUsedDragonOptionID);
		m_LastWeaponMasteryRank = QuavaVoAPIUtilities.GetMasteryLevel(m_LastUsedWeaponOptionID);
	}
		
	void CheckUnclaimedMatches()
	{
		// load matches for current player
		long userID = userRecord.EndAccountID;
		// The matches arrive later in OnLoadDragonPlayerMatches.
		QuavaVoAPIModels.ResponseDelegate responseDelegate = OnLoadDragonPlayerMatches;
		Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners
		(
			"EndAPI:LoadDragonPlayerMatches",
			ref userID,
			ref responseDelegate
		);
	}
	
	void OnLoadDragonPlayerMatches(object objResponse)
	{
		QuavaVoAPIModels.PlayerMatchesResponse matches = objResponse as QuavaVoAPIModels.PlayerMatchesResponse;
		
		sortedUnclaimedMatches.Clear();
		matchIDsForLeveling.Clear();
		
		// XP still needed for the next level, e.g. NextLvlXP 1000 and CurrentLvlXP 700 give 300.
		int currentXp = userRecord.NextLvlXP - userRecord.CurrentLvlXP;
			
		foreach(QuavaVoAPIModels.PlayerMatch item in matches.Matches)
		{
			if(item.RewardOptionID != 128) // unclaimed reward	
			{
				// Only matches whose RewardOptionID is not 128 get an entry.
				PreviousMatchInfo info = new PreviousMatchInfo();
				info.match = item;
				bool aborted;
				Utilities.CalculatePreviousRewards(item, out info.unclaimedIGC, out info.unclaimedXP, out aborted);
				sortedUnclaimedMatches.Add(info);
			}
		}
		
		// Sorted by unclaimed XP, highest first.
		sortedUnclaimedMatches.Sort( delegate(PreviousMatchInfo match1, PreviousMatchInfo match2)
		{
			return match2.unclaimedXP.CompareTo(match1.unclaimedXP);
		});
		
		int totalUnclaimedXP = 0;
		int totalUnclaimedIGC = 0;
		
		for(int i= 0 ; i <sortedUnclaimedMatches.Count; i++)
		{
			PreviousMatchInfo info = sortedUnclaimedMatches[i];
			
			// Summing stops at the first entry without a match, so later entries add neither
			// rewards nor IDs.
			if(info.match == null)
				break;
				
			totalUnclaimedXP += info.unclaimedXP;
			totalUnclaimedIGC += info.unclaimedIGC;
			matchIDsForLeveling.Add(info.match.MatchID);
		}
		
		// This is for level up, which doesn't apply to diagnostics profile, also don't automatically show level up to player
		if(!firstTimeThisSession)
		{	
			// Example: 300 XP needed and matches worth 200 and 150 give 350, so the collect screen
			// opens with all listed match IDs and the combo pack request is skipped. Otherwise,
			// and on the session's first return, the combo pack path runs.
			if(currentXp > 0 && userRecord.NextLvlXP > 0 && totalUnclaimedXP >= currentXp) // yes, we can level up
			{
				Messenger<List<long>, QuavaVoAPIModels.UserRecord, int, int>.BroadcastToAllListeners
				(
					"ShowCollectUnclaimed",
					ref matchIDsForLeveling,
					ref userRecord,
					ref totalUnclaimedXP,
					ref totalUnclaimedIGC
				);
				return;
			}
		}
		
		RequestShowComboPack(userRecord.PremiumUser);
	}

	bool CheckMasteriesGained(bool showSpecialOffer)
	{
		return false;
	}

	bool CheckIfNewRotationAvailable()
	{
		bool loadComplete = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref loadComplete);
		if(!loadComplete)
			return false;
			
		string strLastLogin = GlobalSettings.GetLastLoginDate();
		bool isNewRotationAvailable = false;
		
		DateTime utcNow = DateTime.UtcNow;
		
		// determine what last Monday at 16:00 was
		int daysBackToWednesday = (int)utcNow.DayOfWeek - 1; // -1 for Monday
		// DayOfWeek runs from Sunday 0 to Saturday 6, so the subtraction counts days since Monday.
		// Sunday gives -1 and Monday before 16:00 gives 0; both wrap by a week, e.g. Sunday goes 6
		// days back and Monday morning 7 days back to the previous Monday.
		if(daysBackToWednesday < 0 || (daysBackToWednesday == 0 && utcNow.Hour < 16))
			daysBackToWednesday += 7; // Must wrap around to last week
			
		DateTime lastWennesday16 = utcNow.Date.AddDays(-daysBackToWednesday).AddHours(16);
		
		DateTime lastLogin;
		// A login at or before the most recent Monday 16:00 UTC means a rotation began since then;
		// an unparseable date leaves the flag false.
		if(DateTime.TryParse(strLastLogin, out lastLogin))
		{
			if(lastWennesday16 >= lastLogin)
				isNewRotationAvailable = true;
		}
		
		// First ever login
		if(null == strLastLogin)
			isNewRotationAvailable = true;

		// The current time is stored on each call that passes the load check, so a second call
		// within the same rotation returns false.
		GlobalSettings.SetLastLoginDate(DateTime.UtcNow.ToString());
		return isNewRotationAvailable;
	}


	void RequestShowComboPack(bool isPremium)
	{
		int daysSinceCentury = Utilities.GetTimeSinceCentury(DateTime.Now).Days;
		
		// Once per local day, counted in days since the century from DateTime.Now, the shown combo
		// pack marker resets to -1.
		if(GlobalSettings.GetLastComboPackDay() != daysSinceCentury)
		{
			GlobalSettings.SetLastComboPackDay(daysSinceCentury);
			GlobalSettings.SetLastShowedComboPack(-1);
		}

		MainMenuManager.Menu menu = MainMenuManager.Menu.None;
		// Premium users still get a DisplayMenu broadcast, but with Menu.None.
		if(!isPremium)
		{
			menu = MainMenuManager.Menu.NonPremiumSaleSplash;
		}
		else
		{
			// no combo pack for premium users
			menu = MainMenuManager.Menu.None;
		}
		
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
	}
	
	void ShowNewRotationOffer(bool showSpecialOffer, QuavaVoAPIModels.UserRecord currentUserRecord)
	{
		// Nothing is shown or broadcast when special offers are not allowed.
		if(showSpecialOffer)
		{	
			MainMenuManager.Menu menu = MainMenuManager.Menu.SurfaceNewRotation;
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
			Messenger<bool>.BroadcastToAllListeners("NewRotationAvailable", ref showSpecialOffer);
		}
	}
	
	/// <summary>
	/// Static, so shared by all instances; each stays -1 until the first lobby player update.
	/// </summary>
	public static int 							m_LastUsedWeaponOptionID = -1;
	public static int 							m_LastWeaponMasteryRank = -1;
	public static int 							m_LastUsedDragonOptionID = -1;
	public static int 							m_LastDragonMasteryRank = -1;
}
