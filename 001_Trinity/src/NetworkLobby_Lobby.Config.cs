/*
 * Applies lobby configuration commands, each a name and a string value, to the lobby's fields, and
 * turns some of them into immediate actions: rescheduling repeating timers, re-splitting the
 * queues, sending RPCs to clients, or quitting. Compound values (chat groups, rating thresholds
 * and population-to-minimum-client tables) are parsed into collections, which later feed
 * UpdateDynamicSettings and the queue logic. All of this works on shared client dictionaries keyed
 * by network peer: idle, queued (normal and level-1), solo, in rooms, pre-room, adventure and
 * waiting on user info. GetAllClients merges those dictionaries for broadcasts and for shutdown.
 * UpdateQueues runs matchmaking for every match type, merges the two queues once a player has
 * waited past a threshold, and throttles metrics logging to every 30 seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
    /// <summary>
    /// Handles one command/value pair per call. Unknown commands match no case and are ignored.
    /// ShutdownCommand is written only by the "Shutdown" command, so for any other command the
    /// caller's value is left as it was. A malformed number makes int.Parse or float.Parse throw
    /// out of this method.
    /// </summary>
    private void ProcessConfigSetting( string command, string setting, ref bool ShutdownCommand )
    {
        // Runs for every command before the switch, because the MinClientsFor... commands carry a
        // match-type suffix that no fixed case label can match; those commands fall through the
        // switch untouched.
        ProcessMinClientConfigSettings(command, setting);
        switch ( command )
        {
            case "LobbyPort":
                m_LobbyPort = int.Parse(setting);
                break;

            case "MaxClientsForMatch":
                m_MaxClientsForMatch = int.Parse(setting);
                break;

            case "MaxServersPerMachine":
                m_MaxServersPerMachine = int.Parse(setting);
                break;

            case "FrameRate":
                m_TargetFrameRate = int.Parse(setting);
                break;

            case "UseULinkFrameRateFix":
                // Every boolean setting uses this same test: only the exact, case-sensitive
                // strings "true" or "1" give true, so "True", "yes" or "on" all give false.
                m_UseULinkFrameRateFix = setting == "true" || setting == "1" ;
                break;

            case "FullRoomStartDelay":
                m_FullRoomStartDelay = float.Parse(setting);
                break;

            case "ImminentLaunchDelay":
                m_ImminentLaunchDelay = float.Parse(setting);
                break;

            case "UseFullRoomStartTimer":
                m_UseFullRoomStartTimer = setting == "true" || setting == "1" ;
                break;

            case "LobbyCanSpawnServersDirectly":
                m_LobbyCanSpawnServersDirectly = setting == "true" || setting == "1" ;
                break;

            case "LobbyManagesServerSpawning":
                m_LobbyManagesServerSpawning = setting == "true" || setting == "1" ;
                break;

            case "RequiresEvenTeams":
                bool newEvenTeams = (setting == "true" || setting == "1") ;
                // Existing rooms get the new flag too, but only when the value actually changes,
                // so repeating the same setting does no work.
                if ( m_RequiresEvenTeams != newEvenTeams )
                {
                    m_RequiresEvenTeams = newEvenTeams ;
                    foreach ( RoomInfo room in m_RoomList )
                    {
                        room.RequiresEvenTeams = newEvenTeams ;
                    }
                }
                break;

            case "MinPartySizeForForcedMatchups":
                m_MinPartySizeForForcedMatchups = int.Parse(setting);
                break;

            case "LargePartyWaitTimeThreshold":
                m_LargePartyWaitTimeThreshold = float.Parse(setting);
                break;

            case "AllowDeveloperOnlyShips":
                m_AllowDeveloperOnlyShips = setting == "true" || setting == "1";
                break;

            case "AllowDeveloperOnlySkins":
                m_AllowDeveloperOnlySkins = setting == "true" || setting == "1";
                break;

            case "AllowDeveloperOnlyOps":
                m_AllowDeveloperOnlyOps = setting == "true" || setting == "1";
                break ;

            case "RoomInProgressRequireEvenJoins":
                m_RoomsInProgressRequireEvenJoins = setting == "true" || setting == "1";
                break ;

            case "SendUserCountPeriod":
                float newSendUserCountPeriod = float.Parse(setting);
                // Approximately keeps the current schedule running when the value is resent
                // unchanged. On a real change the old repeat is cancelled before the new one
                // starts, so the two never run at once, and the first new call comes one full
                // period later.
                if ( !Mathf.Approximately(newSendUserCountPeriod, m_SendUserCountPeriod ))
                {
                    m_SendUserCountPeriod = newSendUserCountPeriod ;
                    CancelInvoke("CheckSendNumUsersInLobby");
                    InvokeRepeating("CheckSendNumUsersInLobby", 
                                    m_SendUserCountPeriod,
                                    m_SendUserCountPeriod );
                }
                break;

            case "CheckDisconnectedPlayersPeriod":
                float newCheckDisconnectedPlayersPeriod = float.Parse(setting) ;
                // Same pattern as SendUserCountPeriod: the timer restarts only on a real change,
                // and its first run waits one whole new period.
                if ( !Mathf.Approximately(newCheckDisconnectedPlayersPeriod, m_CheckDisconnectedPlayersPeriod) )
                {
                    m_CheckDisconnectedPlayersPeriod = newCheckDisconnectedPlayersPeriod ;
                    CancelInvoke("CheckForDisconnectedPlayers");
                    InvokeRepeating( "CheckForDisconnectedPlayers", 
                                     m_CheckDisconnectedPlayersPeriod,
                                     m_CheckDisconnectedPlayersPeriod );
                }
                break;

            case "ApiHost":
                if ( m_ApiHost != setting)
                {
                    m_ApiHost = setting;
                }
                break ;

            case "ApiPlatform":
                // Passed straight through with no change check; whatever the value means is
                // handled by PlatformExtraInfo.
                PlatformExtraInfo.SetPlatformOverride(setting);
                break ;

            case "ApiLanguage":
                if ( m_ApiLanguage != setting)
                {
                    m_ApiLanguage = setting ;
                }
                break ;

            case "ApiLogLevel":
                // The level is applied only when the API object exists; otherwise the setting is
                // not even parsed.
                if (null != m_QuavaVoAPI)
                {
                    // Enum.Parse here ignores case but throws on an unknown name. A numeric string
                    // such as "99" parses to an undefined value without error, and the IsDefined
                    // check below is what keeps such values out.
                    QuavaVoAPI.LogLevel logLevel = (QuavaVoAPI.LogLevel)System.Enum.Parse(typeof(QuavaVoAPI.LogLevel), setting, true);
                    if ( System.Enum.IsDefined(typeof(QuavaVoAPI.LogLevel), logLevel) )
                    {
                        m_QuavaVoAPI.m_LogLevel = logLevel ;
                    }
                }
                break ;

            case "ApiMaxRequests":
                QuavaVoAPI.MaxSimultaneousUrlRequests = int.Parse(setting) ;
                break ;

            case "NetworkLogLevel":
                // Parsed case-insensitively and narrowed through Byte. It is applied to all log
                // flags only when the value is defined and differs from the current maximum level.
                uLink.NetworkLogLevel newLvl = (uLink.NetworkLogLevel)(System.Byte)System.Enum.Parse(typeof(uLink.NetworkLogLevel), setting, true ) ;
                if ( System.Enum.IsDefined(typeof(uLink.NetworkLogLevel), newLvl) && newLvl != uLink.NetworkLog.GetMaxLevel() )
                {
                    uLink.NetworkLog.SetLevel( uLink.NetworkLogFlags.All, newLvl );
                }
                break ;

            case "Shutdown":
                // Only sets the caller's flag; acting on the shutdown is left to whoever called
                // this.
                ShutdownCommand = setting == "true" || setting == "1";
                break ;

            case "ShutdownMessage":
                m_ShutdownMessage = setting;
                break ;
                
            case "ClientsInAvgWaitTime":
                m_ClientsInAvgWaitTime = int.Parse( setting );
                break ;

            case "Kill":
                if ( setting == "true" || setting == "1" )
                {
                    // Quit is invoked by name 5 seconds later, so the disconnect is issued first
                    // and the application exits on a later frame.
                    Disconnect( ) ;
                    Invoke( "Quit", 5.0f );
                }
                break ;

            case "ForceOptionRefresh":
                bool newRefresh = setting == "true" || setting == "1";
                // Reacts to edges: only a change from false to true triggers a refresh. Sending
                // "true" twice refreshes once, and to trigger again the value must first go back
                // to "false".
                if ( newRefresh != m_WantToRefreshOptions)
                {
                    m_WantToRefreshOptions = newRefresh;
                    if ( m_WantToRefreshOptions )
                    {
                        OptionRefresh() ;
                    }
                }
                break ;

            case "OptionRefreshInterval":
                float newRefreshInterval = float.Parse( setting );
                // An exact float comparison. The old repeat is always cancelled on a change, and a
                // value of 0 or below leaves the periodic refresh switched off.
                if ( newRefreshInterval != m_OptionRefreshInterval )
                {
                    m_OptionRefreshInterval = newRefreshInterval;
                    CancelInvoke("OptionRefresh");
                    if ( m_OptionRefreshInterval > 0.0f)
                    {
                        InvokeRepeating("OptionRefresh", m_OptionRefreshInterval, m_OptionRefreshInterval );
                    }
                }
                break ;

            case "NewbQueueLevel":
                // Rebuilds the split between the two queues. Level-1 clients are first merged back
                // into the normal queue, then every client whose AccountLevel is at or below the
                // new level moves to level 1. For example, with level 3 a client at level 2 moves
                // and one at level 5 stays. A level of 0 or below merges everyone back into the
                // normal queue.
                int newLevel = int.Parse(setting);
                if ( newLevel != m_NewbQueueLvl )
                {
                    m_NewbQueueLvl = newLevel;
                    if ( m_NewbQueueLvl > 0 )
                    {
                        // Dictionary.Add throws if a peer is already in m_QueuedClientList, so the
                        // two queue dictionaries must never share a peer.
                        foreach ( ClientInfo client in m_QueuedClientListLevel1.Values )
                        {
                            m_QueuedClientList.Add(client.Peer, client);
                        }
                        m_QueuedClientListLevel1.Clear();

                        // Clients are copied into level 1 here and removed from the normal queue
                        // in a separate loop, because removing entries from m_QueuedClientList
                        // while enumerating its Values would throw.
                        foreach ( ClientInfo client in m_QueuedClientList.Values )
                        {
                            if ( client.AccountLevel <= m_NewbQueueLvl )
                            {
                                m_QueuedClientListLevel1.Add(client.Peer, client);
                            }
                        }

                        foreach ( ClientInfo client in m_QueuedClientListLevel1.Values )
                        {
                            m_QueuedClientList.Remove(client.Peer);
                        }
                    }
                    else
                    {
                        foreach ( ClientInfo client in m_QueuedClientListLevel1.Values )
                        {
                            m_QueuedClientList.Add(client.Peer, client);
                        }
                        m_QueuedClientListLevel1.Clear();
                    }

                    // Makes the next UpdateQueues send fresh queue status to the queued players
                    // and the lobby user count.
                    m_QueuedPlayersNeedUpdate = true ;
                }
                break;

            case "QueueMergeThreshold":
                m_QueueMergeThreshold = float.Parse(setting);
                break ;

            case "RatingSlidePerInterval":
                m_RatingSlidePerInterval = int.Parse(setting);
                break;

            case "RatingInitialSlide":
                m_RatingInitialSlide = int.Parse(setting);
                break;

            case "RatingSlideInterval":
                m_RatingSlideInterval = float.Parse(setting);
                break;

            case "RoomRatingSlidePerInterval":
                m_RoomRatingSlidePerInterval = int.Parse(setting);
                break;

            case "RoomRatingSlideInterval":
                m_RoomRatingSlideInterval = float.Parse(setting);
                break;

            case "UseRoomCreateTimeForRating":
                m_UseRoomCreateTimeForRating = setting == "true" || setting == "1";
                break;

            case "NewPlayerRatingAdjust":
                m_NewPlayerRatingAdjust = int.Parse(setting);
                break;

            case "MaxPartySize":
                // A change goes out to every connected client, solo and adventure clients
                // included. A size of 1 or below also pulls every client out of their party first.
                int newPartySize = int.Parse(setting);
                if ( m_MaxPartySize != newPartySize )
                {
                    m_MaxPartySize = newPartySize;
                    List<ClientInfo> allClients ;
                    GetAllClients(out allClients, true);
                    List<uLink.NetworkPeer> peersToSendTo = new List<uLink.NetworkPeer>();
                    foreach ( ClientInfo client in allClients )
                    {
                        // party is disabled
                        if ((m_MaxPartySize <= 1))
                        {
                            if ( client.Party != null )
                            {
                                RemoveClientFromParty(client, PartyLeaveReasons.MAX_PARTY_CHANGED);
                            }
                        }

                        if ( IsConnected(client.Peer) )
                        {
                            peersToSendTo.Add(client.Peer);
                        }
                    }

                    if ( peersToSendTo.Count > 0 )
                    {
                        // A single RPC carries the new size to all the collected peers, and it is
                        // skipped when nobody is connected.
                        RPCtoPeer("PartySize", peersToSendTo, m_MaxPartySize);
                    }
                }
                break;

            case "MaxDevPartySize":
                m_MaxDevPartySize = int.Parse(setting);
                break;

            case "MinLevelForSoloPractice":
                int newMinLvl = int.Parse(setting);
                if ( m_MinLevelForSoloPractice != newMinLvl )
                {
                    m_MinLevelForSoloPractice = newMinLvl;
                    // Broadcast only on change, through RPCtoAllClients, which skips disconnected
                    // peers.
                    RPCtoAllClients("MinSoloLvl", m_MinLevelForSoloPractice);
                }
                break;

            case "UseMetrics":
                m_UseMetrics = setting == "true" || setting == "1" ;
                break ;

            case "CreateBots":
                m_CreateBots = setting == "true" || setting == "1" ;
                break ;

            case "RequireValidSessionID":
                m_RequireValidSessionID = setting == "true" || setting == "1" ;
                break;

            case "Watchdog":
                m_WatchDog.SetEnabled( setting == "true" || setting == "1" );
                break;

            case "WatchdogCheckInterval":
                m_WatchDog.SetCheckInterval( float.Parse(setting) );
                break;

            case "WatchdogMaxTime":
                m_WatchDog.SetMaxTime( int.Parse(setting) );
                break;

            case "WatchdogPrefix":
                m_WatchDog.SetFilePrefix( setting );
                break;

            case "MigratePartyLeaders":
                m_MigratePartyLeaders = setting == "true" || setting == "1" ;
                break ;

            case "RatingThresholdValue":
                // The comma-separated list replaces the previous thresholds entirely.
                ParseRatingThresholds( setting );
                break ;

            case "SkipCoopMatchFiltering":
                m_SkipCoopMatchFiltering = setting == "true" || setting == "1" ;
                break ;

            case "BanRoomLeaverForMinutes":
                m_BanRoomLeaverForMinutes = int.Parse( setting );
                break ;

            case "BanOnLeaveRoomEnabled":
                m_BanOnLeaveRoomEnabled = setting == "true" || setting == "1" ;
                break ;

            case "AllowableSecondsPerChat":
                m_AllowableSecondsPerChat = float.Parse( setting );
                break ;

            case "ChatSpamCountLimit":
                m_ChatSpamCountLimit = int.Parse( setting );
                break ;

            case "SpamMuteTimeInMinutes":
                m_SpamMuteTimeInMinutes = int.Parse( setting );
                break ;

            case "SpamCountResetTimeSeconds":
                m_SpamCountResetTimeSeconds = float.Parse( setting );
                break ;

            case "DevsCanSpamChat":
                m_DevsCanSpamChat = setting == "true" || setting == "1" ;
                break ;
                
            case "ChatGroups":
                // The '|'-separated groups of comma-separated IDs replace the old groups, and
                // affected clients are regrouped.
                ParseChatGroups( setting );
                break;

            case "ChatSplitByPlatform":
                m_ChatSplitByPlatform = setting == "true" || setting == "1" ;
                break;

            case "AnnounceTierRandomRewards":
                m_AnnounceTierRandomRewards = int.Parse( setting );
                break;

            case "Timeout":
                float newTimeout = float.Parse( setting );
                // The timeout is kept separately on the global uLink config and on the optional
                // P2P instance, and each is written only when its value differs.
                if ( uLink.Network.config.timeoutDelay != newTimeout )
                {
                    uLink.Network.config.timeoutDelay = newTimeout;
                }
                if ( null != m_P2P && m_P2P.config.timeoutDelay != newTimeout )
                {
                    m_P2P.config.timeoutDelay = newTimeout ;
                }
                break ;
        }
    }

    /// <summary>
    /// Rebuilds m_ChatGroups with keys 0, 1, 2… in string order and compares it with the previous
    /// map in both directions. If anything changed, it reassigns ChatGroupID for idle, queued,
    /// level-1 and solo clients; other client lists keep their IDs. For example, old
    /// {0:[1,2],1:[3]} with input "1,2|3,4" counts as a change because 4 is new in group 1.
    /// </summary>
    protected void ParseChatGroups( string stringToParse )
    {
        // copy the original data to compare later
        Dictionary<int, List<int>> originalChatGroups = new Dictionary<int,List<int>>(m_ChatGroups);
        // The copy above holds the old list objects, and they stay intact because each new group
        // gets a freshly created list below.
        m_ChatGroups.Clear();

        bool hasChanges = false ;

        if (stringToParse != null)
        {
            // the given string should look something like
            // "0,1,2,3,4,5,6,7|8,9,10,11,12,13,14,7|15,16,17,18,19,20"
            string[] chatGroups = stringToParse.Split('|');
            // With fewer than two groups, for example a string with no '|', nothing is added, so
            // chat grouping ends up empty.
            if (chatGroups.Length > 1)
            {
                int chatGroupKey = 0 ;
                for ( int chatGroupIdx = 0 ; chatGroupIdx < chatGroups.Length; chatGroupIdx++ )
                {
                    string[] platformIDs = chatGroups[chatGroupIdx].Split(',');
                    List<int> platformIDList = new List<int>();
                    for (int platformIDsIdx = 0; platformIDsIdx < platformIDs.Length; platformIDsIdx++)
                    {
                        int platformID = -1;
                        // Entries that do not parse, such as the empty piece after a trailing
                        // comma, are skipped without error.
                        if (int.TryParse(platformIDs[platformIDsIdx], out platformID))
                        {
                            List<int> groupList;
                            if ( originalChatGroups.TryGetValue(chatGroupKey, out groupList) )
                            {
                                if ( !groupList.Contains(platformID) )
                                {
                                    hasChanges = true ;
                                }
                            }
                            else
                            {
                                hasChanges = true ;
                            }
                            platformIDList.Add(platformID);
                        }
                    }

                    List<int> originalGroupList;
                    // This is the reverse check: an ID that was in the old group but is missing
                    // from the new one also counts as a change.
                    if ( originalChatGroups.TryGetValue(chatGroupKey, out originalGroupList) &&
                         originalGroupList.Exists(id => !platformIDList.Contains(id)) )
                    {
                        hasChanges = true ;
                    }

                    m_ChatGroups.Add( chatGroupKey, platformIDList );
                    chatGroupKey++ ;
                }
            }
        }

        // update everyone's group if there were changes
        if ( hasChanges || originalChatGroups.Count != m_ChatGroups.Count )
        {
            foreach (ClientInfo info in m_IdleClientList.Values)
                info.ChatGroupID = GetClientChatGroup(info.Platform);

            foreach (ClientInfo info in m_QueuedClientList.Values)
                info.ChatGroupID = GetClientChatGroup(info.Platform);

            foreach (ClientInfo info in m_QueuedClientListLevel1.Values)
                info.ChatGroupID = GetClientChatGroup(info.Platform);

            foreach (ClientInfo info in m_SoloClientList.Values)
                info.ChatGroupID = GetClientChatGroup(info.Platform);
        }
    }

    /// <summary>
    /// Stores unique parsed integers in the order they first appear and skips anything unparsable;
    /// no sorting is done. For example, "100,200,100,x" gives [100,200].
    /// </summary>
    protected void ParseRatingThresholds( string stringToParse )
    {
        string[] ratingThresholds = stringToParse.Split(',');
        m_RatingThresholdValues.Clear( ) ;
        for ( int i = 0; i < ratingThresholds.Length; i++ )
        {
            int threshold = 0 ;
            if ( int.TryParse(ratingThresholds[i], out threshold) )
            {
                if ( !m_RatingThresholdValues.Contains( threshold ) )
                {
                    m_RatingThresholdValues.Add(threshold);
                }
            }
        }
    }

    /// <summary>
    /// The part after the prefix selects the target. An empty suffix sets the global values, and a
    /// suffix equal to a MatchTypes name sets that match type's slot; any other suffix is ignored.
    /// </summary>
    private void ProcessMinClientConfigSettings(string command, string setting)
    {
        string subcommand;
        if (command.StartsWith("MinClientsForRoomCreate"))
        {
            subcommand = command.Substring("MinClientsForRoomCreate".Length);
            ProcessMinClientConfigSettingSubcommand(ref m_MinClientsForRoomCreate, ref m_MinClientsForRoomCreateList, ref m_MinClientsForRoomCreateByMatch, ref m_MinClientsForRoomCreateListByMatch, subcommand, setting);
        }
        else if (command.StartsWith("MinClientsForMatchStart"))
        {
            subcommand = command.Substring("MinClientsForMatchStart".Length);
            ProcessMinClientConfigSettingSubcommand(ref m_MinClientsForMatchStart, ref m_MinClientsForMatchStartList, ref m_MinClientsForMatchStartByMatch, ref m_MinClientsForMatchStartListByMatch, subcommand, setting);
        }
    }

    private void ProcessMinClientConfigSettingSubcommand(ref int minClients, ref System.Collections.Generic.List<KeyValuePair<int, int>> minClientList, ref int[] minClientsByMatch, ref System.Collections.Generic.List<KeyValuePair<int, int>>[] minClientListByMatch, string subcommand, string setting)
    {
        if (subcommand == string.Empty)
        {
            ProcessIndividualMinClientConfigSetting(ref minClients, ref minClientList, setting);
        }
        else
        {
            // GetNames returns names ordered by value, and the position is used as the array
            // index. This lines up with the (int)matchType indexing in UpdateDynamicSettings only
            // while the enum values run 0, 1, 2… without gaps.
            string[] matchTypeStrings = System.Enum.GetNames(typeof(MatchTypes));
            for (int matchTypeStringIdx = 0; matchTypeStringIdx < matchTypeStrings.Length; matchTypeStringIdx++)
            {
                if (matchTypeStrings[matchTypeStringIdx] == subcommand)
                {
                    // A match type beyond either array's length is silently ignored.
                    if (minClientsByMatch.Length > matchTypeStringIdx && minClientListByMatch.Length > matchTypeStringIdx)
                    {
                        ProcessIndividualMinClientConfigSetting(ref minClientsByMatch[matchTypeStringIdx], ref minClientListByMatch[matchTypeStringIdx], setting);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The value is either a plain number or a comma-separated table of "population-minimum" pairs,
    /// such as "0-4,20-6,50-8". The list is reset to null first, so a plain number also switches
    /// off population scaling. A lone pair like "0-4" has no comma, reaches int.Parse below and
    /// throws, so a table needs at least two entries. ProcessMinClientVar stops at the first larger
    /// key, so pairs must be listed in ascending population order.
    /// </summary>
    private void ProcessIndividualMinClientConfigSetting(ref int minClients, ref System.Collections.Generic.List<KeyValuePair<int, int>> minClientList, string setting)
    {
        minClientList = null;
        if (setting.Contains(","))
        {
            string[] arrPopMinClients = setting.Split(',');
            foreach (string popMinClient in arrPopMinClients)
            {
                string[] arrNumPopMinClients = popMinClient.Split('-');
                if (minClientList == null)
                {
                    minClientList = new System.Collections.Generic.List<KeyValuePair<int, int>>();
                }
                // Each entry must contain a '-' with a number on both sides; otherwise indexing or
                // int.Parse throws.
                minClientList.Add(new KeyValuePair<int, int>(int.Parse(arrNumPopMinClients[0]), int.Parse(arrNumPopMinClients[1])));
            }

            if (minClientList.Count == 0)
            {
                UnityEngine.Debug.LogError("Invalid MinClients config:" + setting);
            }
        }
        else
        {
            // A plain minimum. With the list left null, UpdateDynamicSettings never overrides this
            // value.
            minClients = int.Parse(setting);
        }
    }

    /// <summary>
    /// Called by name through Invoke from the "Kill" command, so the name must stay as it is.
    /// </summary>
    private void Quit( )
    {
        UnityEngine.Application.Quit();
    }

    /// <summary>
    /// Called directly by ForceOptionRefresh and by name through InvokeRepeating, so renaming it
    /// would silently break the scheduled refresh.
    /// </summary>
    void OptionRefresh( )
    {
        bool result = true ;
        Messenger<bool>.BroadcastToAllListeners( "EndAPI:Refresh", ref result ) ;
    }

    /// <summary>
    /// A coroutine that waits one frame, then broadcasts the host and language together with eid -1
    /// and a null token.
    /// </summary>
    private System.Collections.IEnumerator SetApiHost( string apiHost, string lang )
    {
        yield return null;
        long eid = -1;
        string token = null;
        Messenger<string, long, string, string>.BroadcastToAllListeners("EndAPI:SetExternalInfo", ref apiHost, ref eid, ref token, ref lang);
    }

    /// <summary>
    /// Collects the connected peers from every client list, solo included, and sends them one RPC;
    /// nothing is sent when no one is connected.
    /// </summary>
    void RPCtoAllClients( string rpcName, params object [] args)
    {
        List<ClientInfo> allClients ;
        GetAllClients(out allClients, true);
        List<uLink.NetworkPeer> peersToSendTo = new List<uLink.NetworkPeer>();
        foreach ( ClientInfo client in allClients )
        {

            if ( IsConnected(client.Peer) )
            {
                peersToSendTo.Add(client.Peer);
            }
        }

        if ( peersToSendTo.Count > 0 )
        {
            RPCtoPeer( rpcName, peersToSendTo, args ) ;
        }
    }

    /// <summary>
    /// Returns a new list each call. A client stored in more than one dictionary appears more than
    /// once, and m_ClientsWaitingOnRejoin is never included. IncludeSolo adds the solo and
    /// adventure lists.
    /// </summary>
    void GetAllClients( out List<ClientInfo> clients, bool IncludeSolo)
    {
        clients = new List<ClientInfo>();
        foreach ( ClientInfo client in m_IdleClientList.Values )
            clients.Add(client);
        foreach ( ClientInfo client in m_QueuedClientList.Values )
            clients.Add(client);
        foreach ( ClientInfo client in m_QueuedClientListLevel1.Values )
            clients.Add(client);
        foreach ( ClientInfo client in m_ClientsInRooms.Values )
            clients.Add(client);
        foreach ( ClientInfo client in m_ClientsInPreRoom.Values )
            clients.Add(client);
        foreach ( ClientInfo client in m_ClientsWaitingOnUserInfo.Values )
            clients.Add(client);
        if (IncludeSolo)
        {
            foreach (ClientInfo client in m_SoloClientList.Values)
                clients.Add(client);
            foreach (ClientInfo client in m_ClientsInAdventure.Values)
                clients.Add(client);
        }
    }

    /// <summary>
    /// Tells each connected client the lobby is shutting down, moves queued clients back to idle,
    /// breaks up parties, and then clears the queues, room and pre-room lists and every room.
    /// Servers of cleared rooms go from assigned back to empty. The idle, solo, adventure and
    /// waiting-on-user-info lists are left in place.
    /// </summary>
    void PrepareForShutdown( )
    {
        m_HasNotifiedShutdownComplete = false;
        List<ClientInfo> allClients ;
        GetAllClients(out allClients, true);
        foreach ( ClientInfo client in allClients )
        {
            if ( IsConnected(client.Peer) )
            {
                RPCtoPeer( "LobbyShutdown", client.Peer, new object[] { m_ShutdownMessage, false } ) ;
            }

            ClientInfo clientInfoDump;
            // The ContainsKey check keeps idle clients from being added again, since
            // Dictionary.Add would throw on a duplicate peer.
            if ( !m_IdleClientList.ContainsKey(client.Peer) && RemoveClientFromQueues( client.Peer, out clientInfoDump ) )
            {
                m_IdleClientList.Add(client.Peer, client);
            }

            if (client.Party != null)
            {
                RemoveClientFromParty(client, PartyLeaveReasons.PLAYER_LEFT);
            }
        }

        m_QueuedClientList.Clear( );
        m_QueuedClientListLevel1.Clear( );
        m_ClientsInRooms.Clear( );
        m_ClientsInPreRoom.Clear( );
        m_ClientsWaitingOnRejoin.Clear( );

        // cancel room timer
        foreach ( RoomInfo room in m_RoomList )
        {
            // The clients are cleared and the timers cancelled before the room list itself is
            // emptied, so no room timer can fire against a room that is gone.
            room.Clients.Clear();
            CancelRoomTimers(room);
            if ( room.Server != null )
            {
                m_AssignedServerList.Remove(room.Server.Peer);
                // Add throws if the server's peer is already listed as empty, so a room's server
                // must be in the assigned list only.
                m_EmptyServerList.Add(room.Server.Peer, room.Server);
            }
        }

        m_RoomList.Clear( );

        // When active servers remain, the completion flag stays false after the reset at the top
        // of this method.
        if ( m_ActiveServerList.Count == 0 )
        {
            NotifyShutdownComplete() ;
        }
    }

    /// <summary>
    /// Only tells connected clients the shutdown is off; the queues, rooms and parties cleared by
    /// PrepareForShutdown are not restored.
    /// </summary>
    void CancelShutdown()
    {
        m_HasNotifiedShutdownComplete = false;
        List<ClientInfo> allClients;
        GetAllClients(out allClients, true);
        foreach (ClientInfo client in allClients)
        {
            if (IsConnected(client.Peer))
            {
                RPCtoPeer("LobbyShutdownCancel", client.Peer);
            }
        }
    }

    private void NotifyShutdownComplete()
    {
        m_HasNotifiedShutdownComplete = true ;
    }

    // The news category the maintenance message is read from.
    private string mNewsSubject = NewsAPI.NewsCategories.notifications.ToString();

    /// <summary>
    /// Requests notification news through a Messenger broadcast, with MaintenanceNewsLoaded as the
    /// callback. Every argument is a local or a field because the broadcast takes all of them by
    /// ref.
    /// </summary>
    private void CheckForMaintenanceNews()
    {
        int? category = (int)NewsAPI.NewsCategories.notifications;
        int? numArticles = null;
        int subcategory = -1;

        QuavaVoAPIModels.ResponseDelegate cb = new QuavaVoAPIModels.ResponseDelegate(MaintenanceNewsLoaded);
        
        Messenger<string, int?, int?, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:GetNewsByCategory", ref mNewsSubject, ref category, ref numArticles, ref subcategory, ref cb);
    }

    /// <summary>
    /// A null response leaves the message as it is. A successful list with items takes the first
    /// item's Subject, while an unsuccessful response or one that is not a NewsList clears it. A
    /// successful but empty list leaves it unchanged. Clients are told only when the text actually
    /// changes.
    /// </summary>
    private void MaintenanceNewsLoaded(object response)
    {
        if ( response != null )
        {
            string maintMsgTest = m_MaintenanceMessage ;
            var newsResponse = response as QuavaVoAPIModels.NewsList;
            if (newsResponse != null && newsResponse.NewsItems != null &&
                                        newsResponse.NewsItems.Count > 0 && newsResponse.success)
            {
                m_MaintenanceMessage = newsResponse.NewsItems[0].Subject;
            }
            else if (newsResponse == null || !newsResponse.success)
            {
                m_MaintenanceMessage = string.Empty;
            }
                
            if ( maintMsgTest != m_MaintenanceMessage )
            {
                RPCtoAllClients( "MaintStatusUpdt", m_MaintenanceMessage );
            }
        }
    }

    /// <summary>
    /// Population is the players in active servers' rooms plus the idle and both queued lists. It
    /// drives the population tables for the global minimums, then for each match type. Every active
    /// server must have a non-null Room.
    /// </summary>
    private void UpdateDynamicSettings()
    {
        // Update minimum client counts based on population
        int currentLobbyPop = 0;
        foreach (ServerInfo server in m_ActiveServerList.Values)
        {
            currentLobbyPop += server.Room.Clients.Count;
        }

        int currentPop = currentLobbyPop + m_IdleClientList.Count + m_QueuedClientList.Count + m_QueuedClientListLevel1.Count;


        ProcessMinClientVar("MinClientsForMatchStart", ref m_MinClientsForMatchStart, m_MinClientsForMatchStartList, currentPop);
        ProcessMinClientVar("MinClientsForRoomCreate", ref m_MinClientsForRoomCreate, m_MinClientsForRoomCreateList, currentPop);

        // Do match type configs if they exist
        Array matchTypes = System.Enum.GetValues(typeof(MatchTypes));
        // Steps through every integer from the lowest to the highest MatchTypes value, gaps
        // included, so both per-match arrays must be sized to cover that whole range.
        for (MatchTypes matchType = (MatchTypes)matchTypes.GetValue(0); matchType <= (MatchTypes)matchTypes.GetValue(matchTypes.Length - 1); matchType++)
        {
            ProcessMinClientVar("MinClientsForMatchStart" + matchType, ref m_MinClientsForMatchStartByMatch[(int)matchType], m_MinClientsForMatchStartListByMatch[(int)matchType], currentPop);
            ProcessMinClientVar("MinClientsForRoomCreate" + matchType, ref m_MinClientsForRoomCreateByMatch[(int)matchType], m_MinClientsForRoomCreateListByMatch[(int)matchType], currentPop);
        }
    }

    /// <summary>
    /// Walks the ascending table and keeps the value of the last pair whose population key is at or
    /// below currentPop. With [(0,4),(20,6),(50,8)] and currentPop 35, the result is 6. If
    /// currentPop is below the first key, or the table is null, minClients keeps its previous
    /// value.
    /// </summary>
    private void ProcessMinClientVar(string minClientVarName, ref int minClients, System.Collections.Generic.List<KeyValuePair<int, int>> minClientsPerPop, int currentPop)
    {
        int oldMinClients = minClients;
        if (minClientsPerPop != null)
        {
            foreach (KeyValuePair<int, int> popMinClientPair in minClientsPerPop)
            {
                if (currentPop >= popMinClientPair.Key)
                {
                    minClients = popMinClientPair.Value;
                }
                else
                {
                    break; // We know its in order by key (population size)
                }
            }
        }
        if (oldMinClients != minClients)
        {
            UnityEngine.Debug.Log("Updating " + minClientVarName + ":" + minClients);
        }
    }

    /// <summary>
    /// Does nothing until options are loaded, unless a shutdown is in progress. Each match type
    /// goes through UpdateSpecificQueue, either on a merged queue or on level 1 first and then the
    /// normal queue. Pending queue status updates are then sent, and metrics are logged.
    /// </summary>
    void UpdateQueues()
    {
        if ( !m_OptionsLoaded && !m_Shutdown )
        {
            return ;
        }

        Dictionary<uLink.NetworkPeer, ClientInfo> overloadedClients = null ;
        float longestPlayerQueueTime = GetLongestPlayerQueueTime();
        // Merging begins once the longest current wait is strictly above m_QueueMergeThreshold.
        bool mergeQueues = longestPlayerQueueTime > m_QueueMergeThreshold;

        if (mergeQueues)
        {
            // A new dictionary is built on every call while merging, so the two queue dictionaries
            // themselves stay separate. Add throws if a peer is in both queues.
            overloadedClients = new Dictionary<uLink.NetworkPeer, ClientInfo>();
            foreach (ClientInfo client in m_QueuedClientListLevel1.Values)
            {
                overloadedClients.Add(client.Peer, client);
            }

            foreach (ClientInfo client in m_QueuedClientList.Values)
            {
                overloadedClients.Add(client.Peer, client);
            }
        }

        Array matchTypes = System.Enum.GetValues(typeof(MatchTypes));
        for (MatchTypes matchType = (MatchTypes)matchTypes.GetValue(0); matchType <= (MatchTypes)matchTypes.GetValue(matchTypes.Length - 1); matchType++)
        {
            if (mergeQueues)
            {
                UpdateSpecificQueue(overloadedClients, matchType, true, false);
            }
            else
            {
                UpdateSpecificQueue(m_QueuedClientListLevel1, matchType, false, true); // Queue level 1 users first
                UpdateSpecificQueue(m_QueuedClientList, matchType, false, false); // then queue normal users
            }
        }

        // The flag is cleared only after the updates are sent; it is set by the NewbQueueLevel
        // handling and possibly by other code.
        if (m_QueuedPlayersNeedUpdate)
        {
            if (mergeQueues)
            {
                SendQueueUpdateToPlayers(overloadedClients);
            }
            else
            {
                SendQueueUpdateToPlayers(m_QueuedClientListLevel1);
                SendQueueUpdateToPlayers(m_QueuedClientList);
            }

            m_QueuedPlayersNeedUpdate = false;
            SendNumUsersInLobby();
        }

        // Summed here for the LobbyPlayers_Active metric, which adds the room and pre-room client
        // counts to it.
        int activeServerPlayers = 0;
        foreach (ServerInfo server in m_ActiveServerList.Values)
        {
            activeServerPlayers += server.Room.Clients.Count;
        }

        // Metrics are logged at most once every 30 seconds of real time, and only when UseMetrics
        // is on.
        if (m_UseMetrics && (UnityEngine.Time.realtimeSinceStartup - m_LastPlayerLog) > 30)
        {
            MetricsAPI.LogEvent("LobbyPlayers_Normal", m_QueuedClientList.Count.ToString());
            MetricsAPI.LogEvent("LobbyPlayers_Lvl1", m_QueuedClientListLevel1.Count.ToString());
            MetricsAPI.LogEvent("LobbyPlayers_Active", (activeServerPlayers + m_ClientsInRooms.Count + m_ClientsInPreRoom.Count).ToString());
            MetricsAPI.LogEvent("LobbyPlayers_Idle", m_IdleClientList.Count.ToString());
            MetricsAPI.LogEvent("LobbyPlayers_Solo", m_SoloClientList.Count.ToString());
            MetricsAPI.LogEvent("LobbyServer_Count_Empty", m_EmptyServerList.Count.ToString());
            MetricsAPI.LogEvent("LobbyServer_Count_Assigned", m_AssignedServerList.Count.ToString());
            MetricsAPI.LogEvent("LobbyServer_Count_Active", m_ActiveServerList.Count.ToString());
            MetricsAPI.LogEvent("LobbyServer_WaitTime", GetAvgUserWaitTime().ToString());
            MetricsAPI.LogEvent("LobbyServer_Adventure", m_ClientsInAdventure.Count.ToString());
            m_LastPlayerLog = UnityEngine.Time.realtimeSinceStartup;
        }
    }
}
