/*
 * Turns game events into server calls and folds the replies back into the locally cached user
 * state. Most handlers take ref arguments and start a coroutine. Each coroutine builds a Hashtable
 * of query values (and sometimes post data), wraps it in an EndApiRequest, and waits on ApiGet. It
 * then deserializes the reply and throws when success is false, so every failure ends as a logged
 * warning rather than an exception to the caller. They share m_LocalUser, m_LocalUserID and
 * m_BatchedAchievements. The offline match token stored by the offline-start request is later sent
 * by the achievement, finish and forge requests. Batched achievement counts are flushed before an
 * offline match finish is sent. OnSetOptionForUser works only on local data and marks records
 * Dirty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class QuavaVoAPI : MonoBehaviour
{
	/// <summary>
	/// Applies the option change to the local user only; no request is sent and nothing is saved
	/// here.
	/// </summary>
	void OnSetOption (ref int optionID, ref int parentOptionID, ref float progress, ref String data)
	{
		OnSetOptionForUser(ref m_LocalUserID, ref optionID, ref parentOptionID, ref progress, ref data);
	}

	/// <summary>
	/// Does the same local update as OnSetOption, then calls SaveUserOptions, so every change
	/// through this entry is followed by a save.
	/// </summary>
	void OnSaveOption (ref int optionID, ref int parentOptionID, ref float progress, ref String data)
	{
		OnSetOptionForUser(ref m_LocalUserID, ref optionID, ref parentOptionID, ref progress, ref data);
		SaveUserOptions();
	}

	/// <summary>
	/// Updates or creates one user's record for an option. The progress argument doubles as a
	/// command: s_ProgressUsed spends one count, and s_ProgressPurchased charges the option's
	/// IgcCost and completes it. Any other value is stored as progress. The ref parameters are
	/// reassigned here, so the caller's progress variable can come back changed, for example set to
	/// s_ProgressCompleted after a purchase.
	/// </summary>
	void OnSetOptionForUser (ref long EndAccountID, ref int optionID, ref int parentOptionID, ref float progress, ref String data)
	{
		// Grab the Option
		QuavaVoAPIModels.Option option = null;
		// TryGetValue leaves option null for an unknown ID, so unknown options end the method
		// before any user data is read or changed.
		m_Options.TryGetValue(optionID, out option);
		if (option == null)
			return;

		// Grab the UserOption
		QuavaVoAPIModels.UserOption userOption = null;
		
		// Fetch the user data
		QuavaVoAPI.UserInfo userInfo = GetUserInfo(EndAccountID);
		
		// A positive parentOptionID means the record lives in the parent's Children map, not in
		// the user's top-level map. If the user has no record for the parent, userOption stays
		// null and a new record is made below.
		if (parentOptionID > 0)
		{
			QuavaVoAPIModels.UserOption parentUserOption = null;
			
			userInfo.m_UserOptions.TryGetValue(parentOptionID, out parentUserOption);
			if (parentUserOption != null)
				parentUserOption.Children.TryGetValue(optionID, out userOption);
		}
		else
			userInfo.m_UserOptions.TryGetValue(optionID, out userOption);
		
		// The "used" command only lowers Count, with a floor of zero: Count 3 becomes 2, and Count
		// 0 stays 0. Progress is left alone, and when no record exists nothing is created.
		if (progress == QuavaVoAPIModels.UserOption.s_ProgressUsed)
		{
			if (userOption != null)
			{
				userOption.Count = Math.Max(userOption.Count-1, 0);
				userOption.Dirty = true;
			}
			return;
		}
		
		// A purchase passes the negated cost to ModifyUserIgcBalance, so an IgcCost of 50 changes
		// the balance by -50. Otherwise, progress at or above AchievementAmount is snapped to the
		// completed value.
		if (progress == QuavaVoAPIModels.UserOption.s_ProgressPurchased)
		{
			progress = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
			ModifyUserIgcBalance(EndAccountID, option.IgcCost * -1d);
		}
		else if (progress >= option.AchievementAmount)
			progress = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
		
		// Make sure we have been given a UserOption
		if (userOption == null)
		{	// New UserOption requested - create one
			// When parentOptionID is positive but the user has no record for that parent, the new
			// record falls through to the top-level map under optionID.
			userOption = new QuavaVoAPIModels.UserOption(optionID);
			
			// Bind the UserOption correctly (global option or child)
			if (parentOptionID > 0 && userInfo.m_UserOptions.ContainsKey(parentOptionID))
				BindUserOptionToParent(userOption, userInfo.m_UserOptions[parentOptionID]);
			else	// Global option
				userInfo.m_UserOptions.Add(optionID, userOption);
		}
		
		// Update User option
		userOption.Progress = (float) Math.Min((double)progress, option.AchievementAmount);
		// Progress has just been capped at AchievementAmount, so Unlocked is true only when the
		// capped value equals s_ProgressCompleted.
		userOption.Unlocked = (userOption.Progress == QuavaVoAPIModels.UserOption.s_ProgressCompleted);
		// ParentOptionID is overwritten on every call, with 0 or less for top-level records.
		userOption.ParentOptionID = parentOptionID;
		
		// A null data argument keeps the previously stored Data; an empty string replaces it.
		if (data != null)
			userOption.Data = data;
		
		if (userOption.Unlocked)
		{
			// Repeatable options gain one count on each completing call. Non-repeatable ones stop
			// at 1: Count 0 becomes 1, and later completions leave it at 1.
			if (option.IsRepeatable || userOption.Count == 0)
				userOption.Count++;
		}
		
		// Every path that passes the early returns flags the record as changed, even when no field
		// actually differed.
		userOption.Dirty = true;
	}

	/// <summary>
	/// C# iterators cannot take ref parameters, so this handler and the others copy their ref
	/// arguments into the coroutine by value. isFeatured is passed as null, so this path never
	/// sends a Featured filter.
	/// </summary>
	public void OnGetNewsByCategory(ref String category, ref int? maxResults, ref int? newsID, ref int cacheLifetime, ref QuavaVoAPIModels.ResponseDelegate callback)
	{
		StartCoroutine(LoadNewsAsync(maxResults, newsID, category, null, cacheLifetime, callback));
	}
	
	/// <summary>
	/// Only filters that are set become query values. The result reaches the caller solely through
	/// the callback invoked by DoCallback.
	/// </summary>
	private IEnumerator LoadNewsAsync(
		int? maxResults = null,
		int? newsID = null,
		string category = null,
		bool? isFeatured = null,
		int cacheLifetime = -1,
		QuavaVoAPIModels.ResponseDelegate callback = null
		)
	{
		Hashtable paramList = new Hashtable();
		
		if (maxResults != null)
		{
			paramList.Add("MaxResults", maxResults.ToString());
		}
		
		if (newsID != null)
		{
			paramList.Add("NewsID", newsID.ToString());
		}
		if (!String.IsNullOrEmpty(category))
		{
			paramList.Add("Category", category);
		}
		if (isFeatured != null)
		{
			paramList.Add("Featured", isFeatured.ToString());
		}
		
		// The cache lifetime is 0 when m_CacheNews is off. When it is on, cacheLifetime -1 selects
		// m_CacheMaxSeconds. For example, with m_CacheMaxSeconds 300, -1 gives 300 and 60 gives
		// 60.
		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("news".ToString(), paramList, null, (m_CacheNews ? (cacheLifetime == -1 ? m_CacheMaxSeconds : cacheLifetime) : 0));
		
		// The callback is attached before the request runs, so DoCallback can invoke it once the
		// reply is in.
		if (callback != null) {
			apiReq.Callback += callback;
		}
		
		// Waiting on the nested coroutine keeps the code below from reading the request before
		// ApiGet has finished with it.
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			apiReq.DoCallback<QuavaVoAPIModels.NewsList>();
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:LoadNewsError: " + err);
		}
	}

	/// <summary>
	/// On success, the server-issued match ID is handed to MetricsAPI for later metrics calls.
	/// </summary>
	public void StartMetricsMatch (ref String gameType, ref short mapID)
	{
		//metrics/dragon/startmatch?gameType={gameType}&mapID={#}
		StartCoroutine(StartMetricsMatchAsync(gameType, mapID));
	}

	IEnumerator StartMetricsMatchAsync(String gameType, short mapID)
	{
		Hashtable parameters = new Hashtable();
		parameters.Add("gameType", gameType);
		parameters.Add("mapID", mapID);
		
		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("metrics/dragon/startmatch".ToString(), parameters, null);
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			// A failure reply and a MatchID of 0 both throw into the catch. MetricsAPI is then
			// left with whatever match ID it already had, and the problem is only logged.
			QuavaVoAPIModels.VorpMatchStartResponse response = (QuavaVoAPIModels.VorpMatchStartResponse) apiReq.Deserialize<QuavaVoAPIModels.VorpMatchStartResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
			
			if (response.MatchID == 0)
			{
				throw new System.Exception("-10004:Metrics MatchID invalid");
			}
			
			ApiLog(LogLevel.NOTIFICATION, "Setting Metrics MatchID: " + response.MatchID);
			MetricsAPI.SetMatchID(response.MatchID);
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:StartMetricsMatchError: " + err);
		}
	}

	/// <summary>
	/// The QueuedRequest is passed through so the coroutine can mark it finished when the save
	/// attempt ends.
	/// </summary>
	public void SaveMetricsMatch (ref QuavaVoAPIModels.SaveMatch match, ref QueuedRequest request)
	{
		//metrics/dragon/savematch?matchID={#}
		StartCoroutine(SaveMetricsMatchAsync(match, request));
	}

	IEnumerator SaveMetricsMatchAsync(QuavaVoAPIModels.SaveMatch match, QueuedRequest request)
	{
		Hashtable parameters = new Hashtable();
		// The match ID goes in the query, and the whole match object is posted as JSON in the
		// "match" field.
		parameters.Add("MatchID", match.MatchID);
		
		Hashtable postData = new Hashtable();
		postData.Add("match", JsonWrapper.Serialize(match));
		
		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("metrics/dragon/savematch".ToString(), parameters, postData);
		// Unlike the start-match request, this one sets MaxTries to 1.
		apiReq.MaxTries = 1;
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.EndApiResponse response = (QuavaVoAPIModels.EndApiResponse) apiReq.Deserialize<QuavaVoAPIModels.EndApiResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
			
			ApiLog(LogLevel.NOTIFICATION, "Metrics Match Saved - Clearing ID");
			// Success resets the match ID to 0, the same value the start-match path rejects as
			// invalid.
			MetricsAPI.SetMatchID(0);
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:SaveMetricsMatchError: " + err);
		}

		// This sits outside the try/catch, so the queued request is marked finished after success
		// and failure alike.
		request.finished = true;
	}

	public void OnPlayerReport (ref QuavaVoAPIModels.PlayerReportData reportData)
	{
		StartCoroutine(PlayerReportAsync(reportData));
	}

	/// <summary>
	/// The local account ID is the only query value, and the report itself is posted.
	/// </summary>
	private IEnumerator PlayerReportAsync(QuavaVoAPIModels.PlayerReportData reportData)
	{
		//metrics/dragon/playerreport?ID={userAccountID}
		//[nullable]ReportedEndAccountID=#
		//[nullable]MatchID=#
		//[nullable]SessionID=#
		//[optional]OfflineMatchToken=#
		//Type=#
		//Message=#
		
		Hashtable getParams = new Hashtable();
		getParams.Add("ID", m_LocalUserID.ToString());
		
		Hashtable postParams = new Hashtable();
		// Nullable fields are posted only when they hold a value, while Type and Message are
		// always posted.
		if (reportData.ReportedEndAccountID != null) postParams.Add("ReportedEndAccountID", reportData.ReportedEndAccountID.ToString());
		if (reportData.MatchID != null) postParams.Add("MatchID", reportData.MatchID.ToString());
		if (reportData.SessionID != null) postParams.Add("SessionID", reportData.SessionID.ToString());
		if (reportData.Subtype != null) postParams.Add("Subtype", reportData.Subtype.ToString());
		
		// The offline match token is attached only once a non-empty one has been stored by the
		// offline match start request.
		if (!String.IsNullOrEmpty(m_LocalUser.m_OfflineMatchToken))
		{
			postParams.Add("OfflineMatchToken", m_LocalUser.m_OfflineMatchToken);
		}
		
		postParams.Add("Type", reportData.Type.ToString());
		postParams.Add("Message", reportData.Message);
		
		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("metrics/dragon/playerreport".ToString(), getParams, postParams);
		apiReq.MaxTries = 1;
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.EndApiResponse response = (QuavaVoAPIModels.EndApiResponse) apiReq.Deserialize<QuavaVoAPIModels.EndApiResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:PlayerReportAsyncError: " + err);
		}
	}

	/// <summary>
	/// m_UseBatching decides whether achievements are counted locally for a later flush or sent one
	/// request at a time.
	/// </summary>
	private void OnRequestOfflineAchievement (ref int OptionID, ref int ListIndex, ref bool FirstTime)
	{
		if (m_UseBatching)
			RequestOfflineAchievementBatched(OptionID, ListIndex, FirstTime);
		else
			StartCoroutine(RequestOfflineAchievementAsync(OptionID, ListIndex, FirstTime));
	}

	/// <summary>
	/// Nothing is sent here; each option ID's count goes up by one. Three requests for option 12
	/// leave the entry 12 → 3 until the batch is flushed.
	/// </summary>
	private void RequestOfflineAchievementBatched (int OptionID, int ListIndex, bool FirstTime)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request offline achievement without local user!");
			return;
		}
		
		if (m_BatchedAchievements == null)
		{
			m_BatchedAchievements = new Dictionary<int, int>();
		}
		if (m_BatchedAchievements.ContainsKey(OptionID))
			m_BatchedAchievements[OptionID]++;
		else
			m_BatchedAchievements.Add(OptionID, 1);
		// The HUD is told at once, before the server has seen the achievement.
		Messenger<int, bool>.BroadcastToAllListeners("DoClientUIAchievement", ref ListIndex, ref FirstTime);
	}
	
	/// <summary>
	/// Sends a single achievement right away. Unlike the batched path, the HUD broadcast only
	/// follows a successful reply.
	/// </summary>
	private IEnumerator RequestOfflineAchievementAsync (int OptionID, int ListIndex, bool FirstTime)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request offline achievement without local user!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("token", m_LocalUser.m_OfflineMatchToken);
		parameters.Add("oAction", 2);
		parameters.Add("optionID", OptionID.ToString());
		
		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1;
		// The request is flagged for encryption only under SENSITIVE_REQUESTS.
		apiReq.Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS);
		
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.OfflineActionResponse response = (QuavaVoAPIModels.OfflineActionResponse) apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
			
			if (m_LocalUser != null && m_LocalUser.m_UserInfo != null)
			{
				// The IGC amount from the reply is added to the local balance, and the returned
				// options are handed to SetUserOptions.
				m_LocalUser.m_UserInfo.IgcBalance += response.Igc;
				SetUserOptions(m_LocalUserID, response.UserOptions);
			}
			
			// Notify HUD
			Messenger<int, bool>.BroadcastToAllListeners("DoClientUIAchievement", ref ListIndex, ref FirstTime);
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:RequestOfflineAchievementError: " + err);
		}
	}
	
	/// <summary>
	/// Does nothing when no batch exists or the batch is empty.
	/// </summary>
	private void SendBatchedOfflineAchievements()
	{
		if (m_BatchedAchievements == null || m_BatchedAchievements.Count == 0)
			return;
		
		StartCoroutine(SendBatchedOfflineAchievementsAsync());
	}
	
	private IEnumerator SendBatchedOfflineAchievementsAsync ()
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot send offline achievement without local user!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("token", m_LocalUser.m_OfflineMatchToken);
		parameters.Add("oAction", 2);
		
		// Combine the dictionary
		String saveData = JsonWrapper.Serialize<Dictionary<int, int>>(m_BatchedAchievements);
		// Clear the original
		m_BatchedAchievements.Clear();
		
		// The batch payload is encrypted with m_SecretKey for any mode but NONE. The request-level
		// Encrypt flag is set only for SENSITIVE_REQUESTS.
		if (m_RequestEncryption != RequestEncryption.NONE)
			saveData = Encrypt(saveData, m_SecretKey);
		
		Hashtable postData = new Hashtable();
		postData.Add ("oBatch", saveData);

		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/offlineaction".ToString(), parameters, postData);
		apiReq.MaxTries = 1;
		apiReq.Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS);
		
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.OfflineActionResponse response = (QuavaVoAPIModels.OfflineActionResponse) apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
			
			if (m_LocalUser != null && m_LocalUser.m_UserInfo != null)
			{
				m_LocalUser.m_UserInfo.IgcBalance += response.Igc;
				SetUserOptions(m_LocalUserID, response.UserOptions);
			}
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:SendBatchedOfflineAchievementsAsync: " + err);
		}
	}

	private void OnRequestOfflineMatchStart ()
	{
		StartCoroutine(RequestOfflineMatchStartAsync());
	}
	
	/// <summary>
	/// Asks the server for an offline match token, which later offline requests send as "token".
	/// </summary>
	private IEnumerator RequestOfflineMatchStartAsync ()
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request offline match start without local user!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", 0);
		
		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/offlineaction".ToString(), parameters, null);
		
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.OfflineActionResponse response = (QuavaVoAPIModels.OfflineActionResponse) apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
			
			// Any earlier token is replaced by the new one.
			m_LocalUser.m_OfflineMatchToken = response.MatchToken;
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:RequestOfflineMatchStartError: " + err);
		}
	}

	private void OnRequestOfflineMatchFinish (ref bool WonMatch, ref int Score, ref int RewardResponse, ref float ElapsedTime, ref int ShipOptionID, ref int WeaponOptionID)
	{
		StartCoroutine(RequestOfflineMatchFinishAsync(WonMatch, Score, RewardResponse, ElapsedTime, ShipOptionID, WeaponOptionID));
	}
	
	private IEnumerator RequestOfflineMatchFinishAsync (bool WonMatch, int Score, int RewardResponse, float ElapsedTime, int ShipOptionID, int WeaponOptionID)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request offline match finish without local user!");
			yield break;
		}
		
		// Send any pending achievements
		if (m_BatchedAchievements != null && m_BatchedAchievements.Count > 0)
		{
			// Waiting here makes the pending batch go out before the finish request. A failed
			// batch is only logged inside that coroutine, and the finish request is still sent.
			yield return StartCoroutine(SendBatchedOfflineAchievementsAsync());
		}
		
		Hashtable parameters = new Hashtable();
		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("token", m_LocalUser.m_OfflineMatchToken);
		parameters.Add("oAction", 1);
		parameters.Add("won", WonMatch);
		parameters.Add("score", Score);
		parameters.Add("mark", RewardResponse);
		parameters.Add("elapsed", ElapsedTime);
		parameters.Add("ShipOptionID", ShipOptionID);
		parameters.Add("WeaponOptionID", WeaponOptionID);

		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1;
		
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.OfflineActionResponse response = (QuavaVoAPIModels.OfflineActionResponse) apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
			
			bool forceWebLoad = true;
			// Success broadcasts a refresh request with forceWebLoad set to true.
			Messenger<bool>.BroadcastToAllListeners("EndAPI:Refresh", ref forceWebLoad);
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:RequestOfflineMatchFinishError: " + err);
		}
	}

	private void OnRequestOnlineMatchFinish (ref long MatchID, ref int RewardResponse)
	{
		StartCoroutine(RequestOnlineMatchFinishAsync(MatchID, RewardResponse));
	}
	
	/// <summary>
	/// Reports an online match result by match ID; no offline token is sent.
	/// </summary>
	private IEnumerator RequestOnlineMatchFinishAsync (long MatchID, int RewardResponse)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request online match finish without local user!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();
		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", 3);
		parameters.Add("matchID", MatchID);
		parameters.Add("mark", RewardResponse);

		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1;
		
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.OfflineActionResponse response = (QuavaVoAPIModels.OfflineActionResponse) apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
			
			// On success, the local account is refreshed and listeners get the IGC and XP from the
			// reply. On failure, a separate error event carries the same match ID and reward
			// value, so listeners hear back either way.
			OnRefreshLocalAccount();
			
			Messenger<long, int, double, int>.BroadcastToAllListeners("EndAPI:OnlineMatchFinished", ref MatchID, ref RewardResponse, ref response.Igc, ref response.XP);
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:RequestOnlineMatchFinishError: " + err);
			
			Messenger<long, int>.BroadcastToAllListeners("EndAPI:OnlineMatchFinishError", ref MatchID, ref RewardResponse);
		}
	}
	
	private void OnRequestHonorPlayer (ref long TargetAccountID, ref long MatchID, ref int HonorOptionID)
	{
		StartCoroutine(RequestHonorPlayerAsync(TargetAccountID, MatchID, HonorOptionID));
	}
	
	/// <summary>
	/// The reply is checked, but no local state changes whatever the outcome.
	/// </summary>
	private IEnumerator RequestHonorPlayerAsync (long TargetAccountID, long MatchID, int HonorOptionID)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request honor player without local user!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();
		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", 4);
		parameters.Add("matchID", MatchID);
		parameters.Add("optionID", HonorOptionID);
		parameters.Add("targetAccountID", TargetAccountID);

		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1;
		
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.OfflineActionResponse response = (QuavaVoAPIModels.OfflineActionResponse) apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:RequestHonorPlayerError: " + err);
		}
	}
	
	private void OnRequestDailyGame ()
	{
		StartCoroutine(RequestDailyGameAsync());
	}
	
	private void OnRequestNewDailyGame (ref int optionID)
	{
		StartCoroutine(RequestDailyGameAsync(optionID));
	}
	
	/// <summary>
	/// The default of -1 leaves optionID out of the request; only a positive ID is sent.
	/// </summary>
	private IEnumerator RequestDailyGameAsync (int optionID = -1)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request daily game without local user!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();
		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", 5);
		if (optionID > 0)
			parameters.Add("optionID", optionID.ToString());

		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1;
		apiReq.Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS);
		
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.OfflineActionResponse response = (QuavaVoAPIModels.OfflineActionResponse) apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
			
			// With an option ID, the reply is handled as a purchase. Without one, the daily fields
			// are set from the reply: DailyConsecutive takes the MatchToken's length (a
			// 4-character token gives 4), and the XP value is added to PcBalance.
			if (optionID > 0)
			{
				ProcessPurchaseResponse(m_LocalUserID, -1, QuavaVoAPI.CurrencyType.NONE, response);
			}
			else
			{
				m_LocalUser.m_UserInfo.LastDailyPlay = DateTime.UtcNow;
				m_LocalUser.m_UserInfo.DailyConsecutive = (short)response.MatchToken.Length;
				m_LocalUser.m_UserInfo.IgcBalance += response.Igc;
				m_LocalUser.m_UserInfo.PcBalance += response.XP;
			}
			
			// Both success broadcasts follow either branch, and any failure sends DailyGameFailure
			// instead.
			Messenger.BroadcastToAllListeners("EndAPI:UserInfoRefreshed");
			Messenger<String>.BroadcastToAllListeners("EndApi:DailyGameSuccess", ref response.MatchToken);
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:RequestDailyGameError: " + err);
			
			Messenger.BroadcastToAllListeners("EndApi:DailyGameFailure");
		}
	}
	
	private void OnRequestCombineTech(ref int[] techToCombine)
	{
		StartCoroutine(RequestCombineTech(techToCombine));
	}
	
	private IEnumerator RequestCombineTech(int[] techToCombine)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request combine tech without local user!");
			yield break;
		}
		
		// Exactly three IDs are required. An array of two logs a warning and ends without a
		// request.
		if (techToCombine.Length != 3)
		{
			ApiLog(LogLevel.WARNING, "Tech Combine requires exactly 3!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();
		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", 6);
		parameters.Add("TechID0", techToCombine[0]);
		parameters.Add("TechID1", techToCombine[1]);
		parameters.Add("TechID2", techToCombine[2]);

		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1;
		
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.OfflineActionResponse response = (QuavaVoAPIModels.OfflineActionResponse) apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
			
			// The account is refreshed with only the Appointments and Options flags set on top of
			// a constructor given false, false.
			QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
			flags.Appointments = true;
			flags.Options = true;
			Refresh(flags);
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:RequestCombineTechError: " + err);
		}
	}
	
	private void OnRequestFinishTechCombine(ref long userAppointmentID)
	{
		StartCoroutine(RequestFinishTechCombine(userAppointmentID));
	}
	
	private IEnumerator RequestFinishTechCombine(long userAppointmentID)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request combine tech without local user!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();
		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", 7);
		// The appointment ID is sent under the "TargetAccountID" parameter name. No MaxTries value
		// is set on this request.
		parameters.Add("TargetAccountID", userAppointmentID);

		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/offlineaction".ToString(), parameters, null);
		
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.OfflineActionResponse response = (QuavaVoAPIModels.OfflineActionResponse) apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
			
			QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
			flags.Appointments = true;
			flags.Options = true;
			Refresh(flags);
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:RequestCombineTechError: " + err);
		}
	}
	
	private void OnRequestCollectForgeElement(ref int optionID)
	{
		StartCoroutine(RequestCollectForgeElement(optionID));
	}
	
	/// <summary>
	/// Sends the stored offline match token with the option ID; the reply is only checked and
	/// logged.
	/// </summary>
	private IEnumerator RequestCollectForgeElement(int optionID)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request collect forge element without local user!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();
		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("token", m_LocalUser.m_OfflineMatchToken);
		parameters.Add("oAction", 8);
		parameters.Add("optionID", optionID);

		QuavaVoAPIModels.EndApiRequest apiReq = new QuavaVoAPIModels.EndApiRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1;
		
		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			QuavaVoAPIModels.OfflineActionResponse response = (QuavaVoAPIModels.OfflineActionResponse) apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();

			if (!response.success)
			{
				throw new System.Exception(response.error + ":" + response.error_description);
			}
		}
		catch (System.Exception ex)
		{
			string err = ex.Message;
			
			ApiLog(LogLevel.WARNING, "EndAPI:RequestCollectForgeElementError: " + err);
		}
	}
	
	/// <summary>
	/// Copies the ref arguments into a RequestStageComplete coroutine.
	/// </summary>
	private void OnRequestStageComplete (ref int act, ref int stage, ref int difficulty, ref int challenge, ref int ShipOptionID, ref int WeaponOptionID)
	{
		StartCoroutine(RequestStageComplete(act, stage, difficulty, challenge, ShipOptionID, WeaponOptionID));
	}
}
