/*
 * Matches queued clients into rooms. It tops up existing rooms of a match type, or builds a new
 * one when enough connected clients wait, filtering candidates by rating bands, favourite weapon
 * and dragon usability, party fit and map preference. UpdateSpecificQueue drives it:
 * AddClientsToRoom picks candidates in queue-time order and passes them to
 * TryToSortClientsIntoRoom. That method repeatedly asks TryToSortClientsIntoRoomPart2 for a
 * rating-balanced two-team split, dropping the failing client each time, until a split succeeds or
 * too few remain. AddClientToRoom then moves each chosen client out of the queue dictionaries into
 * m_ClientsInRooms and sends the room RPCs. m_QueuedPlayersNeedUpdate is set whenever queue
 * membership changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
	/// <summary>
	/// Fills rooms of MatchType from ClientList, then creates new rooms while enough clients
	/// remain. When MergeQueues is false, only rooms whose isLevel1 equals Level1Only are used.
	/// Clients are removed from ClientList here only when MergeQueues is true; AddClientToRoom
	/// itself removes the peer from m_QueuedClientList or m_QueuedClientListLevel1.
	/// </summary>
	protected void UpdateSpecificQueue( Dictionary<uLink.NetworkPeer, ClientInfo> ClientList, MatchTypes MatchType, bool MergeQueues, bool Level1Only )
	{
		if ( ClientList.Count == 0 )
			return;

		int preRoomCount = 0;

		// Add to an empty room
		foreach ( RoomInfo room in m_RoomList )
		{
			// Only rooms of the requested type are topped up, and COOP_TEAM_ONLY rooms never
			// receive clients through this loop.
			if ( room.MatchType != MatchType || room.MatchType == MatchTypes.COOP_TEAM_ONLY )
				continue;

			if ( !MergeQueues && room.isLevel1 != Level1Only )
				continue;

			// A room takes more clients only while it is below GetMaxClientsForMatch and its
			// imminent launch timer is not running. The ClientList.Count test stops the work once
			// merged-queue removals have emptied the list.
			if ( room.Clients.Count < GetMaxClientsForMatch( room.MatchType ) && !room.ImminentLaunchTimerActive && ClientList.Count > 0 )
			{
				// Now grab clients that aren't hardcoded for a specific ship and make a match. Be sure to grab only enough to prefer an even # of players on even sides
				List<ClientInfo> clientsForEmptyMatch = new List<ClientInfo>();
				foreach ( ClientInfo cInfo in ClientList.Values )
				{
					if ( cInfo.QueueType != room.MatchType )
						continue;

					// A client with a favourite weapon or dragon set (not -1) is skipped only when
					// neither team 0 nor team 1 accepts both favourites.
					if ( (cInfo.FavoriteWeaponOption != -1 || cInfo.FavoriteDragonOption != -1) &&
						(!room.IsWeaponUsableOnTeam( cInfo.FavoriteWeaponOption, 0 ) || !room.IsDragonUsableOnTeam( cInfo.FavoriteDragonOption, 0 )) &&
						(!room.IsWeaponUsableOnTeam( cInfo.FavoriteWeaponOption, 1 ) || !room.IsDragonUsableOnTeam( cInfo.FavoriteDragonOption, 1 )) )
						continue;

					if ( IsConnected( cInfo.Peer ) )
						clientsForEmptyMatch.Add( cInfo );
				}

				// Conditionally activate our countdown ship
				if ( clientsForEmptyMatch.Count > 0 )
				{
					// When the room wants more than one team, needs even teams,
					// m_RoomsInProgressRequireEvenJoins is on and the create minimum is above 1,
					// equal teams demand at least two joiners. For example, at 3 v 3 a lone joiner
					// would make 4 v 3, so the minimum becomes 2; at 3 v 2 the difference is 1 and
					// it stays 1.
					int minPlayersToStart = 1;
					if ( room.DesiredTeams() > 1 && room.RequiresEvenTeams &&
						m_RoomsInProgressRequireEvenJoins && GetMinClientsForRoomCreate(room.MatchType) > 1 )	// Don't worry about joins if it's a pretty small match.
					{
						int diff = Mathf.Abs( room.GetTeamSize(0) - room.GetTeamSize(1) );
						if ( diff == 0 )
							minPlayersToStart = 2;
					}

					// Any client returned has already been placed in the room by AddClientToRoom.
					// The count check below only gates removal from ClientList and the update
					// flag.
					List<ClientInfo> addedClients = AddClientsToRoom( clientsForEmptyMatch, room, minPlayersToStart, MergeQueues );
					if ( addedClients.Count >= minPlayersToStart )
					{
						if ( MergeQueues )
						{
							foreach ( ClientInfo client in addedClients )
							{
								ClientList.Remove( client.Peer );
							}
						}
						m_QueuedPlayersNeedUpdate = true;
					}
				}
			}

			// Add a server to this matchup if it wasn't able to be added already
			if ( room.Server == null )
				AddEmptyServerToRoom( room );
		}

		// For all the remaining clients count, let's try to add at most one extra room
		int clientCountRemaining = GetNumConnectedClients( ClientList, MatchType );
		// New rooms are built while enough connected clients of this type remain for
		// GetMinClientsForRoomCreate and an empty server exists. debugModeNoGameServerConnection
		// lifts the server requirement.
		while ( preRoomCount < 1 &&
				clientCountRemaining >= GetMinClientsForRoomCreate(MatchType) &&
				(debugModeNoGameServerConnection || m_EmptyServerList.Count > 0) )
		{
			// Create a room
			RoomInfo room = new RoomInfo();
			// AddClientsToRoom reads RequiresEvenTeams, isLevel1 and MatchType, so they must be
			// set before clients are matched.
			GetAvailableShipsForRoom( room );
			room.RequiresEvenTeams = m_RequiresEvenTeams;
			room.isLevel1 = Level1Only;

			room.MatchType = MatchType;

			// Build list of client in queue
			List<ClientInfo> clientsForQueuedMatch = new List<ClientInfo>();
			foreach ( ClientInfo cInfo in ClientList.Values )
			{
				if ( cInfo.QueueType != room.MatchType )
					continue;

				if ( IsConnected( cInfo.Peer ) == false )
					continue;

				clientsForQueuedMatch.Add( cInfo );
			}

			// The count is taken from the freshly built candidate list, so the loop stops as soon
			// as the connected clients of this type drop below the create minimum.
			clientCountRemaining = clientsForQueuedMatch.Count;
			if ( clientCountRemaining < GetMinClientsForRoomCreate(MatchType) )
				break;

			if ( room.DesiredTeams() > 1 && room.RequiresEvenTeams && clientCountRemaining % 2 != 0 )
			{
				clientCountRemaining--;	// Need on for adjusting ratings, but we won't be trying to match an uneven # of players.
			}

			// The room is asked for at least GetMinClientsForMatchStart clients, but it is
			// registered in m_RoomList only when the result reaches GetMinClientsForRoomCreate.
			// Otherwise the loop ends.
			List<ClientInfo> addedClients = AddClientsToRoom( clientsForQueuedMatch, room, GetMinClientsForMatchStart( room.MatchType ), MergeQueues );
			if ( addedClients.Count >= GetMinClientsForRoomCreate(MatchType) )
			{
				m_RoomList.Add( room );
				if ( MergeQueues )
				{
					foreach ( ClientInfo client in addedClients )
					{
						ClientList.Remove( client.Peer );
					}
				}
				AddEmptyServerToRoom( room );
				m_QueuedPlayersNeedUpdate = true;

				int avgRating = room.GetRoomRating(true);
				Debug.Log( "Created room with " + room.Clients.Count + " players and avg rating:" + avgRating );
				MetricsAPI.LogEvent("LobbyServer_CreateRoom", room.GetMetricsRatingStr());
			}
			else
			{
				break;
			}

			// Recounted after this room took its clients, so the loop test reflects what is left
			// in ClientList.
			clientCountRemaining = GetNumConnectedClients( ClientList, MatchType );
		}
	}

	/// <summary>
	/// Only logs warnings for each tracked list; no entry is removed here.
	/// </summary>
	private void CheckForDisconnectedPlayers()
	{
		CheckForDisconnectedPlayersInSpecificQueue( m_IdleClientList, "IdleClientList" );
		CheckForDisconnectedPlayersInSpecificQueue( m_QueuedClientList, "QueuedClientList" );
		CheckForDisconnectedPlayersInSpecificQueue( m_QueuedClientListLevel1, "QueuedClientListLevel1" );
		CheckForDisconnectedPlayersInSpecificQueue( m_ClientsInRooms, "ClientsInRooms" );
		CheckForDisconnectedPlayersInSpecificQueue( m_ClientsInPreRoom, "ClientsInPreRoom" );
		CheckForDisconnectedPlayersInSpecificQueue( m_ClientsWaitingOnUserInfo, "ClientsWaitingOnUserInfo" );
		CheckForDisconnectedPlayersInSpecificQueue( m_SoloClientList, "SoloClientList" );
		CheckForDisconnectedPlayersInSpecificQueue( m_ClientsInAdventure, "ClientsInAdventure" );
	}

	/// <summary>
	/// When the connected count differs from the list size, each disconnected entry is appended to
	/// the log string as hash code, HashPeer value and Uid, with no separator between entries.
	/// Entries whose peer equals NullPeer() are not appended.
	/// </summary>
	private void CheckForDisconnectedPlayersInSpecificQueue( Dictionary<uLink.NetworkPeer, ClientInfo> ClientList, string listName )
	{
		int connectedPlayers = GetNumConnectedClients( ClientList );
		if ( connectedPlayers != ClientList.Count )
		{
			string badPeers = string.Empty;
			foreach ( ClientInfo client in ClientList.Values )
			{
				if ( NullPeer() == client.Peer )
					continue;

				if ( IsConnected( client.Peer ) )
					continue;
				badPeers += client.Peer.GetHashCode() + "-" + HashPeer( client.Peer ) + "-" + client.Uid.ToString();
			}
			Debug.LogWarning( "Found " + (ClientList.Count-connectedPlayers) + " disconnected players in {" + listName + "}:" + badPeers );
		}
	}

	/// <summary>
	/// The shared fields of one QueuedClientInfo instance are set once. The per-client fields are
	/// then overwritten before each RPCtoPeer call.
	/// </summary>
	private void SendQueueUpdateToPlayers( Dictionary<uLink.NetworkPeer, ClientInfo> QueuedClientList )
	{
		if (QueuedClientList.Count == 0) { return; }
		
		QueuedClientInfo info = new QueuedClientInfo();
		info.LastWaitTime = GetAvgUserWaitTime();
		info.QueuedClientCount = QueuedClientList.Count;
		info.MatchesInProgress = m_ActiveServerList.Count;
		info.RoomsWaitingToStart = m_AssignedServerList.Count;
		info.EmptyServers = m_EmptyServerList.Count;
		int queuePos = 0;
		// Send each client its wait time and queue position
		foreach ( ClientInfo client in QueuedClientList.Values )
		{
			info.YourWaitTime = Time.time - client.TimeQueued;
			// The position is the index in the dictionary's enumeration order, starting at 0.
			info.YourQueuePosition = queuePos;
			info.RequiredClientsForRoom = GetMinClientsForRoomCreate(client.QueueType);

			info.PlayersInSameTier = GetNumberInTier( client.Rating, QueuedClientList );
			RPCtoPeer( "UpdateQueue", client.Peer, info );
			++queuePos;
		}
	}

	/// <summary>
	/// When m_NewbQueueLvl is above 0, accounts below that level go to the level-1 queue. For
	/// example, with a value of 5, level 3 is routed there and level 5 goes to the main queue. A
	/// client already queued is not added twice, but TimeQueued is still reset and the AddToQueue
	/// RPC is still sent.
	/// </summary>
	private void AddClientToQueue( ClientInfo cInfo )
	{
		if (m_NewbQueueLvl > 0 && cInfo.AccountLevel < m_NewbQueueLvl)
		{
			if ( !m_QueuedClientListLevel1.ContainsKey( cInfo.Peer ) )
				m_QueuedClientListLevel1.Add( cInfo.Peer, cInfo );
		}
		else
		{
			if ( !m_QueuedClientList.ContainsKey( cInfo.Peer ) )
				m_QueuedClientList.Add( cInfo.Peer, cInfo );
		}
		cInfo.TimeQueued = Time.time;

		m_QueuedPlayersNeedUpdate = true;

		RPCtoPeer( "AddToQueue", cInfo.Peer, cInfo.QueueType );
	}

	/// <summary>
	/// Moves the client from the idle list into the pre-room. The LocalPlayer and ATPR RPCs go out
	/// only the first time; a repeat call only repeats the idle removal.
	/// </summary>
	private void AddClientToPreRoom( ClientInfo cInfo )
	{
		ClientInfo outClient = null;

		if ( m_IdleClientList.TryGetValue( cInfo.Peer, out outClient ) )
		{
			m_IdleClientList.Remove( cInfo.Peer );
		}

		if ( !m_ClientsInPreRoom.TryGetValue( cInfo.Peer, out outClient ) )
		{
			m_ClientsInPreRoom.Add( cInfo.Peer, cInfo );

			cInfo.IsInPreRoom = true;

			RPCtoPeer( "LocalPlayer", cInfo.Peer, cInfo.ID );
			RPCtoPeer( "ATPR", cInfo.Peer, cInfo.ID, true, cInfo.SelectedShip[0], cInfo.SelectedShip[1], cInfo.SelectedShip[2], cInfo.QueueType );
		}
	}

	/// <summary>
	/// Uses the same level test as AddClientToQueue, so only the dictionary the client would have
	/// been routed to is checked.
	/// </summary>
	private bool IsClientInQueue( ClientInfo cInfo )
	{
		if (m_NewbQueueLvl > 0 && cInfo.AccountLevel < m_NewbQueueLvl)
		{
			return m_QueuedClientListLevel1.ContainsKey( cInfo.Peer );
		}
		else
		{
			return m_QueuedClientList.ContainsKey( cInfo.Peer );
		}
	}

	/// <summary>
	/// count grows by PartySize, not by one per entry; for example, a party leader of three adds 3.
	/// </summary>
	static void AddClientToList(ClientInfo clientInfo, List<ClientInfo> clients, ref int count)
	{
		count += clientInfo.PartySize;
		clients.Add (clientInfo);
	}
	

	private int AdjustPlayerRating( bool merged, ClientInfo clientInfo)
	{
		return AdjustPlayerRating(merged, clientInfo, false);
	}
	/// <summary>
	/// trueRating chooses PlayerRating over Rating. In a merged queue, accounts at or below
	/// m_NewbQueueLvl lose m_NewPlayerRatingAdjust. For example, Rating 1200, adjust 100, level 2
	/// with newb level 5: merged gives 1100, unmerged gives 1200.
	/// </summary>
	private int AdjustPlayerRating( bool merged, ClientInfo clientInfo, bool trueRating)
	{
		if (trueRating == false) {
			if (merged && clientInfo.AccountLevel <= NetworkLobby_Lobby.m_NewbQueueLvl) {
				return clientInfo.Rating - NetworkLobby_Lobby.m_NewPlayerRatingAdjust;
			} else {
				return clientInfo.Rating;
			}
		//true rating
		} else {
			if (merged && clientInfo.AccountLevel <= NetworkLobby_Lobby.m_NewbQueueLvl) {
				return clientInfo.PlayerRating - NetworkLobby_Lobby.m_NewPlayerRatingAdjust;
			} else {
				return clientInfo.PlayerRating;
			}
		}
	}	

	/// <summary>
	/// Sorts the caller's list in place by TimeQueued ascending, so the longest-waiting clients are
	/// tried first. The method returns the clients it placed in the room.
	/// </summary>
	private List<ClientInfo> AddClientsToRoom( List<ClientInfo> clientList, RoomInfo room, int minAcceptable, bool newbQueueMerged )
	{
		List<ClientInfo> outputClients = new List<ClientInfo>();

		clientList.Sort( (ClientInfo a, ClientInfo b) => {
			return a.TimeQueued.CompareTo(b.TimeQueued);
		});

		// For COOP_TEAM_ONLY, only the first client in queue order that has a party is used. Its
		// whole party goes to team 0, and a random map preference of the leader sets the zone.
		// minAcceptable is ignored.
		if ( room.MatchType == MatchTypes.COOP_TEAM_ONLY )
		{
			foreach (ClientInfo client in clientList)
			{
				if ( client.Party != null )
				{
					foreach ( ClientInfo cInfo in client.Party.Members )
					{
						// AddClientToRoom clears Party on each member it adds, so client.Party
						// becomes null once the outer client itself is added. foreach keeps the
						// Members collection it read at the start.
						if ( client.Party != null && cInfo == client.Party.Leader)
						{
							int idx = UnityEngine.Random.Range(0, cInfo.ZoneMapPreferences.Count);
							room.ZoneMapID =  cInfo.ZoneMapPreferences[idx];
							QuavaVoAPIUtilities.GetOption(room.ZoneMapID, out room.ZoneOption, QuavaVo.Localization.Locale.xx);
						}
	
						if ( IsConnected( cInfo.Peer ) )
						{
							outputClients.Add( cInfo );
							AddClientToRoom( cInfo, room, 0 );
						}
						else cInfo.Party = null;
					}
					break;
				}
			}
			return outputClients;
		}

		List<ClientInfo> sortedClients = new List<ClientInfo>();
		int numClients = 0;
		// The first branch below runs only when GetRoomRating(false) returns -9999. skipFiltering
		// bypasses the rating check for COOP and COOP_WITH_AI rooms when m_SkipCoopMatchFiltering
		// is set.
		int roomRating = room.GetRoomRating(false);
		bool isFirstClientInRoom = roomRating == -9999;
		bool skipFiltering = m_SkipCoopMatchFiltering && ( room.MatchType == MatchTypes.COOP || room.MatchType == MatchTypes.COOP_WITH_AI );

		// A random map is replaced by a random preference of any developer met in the scan.
		// roomZoneMapID persists across iterations, so such a developer also sets the map for
		// later anchors.
		int roomZoneMapID = Utilities.GetRandomMapID();
		if ( isFirstClientInRoom )
		{
			// Each solo client or party leader, in queue order, is tried as the anchor whose
			// adjusted rating becomes roomRating. Every compatible client is gathered for it, and
			// the first anchor whose group sorts into the room ends the search.
			for (int i = 0; i<clientList.Count; ++i)
			{
				ClientInfo client = clientList.ElementAt(i);
				if (client.IsDeveloper && client.ZoneMapPreferences.Count > 0)
				{
					int idx = UnityEngine.Random.Range(0, client.ZoneMapPreferences.Count);
					roomZoneMapID = client.ZoneMapPreferences[idx];
				}
				// Non-leader party members are never candidates themselves; they enter only
				// through their leader's PartySize and party handling.
				if ( client.Party != null && client.Party.Leader != client )
					continue;

				// first client in room is used to determine the rating
				room.ZoneMapID = roomZoneMapID;
				QuavaVoAPIUtilities.GetOption( room.ZoneMapID, out room.ZoneOption, QuavaVo.Localization.Locale.xx );
				roomRating = AdjustPlayerRating( newbQueueMerged, client );
				// ProcessAddPartyToRoom can set this index through its ref argument, and the entry
				// at that index is then skipped.
				int foundPartyMemberInOurGroup = -1;
				for (int j = 0; j<clientList.Count; ++j)
				{
					ClientInfo cInfo = clientList[j];
					if ( cInfo.Party != null )
					{
						if ( cInfo.Party.Leader != cInfo || foundPartyMemberInOurGroup == j )
							continue;

						// Don't render the match invalid because our party may not cleanly fit into a match
						if ( !PartyWillFitInRoom( cInfo.PartySize, sortedClients, room, 0 ) )
						{
							continue;
						}
					}

					if ( skipFiltering || CheckClientRoomRating( roomRating, room, cInfo, newbQueueMerged ) )
					{
						// Process adding the reset of our party
						if ( cInfo.Party != null && RoomRequiresMultipleParties( room ) )
						{
							if ( !ProcessAddPartyToRoom( cInfo, ref foundPartyMemberInOurGroup, j, room, roomRating, newbQueueMerged, clientList, sortedClients, ref numClients ) )
							{
								continue;
							}
						}

						AddClientToList(cInfo, sortedClients, ref numClients);
					}
				}
				// numClients sums party sizes, so sorting is attempted only when enough players,
				// not entries, were gathered.
				if ( numClients >= minAcceptable )
				{
					if ( TryToSortClientsIntoRoom( room, sortedClients, minAcceptable, newbQueueMerged, ref outputClients ) )
					{
						break;
					}
				}

				Debug.Log( "No matches for rating:" + roomRating );
				sortedClients.Clear();
				numClients = 0;
			}
		}
		else
		{
			// The room already has a rating, so there is one pass. Unlike the first branch, a
			// candidate must also list the room's ZoneMapID among its preferences.
			int foundPartyMemberInOurGroup = -1;
			// fill out our new room
			for (int j = 0; j<clientList.Count; ++j)
			{
				ClientInfo tClient = clientList[j];
				if ( tClient.Party != null )
				{
					if ( tClient.Party.Leader != tClient || foundPartyMemberInOurGroup == j )
						continue;

					// Don't render the match invalid because our party may not cleanly fit into a match
					if ( !PartyWillFitInRoom( tClient.PartySize, sortedClients, room, 0 ) )
					{
						continue;
					}
				}

				if ( skipFiltering || CheckClientRoomRating( roomRating, room, tClient, newbQueueMerged ) )
				{
					// Skip players who don't want this room's map
					if ( !tClient.ZoneMapPreferences.Contains( room.ZoneMapID ) )
						continue;
				
					// Process adding the reset of our party
					if ( tClient.Party != null && RoomRequiresMultipleParties( room ) )
					{
						if ( !ProcessAddPartyToRoom( tClient, ref foundPartyMemberInOurGroup, j, room, roomRating, newbQueueMerged, clientList, sortedClients, ref numClients ) )
						{
							continue;
						}
					}

					AddClientToList(tClient, sortedClients, ref numClients);
				}
			}
			
			if ( TryToSortClientsIntoRoom( room, sortedClients, minAcceptable, newbQueueMerged, ref outputClients ) )
			{
				return outputClients;
			}
		}

		// Not enough people passed our rating check
		if ( outputClients.Count < minAcceptable )
		{
			Debug.Log( "Not enough players in range for room("+room.GetHashCode()+"):" + roomRating + "," + clientList.Count );
		}

		return outputClients;
	}
	
	/// <summary>
	/// Counts players, using PartySize for party entries and 1 otherwise; for example, a solo
	/// client and a leader of three count as 4.
	/// </summary>
	private int GetClientsInListCount(List<ClientInfo> clientList)
	{
		int count = 0;
		foreach(ClientInfo client in clientList)
		{
			count += (client.Party != null) ? client.PartySize : 1;
		}
		
		return count;
	}

	/// <summary>
	/// Each pass takes entries in list order whose PartySize still fits the free slots, skipping
	/// any that would overflow. For example, with 6 slots and sizes 4, 3, 2, it takes 4, skips 3
	/// and takes 2. On failure, the returned failClient is removed and its size subtracted, until
	/// fewer than minAcceptable players remain.
	/// </summary>
	private bool TryToSortClientsIntoRoom(RoomInfo room, List<ClientInfo> clientsToAdd, int minAcceptable, 
		bool newbQueueMerged, ref List<ClientInfo> addedClients)
	{
		int clientsInList = GetClientsInListCount(clientsToAdd);
		// Free slots are computed once, since nothing is committed to the room until a pass
		// succeeds.
		int roomSlotsRemaining = GetMaxClientsForMatch(room.MatchType) - room.Clients.Count;
		while( clientsInList >= minAcceptable )
		{
			List<ClientInfo> clientsToTry = new List<ClientInfo>();
			for ( int roomClientCount= 0, idx=0; idx < clientsToAdd.Count && roomClientCount < roomSlotsRemaining;++idx)
			{
				if (clientsToAdd[idx].PartySize + roomClientCount <= roomSlotsRemaining)
				{
					clientsToTry.Add(clientsToAdd[idx]);
					roomClientCount += clientsToAdd[idx].PartySize;
				}			
			}

			ClientInfo failClient;
			List<ClientInfo>[] proposedTeams;
			if ( TryToSortClientsIntoRoomPart2( room, clientsToTry, minAcceptable, newbQueueMerged, out addedClients, out proposedTeams, out failClient ) )
			{
				//add to future room
				for (int i = 0; i < proposedTeams.Length; i++)
				{
					// Placement is committed only here, with the list index used as the team
					// number.
					int team = i;
					foreach(ClientInfo cInfo in proposedTeams[team])
					{
						AddClientToRoom( cInfo, room, team );
					}
				}

				// With the "rndship" zone extra, AddClientToRoom skips favourite selection, and
				// dragons are assigned randomly once everyone is in.
				if ( room.ZoneOption != null && room.ZoneOption.HasExtra("rndship") )
					SelectRandomDragonsForPlayers( room );

				return true;
			}
			else
			{
				if (failClient == null)
					break;
				clientsToAdd.Remove(failClient);
			}
			clientsInList -= failClient.PartySize;
		}

		return false;
	}

	/// <summary>
	/// Sorts candidates by party size, largest first, then by adjusted rating, highest first. It
	/// then simulates a greedy placement onto two teams, starting from the room's current sizes and
	/// true-rating totals.
	/// </summary>
	private bool TryToSortClientsIntoRoomPart2( RoomInfo room, List<ClientInfo> clientsToAdd, int minAcceptable, 
		bool newbQueueMerged,
		out List<ClientInfo> addedClients, out List<ClientInfo>[] proposedTeams, out ClientInfo failClient )
	{
		// Sorting players by party size then by rating
		clientsToAdd.Sort( (ClientInfo a, ClientInfo b) => {
			int partySizeCompare = b.PartySize.CompareTo(a.PartySize);
			if (partySizeCompare != 0)
			{
				return partySizeCompare;
			}
			return AdjustPlayerRating( newbQueueMerged, b ).CompareTo( AdjustPlayerRating( newbQueueMerged, a ) );
		});

		int[] roomTeamSize = new int[2] { room.GetTeamSize(0), room.GetTeamSize(1) };
		int[] roomTotalRating = new int[2] { room.GetTotalRatingForTeam(0, true), room.GetTotalRatingForTeam(1, true) };
		int clientsToAddCount = GetClientsInListCount(clientsToAdd);
		int roomTotalClients = roomTeamSize[0] + roomTeamSize[1] + clientsToAddCount;			// total client count in list + already in room
		// Holds the index of the team that is currently smaller, or -1 when the teams are equal.
		int smallestTeam = roomTeamSize[0] > roomTeamSize[1] ? 0 : roomTeamSize[1] > roomTeamSize[0] ? 1 : -1;
		bool requiresSmallTeamSizeDiff = m_RequiresEvenTeams && room.DesiredTeams() > 1 && GetMinClientsForMatchStart( room.MatchType ) > 1;
		// This is the per-team target. For example, with teams at 2 and 1, five candidate players
		// and two desired teams, the total is 8 and the target is ceil(8 / 2) = 4.
		int miniTargetCount = Mathf.Max( Mathf.CeilToInt( (float)roomTotalClients / room.DesiredTeams() ), 1);

		addedClients = new List<ClientInfo>();
		proposedTeams = new List<ClientInfo>[2] { new List<ClientInfo>(), new List<ClientInfo>() };
		//we need to keep track of this so we can remove the last client that could not fit when we got one that was acceptable
		failClient = null;
		// The iteration count is fixed at the starting list size. Placed clients are removed from
		// the list, so First() always yields the next unplaced candidate.
		for( int i = clientsToAdd.Count, count = 0; count < i; count++ )
		{
			ClientInfo cInfo = clientsToAdd.First();
			failClient = cInfo;
			// Under the small-difference rule, the last candidate is not placed when the teams are
			// equal. failClient stays set to that candidate.
			if ( requiresSmallTeamSizeDiff && count == i-1 && roomTeamSize[0] == roomTeamSize[1] )
				break;					// Last client won't find a good team

			// find the team that this client will try to go on
			int preferedTeam = 0;

			// Both flags use sizes from before this candidate is placed, and they are reused by
			// the team-flip check below.
			bool teamFull = roomTeamSize[0] >= miniTargetCount;
			bool otherTeamFull = roomTeamSize[1] >= miniTargetCount;
			// When team 0 has reached the target, the candidate goes to team 1. When neither team
			// has, the team with the lower total rating is chosen; for example, 3000 against 3400
			// picks team 0, and a tie is chosen at random. A party too big for the per-team cap on
			// the chosen team is switched to the other team.
			if( room.DesiredTeams() > 1 )
			{
				if ( teamFull )
				{
					preferedTeam = 1;			// first team is full
				}
				else if ( !otherTeamFull )
				{
					int ourTotalRating = roomTotalRating[0];
					int theirTotalRating = roomTotalRating[1];
					if ( ourTotalRating < theirTotalRating )
						preferedTeam = 0;		// go on our team
					else if ( ourTotalRating > theirTotalRating )
						preferedTeam = 1;		// go on their team
					else
						preferedTeam = UnityEngine.Random.Range(0,2); // random team

					// Ensure Party could even fit on team!
					if (cInfo.Party != null)
					{
						if (roomTeamSize[preferedTeam] + cInfo.Party.Members.Count > GetMaxClientsForMatch( room.MatchType ) / room.DesiredTeams())
						{
							if (preferedTeam == 1)
								preferedTeam = 0;
							else
								preferedTeam = 1;
						}
					}
				}
			}
			else
			{
				// With a single team, candidates stop being taken once team 0 reaches the target.
				if( teamFull )
				{
					break; //both teams at desired size no one else can join
				}
			}

			if (cInfo.Party != null)
			{
				// Other connected members are placed with their leader. A disconnected member has
				// Party cleared, and a party over the per-team cap fails the attempt with the
				// leader as failClient.
				if (roomTeamSize[preferedTeam] + cInfo.Party.Members.Count <= GetMaxClientsForMatch( room.MatchType )/ room.DesiredTeams())
				{
					foreach(ClientInfo c in cInfo.Party.Members)
					{
						if(c == cInfo)
							continue;
						if ( IsConnected( c.Peer ) )
						{
							roomTotalRating[preferedTeam] += AdjustPlayerRating(newbQueueMerged, c, true);
							roomTeamSize[preferedTeam]++;							
							proposedTeams[preferedTeam].Add(c);
							addedClients.Add(c);
						}
						else c.Party = null;
					}
				}
				else
				{
					failClient = cInfo;
					return false;
				}
			}

			// Check to make sure this is a team we can use
			bool teamValid = false;
			// The chosen team must accept both favourites. Otherwise, in multi-team rooms, the
			// other team is tried if it was not already at the target.
			if ( room.IsDragonUsableOnTeam( cInfo.FavoriteDragonOption, preferedTeam ) && room.IsWeaponUsableOnTeam( cInfo.FavoriteWeaponOption, preferedTeam ) )
			{
				teamValid = true;
			}
			else if ( room.DesiredTeams() > 1 )
			{
				// check the other team!, and flip the team if allowed!
				int otherTeam = (preferedTeam == 0) ? 1 : 0;
				if ( (otherTeam == 0 && !teamFull) || (otherTeam == 1 && !otherTeamFull) )
				{
					if ( room.IsDragonUsableOnTeam( cInfo.FavoriteDragonOption, otherTeam ) && room.IsWeaponUsableOnTeam( cInfo.FavoriteWeaponOption, otherTeam ) )
					{
						teamValid = true;
						preferedTeam = otherTeam;	// Sort the team
					}
				}
			}

			if ( teamValid )
			{
				roomTotalRating[preferedTeam] += AdjustPlayerRating(newbQueueMerged, cInfo, true);
				roomTeamSize[preferedTeam]++;
				proposedTeams[preferedTeam].Add(cInfo);
				addedClients.Add(cInfo);
				clientsToAdd.Remove(cInfo);
				continue;
			}
			else
			{
				// An unusable candidate fails the whole attempt so the caller can drop it and
				// retry.
				failClient = cInfo;
				return false;
			}
		}

		// If we require a smaller team size, fail out if the teams aren't small enough
		if ( requiresSmallTeamSizeDiff && roomTeamSize[0] != roomTeamSize[1] )
		{
			// The result is cleared when the teams started equal and ended unequal, or when the
			// team that started smaller is still smaller. For example, starting at 3 v 2, a result
			// of 4 v 3 is cleared, while 3 v 4 is kept. failClient remains the last candidate
			// handled.
			if ( smallestTeam == -1 || smallestTeam == 1 && roomTeamSize[0] > roomTeamSize[1] || smallestTeam == 0 && roomTeamSize[1] > roomTeamSize[0] )
				addedClients.Clear();	// fail & start over
		}

		// addedClients includes party members, so parties count fully toward minAcceptable.
		if ( addedClients.Count >= minAcceptable )
		{
			// added max amount
			return true;
		}
		else
		{	// safe to say we didn't find a match
			return false;
		}
	}

	/// <summary>
	/// Commits one client. It removes the peer from the main queue, or else the level-1 queue, and
	/// resets party, team, room and readiness. Dictionary.Add on m_ClientsInRooms throws if the
	/// peer is already present.
	/// </summary>
	private void AddClientToRoom( ClientInfo client, RoomInfo room, int team )
	{
		m_QueuedPlayersNeedUpdate = true;
		if ( !m_QueuedClientList.Remove( client.Peer ) )
		{
			m_QueuedClientListLevel1.Remove( client.Peer );
		}

		m_ClientsInRooms.Add( client.Peer, client );
		client.Team = team;
		client.Room = room;
		client.Ready = false;
		client.Party = null;
		client.IsInPreRoom = false;
		
		room.Clients.Add( client );
		room.TimeLastClientChange = Time.time;

		//clone so we don't mess with the main list when we pass it on the RPC
		int[] ships = new int[room.AvailableShips[0].Count];
		room.AvailableShips[0].CopyTo(ships);

		int[] teamTempShips = new int[room.AvailableShips[1].Count];
		room.AvailableShips[1].CopyTo(teamTempShips);

		int[] soloTempShips = new int[room.AvailableShips[2].Count];
		room.AvailableShips[2].CopyTo(soloTempShips);

		// Favourite dragon and weapon IDs are turned into indexes through Messenger broadcasts,
		// then applied with ShipSelect.
		if ( room.ZoneOption == null || !room.ZoneOption.HasExtra("rndship") )
		{
			if ( client.FavoriteDragonOption != -1 )
			{
				int shipIndex = -1;
				Messenger<int,int>.BroadcastToAllListeners( MsgKeys.GetShipIndexFromID, ref client.FavoriteDragonOption, ref shipIndex );
				ShipSelect( SelectionType.Ship, shipIndex, client.Peer );
			}
			if ( client.FavoriteWeaponOption != -1 )
			{
				int weaponIndex = -1;
				Messenger<int,int>.BroadcastToAllListeners( MsgKeys.GetWeaponIndexFromID, ref client.FavoriteWeaponOption, ref weaponIndex );
				ShipSelect( SelectionType.Weapon, weaponIndex, client.Peer );
			}
		}

		// Identify the Room to the user as well as the AvailableShips
		RPCtoPeer( "EnterRoom", client.Peer, client.ID, ships, teamTempShips, soloTempShips, room.MatchType, room.ZoneMapID );

		// Identify all user info to the room clients
		RPCtoPeer( "AddPlayer", GetPeersInRoom( room ), client.ID, client.Username, client.Ready, client.SelectedShip[0], client.SelectedSkin[0],
				client.SelectedShip[1], client.SelectedSkin[1], client.SelectedShip[2], client.SelectedSkin[2], client.SelectedOps,
				client.SelectedBoosts, client.Team, client.GetMasteryLevel(SelectionType.Ship), client.GetMasteryLevel(SelectionType.Weapon), client.GetCurrentShipTier() );

		// Identify all the room client info to the new player, and "ready" each user before the launch countdown
		foreach ( ClientInfo rClient in room.Clients )
		{
			// Every room member, including the new client, is marked ready here. This happens
			// after the new client's own AddPlayer went out with Ready false.
			rClient.Ready = true;

			if ( client == rClient )
				continue;

			RPCtoPeer( "AddPlayer", client.Peer, rClient.ID, rClient.Username, rClient.Ready, rClient.SelectedShip[0], rClient.SelectedSkin[0],
				rClient.SelectedShip[1], rClient.SelectedSkin[1], rClient.SelectedShip[2], rClient.SelectedSkin[2], rClient.SelectedOps,
				rClient.SelectedBoosts, rClient.Team, rClient.GetMasteryLevel(SelectionType.Ship), rClient.GetMasteryLevel(SelectionType.Weapon), rClient.GetCurrentShipTier() );
		}

		if( room.FullRoomTimerActive )
		{
			// If fewer than 10 seconds remain on the full-room timer, it is pushed back 10 seconds
			// and the update is sent with NullPeer(). For example, with a 30 second delay and the
			// room full for 25 seconds, 5 seconds remain and the timer is moved to 15.
			float timeLeft = m_FullRoomStartDelay - ( Time.time - room.TimeFullRoom );
			if( timeLeft < 10f )
			{
				// Presumably the clients are still getting moved to a new server
				room.TimeFullRoom += 10.0f;
				SendFullRoomTimerUpdate( room, NullPeer() );
			}
			else
				SendFullRoomTimerUpdate( room, client.Peer );
		}
		if ( room.ImminentLaunchTimerActive )
			SendImminentLaunchTimerUpdate( room, client.Peer );
		
		// Records the time this client spent queued, from TimeQueued to now.
		AddUserWaitTime( Time.time - client.TimeQueued );
	}

	/// <summary>
	/// Picks a random index and takes the server at that position in enumeration order; with three
	/// servers and an index of 1, the second is chosen. That server then moves from the empty list
	/// to the assigned list. The method does nothing when no empty server exists.
	/// </summary>
	private void AddEmptyServerToRoom( RoomInfo room )
	{
		if ( m_EmptyServerList.Count > 0 )
		{
			int rSel = UnityEngine.Random.Range( 0, m_EmptyServerList.Count );
			int countSel = 0;
			foreach ( var server in m_EmptyServerList.Values )
			{
				if ( ++countSel > rSel )
				{
					// Select game Server
					room.Server = server;
					server.Room = room;
					break;
				}
			}
			m_EmptyServerList.Remove( room.Server.Peer );
			m_AssignedServerList.Add( room.Server.Peer, room.Server );
		}
	}

	/// <summary>
	/// The thresholds divide ratings into bands. max is the smallest threshold above roomRating and
	/// min is the largest at or below it, and the client's raw Rating must lie in [min, max). For
	/// example, with thresholds 1000, 1500, 2000 and room 1600, the band is 1500 to 2000: 1999
	/// passes and 2000 fails. An empty threshold list accepts everyone.
	/// </summary>
	private bool IsClientRatingWithinRoomRating( int roomRating, ClientInfo newClient )
	{
		int max = int.MaxValue;
		int min = int.MinValue;

		for ( int i = 0; i < m_RatingThresholdValues.Count; ++i )
		{
			if ( roomRating < m_RatingThresholdValues[i] )
			{
				if ( m_RatingThresholdValues[i] < max )
					max = m_RatingThresholdValues[i];
			}
			else
			{
				if ( m_RatingThresholdValues[i] > min )
					min = m_RatingThresholdValues[i];
			}
		}

		bool ratingWithinRange = false;
		if ( newClient.Rating >= min && newClient.Rating < max )
		{
			ratingWithinRange = true;
		}

		return ratingWithinRange;
	}

	private bool CheckClientRoomRating( int roomRating, RoomInfo room, ClientInfo client, bool newbQueueMerged )
	{	
		float adjustTime = m_UseRoomCreateTimeForRating ? room.TimeCreated : room.TimeLastClientChange;
		// The allowed gap widens with room age, measured from creation or last client change, and
		// with client wait. For example, with an initial slide of 50, a room adding 10 per 30
		// seconds over 60 seconds gives +20, and a client adding 25 per 15 seconds over 45 seconds
		// gives +75, for 145 in total.
		int roomRatingAdjust = Mathf.RoundToInt( ( Time.time - adjustTime ) / m_RoomRatingSlideInterval * m_RoomRatingSlidePerInterval );
		
		float waitTime = Time.time - client.TimeQueued;
		// Party clients start gaining wait slide only after m_LargePartyWaitTimeThreshold; before
		// that their full wait is used.
		if ( client.Party != null && waitTime >= m_LargePartyWaitTimeThreshold )
			waitTime -= m_LargePartyWaitTimeThreshold;

		int clientRatingSlide = Mathf.RoundToInt( waitTime / m_RatingSlideInterval * m_RatingSlidePerInterval );
		int acceptableDiff = m_RatingInitialSlide + clientRatingSlide + roomRatingAdjust;

		int honaDiff = Mathf.Abs( roomRating - AdjustPlayerRating( newbQueueMerged, client, false) );

		return ( honaDiff <= acceptableDiff && IsClientRatingWithinRoomRating( roomRating, client ) );
	}
	
	private bool ClientHasMapPref( ClientInfo client, int mapID )
	{
		if( client.ZoneMapPreferences.Contains( mapID ) )
			return true;

		return false;
	}
	
	/// <summary>
	/// Checks the total head count against the match maximum first. For multi-team rooms it then
	/// packs every party larger than one, biggest first, into team 0 or else team 1 under a cap of
	/// max / desiredTeams. For example, with max 8, parties of 3, 3 and 2 fill teams to 3 and 3,
	/// and the 2 fits nowhere, so the result is false.
	/// </summary>
	private bool PartyWillFitInRoom(int PartySize, List<ClientInfo> clientsToAdd, RoomInfo room, int PartySize2)
	{
		int clientsInList = GetClientsInListCount(clientsToAdd);
		int maxClients = GetMaxClientsForMatch( room.MatchType );
		if (room.Clients.Count + PartySize + PartySize2 + clientsInList> maxClients)
		{
			return false;
		}
		
		// Make a pseudo team divison and ensure we can successfully make a party smaller than a team
		int desiredTeams = room.DesiredTeams();
		if (desiredTeams > 1)
		{
			// List of the other parties that will be in this room
			List<int> partiesInRoom = new List<int>();
			foreach(ClientInfo client in clientsToAdd)
			{
				if (client.Party != null && client.PartySize > 1)
				{
					partiesInRoom.Add(client.PartySize);
				}
			}

			if (PartySize > 1)
				partiesInRoom.Add(PartySize);
			if (PartySize2 > 1)
				partiesInRoom.Add (PartySize2);
			
			
			// Sort parties by biggest to smallest so we can put them into teams
			partiesInRoom.Sort(
				delegate (int a, int b)
				{
				return b.CompareTo(a);
			});
			
			int teamMaxSize = maxClients / desiredTeams;
			int[] teamCount = {room.GetTeamSize(0), room.GetTeamSize(1)};
			foreach(int partySizeInRoom in partiesInRoom)
			{
				if (partySizeInRoom + teamCount[0] <= teamMaxSize)
				{
					teamCount[0] += partySizeInRoom;
					continue;
				}
				if (partySizeInRoom + teamCount[1] <= teamMaxSize)
				{
					teamCount[1] += partySizeInRoom;
					continue;
				}
				// Match won't predictably work!
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Returns true only for PVP and PVP_WITH_AI.
	/// </summary>
	private bool RoomRequiresMultipleParties( RoomInfo room )
	{
		switch ( room.MatchType )
		{
			case MatchTypes.PVP:
			case MatchTypes.PVP_WITH_AI:
				return true;
		}
		return false;
	}
}
