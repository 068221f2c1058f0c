/*
 * Runs the room side of the lobby's matchmaking. It hands game servers to rooms, counts and times
 * queued clients, and decides each update when a room may launch. UpdateRooms checks each room for
 * enough clients, a server and even teams, runs a full-room timer and then an imminent-launch
 * timer, and, when the latter expires, tells the server to load the zone and sends it the
 * serialized humans plus generated bots. After launch it moves the server from the assigned list
 * to the active list and drops the room. UpdatePreRooms moves ready solo clients and fully ready
 * parties into the queue. Servers pass between the empty, assigned and active dictionaries;
 * ServerCheck asks for more processes when a machine has no empty server, and disconnect cleanup
 * removes a server from whichever list holds it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using QuavaVoAPIModels;

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
	/// <summary>
	/// Returns true if we are not full or can successfully be merged with the party, else false.
	/// </summary>
	private bool ProcessAddPartyToRoom(ClientInfo client, ref int skipPartyIndex, int j, RoomInfo room, int roomRating, bool newbQueueMerged, List<ClientInfo> clientList, List<ClientInfo> clientsToAdd, ref int clientsAddCount)
	{
		// Only a party at or above m_MinPartySizeForForcedMatchups that has waited less than
		// m_LargePartyWaitTimeThreshold, and only while skipPartyIndex is still -1, tries forced
		// pairing; anything else returns true. skipPartyIndex is shared with the caller: -1 means
		// no pairing yet, -2 means the room already holds a large party, and any other value is
		// the clientList index of the leader that was added.
		if (client.Party != null && skipPartyIndex == -1 && client.PartySize >= m_MinPartySizeForForcedMatchups && (Time.time - client.TimeQueued) < m_LargePartyWaitTimeThreshold)
		{
			foreach (ClientInfo r in room.Clients)
			{
				// if this party is already in this room, skip all parties following it in the list
				if (r.Party != null && r.PartySize >= m_MinPartySizeForForcedMatchups)
				{
					// Setting -2 skips the search below and makes the method return true.
					skipPartyIndex = -2;
					break;
				}
			}
			
			if (skipPartyIndex == -1)
			{
				// Only entries after j are scanned, so a party pairs with leaders later in the
				// list. The loop does not stop after a match, so several parties may be added, and
				// skipPartyIndex keeps the index of the last one.
				for (int k = j+1; k < clientList.Count; k++)
				{
					ClientInfo c = clientList[k];
					
					// if this is a party, and we have the party leader...
					if (c.Party != null && c == c.Party.Leader)
					{
						if (c.PartySize >= m_MinPartySizeForForcedMatchups && PartyWillFitInRoom(client.PartySize, clientsToAdd, room, c.PartySize))
						{
							if (!CheckClientRoomRating(roomRating, room, c, newbQueueMerged))
							{
								// A leader whose rating doesn't suit the room is passed over and
								// the scan goes on.
								continue;
							}
							
							AddClientToList(c, clientsToAdd, ref clientsAddCount);
							skipPartyIndex = k;
						}
					}
				}
			}
			
			// False only when forced pairing was tried and no party was added. Example: party of
			// 4, threshold 3, queued 10 s with a 30 s limit, and no later leader fits, so the
			// result is false.
			if (skipPartyIndex == -1)
			{
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Rebuilds the room's per-selection sets of auto-set option IDs; the array slot is the
	/// SelectionType value (ship, weapon, avatar).
	/// </summary>
	private void GetAvailableShipsForRoom( RoomInfo room )
	{
		FetchAvailableShipOptions( SelectionType.Ship, "ship", room );
		FetchAvailableShipOptions( SelectionType.Weapon, "weapon", room );
		FetchAvailableShipOptions( SelectionType.Avatar, "avatar", room );
	}
	
	private void InitAvailableShips()
	{
		InitAvailableShipOptions( SelectionType.Ship, "ship" );
		InitAvailableShipOptions( SelectionType.Weapon, "weapon" );
		InitAvailableShipOptions( SelectionType.Avatar, "avatar" );
	}
	
	/// <summary>
	/// Adds auto-set IDs into the shared m_GlobalAvailableShips slot for this type. Nothing is
	/// cleared first, so IDs from earlier calls remain.
	/// </summary>
	private void InitAvailableShipOptions( SelectionType sel, string optionType )
	{
		Dictionary<int, Option> opOpt = null;
		// The option table comes back through a messenger broadcast whose listener fills opOpt by
		// ref.
		Messenger<string, Dictionary<int,Option>>.BroadcastToAllListeners( "EndAPI:GetOptionsByType", ref optionType, ref opOpt);
		
		foreach (Option opt in opOpt.Values)
		{
			if (opt.AutoSet)
			{
				m_GlobalAvailableShips[(int)sel].Add( opt.OptionID );
			}
		}
	}
	
	private void FetchAvailableShipOptions( SelectionType sel, string optionType, RoomInfo room )
	{
		// A fresh set replaces the room's old one, so only the current auto-set options remain.
		room.AvailableShips[(int)sel] = new HashSet<int>();
		
		Dictionary<int, Option> opOpt = null;
		Messenger<string, Dictionary<int,Option>>.BroadcastToAllListeners( "EndAPI:GetOptionsByType", ref optionType, ref opOpt);
		
		foreach (Option opt in opOpt.Values)
		{
			if (opt.AutoSet)
			{
				room.AvailableShips[(int)sel].Add( opt.OptionID );
			}
		}
	}
	
	private bool GetServerForRoom( RoomInfo room )
	{
		// Takes whichever server the enumeration yields first, moves it from empty to assigned and
		// returns at once. Returning right after the Remove means the modified dictionary is never
		// enumerated further. Returns false when no empty server exists.
		foreach (ServerInfo server in m_EmptyServerList.Values)
		{
			m_EmptyServerList.Remove( server.Peer );
			m_AssignedServerList.Add( server.Peer, server );

			room.Server = server;
			return true;
		}
		return false;
	}
	
	private void RemoveServerFromRoom( RoomInfo room )
	{
		// Clearing the server also cancels both timers; UpdateRooms will not start the room until
		// it holds a server again.
		if (null != room && null != room.Server)
		{
			room.Server = null;
			CancelRoomTimers( room );
		}
	}
	
	private int GetNumConnectedClients( Dictionary<uLink.NetworkPeer, ClientInfo> clientList )
	{
		int count = 0;
		foreach (ClientInfo client in clientList.Values)
		{
			if (IsConnected(client.Peer))
			{
				count ++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Same count as the overload above, restricted to clients queued for the given match type.
	/// </summary>
	private int GetNumConnectedClients( Dictionary<uLink.NetworkPeer, ClientInfo> clientList, MatchTypes queueType )
	{
		int count = 0;
		foreach (ClientInfo client in clientList.Values)
		{
			if (IsConnected(client.Peer) && client.QueueType == queueType)
			{
				count ++;
			}
		}
		return count;
	}
	
	private void AddUserWaitTime( float WaitTime )
	{
		// Keeps a sliding window of the last m_ClientsInAvgWaitTime waits; with a window of 3
		// holding 5, 7, 9, adding 11 leaves 7, 9, 11.
		m_LastUserWaitTime.Enqueue( WaitTime );
		if (m_LastUserWaitTime.Count > m_ClientsInAvgWaitTime)
		{
			m_LastUserWaitTime.Dequeue();
		}
	}
	
	private float GetAvgUserWaitTime()
	{
		float Avg = 0f;
		// An empty window yields 0 instead of dividing by zero; 7, 9, 11 averages to 9.
		if (m_LastUserWaitTime.Count > 0)
		{
			foreach( float f in m_LastUserWaitTime )
			{
				Avg += f;
			}
			
			Avg /= m_LastUserWaitTime.Count;
		}
		
		return Avg;
	}

	private float GetLongestPlayerQueueTime()
	{
		float cTime;
		float Max = 0f;
		// Searches both the level-1 queue and the main queue and returns seconds since the
		// earliest TimeQueued, or 0 when both are empty.
		foreach (ClientInfo client in m_QueuedClientListLevel1.Values)
		{
			cTime = Time.time - client.TimeQueued;
			if (cTime > Max)
			{
				Max = cTime;
			}
		}

		foreach (ClientInfo client in m_QueuedClientList.Values)
		{
			cTime = Time.time - client.TimeQueued;
			if (cTime > Max)
			{
				Max = cTime;
			}
		}

		return Max;
	}
	
	private int GetNumberInTier( int clientRating, Dictionary<uLink.NetworkPeer, ClientInfo> QueuedClientList )
	{
		// Finds the highest threshold at or below the rating and the lowest above it, which works
		// even if m_RatingThresholdValues is unsorted. Example: thresholds 1000, 1500, 2000 and
		// rating 1600 give bounds 1500 and 2000, so clients rated 1500–1999 count. With no
		// thresholds the bounds stay at int min and max, so every PVP client counts.
		int nextTierMin = int.MaxValue;
		int prevTierMin = int.MinValue;
		
		for (int i = 0; i < m_RatingThresholdValues.Count; i++)
		{
			if (clientRating < m_RatingThresholdValues[i])
			{
				if( m_RatingThresholdValues[i] < nextTierMin )
				{
					nextTierMin = m_RatingThresholdValues[i];
				}
			}
			else
			{
				// value is <= clientRating (separating tiers)
				if( m_RatingThresholdValues[i] > prevTierMin )
				{
					prevTierMin = m_RatingThresholdValues[i];
				}
			}
		}
		
		int count = 0;
		foreach (ClientInfo client in QueuedClientList.Values)
		{
			// Only PVP and PVP_WITH_AI clients are counted; co-op queues are ignored.
			if (client.QueueType != NetworkLobbyBase.MatchTypes.PVP && client.QueueType != NetworkLobbyBase.MatchTypes.PVP_WITH_AI)
			{
				continue;
			}
			
			if (client.Rating >= prevTierMin && client.Rating < nextTierMin)
			{
				count ++;
			}
		}
		return count;
	}
	
	private int GetMinClientsForRoomCreate( NetworkLobbyBase.MatchTypes matchType)
	{
		// A positive per-match override, indexed by the enum value, wins. Otherwise PVP types use
		// the base value, COOP and COOP_WITH_AI use half rounded up (5 becomes 3), COOP_TEAM_ONLY
		// needs 1, and any other type falls back to the base value.
		if ( m_MinClientsForRoomCreateByMatch[(int)matchType] > 0 ) return m_MinClientsForRoomCreateByMatch[(int)matchType];

		switch(matchType)
		{
			case NetworkLobbyBase.MatchTypes.PVP:
			case NetworkLobbyBase.MatchTypes.PVP_WITH_AI:
			{
				return m_MinClientsForRoomCreate;
			}
			case NetworkLobbyBase.MatchTypes.COOP:
			case NetworkLobbyBase.MatchTypes.COOP_WITH_AI:
			{
				return Mathf.CeilToInt( m_MinClientsForRoomCreate * .5f );
			}
			case NetworkLobbyBase.MatchTypes.COOP_TEAM_ONLY:
			{
				return 1;
			}
		}
		
		return m_MinClientsForRoomCreate;
	}

	private int GetMinClientsForMatchStart( NetworkLobbyBase.MatchTypes matchType)
	{
		// Same rules as room creation, built on m_MinClientsForMatchStart; a base of 8 gives co-op
		// 4.
		if ( m_MinClientsForMatchStartByMatch[(int)matchType] > 0 ) return m_MinClientsForMatchStartByMatch[(int)matchType];

		switch(matchType)
		{
			case NetworkLobbyBase.MatchTypes.PVP:
			case NetworkLobbyBase.MatchTypes.PVP_WITH_AI:
			{
				return m_MinClientsForMatchStart;
			}
			case NetworkLobbyBase.MatchTypes.COOP:
			case NetworkLobbyBase.MatchTypes.COOP_WITH_AI:
			{
				return Mathf.CeilToInt( m_MinClientsForMatchStart * .5f );
			}
			case NetworkLobbyBase.MatchTypes.COOP_TEAM_ONLY:
			{
				return 1;
			}
		}
		
		return m_MinClientsForMatchStart;
	}
	
	private int GetMaxClientsForMatch( NetworkLobbyBase.MatchTypes matchType)
	{
		// No per-match override here. All three co-op types get half the cap rounded up (10
		// becomes 5); CreateBotsForRoom uses this cap to decide how many bots to add.
		switch(matchType)
		{
			case NetworkLobbyBase.MatchTypes.PVP:
			case NetworkLobbyBase.MatchTypes.PVP_WITH_AI:
			{
				return m_MaxClientsForMatch;
			}
			case NetworkLobbyBase.MatchTypes.COOP:
			case NetworkLobbyBase.MatchTypes.COOP_WITH_AI:
			case NetworkLobbyBase.MatchTypes.COOP_TEAM_ONLY:
			{
				return Mathf.CeilToInt( m_MaxClientsForMatch * .5f );
			}
		}
		
		return m_MaxClientsForMatch;
	}
	
	private void UpdateRooms()
	{
		// Rooms are not advanced until options are loaded, unless the lobby is shutting down.
		if( !m_OptionsLoaded && !m_Shutdown )
		{
			return;
		}
		
		List<RoomInfo> matchesToStart = new List<RoomInfo>();
		foreach (RoomInfo room in m_RoomList)
		{
			// A room needs the per-type minimum of clients and an assigned server; otherwise any
			// running timer is cancelled.
			if (room.Clients.Count >= GetMinClientsForMatchStart( room.MatchType ) && null != room.Server)
			{
				// Even teams matter only when the room requires them, and a single-client room
				// passes regardless.
				if (!room.RequiresEvenTeams || room.AreTeamsEven() || room.Clients.Count == 1)
				{
					if (room.ImminentLaunchTimerActive)
					{
						// Launch happens on the first update at or after m_ImminentLaunchDelay.
						// With a 5 s delay started at 100, that is the first update at 105 or
						// later. The server is told to load the zone before BeginMatch is sent
						// below.
						if ((Time.time - room.TimeImminentLaunchTimer) >= m_ImminentLaunchDelay )
						{
							matchesToStart.Add(room);

							room.ImminentLaunchTimerActive = false;

							string zoneName = Utilities.GetZoneMapNameByID( room.ZoneMapID );
							RPCtoPeer( "LoadZone", room.Server.Peer, zoneName );
						}
					}
					else
					{
						bool allClientsReady = false;
						
						// With m_UseFullRoomStartTimer on, the full-room timer starts on the first
						// update the room qualifies and is broadcast to its clients.
						if (!room.FullRoomTimerActive && m_UseFullRoomStartTimer)
						{
							// need full room, setting to use it
							room.TimeFullRoom = Time.time;
							room.FullRoomTimerActive = true;
							
							SendFullRoomTimerUpdate(room, NetworkLobbyBase.NullPeer());
						}
						
						if (room.FullRoomTimerActive)
						{
							// Once the full-room delay has run out, the launch countdown starts
							// even if some clients never readied.
							if ((Time.time - room.TimeFullRoom) >= m_FullRoomStartDelay)
							{
								allClientsReady = true;
							}
						}
						
						// Without that expiry, the countdown starts only when every client is
						// Ready.
						if (!allClientsReady)
						{
							// all clients must be ready to start the match
							allClientsReady = true;
							foreach (ClientInfo client in room.Clients)
							{
								if (!client.Ready)
								{
									allClientsReady = false;
									break;
								}
							}
						}
						
						if (allClientsReady)
						{
							// Starting the imminent timer ends the full-room timer. Each client
							// then gets the first available option for any empty selection and is
							// forced Ready, so the roster is fixed before launch.
							room.FullRoomTimerActive = false;

							room.ImminentLaunchTimerActive = true;
							room.TimeImminentLaunchTimer = Time.time;
							SendImminentLaunchTimerUpdate(room, NetworkLobbyBase.NullPeer());
							
							foreach (ClientInfo client in room.Clients)
							{
								// i covers every SelectionType value, matching the slot order of
								// SelectedShip (0 ship, 1 weapon, 2 avatar).
								for (int i = 0; i < Enum.GetValues(typeof(SelectionType)).Length; i++)
								{
									if( client.SelectedShip[i] < 0)
									{
										AssignFirstAvailableShip( (SelectionType) i, client );
									}
								}
								
								if (!client.Ready)
								{
									client.Ready = client.PendingReady = true;
									SendClientReadyState(client);
								}
							}
						}
					}
				}
				else
				{
					// not even teams, cancel timers
					CancelRoomTimers( room );
				}
			}
			else
			{
				// not enough clients or not server, cancel timers
				CancelRoomTimers( room );
			}
		}
		
		// cannot remove from a list that we are iterating through
		foreach (RoomInfo room in matchesToStart)
		{
			Debug.Log("Beginning Match");
			
			// SelectedShip and SelectedSkin slots 0, 1 and 2 map to ship, weapon and avatar in the
			// data sent to the game server.
			List<ServerPlayerInfo> clientData = new List<ServerPlayerInfo>();
			foreach (ClientInfo client in room.Clients)
			{
				ServerPlayerInfo p = new ServerPlayerInfo();
				p.Username = client.Username;
				p.Uid = client.Uid;
				p.Token = client.Token;
				p.SessionID = client.SessionID;
				p.Team = client.Team;
				p.SelectedShip = client.SelectedShip[0];
				p.SelectedShipSkin = client.SelectedSkin[0];
				p.SelectedWeapon = client.SelectedShip[1];
				p.SelectedWeaponSkin = client.SelectedSkin[1];
				p.SelectedAvatar = client.SelectedShip[2];
				p.SelectedAvatarSkin = client.SelectedSkin[2];
				p.SelectedOps = client.SelectedOps;
				p.SelectedBoosts = client.SelectedBoosts;
				p.SelectedTech = client.SelectedTech;
				p.IsBot = false;
				p.LobbyID = client.ID;
				p.ShipMasteryLevel = client.GetMasteryLevel(SelectionType.Ship);
				p.WeaponMasteryLevel = client.GetMasteryLevel(SelectionType.Weapon);
				p.ShipTier = client.GetCurrentShipTier();
				p.ForgeLoadout = client.ForgeLoadout;
				clientData.Add( p );
			}
			
			// Bots are created only at launch and appended after the humans, so the array lists
			// humans first.
			CreateBotsForRoom( room );
			
			foreach (ServerPlayerInfo p in room.Bots)
			{
				clientData.Add( p );
			}
			
			// The player count, the serialized array and the match type go to the room's server in
			// a single BeginMatch call.
			ServerPlayerInfo[] clientDataArr = clientData.ToArray();
			// serialize clientData
			RPCtoPeer( "BeginMatch", room.Server.Peer, clientDataArr.Length, SerializePlayerInfo(clientDataArr), room.MatchType );
			Debug.Log("Starting match at:" + room.Server.Peer.GetHashCode() + "," + HashPeer(room.Server.Peer) + ", player0:" + clientDataArr[ 0 ].Uid);
			
			MetricsAPI.LogEvent( "LobbyServer_StartRoom", room.GetMetricsRatingStr() );

			foreach (ClientInfo client in room.Clients)
			{
				// Launched clients leave m_ClientsInRooms. The server moves from assigned to
				// active, the room is dropped, and the queued-player view is flagged for refresh.
				m_ClientsInRooms.Remove( client.Peer );
			}

			m_AssignedServerList.Remove( room.Server.Peer );
			m_ActiveServerList.Add( room.Server.Peer, room.Server );
			
			m_RoomList.Remove( room );
			
			m_QueuedPlayersNeedUpdate = true;
		}
	}
	
	private void UpdatePreRooms()
	{
		List<uLink.NetworkPeer> pidsToDequeue = new List<uLink.NetworkPeer>();

		// The global available-option sets are refreshed on every call while anyone is in a
		// pre-room.
		if( m_ClientsInPreRoom.Count > 0 )
		{
			InitAvailableShips();
		}
	
		foreach (KeyValuePair<uLink.NetworkPeer, ClientInfo> pair in m_ClientsInPreRoom)
		{			
			// A solo client enters the queue once Ready. For a party member the whole party is
			// checked, and only when every member is Ready are all members queued.
			if ((pair.Value != null) && pair.Value.Ready && pair.Value.Party == null)
			{
				AddClientToQueue( pair.Value );
				pidsToDequeue.Add( pair.Key );
			}
			else if ( pair.Value != null && pair.Value.Party != null )
			{
				bool allReady = true;
				for (int i = 0; i < pair.Value.Party.Members.Count; i++)
				{
					ClientInfo member = pair.Value.Party.Members[i];
					if (!member.Ready)
					{
						allReady = false;
						break;
					}
				}
				
				if (allReady)
				{
					for (int i = 0; i < pair.Value.Party.Members.Count; i++)
					{
						ClientInfo member = pair.Value.Party.Members[i];
						AddClientToQueue( member );			
						pidsToDequeue.Add( member.Peer );
					}
				}
			}
		}
		
		// Removal waits until after the foreach, because removing entries from m_ClientsInPreRoom
		// while enumerating it would break the enumeration.
		for (int i = 0; i < pidsToDequeue.Count; i++)
		{
			m_ClientsInPreRoom.Remove( pidsToDequeue[i] );
		}
	}
	    
    private void CancelRoomTimers( RoomInfo room )
    {
        // Only timers that were running send an update, so calling this every update for an idle
        // room sends nothing.
        if (room.FullRoomTimerActive)
        {
            room.FullRoomTimerActive = false;
            SendFullRoomTimerUpdate(room, NetworkLobbyBase.NullPeer());
        }

        if (room.ImminentLaunchTimerActive)
        {
            room.ImminentLaunchTimerActive = false;
            SendImminentLaunchTimerUpdate(room, NetworkLobbyBase.NullPeer());
        }
    }
	
	private void SendFullRoomTimerUpdate( RoomInfo room, uLink.NetworkPeer specificPeer )
	{
		List<uLink.NetworkPeer> clients = GetPeersInRoom( room );
		// NullPeer means broadcast to the room's connected peers; with none connected nothing is
		// sent, while a specific peer is always sent the update.
		if( NetworkLobbyBase.NullPeer() == specificPeer && clients.Count == 0 )
		{
			return;
		}
		// Remaining time is the delay minus the elapsed time, clamped at 0, and 0 when the timer
		// is off. Example: a 30 s delay started 12 s ago sends 18.
		float timeRemaining = room.FullRoomTimerActive ? m_FullRoomStartDelay - (Time.time - room.TimeFullRoom) : 0f;
		if (timeRemaining < 0f)
		{
			timeRemaining = 0f;
		}
		Debug.Log("Sending Full Room Timer Update (" + room.FullRoomTimerActive + ")(" + timeRemaining + ")");
		
		if( NetworkLobbyBase.NullPeer() != specificPeer )
		{
			RPCtoPeer("FullRoomTimer", specificPeer, room.FullRoomTimerActive, timeRemaining);
		}
		else
		{
			RPCtoPeer("FullRoomTimer", clients, room.FullRoomTimerActive, timeRemaining);
		}
	}
	
	private void SendImminentLaunchTimerUpdate( RoomInfo room, uLink.NetworkPeer specificPeer)
	{
		List<uLink.NetworkPeer> clients = GetPeersInRoom( room );
		// Same rules as the full-room update, using m_ImminentLaunchDelay and the imminent-launch
		// start time.
		if( NetworkLobbyBase.NullPeer() == specificPeer && clients.Count == 0 )
		{
			return;
		}
		float timeRemaining = room.ImminentLaunchTimerActive ? m_ImminentLaunchDelay - (Time.time - room.TimeImminentLaunchTimer) : 0f;
		if (timeRemaining < 0f)
		{
			timeRemaining = 0f;
		}
		Debug.Log("Sending Imminent Timer Update (" + room.ImminentLaunchTimerActive + ")(" + timeRemaining + ")");
		
		if( NetworkLobbyBase.NullPeer() != specificPeer )
		{
			RPCtoPeer("ImminentTimer", specificPeer, room.ImminentLaunchTimerActive, timeRemaining);
		}
		else
		{
			RPCtoPeer("ImminentTimer", clients, room.ImminentLaunchTimerActive, timeRemaining);
		}
	}

	private void SelectRandomDragonsForPlayers( RoomInfo room )
	{
		// request the number of dragons we are to pick from
		int dragonCount = 0;
		// Slot 0 of c_GetSelectionCount is the ship selection; the listener writes how many ship
		// indexes exist.
		Messenger<int>.BroadcastToAllListeners( c_GetSelectionCount[ 0 /* SelectionType.Ship */  ], ref dragonCount );

		foreach (ClientInfo client in room.Clients)
		{
			// Clients who already picked a ship keep it.
			if (client.SelectedShip[ 0 ] != -1)
			{
				continue;
			}
			
			HashSet<int> attempts = new HashSet<int>();
			List<int> AvailableShips = System.Linq.Enumerable.ToList( room.AvailableShips[ 0 ] );
			List<int> usableIndicies = new List<int>();

			// create a list of the indicies available to this client
			for( int AttemptedIndex = 0; AttemptedIndex < dragonCount; AttemptedIndex++ )
			{
				// Each index is turned into a ship ID, and the user's option for that ID is looked
				// up. The index is added once per unit of the option's Count and of the two child
				// entries, so indexes with more entries are drawn more often.
				int tempID = -1;
				Messenger<int,int>.BroadcastToAllListeners( MsgKeys.GetShipIDFromIndex, ref AttemptedIndex, ref tempID);
			
				UserOption ship = null;
				Messenger<long, int, UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref client.Uid, ref tempID, ref ship);

				if (ship != null)
				{
					for (int i = 0; i < ship.Count; i++ )
					{
						usableIndicies.Add( AttemptedIndex );
					}

					UserOption skin = null;

					if( ship.Children != null )
					{
						if (ship.Children.TryGetValue(5611, out skin))
						{
							for (int i = 0; i < skin.Count; i++) 
							{
								usableIndicies.Add( AttemptedIndex );
							}
						}
						
						skin = null;
						if (ship.Children.TryGetValue(5612, out skin))
						{
							for (int i = 0; i < skin.Count; i++) 
							{
								usableIndicies.Add( AttemptedIndex );
							}
						}
					}
				}
			}

			for (int i = 0; i < usableIndicies.Count; i++) 
			{
				// Each pass draws a random entry, redrawing while it hits an index already
				// rejected. The limiter stops redrawing after as many tries as the room has
				// available ship IDs.
				int index = UnityEngine.Random.Range(0, usableIndicies.Count);
				int currentShip = usableIndicies[ index ];
				int limiter = 0;
				while (attempts.Contains(currentShip))
				{
					if( limiter >= AvailableShips.Count )
					{
						break;
					}

					currentShip = usableIndicies[ UnityEngine.Random.Range(0, usableIndicies.Count) ];
					limiter++;
				}

				// The first usable index becomes the ship with skin -1, the selection is
				// broadcast, the client is told its remaining rerolls, and the search ends.
				if (PlayerCanUseShip( SelectionType.Ship, client, currentShip, true))
				{
					client.SelectedShip[ 0 ] = currentShip;
					client.SelectedSkin[ 0 ] = -1;
					ShipSelect( SelectionType.Ship, currentShip, client.Peer );

					RPCtoPeer("PlayerRerolled", client.Peer, client.ARAMRerollsRemaining );
					break;
				}

				// A rejected index is remembered so later draws steer away from it.
				attempts.Add( currentShip );
			}
			
			// this is done as a final safeguard to FORCE a selection onto the player, if all else fails
			if (client.SelectedShip[ 0 ] == -1)
			{
				AssignFirstAvailableShip( SelectionType.Ship, client);
				Debug.Log( "User was unable get a random dragon normally. " + client.Uid );
			}

		} // end foreach client
	}
	
	private List<uLink.NetworkPeer> GetPeersInRoom( RoomInfo room )
	{
		// Only connected peers are returned, so disconnected clients drop out of every room
		// broadcast built from this list.
		List<uLink.NetworkPeer> peers = new List<uLink.NetworkPeer>();
		foreach (ClientInfo client in room.Clients)
		{
			if (IsConnected(client.Peer))
			{
				peers.Add ( client.Peer );
			}
		}
		return peers;
	}
	
	private List<uLink.NetworkPeer> GetTeammatesInRoom( RoomInfo room, int teamID )
	{
		// A null room gives an empty list; otherwise only connected members of the given team are
		// returned.
		List<uLink.NetworkPeer> peers = new List<uLink.NetworkPeer>();
		if( null != room )
		{
			foreach (ClientInfo client in room.Clients)
			{
				if (IsConnected(client.Peer) && client.Team == teamID )
				{
					peers.Add ( client.Peer );
				}
			}
		}
		return peers;
	}
	
	private void CreateBotsForRoom( RoomInfo room )
	{
		// create the bots
		if ( null == m_BotDefinitions )
		{
			// Without bot definitions no bots are made.
			return;
		}
		
		// PVP rooms get bots only when m_CreateBots is set; PVP_WITH_AI and the co-op types always
		// get them.
		if( MatchTypes.PVP == room.MatchType && false == m_CreateBots )
		{
			return;
		}
		
		for (int team = 0; team <= 1; team++)
		{
			if ( MatchTypes.COOP == room.MatchType )
			{
				if (0 == team)
				{
					continue;
				}
			}
			
			// If this is co-op, fill up the second team only. Else fill in empty spots on both teams.
			int amountToFill = 0;
			// COOP skips team 0 and gives team 1 as many bots as team 0 has players. Other types
			// fill each team up to cap / DesiredTeams; a cap of 10 with 2 teams and 3 players
			// gives 2 bots, and a negative result adds none.
			if ( MatchTypes.COOP == room.MatchType )
			{
				amountToFill = room.GetTeamSize( 0 ); //Mirror the incoming party
			}
			else
			{
				amountToFill = GetMaxClientsForMatch(room.MatchType) / room.DesiredTeams() - room.GetTeamSize( team );
			}
			for (int i = 0; i < amountToFill; i++)
			{
				// create a list of the types that can be picked -- ignore taken choices and excluded choices
				// start the list from the beginning of each iteration in case the list compacted itself
				List<AIPlayerDefinitions.Def> possibleDefinitions = new List<AIPlayerDefinitions.Def>();
				// The candidate list is rebuilt for every bot so earlier removals don't carry
				// over.
				foreach (AIPlayerDefinitions.Def d in m_BotDefinitions.m_Definitions)
				{
					possibleDefinitions.Add( d );
				}
				
				// Remove taken selections from the possibilities
				foreach (ClientInfo client in room.Clients)
				{
					if (client.Team == team)
					{
						// When duplicates are off for ship or weapon, choices already taken on
						// this team by humans, and below by earlier bots, are removed; if none
						// remain, the slot stays empty.
						if (!c_AllowDuplicateSelections[0]) AIPlayerSpawner.RemoveEntriesByShipType( possibleDefinitions, client.SelectedShip[ 0 ] );
						if (!c_AllowDuplicateSelections[1]) AIPlayerSpawner.RemoveEntriesByWeaponType( possibleDefinitions, client.SelectedShip[ 1 ] );
					}
				}
				
				// Remove selections picked by the other bots
				foreach (ServerPlayerInfo client in room.Bots)
				{
					if (client.Team == team)
					{
						if (!c_AllowDuplicateSelections[0]) AIPlayerSpawner.RemoveEntriesByShipType( possibleDefinitions, client.SelectedShip );
						if (!c_AllowDuplicateSelections[1]) AIPlayerSpawner.RemoveEntriesByWeaponType( possibleDefinitions, client.SelectedWeapon );
					}
				}
				
				// Spawn the bot if there is a valid option
				if (possibleDefinitions.Count > 0)
				{
					int index = UnityEngine.Random.Range( 0, possibleDefinitions.Count );
					AIPlayerDefinitions.Def d = possibleDefinitions[ index ];
					
					// create the bot
					ServerPlayerInfo ai = new ServerPlayerInfo();
					ai.Username = (null != m_BotDefinitions) ? m_BotDefinitions.GetFullBotName( d.ShipType, d.WeaponType ) : d.Name;
					// Bot Uids count down from -1 by the bots already in the room, so they stay
					// unique within the room and negative; LobbyID reuses the value.
					ai.Uid = -room.Bots.Count - 1;
					ai.Token = string.Empty;
					ai.SessionID = 0;
					ai.Team = team;
					ai.SelectedShip = d.ShipType;
					
					PlayerShipListUI.SShipInfo shipinfo = null;
					// The skin is a random visible skin index from the ship info. The definition's
					// skin is used when there is no ship info or no visible skin.
					Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners( MsgKeys.GetShipInfoFromIndex, ref d.ShipType, ref shipinfo);
					
					if (null != shipinfo) // just a safeguard. Should only be null if the g3 set is out of sync.
					{
						List<int> indicies = new List<int>();
						for (int skinIndex = 0; skinIndex < shipinfo.skinInfo.Length; skinIndex++)
						{
							PlayerShipListUI.SSkinInfo skinInfo = shipinfo.skinInfo[ skinIndex ];
							
							Option option = null;
							if( QuavaVoAPIUtilities.GetOption( skinInfo.optionID, out option, QuavaVo.Localization.Locale.xx ) )
							{
								if( option.Visible )
								{
									indicies.Add( skinIndex );
								}
							}
						}
						
						if( indicies.Count > 0 )
						{
							ai.SelectedShipSkin = indicies[ UnityEngine.Random.Range( 0, indicies.Count ) ];
						}
						else
						{
							// This ship does not have visible skins in the g3 set
							ai.SelectedShipSkin = d.ShipSkin;
						}
					}
					else
					{
						ai.SelectedShipSkin = d.ShipSkin;
					}
					
					ai.SelectedWeapon = d.WeaponType;
					ai.SelectedWeaponSkin = d.WeaponSkin;
					ai.SelectedAvatar = d.AvatarType;
					ai.SelectedAvatarSkin = d.AvatarSkin;
					// Spells come from the definition, both boost slots are -1, and tech and the
					// forge loadout are empty.
					ai.SelectedOps = new int[] { d.FirstSpell, d.SecondSpell };
					ai.SelectedBoosts = new int[] { -1, -1 };
					ai.SelectedTech = null;
					ai.ForgeLoadout =  string.Empty ;
					
					ai.IsBot = true;
					ai.LobbyID = (int)ai.Uid;
					ai.ShipMasteryLevel = d.ShipMasteryLevel;
					ai.WeaponMasteryLevel = d.WeaponMasteryLevel;
					ai.ShipTier = d.ShipTier;
					
					room.Bots.Add( ai );
				}
			}
		}
	}
	
	protected void ServerCheck()
	{
		// check if we have any new servers to add to the list
		Dictionary<string, MachineInfo> machines = new Dictionary<string, MachineInfo>();
		
		// Servers are grouped by IP. The empty list adds empty counts and the other two add in-use
		// counts, and machine.server is the first server seen for each IP, so spawn requests go to
		// that server.
		AddServersToMachineList(machines, m_EmptyServerList, true);
		AddServersToMachineList(machines, m_AssignedServerList, false);
		AddServersToMachineList(machines, m_ActiveServerList, false);
		
		if (machines.Count == 0)
		{
			// With no known servers at all, a local process is requested only when
			// m_LobbyCanSpawnServersDirectly is set.
			if (m_LobbyCanSpawnServersDirectly)
			{
				SpawnNewServer( null );
			}
		}
		else
		{
			foreach ( MachineInfo machine in machines.Values )
			{
				// A machine is asked for a server only when it has no idle one and runs fewer than
				// m_MaxServersPerMachine.
				if (machine.numEmptyServers == 0 && machine.numServersInUse < m_MaxServersPerMachine )
				{
					SpawnNewServer( machine.server );
				}
			}
		}
	}
	
	protected void AddServersToMachineList( Dictionary<string, MachineInfo> machines, Dictionary<uLink.NetworkPeer, ServerInfo> serverList, bool addToEmpty )
	{
		foreach ( ServerInfo server in serverList.Values )
		{
			MachineInfo machine = null;
			if (!machines.TryGetValue(server.IP, out machine))
			{
				machine = new MachineInfo();
				machine.externalIP = server.IP;
				machine.server = server;
				machines.Add(server.IP, machine);
			}

			if (addToEmpty)
			{
				machine.numEmptyServers ++;
			}
			else
			{
				machine.numServersInUse ++;
			}
		}
	}
	
	protected void SpawnNewServer( ServerInfo existingServer )
	{
		// go back to the existing server and see if we can spawn this server
		string serverKey = (null == existingServer) ? string.Empty : existingServer.IP;

		float lastRequestTime = 0;
		bool containsRequestTimeKey = m_LastServerSpawnRequest.TryGetValue( serverKey, out lastRequestTime );

		if (containsRequestTimeKey && (Time.time - lastRequestTime) < m_NewServerConnectWaitDelay)
		{
			return;
		}
		
		if (null == existingServer)
		{
			Debug.Log("No empty servers found, spawning new one manually");
			
			string procName = "VorpServer";
			bool hasMinuteMateSupport = false;
			// A local process is requested through a messenger broadcast instead of an RPC.
			Messenger<string,bool>.BroadcastToAllListeners(InstanceServerCommunicator.MsgRequestNewProcess, ref procName, ref hasMinuteMateSupport );
		}
		else
		{
			Debug.Log("No empty servers found on " + existingServer.IP + ", requesting new one");
			RPCtoPeer("SpawnNewServer", existingServer.Peer);
		}
		
		// The request time is stored after each request, which restarts the throttle for this key.
		if( !containsRequestTimeKey )
		{
			m_LastServerSpawnRequest.Add ( serverKey, Time.time );
		}
		else
		{
			m_LastServerSpawnRequest[ serverKey ] = Time.time;
		}
	}
	
	private void DisconnectPlayerByEndAccountID( long endAccountID )
	{
		List<ClientInfo> clients = null;
		// Only the first connected client among the matches is disconnected.
		if( GetClientsInAnyList( endAccountID, out clients ) )
		{
			foreach( ClientInfo client in clients )
			{
				if( IsConnected(client.Peer) )
				{
					Disconnect( client.Peer );
					break; // stop on first result
				}
			}
		}
	}
	
	protected string HashPeer(uLink.NetworkPeer peer)
	{
		// Builds an address:port string used in log lines.
		return peer.endpoint.Address + ":" + peer.endpoint.Port;
	}

	// uLink handler functions - do not use
	protected void OnServerDisconnected(uLink.NetworkPeer peer)
	{
		Debug.Log("Server Disconnected From Lobby:" + peer.GetHashCode() + "," + HashPeer(peer));
		CleanUpServerDisconnect( peer );
	}
	
	private void CleanUpServerDisconnect( uLink.NetworkPeer peer )
	{
		// The server is removed from whichever list holds it. An assigned server also loses its
		// room, which cancels that room's timers. Any removal flags queued players for an update.
		m_QueuedPlayersNeedUpdate |= m_EmptyServerList.Remove( peer );
		
		ServerInfo server = null;
		if (m_AssignedServerList.TryGetValue(peer, out server))
		{
			m_AssignedServerList.Remove(peer);
			
			// If this server is being used as part of a room, it must be removed
			RemoveServerFromRoom( server.Room );
			m_QueuedPlayersNeedUpdate = true;
		}
		m_QueuedPlayersNeedUpdate |= m_ActiveServerList.Remove( peer );
		
		// During shutdown, completion is reported once, when the last active server has gone.
		if( m_Shutdown && !m_HasNotifiedShutdownComplete && 0 == m_ActiveServerList.Count )
		{
			NotifyShutdownComplete();
		}
	}
}
