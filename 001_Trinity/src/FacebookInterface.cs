/*
 * Drives the Facebook login flow and wraps Graph calls for friends, requests, feed posts and
 * deauthorization. Start calls FB.Init, and init completion leads to GetCurrentUser when already
 * logged in, otherwise to Login and then GetCurrentUser. FinalizeLogin fills the static s_Me and
 * broadcasts "FacebookLoggedIn"; FinalizeDeauth clears it and broadcasts "FacebookLoggedOut". The
 * static helpers run once login is done, and their results reach the game through Messenger
 * broadcasts or debug logs only.
 */
using UnityEngine;
using Facebook;

public class FacebookInterface : MonoBehaviour
{
	/// <summary>
	/// Fields match the names asked for in the /me and /me/friends field lists, so JsonWrapper can
	/// fill them straight from the response text.
	/// </summary>
	public class FacebookUser
	{
		public string id;
		public string first_name;
		public string last_name;
		public string gender;
		public string locale;
		public short timezone;
		public bool installed;
		public FacebookPicture picture;
	}
	
	public class FacebookPicture
	{
		public FacebookPictureData data;
	}

	public class FacebookPictureData
	{
		public string url;
		public bool is_silhouette;
	}

	public class FacebookFriends
	{
		public FacebookUser[] data;
	}

	/// <summary>
	/// Shape of the app request dialog result: one request ID and the recipient IDs it went to.
	/// </summary>
	private class AppRequestResponse
	{
		public string request;
		public string[] to;
	}

	/// <summary>
	/// Passed unchanged to FB.Login as the permission scope string.
	/// </summary>
	public string m_Permissions = string.Empty;

	/// <summary>
	/// Set by FinalizeLogin and cleared by FinalizeDeauth; PostToFeed does nothing while it is
	/// null.
	/// </summary>
	static public FacebookUser s_Me = null;

	private bool m_Initialized = false;

	/// <summary>
	/// Only one pending request is remembered, so a second SendRequests before the first callback
	/// replaces these values.
	/// </summary>
	private static JavaScriptCommunicator.SocialRequest _sentRequest;
	private static QuavaVoAPI.SocialRequestSource _sentRequestSource;

	void Start()
	{
		InitFacebook();
	}

	public void OnApplicationPause(bool didPause)
	{
		// The activation event is logged only on resume, and only once FB.Init has completed.
		if (!didPause && m_Initialized)
		{
			FB.AppEvents.LogEvent("fb_mobile_activate_app");
		}
	}

	void InitFacebook()
	{
		FB.Init(OnInitComplete);
	}

	void OnInitComplete()
	{
		UnityEngine.Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn + " UserID: " + FB.UserId);

		m_Initialized = true;

