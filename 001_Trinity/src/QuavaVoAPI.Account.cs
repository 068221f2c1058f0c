/*
 * Loads game-wide info, accounts and friend lists from the server, caches them per user, and
 * answers the messenger callbacks that read or change that cache. Each load is a coroutine with
 * the same steps: skip if a load of that type is already running, call LoadStarted, send an
 * EndApiRequest through ApiGet, deserialize the result, copy it into fields or a UserInfo, and
 * report through LoadFinished. LoadFinished updates the per-user loading and loaded sets,
 * broadcasts completion or error messages, and tracks the preload group. OnSetApiSettings picks
 * the server URL and local account, so it must run before any load. Most getters hand back null,
 * an empty value or a fresh default until the account has loaded.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Path = System.IO.Path;
using File = System.IO.File;
using Directory = System.IO.Directory;
using System.Linq;
using QuavaVoAPIModels;
using Ionic.Zlib;

public partial class QuavaVoAPI : MonoBehaviour
{
	/// <summary>
	/// Ends a load for one account. It clears the type from m_IsLoading and adds it to m_HasLoaded
	/// even when the load failed. It then broadcasts a success or error message for that type. On
	/// failure it also sends the generic LoadError and records the error if the type is part of the
	/// preload group. When the last preloading type finishes, it sends PreloadComplete or
	/// PreloadFailed.
	/// </summary>
	private void LoadFinished(long EndAccountID, LoadType type, bool success, string msg = null)
	{
		ApiLog(LogLevel.NOTIFICATION, "API: LoadFinished: " + type.ToString() + ", Success: " + success + ", Msg: " + msg);
		
		UserInfo user = GetUserInfo(EndAccountID);		
		user.m_IsLoading.Remove(type);
		
		// The Contains check stops the type from being added twice when the same kind of load runs
		// again, for example a second USER_INFO_REFRESH.
		if (!user.m_HasLoaded.Contains(type))
		{
			user.m_HasLoaded.Add(type);
		}
		
		switch (type)
		{
			case LoadType.GAME_INFO:
				if (success)
				{
					Messenger.BroadcastToAllListeners("EndAPI:LoadGameInfoComplete");
				}
				else
				{
					Messenger<string>.BroadcastToAllListeners("EndAPI:LoadGameInfoError", ref msg);
				}
				break;

			case LoadType.OPTIONS:
				if (success)
				{
					Messenger.BroadcastToAllListeners("EndAPI:LoadOptionsComplete");
				}
				else
				{
					Messenger<string>.BroadcastToAllListeners("EndAPI:LoadOptionsError", ref msg);
				}
				break;

			case LoadType.USER_INFO:
				if (success)
				{
					Messenger<long>.BroadcastToAllListeners("EndAPI:LoadUserInfoCompleteForUser", ref EndAccountID);
					// An ID of zero or less is treated as the local user, so those loads also fire
					// the messages that carry no ID. SetCurrency reads m_LocalUser, so that field
					// must already point at the loaded user.
					if (EndAccountID == m_LocalUserID || EndAccountID <= 0)
					{
						Messenger.BroadcastToAllListeners("EndAPI:LoadUserInfoComplete");
						LocalizationManager.SetCurrency(m_LocalUser.m_UserInfo.CurrencyInfo);
					}
					
					// Options and dragon shop details load only after the first successful local
					// user load. They load only when options loading is enabled and m_Options is
					// still null, so a later refresh does not fetch them again.
					if (EndAccountID == m_LocalUserID && m_OptionsLoading != LoadStyle.NONE && m_Options == null)
					{
						LoadOptions();
						LoadAllDragonShopDetails();
					}
				}
				else
				{
					Messenger<long, string>.BroadcastToAllListeners("EndAPI:LoadUserInfoError", ref EndAccountID, ref msg);
				}
				break;

			case LoadType.USER_INFO_REFRESH:
			case LoadType.SAVE_USER_INFO:
				// Refresh or save results that arrive before the account has loaded only log a
				// warning. No per-type message is sent, but the failure and preload handling below
				// still runs.
				if (!user.AccountIsLoaded)
				{
					ApiLog(LogLevel.WARNING, "Got a " + type + " message before account was loaded!");
				}
				else if (success)
				{
					Messenger<long>.BroadcastToAllListeners("EndAPI:UserInfoRefreshedForUser", ref EndAccountID);
					if (EndAccountID == m_LocalUserID || EndAccountID <= 0)
					{
						Messenger.BroadcastToAllListeners("EndAPI:UserInfoRefreshed");
					}
				}
				else
				{
					Messenger<long, string>.BroadcastToAllListeners("EndAPI:LoadUserInfoError", ref EndAccountID, ref msg);
				}
				break;

			case LoadType.USER_OPTIONS:
				if (success)
				{
					Messenger<long>.BroadcastToAllListeners("EndAPI:LoadUserOptionsCompleteForUser", ref EndAccountID);
					if (EndAccountID == m_LocalUserID || EndAccountID <= 0)
					{
						Messenger.BroadcastToAllListeners("EndAPI:LoadUserOptionsComplete");
					}
				}
				else
				{
					Messenger<long, string>.BroadcastToAllListeners("EndAPI:LoadUserOptionsError", ref EndAccountID, ref msg);
				}
				break;
				
			case LoadType.SAVE_USER_OPTIONS:
				if (success)
				{
					Messenger<long>.BroadcastToAllListeners("EndAPI:UserOptionsSaved", ref EndAccountID);
				}
				else
				{
					Messenger<long, string>.BroadcastToAllListeners("EndAPI:SaveUserOptionsError", ref EndAccountID, ref msg);
				}
				break;
				
			case LoadType.FRIENDS:
				if (success)
				{
					Messenger<long>.BroadcastToAllListeners("EndAPI:LoadFriendsCompleteForUser", ref EndAccountID);
					if (EndAccountID == m_LocalUserID || EndAccountID <= 0)
					{
						Messenger.BroadcastToAllListeners("EndAPI:LoadFriendsComplete");
					}
				}
				else
				{
					// Unlike the other per-user errors, the friends error carries only the message
					// and not the account ID.
					Messenger<string>.BroadcastToAllListeners("EndAPI:LoadFriendsError", ref msg);
				}
				break;
		}
		
		if (!success)
		{
			ApiLog(LogLevel.ERROR, string.Format("API: LoadFailed [{0}] {1}", type, msg));
			Messenger<LoadType, string>.BroadcastToAllListeners("EndAPI:LoadError", ref type, ref msg);
			
			// The error is stored before the type is removed from m_Preloading below, so a failure
			// in the last preloading type still counts toward PreloadFailed.
			if (m_Preloading.Contains(type))
			{
				m_PreloadError.Add(type, msg);
			}
		}
		
		// Example: m_Preloading holds GAME_INFO and USER_INFO. GAME_INFO fails, so its error is
		// stored and one type remains. USER_INFO then succeeds, the set is empty, and
		// PreloadFailed goes out with one entry. A type outside the set removes nothing and cannot
		// end the preload.
		if (m_Preloading.Count > 0)
		{
			m_Preloading.Remove(type);
			if (m_Preloading.Count == 0)
			{
				if (m_PreloadError.Count > 0)
				{
					ApiLog(LogLevel.WARNING, "API: PreloadFailed");
					Messenger<Dictionary<LoadType, string>>.BroadcastToAllListeners("EndAPI:PreloadFailed", ref m_PreloadError);
				}
				else
				{
					ApiLog(LogLevel.NOTIFICATION, "API: PreloadComplete");
					Messenger.BroadcastToAllListeners("EndAPI:PreloadComplete");
				}
			}
		}		
	}
	
	/// <summary>
	/// Marks a load type as done for account ID 0, without any messages. Unlike LoadFinished, it
	/// does not check for an existing entry first.
	/// </summary>
	private void SetHasLoaded(LoadType type)
	{
		SetHasLoaded(0, type);
	}
	
	private void SetHasLoaded(long EndAccountID, LoadType type)
	{		
		UserInfo user = GetUserInfo(EndAccountID);		
		user.m_HasLoaded.Add(type);
	}
		
	// Set Callbacks
	
	private void OnSetApiSettings(ref string host, ref long endAccountID, ref string userToken, ref string language)
	{
		// The token itself is never logged, only whether it is set.
		ApiLog(LogLevel.IMPORTANT, string.Format("API Settings: url: {0}, endAccountID: {1}, userToken: {2}, language: {3}", host, endAccountID, string.IsNullOrEmpty(userToken) ? "(none)" : "(set)", language));
		
		m_Url = null;
		
		if (!string.IsNullOrEmpty(host))
		{
			Environment env = Environment.DEFAULT;
			// The host is uppercased and parsed as an Environment name. A match other than DEFAULT
			// switches m_Environment. A match of DEFAULT keeps the current environment. Any host
			// that does not parse is used as the URL exactly as given.
			if (Utilities.TryParse(env, host.ToUpper(), out env))
			{
				if (env != Environment.DEFAULT)
				{
					m_Environment = env;
				}
			}
			else
			{
				m_Url = host;
			}
		}
		
		// When no literal URL was given, the URL comes from the table for the current environment.
		// This covers an empty host and an environment name.
		if (string.IsNullOrEmpty(m_Url))
		{
			m_Url = m_ApiUrls[m_Environment];
		}
		
		bool isDifferentUser = false;
		// Only the anonymous ID, the pending ID or a positive ID replaces the local user. Any
		// other value leaves m_LocalUserID unchanged and isDifferentUser false.
		if (endAccountID == AnonymousAccountID || endAccountID == PendingAccountID || endAccountID > 0)
		{
			isDifferentUser = (endAccountID != m_LocalUserID);
			m_LocalUserID = endAccountID;
		}
		
		// An empty token or language leaves the stored token or locale as it was. It never clears
		// them.
		if (!string.IsNullOrEmpty(userToken))
		{
			m_LocalUserToken = userToken;
		}

		if (!string.IsNullOrEmpty(language))
		{
			LocalizationManager.SetLocale(language);
		}
		
		// Once the API is ready, switching to a different user reloads that user's account with
		// options on and the configured forge loadout flag. If the API is not ready yet, or the
		// user is the same, Init runs instead.
		if (m_Ready && isDifferentUser)
		{
			m_LocalUser = GetUserInfo(m_LocalUserID);
			LoadAccount(m_LocalUserID, new LoadAccountFlags(true, m_LoadForgeLoadouts));
			m_LocalUser.m_UserToken = m_LocalUserToken;
		}
		else
		{
			Init();
		}
	}
	
	private void LoadGameInfo()
	{
		StartCoroutine(LoadGameInfoAsync(m_LoadGameLevels, m_LoadMasteryLevels));
	}
	
	/// <summary>
	/// Fetches game info, and optionally the level and mastery level tables, then the language
	/// file. It reports GAME_INFO finished only after all of these are done.
	/// </summary>
	IEnumerator LoadGameInfoAsync(bool getLevels, bool getMasteryLevels)
	{
		if (IsLoading(LoadType.GAME_INFO))
		{
			yield break;
		}
		
		LoadStarted(LoadType.GAME_INFO);
		
		Hashtable parameters = new Hashtable();
		parameters.Add("GetLevels", getLevels);
		parameters.Add("GetMasteryLevels", getMasteryLevels);
		
		EndApiRequest apiReq = new EndApiRequest("game", parameters);
		yield return StartCoroutine(ApiGet(apiReq));

		GameInfoResponse response;
		try
		{
			response = apiReq.Deserialize<GameInfoResponse>();
			if (!response.success)
			{
				// Server errors become an exception whose message is "code:description". This
				// matches the local codes such as -10005, so every failure reaches the catch below
				// in the same form.
				throw new Exception(response.error + ":" + response.error_description);
			}
			
			if (response.GameInfo == null)
			{
				throw new Exception("-10005:No Game Info returned");
			}
			
			m_GameInfo = response.GameInfo;
			// This server timestamp is what OnGetGameInfoTimeStamp returns later.
			m_ServerTimeAtLoadFinished = response.ServerUTCTime;			
			
			// Both level tables are replaced with new dictionaries on every load. A duplicate Lvl
			// in the response makes Add throw, and the whole GAME_INFO load is reported as failed.
			m_GameLevels = new Dictionary<short, GameLevel>();
			if (response.Levels != null)
			{
				foreach (GameLevel level in response.Levels)
				{
					m_GameLevels.Add(level.Lvl, level);
				}
			}
			
			m_MasteryLevels = new Dictionary<short, GameLevel>();
			if (response.MasteryLevels != null)
			{
				foreach (GameLevel level in response.MasteryLevels)
				{
					m_MasteryLevels.Add(level.Lvl, level);
				}
			}
		}
		catch (Exception e)
		{
			// Any exception fails the load, including one from Deserialize. The yield break stops
			// here, so LoadFinished runs only once for this attempt.
			string err = e.Message;
			ApiLog(LogLevel.ERROR, "EndAPI:LoadGameInfoError: " + err);
			LoadFinished(LoadType.GAME_INFO, false, err);
			
			// Abort here, don't try to load language if the game info didn't load
			yield break;
		}

		// The language file path is built by joining the secure CDN path with the file name. The
		// coroutine waits for the file, so GAME_INFO completion comes after the locale data is
		// handed to LocalizationManager.
		if (!string.IsNullOrEmpty(response.GameInfo.LanguageFile))
		{
			ResponseDelegate callback = LocalizationManager.OnLanguageFileLoaded;
			yield return StartCoroutine(LoadDataFileAsync(Path.Combine(response.GameInfo.SecureCdnPath, response.GameInfo.LanguageFile), ResponseFormat.JSON, 2592000, callback));
		}
		
		ApiLog(LogLevel.NOTIFICATION, "EndAPI: Game Info Load");
		LoadFinished(LoadType.GAME_INFO, true, null);		
	}
	
	/// <summary>
	/// When game info has not loaded, the caller's value is left unchanged, not set to null.
	/// </summary>
	void OnGetGameInfo(ref GameRecord gameInfo)
	{
		if (m_GameInfo == null)
		{
			ApiLog(LogLevel.WARNING, "EndAPI: Trying to get GameInfo but it doesn't exist.");
			return;
		}
		
		gameInfo = m_GameInfo;
	}
	
	/// <summary>
	/// Returns the live dictionary, not a copy. It is replaced, not changed in place, on the next
	/// game info load.
	/// </summary>
	void OnGetGameLevels(ref Dictionary<short, GameLevel> levels)
	{
		levels = m_GameLevels;
	}
	
	void OnGetGameLevel(ref short lvl, ref GameLevel level)
	{
		if (m_GameLevels != null)
		{
			// On a miss, TryGetValue sets level to null. When the table itself is null, the
			// caller's value is left unchanged. The mastery getter below behaves the same way.
			m_GameLevels.TryGetValue(lvl, out level);
		}
	}
	
	void OnGetMasteryLevels(ref Dictionary<short,GameLevel> levels)
	{
		levels = m_MasteryLevels;
	}
	
	void OnGetMasteryLevel(ref short lvl, ref GameLevel level)
	{
		if (m_MasteryLevels != null)
		{
			m_MasteryLevels.TryGetValue(lvl, out level);
		}
	}
	
	void OnGetGameInfoTimeStamp(ref DateTime getGameInfoTimeStamp)
	{
		getGameInfoTimeStamp = m_ServerTimeAtLoadFinished;
	}
	
	void CreateAccount(ref CreateAccountRequest request, ref ResponseDelegate callback)
	{
		StartCoroutine(CreateAccountAsync(request, callback));
	}

	/// <summary>
	/// Creates an account. Identity fields go in the query and profile fields in the post body, and
	/// each optional field is sent only when present. The handle is Base64-encoded. The request is
	/// encrypted only in SENSITIVE_REQUESTS mode. It does not pass through LoadStarted or
	/// LoadFinished. The optional callback runs through DoCallback, and any exception from it
	/// becomes a CreateAccountError broadcast.
	/// </summary>
	public IEnumerator CreateAccountAsync(CreateAccountRequest request, ResponseDelegate callback = null)
	{
		Hashtable paramList = new Hashtable();
		paramList.Add("PlatformUserID", request.PlatformUserID);
		// GetRecord is sent as the bool's string form, "True" or "False".
		paramList.Add("GetRecord", request.GetRecord.ToString());
		if (!string.IsNullOrEmpty(request.UserToken))
		{
			paramList.Add("UserToken", request.UserToken);
		}
		if (request.PlatformUserID2 != null)
		{
			paramList.Add("PlatformUserID2", request.PlatformUserID2);
		}
		
		Hashtable postData = new Hashtable();
		postData.Add("Handle64", Utilities.Base64Encode(request.Handle));
		if (!string.IsNullOrEmpty(request.ImageUrl))
		{			
			postData.Add("ImageUrl", request.ImageUrl);
		}
		if (request.TimezoneOffset != null)
		{
			postData.Add("TimezoneOffset", request.TimezoneOffset.ToString());
		}
		if (request.Email != null)
		{
			postData.Add("Email", request.Email);
		}
		if (request.Locale != null)
		{
			postData.Add("Locale", request.Locale);
		}
		if (request.IpAddress != null)
		{
			postData.Add("IP", request.IpAddress);
		}
		
		EndApiRequest apiReq = new EndApiRequest("account/create", paramList, postData);
		// A single attempt: a failed create is not retried by ApiGet.
		apiReq.MaxTries = 1;
		apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
		if (callback != null)
		{
			apiReq.Callback += callback;
		}
		
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			apiReq.DoCallback<AccountCreateResponse>();
		}
		catch (Exception e)
		{
			string err = e.Message;
			ApiLog(LogLevel.WARNING, "EndAPI:CreateAccountError: " + err);
			Messenger<string>.BroadcastToAllListeners("EndAPI:CreateAccountError", ref err);
		}
	}
	
	void LoadAccount(long EndAccountID, LoadAccountFlags loadFlags)
	{
		StartCoroutine(LoadAccountAsync(EndAccountID, loadFlags));
	}

	void LoadAccount(long EndAccountID)
	{
		LoadAccount(EndAccountID, new LoadAccountFlags(false, false));
	}

	/// <summary>
	/// Picks USER_INFO for an account that has never loaded and USER_INFO_REFRESH for one that has.
	/// The same account can then run one first load or one refresh at a time. For example, a second
	/// call for an already loaded account while a refresh is pending returns at once.
	/// </summary>
	IEnumerator LoadAccountAsync(long EndAccountID, LoadAccountFlags loadFlags)
	{
		UserInfo info = GetUserInfo(EndAccountID);
		LoadType loadType = info.AccountIsLoaded ? LoadType.USER_INFO_REFRESH : LoadType.USER_INFO;
		if (IsLoading(EndAccountID, loadType))
		{
			yield break;
		}
		
		LoadStarted(EndAccountID, loadType);

		Hashtable parameters = new Hashtable();
		parameters.Add("ID", EndAccountID.ToString());
		parameters.Add("GetOptions", loadFlags.Options);
		parameters.Add("GetMasteries", loadFlags.Masteries);
		parameters.Add("GetAppointments", loadFlags.Appointments);
		parameters.Add("GetRecentRequests", loadFlags.RecentRequests);
		parameters.Add("GetStreamLockouts", loadFlags.StreamLockouts);
		parameters.Add("GetDisciplines", loadFlags.Disciplines);
		parameters.Add("GetForgeLoadouts", loadFlags.ForgeLoadouts);

		// The platform is stored on the UserInfo before the request, so it can be copied onto the
		// new record once the response arrives.
		if (loadFlags.Platform != PlatformExtraInfo.Platform.UNKNOWN)
		{
			info.m_Platform = loadFlags.Platform;
		}
		
		EndApiRequest apiReq = new EndApiRequest("account", parameters);
		apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
		yield return StartCoroutine(ApiGet(apiReq));
		// The scene-change flag is cleared as soon as the request returns, whether it succeeded or
		// not.
		m_SceneChangeAwaitingRefresh = false;
		
		try
		{
			UserInfoResponse response = apiReq.Deserialize<UserInfoResponse>();
			if (response.success)
			{
				if (response.UserInfo == null)
				{
					throw new Exception("-10006:No User Info returned");
				}
				else
				{
					// Settings changed and not yet saved (the user is dirty) outlive the refresh: the next save sends them.
					if (info.IsDirty)
						response.UserInfo.AppSettings = info.m_UserInfo.AppSettings;
					// The server record replaces the old one as a whole, so Platform is copied
					// back from the UserInfo.
					info.m_UserInfo = response.UserInfo;
					info.m_UserInfo.Platform = info.m_Platform;
					info.AccountIsLoaded = true;
					
					// Each collection whose flag is set is cleared and rebuilt. Collections whose
					// flag is off keep their earlier contents. Masteries are keyed by OptionID
					// with the indexer, so a duplicate ID keeps the last entry.
					if (loadFlags.Masteries)
					{
						info.m_UserMasteries.Clear();
						if (response.UserMasteries != null && response.UserMasteries.Count > 0)
						{
							foreach (UserMastery mastery in response.UserMasteries)
							{
								info.m_UserMasteries[mastery.OptionID] = mastery;
							}
						}
					}
					
					if (loadFlags.Appointments)
					{
						info.m_UserAppointments.Clear();
						if (response.UserAppointments != null && response.UserAppointments.Count > 0)
						{
							foreach (UserAppointment appointment in response.UserAppointments)
							{
								// The server sends a remaining duration, which becomes a local UTC
								// finish time. For example, a FinishDuration of 120 gives two
								// minutes after this response is handled.
								appointment.FinishTime = DateTime.UtcNow.AddSeconds(appointment.FinishDuration);
								info.m_UserAppointments.Add(appointment);
							}
						}
					}					
					
					// Recent requests and stream lockouts are replaced only when the response
					// includes them. Otherwise the old values stay.
					if (loadFlags.RecentRequests && response.UserRecentRequests != null)
					{
						info.m_UserRecentRequests = response.UserRecentRequests;
					}
					
					if (loadFlags.StreamLockouts && response.UserStreamLockouts != null)
					{
						info.m_UserStreamLockouts = response.UserStreamLockouts;
					}
					
					if (loadFlags.Disciplines)
					{
						// This is not guaranteed to come back from the server.
						// If you don't have any disciplines, it won't be there.
						if (response.UserDisciplines != null && response.UserDisciplines.Count > 0)
						{
							info.m_UserDisciplines = response.UserDisciplines;
						}
						else
						{
							info.m_UserDisciplines.Clear();
						}
					}
					
					if (loadFlags.ForgeLoadouts)
					{
						// Forge loadouts use Add, so a duplicate OptionID throws and the whole
						// account load is reported as failed.
						info.m_UserForgeLoadouts.Clear();
						if (response.UserForgeLoadouts != null && response.UserForgeLoadouts.Count > 0)
						{
							foreach (UserForgeLoadout loadout in response.UserForgeLoadouts)
							{
								info.m_UserForgeLoadouts.Add(loadout.OptionID, loadout);
							}
						}
					}
					
					if (loadFlags.Options)
					{
						// User options come with the account here, so USER_OPTIONS is marked
						// loaded directly. No USER_OPTIONS completion message is sent for this
						// path.
						SetUserOptions(EndAccountID, response.UserOptions);
						if (!info.m_HasLoaded.Contains(LoadType.USER_OPTIONS))
						{
							info.m_HasLoaded.Add(LoadType.USER_OPTIONS);
						}
					}
					
					LoadFinished(EndAccountID, loadType, true, null);
					ApiLog(LogLevel.NOTIFICATION, "EndAPI: User Info Load (" + EndAccountID + ")-" + loadType);					
				}
			}
			else
			{
				throw new Exception(response.error + ":" + response.error_description);
			}
		}
		catch (Exception e)
		{
			string err = e.Message;
			ApiLog(LogLevel.WARNING, "EndAPI:LoadUserInfoError:" + EndAccountID + " " + err);
			LoadFinished(EndAccountID, loadType, false, err);
		}
	}

	/// <summary>
	/// Shorthand that loads the account with the LoadAccountFlags(false, false) set.
	/// </summary>
	IEnumerator LoadAccountAsync(long EndAccountID)
	{
		return LoadAccountAsync(EndAccountID, new LoadAccountFlags(false, false));
	}

	void OnIsUserLoaded(ref bool isLoaded)
	{
		// Must have a user, and the user must have completed the account loading stage.
		isLoaded = (m_LocalUser != null && m_LocalUser.AccountIsLoaded);
	}
	
	void OnIsAwaitingSceneChangeRefresh(ref bool isAwaiting)
	{
		isAwaiting = m_SceneChangeAwaitingRefresh;
	}
	
	public void LoadFriends(long EndAccountID, string UserToken)
	{
		StartCoroutine(LoadFriendsAsync(EndAccountID, UserToken));
	}

	/// <summary>
	/// The in-progress check and LoadFinished use the FRIENDS type without an account ID. So while
	/// any friends load runs, a request for another account is dropped. An empty friend list counts
	/// as error -10007, and the stored list is then left unchanged.
	/// </summary>
	IEnumerator LoadFriendsAsync(long EndAccountID, string UserToken)
	{
		if (IsLoading(LoadType.FRIENDS))
		{
			yield break;
		}
		
		LoadStarted(LoadType.FRIENDS);
		
		Hashtable parameters = new Hashtable();
		parameters.Add("ID", EndAccountID);
		parameters.Add("UserToken", UserToken);
		
		EndApiRequest apiReq = new EndApiRequest("friends", parameters);
		// One attempt only: a failed friends request is not retried by ApiGet.
		apiReq.MaxTries = 1;
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			FriendList response = apiReq.Deserialize<QuavaVoAPIModels.FriendList>();
			if (!response.success)
			{
				throw new Exception(response.error + ":" + response.error_description);
			}
			
			if (response.FriendInfo == null || response.FriendInfo.Count == 0)
			{
				throw new Exception("-10007:No friends returned");
			}
			
			UserInfo info = GetUserInfo(EndAccountID);
			info.m_FriendList = response;
			LoadFinished(LoadType.FRIENDS, true, null);
		}
		catch (Exception e)
		{
			string err = e.Message;
			ApiLog(LogLevel.WARNING, "EndAPI:LoadFriendsError: " + err);
			LoadFinished(LoadType.FRIENDS, false, err);
		}
	}
	
	void SetUserToken(ref string userToken)
	{
		ApiLog(LogLevel.NOTIFICATION, "SetUserToken: " + (string.IsNullOrEmpty(userToken) ? "(none)" : "(set)"));
		if (m_LocalUser == null)
		{
			// Redundant check to ensure that this won't mess up on system messages
			ApiLog(LogLevel.WARNING, "EndAPI: Trying to set UserToken before setting Account ID");
			return;
		}
		
		m_LocalUser.m_UserToken = userToken;
	}
	
	void OnLoadFriends()
	{
		if (m_LocalUser == null)
		{
			// Redundant check to ensure that this won't mess up on system messages
			ApiLog(LogLevel.WARNING, "EndAPI: Trying to LoadFriends before setting Account ID");
			return;
		}
		
		LoadFriends(m_LocalUserID, m_LocalUserToken);
	}
	
	/// <summary>
	/// Friends of other users are requested with an empty token.
	/// </summary>
	void OnLoadFriendsForUser(ref long endAccountID)
	{
		LoadFriends(endAccountID, string.Empty);
	}
	
	void OnLoadAccount(ref long endAccountID, ref LoadAccountFlags loadFlags)
	{
		LoadAccount(endAccountID, loadFlags);
	}
	
	void OnGetFriends(ref FriendList friendsList)
	{
		if (m_LocalUser == null)
		{
			// Redundant check to ensure that this won't mess up on system messages
			ApiLog(LogLevel.WARNING, "EndAPI: Trying to GetFriends before setting Account ID");
			return;
		}
		
		// Returns the stored FriendList itself, which is null until a friends load for the local
		// user succeeds.
		friendsList = m_LocalUser.m_FriendList;
	}
	
	void OnGetFriendsForUser(ref long endAccountID, ref FriendList friendsList)
	{
		UserInfo user = GetUserInfo(endAccountID);
		friendsList = user.m_FriendList;
	}
	
	void OnGetUserInfo(ref UserRecord userInfo)
	{
		if (m_LocalUser == null)
		{
			// Redundant check to ensure that this won't mess up on system messages
			ApiLog(LogLevel.WARNING, "EndAPI: Trying to get UserInfo before setting Account ID");
			// Callers always get a record back. Without a local user, it is an empty UserRecord,
			// not null.
			userInfo = new UserRecord();
			return;
		}

		userInfo = m_LocalUser.m_UserInfo;
	}
	
	/// <summary>
	/// Gives back null unless the account is in m_Users and has finished its account load. This
	/// lookup never adds an entry to m_Users.
	/// </summary>
	void OnGetSpecificUserInfo(ref long EndAccountID, ref UserRecord userInfo)
	{
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			userInfo = info.m_UserInfo;
		}
		else
		{
			userInfo = null;
		}
	}
	
	void OnGetUserMastery(ref int optionID, ref UserMastery mastery)
	{
		if (m_LocalUser == null)
		{
			// Redundant check to ensure that this won't mess up on system messages
			ApiLog(LogLevel.WARNING, "EndAPI: Trying to get UserMastery before setting Account ID");
		}
		
		// Without a local user, or with no mastery for optionID, the caller gets a new default
		// UserMastery, never null.
		if (m_LocalUser == null || !m_LocalUser.m_UserMasteries.TryGetValue(optionID, out mastery))
		{
			mastery = new UserMastery();
		}
	}

	void OnGetSpecificUserMastery(ref long EndAccountID, ref int optionID, ref UserMastery mastery)
	{
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			if (!info.m_UserMasteries.TryGetValue(optionID, out mastery))
			{
				mastery = new UserMastery();
			}
		}
		else
		{
			mastery = new UserMastery();
		}
	}
	
	void OnGetUserMasteries(ref Dictionary<int, UserMastery> userMasteries)
	{
		if (m_LocalUser == null)
		{
			// Redundant check to ensure that this won't mess up on system messages
			ApiLog(LogLevel.WARNING, "EndAPI: Trying to get UserMasteries before setting Account ID");
			userMasteries = new Dictionary<int, UserMastery>();
			return;
		}
		
		// Returns the live dictionary, which is cleared and refilled by the next account load that
		// has the Masteries flag set.
		userMasteries = m_LocalUser.m_UserMasteries;
	}

	void OnGetSpecificUserMasteries(ref long EndAccountID, ref Dictionary<int, UserMastery> userMasteries)
	{
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			userMasteries = info.m_UserMasteries;
		}
		else
		{
			userMasteries = null;
		}
	}
	
	void OnGetUserAppointments(ref List<UserAppointment> userAppointments, ref int appointmentID)
	{
		if (m_LocalUser == null)
		{
			// Redundant check to ensure that this won't mess up on system messages
			ApiLog(LogLevel.WARNING, "EndAPI: Trying to get UserMasteries before setting Account ID");
			userAppointments = new List<UserAppointment>();
			return;
		}
		
		// Reuses the per-account lookup with the local record's EndAccountID. Results therefore
		// also depend on that account being in m_Users and loaded.
		OnGetSpecificUserAppointments(ref m_LocalUser.m_UserInfo.EndAccountID, ref userAppointments, ref appointmentID);
	}

	void OnGetSpecificUserAppointments(ref long EndAccountID, ref List<UserAppointment> userAppointments, ref int appointmentID)
	{
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			// Easiest case: give a pointer to the actual list, because there are no specified filters
			if (appointmentID == 0)
			{
				userAppointments = info.m_UserAppointments;
			}
			// Harder case, have to build a new list based on the current appointment id filter
			else
			{
				// Example: an appointmentID of 5 returns a new list holding only appointments with
				// ID 5. Changing that list does not touch the stored one, unlike the ID 0 case.
				userAppointments = new List<UserAppointment>();
				foreach (UserAppointment appointment in info.m_UserAppointments)
				{
					if (appointment.AppointmentID == appointmentID)
					{
						userAppointments.Add(appointment);
					}
				}
			}
		}
		else
		{
			userAppointments = null;
		}
	}

	void OnGetUserRecentRequests(ref long EndAccountID, ref UserRecentRequests recentRequests)
	{
		// A negative ID means the local user. Because the ID is passed by ref, the caller's
		// variable is changed to m_LocalUserID. An ID of 0 is not mapped. The getters below do the
		// same.
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			recentRequests = info.m_UserRecentRequests;
		}
		else
		{
			recentRequests = null;
		}
	}
	
	void OnSetUserRecentRequests(ref long EndAccountID, ref string RequestID, ref string[] Requests)
	{
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			// Stores the requests under RequestID and replaces any earlier entry. Nothing happens
			// when the account is not loaded.
			if (!info.m_UserRecentRequests.ContainsKey(RequestID))
			{
				info.m_UserRecentRequests.Add(RequestID, Requests);
			}
			else
			{
				info.m_UserRecentRequests[RequestID] = Requests;
			}
		}
	}
	
	void OnGetUserStreamLockouts(ref long EndAccountID, ref UserStreamLockouts streamLockouts)
	{
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			streamLockouts = info.m_UserStreamLockouts;
		}
		else
		{
			streamLockouts = null;
		}
	}
	
	void OnGetUserDisciplines(ref long EndAccountID, ref List<UserDiscipline> userDisciplines)
	{
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			userDisciplines = info.m_UserDisciplines;
		}
		else
		{
			userDisciplines = null;
		}
	}

	void OnGetUserForgeLoadouts(ref long EndAccountID, ref Dictionary<int, UserForgeLoadout> userForgeLoadouts)
	{
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			userForgeLoadouts = info.m_UserForgeLoadouts;
		}
		else
		{
			userForgeLoadouts = null;
		}
	}

	void OnGetUserForgeLoadout(ref long EndAccountID, ref int OptionID, ref string Loadout)
	{
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}

		// The loadout starts as an empty string, so callers get "" and not null when the account,
		// the option or its loadout is missing.
		Loadout = "";

		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			if (info.m_UserForgeLoadouts != null)
			{
				UserForgeLoadout forge = null;
				if (info.m_UserForgeLoadouts.TryGetValue(OptionID, out forge))
				{
					if (forge != null && !string.IsNullOrEmpty(forge.Loadout))
					{
						// Get the loadout stored in end api
						Loadout = forge.Loadout;
					}
				}
			}
		}		
	}
	
	void OnSetAppSettings(ref string appSettings)
	{
		if (m_LocalUser == null)
		{
			// Redundant check to ensure that this won't mess up on system messages
			ApiLog(LogLevel.WARNING, "EndAPI: Trying to get UserInfo before setting Account ID");
			return;
		}
		
		// The setting is only marked dirty here, not saved. A later account refresh keeps it, and
		// the next save sends it.
		m_LocalUser.m_UserInfo.AppSettings = appSettings;
		m_LocalUser.IsDirty = true;
	}
	
	void OnSetUserHandle(ref string handle)
	{
		if (m_LocalUser == null)
		{
			// Redundant check to ensure that this won't mess up on system messages
			ApiLog(LogLevel.WARNING, "EndAPI: Trying to get UserInfo before setting Account ID");
			return;
		}
		
		m_LocalUser.m_UserInfo.Handle = handle;
		m_LocalUser.IsDirty = true;
		// A handle change is saved at once through SaveUserInfo, unlike app settings.
		SaveUserInfo(m_LocalUser.m_UserInfo.EndAccountID, true);
	}
	
	void OnSafeSaveUser(ref long EndAccountID, ref QuavaVoAPI.QueuedRequest request)
	{
		UserInfo info;
		if (!m_Users.TryGetValue(EndAccountID, out info))
		{
			ApiLog(LogLevel.WARNING, "EndAPI: Trying to save non-existant user (" + EndAccountID + ")");
			// For an unknown account, the queued request is marked finished and no save starts.
			if (request != null)
				request.finished = true;
			return;
		}
		// Saving for a known account runs in the SafeSaveUser coroutine, which receives the queued
		// request.
		StartCoroutine(SafeSaveUser(EndAccountID, request));
	}
}
