/*
 * Handles the login, match-start and disconnect traffic of the lobby for both dedicated servers
 * and game clients. Servers prove themselves with the shared server token and are filed by peer
 * into the empty or active server dictionaries, then report back through BeginMatchAck so the
 * lobby can send every client in the room to the server's address. Clients log in with an account
 * ID and wait in m_ClientsWaitingOnUserInfo while an account load is broadcast; OnLoadUserInfo
 * then runs FinishClientLogin, which applies discipline, ends older sessions of the same account
 * and places the client in the solo, adventure or idle list. Disconnects undo this by removing the
 * peer from every client dictionary, its room and its party. m_PeerIdentifiers records each peer's
 * role, and the server-only RPCs check it through ConfirmPeerType.
 */
using Ionic.Zlib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using uLink;
using UnityEngine;
using QuavaVo.Utility;
using Debug = UnityEngine.Debug;
using System.Linq;
using QuavaVo.Localization;

/// Main class for running the Lobby Server
/// Clients connect to this script when they first boot.  A player may join an existing Room, or they may create a new one
/// Servers can also login to this script when they boot.  If there are any rooms to match any of the criteria of that server, 
/// the room will assign that server and all the players will connect to it.  If there are no rooms to match then the server 
/// will be placed in an 'Idle' list for the lobby to use.

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
    /// This is called by dedicated servers when they are booted.  They provide it with token information
    /// so the Client can authenticate that this is a server that it launched, and nothing else should be able to connect to clients.
    [RPC]
    void ServerLogin(String Token, String IP, int Port, String ZoneName, int numExistingPlayers, byte[] playerData, NetworkP2PMessageInfo info)
    {
        // Logged before the token check, so rejected attempts also leave a trace with the peer
        // hash and the external address the server reported.
        Debug.Log("Received Server Verification Info: " + info.sender.GetHashCode() + "," + HashPeer(info.sender) + ", external:" + IP + "," + Port);

        // A wrong token removes any role recorded for this peer, so later server-only RPCs from it
        // fail ConfirmPeerType and are ignored.
        if (Token != m_ServerToken)
        {
            Debug.LogWarning("Invalid Server Connection (token mismatch)");
            m_PeerIdentifiers.Remove(info.sender);
            return;
        }

        // The Server role is recorded before any list is touched, so BeginMatchAck,
        // ServerKickByEndAccountID and ServerDisconnect accept this peer from here on.
        m_PeerIdentifiers[info.sender] = NetworkPeerType.Server;

        // Check if this Server is in the ActiveList already.  If so, clear the Room and call it empty
        m_ActiveServerList.Remove(info.sender);

        // Put it in the EmptyServerList for now.  Later if there are any open rooms it'll move it to the AssignedServerList
        if (m_EmptyServerList.Remove(info.sender))
        {
            // Only a warning: the stale entry was already removed by the Remove call in the
            // condition, so the Add further down cannot collide with it.
            Debug.LogWarning("Adding New Server Login but had entry in EmptyServerList already");
        }

        // Check AssignedServers List and add its room to the list of deactivated rooms that it'll monitor for clients reconnecting
        ServerInfo oldInfo = null;
        // A server that logs in again while still assigned is taken out of the assigned list, and
        // its old room is handed to RemoveServerFromRoom before the fresh record is built.
        if (m_AssignedServerList.TryGetValue(info.sender, out oldInfo))
        {
            Debug.LogWarning("Adding New Server Login but had entry in AssignedServerList already");
            m_AssignedServerList.Remove(info.sender);

            // Remove Server from Room
            RemoveServerFromRoom(oldInfo.Room);
        }

        // A fresh record is built on every login; nothing carries over from an earlier record for
        // the same peer.
        ServerInfo newInfo = new ServerInfo();
        newInfo.Peer = info.sender;
        newInfo.IP = IP;
        newInfo.Port = Port;
        newInfo.ZoneName = ZoneName;

        // A server that reports players is rebuilding a match already in progress, so it rejoins
        // as active with its room recreated from playerData. With zero players it joins the idle
        // pool instead.
        if (numExistingPlayers > 0)
        {
            RoomInfo room = newInfo.Room = new RoomInfo();
            // numExistingPlayers tells UnserializePlayerInfo how many entries playerData holds.
            // Each entry becomes either a bot or a lobby client record.
            ServerPlayerInfo[] players = UnserializePlayerInfo(numExistingPlayers, playerData);
            foreach (ServerPlayerInfo playerInfo in players)
            {
                if (playerInfo.IsBot)
                {
                    room.Bots.Add(playerInfo);
                }
                else
                {
                    // The client record keeps the lobby ID, account, session and team the server
                    // reported, so the rebuilt room matches the one the server is hosting.
                    ClientInfo client = new ClientInfo();
                    client.ID = playerInfo.LobbyID;
                    client.Username = playerInfo.Username;
                    client.Uid = playerInfo.Uid;
                    client.Token = playerInfo.Token;
                    client.SessionID = playerInfo.SessionID;
                    client.Team = playerInfo.Team;
                    // SelectedShip and SelectedSkin are arrays indexed by SelectionType; each of
                    // the Ship, Weapon and Avatar slots gets its item and its skin.
                    client.SelectedShip[(int)SelectionType.Ship] = playerInfo.SelectedShip;
                    client.SelectedSkin[(int)SelectionType.Ship] = playerInfo.SelectedShipSkin;
                    client.SelectedShip[(int)SelectionType.Weapon] = playerInfo.SelectedWeapon;
                    client.SelectedSkin[(int)SelectionType.Weapon] = playerInfo.SelectedWeaponSkin;
                    client.SelectedShip[(int)SelectionType.Avatar] = playerInfo.SelectedAvatar;
                    client.SelectedSkin[(int)SelectionType.Avatar] = playerInfo.SelectedAvatarSkin;
                    client.SelectedOps = playerInfo.SelectedOps;
                    client.SelectedBoosts = playerInfo.SelectedBoosts;
                    client.SelectedTech = playerInfo.SelectedTech;
                    client.ForgeLoadout = playerInfo.ForgeLoadout;

                    room.Clients.Add(client);
                }
            }
            // An active server keeps its room in server.Room; BeginMatchAck and
            // OnClientDisconnected read rooms from this list.
            m_ActiveServerList.Add(info.sender, newInfo);
        }
        else
        {
            // An empty server has no room; Room is set to null so nothing treats it as hosting a
            // match.
            newInfo.Room = null;
            m_EmptyServerList.Add(info.sender, newInfo);

            // While the lobby shuts down, the first empty login seen after the last active server
            // is gone reports completion. The flag keeps the notification from repeating.
            if (m_Shutdown && !m_HasNotifiedShutdownComplete && m_ActiveServerList.Count == 0)
            {
                NotifyShutdownComplete();
            }
        }

        // Set after every accepted login, active or empty, because either one changes the server
        // pool the queued players depend on.
        m_QueuedPlayersNeedUpdate = true;
    }

    /// This is called by dedicated servers after they recieve the BeginMatch command.  The server picks an unused gameport and tells
    /// the Client so it can forward the message to the clients plugged into the slots in this server
    [RPC]
    void BeginMatchAck(String zoneName, int Port, uLink.NetworkP2PMessageInfo info)
    {
        // Only peers that passed ServerLogin may acknowledge a match; any other sender is ignored
        // without a log entry.
        if (!ConfirmPeerType(info.sender, NetworkPeerType.Server))
        {
            return;
        }

        // Find the Room with this server assigned to it
        Debug.Log("Got match ack from:" + info.sender.GetHashCode() + "," + HashPeer(info.sender));

        ServerInfo server;
        // Only the active list is searched, so a server that was never given a room only produces
        // the warning below.
        if(m_ActiveServerList.TryGetValue(info.sender, out server))
        {
            RoomInfo room = server.Room;
            // The zone and port from the acknowledgement replace the stored ones, so the
            // BeginMatch message sent below points clients at the game port the server actually
            // chose.
            room.Server.ZoneName = zoneName;
            room.Server.Port = Port;

            // When ship choices are hidden from enemies during team setup, each client's full
            // loadout is sent to the other team now. Team 0 goes to the peers of team 1, and any
            // other team goes to team 0; a client on team 1 is therefore shown to team 0.
            if (!m_SendShipSelectionToEnemies)
            {
                foreach (ClientInfo client in room.Clients)
                {
                    RPCtoPeer("UpdatePlayer", GetTeammatesInRoom(room, client.Team == 0 ? 1 : 0), new object[]{
                    client.ID,
                    client.Username,
                    client.Ready,
                    client.SelectedShip[(int)SelectionType.Ship],
                    client.SelectedSkin[(int)SelectionType.Ship],
                    client.SelectedShip[(int)SelectionType.Weapon],
                    client.SelectedSkin[(int)SelectionType.Weapon],
                    client.SelectedShip[(int)SelectionType.Avatar],
                    client.SelectedSkin[(int)SelectionType.Avatar],
                    client.SelectedOps,
                    client.SelectedBoosts,
                    client.Team,
                    client.GetMasteryLevel(SelectionType.Ship),
                    client.GetMasteryLevel(SelectionType.Weapon),
                    client.GetCurrentShipTier(),
                    });
                }
            }

            // Bots are announced only now, to every peer in the room. The literal true fills the
            // ready slot, so bots always show as ready.
            foreach (ServerPlayerInfo bot in room.Bots)
            {
                RPCtoPeer("AddPlayer", GetPeersInRoom(room), new object[]{
                    bot.LobbyID,
                    bot.Username,
                    true,
                    bot.SelectedShip,
                    bot.SelectedShipSkin,
                    bot.SelectedWeapon,
                    bot.SelectedWeaponSkin,
                    bot.SelectedAvatar,
                    bot.SelectedAvatarSkin,
                    bot.SelectedOps,
                    bot.SelectedBoosts,
                    bot.Team,
                    bot.ShipMasteryLevel,
                    bot.WeaponMasteryLevel,
                    bot.ShipTier
                    });
            }

            // Sent last, after the loadout and bot messages, so clients know the full roster
            // before they travel to the server's IP and port.
            RPCtoPeer("BeginMatch", GetPeersInRoom(room), new object[]{
                room.Server.ZoneName,
                room.Server.IP,
                room.Server.Port,
                room.MatchType});
            Debug.Log("Telling all clients to go to:" + room.Server.IP + "," + room.Server.Port + ", player0:" + room.Clients[0].Uid);
        }
        else
        {
            Debug.LogWarning("Got BeginMatchAck for " + info.sender.endpoint + " but server not found in active list");
        }
    }

    /// <summary>
    /// Lets a server remove a player by account ID; only peers holding the Server role get through
    /// the check below.
    /// </summary>
    [RPC]
    void ServerKickByEndAccountID(long endAccountID, NetworkP2PMessageInfo info)
    {
        if (!ConfirmPeerType(info.sender, NetworkPeerType.Server))
        {
            return;
        }

        // Find the Room with this server assigned to it
        Debug.Log("Got server kick request:" + info.sender.GetHashCode() + "," + HashPeer(info.sender) + "," + endAccountID);

        DisconnectPlayerByEndAccountID(endAccountID);
    }

    /// <summary>
    /// A server announcing its own disconnect; CleanUpServerDisconnect does the list and room
    /// cleanup for that peer.
    /// </summary>
    [RPC]
    void ServerDisconnect(uLink.NetworkP2PMessageInfo info)
    {
        if (!ConfirmPeerType(info.sender, NetworkPeerType.Server))
        {
            return;
        }

        // Find the Room with this server assigned to it
        Debug.Log("Got server disconnect:" + info.sender.GetHashCode() + "," + HashPeer(info.sender));

        CleanUpServerDisconnect(info.sender);
    }

    /// <summary>
    /// Updates are ignored until the account load has finished, because FinishClientLogin
    /// overwrites both favorites from the account record and would discard anything set earlier.
    /// </summary>
    [RPC]
	void FavoriteOptionsChanged(int favoriteWeapon, int favoriteDragon, NetworkP2PMessageInfo info)
	{
        ClientInfo info1 = null;
        if (GetClientInAnyList(info.sender, out info1))
        {
            if (!info1.WaitingOnInitialLoad)
            {
                info1.FavoriteDragonOption = favoriteDragon;
                info1.FavoriteWeaponOption = favoriteWeapon;
            }
        }
	}

    /// <summary>
    /// Also ignored until the initial load has finished. Each accepted call replaces the whole
    /// preference list.
    /// </summary>
    [RPC]
	void MapPreferencesChanged(string mapPrefs, NetworkP2PMessageInfo info)
	{
        ClientInfo info1 = null;
        if (GetClientInAnyList(info.sender, out info1))
        {
            if (!info1.WaitingOnInitialLoad)
            {
                string mapDataString = mapPrefs;

                // mapPrefs is a comma-separated list of option IDs. An entry is kept only if it
                // parses, names a known option, is visible and has the type "zone". For "3,abc,7"
                // where 7 is not a zone, the list ends up as [3].
                string[] mapPreferences = mapDataString.Split(new char[] { ',' });
                info1.ZoneMapPreferences = new List<int>();
                for (int i = 0; i < mapPreferences.Length; ++i)
                {
                    int optionID;
                    QuavaVoAPIModels.Option zone;
                    if (int.TryParse(mapPreferences[i], out optionID) && QuavaVoAPIUtilities.GetOption(optionID, out zone) && zone.Visible && zone.Type == "zone")
                    {
                        info1.ZoneMapPreferences.Add(int.Parse(mapPreferences[i]));
                    }
                }
                // An empty result, from an empty string or all-invalid entries, falls back to
                // every map GetMapList returns.
                if (info1.ZoneMapPreferences.Count == 0) //If they had no valid maps that means that either didn't have a favorite map or favorited a map that wasn't a real map
                {
                    QuavaVoAPIModels.Option[] maps = Utilities.GetMapList();
                    for (int i = 0; i < maps.Length; ++i)
                    {
                        info1.ZoneMapPreferences.Add(maps[i].OptionID);
                    }
                }
            }
        }
	}

    /// <summary>
    /// Looks for the peer in every client collection. Each hit removes it and overwrites uid and
    /// clientInfo, so the last collection that matches supplies the record used below.
    /// </summary>
    protected void OnClientDisconnected(NetworkPeer peer)
    {
        long uid = -1;

        ClientInfo clientInfo = null;
        ClientInfo disconnectedClientInfo = null;

        // Covers both queues, rooms and the pre-room, including the room and ban handling inside
        // RemoveClientFromQueues.
        if (RemoveClientFromQueues(peer, out disconnectedClientInfo))
        {
            uid = disconnectedClientInfo.Uid;
            clientInfo = disconnectedClientInfo;
        }

        if (m_ClientsWaitingOnUserInfo.TryGetValue(peer, out disconnectedClientInfo))
        {
            m_ClientsWaitingOnUserInfo.Remove(peer);
            uid = disconnectedClientInfo.Uid;
            clientInfo = disconnectedClientInfo;
        }

        if (m_ClientsWaitingOnRejoin.TryGetValue(peer, out disconnectedClientInfo))
        {
            m_ClientsWaitingOnRejoin.Remove(peer);
            uid = disconnectedClientInfo.Uid;
            clientInfo = disconnectedClientInfo;
        }

        if (m_IdleClientList.TryGetValue(peer, out disconnectedClientInfo))
        {
            m_IdleClientList.Remove(peer);
            uid = disconnectedClientInfo.Uid;
            clientInfo = disconnectedClientInfo;
        }

        if (m_SoloClientList.TryGetValue(peer, out disconnectedClientInfo))
        {
            m_SoloClientList.Remove(peer);
            uid = disconnectedClientInfo.Uid;
            clientInfo = disconnectedClientInfo;
        }

        if (m_ClientsInAdventure.TryGetValue(peer, out disconnectedClientInfo))
        {
            m_ClientsInAdventure.Remove(peer);
            uid = disconnectedClientInfo.Uid;
            clientInfo = disconnectedClientInfo;
        }

        // A peer found in none of the lobby lists may be playing in a running match, so the rooms
        // of active servers are searched only to learn its uid. Nothing is removed from those
        // rooms.
        if(uid < 0)
        {
            bool foundServer = false;
            foreach (ServerInfo info in m_ActiveServerList.Values)
            {
                foreach (ClientInfo client in info.Room.Clients)
                {
                    if (client.Peer == peer)
                    {
                        uid = client.Uid;
                        if(clientInfo == null)
                        {
                            clientInfo = client;
                        }
                        foundServer = true;
                        break;
                    }
                }
                if (foundServer)
                {
                    break;
                }
            }
        }

        // Party cleanup runs for whichever record was found, including a player found only in an
        // active server's room.
        if (clientInfo != null && clientInfo.Party != null)
        {
            RemoveClientFromParty(clientInfo, PartyLeaveReasons.PLAYER_DISCONNECTED);
        }

        // The ForgeUpdater's GameObject is destroyed and the reference cleared, so the object does
        // not outlive its client.
        if(clientInfo != null && null != clientInfo.ForgeUpdater)
        {
            GameObject.Destroy(clientInfo.ForgeUpdater.gameObject);
            clientInfo.ForgeUpdater = null;
        }

        List<ClientInfo> clients;
        // The account's data is unloaded only when its uid is positive and no other entry for it
        // remains in any list. If uid 42 still has a second session listed, nothing is unloaded.
        if (uid > 0 && !GetClientsInAnyList(uid, out clients))
        {   //Only unload the user if this isn't the last client in the lobby for that user
            Messenger<long>.BroadcastToAllListeners("EndAPI:UnloadUser", ref uid);
        }
        Debug.Log("Client Disconnected From Lobby (" + uid + ") [" + peer.endpoint + "]");
        // The lobby's user count is sent again after every disconnect, even when the peer was
        // found nowhere.
        SendNumUsersInLobby();
    }

    /// <summary>
    /// Removes the peer from both queues and from either the rooms or the pre-room. outInfo keeps
    /// the last record found, and the method returns true when any collection held the peer.
    /// </summary>
    private bool RemoveClientFromQueues(NetworkPeer peer, out ClientInfo outInfo)
    {
        ClientInfo clientInfo = null;
        outInfo = null;
        if (m_QueuedClientList.TryGetValue(peer, out clientInfo))
        {
            m_QueuedClientList.Remove(peer);
            outInfo = clientInfo;
            m_QueuedPlayersNeedUpdate = true;
        }
        if (m_QueuedClientListLevel1.TryGetValue(peer, out clientInfo))
        {
            m_QueuedClientListLevel1.Remove(peer);
            outInfo = clientInfo;
            m_QueuedPlayersNeedUpdate = true;
        }
        if (m_ClientsInRooms.TryGetValue(peer, out clientInfo))
        {
            // Leaving a room during team setup bans the account while the feature is enabled,
            // except during shutdown. The minutes, the message and the value 2 travel through the
            // BanPlayer broadcast unchanged.
            if (m_BanOnLeaveRoomEnabled && !m_Shutdown)
            {
                int minutes = m_BanRoomLeaverForMinutes;
                string dialogMessage = "You have been banned for " + minutes + " minutes for leaving during team setup.";

                int modType = 2;
                Messenger<long, int, int, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("EndAPI:BanPlayer", ref clientInfo.Uid, ref minutes, ref modType, ref dialogMessage, ref clientInfo.Platform);
            }

            m_ClientsInRooms.Remove(peer);
            outInfo = clientInfo;

            // A client may sit in m_ClientsInRooms without a room; then only the dictionary entry
            // is removed.
            if (clientInfo.Room != null)
            {
                // Called before the client is removed from Clients, so the room still sees the
                // client and its team while it updates its favorites.
                clientInfo.Room.OnRemoveClientWithFavorites(clientInfo, clientInfo.Team);

                // This will kick us back to the 'pending' state if we're in one
                clientInfo.Room.TimeLastClientChange = Time.time;
                clientInfo.Room.Clients.Remove(clientInfo);

                // When the last client leaves, the room's timers are cancelled, the room is
                // dropped from m_RoomList, and any assigned server goes back from the assigned
                // list to the empty pool.
                if (clientInfo.Room.Clients.Count == 0)
                {
                    CancelRoomTimers(clientInfo.Room);
                    m_RoomList.Remove(clientInfo.Room);

                    if (clientInfo.Room.Server != null)
                    {
                        m_AssignedServerList.Remove(clientInfo.Room.Server.Peer);
                        m_EmptyServerList.Add(clientInfo.Room.Server.Peer, clientInfo.Room.Server);
                    }
                }
                else
                {
                    // Remaining clients are told which lobby ID left.
                    RPCtoPeer("RemovePlayer", GetPeersInRoom(clientInfo.Room), new object[] { clientInfo.ID });

                    // Falling below the minimum cancels any running timers. With a minimum of 4, a
                    // room going from 4 clients to 3 loses its timers.
                    if (clientInfo.Room.Clients.Count < m_MinClientsForMatchStart)
                    {
                        CancelRoomTimers(clientInfo.Room);
                    }
                }
            }
        }
        else if (m_ClientsInPreRoom.TryGetValue(peer, out clientInfo))
        {
            outInfo = clientInfo;
            m_ClientsInPreRoom.Remove(peer);
            m_QueuedPlayersNeedUpdate = true;
        }
        return outInfo != null;
    }

    /// <summary>
    /// Resolves every client that was parked in m_ClientsWaitingOnUserInfo under this account ID;
    /// one account may have several peers waiting. They are taken off the waiting list before the
    /// record is requested.
    /// </summary>
    private void OnLoadUserInfo(ref long EndAccountID)
    {
        List<ClientInfo> clientsWaiting = new List<ClientInfo>();
        foreach (ClientInfo info in m_ClientsWaitingOnUserInfo.Values)
        {
            if (info.Uid == EndAccountID)
            {
                clientsWaiting.Add(info);
            }
        }

        foreach (ClientInfo info in clientsWaiting)
        {
            m_ClientsWaitingOnUserInfo.Remove(info.Peer);
        }

        QuavaVoAPIModels.UserRecord clientData = null;
        // The record comes back through the ref argument, so clientData stays null when no
        // listener fills it in.
        Messenger<long, QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetSpecificUserInfo", ref EndAccountID, ref clientData);

        // Without a record, each waiting peer gets BAD_ACCOUNT and is disconnected. The connection
        // is checked again before the disconnect.
        if (clientData == null)
        {
            foreach (ClientInfo info in clientsWaiting)
            {
                if (IsConnected(info.Peer))
                {
                    RPCtoPeer("LoginError", info.Peer, new object[] { NetworkLobbyBase.LoginErrors.BAD_ACCOUNT });
                }
                if (IsConnected(info.Peer))
                {
                    Disconnect(info.Peer);
                }
            }
        }
        else
        {
            // With a record, each waiting peer finishes login; FinishClientLogin may still refuse
            // a banned account or a duplicate.
            foreach (ClientInfo info in clientsWaiting)
            {
                FinishClientLogin(info, clientData);
            }
        }

        // Then, across every list, clients with loads still outstanding count one down. A client
        // whose counter reaches zero gets its name and premium flag and has its buffered slot
        // choices and ready state replayed, where -1 means no choice was buffered. A counter of 2
        // becomes 1 and asks for one more load.
        if (GetClientsInAnyList(EndAccountID, out clientsWaiting))
        {
            bool stillWaiting = false;

            foreach (ClientInfo info in clientsWaiting)
            {
                if (info.UserInfoWaitCounter <= 0)
                {
                    continue;
                }
                
                info.UserInfoWaitCounter--;

                if (info.UserInfoWaitCounter > 0)
                {
                    stillWaiting = true;
                }
                else
                {
                    info.Username = clientData.Handle;
                    info.IsPremium = clientData.PremiumUser;

                    // Goes over every SelectionType value by index, so each slot type added to the
                    // enum is replayed as well.
                    for (int slotType = 0; slotType < Enum.GetValues(typeof(SelectionType)).Length; ++slotType)
                    {
                        if (info.PendingShipSelection[slotType] != -1)
                        {
                            ShipSelect((SelectionType)slotType, info.PendingShipSelection[slotType], info.Peer);
                        }
                        if (info.PendingSkinSelection[slotType] != -1)
                        {
                            SkinSelect((SelectionType)slotType, info.PendingSkinSelection[slotType], info.Peer);
                        }
                    }

                    SetReady(info.PendingReady, info.Peer);
                }
            }

            if (stillWaiting)
            {
                // This load asks for options, masteries and disciplines but not forge loadouts,
                // and reuses the platform from the record just received.
                QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags();
                flags.Options = true;
                flags.Masteries = true;
                flags.Disciplines = true;
                flags.Platform = clientData.Platform;

                Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.BroadcastToAllListeners("EndAPI:LoadAccount", ref EndAccountID, ref flags);
            }
        }
    }

    /// <summary>
    /// Entry point for clients. The peer is marked as a Client before validation, so even a peer
    /// that gets rejected is no longer treated as a server.
    /// </summary>
    [RPC]
    private void ClientLogin(long endAccountID, String Token, long SessionID, PlatformExtraInfo.Platform Platform, NetworkLobbyBase.PlayerState currentState, NetworkP2PMessageInfo info)
    {
        Debug.Log("Received Client Verification Info: " + endAccountID.ToString() + ", " + info.sender.endpoint + ", CurrentState: " + currentState + ", SessionID: " + SessionID + ", Platform: " + Platform.ToString());
        m_PeerIdentifiers[info.sender] = NetworkPeerType.Client;

        // Until options are loaded, login is refused by disconnecting, without sending any error.
        if(!m_OptionsLoaded)
        {
            if (IsConnected(info.sender))
            {
                Disconnect(info.sender);
            }
            return;
        }

        // Each rejection sends its error and then disconnects. The connection is checked again
        // before each step.
        if (Token == null)
        {
            if (IsConnected(info.sender))
            {
                RPCtoPeer("LoginError", info.sender, new object[] { NetworkLobbyBase.LoginErrors.INVALID_TOKEN });
            }

            if (IsConnected(info.sender))
            {
                Disconnect(info.sender);
            }
            return;
        }

        // Account IDs must be positive; zero or negative gets INVALID_UID.
        if (endAccountID <= 0)
        {
            if (IsConnected(info.sender))
            {
                RPCtoPeer("LoginError", info.sender, new object[] { NetworkLobbyBase.LoginErrors.INVALID_UID });
            }
            if (IsConnected(info.sender))
            {
                Disconnect(info.sender);
            }
            return;
        }

        // During shutdown the client is told, but there is no return, so login goes on.
        if (m_Shutdown)
        {
            if (IsConnected(info.sender))
            {
                RPCtoPeer("LobbyShutdown", info.sender, new object[] { m_ShutdownMessage, true });
            }
        }

        // Party size and the minimum level for solo practice are sent right away, before the
        // account data arrives.
        RPCtoPeer("PartySize", info.sender, new object[] { m_MaxPartySize });
        RPCtoPeer("MinSoloLvl", info.sender, new object[] { m_MinLevelForSoloPractice });

        // Create client record.  We have basic info, but we need to get the more details from the database
        ClientInfo newClientInfo = new ClientInfo();
        newClientInfo.Peer = info.sender;
        // The lobby-local ID is separate from the account ID (Uid); other clients see this ID in
        // room messages such as RemovePlayer.
        newClientInfo.ID = GetNewClientID();
        newClientInfo.Uid = endAccountID;
        newClientInfo.Token = Token;
        newClientInfo.CurrentState = currentState;
        newClientInfo.SessionID = SessionID;
        // Until FinishClientLogin clears this flag, FavoriteOptionsChanged and
        // MapPreferencesChanged ignore this client.
        newClientInfo.WaitingOnInitialLoad = true;
        // One outstanding load is counted here; OnLoadUserInfo counts it down to zero before
        // applying buffered selections.
        ++newClientInfo.UserInfoWaitCounter;
        // Dictionary.Add throws if this peer is already waiting, so a peer needs its previous
        // login to finish before it can log in again.
        m_ClientsWaitingOnUserInfo.Add(info.sender, newClientInfo);

        QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags();
        flags.Options = true;
        flags.Masteries = true;
        flags.Disciplines = true;
        // Forge loadouts are only requested for clients logging in from the forge or the menu.
        flags.ForgeLoadouts = currentState == NetworkLobbyBase.PlayerState.InForge || currentState == NetworkLobbyBase.PlayerState.InMenu;
        flags.Platform = Platform;

        Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.BroadcastToAllListeners("EndAPI:LoadAccount", ref endAccountID, ref flags);
    }

    /// <summary>
    /// Copies the account record onto the client, applies discipline, ends older sessions of the
    /// same account and files the client by its reported state.
    /// </summary>
    private void FinishClientLogin(ClientInfo newClientInfo, QuavaVoAPIModels.UserRecord user)
    {
        newClientInfo.Username = user.Handle;
        newClientInfo.Platform = user.Platform;
        newClientInfo.PlatformUserID = user.PlatformUserID;
        newClientInfo.IsAdmin = user.IsAdmin;
        newClientInfo.IsDeveloper = user.IsDeveloper;
        newClientInfo.AccountLevel = user.Lvl;
        newClientInfo.Rating = user.Rating;
        newClientInfo.LanguageCode = LocalizationManager.GetLocaleFromString(user.Locale);
        newClientInfo.IsPremium = user.PremiumUser;
        newClientInfo.WaitingOnInitialLoad = false;
        // A missing favorite is stored as -1.
        newClientInfo.FavoriteWeaponOption = user.FavoriteWeaponOption.HasValue ? user.FavoriteWeaponOption.Value : -1;
        newClientInfo.FavoriteDragonOption = user.FavoriteDragonOption.HasValue ? user.FavoriteDragonOption.Value : -1;

        // Check Players Discipline
        QuavaVoAPIModels.UserDiscipline disc = null;
        // A hard or soft ban sends the remaining time as ticks, the message and the end date, then
        // disconnects. The return leaves the client out of every list. An end date 90 minutes away
        // gives the ticks of a 1.5-hour TimeSpan.
        if (QuavaVoAPIUtilities.GetUserDisciplined(user.EndAccountID, QuavaVoAPIModels.UserDiscipline.Action.HARD_BANNED, out disc) || QuavaVoAPIUtilities.GetUserDisciplined(user.EndAccountID, QuavaVoAPIModels.UserDiscipline.Action.SOFT_BANNED, out disc))
        {
            if (IsConnected(newClientInfo.Peer))
            {
                TimeSpan time = disc.DisciplineEndDate - System.DateTime.UtcNow;
                RPCtoPeer("Banned", newClientInfo.Peer, new object[] { time.Ticks, (disc.DisciplineMessage != null ? disc.DisciplineMessage : String.Empty), disc.DisciplineEndDate });
                Disconnect(newClientInfo.Peer);
            }

            return;
        }
        else if (QuavaVoAPIUtilities.GetUserDisciplined(user.EndAccountID, QuavaVoAPIModels.UserDiscipline.Action.MUTED, out disc))
        {
            if (IsConnected(newClientInfo.Peer))
            {
                TimeSpan time = disc.DisciplineEndDate - System.DateTime.UtcNow;
                RPCtoPeer("Muted", newClientInfo.Peer, new object[] { time.Ticks, (disc.DisciplineMessage != null ? disc.DisciplineMessage : String.Empty) });
            }

            newClientInfo.MutedUntil = disc.DisciplineEndDate;
        }
        else
        {
            newClientInfo.MutedUntil = null;
        }

        // Cheater status is checked apart from bans and mutes and only stores its end date.
        if (QuavaVoAPIUtilities.GetUserDisciplined(user.EndAccountID, QuavaVoAPIModels.UserDiscipline.Action.CHEATER, out disc))
        {
            newClientInfo.CheaterUntil = disc.DisciplineEndDate;
        }
        else
        {
            newClientInfo.CheaterUntil = null;
        }

        ClientInfo otherClient;
        // Each list is searched for the same account. The same peer means this session is already
        // listed, so login stops there. A different peer gets DuplicateLogin, is disconnected and
        // is removed, so the newest login wins. Each of the following blocks does the same for one
        // more list.
        if (GetClientByUid(m_IdleClientList, newClientInfo.Uid, out otherClient))
        {
            Debug.Log("Client was duplicate in idle list:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
             if (otherClient.Peer == newClientInfo.Peer)
            {
                Debug.Log("Client overwriting its own peer:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
                return;
            }

            if (IsConnected(otherClient.Peer))
            {
                RPCtoPeer("DuplicateLogin", otherClient.Peer, new object[] { });
            }
            if (IsConnected(otherClient.Peer))
            {
                Disconnect(otherClient.Peer);
            }

            m_IdleClientList.Remove(otherClient.Peer);
        }


        if (GetClientByUid(m_SoloClientList, newClientInfo.Uid, out otherClient))
        {
            Debug.Log("Client was duplicate in solo list:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
            if (otherClient.Peer == newClientInfo.Peer)
            {
                Debug.Log("Client overwriting its own peer:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
                return;
            }

            if (IsConnected(otherClient.Peer))
            {
                RPCtoPeer("DuplicateLogin", otherClient.Peer, new object[] { });
            }
            if (IsConnected(otherClient.Peer))
            {
                Disconnect(otherClient.Peer);
            }

            m_SoloClientList.Remove(otherClient.Peer);
        }

        if (GetClientByUid(m_ClientsInAdventure, newClientInfo.Uid, out otherClient))
        {
            Debug.Log("Client was duplicate in adventure list:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
            if (otherClient.Peer == newClientInfo.Peer)
            {
                Debug.Log("Client overwriting its own peer:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
                return;
            }

            if (IsConnected(otherClient.Peer))
            {
                RPCtoPeer("DuplicateLogin", otherClient.Peer, new object[] { });
            }
            if (IsConnected(otherClient.Peer))
            {
                Disconnect(otherClient.Peer);
            }

            m_ClientsInAdventure.Remove(otherClient.Peer);
        }

        if (GetClientByUid(m_QueuedClientList, newClientInfo.Uid, out otherClient))
        {
            Debug.Log("Client was duplicate in queue:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
            if (otherClient.Peer == newClientInfo.Peer)
            {
                Debug.Log("Client overwriting its own peer:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
                return;
            }

            if (IsConnected(otherClient.Peer))
            {
                RPCtoPeer("DuplicateLogin", otherClient.Peer, new object[] { });
            }
            if (IsConnected(otherClient.Peer))
            {
                Disconnect(otherClient.Peer);
            }

            m_QueuedClientList.Remove(otherClient.Peer);
        }

        if (GetClientByUid(m_QueuedClientListLevel1, newClientInfo.Uid, out otherClient))
        {
            Debug.Log("Client was duplicate in queue:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
            if (otherClient.Peer == newClientInfo.Peer)
            {
                Debug.Log("Client overwriting its own peer:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
                return;
            }

            if (IsConnected(otherClient.Peer))
            {
                RPCtoPeer("DuplicateLogin", otherClient.Peer, new object[] { });
            }
            if (IsConnected(otherClient.Peer))
            {
                Disconnect(otherClient.Peer);
            }

            m_QueuedClientListLevel1.Remove(otherClient.Peer);
        }

        if (GetClientByUid(m_ClientsWaitingOnRejoin, newClientInfo.Uid, out otherClient))
        {
            Debug.Log("Client was duplicate in 'waiting for rejoin' list:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
            if (otherClient.Peer == newClientInfo.Peer)
            {
                Debug.Log("Client overwriting its own peer:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
                return;
            }

            if (IsConnected(otherClient.Peer))
            {
                RPCtoPeer("DuplicateLogin", otherClient.Peer, new object[] { });
            }
            if (IsConnected(otherClient.Peer))
            {
                Disconnect(otherClient.Peer);
            }

            m_ClientsWaitingOnRejoin.Remove(otherClient.Peer);
        }

        // For rooms only the dictionary entry is removed here; the room's own Clients list is not
        // touched.
        if (GetClientByUid(m_ClientsInRooms, newClientInfo.Uid, out otherClient))
        {
            Debug.Log("Client was duplicate in room:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
            if (otherClient.Peer == newClientInfo.Peer)
            {
                Debug.Log("Client overwriting its own peer:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
                return;
            }

            if (IsConnected(otherClient.Peer))
            {
                RPCtoPeer("DuplicateLogin", otherClient.Peer, new object[] { });
            }
            if (IsConnected(otherClient.Peer))
            {
                Disconnect(otherClient.Peer);
            }

            m_ClientsInRooms.Remove(otherClient.Peer);
        }

        if (GetClientByUid(m_ClientsInPreRoom, newClientInfo.Uid, out otherClient))
        {
            Debug.Log("Client was duplicate in pre-room:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
            if (otherClient.Peer == newClientInfo.Peer)
            {
                Debug.Log("Client overwriting its own peer:" + otherClient.Uid + "," + otherClient.Peer.endpoint);
                return;
            }

            if (IsConnected(otherClient.Peer))
            {
                RPCtoPeer("DuplicateLogin", otherClient.Peer, new object[] { });
            }
            if (IsConnected(otherClient.Peer))
            {
                Disconnect(otherClient.Peer);
            }

            m_ClientsInPreRoom.Remove(otherClient.Peer);
        }

        // Runs after every duplicate has been handled, just before the client is filed into its
        // list.
        UpdatePlayerForgeLoadouts(newClientInfo, false);

        newClientInfo.ChatGroupID = GetClientChatGroup(newClientInfo.Platform);

        // The state reported at login picks the list: InMatch goes to the solo list, InAdventure
        // to the adventure list, and every other state to the idle list.
        if (newClientInfo.CurrentState == NetworkLobbyBase.PlayerState.InMatch)
        {
            m_SoloClientList.Add(newClientInfo.Peer, newClientInfo);
        }
        else if (newClientInfo.CurrentState == NetworkLobbyBase.PlayerState.InAdventure)
        {
            m_ClientsInAdventure.Add(newClientInfo.Peer, newClientInfo);
        }
        else
        {
            m_IdleClientList.Add(newClientInfo.Peer, newClientInfo);
        }
        // Sent after the client is listed, so the count includes it.
        SendNumUsersInLobby();

        //A function to send them any general messages and messages for their chat group
        SendBackLoggedMessagesToNewClient(newClientInfo);

        // Every new client gets the current maintenance message, even when it is empty.
        RPCtoPeer("MaintStatusUpdt", newClientInfo.Peer, new object[] { m_MaintenanceMessage });
    }

    /// <summary>
    /// Returns the key of the first group in m_ChatGroups, in enumeration order, whose platform
    /// list holds this platform, or -1 when no group lists it.
    /// </summary>
    private int GetClientChatGroup(PlatformExtraInfo.Platform clientPlatform)
    {
        int chatGroup = -1;
        foreach (var item in m_ChatGroups)
        {
            if (item.Value.Contains((int)clientPlatform))
            {
                chatGroup = item.Key;
                break;
            }
        }

        return chatGroup;
    }
    
}
