/*
 * Sends adventure events (stage complete, continue and chest) and reward checks to the server,
 * each as a coroutine that waits on ApiGet. Each request needs a local user, reads a typed
 * response and, on success, refreshes parts of the account. Server errors and exceptions during
 * response handling are only logged as warnings. Stage completion also writes the returned
 * progress data into the user option tree. ReconcileAdventureRewards reads that progress to decide
 * which stage and act reward checks to start, and those checks merge the returned user options and
 * broadcast positive count changes as "ShowItemsUnlocked".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;
using QuavaVo.Localization;
using UnityEngine;

public partial class QuavaVoAPI : MonoBehaviour
{
	/// <summary>
	/// Reports a finished stage together with the offline match token and the chosen ship and
	/// weapon options, then stores the server's updated stage data on the stage's user option.
	/// </summary>
	private IEnumerator RequestStageComplete(int act, int stage, int difficulty, int challenge, int ShipOptionID, int WeaponOptionID)
	{
		if (m_LocalUser != null)
		{
			Hashtable parameters = new Hashtable();
			parameters.Add("ID", m_LocalUserID.ToString());
			parameters.Add("token", m_LocalUser.m_OfflineMatchToken);

			parameters.Add("act", act);
			parameters.Add("stage", stage);
			parameters.Add("difficulty", difficulty);
			parameters.Add("challenge", challenge);
			parameters.Add("ShipOptionID", ShipOptionID);
			parameters.Add("WeaponOptionID", WeaponOptionID);

			string requestPath = "adventure/stagecomplete";
			EndApiRequest apiReq = new EndApiRequest(requestPath, parameters, null);
			// The request is encrypted only when m_RequestEncryption is SENSITIVE_REQUESTS, and it
			// is sent in the clear otherwise.
			apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
			yield return StartCoroutine(ApiGet(apiReq));
			// The wait on ApiGet sits outside the try because C# does not allow yield return
			// inside a try that has a catch clause, so only the handling of the response is
			// guarded.
			try
			{
				StageCompleteResponse response = apiReq.Deserialize<StageCompleteResponse>();

				if (response.success)
				{
					// UpdatedData is stored as the raw Data string, which
					// ReconcileAdventureRewards later deserializes as StageProgress.
					if (!string.IsNullOrEmpty(response.UpdatedData))
					{
						Option sOption = QuavaVoAPIUtilities.GetStageOption(act, stage);
						if (sOption != null)
						{
							Option parentOption = sOption.Parent;
							// If the stage has no user values yet, a new UserOption is created
							// under the parent's UserValues, but only when the parent already has
							// user values.
							UserOption userOption = sOption.GetSiblingValues(sOption.OptionID);
							if (parentOption != null && parentOption.UserValues != null && userOption == null)
							{
								// The Children dictionary is created on first use so that the
								// TryGetValue below can run.
								if (parentOption.UserValues.Children == null)
									parentOption.UserValues.Children = new Dictionary<int,UserOption>();

								// The parent's children are checked once more before a new entry
								// is created, and the new entry is linked to the parent through
								// BindUserOptionToParent.
								if (!parentOption.UserValues.Children.TryGetValue(sOption.OptionID,out userOption))
								{
									userOption = new UserOption();
									userOption.OptionID = sOption.OptionID;
									userOption.ParentOptionID = sOption.ParentOptionID;
									BindUserOptionToParent(userOption, parentOption.UserValues);
								}
							}

							// This stays null when the parent option or its UserValues is missing,
							// and in that case the returned data is dropped.
							if (userOption != null)
							{
								userOption.Data = response.UpdatedData;
							}
						}
					}
				}
				// The broadcast runs before the success check, so listeners also receive failed
				// responses and must check success themselves.
				Messenger<StageCompleteResponse>.BroadcastToAllListeners("StageCompleteResponse",ref response);

				// Throwing sends the failure to the catch block, which skips the log line and the
				// account refresh below.
				if (!response.success)
					throw (new Exception(response.error + ":" + response.error_description));

				ApiLog(LogLevel.NOTIFICATION, "EndAPI:RequestStageComplete Success!: " + response.XpReward +", "+ response.IgcReward);

				// Starts from LoadAccountFlags(false, false) and turns on only Options and
				// Appointments, so just those parts are refreshed.
				LoadAccountFlags flags = new LoadAccountFlags(false, false);
				flags.Options = true;
				flags.Appointments = true;
				Refresh(flags);
			}
			catch (Exception ex)
			{
				string err = ex.Message;
				ApiLog(LogLevel.WARNING, "EndAPI:RequestStageCompleteError: " + err);
			}
		} else {
			ApiLog(LogLevel.ERROR, "Cannot request stage complete without local user!");
		}
	}

	/// <summary>
	/// The ref arguments are copied into the coroutine, so later changes made by the caller do not
	/// reach the request.
	/// </summary>
	void OnRequestStageContinue(ref int act, ref int stage, ref int difficulty, ref int challenge)
	{
		StartCoroutine(RequestStageContinue(act,stage,difficulty,challenge));
	}

	/// <summary>
	/// Asks the server to continue a stage. Unlike the completion and chest requests, it sends no
	/// offline match token.
	/// </summary>
	private IEnumerator RequestStageContinue(int act, int stage, int difficulty, int challenge)
	{
		if (m_LocalUser != null)
		{
			Hashtable parameters = new Hashtable();
			parameters.Add("ID", m_LocalUserID.ToString());
			parameters.Add("act", act);
			parameters.Add("stage", stage);
			parameters.Add("difficulty", difficulty);
			parameters.Add("challenge", challenge);

			string requestPath = "adventure/stagecontinue";
			EndApiRequest apiReq = new EndApiRequest(requestPath, parameters, null);
			// Limits the request to a single attempt.
			apiReq.MaxTries = 1;
			yield return StartCoroutine(ApiGet(apiReq));
			try
			{
				StageContinueResponse response = apiReq.Deserialize<StageContinueResponse>();

				Messenger<StageContinueResponse>.BroadcastToAllListeners("StageContinueResponse",ref response);

				if (!response.success)
					throw (new Exception(response.error + ":" + response.error_description));

				ApiLog(LogLevel.NOTIFICATION, "EndAPI:RequestStageContinue Success!");

				LoadAccountFlags flags = new LoadAccountFlags(false, false);
				// The flags have no sections turned on here, unlike the completion path.
				Refresh(flags);
			}
			catch (Exception ex)
			{
				string err = ex.Message;
				ApiLog(LogLevel.WARNING, "EndAPI:RequestStageContinueError: " + err);
			}
		} else {
			ApiLog(LogLevel.ERROR, "Cannot request stage complete without local user!");
		}
	}

	void OnRequestStageChest(ref int act, ref int stage, ref int difficulty, ref int challenge)
	{
		StartCoroutine(RequestStageChest(act,stage,difficulty,challenge));
	}

	/// <summary>
	/// Claims a stage chest with the offline match token, broadcasts the response, and refreshes
	/// only Options on success.
	/// </summary>
	private IEnumerator RequestStageChest(int act, int stage, int difficulty, int challenge)
	{
		if (m_LocalUser != null)
		{
			Hashtable parameters = new Hashtable();
			parameters.Add("ID", m_LocalUserID.ToString());
			parameters.Add("token", m_LocalUser.m_OfflineMatchToken);

			parameters.Add("act", act);
			parameters.Add("stage", stage);
			parameters.Add("difficulty", difficulty);
			parameters.Add("challenge", challenge);

			string requestPath = "adventure/stagechest";
			EndApiRequest apiReq = new EndApiRequest(requestPath, parameters, null);
			yield return StartCoroutine(ApiGet(apiReq));
			try
			{
				StageChestResponse response = apiReq.Deserialize<StageChestResponse>();

				Messenger<StageChestResponse>.BroadcastToAllListeners("StageChestResponse",ref response);

				if (!response.success)
					throw (new Exception(response.error + ":" + response.error_description));

				ApiLog(LogLevel.NOTIFICATION, "EndAPI:RequestStageChest Success!");

				LoadAccountFlags flags = new LoadAccountFlags(false, false);
				flags.Options = true;
				Refresh(flags);
			}
			catch (Exception ex)
			{
				string err = ex.Message;
				ApiLog(LogLevel.WARNING, "EndAPI:RequestStageChestError: " + err);
			}
		} else {
			ApiLog(LogLevel.ERROR, "Cannot request stage complete without local user!");
		}
	}

	/// <summary> Requests reward checks for stages and acts whose earned rewards are not unlocked yet. </summary>
	private void ReconcileAdventureRewards(UserInfo info)
	{
		// The scan runs only when the "CheckAdventureRewards" preference exists and is positive.
		if (!PlayerPrefs.HasKey("CheckAdventureRewards") || PlayerPrefs.GetInt("CheckAdventureRewards") <= 0)
			return;

		PlayerPrefs.SetInt("CheckAdventureRewards", 1);

		string sQuery = "stage";
		Dictionary<int, Option> stageOptions = null;
		// The stage options are fetched by broadcasting "EndAPI:GetOptionsByType". A listener
		// fills stageOptions by ref, and it stays null if no listener answers.
		Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref sQuery, ref stageOptions);
		if(stageOptions != null && stageOptions.Count > 0)
		{
			foreach(Option option in stageOptions.Values)
			{
				if(option.HasExtra("reward"))
				{
					// int.Parse throws on a non-numeric "reward" extra, and nothing in this method
					// catches it.
					int rewardOptionID = int.Parse(option.GetExtra("reward"));
					Option rewardOption;
					if(QuavaVoAPIUtilities.GetOption(rewardOptionID, out rewardOption, Locale.xx))
					{
						// A reward counts as not unlocked when it has no user values or when
						// Unlocked is false.
						if(rewardOption.UserValues == null || !rewardOption.UserValues.Unlocked)
						{
							UserOption userValues = option.GetSiblingValues(option.OptionID);
							if(userValues != null && !string.IsNullOrEmpty(userValues.Data))
							{
								StageProgress stageProgress = userValues.DeserializeData<StageProgress>();
								// A stage reward check is started only when the stage has saved
								// progress with a TotalCount above zero.
								if(stageProgress != null && stageProgress.TotalCount() > 0)
									StartCoroutine(RequestStageRewardCheck(option.OptionID));
							}
						}
					}
				}
			}
		}

		sQuery = "act";
		Dictionary<int, Option> actOptions = null;
		Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("EndAPI:GetOptionsByType", ref sQuery, ref actOptions);
		if (actOptions != null && actOptions.Count > 0)
		{
			foreach (Option option in actOptions.Values)
			{
				if (option.Children == null)
					continue;
				// Adds up the TotalCount of every child of type "stage" under this act.
				int stageRewardCount = 0;
				foreach (Option stageOption in option.Children.Values)
				{
					if (stageOption.Type != "stage")
						continue;
					UserOption userValues = stageOption.GetSiblingValues(stageOption.OptionID);
					if (userValues != null && !string.IsNullOrEmpty(userValues.Data))
					{
						StageProgress stageProgress = userValues.DeserializeData<StageProgress>();
						if (stageProgress != null && stageProgress.TotalCount() > 0)
						{
							stageRewardCount += stageProgress.TotalCount();
						}
					}
				}

				// Checks the extras r1 to rN, where N is the summed count. For example, stages
				// with totals 2 and 1 give N = 3, so r1, r2 and r3 are read. Each locked reward
				// found starts its own RequestActRewardCheck for the act.
				for (int i=1; i<stageRewardCount+1; ++i)
				{
					string rewardKey = "r" + i.ToString();
					string rewardValue = option.GetExtra(rewardKey);
					// A missing rN extra is skipped.
					if(rewardValue != null)
					{
						int rewardOptionID = int.Parse(rewardValue);
						Option rewardOption;
						if (QuavaVoAPIUtilities.GetOption(rewardOptionID, out rewardOption, Locale.xx))
						{
							if (rewardOption.UserValues == null || !rewardOption.UserValues.Unlocked)
							{
								StartCoroutine(RequestActRewardCheck(option.OptionID));
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Asks the server to grant any earned rewards for one stage option, tried once only, and
	/// announces newly gained items.
	/// </summary>
	private IEnumerator RequestStageRewardCheck(int stageOption)
	{
		if (m_LocalUser != null)
		{
			Hashtable parameters = new Hashtable();
			parameters.Add("ID", m_LocalUserID.ToString());
			parameters.Add("option", stageOption);

			string requestPath = "adventure/stagerewardcheck";
			EndApiRequest apiReq = new EndApiRequest(requestPath, parameters, null);
			apiReq.MaxTries = 1;
			yield return StartCoroutine(ApiGet(apiReq));
			try
			{
				UserOptionsResponse response = apiReq.Deserialize<UserOptionsResponse>();
				if (!response.success)
					throw (new Exception(response.error + ":" + response.error_description));

				ApiLog(LogLevel.NOTIFICATION, "EndAPI:RequestStageRewardCheck Success!");

				if(response.success)
				{
					// SetUserOptions merges the returned options into the local user and returns
					// the per-option updates, each carrying a CountDelta.
					UserOptionUpdateList updateList = SetUserOptions(m_LocalUserID, response.UserOptions);
					if(updateList != null)
					{
						Dictionary<string,int> unlocks = new Dictionary<string, int>();
						for(int i=0; i<updateList.Updates.Count; ++i)
						{
							UserOptionUpdate updateItem = updateList.Updates[i];

							// Builds the key as "OptionID#ParentOptionID", using "#0" when there
							// is no parent. For example, option 12 under parent 5 gives "12#5".
							string optionIDString = updateItem.UserOption.OptionID.ToString();
							optionIDString += "#" + (updateItem.UserOption.Parent != null ? updateItem.UserOption.ParentOptionID.ToString() : "0");
							int unlockCount = updateItem.CountDelta;
							// Only increases are reported. A repeated key would make
							// Dictionary.Add throw, and the catch would then skip the broadcast.
							if(unlockCount > 0)
								unlocks.Add(optionIDString, unlockCount);
						}

						Messenger<Dictionary<string,int>>.BroadcastToAllListeners("ShowItemsUnlocked",ref unlocks);
					}
				}
			}
			catch (Exception ex)
			{
				string err = ex.Message;
				ApiLog(LogLevel.WARNING, "EndAPI:RequestStageRewardCheckError: " + err);
			}
		} else {
			ApiLog(LogLevel.ERROR, "Cannot request stage complete without local user!");
		}
	}

	/// <summary>
	/// Act-level version of the stage reward check. It sends actOptionID and reports the positive
	/// count changes in the same way.
	/// </summary>
	private IEnumerator RequestActRewardCheck(int actOptionID)
	{
		if (m_LocalUser != null)
		{
			Hashtable parameters = new Hashtable();
			parameters.Add("ID", m_LocalUserID.ToString());
			parameters.Add("actOptionID", actOptionID);

			string requestPath = "adventure/actrewardcheck";
			EndApiRequest apiReq = new EndApiRequest(requestPath, parameters, null);
			apiReq.MaxTries = 1;
			yield return StartCoroutine(ApiGet(apiReq));
			try
			{
				UserOptionsResponse response = apiReq.Deserialize<UserOptionsResponse>();
				if (!response.success)
					throw (new Exception(response.error + ":" + response.error_description));

				ApiLog(LogLevel.NOTIFICATION, "EndAPI:RequestActRewardCheck Success!");

				if(response.success)
				{
					UserOptionUpdateList updateList = SetUserOptions(m_LocalUserID, response.UserOptions);
					if(updateList != null)
					{
						Dictionary<string,int> unlocks = new Dictionary<string, int>();
						for(int i=0; i<updateList.Updates.Count; ++i)
						{
							UserOptionUpdate updateItem = updateList.Updates[i];

							string optionIDString = updateItem.UserOption.OptionID.ToString();
							optionIDString += "#" + (updateItem.UserOption.Parent != null ? updateItem.UserOption.ParentOptionID.ToString() : "0");
							int unlockCount = updateItem.CountDelta;
							if(unlockCount > 0)
								unlocks.Add(optionIDString, unlockCount);
						}

						Messenger<Dictionary<string,int>>.BroadcastToAllListeners("ShowItemsUnlocked",ref unlocks);
					}
				}
			}
			catch (Exception ex)
			{
				string err = ex.Message;
				ApiLog(LogLevel.WARNING, "EndAPI:RequestActRewardCheckError: " + err);
			}
		} else {
			ApiLog(LogLevel.ERROR, "Cannot request stage complete without local user!");
		}
	}
}
