/*
 * Carries out forge actions that change a user's option counts on the server. ForgeOption and
 * ForgeCombineOption first apply the delta locally and mark the option completed and unlocked,
 * then send the request. On success, ForgeOption takes the server's count, while
 * ForgeCombineOption broadcasts "ReloadUserOptions". Smelting changes nothing locally; it merges
 * the options returned by the server, announces positive count changes and reloads the account.
 * The catch blocks only log, so a delta applied locally stays in place when the request fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;
using QuavaVo.Localization;
using UnityEngine;

public partial class QuavaVoAPI : MonoBehaviour
{
	/// <summary> Contacts the server to change the count of a user option by the given delta. </summary>
	void OnForgeOption(ref long endAccountID, ref int optionID, ref int delta, ref string extra)
	{
		StartCoroutine(ForgeOptionAsync(endAccountID, optionID, delta, extra));
	}

	private IEnumerator ForgeOptionAsync(long endAccountID, int optionID, int delta, string extra)
	{
		// For an unknown account the coroutine ends before any request is sent.
		UserInfo info = GetUserInfo(endAccountID);
		if(info == null)
			yield break;

		UserOption uOption;
		if(!info.m_UserOptions.TryGetValue(optionID, out uOption))
		{
			uOption = new UserOption();
			uOption.OptionID = optionID;
			info.m_UserOptions.Add(optionID, uOption);
		}

		// The option is marked completed and unlocked before the server confirms the change.
		uOption.Progress = UserOption.s_ProgressCompleted;
		uOption.Unlocked = true;
		// For example, a count of 3 with a delta of -1 shows 2 right away. A successful response
		// then replaces it with NewCount.
		uOption.Count += delta;

		Hashtable parameters = new Hashtable();
		parameters.Add("ID", endAccountID.ToString());
		parameters.Add("optionID", optionID.ToString());
		parameters.Add("delta", delta.ToString());
		Hashtable postData = null;
		// Extra is posted only when it is non-empty, and otherwise postData stays null.
		if(!string.IsNullOrEmpty(extra))
		{
			postData = new Hashtable();
			postData.Add("extra",extra);
		}

		string requestPath = "forge/forgeoption";
		EndApiRequest apiReq = new EndApiRequest(requestPath, parameters, postData);
		apiReq.MaxTries = 1;
		apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;

		yield return StartCoroutine(ApiGet(apiReq));
		try
		{
			ForgeOptionResponse response = apiReq.Deserialize<ForgeOptionResponse>();
			if (!response.success)
				throw (new Exception(response.error + ":" + response.error_description));

			// The server's NewCount overwrites the count adjusted locally.
			uOption.Count = response.NewCount;

			// After a positive delta on an option that has a "bundle" extra, the account's options
			// are reloaded through LoadAccount.
			if(delta > 0)
			{
				Option option = null;
				// OnGetOption fills the option by ref and leaves it null if the option is not
				// found.
				OnGetOption(ref optionID, ref option);
				if(option != null && option.HasExtra("bundle"))
				{
					LoadAccountFlags flags = new LoadAccountFlags(false, false);
					flags.Options = true;
					LoadAccount(endAccountID, flags);
				}
			}
		}
		catch (Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "EndAPI:ForgeOptionAsyncError: " + err);
		}
	}

	/// <summary> Contacts the server to consolidate the amount of another option in exchange for an increment of an option. </summary>
	void OnForgeCombineOption(ref long endAccountID, ref int optionID, ref int delta)
	{
		StartCoroutine(ForgeCombineOptionAsync(endAccountID, optionID, delta));
	}
	
	private IEnumerator ForgeCombineOptionAsync(long endAccountID, int optionID, int delta)
	{
		UserInfo info = GetUserInfo(endAccountID);
		if(info == null)
			yield break;

		UserOption uOption;
		if(!info.m_UserOptions.TryGetValue(optionID, out uOption))
		{
			uOption = new UserOption();
			uOption.OptionID = optionID;
			info.m_UserOptions.Add(optionID, uOption);
		}

		uOption.Progress = UserOption.s_ProgressCompleted;
		uOption.Unlocked = true;
		uOption.Count += delta;

		Hashtable parameters = new Hashtable();
		parameters.Add("ID", endAccountID.ToString());
		parameters.Add("optionID", optionID.ToString());
		parameters.Add("delta", delta.ToString());

		// Sent with delta as a parameter and no post data.
		string requestPath = "forge/forgecombinedeductoption";
		EndApiRequest apiReq = new EndApiRequest(requestPath, parameters);
		apiReq.MaxTries = 1;
		apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;

		yield return StartCoroutine(ApiGet(apiReq));
		try
		{
			CombineTierResponse response = apiReq.Deserialize<CombineTierResponse>();
			if (!response.success)
				throw (new Exception(response.error + ":" + response.error_description));

			// The local count is not corrected from the response. Listeners of "ReloadUserOptions"
			// are asked to reload instead.
			Messenger<long>.BroadcastToAllListeners("ReloadUserOptions",ref endAccountID);
		}
		catch (Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "EndAPI:ForgeCombineOptionAsyncError: " + err);
		}
	}

	/// <summary> Tells the server to smelt the option for this user. </summary>
	void OnForgeSmeltOption (ref long endAccountID, ref int optionID)
	{
		StartCoroutine(OnForgeSmeltOptionAsync(endAccountID, optionID));
	}

	/// <summary>
	/// Asks the server to smelt one option, tried once only, then applies the returned options and
	/// reloads the account.
	/// </summary>
	private IEnumerator OnForgeSmeltOptionAsync(long endAccountID, int optionID)
	{
		UserInfo info = GetUserInfo(endAccountID);
		if(info == null)
			yield break;
		
		Hashtable parameters = new Hashtable();
		parameters.Add("ID", endAccountID.ToString());
		parameters.Add("optionIDToSmelt", optionID.ToString());

		string requestPath = "forge/smeltoption";
		EndApiRequest apiReq = new EndApiRequest(requestPath, parameters);
		apiReq.MaxTries = 1;
		apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{
			CombineTierResponse response = apiReq.Deserialize<CombineTierResponse>();
			if (!response.success)
				throw (new Exception(response.error + ":" + response.error_description));

			UserOptionUpdateList updateList = SetUserOptions(endAccountID, response.UserOptions);
			if(updateList != null)
			{
				Dictionary<string,int> unlocks = new Dictionary<string, int>();
				for(int i=0; i<updateList.Updates.Count; ++i)
				{
					UserOptionUpdate updateItem = updateList.Updates[i];

					// The unlock key is the bare OptionID here, without the parent suffix that the
					// adventure reward checks add.
					string optionIDString = updateItem.UserOption.OptionID.ToString();
					int unlockCount = updateItem.CountDelta;
					if(unlockCount > 0)
						unlocks.Add(optionIDString, unlockCount);
				}
				
				Messenger<Dictionary<string,int>>.BroadcastToAllListeners("ShowItemsUnlocked",ref unlocks);
			}

			// Reloads the account with both constructor flags false and no extra sections turned
			// on.
			LoadAccountFlags flags = new LoadAccountFlags(false, false);
			LoadAccount(endAccountID, flags);
		}
		catch (Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "EndAPI:SmeltOptionAsyncError: " + err);
		}
	}
}