		// Users already logged in skip the login dialog and go straight to fetching their profile.
		if(FB.IsLoggedIn)
		{
			GetCurrentUser();
		}
		else
		{
			Login();
		}
	}

	void Login()
	{
		FB.Login(m_Permissions, LoginCallback);
	}

	void LoginCallback(FBResult result)
	{
		if (result.Error != null)
		{
			UnityEngine.Debug.Log("FB Login Error: " + result.Error);
			JavaScriptCommunicator.DisplayError("Facebook error: " + result.Error, null, this, "Login", "Try again");
		}
		else if (!FB.IsLoggedIn)
		{
			// No error but still logged out means the user declined, so the game asks them to
			// connect.
			JavaScriptCommunicator.DisplayError("You must connect to Facebook in order to play Dragons and Titans.", null, this, "Login", "Connect");
		}
		else
		{
			GetCurrentUser();
		}
	}

	void GetCurrentUser()
	{
		// Without a user ID no profile request is made, so "FacebookLoggedIn" is not broadcast
		// either.
		if(string.IsNullOrEmpty(FB.UserId))
		{
			return;
		}
		
		FB.API("/me?fields=id,first_name,last_name,locale,gender,picture.width(200),timezone", HttpMethod.GET, FinalizeLogin, null);
	}
	
	void FinalizeLogin(FBResult result)
	{
		if (result.Error != null)
		{
			UnityEngine.Debug.Log ("FB GetUser Error: " + result.Error);
			JavaScriptCommunicator.DisplayError("Facebook error: " + result.Error, null, this, "GetCurrentUser", "Try again");
		}
		else
		{
			s_Me = JsonWrapper.Deserialize<FacebookUser>(result.Text);
			Messenger.Broadcast(JavaScriptCommunicator.Instance.gameObject, "FacebookLoggedIn");
		}
	}
	
	static public void Deauthorize()
	{
		// Cached API data is dropped before permissions are revoked, even if the revoke call then
		// fails.
		QuavaVoAPICache.FlushAll();
		FB.API("me/permissions", HttpMethod.DELETE, FinalizeDeauth, null);
	}
	
	static void FinalizeDeauth(FBResult result)
	{
		if (result.Error != null)
		{
			UnityEngine.Debug.Log ("FB Deauth Error: " + result.Error);
		}
		else
		{
			s_Me = null;
			Messenger.Broadcast(JavaScriptCommunicator.Instance.gameObject, "FacebookLoggedOut");
		}
	}

	static public void GetFriendsForApi()
	{
		FB.API("/me/friends?fields=id,first_name,last_name,locale,picture,installed", HttpMethod.GET, GetFriendsCallback, null);
	}
	
	static void GetFriendsCallback(FBResult result)
	{
		if (result.Error != null)
		{
			UnityEngine.Debug.Log ("FB GetFriends Error: " + result.Error);
		}
		else
		{
			FacebookFriends friends = JsonWrapper.Deserialize<FacebookFriends>(result.Text);
			// Capacity is set to the friend count, since each friend yields exactly one record.
			var friendRecords = new System.Collections.Generic.List<QuavaVoAPIModels.FriendRecord>(friends.data.Length);
			for (int i = 0, iMax = friends.data.Length; i < iMax; ++i)
			{
				var friendRecord = new QuavaVoAPIModels.FriendRecord
				{
					PlatformUserID = friends.data[i].id,
					FirstName = friends.data[i].first_name,
					LastName = friends.data[i].last_name,
					Locale = friends.data[i].locale,
					ImageUrl = friends.data[i].picture.data.url,
					IsAppUser = friends.data[i].installed,
					IsFriend = true,
				};
				friendRecords.Add(friendRecord);
			}
			var arrFriendRecords = friendRecords.ToArray();
			// The array goes by ref because the broadcast signature takes ref arguments.
			Messenger<QuavaVoAPIModels.FriendRecord[]>.BroadcastToAllListeners("SetFriendList", ref arrFriendRecords);
		}
	}

	static public void SendRequests(JavaScriptCommunicator.SocialRequest request, string[] sendTo, QuavaVoAPI.SocialRequestSource source)
	{
		_sentRequest = request;
		_sentRequestSource = source;

		FB.AppRequest(request.message, sendTo, string.Empty, null, null, JsonWrapper.Serialize(request.data), request.title, SendRequestsCallback);
	}

	static void SendRequestsCallback(FBResult result)
	{
		if (result.Error != null)
		{
			UnityEngine.Debug.Log("FB SendRequests Error: " + result.Error);
		}
		else
		{
			var response = JsonWrapper.Deserialize<AppRequestResponse>(result.Text);
			// Nothing is logged unless the dialog returned a request ID and at least one
			// recipient.
			if (response != null && !string.IsNullOrEmpty(response.request) && response.to != null && response.to.Length > 0)
			{
				var requestIDs = new System.Collections.Generic.Dictionary<string, string>();
				for (int i = 0, iMax = response.to.Length; i < iMax; ++i)
				{
					// Keys are recipient IDs; values join request and recipient, e.g. request
					// "900" to "a" gives "900_a". A repeated recipient makes Dictionary.Add throw.
					requestIDs.Add(response.to[i], response.request + "_" + response.to[i]);
				}
				Messenger<JavaScriptCommunicator.SocialRequest, System.Collections.Generic.Dictionary<string, string>, QuavaVoAPI.SocialRequestSource>.BroadcastToAllListeners("EndAPI:LogSocialRequest", ref _sentRequest, ref requestIDs, ref _sentRequestSource);
			}
		}
	}

	static public void DeleteRequest(string requestID)
	{
		// No callback is given, so the delete result is neither checked nor logged.
		FB.API("/" + requestID, HttpMethod.DELETE, null, null);
	}

	static public void PostToFeed(JavaScriptCommunicator.SocialStreamPost post)
	{
		// The feed post goes to the logged-in user's own ID, so it needs s_Me set by
		// FinalizeLogin.
		if(s_Me != null && post != null)
		{
			FB.Feed(s_Me.id, string.Empty, post.title, string.Empty, post.message, post.image, string.Empty, post.action, string.Empty, string.Empty, null, PostToFeedCallback);
		}
	}

	static void PostToFeedCallback(FBResult result)
	{
		if (result.Error != null)
		{
			UnityEngine.Debug.Log ("FB PostToFeed Error: " + result.Error);
		}
	}
}
