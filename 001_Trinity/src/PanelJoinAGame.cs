/*
 * Shows or hides the join-a-game panel and its party controls in response to lobby, party and
 * user-data messages. The join and invite buttons are enabled only once user info is reported
 * loaded, either by the query in Start or by the load and refresh messages. Joining a lobby room
 * hides the panel, while leaving one, cancelling the queue or disconnecting while online brings it
 * back, and SetActive transitions only when _IsActive actually changes. Party creation toggles the
 * leave-party control, and invites go through a message box whose accept callback fetches a
 * request ID before sending the invite.
 */
using UnityEngine;
using System;
using QuavaVo.Localization;

public class PanelJoinAGame : PanelUtility
{
	/// <summary>
	/// Copied into _IsActive in Start; SetActive compares against it, so it should match how the
	/// panel starts out on screen.
	/// </summary>
	public bool _ActiveAtStart = true;
	public UIButton _JoinButton;
	public UIButton _InviteToPartyButton;
	public UIButton _LeavePartyButton;
	public UIPanel _LeavePartyPanel;
	
	/// <summary>
	/// Tracked visibility; SetActive skips BringIn or Dismiss when asked for the state already
	/// held.
	/// </summary>
	protected bool _IsActive;
	protected bool _ShipViewed;
	
	public override void OnEnable()
	{
		Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfoComplete);	
		Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);	
		Messenger.AddListener(gameObject, MsgKeys.JoinedLobbyQueue, OnJoinedLobbyQueue);	
		Messenger<bool>.AddListener( gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom );
		Messenger<bool,bool>.AddListener( gameObject, "PartyCreate", OnPartyCreate);
		Messenger<int>.AddListener( gameObject, "ShowPartyInvite", OnShowPartyInvite);
		Messenger.AddListener( gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
		Messenger.AddListener(gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);	
		base.OnEnable();
	}

	public override void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfoComplete);	
		Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);	
		Messenger.RemoveListener(gameObject, MsgKeys.JoinedLobbyQueue, OnJoinedLobbyQueue);	
		Messenger<bool>.RemoveListener( gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom );
		Messenger<bool,bool>.RemoveListener( gameObject, "PartyCreate", OnPartyCreate);
		Messenger<int>.RemoveListener( gameObject, "ShowPartyInvite", OnShowPartyInvite);
		Messenger.RemoveListener( gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
		Messenger.RemoveListener(gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);	
		base.OnDisable();
	}

	public override void Start ()
	{
		// Set before the lobby query below, so OnJoinedLobbyRoom's SetActive call compares against
		// the configured start state.
		_IsActive = _ActiveAtStart;
		base.Start();
		
		bool isLoaded = false;
		// Listeners write the answer into isLoaded through the ref; if none answers it stays false
		// and the buttons stay disabled until a load message arrives.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref isLoaded);
		SetButtonEnableState( isLoaded );
		
		bool isInLobby = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
		if(isInLobby)
		{
			// Already being in a lobby at start is handled like a join message, which hides the
			// panel.
			OnJoinedLobbyRoom( ref isInLobby );
		}
		
	}
	
	public void SetActive(bool Active)
	{
		if(_IsActive != Active)
		{
			_IsActive = Active;
			
			if(_IsActive)
			{
				m_MyUIPanel.BringIn();
			}
			else
			{
				m_MyUIPanel.Dismiss();
			}
		}
	}
	
	public void SetButtonEnableState(bool enabled)
	{
		if(null != _JoinButton)
		{
			_JoinButton.controlIsEnabled = enabled;
		}

		if( null != _InviteToPartyButton )
		{
			_InviteToPartyButton.controlIsEnabled = enabled;
		}
	}
	
	/// <summary>
	/// Without a lobby connection it only shows an error message box with an OK button and empty
	/// callback; when connected it opens the invite panel with InviteToParty_Accept as the
	/// callback.
	/// </summary>
	private void OnInviteToParty()
	{
		bool isConnected = false;
		
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref isConnected);
		if(!isConnected)
		{
			MonoBehaviour callBackObj = this;
	
			string callbackfunc = String.Empty;
			string callBackFuncParam = String.Empty;
			string dialogMessageBoxType = "MessageBox_YesNo";
			string dialogMessageBoxButtonText = "|"+LocalizationManager.Translate("UImainmenuassets_OK");
			string dialogMessageBoxMessage = LocalizationManager.Translate( "Error_Thegamemustbeconnectedtotheserver" );
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref dialogMessageBoxType, ref callBackObj, ref callBackFuncParam, ref callbackfunc, ref dialogMessageBoxMessage, ref dialogMessageBoxButtonText);
			return;
		}
	
		MonoBehaviour callBackObjxx = this;
		string callback = "InviteToParty_Accept";
		
		string callbackParam = string.Empty;
		string dialogMessageBoxType2 = "Panel - Invite To Party";
		Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox", ref dialogMessageBoxType2, ref callBackObjxx, ref callback, ref callbackParam);	
	}
	
	private void InviteToParty_Accept()
	{
		long requestID = 0L;
		// A listener supplies the ID through the ref; zero or less means none was given, and
		// nothing is sent.
		Messenger<long>.BroadcastToAllListeners("GetPartyInviteRequestID", ref requestID);
		
		if(requestID > 0L)
		{
			// now submit the request to the web to establish connection to the private room
			Messenger<long>.BroadcastToAllListeners("RequestInviteToParty", ref requestID);
		}
	}

	protected void OnLeaveParty()
	{
		Messenger.BroadcastToAllListeners("RequestLeaveParty");
	}

	/// <summary>
	/// Prefers the panel's transitions; the bare button is hidden only when no panel is assigned.
	/// </summary>
	protected void ShowLeavePartyButton( bool show )
	{

		if( null != _LeavePartyPanel )
		{
			if( show )
			{
				_LeavePartyPanel.BringIn();
			}
			else
			{
				_LeavePartyPanel.Dismiss();
			}
		}
		else if( null != _LeavePartyButton )
		{
			// Hide takes a hidden flag, hence the negated show.
			_LeavePartyButton.Hide( !show );
		}
	}

	public void OnLoadUserInfoComplete()
	{
		SetButtonEnableState(true);
	}
	
	public void OnJoinedLobbyQueue()
	{
	}
	
	/// <summary>
	/// Not joined hides the leave-party control and shows the panel; joined hides the panel.
	/// </summary>
	public void OnJoinedLobbyRoom(ref bool joined)
	{
		if(!joined)
		{
			ShowLeavePartyButton( false );
			SetActive( true );
		}
		else
		{
			SetActive( false );
		}
	}

	/// <summary>
	/// Only created matters; partyLeader is ignored.
	/// </summary>
	public void OnPartyCreate( ref bool created, ref bool partyLeader )
	{
		ShowLeavePartyButton( created );
	}

	public void OnShowPartyInvite( ref int show )
	{
		// Shows the invite control only for values above 1, so 0 or 1 both hide it.
		ShowPartyInvite( show > 1 );
	}

	protected void ShowPartyInvite( bool show )
	{
		if( null != _InviteToPartyButton )
		{
			// Uses the invite button's own UIPanel for the transition; without one nothing
			// changes.
			UIPanel panel = _InviteToPartyButton.gameObject.GetComponent<UIPanel>();
			if( null != panel )
			{
				if( show )
				{
					panel.BringIn();
				}
				else
				{
					panel.Dismiss();
				}
			}
		}
	}
	
	public void OnCancelledLobbyQueue()
	{
		SetActive( true );
	}
	
	public void OnDisconnectedFromLobby()
	{
		// In offline mode the panel is left as it is, but the invite control is hidden in either
		// case.
		if( !OfflineManager.IsOfflineMode() )
		{
			OnCancelledLobbyQueue();
		}
		ShowPartyInvite( false );
	}
}
