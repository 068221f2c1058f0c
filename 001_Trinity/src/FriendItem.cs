/*
 * Drives one friend entry in a friend list. SetFromFriendInfo renders the name, status, portrait
 * and which buttons can be used from a FriendsManager.FriendInfo, and the buttons turn clicks into
 * Messenger broadcasts. Invites are time-limited: SetInviteStatus records when the friend was
 * invited, re-renders, and schedules UpdateInviteStatus to re-render once the window ends so the
 * callback button comes back. Both of these notify the invite-status delegate. Removal goes
 * through a yes/no message box that is handed this component and the RemoveFriend method name.
 */
using UnityEngine;
using System;

public class FriendItem : MonoBehaviour 
{
	public SpriteText			m_FriendName;
	public SpriteText			m_FriendStatus;
	public WebUIImage			m_FriendPortrait;
	public UIPanelManager		m_PopupManager;
	public UIButton				m_BtnAddFriend;
	public UIButton				m_BtnParty;
	public UIButton				m_BtnGift;
	public UIButton				m_BtnRequest;
	public UIButton				m_BtnRemove;
	public UIButton				m_BtnFriendPopupMenu;
	public UIButton				m_BtnCallback;
	
	/// <summary>
	/// ClosePopup dismisses the popup only when the manager's current panel has this name, compared
	/// case-insensitively.
	/// </summary>
	public string				m_PopupPanel				= "Options-Panel";
	/// <summary>
	/// These status keys are passed whole to LocalizationManager.TryTranslate on each refresh.
	/// </summary>
	public string 				m_StatusOnline 				= "[#55ffff]UIMainMenuAssets_online";
	public string 				m_StatusBusy 				= "[#ffff55]UIMainMenuAssets_busy";
	public string				m_StatusOffline				= "[#888888]UImainmenuassets_Offline";
	public string				m_StatusOnTeam				= "[#55ff55]UIMainMenuAssets_onteam";
	public string				m_NamePrefixOnline			= "[#55ffff]";
	public string				m_NamePrefixBusy			= "[#ffff55]";
	public string 				m_NamePrefixOffline			= "[#888888]";
	public string				m_NamePrefixOnTeam			= "[#55ff55]";
	public Color				m_OfflinePortraitColor		= Color.gray;
	/// <summary>
	/// Seconds an invite keeps the callback button off; zero or less makes GetInviteStatus always
	/// false and schedules no re-check.
	/// </summary>
	public float				m_DisableButtonAfterInviteDuration = 10.0f;
	
	protected FriendsManager.FriendInfo m_FriendInfo;
	protected ButtonPressDelegate 		m_BtnPressDelegate;
	protected ButtonPressDelegate		m_InviteStatusDelegate;
	protected bool						m_Invited = false;
	protected float						m_InviteTime = 0.0f;
	
	private void Awake()
	{
		if (null != m_BtnAddFriend)
		{
			// Handlers are bound by name string, so renaming one of the On... methods unbinds its
			// button.
			m_BtnAddFriend.scriptWithMethodToInvoke = this;
			m_BtnAddFriend.methodToInvoke = "OnBtnAddFriend";
		}
		
		if (null != m_BtnParty)
		{
			m_BtnParty.scriptWithMethodToInvoke = this;
			m_BtnParty.methodToInvoke = "OnBtnParty";
		}
		
		if(null != m_BtnGift)
		{
			m_BtnGift.scriptWithMethodToInvoke = this;
			m_BtnGift.methodToInvoke = "OnBtnGift";
		}
		
		if (null != m_BtnRequest)
		{
			m_BtnRequest.scriptWithMethodToInvoke = this;
			m_BtnRequest.methodToInvoke = "OnBtnRequest";
		}
		
		if (null != m_BtnRemove)
		{
			m_BtnRemove.scriptWithMethodToInvoke = this;
			m_BtnRemove.methodToInvoke = "OnBtnRemove";
		}
		
		if (null != m_BtnCallback)
		{
			m_BtnCallback.scriptWithMethodToInvoke = this;
			m_BtnCallback.methodToInvoke = "OnBtnCallback";
		}
		
		if (m_BtnFriendPopupMenu != null)
		{
			// Stays disabled until SetFromFriendInfo enables it for an online friend.
			m_BtnFriendPopupMenu.controlIsEnabled = false;
		}
	}

