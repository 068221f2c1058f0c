/*
 * Keeps a cache of the player's platform friends, keyed by platform user ID, and tells the rest of
 * the game about their online, invitable and team status through Messenger events. A friend list
 * is either pushed through "SetFriendList" or pulled from the EndAPI once loading completes.
 * Entries missing from a new list are dropped. For app-user friends, lobby status is requested at
 * most once per status interval, both on refresh and from a repeating timer. "LobbyPlayerStatus"
 * replies update the cache, fill the account-ID map and broadcast "FriendStatusUpdate" only when
 * something changed.
 */
using UnityEngine;
using System.Collections.Generic;
using QuavaVo.Localization;



public class FriendsManager : MonoBehaviour
{
	
	
	/// <summary>
	/// Time.time of the last GetFriends call; zero means none yet, so the first refresh always
	/// fetches.
	/// </summary>
	protected float _LastFriendRequest = 0.0f;
	/// <summary>
	/// Minimum seconds between status requests for one friend; the repeating timer fires every this
	/// plus one, so 10 seconds by default.
	/// </summary>
	protected float _FriendStatusSpazTimer = 9.0f;
	protected float _FriendListSpazTimer = 10.0f;
	/// <summary>
	/// Account IDs from the last RequestFriendStatus, used when SendFriendStatusUpdate gets no
	/// list; null until the first request.
	/// </summary>
	protected long[] _RequestedStatusList;
	/// <summary>
	/// Locales whose localized options were already requested; never cleared, so each locale loads
	/// at most once.
	/// </summary>
	protected List<Locale> _FriendLocales = new List<Locale>();
	/// <summary>
	/// Prevents listeners from being added or removed twice.
	/// </summary>
	protected bool _Enabled = false;

	protected bool m_LocalPlayerInTeam = false;
	
	protected Dictionary<string, FriendInfo> _CachedFriendsList = new Dictionary<string, FriendInfo>();
	/// <summary>
	/// Account ID to platform user ID, filled from status replies so lookups by account ID alone
	/// can reach the cache.
	/// </summary>
	protected Dictionary<long, string> _EndAccountIDMap = new Dictionary<long, string>();
	
	[System.Serializable]
	public class FriendInfo
	{
		public bool Online;
		public bool CanBeInvited;
		/// <summary>
		/// Time.time of the last status request or reply; starting at zero makes the first refresh
		/// request status.
		/// </summary>
		public float LastChecked;
		/// <summary>
		/// Makes the next status reply broadcast even if Online and CanBeInvited are unchanged.
		/// </summary>
		public bool NeedsStatus;
		public QuavaVoAPIModels.FriendRecord Record;
		public bool OnTeam;
	}
	
	public class AllFriendInfo
	{
		public Dictionary<string, FriendInfo> List;
	}
	
	void Awake()
	{
	}
	
	void OnEnable()
	{
		if (_Enabled == true)
		{
			return;
		}
		
		_Enabled = true;
		
		// Handlers take ref parameters so query events like this one can write their answer back
		// to the caller.
		Messenger<FriendsManager.AllFriendInfo>.AddListener(gameObject, "GetAllFriendInfo", OnGetAllFriendInfo);
		Messenger.AddListener(gameObject, "EndAPI:LoadFriendsComplete", OnLoadFriendsComplete);
		Messenger<long, bool, bool, string, string>.AddListener(gameObject, "LobbyPlayerStatus", OnLobbyPlayerStatus);
		Messenger<long[]>.AddListener(gameObject, MsgKeys.RequestFriendStatus, OnRequestFriendStatus);
		Messenger.AddListener(gameObject, "RequestFriendRefresh", OnRequestFriendRefresh);
		Messenger<QuavaVoAPIModels.FriendRecord[]>.AddListener(gameObject, "SetFriendList", OnSetFriendList);		
		Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
		Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);
		Messenger<bool, bool>.AddListener(gameObject, MsgKeys.PartyCreate, OnPartyCreate);
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<long,bool>.AddListener(gameObject, MsgKeys.GetAlreadyFriended, OnGetAlreadyFriend);
		
