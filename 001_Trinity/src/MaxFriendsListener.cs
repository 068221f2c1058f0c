/*
 * Shows how many open party spots remain, or that the team is full, from the maximum size given by
 * ShowPartyInvite and the team size carried by team add and remove messages. Start asks for party
 * info by broadcasting RequestPartyInfo with this object.
 */
using UnityEngine;

public class MaxFriendsListener : MonoBehaviour 
{
	public SpriteText _maxText;
	
	private int _maxSize;
	private int _teamSize;
	
	private void OnEnable()
    {        
		Messenger<int>.AddListener(gameObject, "ShowPartyInvite", OnShowPartyInvite);
		Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
		Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerAddedToTeam);
		Messenger<bool, bool>.AddListener(gameObject, "PartyCreate", OnPartyCreate);
    }
	
	private void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "ShowPartyInvite", OnShowPartyInvite);
		Messenger<NetworkLobby_Client.PlayerInfo,int>.RemoveListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
		Messenger<NetworkLobby_Client.PlayerInfo,int>.RemoveListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerAddedToTeam);
		Messenger<bool, bool>.RemoveListener(gameObject, "PartyCreate", OnPartyCreate);
	}
	
	private void Start()
	{
		//Needed to wait until everything is up and running before checking to see
		//If the party was up.
		GameObject o = this.gameObject;
		Messenger<GameObject>.BroadcastToAllListeners("RequestPartyInfo", ref o);
	}
	
	private void OnPartyCreate(ref bool inParty, ref bool partyLeader)
	{
		// Not being in a party resets the team size to zero.
		if(!inParty)
		{
			_teamSize = 0;
			UpdateText();
		}
	}
	
	private void OnShowPartyInvite(ref int count)
	{
		_maxSize = count;
		UpdateText();
	}
	
	/// <summary>
	/// Both added and removed messages land here, since each carries the new team size.
	/// </summary>
	private void OnPlayerAddedToTeam(ref NetworkLobby_Client.PlayerInfo info, ref int teamSize)
	{
		_teamSize = teamSize;
		UpdateText();
	}
	
	private void UpdateText()
	{
		int diff = _maxSize - _teamSize;
		// A team size of zero costs one more spot: max 4 with size 0 gives 3 open spots, and max 4
		// with size 3 gives 1.
		if(_teamSize == 0)
			diff--;
		
		if(diff > 0)
		{
			_maxText.Text = LocalizationManager.Translate("UImainmenuassets_OpenSpots") + ": " + diff;
		}
		else
		{
			_maxText.Text = LocalizationManager.Translate("UImainmenuassets_TeamisFull");
		}
	}
}
