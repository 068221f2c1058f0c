/*
 * Wraps calls to a game web API in Unity coroutines. Each public entry point starts a coroutine
 * that builds an EndApiRequest from a function path and parameters and runs it through ApiGet. It
 * then hands the result to the caller's callback, or broadcasts it through Messenger. ApiGet and
 * ApiPost copy component-wide settings onto the request, fall back to the cache where allowed, and
 * fill in -1000 error responses. DoWebRequest puts work on the shared m_QueuedRequests queue, and
 * DoWebRequestInternal workers drain it with retries and a timeout, counting themselves in
 * m_CurrentRequests. The file also signs query strings and offers AES-CBC helpers that carry the
 * IV inside the encrypted string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using UnityEngine;

public partial class QuavaVoAPI : MonoBehaviour 
{
	public enum LogLevel 
	{
		NONE,
		IMPORTANT,
		ERROR,
		WARNING, 
		NOTIFICATION,
		DEBUG
	}
	
	public enum Environment 
	{
		DEFAULT,
		DEV,
		PTS,
		LIVE,
		SYLELIX_LOCAL,
        MOBILE
	}

	/// <summary>
	/// AddAuthParam sends the name of the m_Agent value as the agent query parameter. Server also
	/// makes PrepareRequest add a PlatformKey parameter.
	/// </summary>
	public enum Agent 
	{
		User,      // Client games execute within users account
		Server,    // For running bot accounts on servers, not for client games
		PcStore,   // For running transactions from the pc store
		IgcStore,  // For running transactions from the igc store
	}

	/// <summary>
	/// In PrepareRequest, only ALL_REQUESTS forces encryption on. With any other setting, the
	/// request keeps whatever Encrypt flag it was built with.
	/// </summary>
	public enum RequestEncryption 
	{
		NONE,
		ALL_REQUESTS,
		SENSITIVE_REQUESTS
	}

	/// <summary>
	/// PrepareRequest stamps m_ResponseFormat onto every ApiGet and ApiPost request.
	/// LoadDataFileAsync sets the format per call instead.
	/// </summary>
	public enum ResponseFormat 
	{
		JSON,
		MSGPACK, // uses msgpack;
	}

	public enum SocialRequestAction
	{
		AcceptAndSend,
		Accept,
		Ignore
	}

	public enum SocialRequestSource
	{
		MFS,
		Inbox
	}

	public enum PlayerIDType
	{
		EndAccountID,
		PlatformUserID,
		PlatformUserID2
	}

    /// <summary>
    /// Passing -1 makes the method write m_LocalUserID back into the caller's variable through the
    /// ref. If there is no local user, it returns after a warning, starts no coroutine, and the
    /// callback is never invoked.
    /// </summary>
    public void DragonLoadPlayerMatches(ref Int64 endAccountID, ref QuavaVoAPIModels.ResponseDelegate callback) // -1 will default to the logged in user
    {
        if (endAccountID == -1)
        {
            if (m_LocalUser == null)
            {
                ApiLog(LogLevel.WARNING, "EndAPI: Trying to LoadPlayerMatches before setting Account ID");
                return;
            }

            endAccountID = m_LocalUserID;
        }

        StartCoroutine(DragonLoadPlayerMatchesAsync(endAccountID, callback));
    }

    private IEnumerator DragonLoadPlayerMatchesAsync(Int64 endAccountID, QuavaVoAPIModels.ResponseDelegate callback)
    {
        Hashtable parameters = new Hashtable();
        parameters.Add("endAccountID", endAccountID.ToString());
        // The fourth constructor argument is the slot that LoadDataFileAsync fills with a cache
        // lifetime in seconds. Here it is 60.
        var apiReq = new QuavaVoAPIModels.EndApiRequest("games/dragon/playermatches".ToString(), parameters, null, 60f);
        if (callback != null)
        {
            // The callback is attached before the request runs, so DoCallback reaches it whether
            // the response came from the web, the cache or an error fallback.
            apiReq.Callback += callback;
        }
        // Waits for ApiGet to finish, including any time spent queued and every retry, before the
        // result is read.
        yield return StartCoroutine(ApiGet(apiReq));
        // A failure to deserialize the response, or an exception thrown by the callback, is logged
        // as a warning and goes no further.
        try
        {
            apiReq.DoCallback<QuavaVoAPIModels.PlayerMatchesResponse>();
        }
        catch (Exception e)
        {
            var err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:LoadPlayerMatchesError: " + err);
        }
    }


    /// <summary>
    /// Same -1 substitution as DragonLoadPlayerMatches. The ref write-back and the silent return
    /// when there is no local user behave the same way.
    /// </summary>
    public void DragonLoadPlayerAchievements(ref Int64 endAccountID, ref QuavaVoAPIModels.ResponseDelegate callback) // -1 will default to the logged in user
    {
        
        if (endAccountID == -1)
        {
            if (m_LocalUser == null)
            {
                ApiLog(LogLevel.WARNING, "EndAPI: Trying to LoadPlayerAchievements before setting Account ID");
                return;
            }

            endAccountID = m_LocalUserID;
        }
        
        StartCoroutine(DragonLoadPlayerAchievementsAsync(endAccountID, callback));

    }

    private IEnumerator DragonLoadPlayerAchievementsAsync(Int64 endAccountID, QuavaVoAPIModels.ResponseDelegate callback)
    {
        Hashtable parameters = new Hashtable();
        parameters.Add("endAccountID", endAccountID.ToString());
        var apiReq = new QuavaVoAPIModels.EndApiRequest("games/dragon/playerachievements".ToString(), parameters, null, 60f);
        if (callback != null)
        {
            apiReq.Callback += callback;
        }
        yield return StartCoroutine(ApiGet(apiReq));
        try
        {
            apiReq.DoCallback<QuavaVoAPIModels.PlayerAchievementsResponse>();
        }
        catch (Exception e)
        {
            var err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:LoadPlayerAchievementsError: " + err);
        }
    }

    /// <summary>
    /// Unlike the player lookups, no ID is substituted here. The value is copied into the
    /// coroutine, and the caller's variable is left untouched.
    /// </summary>
    public void DragonLoadMatch(ref Int64 matchID, ref QuavaVoAPIModels.ResponseDelegate callback)
    {
        StartCoroutine(DragonLoadMatchAsync(matchID, callback));
    }
    
    private IEnumerator DragonLoadMatchAsync(Int64 matchID, QuavaVoAPIModels.ResponseDelegate callback)
    {
        Hashtable parameters = new Hashtable();
        parameters.Add("matchID", matchID.ToString());
        var apiReq = new QuavaVoAPIModels.EndApiRequest("games/dragon/match".ToString(), parameters, null, 60f);
        if (callback != null)
        {
            apiReq.Callback += callback;
        }
        yield return StartCoroutine(ApiGet(apiReq));
        try
        {
            apiReq.DoCallback<QuavaVoAPIModels.MatchResponse>();
        }
        catch (Exception e)
        {
            var err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:LoadMatchError: " + err);
        }
    }
    

    public void DragonLoadLeaderboard(ref QuavaVoAPIModels.ResponseDelegate callback)
    {
        StartCoroutine(DragonLoadLeaderboardAsync(callback));
    }
    
    private IEnumerator DragonLoadLeaderboardAsync(QuavaVoAPIModels.ResponseDelegate callback)
    {
        // The request carries no parameters, and its lifetime argument is 14, shorter than the 60
        // used by the other Dragon loads.
        var apiReq = new QuavaVoAPIModels.EndApiRequest("games/dragon/leaderboard".ToString(), null, null, 14f);
        if (callback != null)
        {
            apiReq.Callback += callback;
        }
        yield return StartCoroutine(ApiGet(apiReq));
        try
        {
            apiReq.DoCallback<QuavaVoAPIModels.LeaderboardResponse>();
        }
        catch (Exception e)
        {
            var err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:LoadLeaderboardError: " + err);
        }
    }

    public void DragonLoadRotations(ref QuavaVoAPIModels.ResponseDelegate callback)
    {
        StartCoroutine(DragonLoadRotationsAsync(callback));
    }
    
    private IEnumerator DragonLoadRotationsAsync(QuavaVoAPIModels.ResponseDelegate callback)
    {
        var apiReq = new QuavaVoAPIModels.EndApiRequest("games/dragon/freerotation".ToString(), null, null, 60f);
        if (callback != null)
        {
            apiReq.Callback += callback;
        }
        yield return StartCoroutine(ApiGet(apiReq));
        try
        {
            apiReq.DoCallback<QuavaVoAPIModels.FreeRotationResponse>();
        }
        catch (Exception e)
        {
            var err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:LoadRotationsError: " + err);
        }
    }
    
    void OnRequestWakeUpRestingOption(ref int restingOptionID, ref bool isDragon)
    {
        StartCoroutine(RequestWakeUpRestingOption(restingOptionID, isDragon));
    }
    
    /// <summary>
    /// The local user is checked inside the coroutine, so a missing user ends it before any request
    /// is queued. The result goes out through a Messenger broadcast rather than a callback.
    /// </summary>
    IEnumerator RequestWakeUpRestingOption(int restingOptionID, bool isDragon)
    {
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.ERROR, "Cannot awaken resting option without local user");
            yield break;
        }
        
        Hashtable parameters = new Hashtable();
        parameters.Add("ID", m_LocalUserID.ToString());
        parameters.Add("restingOptionID", restingOptionID);
        parameters.Add("isDragon", isDragon);
        var apiReq = new QuavaVoAPIModels.EndApiRequest("adventure/AwakeRestingOption".ToString(), parameters, null);
        yield return StartCoroutine(ApiGet(apiReq));
        
        try
        {
            // Deserialized directly, since no callback is attached. An unsuccessful response is
            // turned into an exception so that it takes the same logging path as a parse failure.
            QuavaVoAPIModels.AwakenOptionResponse response = apiReq.Deserialize<QuavaVoAPIModels.AwakenOptionResponse>();
            
            if (!response.success)
                throw new Exception(response.error + ":" + response.error_description);
            
            // The requested option ID is stamped onto the response before the broadcast, so
            // listeners receive it together with the server result.
            response.OptionIDAwoken = restingOptionID;
            
            Messenger<QuavaVoAPIModels.AwakenOptionResponse>.BroadcastToAllListeners("AwakenOptionResponse", ref response);
            
            ApiLog(LogLevel.NOTIFICATION, "EndAPI:RequestWakeUpRestingOption Success!");

            // Starts from flags built with both constructor arguments false and turns on Options
            // alone, so the follow-up Refresh targets the options only.
            QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
            flags.Options = true;
            Refresh(flags);
        }
        catch (Exception e)
        {
            var err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:RequestWakeUpRestingOptionError: " + err);
        }
        
    }
    
    void OnRequestWakeUpRestingOptionElapsed(ref int restingOptionID, ref bool isDragon)
    {
        StartCoroutine(RequestWakeUpRestingOptionElapsed(restingOptionID, isDragon));
    }
    
    /// <summary>
    /// Differs from RequestWakeUpRestingOption only in the function path and the log text. Both
    /// broadcast under the same "AwakenOptionResponse" name, so listeners get the same payload from
    /// either path.
    /// </summary>
    IEnumerator RequestWakeUpRestingOptionElapsed(int restingOptionID, bool isDragon)
    {
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.ERROR, "Cannot awaken resting option without local user");
            yield break;
        }
        
        Hashtable parameters = new Hashtable();
        parameters.Add("ID", m_LocalUserID.ToString());
        parameters.Add("restingOptionID", restingOptionID);
        parameters.Add("isDragon", isDragon);
        var apiReq = new QuavaVoAPIModels.EndApiRequest("adventure/RequestAwakeRestingOption".ToString(), parameters, null);
        yield return StartCoroutine(ApiGet(apiReq));
        
        try
        {
            QuavaVoAPIModels.AwakenOptionResponse response = apiReq.Deserialize<QuavaVoAPIModels.AwakenOptionResponse>();
            
            if (!response.success)
                throw new Exception(response.error + ":" + response.error_description);
            
            response.OptionIDAwoken = restingOptionID;
            
            Messenger<QuavaVoAPIModels.AwakenOptionResponse>.BroadcastToAllListeners("AwakenOptionResponse", ref response);
            
            ApiLog(LogLevel.NOTIFICATION, "EndAPI:RequestWakeUpRestingOptionElapsed Success!");
            
            QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
            flags.Options = true;
            Refresh(flags);
        }
        catch (Exception e)
        {
            var err = e.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:RequestWakeUpRestingOptionElapsedError: " + err);
        }
        
    }
    
    public void OnLoadDataFile(ref string url, ref ResponseFormat format, ref int cacheLifetime, ref QuavaVoAPIModels.ResponseDelegate callback)
    {
        StartCoroutine(LoadDataFileAsync(url, format, cacheLifetime, callback));
    }

    /// <summary>
    /// The url is used as given. It is not prefixed with m_Url, does not pass through
    /// PrepareRequest and gets no auth parameter. A cacheLifetime of -1 falls back to
    /// m_CacheMaxSeconds; for example, 300 keeps 300.
    /// </summary>
    private IEnumerator LoadDataFileAsync(string url, ResponseFormat format = ResponseFormat.JSON, int cacheLifetime = -1, QuavaVoAPIModels.ResponseDelegate callback = null)
    {
        var request = new QuavaVoAPIModels.EndApiRequest(url, null, null, cacheLifetime == -1 ? m_CacheMaxSeconds : cacheLifetime);
        request.Format = format;
        if (callback != null)
        {
            request.Callback += callback;
        }

        if (PlatformExtraInfo.IsInternetReachable() && !request.IsCached(false))
        {
            // The network is only contacted when it is reachable and the URL has no cached entry.
            // Otherwise the next step reads the cache.
            yield return StartCoroutine(DoWebRequest(url, request)); 
        }

        if (!request.HasResponse())
        {
            request.LoadFromCache();
        }

        if (!request.Success)
        {
            request.SetResponse(new QuavaVoAPIModels.EndApiResponse(-1000, "Load data file error: " + request.Message));
        }

        if (!request.HasResponse())
        {
            request.SetResponse(new QuavaVoAPIModels.EndApiResponse(-1000, "Load data file response empty"));
        }

        try
        {
            // Passes the whole request to the callback rather than a typed response, so the caller
            // decodes the body in whichever format it asked for.
            request.DoCallback(request);
        }
        catch (Exception ex)
        {
            var err = ex.Message;
            ApiLog(LogLevel.WARNING, "EndAPI:LoadDataFile: " + err);
        }
    }
    
    /// <summary>
    /// Must run before GetQueryString is called, because it can add a PlatformKey parameter and
    /// sets the flags that shape the request. The encryption key is only attached when Encrypt ends
    /// up true.
    /// </summary>
    private void PrepareRequest(QuavaVoAPIModels.EndApiRequest request)
    {
        request.Format = m_ResponseFormat;
        request.Language = LocalizationManager.GetLocaleCode();
        request.Compressed = m_CompressResponses;
        request.Version = m_ApiVersion;
        request.Environment = m_Environment;
        
        if (m_NetworkLobbySettings != null)
        {
            request.Client = m_NetworkLobbySettings.m_LobbyVersion;
        }

        if (m_RequestEncryption == RequestEncryption.ALL_REQUESTS)
        {
            request.Encrypt = true;
        }

        if (request.Encrypt)
        {
            request.EncryptionKey = m_SecretKey;
        }

        long accountID;
        // For a Server agent, a numeric ID such as "12345" is looked up through
        // GetUserInfo(12345). If that user's platform is known, its enum name is added as
        // PlatformKey. A non-numeric ID, an unknown platform or a PlatformKey the caller already
        // supplied all skip this. The ContainsKey check also keeps Hashtable.Add from throwing on
        // a duplicate key.
        if (m_Agent == Agent.Server &&
            request.Parameters != null &&
            request.Parameters.ContainsKey("ID") &&
            !request.Parameters.ContainsKey("PlatformKey") &&
            Int64.TryParse(request.Parameters["ID"].ToString(), out accountID))
        {
            var info = GetUserInfo(accountID);
            if (info != null && info.m_Platform != PlatformExtraInfo.Platform.UNKNOWN)
            {
                request.Parameters.Add("PlatformKey", info.m_Platform.ToString());
            }
        }
    }

    private IEnumerator ApiGet(QuavaVoAPIModels.EndApiRequest request)
	{
		PrepareRequest(request);

		string url = m_Url + request.Function;

		// Clears any earlier response so the HasResponse checks below only see what this call
		// produced.
		request.ClearResponse();
		
		// When the request is fetched over the web, the query string gets agent and auth
		// parameters appended. When offline, or when a cached entry exists, the cache is read
		// instead.
		if (PlatformExtraInfo.IsInternetReachable() && !request.IsCached(true))
		{
			yield return StartCoroutine(DoWebRequest(url + AddAuthParam(request.GetQueryString()), request)); 
		}
		
		if (!request.HasResponse())
		{
			request.LoadFromCache();
		}

		// The checks run in this order: a failed request is replaced by a -1000 error carrying its
		// message, and if nothing was set at all, a -1000 "Response empty" is used.
		if (!request.Success)
		{
			request.SetResponse(new QuavaVoAPIModels.EndApiResponse(-1000, "Web request error: " + request.Message));
		}

		if (!request.HasResponse())
		{
            request.SetResponse(new QuavaVoAPIModels.EndApiResponse(-1000, "Response empty"));
        }
	}

	/// <summary>
	/// Unlike ApiGet, this never reads the cache and does not clear an earlier response. The
	/// fallback -1000 responses follow the same order.
	/// </summary>
	private IEnumerator ApiPost(QuavaVoAPIModels.EndApiRequest request)
	{
		if (!PlatformExtraInfo.IsInternetReachable())
		{
			request.SetResponse(new QuavaVoAPIModels.EndApiResponse(-1000, "No internets"));
		}

		PrepareRequest(request);
		
		yield return StartCoroutine(DoWebRequest(m_Url + request.Function + AddAuthParam(request.GetQueryString()), request));
		
		if (!request.Success)
		{
			request.SetResponse(new QuavaVoAPIModels.EndApiResponse(-1000, "Web request error: " + request.Message));
		}
		
		if (!request.HasResponse())
		{
			request.SetResponse(new QuavaVoAPIModels.EndApiResponse(-1000, "Response empty"));
		}
	}

	/// QUEUED REQUESTS

	public class QueuedRequest
	{
		/// <summary>
		/// Set by the worker once the request's tries are over, whatever the outcome. DoWebRequest
		/// polls it each frame.
		/// </summary>
		public bool finished = false;
	}

	/// <summary>
	/// Pairs the final URL, already carrying its query string and auth parameter, with the request
	/// the worker writes its result into.
	/// </summary>
	private class QueuedURLRequest : QueuedRequest
	{
		public string url;
		public QuavaVoAPIModels.EndApiRequest request;
	}

	private IEnumerator DoWebRequest(string url, QuavaVoAPIModels.EndApiRequest request)
	{
		var requestPack = new QueuedURLRequest();
		requestPack.request = request;
		requestPack.url = url;

		this.m_QueuedRequests.Enqueue(requestPack);
		// A worker is started when none is running. An extra one is started only when at least two
		// requests are waiting, a request has succeeded before (m_PolicySuccess), and fewer than
		// m_MaxRequests workers run. For example, with one worker, two queued requests and a limit
		// of 4, a second worker starts. With one queued request, the running worker picks it up.
		if (m_CurrentRequests == 0 || ((m_QueuedRequests.Count > 1) && m_PolicySuccess && (m_CurrentRequests < m_MaxRequests)))
		{
			StartCoroutine(DoWebRequestInternal());
		}

		yield return null;

        // Keeps the caller's coroutine suspended until a worker marks this request finished.
        while (!requestPack.finished)
        {
			yield return null;
		}		
	}

	/// <summary>
	/// A worker: it counts itself in m_CurrentRequests, dequeues and sends requests until the queue
	/// is empty, then uncounts itself. DoWebRequest uses that count to decide whether to start
	/// another worker.
	/// </summary>
	private IEnumerator DoWebRequestInternal()
	{
		m_CurrentRequests++;
		bool keepRunning = true;
		while (keepRunning)
		{
			if (m_QueuedRequests.Count > 0)
			{
				var requestPack = m_QueuedRequests.Dequeue();
				var request = requestPack.request;
				string url = requestPack.url;

				// In test mode, the log shows the full URL including the auth parameter.
				// Otherwise, the log rebuilds the URL without it.
				if (PlatformExtraInfo.IsTestMode())
					ApiLog(LogLevel.NOTIFICATION, "EndApiWebRequest: " + url);
				else
					ApiLog(LogLevel.NOTIFICATION, "EndApiWebRequest: " + m_Url + request.Function + request.GetQueryString());

				int retry = 0;
				// Makes up to MaxTries attempts, each on a later frame. With MaxTries 3, two quick
				// errors followed by a success make three attempts, while a first attempt that
				// times out makes only one.
				while (retry < request.MaxTries)
				{
					yield return null;

					var wwwReq = new QuavaVoAPIWWW(m_RequestType);

					if (request.PostData != null)
					{
						WWWForm form = request.GetPostForm();
						wwwReq.Init(url, form);
					}
					else
					{
						wwwReq.Init(url);
					}

					wwwReq.Send();

					float timeStart = Time.realtimeSinceStartup;

					bool timeout = false;

					while (!wwwReq.isDone && !timeout)
					{
						yield return null;
						// realtimeSinceStartup is not scaled by Time.timeScale, so the
						// m_WebTimeoutSeconds limit holds even while the game is paused or slowed.
						timeout = (Time.realtimeSinceStartup - timeStart) > m_WebTimeoutSeconds;
					}

					if (wwwReq.HasError() || !wwwReq.isDone)
					{
						// A timeout with no error text is reported as "no response".
						string error = "no response";

						if (wwwReq.HasErrorMessage())
						{
							error = wwwReq.GetErrorMessage();
						}

						request.Success = false;
						request.Message = error;
					}
					else
					{
						wwwReq.SetRequestResponse(request);
						request.Success = true;
						// The first success anywhere allows DoWebRequest to run several workers in
						// parallel.
						m_PolicySuccess = true;
					}

					wwwReq.Close();

					// Only errors reported before the timeout are retried. A timeout ends the
					// attempts for this request.
					if (request.Success || timeout)
					{
						break;
					}

					retry++;
				}

				requestPack.finished = true;
			}
			else
			{
				keepRunning = false;
			}
		}
		m_CurrentRequests--;
	}

	/// URL construction

	private string AddAuthParam(string queryString)
    {
        // The signature covers m_ApiKey plus the lowercased query after the agent parameter is
        // appended. For a query Q, the URL gains "&agent=User", but the signed text uses
        // "agent=user". The query is then extended with auth=<apiKey>:<signature>.
        queryString += "&" + "agent=" + m_Agent.ToString();
        return queryString += "&" + "auth=" + m_ApiKey + ":" + GetAuthKey(m_ApiKey + queryString.ToLower(), m_SecretKey); ;
    }


    /// Security

    public static string GetAuthKey(string message, string key)
    {
        // Inserts the decimal length of the message at index 5 of the HMAC-MD5 hex string when the
        // hash is longer than five characters. For example, a 42-character message turns
        // "abcdef0123…" into "abcde42f0123…".
        var keyHash = Utilities.HMACMD5(key, message);
		return keyHash.Length > 5 ? keyHash.Insert(5, message.Length.ToString()) : keyHash;
    }

	public static string Encrypt(string toEncrypt, string key)
	{
		// The UTF-8 bytes of the key set the AES key, so the key must come to 16, 24 or 32 bytes.
		// The IV is never assigned, so RijndaelManaged generates a random one.
		using (var aes = new RijndaelManaged())
		{
			aes.Key = Encoding.UTF8.GetBytes(key);
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;

			using (var encryptor = aes.CreateEncryptor())
			{
				byte[] encrypted;

				using (var stream = new MemoryStream())
				{ 
					// The 16-byte IV is written in front of the ciphertext, so Decrypt can recover
					// it. For example, 5 ASCII characters pad to one 16-byte block, giving 32
					// bytes and a 44-character Base64 string.
					stream.Write(aes.IV, 0, 16);

					using (var cryptor = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
					using (var writer = new StreamWriter(cryptor))
					{
						writer.Write(toEncrypt);
					}

					// Read only after the writer and CryptoStream have been disposed and the final
					// padded block flushed. ToArray still works after the CryptoStream has closed
					// the MemoryStream.
					encrypted = stream.ToArray();
				}

				return System.Convert.ToBase64String(encrypted, 0, encrypted.Length);
			}
		}
	}

	public static string Decrypt(string toDecrypt, string key)
	{
		byte[] buffer = System.Convert.FromBase64String(toDecrypt);

		using (var aes = new RijndaelManaged())
		{
			aes.Key = Encoding.UTF8.GetBytes(key);
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;

			using (var stream = new MemoryStream(buffer))
			{
				var iv = new byte[16];
				// Takes the IV from the first 16 bytes and decrypts the rest. Input that is not
				// Base64 throws FormatException, and a wrong key typically fails with a
				// CryptographicException when the padding is checked.
				stream.Read(iv, 0, 16);
				aes.IV = iv;

				using (var decryptor = aes.CreateDecryptor())
				using (var cryptor = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
				using (var reader = new StreamReader(cryptor))
				{
					return reader.ReadToEnd();
				}
			}
		}
	}

	/// <summary>
	/// The values UserInfo uses to record which loads have finished, are in progress or are queued
	/// for a user.
	/// </summary>
	public enum LoadType 
	{
		GAME_INFO,
        OPTIONS,
        NEWS,
        USER_INFO,
        USER_INFO_REFRESH,
        SAVE_USER_INFO,
        USER_OPTIONS,
        SAVE_USER_OPTIONS,
        FRIENDS,
        SESSION_START,
        DRAGON_SHOP_DETAILS,
	}
	
	public enum LoadStyle
	{
		NONE,
		PRELOAD,
		LAZYLOAD
	}

	public enum PurchaseResponse 
	{
		SUCCESS,
		FAILED,
		NOT_FOUND,
		NOT_ENOUGH_CASH,
        ALREADY_OWNED
	}

	public enum CurrencyType
	{
		IGC,
		PC,
		IAP,
		NONE
	}

	protected enum OfflineActions 
	{
		START_MATCH,
		FINISH_MATCH,
		REQUEST_ACHIEVEMENT,
        FINISH_ONLINE_MATCH,
        HONOR_PLAYER,
        DAILY_GAME,
        COMBINE_TECH,
        FINISH_TECH_COMBINE,
		COLLECT_FORGE_ELEMENT
	};

	/// <summary>
	/// Per-account state held by the API component. GetUserInfo returns it, and PrepareRequest
	/// reads m_Platform from it.
	/// </summary>
	private class UserInfo
	{
	    public bool AccountIsLoaded;
		public QuavaVoAPIModels.UserRecord m_UserInfo = new QuavaVoAPIModels.UserRecord();
		public string m_UserToken = string.Empty;
		public string m_OfflineMatchToken = string.Empty;
		public QuavaVoAPIModels.FriendList m_FriendList = null;
		public bool IsDirty = false;
		public Dictionary<int, QuavaVoAPIModels.UserOption> m_UserOptions = new Dictionary<int, QuavaVoAPIModels.UserOption>();
		public Dictionary<int, QuavaVoAPIModels.UserMastery> m_UserMasteries = new Dictionary<int, QuavaVoAPIModels.UserMastery>();
		public List<QuavaVoAPIModels.UserAppointment> m_UserAppointments = new List<QuavaVoAPIModels.UserAppointment>();
		public QuavaVoAPIModels.UserRecentRequests m_UserRecentRequests = new QuavaVoAPIModels.UserRecentRequests();
		public QuavaVoAPIModels.UserStreamLockouts m_UserStreamLockouts = new QuavaVoAPIModels.UserStreamLockouts();
		public List<QuavaVoAPIModels.UserDiscipline> m_UserDisciplines = new List<QuavaVoAPIModels.UserDiscipline>();
        public Dictionary<int, QuavaVoAPIModels.UserForgeLoadout> m_UserForgeLoadouts = new Dictionary<int, QuavaVoAPIModels.UserForgeLoadout>();

        public List<LoadType> m_HasLoaded = new List<LoadType>();
		public List<LoadType> m_IsLoading = new List<LoadType>();
		public HashSet<LoadType> m_QueueLoading = new HashSet<LoadType>();

		/// <summary>
		/// While this stays UNKNOWN, PrepareRequest adds no PlatformKey for the user.
		/// </summary>
		public PlatformExtraInfo.Platform m_Platform = PlatformExtraInfo.Platform.UNKNOWN;
	}
}
