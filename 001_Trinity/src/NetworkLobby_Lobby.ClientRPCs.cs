/*
 * Handles the lobby server's side of client remote calls: loadout choices (ship, weapon, avatar
 * and their skins, ops, boosts, tech), ready state, joining and leaving the match queue, lobby and
 * room chat, kicks, rejoining a running match, account reloads after a purchase, parties and
 * player status queries. Each client is a ClientInfo stored in one of several peer-keyed
 * dictionaries (idle, queued, pre-room, in rooms, solo, adventure, waiting on user info or on
 * rejoin), and handlers look the sender up there before acting. Choices are checked against
 * counts, option IDs and account ownership fetched through Messenger broadcasts, then written to
 * the ClientInfo and sent out: in the pre-room to the party (or the client alone), in a room to
 * teammates or the whole room. While UserInfoWaitCounter is above zero, selection and ready
 * requests are parked in pending fields instead of applied.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net.Mail;
using UnityEngine;
using QuavaVoAPIModels;
using LogLevel = uLink.NetworkLogLevel;
using ErrorCode = uLink.NetworkConnectionError;
using Debug = UnityEngine.Debug;

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
    #region RPCs

    /// <summary>
    /// Sends one slot's skin index with the owner's ID. In the pre-room it goes to every party
    /// member, the owner included since it is in its own member list, or to the owner alone. In a
    /// room it goes to everyone or only to teammates, depending on m_SendShipSelectionToEnemies.
    /// </summary>
    void SendSkinSelection(SelectionType sel, ClientInfo cInfo)
    {
        if (cInfo != null && cInfo.IsInPreRoom)
        {
            if (cInfo.Party != null)
            {
                for (int i = 0; i < cInfo.Party.Members.Count; ++i)
                {
                    ClientInfo member = cInfo.Party.Members[i];

                    // The RPC name comes from c_RPCSendSkinSelection, indexed by the SelectionType
                    // value, so each slot has its own message.
                    RPCtoPeer(c_RPCSendSkinSelection[(int)sel], member.Peer, cInfo.ID, cInfo.SelectedSkin[(int)sel]);
                }
            }
            else
            {
                RPCtoPeer(c_RPCSendSkinSelection[(int)sel], cInfo.Peer, cInfo.ID, cInfo.SelectedSkin[(int)sel]);
            }
        }
        else
        {
            RPCtoPeer(c_RPCSendSkinSelection[(int)sel],
                m_SendShipSelectionToEnemies ? GetPeersInRoom(cInfo.Room) : GetTeammatesInRoom(cInfo.Room, cInfo.Team),
                cInfo.ID, cInfo.SelectedSkin[(int)sel]);
        }
    }

    #endregion

    #region Ships

    #region RPCs

    /// <summary>
    /// The selection handlers only map the RPC to a SelectionType. The client is always resolved
    /// from info.sender, so a peer can change only its own loadout.
    /// </summary>
    [RPC]
    void ClientSelectShip(int shipIndex, uLink.NetworkP2PMessageInfo info)
    {
        ShipSelect(SelectionType.Ship, shipIndex, info.sender);
    }

    [RPC]
    void ClientSelectWeapon(int weaponIndex, uLink.NetworkP2PMessageInfo info)
    {
        ShipSelect(SelectionType.Weapon, weaponIndex, info.sender);
    }

    [RPC]
    void ClientSelectAvatar(int avatarIndex, uLink.NetworkP2PMessageInfo info)
    {
        ShipSelect(SelectionType.Avatar, avatarIndex, info.sender);
    }

    [RPC]
    void ClientSelectSkin(int skinIndex, uLink.NetworkP2PMessageInfo info)
    {
        SkinSelect(SelectionType.Ship, skinIndex, info.sender);
    }

    [RPC]
    void ClientSelectWSkin(int skinIndex, uLink.NetworkP2PMessageInfo info)
    {
        SkinSelect(SelectionType.Weapon, skinIndex, info.sender);
    }

    [RPC]
    void ClientSelectASkin(int skinIndex, uLink.NetworkP2PMessageInfo info)
    {
        SkinSelect(SelectionType.Avatar, skinIndex, info.sender);
    }

    /// <summary>
    /// This RPC can only set ready. Ready is cleared elsewhere: by changing a selection, op, boost
    /// or tech, or by leaving the queue.
    /// </summary>
    [RPC]
    void ClientReady(uLink.NetworkP2PMessageInfo info)
    {
        SetReady(true, info.sender);
    }

    #endregion

    #region Functions

    bool GetClientInRoomOrPreRoom(uLink.NetworkPeer peer, out ClientInfo cInfo)
    {
        // Rooms are searched before the pre-room. Idle or queued peers give false, so their
        // selection and ready requests are dropped.
        return m_ClientsInRooms.TryGetValue(peer, out cInfo) || m_ClientsInPreRoom.TryGetValue(peer, out cInfo);
    }

    /// <summary>
    /// While the account reloads (UserInfoWaitCounter above 0) the selection is kept as pending and applied by
    /// OnLoadUserInfo. A changed selection resets that slot's skin and takes the client out of ready state.
    /// </summary>
    void ShipSelect(SelectionType sel, int index, uLink.NetworkPeer peer)
    {
        ClientInfo cInfo;
        // The sender must be in a room or the pre-room. Otherwise the request is silently ignored.
        if (!GetClientInRoomOrPreRoom(peer, out cInfo))
        {
            return;
        }
        if (cInfo.UserInfoWaitCounter > 0)
        {
            // Only the latest request per slot is kept while the account loads; a later one
            // overwrites it.
            cInfo.PendingShipSelection[(int)sel] = index;
            return;
        }
        // -1 marks the slot as having no pending request, so a handled direct request leaves
        // nothing behind to be replayed.
        cInfo.PendingShipSelection[(int)sel] = -1;

        // checkTeammates is true here, so an index already held by a teammate is refused just like
        // a locked one. Only the sender gets the failure RPC.
        if (!PlayerCanUseShip(sel, cInfo, index, true))
        {
            RPCtoPeer(c_RPCSendSelectionFail[(int)sel], peer);
            return;
        }

        // The order matters because ClaimFavorite reads SelectedShip. The old favorite claim is
        // released while the old index is still set, and the new claim is made after the new index
        // is written. Re-selecting the same index skips both, which keeps Add and Remove on the
        // claim lists paired.
        if (cInfo.SelectedShip[(int)sel] != index)
        {
            ClaimFavorite(cInfo, sel, false);
            cInfo.SelectedShip[(int)sel] = index;
            // -1 is the default skin, so a new ship or weapon never keeps a skin index that
            // belonged to the previous one.
            cInfo.SelectedSkin[(int)sel] = -1;
            ClaimFavorite(cInfo, sel, true);
            // A loadout change after readying drops ready and pending ready together and tells the
            // audience, so players must confirm the new loadout.
            if (cInfo.Ready)
            {
                Debug.Log("Client (" + cInfo.Uid + ") Selecting " + sel + " Was Ready, No Longer Ready");
                cInfo.Ready = cInfo.PendingReady = false;
                SendClientReadyState(cInfo);
            }
        }

        Debug.Log("Client (" + cInfo.Uid + ") Selected " + sel + " " + index);
        // The selection is sent even when the index did not change, so repeating a choice re-sends
        // it.
        SendShipSelection(sel, cInfo);

        if (SelectionType.Weapon == sel)
        {
            // The forge loadout is rebuilt from the new weapon before AutoSelectWeaponSkin runs,
            // so the skin step sees the current weapon's loadout.
            cInfo.ForgeLoadout = cInfo.GetSelectedForgeLoadout();
            AutoSelectWeaponSkin(cInfo);
        }
    }

    /// <summary>
    /// Keeps the room's team claim lists holding the favorites that team members have selected.
    /// </summary>
    void ClaimFavorite(ClientInfo cInfo, SelectionType sel, bool claim)
    {
        RoomInfo room = cInfo.Room;
        // Only ship and weapon have a favorite. Avatars map to -1 and return at the next check.
        int favorite = (SelectionType.Ship == sel) ? cInfo.FavoriteDragonOption : (SelectionType.Weapon == sel) ? cInfo.FavoriteWeaponOption : -1;
        // Nothing is claimed without a room, a favorite or a selection, or for a team other than 0
        // or 1, since only those two teams have claim lists.
        if (null == room || favorite == -1 || cInfo.SelectedShip[(int)sel] < 0 || (cInfo.Team != 0 && cInfo.Team != 1))
        {
            return;
        }
        int optionID = -1;
        // The selected index is turned into an option ID through a broadcast. For example,
        // favorite 12 with selected index 3 is claimed only if index 3 maps to option 12.
        Messenger<int, int>.BroadcastToAllListeners(c_GetSelectionIDFromIndex[(int)sel], ref cInfo.SelectedShip[(int)sel], ref optionID);
        if (optionID != favorite)
        {
            return;
        }
        // The list is chosen by slot and team. A weapon favorite on team 1 goes into
        // ClaimedWeaponsListTeam1.
        List<int> claims = (SelectionType.Ship == sel) ? (cInfo.Team == 0 ? room.ClaimedDragonsListTeam0 : room.ClaimedDragonsListTeam1)
                                                       : (cInfo.Team == 0 ? room.ClaimedWeaponsListTeam0 : room.ClaimedWeaponsListTeam1);
        if (claim)
        {
            // Add allows duplicates and Remove drops one occurrence, so each claim must be matched
            // by exactly one release.
            claims.Add(favorite);
        }
        else
        {
            claims.Remove(favorite);
        }
    }

    void SendShipSelection(SelectionType sel, ClientInfo cInfo)
    {
        // One argument array (client ID, index, mastery level for the slot) is reused for every
        // recipient.
        object[] args = new object[] { cInfo.ID, cInfo.SelectedShip[(int)sel], cInfo.GetMasteryLevel(sel) };
        if (cInfo.IsInPreRoom)
        {
            if (cInfo.Party != null)
            {
                for (int i = 0; i < cInfo.Party.Members.Count; ++i)
                {
                    RPCtoPeer(c_RPCSendSelection[(int)sel], cInfo.Party.Members[i].Peer, args);
                }
            }
            else
            {
                RPCtoPeer(c_RPCSendSelection[(int)sel], cInfo.Peer, args);
            }
        }
        else
        {
            RPCtoPeer(c_RPCSendSelection[(int)sel],
                m_SendShipSelectionToEnemies ? GetPeersInRoom(cInfo.Room) : GetTeammatesInRoom(cInfo.Room, cInfo.Team), args);
        }
    }

    /// <summary>
    /// A selection is usable when the index is in range and the option is free this rotation (global or the room's
    /// AutoSet options), unlocked by the player, or allowed to developers. With checkTeammates, a category that allows
    /// no duplicates also refuses what a teammate (or, in the pre-room, a party member) already selected.
    /// </summary>
    bool PlayerCanUseShip(SelectionType sel, ClientInfo cInfo, int index, bool checkTeammates)
    {
        int count = 0;
        // The option count comes from a listener. Valid indices are 0 to count-1; with count 5,
        // index 5 or -1 is refused at once.
        Messenger<int>.BroadcastToAllListeners(c_GetSelectionCount[(int)sel], ref count);
        if (index < 0 || index >= count)
        {
            return false;
        }

        int optionID = -1;
        Messenger<int, int>.BroadcastToAllListeners(c_GetSelectionIDFromIndex[(int)sel], ref index, ref optionID);
        // Any one source makes the option usable: the debug flag, the global free rotation, the
        // room's rotation, or ownership. Ownership involves an account query and is checked only
        // when the others fail.
        bool usable = debugModeAllowAllShips
            || m_GlobalAvailableShips[(int)sel].Contains(optionID)
            || (null != cInfo.Room && cInfo.Room.AvailableShips[(int)sel].Contains(optionID))
            || PlayerHasUnlocked(cInfo, optionID, m_AllowDeveloperOnlyShips);
        if (!usable)
        {
            return false;
        }

        // Duplicate checks apply only when the caller asks for them and the slot's category
        // forbids duplicates.
        if (checkTeammates && !c_AllowDuplicateSelections[(int)sel])
        {
            List<ClientInfo> teammates = new List<ClientInfo>();
            if (null != cInfo.Room)
            {
                // In a room, teammates are clients with the same Team value, including the client
                // itself; it is skipped by reference below. The party is used only when there is
                // no room.
                foreach (ClientInfo client in cInfo.Room.Clients)
                {
                    if (client.Team == cInfo.Team)
                    {
                        teammates.Add(client);
                    }
                }
            }
            else if (null != cInfo.Party)
            {
                teammates.AddRange(cInfo.Party.Members);
            }
            foreach (ClientInfo mate in teammates)
            {
                // Indices are compared, not option IDs, so two clients clash only on the same list
                // position.
                if (mate != cInfo && mate.SelectedShip[(int)sel] == index)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Gives the client the first usable selection, not taken by a teammate if possible, and otherwise the first
    /// usable one or index 0, so that a player always goes into a match with something selected.
    /// </summary>
    void AssignFirstAvailableShip(SelectionType sel, ClientInfo cInfo)
    {
        int count = 0;
        Messenger<int>.BroadcastToAllListeners(c_GetSelectionCount[(int)sel], ref count);
        int chosen = -1;
        // Pass 0 respects teammates and pass 1 ignores them; the loop stops once something is
        // chosen. With index 0 taken by a teammate, 1 locked and 2 free, pass 0 picks 2. If every
        // usable index is taken, pass 1 picks the first usable one.
        for (int pass = 0; pass < 2 && chosen < 0; ++pass)
        {
            for (int index = 0; index < count; ++index)
            {
                if (PlayerCanUseShip(sel, cInfo, index, pass == 0))
                {
                    chosen = index;
                    break;
                }
            }
        }
        if (chosen < 0)
        {
            // When nothing at all is usable, index 0 is forced so the slot is never left empty.
            chosen = 0;
        }

        // Same release, write, claim order as ShipSelect. Here it runs even when the index is
        // unchanged, and the release before the claim keeps the claim list balanced.
        ClaimFavorite(cInfo, sel, false);
        cInfo.SelectedShip[(int)sel] = chosen;
        cInfo.SelectedSkin[(int)sel] = -1;
        ClaimFavorite(cInfo, sel, true);
        Debug.Log("Client (" + cInfo.Uid + ") Assigned " + sel + " " + chosen);
        SendShipSelection(sel, cInfo);
        if (SelectionType.Weapon == sel)
        {
            cInfo.ForgeLoadout = cInfo.GetSelectedForgeLoadout();
            AutoSelectWeaponSkin(cInfo);
        }
    }

    /// <summary>
    /// Skin -1 is the default skin. Otherwise it must be one of the selection's skins that the player has unlocked;
    /// the forged weapon skin (option -99) needs a completely forged weapon.
    /// </summary>
    void SkinSelect(SelectionType sel, int skinIndex, uLink.NetworkPeer peer)
    {
        ClientInfo cInfo;
        if (!GetClientInRoomOrPreRoom(peer, out cInfo))
        {
            return;
        }
        // As in ShipSelect, a skin request during an account reload is parked per slot and the
        // rest is skipped.
        if (cInfo.UserInfoWaitCounter > 0)
        {
            cInfo.PendingSkinSelection[(int)sel] = skinIndex;
            return;
        }
        cInfo.PendingSkinSelection[(int)sel] = -1;

        // The default skin needs no checks. Any other value fails unless the lookup below approves
        // it.
        bool canSelect = (skinIndex == -1);
        // Negative indices other than -1, and requests without a selected ship or weapon, fall
        // through with canSelect false.
        if (!canSelect && cInfo.SelectedShip[(int)sel] >= 0 && skinIndex >= 0)
        {
            PlayerShipListUI.SShipInfo shipInfo = null;
            // The skin list belongs to the currently selected index, so a skin is validated
            // against what the client holds now.
            Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(c_GetInfoFromIndex[(int)sel], ref cInfo.SelectedShip[(int)sel], ref shipInfo);
            // A missing info record or an index past the end of skinInfo leaves canSelect false.
            // With three skins, index 3 is refused.
            if (shipInfo != null && shipInfo.skinInfo != null && skinIndex < shipInfo.skinInfo.Length)
            {
                int skinOptionID = shipInfo.skinInfo[skinIndex].optionID;
                // The -99 option ID takes the forge path instead of the ownership check.
                if (skinOptionID == -99)
                {
                    // Without a forge definition this skin can never be selected; the debug flag
                    // on the definition skips the forged check.
                    canSelect = m_ForgeDefinition != null && (m_ForgeDefinition.m_DebugForceForgeSkins || m_ForgeDefinition.IsCompletelyForged(cInfo.ForgeLoadout));
                }
                else
                {
                    canSelect = debugModeAllowAllShips || PlayerHasUnlocked(cInfo, skinOptionID, m_AllowDeveloperOnlySkins);
                }
            }
        }

        if (!canSelect)
        {
            RPCtoPeer(c_RPCSendSkinSelectionFail[(int)sel], peer);
            return;
        }

        // Unlike a ship change, a skin change leaves ready state alone.
        cInfo.SelectedSkin[(int)sel] = skinIndex;
        Debug.Log("Client (" + cInfo.Uid + ") Selected " + sel + " Skin " + skinIndex);
        SendSkinSelection(sel, cInfo);
    }

    #endregion

    #endregion

    #region Ready

    /// <summary>
    /// While the account reloads the requested state is kept in PendingReady and applied by OnLoadUserInfo.
    /// </summary>
    void SetReady(bool ready, uLink.NetworkPeer peer)
    {
        ClientInfo cInfo;
        if (!GetClientInRoomOrPreRoom(peer, out cInfo))
        {
            // An unknown peer gets ReadyFail only when it asked to become ready and is still
            // connected; an unready request gets no reply.
            if (ready && IsConnected(peer))
            {
                RPCtoPeer("ReadyFail", peer);
            }
            return;
        }
        if (cInfo.UserInfoWaitCounter > 0)
        {
            cInfo.PendingReady = ready;
            return;
        }
        // The change is measured before the write, so repeating the current state sends nothing.
        // PendingReady is kept equal to Ready.
        bool changed = cInfo.Ready != ready;
        cInfo.Ready = cInfo.PendingReady = ready;
        Debug.Log("Client (" + cInfo.Uid + ") Ready: " + ready);
        if (changed)
        {
            SendClientReadyState(cInfo);
        }
    }

    /// <summary>
    /// In the pre-room the party (or the client alone) hears it; in a room everyone in the room.
    /// </summary>
    void SendClientReadyState(ClientInfo cInfo)
    {
        if (cInfo.IsInPreRoom)
        {
            if (cInfo.Party != null)
            {
                for (int i = 0; i < cInfo.Party.Members.Count; ++i)
                {
                    RPCtoPeer("Ready", cInfo.Party.Members[i].Peer, cInfo.ID, cInfo.Ready);
                }
            }
            else
            {
                RPCtoPeer("Ready", cInfo.Peer, cInfo.ID, cInfo.Ready);
            }
        }
        else if (null != cInfo.Room)
        {
            RPCtoPeer("Ready", GetPeersInRoom(cInfo.Room), cInfo.ID, cInfo.Ready);
        }
    }

    #endregion

    #region Queue

    [RPC]
    void ClientJoinQueue(MatchTypes queueType, uLink.NetworkP2PMessageInfo info)
    {
        if (m_Shutdown)
        {
            // The trailing false goes with the shutdown message; the request stops here.
            RPCtoPeer("LobbyShutdown", info.sender, m_ShutdownMessage, false);
            return;
        }
        ClientInfo cInfo;
        // Only idle clients can join. Clients already queued, in the pre-room or in a room are
        // ignored.
        if (!m_IdleClientList.TryGetValue(info.sender, out cInfo))
        {
            return;
        }
        // Session ID 0 counts as no session when valid sessions are required.
        if (m_RequireValidSessionID && cInfo.SessionID == 0L)
        {
            RPCtoPeer("InvalidSession", info.sender);
            return;
        }
        Debug.Log("Received Client Join Queue Request: " + cInfo.Uid + "," + queueType);
        cInfo.QueueType = queueType;

        ClientInfo activeClient;
        ServerInfo activeServer;
        // A client whose uid is still in an active server's room is sent ExistingMatch. It is put
        // on the rejoin list once and stays idle until ClientRejoin decides.
        if (GetActiveClient(cInfo.Uid, out activeClient, out activeServer))
        {
            // Still in a running match: offered the rejoin instead, as for the pre-room.
            RPCtoPeer("ExistingMatch", cInfo.Peer);
            if (!m_ClientsWaitingOnRejoin.ContainsKey(cInfo.Peer))
            {
                m_ClientsWaitingOnRejoin.Add(cInfo.Peer, cInfo);
            }
            return;
        }

        // Any member's request queues the whole party with the same queue type. The loop walks a
        // copy, so changes to the party's list during AddClientToQueue do not disturb it.
        List<ClientInfo> joining = (cInfo.Party != null) ? new List<ClientInfo>(cInfo.Party.Members) : new List<ClientInfo> { cInfo };
        foreach (ClientInfo member in joining)
        {
            // Removing a peer that is not idle has no effect, so members in other states are still
            // passed to AddClientToQueue.
            m_IdleClientList.Remove(member.Peer);
            member.QueueType = queueType;
            AddClientToQueue(member);
        }
    }

    /// <summary>
    /// Takes the client out of the queue, the pre-room or its room (RemoveClientFromQueues, with its leaver ban) back to
    /// the idle list. Party members waiting with it are sent back too and told the party has left the queue.
    /// </summary>
    [RPC]
    void ClientLeaveQueue(uLink.NetworkP2PMessageInfo info)
    {
        ClientInfo cInfo;
        // If the sender was in no queue, pre-room or room, nothing happens and its party is left
        // alone.
        if (!ReturnClientToIdle(info.sender, out cInfo))
        {
            return;
        }
        Debug.Log("Client (" + cInfo.Uid + ") Left Queue");
        if (cInfo.Party != null)
        {
            foreach (ClientInfo member in cInfo.Party.Members)
            {
                ClientInfo memberInfo;
                // The sender is skipped. Only members that were actually taken out of a queue are
                // returned and told.
                if (member != cInfo && ReturnClientToIdle(member.Peer, out memberInfo))
                {
                    RPCtoPeer("PartyLeaderHasLeftQueue", member.Peer);
                }
            }
        }
    }

    bool ReturnClientToIdle(uLink.NetworkPeer peer, out ClientInfo cInfo)
    {
        // RemoveClientFromQueues does the removal and hands back the ClientInfo. False means the
        // peer was in none of those lists.
        if (!RemoveClientFromQueues(peer, out cInfo))
        {
            return false;
        }
        // Pre-room, room and both ready flags are reset so the idle client carries no stale match
        // state.
        cInfo.IsInPreRoom = false;
        cInfo.Room = null;
        cInfo.Ready = cInfo.PendingReady = false;
        // The indexer overwrites an existing entry instead of throwing, as Add would for a
        // duplicate peer.
        m_IdleClientList[peer] = cInfo;
        return true;
    }

    #endregion

    #region Chat

    [RPC]
    void ClientRoomChat(string message, uLink.NetworkP2PMessageInfo info)
    {
        ClientInfo cInfo;
        // Only clients in a room may use room chat. CanChat runs before the empty check, so an
        // empty message still updates the spam counters.
        if (!m_ClientsInRooms.TryGetValue(info.sender, out cInfo) || null == cInfo.Room || !CanChat(cInfo) || string.IsNullOrEmpty(message))
        {
            return;
        }
        LogChat(cInfo, message, "Room", cInfo.LanguageCode.ToString());
        // Room chat reaches teammates only, tagged with the sender's stored language. The fifth
        // argument is true, where lobby chat sends false in that position.
        RPCtoPeer("RoomChat", GetTeammatesInRoom(cInfo.Room, cInfo.Team), cInfo.Username, message, true, cInfo.IsDeveloper, cInfo.IsPremium, cInfo.Uid, cInfo.PlatformUserID, cInfo.IsAdmin, cInfo.Platform);
    }

    /// <summary>
    /// Lobby chat goes to every connected client outside a room (idle, queued, pre-room, solo, adventure), only to the
    /// sender's chat group when chat is split by platform, and is kept for clients who log in later.
    /// </summary>
    [RPC]
    void ClientIdleChat(string message, QuavaVo.Localization.Locale languageCode, uLink.NetworkP2PMessageInfo info)
    {
        ClientInfo cInfo;
        // A sender found in any list is still refused while in a room or while its user info
        // loads.
        if (!GetClientInAnyList(info.sender, out cInfo) || m_ClientsInRooms.ContainsKey(info.sender) || m_ClientsWaitingOnUserInfo.ContainsKey(info.sender) || !CanChat(cInfo) || string.IsNullOrEmpty(message))
        {
            return;
        }
        LogChat(cInfo, message, "Idle", languageCode.ToString());

        List<uLink.NetworkPeer> peers = new List<uLink.NetworkPeer>();
        // Six lists are scanned. Clients in rooms, waiting on user info or waiting on rejoin do
        // not hear lobby chat.
        foreach (Dictionary<uLink.NetworkPeer, ClientInfo> list in new Dictionary<uLink.NetworkPeer, ClientInfo>[] { m_IdleClientList, m_QueuedClientList, m_QueuedClientListLevel1, m_ClientsInPreRoom, m_SoloClientList, m_ClientsInAdventure })
        {
            foreach (ClientInfo client in list.Values)
            {
                // Disconnected peers are left out. With split chat only the sender's ChatGroupID
                // hears it; the sender's own peer is included when it sits in one of these lists.
                if (IsConnected(client.Peer) && (!m_ChatSplitByPlatform || client.ChatGroupID == cInfo.ChatGroupID))
                {
                    peers.Add(client.Peer);
                }
            }
        }
        if (peers.Count > 0)
        {
            RPCtoPeer("IdleChat", peers, IdleChatArgs(cInfo, message, languageCode));
        }

        // The message is kept even when nobody heard it live, so clients who arrive later can
        // still get it.
        ChatHistoryItem item = new ChatHistoryItem();
        item.speaker = cInfo;
        item.message = message;
        item.languageCode = languageCode;
        item.timestamp = Time.time;
        m_RecentChatMessages.Enqueue(item);
        // The oldest entries are dropped first. With a limit of 50, the 51st message pushes out
        // the oldest.
        while (m_RecentChatMessages.Count > m_OldChatMessageCount)
        {
            m_RecentChatMessages.Dequeue();
        }
    }

    object[] IdleChatArgs(ClientInfo speaker, string message, QuavaVo.Localization.Locale languageCode)
    {
        // Live and replayed lobby chat share this argument layout, so clients read both the same
        // way.
        return new object[] { speaker.Username, message, languageCode, speaker.IsDeveloper, speaker.IsPremium, speaker.Uid, speaker.PlatformUserID, false, speaker.IsAdmin, speaker.Platform };
    }

    /// <summary>
    /// Muted clients are told so. Messages sent less than m_AllowableSecondsPerChat apart count as spam; at
    /// m_ChatSpamCountLimit the client is muted for m_SpamMuteTimeInMinutes. The count resets after
    /// m_SpamCountResetTimeSeconds without chat. Developers may spam when m_DevsCanSpamChat is set.
    /// </summary>
    bool CanChat(ClientInfo cInfo)
    {
        // A muted client gets the remaining mute time as TimeSpan ticks, and the message is
        // refused.
        if (cInfo.MutedUntil.HasValue && cInfo.MutedUntil.Value > DateTime.UtcNow)
        {
            RPCtoPeer("Muted", cInfo.Peer, (cInfo.MutedUntil.Value - DateTime.UtcNow).Ticks, string.Empty);
            return false;
        }
        // Exempt developers return before the timestamp and counter are touched.
        if (m_DevsCanSpamChat && cInfo.IsDeveloper)
        {
            return true;
        }
        // The timestamp is updated on every check that gets past the mute, so each gap is measured
        // from the previous attempt.
        float sinceLast = Time.time - cInfo.TimeLastChatSent;
        cInfo.TimeLastChatSent = Time.time;
        // A long pause clears the count, a short gap raises it, and gaps in between leave it
        // unchanged. With 1 s allowed, 10 s reset and a limit of 5, five messages 0.5 s apart mute
        // the client.
        if (sinceLast > m_SpamCountResetTimeSeconds)
        {
            cInfo.SpamCount = 0;
        }
        else if (sinceLast < m_AllowableSecondsPerChat)
        {
            cInfo.SpamCount++;
        }
        if (cInfo.SpamCount >= m_ChatSpamCountLimit)
        {
            // The count restarts at zero, so after the mute ends the client needs a full new run
            // of fast messages to be muted again.
            cInfo.SpamCount = 0;
            TimeSpan muteTime = TimeSpan.FromMinutes(m_SpamMuteTimeInMinutes);
            cInfo.MutedUntil = DateTime.UtcNow + muteTime;
            RPCtoPeer("Muted", cInfo.Peer, muteTime.Ticks, string.Empty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Replays the kept lobby chat younger than m_OldChatMessageDuration (of the client's chat group when split).
    /// </summary>
    void SendBackLoggedMessagesToNewClient(ClientInfo newClient)
    {
        // The queue runs oldest first, so the newcomer gets messages in the order they were sent.
        foreach (ChatHistoryItem item in m_RecentChatMessages)
        {
            // Messages older than the duration are skipped but not removed; trimming happens only
            // when new chat arrives.
            if (Time.time - item.timestamp <= m_OldChatMessageDuration && (!m_ChatSplitByPlatform || item.speaker.ChatGroupID == newClient.ChatGroupID))
            {
                RPCtoPeer("IdleChat", newClient.Peer, IdleChatArgs(item.speaker, item.message, item.languageCode));
            }
        }
    }

    #endregion

    #region Moderation

    /// <summary>
    /// Only admins and developers may kick.
    /// </summary>
    [RPC]
    void KickByEndAccountID(long endAccountID, uLink.NetworkP2PMessageInfo info)
    {
        ClientInfo cInfo;
        // Admin or developer status is read from the sender's own ClientInfo. Other senders are
        // ignored without a reply.
        if (GetClientInAnyList(info.sender, out cInfo) && (cInfo.IsAdmin || cInfo.IsDeveloper))
        {
            Debug.Log("Client (" + cInfo.Uid + ") kick request: " + endAccountID);
            DisconnectPlayerByEndAccountID(endAccountID);
        }
    }

    #endregion

    #region Skins

    /// <summary>
    /// Resolves ownership of a single option ID. Developer-only access, a missing option record and
    /// free auto-set options are decided here; everything else is asked of the account.
    /// </summary>
    bool PlayerHasUnlocked(ClientInfo cInfo, int optionID, bool allowDeveloperOnly, bool allowNullOption = true)
    {
        bool selected = false;
        // Developer access applies only when the caller allows it for this category and skips the
        // option lookup entirely.
        if (allowDeveloperOnly && cInfo.IsDeveloper)
        {
            selected = true;
        }
        else
        {
            Option option = null;
            Messenger<int, Option>.BroadcastToAllListeners("EndAPI:GetOption", ref optionID, ref option);
            if (option == null)
            {
                // The option BSO doesn't exist, just approve it
                selected = allowNullOption;
            }
            else if (option.Visible && option.AutoSet)
            {
                // The option is free, no need to check further
                selected = true;
            }
            else
            {
                // See if the player has the option
                int quantity = -1;
                // The account answers through the ref flag selected, which becomes the result.
                Messenger<long, int, int, bool>.BroadcastToAllListeners("EndAPI:UserHasOption", ref cInfo.Uid, ref optionID, ref quantity, ref selected);
            }
        }
        return selected;
    }

    #endregion

    #region Ops

    #region RPCs

    [RPC]
    void ClientSelectOp(int opType, int slot, uLink.NetworkP2PMessageInfo info)
    {
        OpSelect(opType, slot, info.sender);
    }

    #endregion

    #region Functions

    void OpSelect(int opType, int slot, uLink.NetworkPeer peer)
    {
        ClientInfo cInfo = null;
        // Ops can be changed only in the pre-room. Other states are ignored without a reply.
        if (m_ClientsInPreRoom.TryGetValue(peer, out cInfo))
        {
            bool playerCanSelect = PlayerCanUseOp(cInfo, opType, slot);

            if (playerCanSelect)
            {
                // If they're ready, take them out of ready state
                if (cInfo.Ready)
                {
                    Debug.Log("Client (" + cInfo.Uid + ") Selecting Op Was Ready, No Longer Ready");
                    cInfo.Ready = cInfo.PendingReady = false;
                    SendClientReadyState(cInfo);
                }

                // The slot index was range checked in PlayerCanUseOp before this write.
                cInfo.SelectedOps[slot] = opType;

                Debug.Log("Client (" + cInfo.Uid + ") Selected Op " + opType + " for slot " + slot);

                // Send client's op selection to other clients
                SendOpsSelection(cInfo);
            }
            else
            {
                // The failure names the slot so the client can revert just that choice.
                RPCtoPeer("SelectOpFail", cInfo.Peer, slot);
            }
        }
    }

    bool PlayerCanUseOp(ClientInfo cInfo, int opIndex, int slot)
    {
        bool selected = false;
        bool alreadyInUse = false;

        // An out-of-range slot leaves both flags false, so the op is refused.
        if (slot >= 0 && slot < cInfo.SelectedOps.Length)
        {
            if (m_AllowDeveloperOnlyOps && cInfo.IsDeveloper)
            {
                selected = true;
            }
            else
            {
                PerkListUI.SPerkInfo info = null;
                // With a perk record, the account level must reach its minUpgradeLevel. Without
                // one the op stays unselectable here.
                Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref opIndex, ref info);
                if (info == null)
                {

                }
                else if (cInfo.AccountLevel >= info.minUpgradeLevel)
                {
                    selected = true;
                }
            }

            // No op may fill two slots; -1, the empty value, may repeat. With ops [3, -1, 5],
            // choosing 3 for slot 1 fails, while choosing 3 for slot 0 passes because a slot is
            // not compared with itself.
            for (int i = 0; i < cInfo.SelectedOps.Length; ++i)
            {
                // Check if the op is already used in another slot
                if (opIndex != -1 && i != slot && cInfo.SelectedOps[i] == opIndex)
                {
                    alreadyInUse = true;
                    break;
                }
            }
        }

        // The debug flag overrides the level requirement but not the duplicate rule.
        return (selected || debugModeAllowAllShips) && !alreadyInUse;
    }

    void SendOpsSelection(ClientInfo cInfo)
    {
        if (cInfo != null && cInfo.IsInPreRoom)
        {
            if (cInfo.Party != null)
            {
                for (int i = 0; i < cInfo.Party.Members.Count; ++i)
                {
                    ClientInfo member = cInfo.Party.Members[i];

                    RPCtoPeer("SelectOps", member.Peer, cInfo.ID, cInfo.SelectedOps);
                }
            }
            else
            {
                RPCtoPeer("SelectOps", cInfo.Peer, cInfo.ID, cInfo.SelectedOps);
            }
        }
        else
        {
            RPCtoPeer("SelectOps",
                m_SendShipSelectionToEnemies ? GetPeersInRoom(cInfo.Room) : GetTeammatesInRoom(cInfo.Room, cInfo.Team),
                cInfo.ID, cInfo.SelectedOps);
        }
    }

    #endregion

    #endregion

    #region Boosts

    #region RPCs

    [RPC]
    void ClientSelectBoost(int boostIndex, int slot, uLink.NetworkP2PMessageInfo info)
    {
        BoostSelect(boostIndex, slot, info.sender);
    }

    #endregion

    #region Functions

    void BoostSelect(int boostIndex, int slot, uLink.NetworkPeer peer)
    {
        ClientInfo cInfo = null;
        if (m_ClientsInPreRoom.TryGetValue(peer, out cInfo))
        {
            // The boost array must exist and the slot must be in range. Only the slot is checked
            // before the write.
            if (cInfo.SelectedBoosts == null || slot < 0 || slot >= cInfo.SelectedBoosts.Length)
            {
                return;
            }

            // If they're ready, take them out of ready state
            if (cInfo.Ready)
            {
                Debug.Log("Client (" + cInfo.Uid + ") Selecting Boost Was Ready, No Longer Ready");
                cInfo.Ready = cInfo.PendingReady = false;
                SendClientReadyState(cInfo);
            }

            // Ready was already cleared above, so the new boost goes out after the unready notice.
            cInfo.SelectedBoosts[slot] = boostIndex;

            Debug.Log("Client (" + cInfo.Uid + ") Selected Boost " + boostIndex + " for slot " + slot);

            // Send client's boost selection to other clients
            SendBoostsSelection(cInfo);
        }
    }

    void SendBoostsSelection(ClientInfo cInfo)
    {
        if (cInfo != null && cInfo.IsInPreRoom)
        {
            if (cInfo.Party != null)
            {
                for (int i = 0; i < cInfo.Party.Members.Count; ++i)
                {
                    ClientInfo member = cInfo.Party.Members[i];

                    RPCtoPeer("SelectBoosts", member.Peer, cInfo.ID, cInfo.SelectedBoosts);
                }
            }
            else
            {
                RPCtoPeer("SelectBoosts", cInfo.Peer, cInfo.ID, cInfo.SelectedBoosts);
            }
        }
        else
        {
            RPCtoPeer("SelectBoosts",
                m_SendShipSelectionToEnemies ? GetPeersInRoom(cInfo.Room) : GetTeammatesInRoom(cInfo.Room, cInfo.Team),
                cInfo.ID, cInfo.SelectedBoosts);
        }
    }

    #endregion

    #endregion

    #region The Forge

    void AssignFirstAvailableOps(ClientInfo cInfo)
    {
        int perkCount = 0;
        Messenger<int>.BroadcastToAllListeners("GetPerkCount", ref perkCount);
        bool sentNewOps = false;

        // Only empty (-1) slots are filled, each with the lowest index PlayerCanUseOp accepts.
        // Filled slots count as in use, so slots get different ops: with perks 0 to 3 usable and
        // slots [-1, 2, -1], the result is [0, 2, 1].
        for (int i = 0; i < cInfo.SelectedOps.Length; ++i)
        {
            if (cInfo.SelectedOps[i] != -1) continue;

            for (int opIndex = 0; opIndex < perkCount; ++opIndex)
            {
                if (PlayerCanUseOp(cInfo, opIndex, i))
                {
                    cInfo.SelectedOps[i] = opIndex;
                    sentNewOps = true;
                    break;
                }
            }
        }

        // The selection is sent only if a slot was actually filled.
        if (sentNewOps) SendOpsSelection(cInfo);
    }

    #region RPCs

    [RPC]
    void ClientSelectTech(string techLoadout, uLink.NetworkP2PMessageInfo info)
    {
        TechSelect(techLoadout, info.sender);
    }

    #endregion

    #region Functions

    void TechSelect(string techLoadout, uLink.NetworkPeer peer)
    {
        ClientInfo cInfo = null;
        // Tech changes are accepted only in the pre-room. The loadout string is stored as given
        // and is not sent to other clients here.
        if (m_ClientsInPreRoom.TryGetValue(peer, out cInfo))
        {
            bool playerCanSelect = true;

            if (playerCanSelect)
            {
                // If they're ready, take them out of ready state
                if (cInfo.Ready)
                {
                    Debug.Log("Client (" + cInfo.Uid + ") Selecting Tech Was Ready, No Longer Ready");
                    cInfo.Ready = cInfo.PendingReady = false;
                    SendClientReadyState(cInfo);
                }

                cInfo.SelectedTech = techLoadout;

                Debug.Log("Client (" + cInfo.Uid + ") Selected Tech " + techLoadout);
            }
            else
            {
                RPCtoPeer("SelectTechFail", cInfo.Peer, techLoadout);
            }
        }
    }

    #endregion

    #endregion

    #region Rejoin

    #region RPCs

    /// <summary>
    /// RPC from crashed/FTL clients - server will decide if the client
    /// can rejoin a game they were playing
    /// </summary>
    [RPC]
    void ClientRejoin(bool rejoinMatch, uLink.NetworkP2PMessageInfo info)
    {
        ClientInfo cInfo = null;
        // Only peers on the rejoin list, put there when an active match was found, can answer. The
        // entry is consumed either way.
        if (m_ClientsWaitingOnRejoin.TryGetValue(info.sender, out cInfo))
        {
            // Remove client from rejoin list and queue
            m_ClientsWaitingOnRejoin.Remove(info.sender);
            m_IdleClientList.Remove(info.sender);

            ClientInfo inMatchClient;
            ServerInfo server;
            // The match is looked up again because it may have ended since the client was put on
            // the rejoin list.
            if (GetActiveClient(cInfo.Uid, out inMatchClient, out server))
            {
                // The room's last-change time is refreshed whenever its client list is edited
                // here.
                server.Room.TimeLastClientChange = Time.time;

                // The old in-match ClientInfo is dropped in both branches: it is replaced on
                // rejoin, or removed when the player declines.
                server.Room.Clients.Remove(inMatchClient);

                if (rejoinMatch)
                {
                    // Arrays are copied by reference, so the new ClientInfo uses the same
                    // selection arrays the match was built with.
                    cInfo.SelectedShip = inMatchClient.SelectedShip;
                    cInfo.Team = inMatchClient.Team;
                    cInfo.SelectedOps = inMatchClient.SelectedOps;
                    cInfo.SelectedBoosts = inMatchClient.SelectedBoosts;
                    cInfo.SelectedTech = inMatchClient.SelectedTech;
                    cInfo.ForgeLoadout = inMatchClient.ForgeLoadout;

                    server.Room.Clients.Add(cInfo);

                    // Send new client info to the game server
                    RPCtoPeer("UpdatePlayer", server.Peer, cInfo.Uid, cInfo.Token);

                    UnityEngine.Debug.Log("Update server for player("
                        + cInfo.Uid + ")to:"
                        + server.Peer + "," + HashPeer(server.Peer));

                    RPCtoPeer("LocalPlayer", cInfo.Peer, cInfo.ID);

                    // The room's clients, the rejoining client included, are sent in the same
                    // AddPlayer layout as bots: ship, weapon and avatar, each followed by its
                    // skin.
                    foreach (ClientInfo client in server.Room.Clients)
                    {
                        RPCtoPeer("AddPlayer", cInfo.Peer, client.ID, client.Username, client.Ready, client.SelectedShip[0], client.SelectedSkin[0], client.SelectedShip[1], client.SelectedSkin[1], client.SelectedShip[2], client.SelectedSkin[2], client.SelectedOps, client.SelectedBoosts, client.Team, client.GetMasteryLevel(SelectionType.Ship), client.GetMasteryLevel(SelectionType.Weapon), client.GetCurrentShipTier());
                    }

                    foreach (ServerPlayerInfo bot in server.Room.Bots)
                    {
                        RPCtoPeer("AddPlayer", cInfo.Peer, bot.LobbyID, bot.Username, true, bot.SelectedShip, bot.SelectedShipSkin, bot.SelectedWeapon, bot.SelectedWeaponSkin, bot.SelectedAvatar, bot.SelectedAvatarSkin, bot.SelectedOps, bot.SelectedBoosts, bot.Team, bot.ShipMasteryLevel, bot.WeaponMasteryLevel, bot.ShipTier);
                    }

                    // Let's Go!
                    RPCtoPeer("BeginMatch", cInfo.Peer, server.ZoneName, server.IP, server.Port, cInfo.QueueType);

                    UnityEngine.Debug.Log("Reconnecting player("
                        + cInfo.Uid + ")to:"
                        + server.IP + "," + server.Port);
                }
                else
                {
                    // On decline the game server drops the player, and the client goes back into
                    // matchmaking.
                    RPCtoPeer("RemovePlayer", server.Peer, cInfo.Uid);

                    // Return client to queue
                    AddClientToQueue(cInfo);
                }
            }
            else
            {
                // Return client to queue
                if (rejoinMatch)
                {
                    // The match is gone. A client that wanted to rejoin is told it failed, and
                    // every client goes back to the queue.
                    RPCtoPeer("RejoinFail", cInfo.Peer);
                }
                AddClientToQueue(cInfo);
            }
        }
    }

    #endregion

    #endregion

    #region Membership & Payment

    #region RPCs

    [RPC]
    private void ClientPurchase(uLink.NetworkP2PMessageInfo info)
    {
        String text = "Got Client Purchase Notification: ";
        ClientInfo cInfo;
        uLink.NetworkPeer peer = info.sender;

        Debug.Log(text + peer.ToString());

        if (GetClientInAnyList(info.sender, out cInfo))
        {
            // The counter stays below 2. The first purchase starts a reload and counts 1; a second
            // during that load counts 2; later ones are ignored.
            if (cInfo.UserInfoWaitCounter < 2) // Only retry loading info once
            {
                // A load is started only from zero and never while the first account load is still
                // running. The counter still rises, which holds selections as pending until the
                // reloads finish.
                if (cInfo.UserInfoWaitCounter == 0 && !cInfo.WaitingOnInitialLoad)
                {
                    Debug.Log("Reloading Client Account (" + cInfo.Uid + ")");
                    LoadAccountFlags flags = new LoadAccountFlags(false, false);
                    // Only options are asked for, with the client's platform, since a purchase
                    // changes owned options.
                    flags.Options = true;
                    flags.Platform = cInfo.Platform;
                    Messenger<long, LoadAccountFlags>.BroadcastToAllListeners("EndAPI:LoadAccount", ref cInfo.Uid, ref flags);
                }

                cInfo.UserInfoWaitCounter++;
            }
        }
    }

    #endregion

    #endregion

    #region Party

    #region RPCs

    [RPC]
    void PartyInvite(long player, uLink.NetworkP2PMessageInfo info)
    {
        // Ignore the invite if parties are disabled
        if (m_MaxPartySize <= 1) return;

        ClientInfo inviter = null;
        // Only pre-room clients may invite. Other senders get no reply.
        if (m_ClientsInPreRoom.TryGetValue(info.sender, out inviter))
        {
            // If the inviter is in a party and it's full, refuse to proceed without sending them an invite
            if (inviter.Party != null && IsPartyFull(inviter.Party, inviter))
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.PARTY_FULL, string.Empty);
                return;
            }

            // Make sure the client is valid
            ClientInfo inMatchInviterClient;
            ServerInfo inviterMatch;
            if (GetActiveClient(inviter.Uid, out inMatchInviterClient, out inviterMatch))
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.STILL_IN_MATCH, string.Empty);
                return;
            }

            // The client is required to have a valid session
            if (m_RequireValidSessionID && inviter.SessionID == 0)
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.INVALID_SESSION, string.Empty);
                return;
            }

            // Make sure that the invitee exists
            ClientInfo invitee = null;
            // The invitee must be idle or in the pre-room; queued, in-room or solo players count
            // as not online.
            if (!GetClientByUid(m_IdleClientList, player, out invitee) &&
                !GetClientByUid(m_ClientsInPreRoom, player, out invitee))
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.INVITEE_NOT_ONLINE, string.Empty);
                return;
            }

            // Prevent the inviter from inviting themself
            if (invitee.Uid == inviter.Uid)
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.INVITEE_IS_SELF, invitee.Username);
                return;
            }

            // The invitee can't be in the middle of a match
            ClientInfo inMatchInviteeClient;
            ServerInfo inviteeMatch;
            if (GetActiveClient(invitee.Uid, out inMatchInviteeClient, out inviteeMatch))
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.INVITEE_IN_MATCH, invitee.Username);
                return;
            }

            // If the invitee is in a party already, then refuse to waste their time
            if (invitee.Party != null)
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.INVITEE_ALREADY_IN_TEAM, invitee.Username);
                return;
            }

            // The invitee cannot be sessionless
            if (m_RequireValidSessionID && invitee.SessionID == 0)
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.INVITEE_INVALID_SESSION, invitee.Username);
                return;
            }

            // A player in the forge is reported to the inviter as having declined.
            if (invitee.CurrentState == PlayerState.InForge)
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.INVITEE_DECLINED, invitee.Username);
                return;
            }

            // Store the associated invite and send it to the invitee
            int requestID = GetNewPartyRequestID();
            PartyInvitation invitation = new PartyInvitation();
            {
                invitation.inviter = inviter.Peer;
                invitation.invitee = invitee.Peer;
                invitation.inviterName = inviter.Username;
                invitation.inviteeName = invitee.Username;
                m_PartyInvites[requestID] = invitation;
            }
            RPCtoPeer("PartyRequest", invitee.Peer, inviter.Username, requestID);
        }
    }

    [RPC]
    void PartyResponse(int RequestID, bool Response, uLink.NetworkP2PMessageInfo info)
    {
        // Ignore the response if the invite was invalid or doesn't belong to this client
        if (m_MaxPartySize <= 1) return;
        PartyInvitation invite = null;
        // Another client cannot answer for the invitee. The entry is removed once validated, so
        // each invite can be answered only once.
        if (!m_PartyInvites.TryGetValue(RequestID, out invite) || invite.invitee != info.sender) return;
        m_PartyInvites.Remove(RequestID); // By this point, we've validated who received the invite

        // Get the clients involved
        ClientInfo invitee = null;
        // Both sides are looked up again because either may have changed state or left since the
        // invite.
        if (!m_IdleClientList.TryGetValue(invite.invitee, out invitee) && !m_ClientsInPreRoom.TryGetValue(invite.invitee, out invitee))
        {
            invitee = null;
        }
        ClientInfo inviter = null;
        if (!m_IdleClientList.TryGetValue(invite.inviter, out inviter) && !m_ClientsInPreRoom.TryGetValue(invite.inviter, out inviter))
        {
            inviter = null;
        }

        // If the invitee declined the invite, then notify the inviter of how much the invitee hates them
        if (!Response)
        {
            if (inviter != null && IsConnected(inviter.Peer))
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.INVITEE_DECLINED, invite.inviteeName);
            }
            return;
        }

        // If one of the needed clients is not connected, then do not proceed.
        bool badInviter = inviter == null || !IsConnected(inviter.Peer);
        bool badInvitee = invitee == null || !IsConnected(invitee.Peer);
        if (badInviter || badInvitee)
        {
            if (!badInvitee) // The inviter isn't connected anymore
            {
                RPCtoPeer("PartyError", invitee.Peer, PartyInviteErrors.INVITER_NOT_ONLINE, invite.inviterName);
            }
            else if (!badInviter) // The invitee isn't connected anymore
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.INVITEE_NOT_ONLINE, invite.inviteeName);
            }
            return;
        }

        // If the party is full by this time, let the invitee know and do not process the invite.
        if (inviter.Party != null && IsPartyFull(inviter.Party, inviter))
        {
            RPCtoPeer("PartyError", invitee.Peer, PartyInviteErrors.PARTY_FULL, invite.inviterName);
            return;
        }

        // Do not invite a client to his own party
        if (invitee.Party != null)
        {
            // Inviter and invitee already share a party, so both are told and nothing changes.
            if (invitee.Party.Members.Contains(inviter))
            {
                RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.INVITEE_ALREADY_IN_TEAM, invite.inviteeName);
                RPCtoPeer("PartyError", invitee.Peer, PartyInviteErrors.ALREADY_IN_TEAM, invite.inviterName);
                return;
            }

            // The invitee really wants to join this dude's party, so let them leave their party
            RemoveClientFromParty(invitee, PartyLeaveReasons.PLAYER_LEFT);
        }

        // Make sure that both members are not now in a match
        ClientInfo inMatchClient;
        ServerInfo inMatchServer;
        // Either player may have entered a match while the invite was pending, so both are checked
        // again.
        if (GetActiveClient(invitee.Uid, out inMatchClient, out inMatchServer))
        {
            RPCtoPeer("PartyError", inviter.Peer, PartyInviteErrors.INVITEE_IN_MATCH, invite.inviteeName);
            return;
        }
        if (GetActiveClient(inviter.Uid, out inMatchClient, out inMatchServer))
        {
            RPCtoPeer("PartyError", invitee.Peer, PartyInviteErrors.INVITER_IN_MATCH, invite.inviterName);
            return;
        }

        // At this point, all the acceptance conditions are met and so the party can happen.
        // If the inviter does not have a party, create it
        if (inviter.Party == null)
        {
            // A null party makes AddClientToParty create one with the inviter as leader; the
            // invitee then joins that party.
            AddClientToParty(null, inviter);
        }

        // The inviter has a party, so add the invitee to it
        AddClientToParty(inviter.Party, invitee);
    }

    [RPC]
    void PartyLeave(uLink.NetworkP2PMessageInfo info)
    {
        // Parties are disabled, ignore the leave command
        if (m_MaxPartySize <= 1) return;

        ClientInfo client = null;
        if (GetClientInAnyList(info.sender, out client))
        {
            // If the client is in a party, then remove it from it
            if (client.Party != null)
            {
                // Leaving works from any list, queued or in a room included, and follows the same
                // leader rules as other removals.
                RemoveClientFromParty(client, PartyLeaveReasons.PLAYER_LEFT);
            }
        }
    }

    [RPC]
    void PlayerStatus(long Uid, uLink.NetworkP2PMessageInfo info)
    {
        SendPlayerStatus(Uid, null, info);
    }

    [RPC]
    void PlayerStatusByPlatformID(string PlatformID, PlatformExtraInfo.Platform platform, uLink.NetworkP2PMessageInfo info)
    {
        // An unknown platform ID is reported with uid -1, so the client still gets an answer.
        long uid = -1;
        ClientInfo client;
        if (GetClientInAnyList(PlatformID, platform, out client))
        {
            uid = client.Uid;
        }
        SendPlayerStatus(uid, PlatformID, info);
    }

    [RPC]
    void PlayerRerolled(uLink.NetworkP2PMessageInfo info)
    {
        ClientInfo cInfo;
        if (GetClientInAnyList(info.sender, out cInfo))
        {
            int shipCount = 0;
            Messenger<int>.BroadcastToAllListeners(MsgKeys.GetShipCount, ref shipCount);

            // Nothing happens, and no reply is sent, once the rerolls are used up.
            if (cInfo.ARAMRerollsRemaining > 0)
            {
                // Ships that were already tried (or are the current selection)
                HashSet<int> triedShips = new HashSet<int>();
                // The current ship counts as tried, so a reroll never lands on it.
                triedShips.Add(cInfo.SelectedShip[(int)SelectionType.Ship]);

                // Up to shipCount attempts are made. Each draw is repeated up to shipCount times
                // while it lands on a tried ship, so a random pick can still repeat one.
                for (int attempt = 0; attempt < shipCount; ++attempt)
                {
                    int ship = UnityEngine.Random.Range(0, shipCount);
                    int retries = 0;
                    while (triedShips.Contains(ship) && retries < shipCount)
                    {
                        ship = UnityEngine.Random.Range(0, shipCount);
                        ++retries;
                    }

                    // The candidate must pass the same checks as a manual pick, teammate
                    // duplicates included; a refused one is added to the tried set.
                    if (PlayerCanUseShip(SelectionType.Ship, cInfo, ship, true))
                    {
                        cInfo.ARAMRerolledShips.Add(ship);
                        cInfo.SelectedShip[(int)SelectionType.Ship] = ship;
                        cInfo.SelectedSkin[(int)SelectionType.Ship] = -1;
                        ShipSelect(SelectionType.Ship, ship, cInfo.Peer);
                        // One reroll is spent only on success, and the client is told how many
                        // remain.
                        cInfo.ARAMRerollsRemaining--;
                        RPCtoPeer("PlayerRerolled", cInfo.Peer, cInfo.ARAMRerollsRemaining);
                        break;
                    }

                    triedShips.Add(ship);
                }
            }
        }
    }

    #endregion

    #region General functions

    void SendPlayerStatus(long Uid, string platformUserID, uLink.NetworkP2PMessageInfo info)
    {
        // Parties are disabled, nobody needs the status
        if (m_MaxPartySize <= 1) return;

        ClientInfo requester;
        // Requesters still on their first account load get no answer.
        if (GetClientInAnyList(info.sender, out requester) && !requester.WaitingOnInitialLoad)
        {
            ClientInfo client;
            ServerInfo server;
            // Each flag comes from a separate lookup by uid. A client found idle counts neither as
            // queued nor as in a room.
            bool inForge = GetClientByUid(m_IdleClientList, Uid, out client) && client.CurrentState == PlayerState.InForge;
            bool inPreRoom = GetClientByUid(m_ClientsInPreRoom, Uid, out client);
            bool idle = GetClientByUid(m_IdleClientList, Uid, out client);
            bool queued = !idle && (GetClientByUid(m_QueuedClientList, Uid, out client) || GetClientByUid(m_QueuedClientListLevel1, Uid, out client));
            bool inRoom = !idle && !queued && (GetClientByUid(m_ClientsInRooms, Uid, out client) || inPreRoom);
            bool busy = !queued && !inRoom &&
                (GetClientByUid(m_ClientsWaitingOnRejoin, Uid, out client) ||
                 GetClientByUid(m_SoloClientList, Uid, out client) ||
                 GetActiveClient(Uid, out client, out server) ||
                 GetClientByUid(m_ClientsInAdventure, Uid, out client));
            bool online = idle || queued || inRoom || busy || inPreRoom;
            // && binds tighter than ||, so this is (inPreRoom || (idle && !busy)) && !inForge. An
            // idle player still in an active match counts as busy and cannot be invited.
            bool canInvite = (inPreRoom || idle && !busy) && !inForge;

            string username = string.Empty;
            List<ClientInfo> clients;
            if (GetClientsInAnyList(Uid, out clients))
            {
                // The name and platform ID come from the first record found; if none is found, the
                // platform ID given by the caller is kept.
                username = clients[0].Username;
                platformUserID = clients[0].PlatformUserID;
            }
            if (platformUserID == null)
            {
                platformUserID = string.Empty;
            }

            RPCtoPeer("PlayerStatus", info.sender, Uid, online, canInvite, platformUserID, username);
        }
    }

    bool IsPartyFull(PartyInfo party, ClientInfo inviter)
    {
        int partySize = m_MaxPartySize;
        // Developer inviters get the larger limit only when it exceeds the normal one. With limits
        // 4 and 8, a developer's party of 5 is not full.
        if (inviter != null && inviter.IsDeveloper && m_MaxDevPartySize > m_MaxPartySize)
        {
            partySize = m_MaxDevPartySize;
        }
        // A null party is never full.
        return party != null ? party.Members.Count >= partySize : false;
    }

    void RemoveClientFromParty(ClientInfo client, PartyLeaveReasons reason)
    {
        if (client.Party != null)
        {
            // Let the party members know that the client is gone
            foreach (ClientInfo entry in client.Party.Members)
            {
                // Every connected member is told, the leaving client included, since it is still
                // in the list at this point.
                if (IsConnected(entry.Peer))
                {
                    RPCtoPeer("PartyLeave", entry.Peer, client.ID, client.Username, reason);
                }
            }

            // Remove the member from the party and recalculate the rating for all members
            client.Party.Members.Remove(client);
            // The rating is recalculated without the member who left.
            client.Party.CalculateRating();

            // If the leader left the party, there are two behaviours that can occur.
            // If migration is allowed, then assign a new leader as one of the remaining
            // members.  If migration is disallowed, then wipe all remaining members.
            if (client.Party.Leader == client && !IsClientInQueue(client) && !m_MigratePartyLeaders)
            {
                while (client.Party.Members.Count > 0)
                {
                    RemoveClientFromParty(client.Party.Members[0], PartyLeaveReasons.LEADER_LEFT);
                }
            }
            else
            {
                // Prime a leader so that the leader left message arrives after everyone has it
                if (client.Party.Leader == client && client.Party.Members.Count > 0)
                {
                    // The first remaining member becomes leader before any further removal, so the
                    // next messages already see the new leader.
                    client.Party.Leader = client.Party.Members[0];
                }

                // If the party will have only one member left after removing the client, the party must end
                if (client.Party.Members.Count == 1)
                {
                    // A party of one is ended by removing that last member as well; with zero
                    // members left, the recursive call makes no further removals.
                    RemoveClientFromParty(client.Party.Members[0], PartyLeaveReasons.LAST_PLAYER);
                }
            }
            // Party is cleared last, because the recursive calls above still reach the party
            // through this client.
            client.Party = null;
        }
    }

    void AddClientToParty(PartyInfo party, ClientInfo client)
    {
        if (party == null)
        {
            party = new PartyInfo();
            // A new party is led by the client that creates it.
            party.Leader = client;
        }

        // First inform the client that they made a party or joined one
        RPCtoPeer("PartyCreate", client.Peer, client.ID, client.Username, client.Uid, party.Leader.ID);
        foreach (ClientInfo entry in party.Members)
        {
            RPCtoPeer("PartyJoin", client.Peer, entry.ID, entry.Username, entry.Uid);

            // Tell each party member that this client has arrived
            if (IsConnected(entry.Peer))
            {
                RPCtoPeer("PartyJoin", entry.Peer, client.ID, client.Username, client.Uid);
            }
        }

        party.Members.Add(client);
        client.Party = party;
        party.CalculateRating();

        // Always match the this to the leader
        if (party.Leader != null && party.Leader.QueueType != client.QueueType)
        {
            client.QueueType = party.Leader.QueueType;
        }

        // An idle client is moved into the pre-room when it joins; clients already in the pre-room
        // stay where they are.
        if (m_IdleClientList.ContainsKey(client.Peer))
        {
            AddClientToPreRoom(client);
        }

        // Let all members know about all other members' ship communications in the room (info was not available to the client that joined previously)
        for (int senderIndex = 0; senderIndex < party.Members.Count; ++senderIndex)
        {
            ClientInfo messageClient = party.Members[senderIndex];
            for (int receiverIndex = 0; receiverIndex < party.Members.Count; ++receiverIndex)
            {
                if (senderIndex == receiverIndex) continue;

                ClientInfo messageToClient = party.Members[receiverIndex];
                RPCtoPeer(c_RPCSendSelection[(int)SelectionType.Ship], messageToClient.Peer, messageClient.ID, messageClient.SelectedShip[(int)SelectionType.Ship], messageClient.GetMasteryLevel(SelectionType.Ship));
                RPCtoPeer(c_RPCSendSelection[(int)SelectionType.Weapon], messageToClient.Peer, messageClient.ID, messageClient.SelectedShip[(int)SelectionType.Weapon], messageClient.GetMasteryLevel(SelectionType.Weapon));
                RPCtoPeer(c_RPCSendSelection[(int)SelectionType.Avatar], messageToClient.Peer, messageClient.ID, messageClient.SelectedShip[(int)SelectionType.Avatar], messageClient.GetMasteryLevel(SelectionType.Avatar));
            }
        }
    }

    #endregion

    #endregion

    #region Helpers

    /// <summary>
    /// Lists are searched in a fixed order and the first hit wins, so a peer held in two lists
    /// resolves to the earlier one.
    /// </summary>
    bool GetClientInAnyList(uLink.NetworkPeer peer, out ClientInfo outClient)
    {
        if (m_IdleClientList.TryGetValue(peer, out outClient)) return true;
        if (m_QueuedClientList.TryGetValue(peer, out outClient)) return true;
        if (m_QueuedClientListLevel1.TryGetValue(peer, out outClient)) return true;
        if (m_ClientsInRooms.TryGetValue(peer, out outClient)) return true;
        if (m_ClientsInPreRoom.TryGetValue(peer, out outClient)) return true;
        if (m_ClientsWaitingOnUserInfo.TryGetValue(peer, out outClient)) return true;
        if (m_SoloClientList.TryGetValue(peer, out outClient)) return true;
        if (m_ClientsInAdventure.TryGetValue(peer, out outClient)) return true;
        outClient = null;
        return false;
    }

    /// <summary>
    /// Unlike the single lookups, this collects matches from every list, so a uid held by several
    /// peers or lists gives several entries.
    /// </summary>
    bool GetClientsInAnyList(long Uid, out List<ClientInfo> outClients)
    {
        outClients = new List<ClientInfo>();
        GetClientsByUid(m_IdleClientList, Uid, ref outClients);
        GetClientsByUid(m_QueuedClientList, Uid, ref outClients);
        GetClientsByUid(m_QueuedClientListLevel1, Uid, ref outClients);
        GetClientsByUid(m_ClientsInRooms, Uid, ref outClients);
        GetClientsByUid(m_ClientsInPreRoom, Uid, ref outClients);
        GetClientsByUid(m_ClientsWaitingOnUserInfo, Uid, ref outClients);
        GetClientsByUid(m_SoloClientList, Uid, ref outClients);
        GetClientsByUid(m_ClientsInAdventure, Uid, ref outClients);
        return outClients.Count > 0;
    }

    bool GetClientInAnyList(string PlatformUserID, PlatformExtraInfo.Platform platform, out ClientInfo outClient)
    {
        if (GetClientByPlatformUserID(m_IdleClientList, PlatformUserID, platform, out outClient)) return true;
        if (GetClientByPlatformUserID(m_QueuedClientList, PlatformUserID, platform, out outClient)) return true;
        if (GetClientByPlatformUserID(m_QueuedClientListLevel1, PlatformUserID, platform, out outClient)) return true;
        if (GetClientByPlatformUserID(m_ClientsInRooms, PlatformUserID, platform, out outClient)) return true;
        if (GetClientByPlatformUserID(m_ClientsInPreRoom, PlatformUserID, platform, out outClient)) return true;
        if (GetClientByPlatformUserID(m_ClientsWaitingOnUserInfo, PlatformUserID, platform, out outClient)) return true;
        if (GetClientByPlatformUserID(m_SoloClientList, PlatformUserID, platform, out outClient)) return true;
        if (GetClientByPlatformUserID(m_ClientsInAdventure, PlatformUserID, platform, out outClient)) return true;
        outClient = null;
        return false;
    }

    bool GetClientInAnyList(string Username, out ClientInfo outClient, bool IgnoreCase)
    {
        if (GetClientByUsername(m_IdleClientList, Username, out outClient, IgnoreCase)) return true;
        if (GetClientByUsername(m_QueuedClientList, Username, out outClient, IgnoreCase)) return true;
        if (GetClientByUsername(m_QueuedClientListLevel1, Username, out outClient, IgnoreCase)) return true;
        if (GetClientByUsername(m_ClientsInRooms, Username, out outClient, IgnoreCase)) return true;
        if (GetClientByUsername(m_ClientsInPreRoom, Username, out outClient, IgnoreCase)) return true;
        if (GetClientByUsername(m_ClientsWaitingOnUserInfo, Username, out outClient, IgnoreCase)) return true;
        if (GetClientByUsername(m_SoloClientList, Username, out outClient, IgnoreCase)) return true;
        if (GetClientByUsername(m_ClientsInAdventure, Username, out outClient, IgnoreCase)) return true;
        outClient = null;
        return false;
    }

    /// <summary>
    /// Scans every active server's room in turn and returns the first client with this uid along
    /// with its server. Without a match both outputs stay null.
    /// </summary>
    bool GetActiveClient(long Uid, out ClientInfo outClient, out ServerInfo outServer)
    {
        outClient = null;
        outServer = null;
        foreach(ServerInfo server in m_ActiveServerList.Values)
        {
            foreach(ClientInfo client in server.Room.Clients)
            {
                if(client.Uid == Uid)
                {
                    outClient = client;
                    outServer = server;
                    return true;
                }
            }
        }
        return false;
    }

    #endregion
}