	public void	SetFromFriendInfo(FriendsManager.FriendInfo info)
	{
		m_FriendInfo = info;
		
		// On team outranks online. An online friend shows as online only when invitable and
		// otherwise as busy; everyone else is offline. The status text below is picked the same
		// way.
		string prefix = info.OnTeam ? m_NamePrefixOnTeam : (info.Online ? (info.CanBeInvited ? m_NamePrefixOnline : m_NamePrefixBusy) : m_NamePrefixOffline);
		// getting the string like this, we make it even possible to switch the language on the fly
		string statusString	= LocalizationManager.TryTranslate(info.OnTeam ? m_StatusOnTeam : (info.Online ? (info.CanBeInvited ? m_StatusOnline : m_StatusBusy) : m_StatusOffline));
		if (null != m_FriendName)
		{
			string friendName;
			// App users with a non-empty handle show the handle; everyone else shows first and
			// last name.
			if(info.Record.IsAppUser && !string.IsNullOrEmpty(info.Record.Handle))
			{
				friendName = prefix + info.Record.Handle;
			}
			else 
			{
			 	friendName = prefix + info.Record.FirstName + " " + info.Record.LastName;
			}
			
			if (m_FriendName.Text != friendName)
			{
				m_FriendName.Text = friendName;
			}
		}
			
		if (null != m_FriendStatus && m_FriendStatus.Text != statusString)
		{
			m_FriendStatus.Text = statusString;
		}
			
		if (null != m_FriendPortrait)
		{
			if (info.Online)
			{
				m_FriendPortrait.EndColor = Color.white;
			}
			else
			{
				m_FriendPortrait.EndColor = m_OfflinePortraitColor;
			}
			// The image URL is reloaded on every refresh, including refreshes triggered by invite
			// status.
			m_FriendPortrait.LoadImage(info.Record.ImageUrl);
		}
		if (null != m_BtnFriendPopupMenu)
		{
			m_BtnFriendPopupMenu.controlIsEnabled = info.Online;
		}
		if (null != m_BtnRemove)
		{
			m_BtnRemove.controlIsEnabled = info.Record.IsNeighborOnly;
		}
		
		if (null != m_BtnCallback)
		{
			// Example: for a friend invited at time 100 with a 10 second window, the button stays
			// off until the scheduled refresh at 110.1 finds the invite expired.
			m_BtnCallback.controlIsEnabled = info.Online && !info.OnTeam && info.CanBeInvited && !GetInviteStatus();
		}
		
		if(null != m_BtnRequest)
		{
			m_BtnRequest.controlIsEnabled = !info.Record.IsNeighborOnly; // only real friends can send request
			
			// A disabled button is also dimmed to 0.4 alpha on its sprites and text.
			if(!m_BtnRequest.controlIsEnabled)
				Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(m_BtnRequest.gameObject, 0.4f);
		}
		if (null != m_BtnGift)
		{
			m_BtnGift.controlIsEnabled = !info.Record.IsNeighborOnly; // only real friends can send gifts
				
			if(!m_BtnGift.controlIsEnabled)
				Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(m_BtnGift.gameObject, 0.4f);
		}
	}

	public void SetCallback(ButtonPressDelegate callback)
	{
		m_BtnPressDelegate = callback;
	}

	public void SetInviteStatus(bool invited)
	{
		m_Invited = invited;
		
		if (invited)
		{
			m_InviteTime = Time.time;
		}
		if (null != m_FriendInfo)
		{
			SetFromFriendInfo(m_FriendInfo);
		}
		
		// Cancelling first restarts the window on a repeat invite. The extra 0.1 seconds makes the
		// re-check land after GetInviteStatus has turned false.
		CancelInvoke("UpdateInviteStatus");
		if (m_DisableButtonAfterInviteDuration > 0.0f)
		{
			Invoke("UpdateInviteStatus", m_DisableButtonAfterInviteDuration + 0.1f);
		}
		
		if (null != m_InviteStatusDelegate)
		{
			m_InviteStatusDelegate.Invoke(this, m_FriendInfo);
		}
	}

