/*
 * Keeps lobby-side records of connected clients and their weapon forge progress. Lookup helpers
 * scan a peer-keyed client dictionary by account id, platform account or name, and a dirty flag
 * holds back user-count broadcasts until CheckSendNumUsersInLobby runs. JPR and LPR move clients
 * between the idle list and the pre-room. The forge handlers check the sender's state, ask
 * m_ForgeDefinition to apply the change, send the resulting delta and then call
 * UpdatePlayerForgeLoadouts, which resends loadouts and keeps a per-client ForgeLobbyUpdater whose
 * callback calls back into that method. The nested classes hold the client, room, server and party
 * state that these handlers share.
 */
using QuavaVo.ModelData;
using QuavaVo.Stats;
using QuavaVoAPIModels;
using GameEventManagerApi;
using NetworkLobby.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using uLink;
using UnityEngine;

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
  /// <summary>
  /// Linear scan over the dictionary values that returns the first client whose Uid matches. If
  /// several entries share a Uid, which one is returned depends on dictionary enumeration order;
  /// GetClientsByUid collects all of them instead.
  /// </summary>
  private bool GetClientByUid(Dictionary<NetworkPeer, ClientInfo> list, long Uid, out ClientInfo outClient)
  {
    foreach (ClientInfo clientInfo in list.Values)
    {
      if (clientInfo.Uid == Uid)
      {
        outClient = clientInfo;
        return true;
      }
    }
    outClient = (ClientInfo) null;
    return false;
  }

  private bool GetClientByPlatformUserID(Dictionary<NetworkPeer, ClientInfo> list, string PlatformUserID, PlatformExtraInfo.Platform platform, out ClientInfo outClient)
  {
    foreach (ClientInfo clientInfo in list.Values)
    {
      // Both platform and platform user id must match, so the same id on a different platform is
      // not found.
      if (clientInfo.Platform == platform && clientInfo.PlatformUserID == PlatformUserID)
      {
        outClient = clientInfo;
        return true;
      }
    }
    outClient = (ClientInfo) null;
    return false;
  }

  /// <summary>
  /// Appends matches to the caller's list without clearing it. The result tests the list's total
  /// count, so entries already present before the call also make it return true.
  /// </summary>
  private bool GetClientsByUid(Dictionary<NetworkPeer, ClientInfo> list, long Uid, ref List<ClientInfo> outClients)
  {
    foreach (ClientInfo clientInfo in list.Values)
    {
      if (clientInfo.Uid == Uid)
        outClients.Add(clientInfo);
    }
    return outClients.Count > 0;
  }

  private bool GetClientByUsername(Dictionary<NetworkPeer, ClientInfo> list, string Username, out ClientInfo outClient, bool IgnoreCase)
  {
    // In case-insensitive mode both sides are lowered with the current-culture ToLower before
    // comparing.
    if (IgnoreCase)
      Username = Username.ToLower();
    foreach (ClientInfo clientInfo in list.Values)
    {
      if (IgnoreCase && clientInfo.Username.ToLower() == Username || !IgnoreCase && clientInfo.Username == Username)
      {
        outClient = clientInfo;
        return true;
      }
    }
    outClient = (ClientInfo) null;
    return false;
  }

  /// <summary>
  /// Pre-increment: each call returns the counter after it is bumped, so consecutive calls yield
  /// consecutive ids.
  /// </summary>
  private int GetNewClientID() => ++this.m_ClientIDCounter;

  private int GetNewPartyRequestID() => ++this.m_PartyRequestIDCounter;

  /// <summary>
  /// Only marks the count as stale. Many membership changes within one pass therefore collapse into
  /// a single broadcast when CheckSendNumUsersInLobby next runs.
  /// </summary>
  private void SendNumUsersInLobby() => this.m_NeedToSendUserCountUpdate = true;

  private void CheckSendNumUsersInLobby()
  {
    if (!this.m_NeedToSendUserCountUpdate)
      return;
    int idleCount = this.m_IdleClientList.Count;
    // Both queue levels count as queued, and pre-room clients count with room clients.
    int queuedCount = this.m_QueuedClientList.Count + this.m_QueuedClientListLevel1.Count;
    int roomCount = this.m_ClientsInRooms.Count + this.m_ClientsInPreRoom.Count;
    int soloCount = this.m_SoloClientList.Count + this.m_ClientsInAdventure.Count;
    int inMatchCount = 0;
    // Players in a match are counted from each active server's room, not from a lobby list.
    foreach (ServerInfo serverInfo in this.m_ActiveServerList.Values)
      inMatchCount += serverInfo.Room.Clients.Count;
    // Argument order is idle, queued, room, in-match, solo. soloCount is computed earlier but sent
    // last, so the receiver must read the values in this order.
    this.RPCtoAllClients("UpdatedNumUsersInLobby", new object[5]
    {
      idleCount,
      queuedCount,
      roomCount,
      inMatchCount,
      soloCount
    });
    // The flag is cleared only after the RPC has been sent.
    this.m_NeedToSendUserCountUpdate = false;
  }

  [UnityEngine.RPC]
  private void JPR(MatchTypes matchType, NetworkP2PMessageInfo info)
  {
    // The shutdown reply is sent before any lookup, so even peers not in any list receive it.
    if (this.m_Shutdown)
    {
      this.RPCtoPeer("LobbyShutdown", info.sender, new object[2]
      {
        this.m_ShutdownMessage,
        false
      });
      return;
    }
    ClientInfo clientInfo;
    // Only idle clients may join; a sender found in any other list is ignored without a reply.
    if (!this.m_IdleClientList.TryGetValue(info.sender, out clientInfo))
      return;
    // When valid sessions are required, a client whose SessionID is still zero is refused with
    // InvalidSession.
    if (this.m_RequireValidSessionID && clientInfo.SessionID == 0L)
    {
      this.RPCtoPeer("InvalidSession", info.sender, new object[0]);
      Debug.Log("Received Client Join Preroom Request with 0 SessionID: " + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
      return;
    }
    Debug.Log("Received Client Join Preroom Request: " + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
    // QueueType is recorded before branching, so it is set even when the client is sent to an
    // existing match.
    clientInfo.QueueType = matchType;
    ClientInfo activeClient;
    ServerInfo activeServer;
    // A client still active in a server match is not moved to the pre-room. It is told about the
    // existing match and parked in the rejoin list, and it stays in the idle list.
    if (this.GetActiveClient(clientInfo.Uid, out activeClient, out activeServer))
    {
      Debug.Log("Client was in existing server match:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
      this.RPCtoPeer("ExistingMatch", clientInfo.Peer, new object[0]);
      // Dictionary.Add throws on a duplicate key, so a repeated request is only logged here.
      if (this.m_ClientsWaitingOnRejoin.ContainsKey(clientInfo.Peer))
        Debug.LogWarning("Client was already in the rejoin list:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
      else
        this.m_ClientsWaitingOnRejoin.Add(clientInfo.Peer, clientInfo);
    }
    else if (clientInfo.Party != null)
    {
      // The whole party moves together, each member taking the requester's match type. Remove is
      // keyed by each member's own peer and does nothing for a member that is not idle.
      foreach (ClientInfo member in clientInfo.Party.Members)
      {
        this.m_IdleClientList.Remove(member.Peer);
        member.QueueType = matchType;
        this.AddClientToPreRoom(member);
      }
    }
    else
    {
      this.m_IdleClientList.Remove(info.sender);
      this.AddClientToPreRoom(clientInfo);
    }
  }

  [UnityEngine.RPC]
  private void LPR(NetworkP2PMessageInfo info)
  {
    // TryGetValue sets clientInfo back to null when the sender is not in the pre-room, which skips
    // the party step below.
    ClientInfo clientInfo = (ClientInfo) null;
    if (this.m_ClientsInPreRoom.TryGetValue(info.sender, out clientInfo))
    {
      this.m_ClientsInPreRoom.Remove(info.sender);
      clientInfo.IsInPreRoom = false;
      this.m_IdleClientList.Add(info.sender, clientInfo);
      // The ATPR reply carries the client id, a false flag, the three selected ship slots and the
      // queue type.
      this.RPCtoPeer("ATPR", info.sender, new object[6]
      {
        clientInfo.ID,
        false,
        clientInfo.SelectedShip[0],
        clientInfo.SelectedShip[1],
        clientInfo.SelectedShip[2],
        clientInfo.QueueType
      });
    }
    if (clientInfo == null || clientInfo.Party == null)
      return;
    // The leave reason depends on whether the leaving client is the party leader.
    this.RemoveClientFromParty(clientInfo, clientInfo.Party.Leader == clientInfo ? NetworkLobbyBase.PartyLeaveReasons.LEADER_LEFT : NetworkLobbyBase.PartyLeaveReasons.PLAYER_LEFT);
  }

  [UnityEngine.RPC]
  private void RequestForgeLoadout(int weaponID, NetworkP2PMessageInfo info)
  {
    ClientInfo clientInfo = (ClientInfo) null;
    // Forge requests are honoured only while the client is in the forge or menu state.
    if (!this.GetClientInAnyList(info.sender, out clientInfo) || clientInfo.CurrentState != PlayerState.InForge && clientInfo.CurrentState != PlayerState.InMenu)
      return;
    // The request is recorded even during initial load. NeedsForgeLoadout then stays set, so a
    // later non-silent UpdatePlayerForgeLoadouts call sends the loadout.
    clientInfo.ActiveForgeLoadout = weaponID;
    clientInfo.NeedsForgeLoadout = true;
    if (!clientInfo.WaitingOnInitialLoad)
      this.UpdatePlayerForgeLoadouts(clientInfo, false);
  }

  [UnityEngine.RPC]
  private void RequestUpgradeForgeElement(int weaponID, string forgeElement, NetworkP2PMessageInfo info)
  {
    ClientInfo clientInfo = (ClientInfo) null;
    if (!this.GetClientInAnyList(info.sender, out clientInfo) || clientInfo.CurrentState != PlayerState.InForge && clientInfo.CurrentState != PlayerState.InMenu || clientInfo.WaitingOnInitialLoad || this.m_ForgeDefinition == null)
      return;
    bool updateInProgress = false;
    // An upgrade counts as in progress only when the client already has an updater tracking this
    // weapon.
    if (clientInfo.ForgeUpdater != null && clientInfo.ForgeUpdater.HasUpdateInProgress(weaponID))
      updateInProgress = true;
    int usedOptionID;
    List<string> delta;
    // When the forge definition rejects the upgrade, nothing is sent to the client.
    if (!this.m_ForgeDefinition.UpgradeForgeEntry(clientInfo.Uid, weaponID, forgeElement, updateInProgress, out usedOptionID, out delta))
      return;
    this.RPCtoPeer("ForgeDelta", clientInfo.Peer, new object[1]
    {
      delta.ToArray()
    });
    // UsedOption is sent only when the definition reports a positive option id.
    if (usedOptionID > 0)
      this.RPCtoPeer("UsedOption", clientInfo.Peer, new object[1]
      {
        usedOptionID
      });
    // Silent mode: the delta has already been sent, so this call only refreshes the updater and
    // the weapon skin.
    this.UpdatePlayerForgeLoadouts(clientInfo, true);
  }

  [UnityEngine.RPC]
  private void RequestFinishForgeElement(int weaponID, string forgeElement, NetworkP2PMessageInfo info)
  {
    ClientInfo clientInfo = (ClientInfo) null;
    if (!this.GetClientInAnyList(info.sender, out clientInfo) || clientInfo.CurrentState != PlayerState.InForge && clientInfo.CurrentState != PlayerState.InMenu)
      return;
    List<string> delta;
    if (clientInfo.WaitingOnInitialLoad || this.m_ForgeDefinition == null || !this.m_ForgeDefinition.PlayerRequestFinishForgeEntry(clientInfo.Uid, weaponID, forgeElement, out delta))
      return;
    this.RPCtoPeer("ForgeDelta", clientInfo.Peer, new object[1]
    {
      delta.ToArray()
    });
    this.RPCtoPeer("UsedOption", clientInfo.Peer, new object[1]
    {
      4342
    });
    // Silent refresh, as in the upgrade handler.
    this.UpdatePlayerForgeLoadouts(clientInfo, true);
  }

  private void SendClientForgeLoadout(ClientInfo cInfo, int weaponID)
  {
    string loadout = string.Empty;
    // A listener fills the loadout string through the ref argument. If none responds, it stays
    // empty and the ForgeLoadout is built from the empty string.
    Messenger<long, int, string>.BroadcastToAllListeners("EndAPI:GetUserForgeLoadout", ref cInfo.Uid, ref weaponID, ref loadout);
    ForgeLoadout forgeLoadout = new ForgeLoadout(loadout);
    // The stored loadout is converted to the client format before sending.
    loadout = forgeLoadout.ToStringClient();
    Debug.Log("Sending Updated Client Forge Loadout (" + weaponID + "): " + loadout);
    this.RPCtoPeer("ForgeLoadout", cInfo.Peer, new object[2]
    {
      weaponID,
      loadout
    });
  }

  private void UpdatePlayerForgeLoadouts(ClientInfo cInfo, bool silent = false)
  {
    // Does nothing without a forge definition or outside the forge and menu states.
    if (this.m_ForgeDefinition == null || cInfo.CurrentState != PlayerState.InForge && cInfo.CurrentState != PlayerState.InMenu)
      return;
    // The full loadout of the active weapon is sent once per request, because NeedsForgeLoadout is
    // cleared right after.
    if (!silent && cInfo.ActiveForgeLoadout > 0 && cInfo.NeedsForgeLoadout)
    {
      this.SendClientForgeLoadout(cInfo, cInfo.ActiveForgeLoadout);
      cInfo.NeedsForgeLoadout = false;
    }
    ForgeDefinition.InProgressValues inProgress;
    ForgeDefinition.ModifiedValues modified;
    ForgeDefinition.RequireVisitValues requireVisit;
    // The definition reports, for this user, the weapons with upgrades in progress, the weapons
    // whose values changed, and those needing a visit.
    this.m_ForgeDefinition.UpdateAllPlayerForgeLoadouts(cInfo.Uid, cInfo.ActiveForgeLoadout, out inProgress, out modified, out requireVisit);
    // Silent calls send no messages to the client, but the updater and skin steps below still run.
    if (!silent && requireVisit.Count > 0)
      this.RPCtoPeer("ForgeRequiresVisit", cInfo.Peer, new object[1]
      {
        requireVisit.ToArray()
      });
    if (!silent && cInfo.ActiveForgeLoadout > 0 && modified != null && modified.ContainsKey(cInfo.ActiveForgeLoadout))
      this.RPCtoPeer("ForgeDelta", cInfo.Peer, new object[1]
      {
        modified[cInfo.ActiveForgeLoadout].ToArray()
      });
    // The updater is created lazily, only when something is in progress. The shared parent object
    // is created once and reused for all clients.
    if (cInfo.ForgeUpdater == null && inProgress != null && inProgress.Count > 0)
    {
      if (this.m_ForgeUpdateParentObj == null)
        this.m_ForgeUpdateParentObj = new GameObject("ForgeUpdaterParent");
      GameObject updaterObject = new GameObject("ForgeUpdater-" + cInfo.Uid);
      updaterObject.transform.parent = this.m_ForgeUpdateParentObj.transform;
      cInfo.ForgeUpdater = updaterObject.AddComponent<ForgeLobbyUpdater>();
      // The updater stores the peer and the callback, so ForgeUpdaterCallback can find the client
      // again later.
      cInfo.ForgeUpdater.m_Client = cInfo.Peer;
      cInfo.ForgeUpdater.m_UpdateCallback = new ForgeLobbyUpdater.UpdateCallbackDelegate(this.ForgeUpdaterCallback);
    }
    if (cInfo.ForgeUpdater != null)
      cInfo.ForgeUpdater.InitFromInProgress(inProgress);
    if (!silent && inProgress != null)
    {
      foreach (int weaponID in inProgress.Keys)
      {
        // The active weapon is skipped here; it is covered by the full send or the delta above.
        if (weaponID != cInfo.ActiveForgeLoadout)
          this.SendClientForgeLoadout(cInfo, weaponID);
      }
    }
    if (!silent && modified != null)
    {
      foreach (int weaponID in modified.Keys)
      {
        // Skips weapons already sent by the in-progress loop, so no weapon is sent twice. Example:
        // active 5, in progress {5,7}, modified {7,9}: weapon 7 is sent once by the first loop, 9
        // by this loop, and 5 only as a delta.
        if (weaponID != cInfo.ActiveForgeLoadout && (inProgress == null || !inProgress.ContainsKey(weaponID)))
          this.SendClientForgeLoadout(cInfo, weaponID);
      }
    }
    // Slot 1 is the weapon slot (SelectionType.Weapon); a negative value means no weapon is
    // selected.
    if (cInfo.SelectedShip[1] < 0)
      return;
    int selectedWeaponID = -1;
    // The weapon index is turned into a weapon id by a listener. The id stays -1 if no listener
    // answers.
    Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref cInfo.SelectedShip[1], ref selectedWeaponID);
    if (modified == null || !modified.ContainsKey(selectedWeaponID))
      return;
    // The cached loadout and skin are refreshed only when the selected weapon itself changed.
    cInfo.ForgeLoadout = cInfo.GetSelectedForgeLoadout();
    this.AutoSelectWeaponSkin(cInfo);
  }

  private void ForgeUpdaterCallback(NetworkPeer client)
  {
    ClientInfo clientInfo = (ClientInfo) null;
    // The updater passes back only a peer, so the client is looked up and checked again, because
    // it may have left or changed state since.
    if (!this.GetClientInAnyList(client, out clientInfo) || clientInfo.CurrentState != PlayerState.InForge && clientInfo.CurrentState != PlayerState.InMenu || clientInfo.WaitingOnInitialLoad)
      return;
    this.UpdatePlayerForgeLoadouts(clientInfo, false);
  }

  private void AutoSelectWeaponSkin(ClientInfo cInfo)
  {
    SelectionType selection = SelectionType.Weapon;
    // The skin is cleared first, so every early return below leaves the weapon with no skin
    // selected.
    cInfo.SelectedSkin[(int) selection] = -1;
    // A forge skin is chosen only when a weapon is selected and its loadout is fully forged, or
    // when the debug flag forces forge skins.
    if (cInfo.SelectedShip[(int) selection] < 0 || this.m_ForgeDefinition == null || !this.m_ForgeDefinition.m_DebugForceForgeSkins && !this.m_ForgeDefinition.IsCompletelyForged(cInfo.ForgeLoadout))
      return;
    PlayerShipListUI.SShipInfo shipInfo = (PlayerShipListUI.SShipInfo) null;
    Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(NetworkLobby_Lobby.c_GetInfoFromIndex[(int) selection], ref cInfo.SelectedShip[(int) selection], ref shipInfo);
    if (shipInfo == null || shipInfo.skinInfo == null || shipInfo.skinInfo.Length <= 0)
      return;
    // The first skin entry whose option id equals the forge skin id is chosen and sent. If none
    // matches, the skin stays -1 and nothing is sent.
    for (int index = 0; index < shipInfo.skinInfo.Length; ++index)
    {
      if (shipInfo.skinInfo[index].optionID == Constants.s_ForgeSkinID)
      {
        cInfo.SelectedSkin[(int) selection] = index;
        this.SendSkinSelection(selection, cInfo);
        break;
      }
    }
  }

  [UnityEngine.RPC]
  private void CompleteForgeByCombine(long endAccountID, int weaponID, NetworkP2PMessageInfo info)
  {
    ClientInfo clientInfo = (ClientInfo) null;
    // The request is ignored unless the given account id equals the sender's Uid.
    if (!this.GetClientInAnyList(info.sender, out clientInfo) || clientInfo.Uid != endAccountID)
      return;
    QuavaVoAPIModels.UserOption userOption = (QuavaVoAPIModels.UserOption) null;
    Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetSpecificUserOption", ref endAccountID, ref weaponID, ref userOption);
    // At least three copies of the option are required.
    if (userOption == null || userOption.Count < 3)
      return;
    // Three copies are consumed, and then every remaining upgrade on that weapon is finished.
    int countChange = -3;
    Messenger<long, int, int>.BroadcastToAllListeners("EndAPI:ForgeCombineOption", ref endAccountID, ref weaponID, ref countChange);
    this.m_ForgeDefinition.FinishAllRemainingUpgrades(endAccountID, weaponID);
  }

  /// <summary>
  /// Per-connection lobby state. Array fields use -1 for an empty slot, and the three-slot arrays
  /// are indexed by SelectionType.
  /// </summary>
  protected class ClientInfo
  {
    public NetworkPeer Peer = NetworkLobbyBase.NullPeer();
    public string Username = "Anonymous";
    public bool IsInPreRoom;
    public RoomInfo Room;
    public float TimeQueued;
    public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;
    public string PlatformUserID = string.Empty;
    public int ID = -1;
    public int Team = -1;
    public int[] SelectedShip = new int[3]
    {
      -1,
      -1,
      -1
    };
    public int[] SelectedSkin = new int[3]
    {
      -1,
      -1,
      -1
    };
    public int[] SelectedOps = new int[2]
    {
      -1,
      -1
    };
    public int[] SelectedBoosts = new int[2]
    {
      -1,
      -1
    };
    public string ForgeLoadout = string.Empty;
    public string SelectedTech;
    public bool Ready;
    public PlayerState CurrentState;
    public bool IsDeveloper;
    public bool IsAdmin;
    public int AccountLevel;
    public long Uid = -1;
    public string Token = string.Empty;
    public QuavaVo.Localization.Locale LanguageCode = QuavaVo.Localization.Locale.en;
    /// <summary>
    /// Starts true; the forge handlers defer or ignore requests until it is cleared.
    /// </summary>
    public bool WaitingOnInitialLoad = true;
    public MatchTypes QueueType;
    public DateTime? MutedUntil;
    public DateTime? CheaterUntil;
    public bool IsPremium;
    public long SessionID;
    public float TimeLastChatSent;
    public int SpamCount;
    public int FavoriteWeaponOption = -1;
    public int FavoriteDragonOption = -1;
    public int PlayerRating;
    public List<int> ZoneMapPreferences = new List<int>();
    public int ARAMRerollsRemaining = 1;
    public List<int> ARAMRerolledShips = new List<int>();
    public int ChatGroupID = -1;
    public PartyInfo Party;
    public ForgeLobbyUpdater ForgeUpdater;
    /// <summary>
    /// -1 means no active weapon; the forge code acts only on values above 0.
    /// </summary>
    public int ActiveForgeLoadout = -1;
    public bool NeedsForgeLoadout;
    public int UserInfoWaitCounter;
    public int[] PendingShipSelection = new int[3]
    {
      -1,
      -1,
      -1
    };
    public int[] PendingSkinSelection = new int[3]
    {
      -1,
      -1,
      -1
    };
    public bool PendingReady;

    /// <summary>
    /// Inside a party this returns the party's rating (its highest member rating), while the setter
    /// writes only PlayerRating. The value read back can therefore differ from the value set.
    /// </summary>
    public int Rating
    {
      get => this.Party != null ? this.Party.Rating : this.PlayerRating;
      set => this.PlayerRating = value;
    }

    public int PartySize => this.Party != null ? this.Party.Members.Count : 1;

    public int GetMasteryLevel(SelectionType sel)
    {
      // Returns 0 when there is no account, no selection, or the ship info lookup finds nothing.
      if (this.Uid >= 0L && this.SelectedShip[(int) sel] >= 0)
      {
        PlayerShipListUI.SShipInfo data = (PlayerShipListUI.SShipInfo) null;
        Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(NetworkLobby_Lobby.c_GetInfoFromIndex[(int) sel], ref this.SelectedShip[(int) sel], ref data);
        if (data != null)
          return QuavaVoAPIUtilities.GetMasteryLevel(this.Uid, data.optionID);
      }
      return 0;
    }

    public int GetCurrentShipTier()
    {
      int shipIndex = this.SelectedShip[0];
      int shipID = -1;
      if (this.Uid >= 0L && shipIndex >= 0)
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref shipIndex, ref shipID);
      int highestTier = QuavaVoAPIUtilities.GetHighestTier(this.Uid, shipID);
      return highestTier;
    }

    public string GetSelectedForgeLoadout()
    {
      SelectionType index = SelectionType.Weapon;
      string data = string.Empty;
      // Returns an empty string when no weapon is selected or its info cannot be found.
      if (this.Uid >= 0L && this.SelectedShip[(int) index] >= 0)
      {
        PlayerShipListUI.SShipInfo data1 = (PlayerShipListUI.SShipInfo) null;
        Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(NetworkLobby_Lobby.c_GetInfoFromIndex[(int) index], ref this.SelectedShip[(int) index], ref data1);
        if (data1 != null)
          Messenger<long, int, string>.BroadcastToAllListeners("EndAPI:GetUserForgeLoadout", ref this.Uid, ref data1.optionID, ref data);
      }
      return data;
    }

    public void SetLanguageCode(QuavaVo.Localization.Locale languageCode) => this.LanguageCode = languageCode;

    public void ShuffleMapPreferences()
    {
      int count = this.ZoneMapPreferences.Count;
      // Swaps each position with a strictly lower index, since Unity's integer Random.Range
      // excludes its maximum. This is Sattolo's algorithm, which yields a single cycle: with two
      // maps they are always swapped.
      while (count > 1)
      {
        --count;
        int index = UnityEngine.Random.Range(0, count);
        int zoneMapPreference = this.ZoneMapPreferences[index];
        this.ZoneMapPreferences[index] = this.ZoneMapPreferences[count];
        this.ZoneMapPreferences[count] = zoneMapPreference;
      }
    }
  }

  protected class RoomInfo
  {
    /// <summary>
    /// Returned by the median mode of GetRoomRating for an empty room.
    /// </summary>
    public const int cNoRating = -9999;
    public ServerInfo Server;
    public List<ClientInfo> Clients = new List<ClientInfo>();
    public List<ServerPlayerInfo> Bots = new List<ServerPlayerInfo>();
    public float TimeCreated = Time.time;
    public float TimeLastClientChange = Time.time;
    public bool RequiresEvenTeams;
    public bool FullRoomTimerActive;
    public float TimeFullRoom;
    public bool ImminentLaunchTimerActive;
    public float TimeImminentLaunchTimer;
    /// <summary>
    /// One set per SelectionType slot.
    /// </summary>
    public HashSet<int>[] AvailableShips = new HashSet<int>[3]
    {
      new HashSet<int>(),
      new HashSet<int>(),
      new HashSet<int>()
    };
    public int ZoneMapID = -2;
    public QuavaVoAPIModels.Option ZoneOption;
    public bool isLevel1;
    public List<int> ClaimedWeaponsListTeam0 = new List<int>();
    public List<int> ClaimedDragonsListTeam0 = new List<int>();
    public List<int> ClaimedWeaponsListTeam1 = new List<int>();
    public List<int> ClaimedDragonsListTeam1 = new List<int>();
    public MatchTypes MatchType;

    /// <summary>
    /// Co-op match types use a single team; every other type uses two.
    /// </summary>
    public int DesiredTeams() => this.MatchType == NetworkLobby_Lobby.MatchTypes.COOP || this.MatchType == NetworkLobby_Lobby.MatchTypes.COOP_WITH_AI || this.MatchType == NetworkLobby_Lobby.MatchTypes.COOP_TEAM_ONLY ? 1 : 2;

    public void OnRemoveClientWithFavorites(ClientInfo info, int TeamID)
    {
      // -1 means no favorite. List.Remove drops only the first matching entry, and team ids other
      // than 0 and 1 are ignored.
      if (info.FavoriteWeaponOption != -1)
      {
        switch (TeamID)
        {
          case 0:
            this.ClaimedWeaponsListTeam0.Remove(info.FavoriteWeaponOption);
            break;
          case 1:
            this.ClaimedWeaponsListTeam1.Remove(info.FavoriteWeaponOption);
            break;
        }
      }
      if (info.FavoriteDragonOption == -1)
        return;
      switch (TeamID)
      {
        case 0:
          this.ClaimedDragonsListTeam0.Remove(info.FavoriteDragonOption);
          break;
        case 1:
          this.ClaimedDragonsListTeam1.Remove(info.FavoriteDragonOption);
          break;
      }
    }

    public bool IsDragonUsableOnTeam(int dragonOptionID, int TeamID)
    {
      // -1 (no favorite) is always usable.
      if (dragonOptionID == -1)
        return true;
      List<int> intList = (List<int>) null;
      bool isUsable = true;
      if (TeamID == 0)
        intList = this.ClaimedDragonsListTeam0;
      else if (TeamID == 1)
        intList = this.ClaimedDragonsListTeam1;
      if (intList.Contains(dragonOptionID))
        isUsable = false;
      return isUsable;
    }

    public bool IsWeaponUsableOnTeam(int weaponOptionID, int TeamID)
    {
      if (weaponOptionID == -1)
        return true;
      List<int> intList = (List<int>) null;
      bool isUsable = true;
      if (TeamID == 0)
        intList = this.ClaimedWeaponsListTeam0;
      else if (TeamID == 1)
        intList = this.ClaimedWeaponsListTeam1;
      if (intList.Contains(weaponOptionID))
        isUsable = false;
      return isUsable;
    }

    public int GetSmallestTeamSize() => Mathf.Min(this.GetTeamSize(0), this.GetTeamSize(1));

    /// <summary>
    /// Format: room average, "--", team 0 total, ",", team 1 total, ":", then one "team-level
    /// rating" entry per client. Example: clients (team 0, level 5, 1000) and (team 1, level 3,
    /// 1200) give "1100--1000,1200:0-5 1000,1-3 1200".
    /// </summary>
    public string GetMetricsRatingStr()
    {
      int roomRating = this.GetRoomRating(true);
      string metricsRatingStr = string.Empty;
      foreach (ClientInfo client in this.Clients)
        metricsRatingStr = metricsRatingStr + client.Team + "-" + client.AccountLevel + " " + client.PlayerRating + ",";
      char[] chArray = new char[1]{ ',' };
      string str = metricsRatingStr.TrimEnd(chArray);
      return roomRating.ToString() + "--" + this.GetTotalRatingForTeam(0) + "," + this.GetTotalRatingForTeam(1) + ":" + str;
    }

    public int GetRoomRating(bool avg)
    {
      // The average uses integer division, which truncates.
      if (avg)
      {
        int ratingSum = 0;
        foreach (ClientInfo client in this.Clients)
          ratingSum += client.PlayerRating;
        return ratingSum / this.Clients.Count;
      }
      if (this.Clients.Count == 0)
        return -9999;
      if (this.Clients.Count == 1)
        return this.Clients.First<ClientInfo>().PlayerRating;
      // The median path sorts the room's own Clients list in place, changing its order for every
      // caller. Example: 900, 1000, 1200, 1500 gives (1000+1200)/2 = 1100.
      this.Clients.Sort((Comparison<ClientInfo>) ((a, b) => a.PlayerRating.CompareTo(b.PlayerRating)));
      return this.Clients.Count % 2 != 0 ? this.Clients.ElementAt<ClientInfo>(this.Clients.Count / 2).PlayerRating : (this.Clients.ElementAt<ClientInfo>(this.Clients.Count / 2).PlayerRating + this.Clients.ElementAt<ClientInfo>(this.Clients.Count / 2 - 1).PlayerRating) / 2;
    }

    public int GetTeamSize(int team)
    {
      int teamSize = 0;
      foreach (ClientInfo client in this.Clients)
      {
        if (client.Team == team)
          ++teamSize;
      }
      return teamSize;
    }

    public int GetTotalRatingForTeam(int team) => this.GetTotalRatingForTeam(team, false);

    public int GetTotalRatingForTeam(int team, bool newbQueueAdjust)
    {
      int ratingForTeam = 0;
      foreach (ClientInfo client in this.Clients)
      {
        if (client.Team == team)
        {
          ratingForTeam += client.PlayerRating;
          // With the adjustment, each member at or below the newbie queue level lowers the team
          // total by the fixed new-player adjustment.
          if (newbQueueAdjust && client.AccountLevel <= NetworkLobby_Lobby.m_NewbQueueLvl)
            ratingForTeam -= NetworkLobby_Lobby.m_NewPlayerRatingAdjust;
        }
      }
      return ratingForTeam;
    }

    /// <summary>
    /// Co-op rooms always count as even; otherwise both team sizes must match.
    /// </summary>
    public bool AreTeamsEven() => this.MatchType == NetworkLobby_Lobby.MatchTypes.COOP || this.MatchType == NetworkLobby_Lobby.MatchTypes.COOP_WITH_AI || this.MatchType == NetworkLobby_Lobby.MatchTypes.COOP_TEAM_ONLY ? true : this.GetTeamSize(0) == this.GetTeamSize(1);
  }

  protected class ChatHistoryItem
  {
    public ClientInfo speaker;
    public string message;
    public QuavaVo.Localization.Locale languageCode;
    public float timestamp;
  }

  protected class ServerInfo
  {
    public NetworkPeer Peer = NetworkLobbyBase.NullPeer();
    public string IP = string.Empty;
    public int Port;
    public RoomInfo Room;
    public string ZoneName = string.Empty;
  }

  protected class PartyInfo
  {
    public List<ClientInfo> Members = new List<ClientInfo>();
    public ClientInfo Leader;
    public int Rating;

    public void CalculateRating()
    {
      // The rating is the highest member rating. It starts at 0, so an empty party, or one whose
      // ratings are all negative, rates 0.
      this.Rating = 0;
      if (this.Members.Count <= 0)
        return;
      foreach (ClientInfo member in this.Members)
      {
        if (member.PlayerRating > this.Rating)
          this.Rating = member.PlayerRating;
      }
    }
  }

  protected class PartyInvitation
  {
    public NetworkPeer inviter;
    public NetworkPeer invitee;
    public string inviterName;
    public string inviteeName;
    /// <summary>
    /// Set to the game time when the invitation object is created.
    /// </summary>
    public float timeOfInvitation = Time.time;
  }

  protected class LobbyMetrics
  {
    public string m_UTCTime;
    public int m_PlayersOnline;
    public int m_PlayersInQueue;
    public int m_Matches;
    public int m_OpenMatchServers;
  }

  protected class MachineInfo
  {
    public int numServersInUse;
    public int numEmptyServers;
    public string externalIP;
    public ServerInfo server;
  }

  /// <summary>
  /// The ordinal values 0, 1 and 2 index the selection and skin arrays and the info lookup table.
  /// </summary>
  protected enum SelectionType
  {
    Ship,
    Weapon,
    Avatar,
  }

  protected enum NetworkPeerType
  {
    Client,
    Server,
    VersionPending,
  }
}
