/*
 * Keeps a loadout string for each forge option in the user's m_UserForgeLoadouts and syncs it with
 * the server. An update is written locally first, then posted, and the earlier value is put back
 * if the request or its response fails. A local-only variant changes the stored value without any
 * request. Fetching a loadout passes the server response to a caller-supplied callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuavaVoAPIModels;
using QuavaVo.Localization;
using UnityEngine;

public partial class QuavaVoAPI : MonoBehaviour
{
	void OnUpdateForgeLoadout(ref long endAccountID, ref int optionID, ref string loadout)
	{
		StartCoroutine(RequestUpdateForgeLoadout(endAccountID, optionID, loadout));
	}

	/// <summary>
	/// A negative account ID means the local user. A missing entry is created with an empty
	/// loadout. The previous loadout is returned so that the caller can roll back. If the user is
	/// unknown, uLoadout stays null and originalLoadout stays empty.
	/// </summary>
	private void UpdateUserForgeLoadoutLocally(long endAccountID, int optionID, string loadout, out UserForgeLoadout uLoadout, out string originalLoadout)
	{
		if (endAccountID < 0)
			endAccountID = m_LocalUserID;

		originalLoadout = String.Empty;
		uLoadout = null;

		UserInfo info = GetUserInfo(endAccountID);
		if(info != null)
		{
			if(info.m_UserForgeLoadouts == null)
			{
				info.m_UserForgeLoadouts = new Dictionary<int, UserForgeLoadout>();
			}

			if(!info.m_UserForgeLoadouts.TryGetValue(optionID, out uLoadout))
			{
				uLoadout = new UserForgeLoadout();
				uLoadout.OptionID = optionID;
				uLoadout.Loadout = string.Empty;
				info.m_UserForgeLoadouts.Add(optionID, uLoadout);
			}

			originalLoadout = uLoadout.Loadout;
			uLoadout.Loadout = loadout;
		}
	}

	private IEnumerator RequestUpdateForgeLoadout(long endAccountID, int optionID, string loadout)
	{
		// The ID is normalized here as well, so that the ID sent to the server is the local user's
		// ID.
		if (endAccountID < 0)
			endAccountID = m_LocalUserID;

		UserForgeLoadout uLoadout;
		string originalLoadout;
		UpdateUserForgeLoadoutLocally(endAccountID, optionID, loadout, out uLoadout, out originalLoadout);

		Hashtable parameters = new Hashtable();
		parameters.Add("ID", endAccountID.ToString());
		parameters.Add("OptionID", optionID);
		// The loadout travels as post data, while the account ID and the option ID are sent as
		// parameters.
		Hashtable postData = new Hashtable();
		postData.Add("Loadout", loadout);

		string requestPath = "forge/updateforgeloadout";
		EndApiRequest apiReq = new EndApiRequest(requestPath, parameters, postData);
		apiReq.MaxTries = 1;
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{
			EndApiResponse response = apiReq.Deserialize<EndApiResponse>();
			if (!response.success)
				throw (new Exception(response.error + ":" + response.error_description));
		}
		catch (Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "EndAPI:RequestUpdateForgeLoadoutError: " + err);
			// The rollback happens only when a local entry existed. A successful response leaves
			// the new value in place.
			if(uLoadout != null)
				uLoadout.Loadout = originalLoadout;
		}
	}

	void OnUpdateForgeLoadoutLocal(ref long endAccountID, ref int optionID, ref string loadout)
	{
		string originalLoadout;
		UserForgeLoadout uLoadout;
		UpdateUserForgeLoadoutLocally(endAccountID, optionID, loadout, out uLoadout, out originalLoadout);
	}

	void OnGetForgeLoadout(ref long endAccountID, ref int optionID, ref ResponseDelegate callback)
	{
		StartCoroutine(GetForgeLoadoutAsync(endAccountID, optionID, callback));
	}

	private IEnumerator GetForgeLoadoutAsync(long endAccountID, int optionID, ResponseDelegate callback)
	{
		// Here zero is also mapped to the local user, whereas the update path maps only negative
		// IDs.
		if(endAccountID <= 0)
		{
			endAccountID = m_LocalUserID;
		}

		Hashtable parameters = new Hashtable();
		parameters.Add("ID", endAccountID.ToString());
		parameters.Add("optionID", optionID.ToString());

		string requestPath = "forge/getforgeloadout";
		EndApiRequest apiReq = new EndApiRequest(requestPath, parameters, null);
		apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;

		// The response is passed to the callback through DoCallback as a GetForgeLoadoutResponse,
		// and exceptions raised there are logged.
		if(callback != null)
			apiReq.Callback += callback;

		yield return StartCoroutine(ApiGet(apiReq));

		try
		{
			apiReq.DoCallback<GetForgeLoadoutResponse>();
		}
		catch (Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "EndAPI:GetForgeLoadoutAsyncError: " + err);
		}
	}
}