	public bool GetInviteStatus()
	{
		// True only while the window runs: an invite at time 100 with a duration of 10 gives true
		// at 109.9 and false at 110.
		return m_Invited && Time.time - m_InviteTime < m_DisableButtonAfterInviteDuration;
	}

	public void SetInviteStatusCallback(ButtonPressDelegate callback)
	{
		m_InviteStatusDelegate = callback;
	}

	private void ClosePopup()
	{
		if (null != m_PopupManager)
		{
			if (!string.IsNullOrEmpty(m_PopupPanel) && null != m_PopupManager.CurrentPanel && String.Equals(m_PopupManager.CurrentPanel.name, m_PopupPanel, StringComparison.CurrentCultureIgnoreCase))
			{
				m_PopupManager.Dismiss();
			}
		}
	}
	
	private void UpdateInviteStatus()
	{
		if (null != m_FriendInfo)
		{
			SetFromFriendInfo(m_FriendInfo);
		}
		
		if (null != m_InviteStatusDelegate)
		{
			m_InviteStatusDelegate.Invoke(this, m_FriendInfo);
		}
	}
	
	// Friend Item popup menu button callbacks.
	private void OnBtnAddFriend()
	{
		// Bring up friend invitation panel.
		Messenger.BroadcastToAllListeners("DisplayFriendInvite");
		ClosePopup();
	}
	
	private void OnBtnParty()
	{
		// Only online, invitable friends get a party request, keyed by account ID; the popup
		// closes either way.
		if (null != m_FriendInfo && m_FriendInfo.Online && m_FriendInfo.CanBeInvited)
		{
			Messenger<long>.BroadcastToAllListeners("RequestInviteToParty", ref m_FriendInfo.Record.EndAccountID);
		}
		ClosePopup();
	}
	
	private void OnBtnGift()
	{
		if (null != m_FriendInfo)
		{
			Messenger<string>.BroadcastToAllListeners("RequestFriendGift", ref m_FriendInfo.Record.PlatformUserID);
		}
		ClosePopup();
	}
	
	private void OnBtnRequest()
	{
		if (null != m_FriendInfo)
		{
			Messenger<string>.BroadcastToAllListeners("RequestFriendEndorsement", ref m_FriendInfo.Record.PlatformUserID);
		}
		ClosePopup();
	}
	
	private void OnBtnRemove()
	{
		ClosePopup();
		
		MonoBehaviour callback = this;
		string callbackMethod = "RemoveFriend";
		string additionalData = string.Empty;
		string key = "MessageBox_YesNo";
		string arg1 = "Remove this player from your Dragons and Titans Friend?";
		string arg2 = "Yes|No";
		// The message box gets this component and the name RemoveFriend as its callback, so
		// RemoveFriend is reached by name from there.
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref key, ref callback, ref callbackMethod, ref additionalData, ref arg1, ref arg2);
	}
	
	private void OnBtnCallback()
	{
		if (null != m_BtnPressDelegate)
		{
			m_BtnPressDelegate.Invoke(this, m_FriendInfo);
		}
	}
	
	private void RemoveFriend()
	{
		// We need to send also to the server this remove, so friend sees that we removed him/her
		string toPlayerID = string.Empty;
		QuavaVoAPIModels.UserRecord myUserRecord = null;
		// A listener must fill myUserRecord through the ref before the next line reads its
		// PlatformUserID.
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref myUserRecord);
		toPlayerID = myUserRecord.PlatformUserID;
		
		// The server removal gets the friend's ID and this player's own ID; the local
		// OnRemoveFriend broadcast uses the friend's account ID.
		Messenger<string, string>.BroadcastToAllListeners("EndAPI:RemoveNeighborPlayer", ref m_FriendInfo.Record.PlatformUserID, ref toPlayerID);
		Messenger<long>.BroadcastToAllListeners("OnRemoveFriend", ref m_FriendInfo.Record.EndAccountID);
	}
	
	/// <summary>
	/// Signature shared by the button-press and invite-status callbacks.
	/// </summary>
	public delegate void ButtonPressDelegate(FriendItem item, FriendsManager.FriendInfo info);
}
