/*
 * Fetches dragon game shop details and player stats from the server. The bulk load fills
 * m_ShopDetails, keyed by OptionID, and guards itself with the DRAGON_SHOP_DETAILS load state;
 * OnGetShopDetail then reads from that dictionary. Requests for a single shop detail and for
 * player stats hand their responses to caller-supplied callbacks instead of storing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using QuavaVoAPIModels;

public partial class QuavaVoAPI : MonoBehaviour
{
	public void LoadAllDragonShopDetails()
	{
		StartCoroutine(LoadAllDragonShopDetailsAsync());
	}

	// Tries to load all shop details.
	private IEnumerator LoadAllDragonShopDetailsAsync()
	{
		// A load already in progress makes this call return at once, and LoadStarted and
		// LoadFinished mark the start and end.
		if(IsLoading(LoadType.DRAGON_SHOP_DETAILS))
			yield break;

		LoadStarted(LoadType.DRAGON_SHOP_DETAILS);

		Hashtable parameters = new Hashtable();
		// The bulk load asks for no text, while the single-detail request sets getText to true.
		parameters.Add("getText", false);

		string requestPath = "games/dragon/shopdetail";
		// When m_CacheOptions is set, the fourth argument is 60*60*24*30 = 2,592,000, and
		// otherwise it is 0.
		EndApiRequest apiReq = new EndApiRequest(requestPath, parameters, null, m_CacheOptions ? 60 * 60 * 24 * 30 : 0);
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{
			DragonShopDetailsModel response = apiReq.Deserialize<DragonShopDetailsModel>();
			if (!response.success)
				throw (new Exception(response.error + ":" + response.error_description));

			// An empty result is treated as a failure with code -10002, so LoadFinished reports
			// false.
			if(response.Details == null || response.Details.Length == 0)
				throw (new Exception("-10002:No shop details returned"));

			// The old dictionary is replaced only after both checks pass. A repeated OptionID
			// makes Add throw, which leaves a partly filled dictionary and reports the load as
			// failed.
			m_ShopDetails = new Dictionary<int, DragonShopDetail>();
			foreach(DragonShopDetail detail in response.Details)
			{
				m_ShopDetails.Add(detail.OptionID, detail);
			}
			
			LoadFinished(LoadType.DRAGON_SHOP_DETAILS, true, null);
		}
		catch (Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "EndAPI:LoadAllDragonShopDetailsError: " + err);

			LoadFinished(LoadType.DRAGON_SHOP_DETAILS, false, err);
		}
	}

	void OnGetShopDetail(ref int optionID, ref DragonShopDetail detail)
	{
		if(m_ShopDetails != null)
		{
			// If the ID is not cached, TryGetValue sets detail to null. If nothing is loaded yet,
			// detail is left unchanged.
			m_ShopDetails.TryGetValue(optionID, out detail);
		}
	}
}

public partial class QuavaVoAPI : MonoBehaviour
{
	public void DragonLoadShopDetail(ref int optionID, ref ResponseDelegate callback)
	{
		StartCoroutine(DragonLoadShopDetailAsync(optionID, callback));
	}

	private IEnumerator DragonLoadShopDetailAsync(int optionID, ResponseDelegate callback)
	{
		Hashtable parameters = new Hashtable();
		parameters.Add("optionID", optionID.ToString());
		parameters.Add("getText", true);

		string requestPath = "games/dragon/shopdetail";
		EndApiRequest apiReq = new EndApiRequest(requestPath, parameters, null, 9999);
		if(callback != null)
			apiReq.Callback += callback;

		yield return StartCoroutine(ApiGet(apiReq));

		try
		{
			apiReq.DoCallback<DragonShopDetailsModel>();
		}
		catch (Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "EndAPI:LoadShopDetailError: " + err);
		}
	}
}

public partial class QuavaVoAPI : MonoBehaviour
{
	public void DragonLoadPlayerStats(ref long endAccountID, ref ResponseDelegate callback)
	{
		// Only -1 selects the local user, and without a local user the request is not sent.
		if (endAccountID == -1 && m_LocalUser == null)
		{
			ApiLog (LogLevel.WARNING, "EndAPI: Trying to LoadPlayerStats before setting Account ID");
			return;
		}

		if (endAccountID == -1)
		{
			endAccountID = m_LocalUserID;
		}
		
		StartCoroutine(DragonLoadPlayerStatsAsync(endAccountID, callback));
	}
	
	private IEnumerator DragonLoadPlayerStatsAsync(long endAccountID, ResponseDelegate callback)
	{
		Hashtable parameters = new Hashtable();
		parameters.Add("endAccountID", endAccountID.ToString());
		
		string requestPath = "games/dragon/playerstats";
		EndApiRequest apiReq = new EndApiRequest(requestPath, parameters, null, 60);
		if(callback != null)
			apiReq.Callback += callback;

		yield return StartCoroutine(ApiGet(apiReq));
		
		try
		{
			apiReq.DoCallback<PlayerStatsResponse>();
		}
		catch (Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "EndAPI:LoadPlayerStatsError: " + err);
		}
	}
}