		RequestFriendRefresh();
		
		InvokeRepeating("UpdateAllStatus", _FriendStatusSpazTimer + 1.0f, _FriendStatusSpazTimer + 1.0f);
	}
	
	void OnDisable()
	{
		if (_Enabled == false)
		{
			return;
		}
		
		_Enabled = false;
		
		Messenger<FriendsManager.AllFriendInfo>.RemoveListener(gameObject, "GetAllFriendInfo", OnGetAllFriendInfo);
		Messenger.RemoveListener(gameObject, "EndAPI:LoadFriendsComplete", OnLoadFriendsComplete);
		Messenger<long, bool, bool, string, string>.RemoveListener(gameObject, "LobbyPlayerStatus", OnLobbyPlayerStatus);
		Messenger<long[]>.RemoveListener(gameObject, MsgKeys.RequestFriendStatus, OnRequestFriendStatus);
		Messenger.RemoveListener(gameObject, "RequestFriendRefresh", OnRequestFriendRefresh);
		Messenger<QuavaVoAPIModels.FriendRecord[]>.RemoveListener(gameObject, "SetFriendList", OnSetFriendList);	
		Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
		Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);
		Messenger<bool, bool>.RemoveListener(gameObject, MsgKeys.PartyCreate, OnPartyCreate);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<long,bool>.RemoveListener(gameObject, MsgKeys.GetAlreadyFriended, OnGetAlreadyFriend);
		
		// Stops the status timer so a later OnEnable does not run a second timer alongside it.
		CancelInvoke();
	}
	
	void OnGetAllFriendInfo(ref AllFriendInfo all)
	{
		all = new AllFriendInfo();
		// Hands out the live dictionary, so callers see and share later changes.
		all.List = _CachedFriendsList;
	}
	
	void OnLoadFriendsComplete()
	{
		QuavaVoAPIModels.FriendList flist = null;
		// The list comes back through the ref argument; if no listener fills it, nothing changes.
		Messenger<QuavaVoAPIModels.FriendList>.BroadcastToAllListeners("EndAPI:GetFriends", ref flist);
		
		if (flist != null && flist.FriendInfo != null)
		{
			QuavaVoAPIModels.FriendRecord[] array = flist.FriendInfo.ToArray();
			OnSetFriendList(ref array);
		}
	}
	
	void OnSetFriendList(ref QuavaVoAPIModels.FriendRecord[] friendList)
	{
		//add any missing friends
		Debug.Log("Setting Friend List: " + (friendList != null ? friendList.Length : 0) + " friends");
		List<string> currentFriends = new List<string>();
		FriendsManager.FriendInfo info;
		
		foreach (QuavaVoAPIModels.FriendRecord record in friendList)
		{				
			// Known friends keep their FriendInfo and stored Record; only new IDs take the
			// incoming record.
			if (_CachedFriendsList.TryGetValue(record.PlatformUserID, out info) == false)
			{
				info = new FriendInfo();
				info.Record = record;
				_CachedFriendsList.Add(record.PlatformUserID, info);
			}
			
			currentFriends.Add(record.PlatformUserID);
		}
		
		//delete any old stale friends
		List<string> keys = new List<string>(_CachedFriendsList.Keys);
		foreach (string key in keys)
		{
			if (currentFriends.Contains(key) == false)
			{
				_CachedFriendsList.Remove(key);
			}
		}
		
		RefreshFriendsList();
	}
	
	void OnLobbyPlayerStatus(ref long accountID, ref bool online, ref bool canBeInvited, ref string platformUserID, ref string handle)
	{
		FriendInfo info;
		// An empty platform ID falls back to the account-ID map; otherwise the platform ID
		// decides.
		if (TryGetFriendInfo(accountID, platformUserID, out info) == true)
		{
			info.LastChecked = Time.time;
			
			if (!string.IsNullOrEmpty(handle))
			{
				info.Record.Handle = handle;
			}	
			
			if (accountID > 0 && info.Record.EndAccountID != accountID)
			{
				info.Record.EndAccountID = accountID;
			}
			
			// Example: a reply with account 42 for friend "p1", stored as 0, sets the record to 42
			// and maps 42 to "p1".
			if (info.Record.EndAccountID > 0 && _EndAccountIDMap.ContainsKey(accountID) == false)
			{
				_EndAccountIDMap.Add(accountID, info.Record.PlatformUserID);
			}
			
			// NeedsStatus is set when a refresh requested status, so the first reply after it
			// always broadcasts.
			if (info.NeedsStatus || info.Online != online || info.CanBeInvited != canBeInvited)
			{
				info.NeedsStatus = false;
				info.Online = online;
				info.CanBeInvited = canBeInvited;
				SendFriendStatusUpdate(new long[] {accountID});
			}
		}
	}
	
	bool TryGetFriendInfo(long endAccountID, string platformUserID, out FriendInfo friendInfo)
	{
		friendInfo = null;
		
		// TryGetValue leaves platformUserID null when the account ID is unknown, which then fails
		// the check below.
		if (endAccountID > 0 && string.IsNullOrEmpty(platformUserID))
		{
			_EndAccountIDMap.TryGetValue(endAccountID, out platformUserID);
		}		
		if (platformUserID != null)
		{
			return _CachedFriendsList.TryGetValue(platformUserID, out friendInfo);			
		}
			
		return false;
	}
	
	void OnRequestFriendStatus(ref long[] friends)
	{
		_RequestedStatusList = friends;
		RefreshFriendsList();
	}
	
	void OnRequestFriendRefresh()
	{
		RequestFriendRefresh();
	}
	
	void OnPlayerAddedToTeam(ref NetworkLobby_Client.PlayerInfo pInfo, ref int partySize)
	{
		FriendInfo info;
		// Team events carry only the account ID, so only friends already mapped by a status reply
		// are found.
		if (TryGetFriendInfo(pInfo.Uid, null, out info) == true)
		{
			if (!info.OnTeam)
			{
				info.OnTeam = true;
				SendFriendStatusUpdate(new long[] {pInfo.Uid});
			}
		}
	}
	
	void OnPlayerRemovedFromTeam(ref NetworkLobby_Client.PlayerInfo pInfo, ref int partySize)
	{
		FriendInfo info;
		if (TryGetFriendInfo(pInfo.Uid, null, out info) == true)
		{
			if (info.OnTeam)
			{
				info.OnTeam = false;
				SendFriendStatusUpdate(new long[] {pInfo.Uid});
			}
		}
	}
	
	//because people leave the team during page setup- followers and leader
	void OnPartyCreate(ref bool partyJoined, ref bool teamLeader)
	{
		// Clears every team flag and broadcasts the affected IDs once; later PlayerAddedToTeam
		// events rebuild the flags.
		m_LocalPlayerInTeam = partyJoined;
		
		List<long> sendFriendStatusList = new List<long>();
		foreach (FriendInfo info in _CachedFriendsList.Values)
		{
			if (info.OnTeam)
			{
				info.OnTeam = false;
				sendFriendStatusList.Add(info.Record.EndAccountID);
			}
		}
		
		if (sendFriendStatusList.Count > 0)
		{
			SendFriendStatusUpdate(sendFriendStatusList.ToArray());
		}
	}
	
	void OnJoinedLobbyRoom(ref bool joinedLobby)
	{
		if (joinedLobby == false)
		{
			//clean up our friends
			bool partyJoined = false;
			bool leader = false;
			// Leaving the lobby reuses the party reset with both flags false.
			OnPartyCreate(ref partyJoined, ref leader);
		}
	}
	
	void OnGetAlreadyFriend(ref long endID, ref bool isFriended)
	{
		// True only while the account ID maps to a friend still in the cache.
		isFriended = false;
		
		FriendInfo info;
		if (TryGetFriendInfo(endID, null, out info) == true)
		{
			isFriended = true;
		}
	}
	
	void RequestFriendRefresh()
	{		
		//only refresh friends from scratch every so often
		if (_LastFriendRequest <= float.Epsilon || (Time.time - _LastFriendRequest) >= _FriendListSpazTimer)
		{
			// Example: with a 10-second interval, calls at 3 and 8 seconds fetch only at 3; the
			// status refresh below still runs each time.
			_LastFriendRequest = Time.time;
			JavaScriptCommunicator.GetFriends();
		}
		
		//we don't want to call refresh on the platform friends until the user accounts are loaded
		bool loaded = false;
		// The answer comes back through the ref flag; it stays false if no listener replies.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref loaded);
		if (loaded == true)
		{
			RefreshFriendsList();
		}
	}
	
	void RefreshFriendsList()
	{
		if (_CachedFriendsList != null)
		{
			float t = Time.time;
			
			foreach (FriendInfo info in _CachedFriendsList.Values)
			{
				Locale friendLocale = LocalizationManager.GetLocaleFromString(info.Record.Locale);
				if (_FriendLocales.Contains(friendLocale) == false)
				{
					//the locales aren't in there if they don't exist
					_FriendLocales.Add(friendLocale);
					
					if (friendLocale != LocalizationManager.CurrentLocale)
					{
						//we load the requests, which includes the feed if it is enabled, localized for their language
						string localtype = "requests,feedposts";
						// Requests options in the friend's locale, only when it differs from the
						// player's current one.
						Messenger<string, Locale>.BroadcastToAllListeners("EndAPI:LoadLocalOptions", ref localtype, ref friendLocale);
					}
				}
				
				if (info.Record.IsAppUser == true)
				{
					//our native team members will not get a status call
					info.NeedsStatus = (t - info.LastChecked) >= _FriendStatusSpazTimer;
					
					if (info.NeedsStatus == true)
					{
						RequestLobbyPlayerStatus(info.Record.EndAccountID, info.Record.PlatformUserID);
						info.LastChecked = t;
					}
				}
			}
		}
		
		// Broadcasts with the last requested ID list.
		SendFriendStatusUpdate();
	}

	//gets the status of our cached friends as frequently as possible as they come online

	void UpdateAllStatus()
	{		
		if (_CachedFriendsList == null)
		{
			return;
		}
		
		float t = Time.time;
		
		// Unlike RefreshFriendsList, NeedsStatus is not set here, so replies broadcast only when
		// online or invite state changed.
		foreach (KeyValuePair<string, FriendInfo> kvp in _CachedFriendsList)
		{
			if (kvp.Value.Record.IsAppUser == false)
			{
				continue;
			}
			
			FriendInfo info = kvp.Value;
			
			if (t - info.LastChecked >= _FriendStatusSpazTimer)
			{
				RequestLobbyPlayerStatus(info.Record.EndAccountID, info.Record.PlatformUserID);
				info.LastChecked = t;
			}
		}
	}
	
	void RequestLobbyPlayerStatus(long endAccountID, string platformUserID)
	{
		// An account ID of zero or less is treated as unknown, so the request goes by platform ID,
		// whose reply can supply it.
		if (endAccountID > 0)
		{				
			Messenger<long>.BroadcastToAllListeners("RequestLobbyPlayerStatus", ref endAccountID);
		}
		else //no account id, need to ask platform
		{
			Messenger<string>.BroadcastToAllListeners("RequestLobbyPlayerStatusByPlatformID", ref platformUserID);
		}
	}
	
	void SendFriendStatusUpdate(long[] idList = null)
	{
		if (idList == null)
		{
			// Null until a status request arrives, in which case listeners receive null.
			idList = _RequestedStatusList;
		}
			
		Messenger<long[]>.BroadcastToAllListeners("FriendStatusUpdate", ref idList);
	}
    
}
