/*
 * Routes chat text and game notifications between clients and server, and turns slash commands
 * into debug and game-master actions. Typed text arrives through the Messenger event
 * `ChatInputEntered`. A client first offers the text to `CheckClientSlashCommand` and sends
 * anything not consumed to the server as `ApplyGlobalChatText`. The server resolves the sender's
 * `PlayerNode`, applies mute and channel prefixes, and lets `AddChatText` consume server slash
 * commands. It then relays the text either to the sender's team or to every other peer. Clients
 * store received entries in the capped `chatEntries` buffer and publish them through
 * `LogChatEntryLine`.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using QuavaVoAPIModels;
using Network = uLink.Network;

/// <summary>
/// Needs a uLink `networkView` on the same GameObject for every RPC here. On the server it also
/// needs a `NetworkObject` component there to resolve senders and teams.
/// </summary>
public class ChatManager : uLink.MonoBehaviour
{
	/// <summary>
	/// Categories carried by `ChatEntry.Type`. Values are numbered consecutively from 0.
	/// `AddChatText` sets only `CHAT_TEAM` itself, so other received chat keeps whatever `Type` a
	/// new `ChatEntry` starts with.
	/// </summary>
	public enum MessageType
	{
		CHAT_GLOBAL = 0,
		CHAT_TEAM,
		CHAT_WHISPER,
		NOTIFICATION_GENERAL,
		NOTIFICATION_PLAYER_DEATH,
		NOTIFICATION_SYSTEM,
		NOTIFICATION_TEAM_REQUEST,
		NOTIFICATION_REWARD,
		ANNOUNCEMENT_GM
	};
	
	//max number of lines to store in the incoming text buffer
	public int m_MaxTextQueue = 25;
	
	//max number of lines to display in the current chat box (if active)
	private ArrayList chatEntries = new ArrayList();
	
	/// <summary>
	/// Looked up lazily on the first server-side `ApplyGlobalChatText`. While it is null, senders
	/// are not resolved and nothing is relayed. The team relay loop is reached only after this
	/// lookup has succeeded.
	/// </summary>
	private NetworkObject m_NetworkObject;
	
	private float LastUnfocusTime;
	
	void Start()
	{
		
	}
	
	/// <summary>
	/// Handlers are registered on this GameObject's Messenger scope. `OnDisable` removes the same
	/// five, so an enable/disable cycle leaves no duplicate registrations. Messenger passes its
	/// arguments by ref, hence the ref parameters.
	/// </summary>
	public virtual void OnEnable()
	{
		Messenger<string>.AddListener(base.gameObject, MsgKeys.ChatInputEntered, OnChatInputEntered);
		// Lets other components ask whether a string is a client slash command. The answer comes
		// back through the ref bool.
		Messenger<string, bool>.AddListener(base.gameObject, "CheckClientSlashCommand", OnCheckClientSlashCommand);
		Messenger<string>.AddListener(base.gameObject, "PlayerDestroyedDetails", OnPlayerDestroyedDetails);
		Messenger<string>.AddListener(base.gameObject, "KillingSpreeAnnounce", OnKillingSpreeAnnounce);
		Messenger<string, long, bool>.AddListener(base.gameObject, "PlayerConnectionAnnounce", OnPlayerConnectionAnnounce);
	}
	
	public virtual void OnDisable()
	{
		Messenger<string>.RemoveListener(base.gameObject, MsgKeys.ChatInputEntered, OnChatInputEntered);
		Messenger<string, bool>.RemoveListener(base.gameObject, "CheckClientSlashCommand", OnCheckClientSlashCommand);
		Messenger<string>.RemoveListener(base.gameObject, "PlayerDestroyedDetails", OnPlayerDestroyedDetails);
		Messenger<string>.RemoveListener(base.gameObject, "KillingSpreeAnnounce", OnKillingSpreeAnnounce);
		Messenger<string, long, bool>.RemoveListener(base.gameObject, "PlayerConnectionAnnounce", OnPlayerConnectionAnnounce);
	}

	#region Network Events
	/// <summary>
	/// uLink invokes these callbacks by name. A connecting client and a starting server both begin
	/// with an empty chat buffer.
	/// </summary>
	void uLink_OnConnectedToServer()
	{
		ShowChatWindow();
	}

	void uLink_OnServerInitialized()
	{
		ShowChatWindow();
    }
	
	/// <summary>
	/// Leaving the network, whether as client or as server, discards the stored chat history.
	/// </summary>
	void uLink_OnDisconnectedFromServer()
	{
		CloseChatWindow();
    }

    void uLink_OnServerUninitialized()
    {
    	CloseChatWindow();
    }
    #endregion
    
    #region Broadcast Messages
	/// <summary>
	/// Runs on the peer that raised the announcement. The `connected` flag travels with the RPC,
	/// and each receiver picks the joined or left wording from it.
	/// </summary>
	void OnPlayerConnectionAnnounce(ref string playerName, ref long uid, ref bool connected)
	{
		addGameChatMessage(playerName + " has joined the game!");

		// `RPCMode.Others` from the server reaches every client. `DisplayConnectionMessage` then
		// drops it on any peer that is not a connected client.
		NetworkManager.RPC(this.networkView,  "DisplayConnectionMessage", uLink.RPCMode.Others, 
			new object[] {playerName, connected});
	}
	#endregion Broadcast Messages
	
	#region Private Methods
	/// <summary>
	/// Both this and `ShowChatWindow` replace the list instead of clearing it, so any outside
	/// reference to the old list keeps the old entries.
	/// </summary>
	public void CloseChatWindow()
	{
		chatEntries = new ArrayList();
	}
	
	public void ShowChatWindow() 
	{
		chatEntries = new ArrayList();
    }
	#endregion Private Methods)
	
	#region Message Handlers
	void OnChatInputEntered(ref string textInput)
	{
		// Text typed on the server goes straight to all clients under the name "Server" with
		// `Team` false. It is not checked for slash commands and is not stored in the server's own
		// buffer.
		if (Network.isServerOrCellServer)
		{
			//on the server, broadcast chat message to all clients
			NetworkManager.RPC(this.networkView,  "ApplyGlobalChatText", uLink.RPCMode.Others, new object[] {"Server", textInput, false});
		}
		else
		{
			// Stays false unless a lobby listener answers the broadcast.
			bool isConnectedToLobby = false;
			Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref isConnectedToLobby);
			
			//pretty hackalicious.  so in the editor if we (+_+) are trying to play, this needs to happen
			if (!Application.isEditor || Network.status != uLink.NetworkStatus.Disconnected || isConnectedToLobby)
			{
				//if we're a client, check for slash commands before sending any input to the server
				if (!CheckClientSlashCommand(textInput) && Network.isClient && Network.status == uLink.NetworkStatus.Connected)
				{
					// The name is left empty because the server replaces it with the sender's
					// handle. `Team` is false because the server decides team or global routing
					// from the message prefix. Slash commands are evaluated before this send, so a
					// consumed command never reaches the server, and unconnected clients still run
					// them.
					NetworkManager.RPC(this.networkView,  "ApplyGlobalChatText", uLink.RPCMode.Server, new object[] {string.Empty, textInput, false});
				}
			}
		}
	}

	/// <summary>
	/// The server relays the detail text to clients. A peer that is neither server nor connected
	/// client logs it locally. A connected client logs nothing here and waits for the server's
	/// `RPCPlayerDestroyedDetails`, so the line appears only once.
	/// </summary>
	void OnPlayerDestroyedDetails(ref string msg)
	{
		if (Network.isServerOrCellServer)
		{
			NetworkManager.RPC(this.networkView,  "RPCPlayerDestroyedDetails", uLink.RPCMode.Others, new object[] {msg});
		}
		else if (!Network.isClient || Network.status != uLink.NetworkStatus.Connected)
		{
			LogChatLine(string.Empty, msg, MessageType.NOTIFICATION_PLAYER_DEATH);
		}
	}
	
	/// <summary>
	/// Only connected clients show killing-spree notices. Servers and offline peers ignore them.
	/// </summary>
	void OnKillingSpreeAnnounce(ref string Message)
	{
		if (Network.isClient && Network.status == uLink.NetworkStatus.Connected)
		{
			LogChatLine(string.Empty, Message, MessageType.NOTIFICATION_GENERAL);
		}
	}
    #endregion Message Handlers

	#region Helper Functions
	/// <summary>
	/// Publishes to every `LogChatEntryLine` listener without touching `chatEntries`, so lines sent
	/// this way are not counted against `m_MaxTextQueue`.
	/// </summary>
	private static void LogChatLine(ChatEntry newChatEntry)
	{
		Messenger<ChatEntry>.BroadcastToAllListeners(MsgKeys.LogChatEntryLine, ref newChatEntry);
	}

	/// <summary>
	/// Builds a notification entry with the given sender, text and type, then publishes it the same
	/// way as the other overload.
	/// </summary>
	private static void LogChatLine(string senderName, string messageText, MessageType messageType)
	{
		ChatEntry newChatEntry = new ChatEntry();
		newChatEntry.Name = senderName;
		newChatEntry.Text = messageText;
		newChatEntry.Type = messageType;
		Messenger<ChatEntry>.BroadcastToAllListeners(MsgKeys.LogChatEntryLine, ref newChatEntry);
	}

	/// <summary>
	/// Received from the server's `OnPlayerDestroyedDetails`. The guard ignores it on servers and
	/// disconnected peers.
	/// </summary>
	[RPC]
	void RPCPlayerDestroyedDetails(string msg)
	{
		if (!Network.isClient || Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}
		
		LogChatLine(string.Empty, msg, MessageType.NOTIFICATION_PLAYER_DEATH);
	}
	
	/// <summary>
	/// Receiving side of `OnPlayerConnectionAnnounce`. Only connected clients turn it into a
	/// general notification.
	/// </summary>
	[RPC]
	void DisplayConnectionMessage(string playerName, bool connected)
	{
		if (!Network.isClient || Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}
		
		string msg = string.Empty;
		if (connected)
		{
			msg = playerName + " has joined the game!";
		}
		else
		{
			msg = playerName + " has left the game.";
		}
		
		LogChatLine(string.Empty, msg, MessageType.NOTIFICATION_GENERAL);
	}
	#endregion Helper Functions	
	
	/// <summary>
	/// Runs on both ends. On the server, `info.sender` identifies the client, and the method logs,
	/// filters and relays the text. On a client, nothing is resolved, so the text is only stored
	/// and published by `AddChatText`. Example on the server: "/ALL hi" has no "/g" prefix, passes
	/// the lowercased "/all" test and becomes " hi" with its leading space kept, then goes to all
	/// clients. Plain "hi" goes only to the sender's team.
	/// </summary>
	[RPC] 
	public void ApplyGlobalChatText(string name, string msg, bool Team, uLink.NetworkMessageInfo info)
	{		
		bool doMetricsGet = false;
		int newTeam = -1;
		PlayerNode node = null;
		if (Network.isServerOrCellServer)
		{
			if (null == m_NetworkObject)
			{
				m_NetworkObject = (NetworkObject)this.gameObject.GetComponent(typeof(NetworkObject));
			}
			if (null != m_NetworkObject)
			{
				node = m_NetworkObject.GetPlayerNode(info.sender);
				// A node without a handle is treated like an unknown sender. The name stays as
				// sent (empty from clients) and nothing is relayed.
				if (node != null && node.Metrics.Handle != null)
				{
					name = node.Metrics.Handle;
		
					// While the mute time lies in the future (UTC), the text is logged with a
					// "*muted*" marker and dropped. It is neither stored nor relayed, and the
					// sender gets no echo.
					if (node.m_MutedUntil.HasValue && node.m_MutedUntil.Value > System.DateTime.UtcNow)
					{
						NetworkObject.LogChat(node.Metrics.EndAccountID, name, "*muted* " + msg);
						return;
					}
					else
					{
						// write regular chat to chat log
						NetworkObject.LogChat(node.Metrics.EndAccountID, name, msg);
					}
					
					
					//see if this is a /g /all message, otherwise assume it is a team request
					if (msg.StartsWith("/g") || msg.StartsWith("/G"))
					{
						// Removes just the two prefix characters. The "/g" test matches only those
						// two case variants, while "/all" below is tested in lowercase.
						msg = msg.Substring(2);
					}
					else if (msg.ToLower().StartsWith("/all"))
					{
						msg = msg.Substring(4);
					}
					else
					{
						// Text without a channel prefix defaults to team chat for the sender's
						// team.
						newTeam = node.Metrics.Team;
					}
					
					// Marks that a real sender was resolved. Only then may the server relay the
					// text.
					doMetricsGet = true;
				}
			}
		}
	
		// `AddChatText` runs first so that a server slash command is consumed and never relayed.
		// It returns true for consumed commands, and only false together with a resolved sender
		// leads to a relay.
		if (!AddChatText(msg, name, Team, node) && doMetricsGet)
		{
			if (newTeam != -1)
			{
				// Sends a targeted RPC with `Team` true to each connected human on the team, the
				// sender included, so the sender sees their own line. Bots and disconnected nodes
				// are skipped.
				foreach (PlayerNode currNode in m_NetworkObject.m_PlayerList)
				{
					if (!currNode.m_IsBot && !currNode.IsDisconnected() && currNode.Metrics.Team == newTeam)
					{
						NetworkManager.RPC(this.networkView, "ApplyGlobalChatText", currNode.m_NetworkPlayer,
						                   new object[] {name, msg, true});
					}
				}
			}
			else
			{
				// Global chat goes to every client, the sender included. `Others` excludes the
				// server itself.
				NetworkManager.RPC(this.networkView,  "ApplyGlobalChatText", uLink.RPCMode.Others, new object[] {name, msg, false});
			}
		}
	}
	
	/// <summary>
	/// Returns true only when the server consumed the text as a slash command. On the server,
	/// non-command text is stored but not published. On a client, text is always stored and
	/// published through `LogChatEntryLine`, and server commands are never checked there.
	/// </summary>
	private bool AddChatText(string Str, string Name, bool Team, PlayerNode Sender)
	{
		ChatEntry newEntry = new ChatEntry();
		newEntry.Name = Name;
		newEntry.Text = Str;
		if (Sender != null)
		{
			// The account id is attached only when the server resolved the sender.
			newEntry.EndID = Sender.Metrics.EndAccountID;
		}
		if (Team)
		{
			newEntry.Type = MessageType.CHAT_TEAM;
		}
		
		// Starts as true so that a command consumed on the server is reported as such.
		bool isSlashCommand = true;
		if (Network.isServerOrCellServer)
		{
			if (!CheckServerSlashCommand(Str, Sender))
			{
				chatEntries.Add(newEntry);
				isSlashCommand = false;
			}
		}
		else
		{
			isSlashCommand = false;
			
			chatEntries.Add(newEntry);
			LogChatLine(newEntry);
		}
		
		// Trims one entry per add. With `m_MaxTextQueue` 25, the 26th add makes the count 26,
		// which is above 25, so index 0 is removed and the count returns to 25.
		if (chatEntries.Count > m_MaxTextQueue)
		{
			chatEntries.RemoveAt(0);
		}
		
		return isSlashCommand;
	}

	/// <summary>
	/// Messenger bridge for `CheckClientSlashCommand`, used by components that need the answer
	/// without calling this class directly.
	/// </summary>
	public void OnCheckClientSlashCommand(ref string textInput, ref bool result)
	{
		result = CheckClientSlashCommand(textInput);
	}
	
	/// <summary>
	/// Returns true when the text was consumed as a command, which stops `OnChatInputEntered` from
	/// sending it to the server. User info, player ship and node come from Messenger queries, and
	/// any of them stays null if no listener answers. Concede and vote commands are open to
	/// everyone; the rest need a developer account or the editor.
	/// </summary>
	public bool CheckClientSlashCommand(string textInput)
	{
		UserRecord userInfo = null;
		Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userInfo);

		GameObject playerShip = null;
		Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref playerShip);
		PlayerNode node = null;
		if (null != playerShip)
		{
			Messenger<PlayerNode>.Broadcast(playerShip, "GetPlayerNode", ref node, true);
		}

		string[] tokens = null;
		// The first space-separated token, lowercased, is the command. "/VoteYes now" therefore
		// matches "/voteyes", and later tokens are arguments.
		tokens = textInput.Split(' ');
		string commandStr = tokens.Length > 0 ? tokens[0].ToLower() : textInput.ToLower();
		
		switch (commandStr)
		{
			case "/concede":
			case "/surrender":
			case "/giveup":
			{
				// All three spellings start the same concede flow.
				Messenger.BroadcastToAllListeners("InitiateConcede");
				return true;
			} break;
			
			case "/voteyes":
			{
				// Votes for conceding; "/voteno" below sends false on the same key.
				bool voteCast = true;
				Messenger<bool>.BroadcastToAllListeners("SendConcedeVote", ref voteCast);
				return true;
			} break;

			case "/voteno":
			{
				bool voteCast = false;
				Messenger<bool>.BroadcastToAllListeners("SendConcedeVote", ref voteCast);
				return true;
			} break;
		}

		// for all other commands, must be a dev or running in the editor
		if (!Application.isEditor && (null == userInfo || !userInfo.IsDeveloper))
		{
			// The text falls through as ordinary chat. The server then runs
			// `CheckServerSlashCommand` with its own developer check.
			return false;
		}

		// dev only commands
		switch (commandStr)
		{
			case "/objects":
			    DebugObjects();
			    return true;

			case "/spamlog":
				// The optional second token is the delay in seconds between spam lines. A
				// non-numeric argument makes `float.Parse` throw out of this method.
				if (tokens.Length > 1)
				{
					FillLogWithSpam(userInfo, float.Parse(tokens[1]));
				}
				else
				{
					FillLogWithSpam(userInfo, 0f);
				}
				return true;
				
			case "/spamlogslow":
				// Fixed-delay variants: 0.1, 0.5 and 1 second between lines.
				FillLogWithSpam(userInfo, 0.1f);
				return true;
				
			case "/spamlogslower":
				FillLogWithSpam(userInfo, 0.5f);
				return true;
				
			case "/spamlogslowest":
				FillLogWithSpam(userInfo, 1f);
				return true;
				
			case "/debug":
			{
				bool active = true;
				Messenger<bool>.BroadcastToAllListeners(MsgKeys.ShowDebugOptions, ref active);
				return true;
			} break;
			
			case "/center":
				if (null != playerShip)
				{
					// Moves the local ship to the world origin.
					playerShip.gameObject.transform.position = Vector3.zero;
				}
				return true;
			
			case "/cinvuln":
			case "/clientinvuln":
				if (null != playerShip)
				{
					// Reads the current health invulnerability from the ship, flips it and writes
					// it back, so repeating the command toggles it.
					bool isInvuln = false;
					EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
					Messenger<EnergyPool.Type, bool>.Broadcast(playerShip, MsgKeys.GetInvulnerable, ref energyType, ref isInvuln, true);
					isInvuln = !isInvuln;
					Messenger<EnergyPool.Type, bool>.Broadcast(playerShip, MsgKeys.SetInvulnerable, ref energyType, ref isInvuln, true);					
				}
				return true;
				
			case "/cdeposit":
			case "/clientdeposit":
				if (null != playerShip && tokens.Length > 1)
				{
					// Requires an amount argument; without one, nothing is deposited.
					int amt = int.Parse(tokens[1]);
					Messenger<int>.Broadcast(playerShip, MsgKeys.AlterDepositedScrap, ref amt, true);
				}
				return true;
				
			case "/ccargo":
			case "/clientcargo":
				if (null != playerShip)
				{
					// Defaults to 10000 when no amount is given.
					int amt = (tokens.Length > 1 ? int.Parse(tokens[1]) : 10000);
					Messenger<int>.Broadcast(playerShip, MsgKeys.AlterATOMs, ref amt, true);
				}
				return true;

			case "/clevelallall":
			case "/clientlevelallall":
				// Players with a live ship get 15 `GainLevel` broadcasts. Those without one get
				// 100000000 through `GiveXpToInactivePlayer` instead.
				ArrayList allPlayers = new ArrayList();
				Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref allPlayers);
				foreach (PlayerNode currPlayer in allPlayers)
				{
					if (null != currPlayer.m_SpawnedObject && null != currPlayer.m_SpawnedObject.m_ShipInstance)
					{
						for (int i = 0; i < 15; i++)
						{
							Messenger.Broadcast(currPlayer.m_SpawnedObject.m_ShipInstance.gameObject, "GainLevel", true);					
						}
					}
					else
					{
						NetworkObject.GiveXpToInactivePlayer(currPlayer, 100000000);
					}
				}
				return true;

			case "/clevelall":
			case "/clientlevelall":
				if (null != playerShip)
				{
					for (int i = 0; i < 15; i++)
					{
						Messenger.Broadcast(playerShip, "GainLevel", true);					
					}
				}
				return true;
				
			case "/clevel":
			case "/clientlevel":
				if (null != playerShip)
				{
					Messenger.Broadcast(playerShip, "GainLevel", true);
				}
				return true;
				
			case "/csuicide":
			case "/clientsuicide":
				if (null != playerShip)
				{
					DoPlayerSuicide(playerShip);
				}
				return true;
				
			case "/ckt":
			case "/clientkt":
				if (null != node)
				{
					DoTeammateSuicide(node);
				}
				return true;
				
			case "/csuicidelevel":
			case "/clientsuicidelevel":
				if (null != playerShip && null != node)
				{
					DoPlayerSuicide(playerShip);
					// Kills the ship, then after 1 second passes 2000 to `GiveXpToInactivePlayer`
					// for the same node, from a coroutine on this component.
					StartCoroutine(GiveDelayedAtom(node, 1.0f, 2000));
				}
				return true;
				
			case "/ctowers":
			case "/clienttowers":
				DestroyAllTowers();
				return true;
				
			case "/cdrones":
			case "/clientdrones":
				DestroyAllDrones();
				return true;

			case "/cshields":
			case "/clientshields":
				DestroyAllShields();
				return true;
				
			case "/cai":
			case "/clientai":
			case "/cbots":
			case "/clientbots":
				DestroyAllBots();
				return true;
				
			case "/cwinmatch":
			case "/clientwinmatch":
				if (node != null)
				{
					// Win and lose variants share `EndMatch`. The "delay" variants wait 5 seconds
					// first.
					EndMatch(node, true, userInfo);
				}
				return true;
				
			case "/cdelaywinmatch":
			case "/clientdelaywinmatch":
				if (node != null)
				{
					StartCoroutine(DelayEndMatch(node, true, userInfo, 5.0f));
				}
				return true;
				
			case "/closematch":
			case "/clientlosematch":
				if (node != null)
				{
					EndMatch(node, false, userInfo);
				}
				return true;
				
			case "/cdelaylosematch":
			case "/clientdelaylosematch":
				if (node != null)
				{
					StartCoroutine(DelayEndMatch(node, false, userInfo, 5.0f));
				}
				return true;
				
			case "/ccd":
			case "/ccooldown":
			case "/ccooldowns":
			case "/clientcooldown":
			case "/clientcooldowns":
				if (null != playerShip)
				{
					ResetCooldowns(playerShip);
				}
				return true;
				
			case "/chealth":
			case "/clienthealth":
			case "/chp":
			case "/clienthp":
				if (null != playerShip)
				{
					ResetEnergyPool(playerShip, EnergyPool.Type.HEALTH);
				}
				return true;
				
			case "/cmana":
			case "/clientmana":
				if (null != playerShip)
				{
					ResetEnergyPool(playerShip, EnergyPool.Type.MANA);
				}
				return true;
				
			case "/cchaos":
			case "/clientchaos":
				if (node != null)
				{
				    ToggleChaosTitan(node, true);
				}
				return true;
				
			case "/cchaosenemy":
			case "/clientchaosenemy":
				if (node != null)
				{
				    ToggleChaosTitan(node, false);
				}
				return true;
				
			case "/cnether":
			case "/cclientnether":
				if (node != null)
				{
					SpawnNetherTitan(node, true);
				}
				return true;
			
			case "/cnetherenemy":
			case "/clientnetherenemy":
				if (node != null)
				{
					SpawnNetherTitan(node, false);
				}
				return true;

			case "/ctogglerotation" :
			case "/clienttogglerotation" :
				{
					// Reads the rotation flag, flips it and sets it back. The portrait argument is
					// always false.
					bool isRotated = false;
					bool isPortrait = false;
					Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsCameraRotated, ref isRotated);
					isRotated = !isRotated;
					Messenger<bool,bool>.BroadcastToAllListeners(MsgKeys.SetCameraIsRotated, ref isRotated, ref isPortrait);
				}
				return true;

			case "/alert":
				{
					// Creates a test GameObject carrying an `Alert`, fills its `victim` field with
					// the player ship through the ref query, then broadcasts it. The object is not
					// destroyed here.
					GameObject g = new GameObject("testAlert");
					Alert a = g.AddComponent<Alert>();
					a.displayTextFriendly = "This is a test of the alert broadcast system!";
					Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref a.victim);
					Messenger<Alert>.BroadcastToAllListeners(MsgKeys.Alert, ref a);
				}
				return true;
			
			case "/minimap":
				{
					ToggleMinimap();
				}
				return true;
				
			case "/fow":
				{
					ToggleFogOfWar();
				}
				return true;
				
			case "/mobile":
				{
					ToggleMobileControls();
				}
				return true;
				
			case "/cforge":
			case "/clientforge":
				{
					// -1 is passed when no element id is given.
					int elemID = (tokens.Length > 1 ? int.Parse(tokens[1]) : -1);
					DropForgeElement(elemID);
				}
				return true;
				
			case "/hud" :
				{
					Messenger.BroadcastToAllListeners("ToggleUIRender");
				}
				return true;

			case "/stagewin" :
				{
					EndAdventureStage();
				}
				return true;
		}

		// Unknown commands return false, so the text is sent to the server as chat.
		return false;
	}
	
	/// <summary>
	/// Only text starting with '/' from a resolved sender is considered. Outside the editor,
	/// missing user info or a non-developer returns false, and `ApplyGlobalChatText` then relays
	/// the text as ordinary chat. Every developer command is logged before dispatch, unknown ones
	/// included.
	/// </summary>
	private bool CheckServerSlashCommand(string Str, PlayerNode Sender)
	{
		if (null != Str && Str.Length > 0 && Str[0] == '/' && Sender != null)
		{
			// download player's userinfo to see if they can enter GM commands
			UserRecord userInfo = null;
			Messenger<long, UserRecord>.BroadcastToAllListeners("EndAPI:GetSpecificUserInfo", ref Sender.Metrics.EndAccountID, ref userInfo);
			if (!Application.isEditor && userInfo == null)
			{
				Debug.Log("Could not fetch user info for Slash Command: " + Sender.Metrics.EndAccountID);
				return false;
			}

			string[] tokens = null;
			tokens = Str.Split(' ');
			// `Split` always yields at least one token, so this block runs whenever the checks
			// above pass.
			if (tokens.Length > 0)
			{
				if (!Application.isEditor && !userInfo.IsDeveloper)
				{
					return false;
				}
				
				// log GM commands
				Utilities.LogDate("GM Command (" + Str + "):" + Sender.Metrics.EndAccountID);
				
				switch(tokens[0].ToLower())
				{
				case "/invuln":
					if (Sender.m_SpawnedObject != null && null != Sender.m_SpawnedObject.m_ShipInstance)
					{
						GameObject SenderObj = Sender.m_SpawnedObject.m_ShipInstance.gameObject;
						
						// Invulnerability is switched on unless the second token is "off"; unlike
						// the client toggle, it is set rather than flipped.
						bool invuln = (tokens.Length > 1 && tokens[1].ToLower() == "off") ? false : true;
						EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
				    	Messenger<EnergyPool.Type, bool>.Broadcast(SenderObj, MsgKeys.SetInvulnerable, ref energyType, ref invuln, true);
					}
					return true;

				case "/suicide":
					if (Sender.m_SpawnedObject != null && null != Sender.m_SpawnedObject.m_ShipInstance)
					{
						DoPlayerSuicide(Sender.m_SpawnedObject.m_ShipInstance.gameObject);
					}
					return true;

				case "/suicidelevel":
					if (Sender.m_SpawnedObject != null && null != Sender.m_SpawnedObject.m_ShipInstance)
					{
						DoPlayerSuicide(Sender.m_SpawnedObject.m_ShipInstance.gameObject);
						StartCoroutine(GiveDelayedAtom(Sender, 1.0f, 2000));
					}
					return true;

				case "/kt":
					// Acts on the sender's team, whether or not the sender has a ship.
					DoTeammateSuicide(Sender);
					return true;

				case "/deposit":
					if (Sender.m_SpawnedObject != null && null != Sender.m_SpawnedObject.m_ShipInstance
						&& tokens.Length > 1)
					{
						int amt = int.Parse(tokens[1]);
						Messenger<int>.Broadcast(Sender.m_SpawnedObject.m_ShipInstance.gameObject, MsgKeys.AlterDepositedScrap, ref amt, true);
					}
					return true;
					
				case "/cargo":
					if (Sender.m_SpawnedObject != null && null != Sender.m_SpawnedObject.m_ShipInstance)
					{
						int amt = (tokens.Length > 1 ? int.Parse(tokens[1]) : 10000);
						Messenger<int>.Broadcast(Sender.m_SpawnedObject.m_ShipInstance.gameObject, MsgKeys.AlterATOMs, ref amt, true);
					}
					return true;

				case "/level":
					if (Sender.m_SpawnedObject != null && null != Sender.m_SpawnedObject.m_ShipInstance)
					{
						Messenger.Broadcast(Sender.m_SpawnedObject.m_ShipInstance.gameObject, "GainLevel", true);
					}
					return true;
				
				case "/levelall":
					if (Sender.m_SpawnedObject != null && null != Sender.m_SpawnedObject.m_ShipInstance)
					{
						// Fifteen separate `GainLevel` broadcasts, one level each.
						for (int i = 0; i < 15; i++)
						{
							Messenger.Broadcast(Sender.m_SpawnedObject.m_ShipInstance.gameObject, "GainLevel", true);					
						}
					}
					return true;
					
				case "/levelallall":
					ArrayList allPlayers = new ArrayList();
					Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref allPlayers);
					foreach (PlayerNode currPlayer in allPlayers)
					{
						if (null != currPlayer.m_SpawnedObject && null != currPlayer.m_SpawnedObject.m_ShipInstance)
						{
							for (int i = 0; i < 15; i++)
							{
								Messenger.Broadcast(currPlayer.m_SpawnedObject.m_ShipInstance.gameObject, "GainLevel", true);					
							}
						}
						else
						{
							NetworkObject.GiveXpToInactivePlayer(currPlayer, 100000000);
						}
					}
					return true;

				case "/towers":
					DestroyAllTowers();
					return true;
					
				case "/drones":
					DestroyAllDrones();
					return true;

				case "/shields":
					DestroyAllShields();
					return true;
					
				case "/bots":
				case "/ai":
					DestroyAllBots();
					return true;
					
				case "/winmatch":
					EndMatch(Sender, true, userInfo);
					return true;
					
				case "/delaywinmatch":
					StartCoroutine(DelayEndMatch(Sender, true, userInfo, 5.0f));
					return true;

				case "/losematch":
					EndMatch(Sender, false, userInfo);
					return true;

				case "/delaylosematch":
					StartCoroutine(DelayEndMatch(Sender, false, userInfo, 5.0f));
					return true;

				case "/cd":
				case "/cooldown":
				case "/cooldowns":
					if (Sender.m_SpawnedObject != null && null != Sender.m_SpawnedObject.m_ShipInstance)
					{
						ResetCooldowns(Sender.m_SpawnedObject.m_ShipInstance.gameObject);
					}
					return true;
					
				case "/health":
				case "/hp":
					if (Sender.m_SpawnedObject != null && null != Sender.m_SpawnedObject.m_ShipInstance)
					{
						ResetEnergyPool(Sender.m_SpawnedObject.m_ShipInstance.gameObject, EnergyPool.Type.HEALTH);
					}
					return true;
					
				case "/mana":
					if (Sender.m_SpawnedObject != null && null != Sender.m_SpawnedObject.m_ShipInstance)
					{
						ResetEnergyPool(Sender.m_SpawnedObject.m_ShipInstance.gameObject, EnergyPool.Type.MANA);
					}
					return true;
					
				case "/chaos":
				    ToggleChaosTitan(Sender, true);
					return true;

				case "/chaosenemy":
				    ToggleChaosTitan(Sender, false);
					return true;

				case "/nether":
					SpawnNetherTitan(Sender, true);
					return true;

				case "/netherenemy":
					SpawnNetherTitan(Sender, false);
					return true;
					
				case "/who":
					// The listing, frame rate and address are produced and sent by `NetworkObject`
					// itself.
					GetComponent<NetworkObject>().SendPlayerListingOverChat();
					return true;

				case "/fps":
					GetComponent<NetworkObject>().SendFPSOverChat();
					return true;

				case "/serverip":
					GetComponent<NetworkObject>().SendIPAddressOverChat();
					return true;
					
				case "/matchend" :
					Utilities.LogDate("Client used /matchend (" + userInfo.Handle + ") so game is over!");
					// Asks the match listener to end the game for everyone. Unlike `/winmatch`, no
					// team is picked here.
					Messenger.BroadcastToAllListeners("RequestEndMatch");
					Debug.Log("end match request");
					return true;
					
				case "/serverobjects":
					DebugObjects();
					return true;
					
				case "/forge":
					int elemID = (tokens.Length > 1 ? int.Parse(tokens[1]) : -1);
					DropForgeElement(elemID);
					return true;
				}
			}
		}

		// Also reached for empty text, text without a leading '/', or an unresolved sender.
		return false;
	}

	/// <summary>
	/// Applies a -100000 health change with the ship as its own instigator and team -1, shown as
	/// "Suicide". The receiving energy pool decides the outcome.
	/// </summary>
	private static void DoPlayerSuicide(GameObject SenderObj)
    {
    	EnergyPool.AlterEnergyParams p = new EnergyPool.AlterEnergyParams();
		p.EnergyType = EnergyPool.Type.HEALTH;
       	p.EnergyDelta = -100000;
        p.Instigator = SenderObj;
        p.DamageDisplay = "Suicide";
        p.ProjectileRef = null;
        p.Team = -1;
        p.IsAOE = false;
       	p.Destroyed = false;
       	Messenger<EnergyPool.AlterEnergyParams>.Broadcast(SenderObj, "AlterEnergy", ref p, true);
    }
    
    /// <summary>
    /// Kills only the first bot found on the player's team that has a live ship, then stops. Human
    /// teammates are never chosen.
    /// </summary>
    private static void DoTeammateSuicide(PlayerNode node)
    {
		ArrayList players = new ArrayList();
		Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref players);
		foreach (PlayerNode p in players)
		{
			if (p != node && p.Metrics.Team == node.Metrics.Team &&
				p.m_SpawnedObject != null && null != p.m_SpawnedObject.m_ShipInstance &&
				p.m_IsBot)
			{
				DoPlayerSuicide(p.m_SpawnedObject.m_ShipInstance.gameObject);
				break;
			}
		}
    }

	private static void DestroyAllTowers()
	{
		DestroyAllObjsOfType(KillTag.KillTagType.DotaTower);
    }

	/// <summary>
	/// Removes creeps other than the ChaosTitan subtype, then the spawners that produce them, so
	/// they do not come back.
	/// </summary>
	private static void DestroyAllDrones()
	{
		DestroyAllObjsOfType(KillTag.KillTagType.DotaCreep, KillTag.KillTagSubType.ChaosTitan);
		DestroyAllSpawnersOfType(KillTag.KillTagType.DotaCreep, KillTag.KillTagSubType.ChaosTitan);
    }
    
    /// <summary>
    /// -1 means every team; any other value limits destruction to shields whose `m_TeamID` matches.
    /// </summary>
    private static void DestroyAllShields(int SpecificTeam = -1)
    {
    	CapitalShieldsPool[] shields = FindObjectsOfType(typeof(CapitalShieldsPool)) as CapitalShieldsPool[];
    	for (int i = 0; i < shields.Length; ++i)
    	{
    		if (SpecificTeam == -1 || SpecificTeam == shields[i].m_TeamID)
    		{
    			shields[i].DestroyShields();
    		}
    	}
    }

	/// <summary>
	/// For each bot with a ship, the server first tells clients to drop it from energy tracking,
	/// then clears the node's link and destroys the ship. Every bot node's respawn time is reset to
	/// 0. Afterwards each `AIPlayerSpawner` is told to stop spawning (false, with an empty string),
	/// so destroyed bots are not replaced.
	/// </summary>
	private static void DestroyAllBots()
	{
		ArrayList players = new ArrayList();
		Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref players);
		if (null != players)
		{
			foreach (PlayerNode node in players)
			{
				if (!node.m_IsBot)
					continue;
				
				if (node.m_SpawnedObject != null && null != node.m_SpawnedObject.m_ShipInstance)
				{
					GameObject playerShip = node.m_SpawnedObject.m_ShipInstance.gameObject;
					if (Network.isServerOrCellServer)
					{
						NetworkManager.RPC(playerShip.GetComponent<uLink.NetworkView>(), "RPCPlayerRemoveFromEnergy", 
							uLink.RPCMode.Others);
					}
					// The node is unlinked before the destroy so it no longer refers to the ship
					// being removed.
					node.m_SpawnedObject = null;
					
					DestroyObjectProperly(playerShip);
				}
				
				node.m_ReadyForRespawnTime = 0.0f;
			}
		}
		
		AIPlayerSpawner[] spawners = FindObjectsOfType(typeof(AIPlayerSpawner)) as AIPlayerSpawner[];
		foreach (AIPlayerSpawner currSpawner in spawners)
		{
			bool allowSpawning = false;
			string passwd = string.Empty;
			Messenger<bool, string>.Broadcast(currSpawner.gameObject, "SetAISpawningEnabled", 
				ref allowSpawning, ref passwd, true);
		}
	}

	/// <summary>
	/// With `except` left as `Unset`, every object of the type is destroyed; otherwise objects of
	/// that subtype are spared.
	/// </summary>
	private static void DestroyAllObjsOfType(KillTag.KillTagType type, 
		KillTag.KillTagSubType except = KillTag.KillTagSubType.Unset)
	{
    	KillTag[] tags = FindObjectsOfType(typeof(KillTag)) as KillTag[];
    	for (int i = 0; i < tags.Length; i++)
    	{
    		KillTag tag = tags[i] as KillTag;
    		if (tag.m_KillTagType == type)
    		{
    			if (KillTag.KillTagSubType.Unset == except || tag.m_KillTagSubType != except)
    			{
    				DestroyObjectProperly(tag.gameObject);
    			}
    		}
    	}
    }

	private static void DestroyObjectProperly(GameObject obj)
	{
		// On the server, networked objects go through `Network.Destroy` so the removal reaches
		// clients. Everything else is destroyed locally only.
		if (Network.isServerOrCellServer && null != obj.GetComponent<uLink.NetworkView>())
		{
			Network.Destroy(obj);
		}
		else
		{
			UnityEngine.Object.DestroyObject(obj);
		}
	}
	
	/// <summary>
	/// A spawner is destroyed once as soon as one of its prefabs matches. The `break` stops its
	/// remaining prefabs from destroying it again.
	/// </summary>
	private static void DestroyAllSpawnersOfType(KillTag.KillTagType type, 
		KillTag.KillTagSubType except = KillTag.KillTagSubType.Unset)
	{
    	Spawner[] spawners = FindObjectsOfType(typeof(Spawner)) as Spawner[];
    	for (int i = 0; i < spawners.Length; i++)
    	{
    		Spawner spawner = spawners[i] as Spawner;
    		foreach (Spawnable p in spawner.m_SpawnablePrefabs)
    		{
    			KillTag tag = p.gameObject.GetComponent<KillTag>();
    			if (null != tag && tag.m_KillTagType == type)
    			{
    				if (KillTag.KillTagSubType.Unset == except || except != tag.m_KillTagSubType)
    				{
	    				DestroyObjectProperly(spawner.gameObject);
	    				break;
    				}
    			}
    		}
    	}
    }
	
	private IEnumerator DelayEndMatch(PlayerNode Player, bool Win, UserRecord userInfo, float delay)
	{
		yield return new WaitForSeconds(delay);
		EndMatch(Player, Win, userInfo);
	}
	
	private void EndMatch(PlayerNode Player, bool Win, UserRecord userInfo)
	{
		// Runs as a coroutine whose first step waits one frame before acting.
		StartCoroutine(EndMatchCoroutine(Player, Win, userInfo));
	}

	private IEnumerator EndMatchCoroutine(PlayerNode Player, bool Win, UserRecord userInfo)
	{
		yield return null;
		
		int winningTeam = -1;
		int losingTeam = -1;
		int playerTeam = Player.Metrics.Team;
		if (!Win)
		{
			// Assumes teams 0 and 1: the opposing team is 1 for team 0 and 0 otherwise. Example: a
			// team-1 player winning makes team 1 the winner and team 0 the loser.
			winningTeam = (playerTeam == 0 ? 1 : 0);
			losingTeam = playerTeam;
		}
		else
		{
			winningTeam = playerTeam;
			losingTeam = (playerTeam == 0 ? 1 : 0);
		}
		
		if (userInfo != null)
			Utilities.LogDate("Client used /winmatch (" + userInfo.Handle + ") so game is over!");
			
		// destroy shields for the losing team first
		DestroyAllShields(losingTeam);
		
		// After the losing team's shields are removed, every `KillGameOver` that grants victory to
		// the winning team has its health invulnerability cleared and takes a -99999 hit. The
		// player's ship is credited if it exists, otherwise the object itself.
		KillGameOver[] kgos = FindObjectsOfType(typeof(KillGameOver)) as KillGameOver[];
		foreach (KillGameOver kgo in kgos)
		{
			if (kgo.m_WinningTeam == winningTeam)
			{
				bool Invulnerable = false;
				EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
				
				//kill the generator first.
				EnergyPool.AlterEnergyParams generatorDeath = new EnergyPool.AlterEnergyParams();
				generatorDeath.EnergyType = energyType;
				generatorDeath.EnergyDelta = -99999;
				generatorDeath.Instigator = (Player.m_SpawnedObject != null && null != Player.m_SpawnedObject.m_ShipInstance) ? Player.m_SpawnedObject.m_ShipInstance.gameObject : kgo.gameObject;
				generatorDeath.DamageDisplay = "Admin Command";
				generatorDeath.ProjectileRef = null;
				generatorDeath.Team = playerTeam;
				generatorDeath.IsAOE = false;
				generatorDeath.Destroyed = false;
				// Invulnerability is cleared before the damage broadcast; in the other order the
				// hit could be ignored.
				Messenger<EnergyPool.Type, bool>.Broadcast(kgo.gameObject, MsgKeys.SetInvulnerable, ref energyType, ref Invulnerable, true);
				Messenger<EnergyPool.AlterEnergyParams>.Broadcast(kgo.gameObject, "AlterEnergy", ref generatorDeath, true);
			}
		}
	}

	private void ResetCooldowns(GameObject playerShip)
	{
		// Asks the ship to reset cooldowns even below their normal minimum.
		bool IgnoreMinimum = true;
		Messenger<bool>.Broadcast(playerShip, "ResetCooldowns", ref IgnoreMinimum, true);
	}

	/// <summary>
	/// Heals to full by adding max minus current. Example: current 30, max 100 gives a delta of 70.
	/// If neither query is answered, both stay 0 and the delta is 0.
	/// </summary>
	private void ResetEnergyPool(GameObject obj, EnergyPool.Type type)
    {
        float Current = 0.0f;
        float Max = 0.0f;
    	Messenger<EnergyPool.Type, float>.Broadcast(obj, "GetCurrentEnergy", ref type, ref Current, true);
    	Messenger<EnergyPool.Type, float>.Broadcast(obj, "GetMaxEnergy", ref type, ref Max, true);

        EnergyPool.AlterEnergyParams p = new EnergyPool.AlterEnergyParams();
		p.EnergyType = type;
       	p.EnergyDelta = Max - Current;
        p.Instigator = obj;
        p.DamageDisplay = "Admin Heal";
        p.ProjectileRef = null;
        p.Team = -1;
        p.IsAOE = false;
       	p.Destroyed = false;
       	Messenger<EnergyPool.AlterEnergyParams>.Broadcast(obj, "AlterEnergy", ref p, true);
	}
	
	/// <summary>
	/// Works as a toggle. If any spawnable whose name contains both "chaos" and "titan" exists, the
	/// first match is destroyed and nothing else happens. Otherwise the first player on the target
	/// team is credited with a 100000 scrap deposit.
	/// </summary>
	private void ToggleChaosTitan(PlayerNode Player, bool Ally)
	{
	    Spawnable[] spawnables = FindObjectsOfType(typeof(Spawnable)) as Spawnable[];
	    foreach (Spawnable p in spawnables)
	    {
	    	string pName = p.name.ToLower();
	    	if (pName.Contains("chaos") && pName.Contains("titan"))
	    	{
	    		DestroyObjectProperly(p.gameObject);
	    		return;
	    	}
	    }

		int teamNum = Ally ? Player.Metrics.Team : (Player.Metrics.Team == 0 ? 1 : 0);
		ArrayList players = new ArrayList();
		Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref players);
		foreach (PlayerNode p in players)
		{
			if (p.Metrics.Team == teamNum)
			{
				PlayerNode chaosNode = p;
				int amt = 100000;
				Messenger<int, PlayerNode>.BroadcastToAllListeners("PlayerDepositedScrap", ref amt, ref chaosNode);
				return;
			}
		}
	}
	
	private void SpawnNetherTitan(PlayerNode Player, bool Ally)
	{
		// Same team choice as `ToggleChaosTitan`: the player's own team for an ally, otherwise the
		// other team.
		int teamNum = Ally ? Player.Metrics.Team : (Player.Metrics.Team == 0 ? 1 : 0);
		Messenger<int>.BroadcastToAllListeners("ForceSpawnNetherDemon", ref teamNum);
	}

	private IEnumerator GiveDelayedAtom(PlayerNode node, float DelayTime, int Amount)
	{
		yield return new WaitForSeconds(DelayTime);
		
        NetworkObject.GiveXpToInactivePlayer(node, Amount);
	}	
	
	public void addGameChatMessage(string str)
	{
		if (Network.connections.Length > 0)
		{
			//we no longer log server messages to chat window
		}
	}
	
	
	/// <summary>
	/// Prints every `NetworkView`'s observed object name, view id and x,y position, plus its
	/// local-client flag when `NetworkHints` is present. Each line goes to the debug log and to
	/// chat as a system notification.
	/// </summary>
	public static void DebugObjects()
	{
		UnityEngine.Object [] nvobjs = FindObjectsOfType(typeof(uLink.NetworkView));
		for (int i = 0; i < nvobjs.Length; i++)
		{
			uLink.NetworkView nv = nvobjs[i] as uLink.NetworkView;
			string str = nv.observed.gameObject.name + ":" + nv.viewID + ":" + nv.observed.transform.position.x + "," + 
				nv.observed.transform.position.y;
			NetworkHints hints = nv.observed.GetComponent<NetworkHints>();
			if (null != hints)
			{
				str += ":" + hints.GetIsLocalClient();
			}
			Debug.Log(i + ":" + str);
			LogChatLine(string.Empty, str, MessageType.NOTIFICATION_SYSTEM);
		}
	}
	
	public void FillLogWithSpam(UserRecord userRecord, float delayBetweenMessages)
	{
		StartCoroutine(FillLogWithSpamDelay(userRecord, delayBetweenMessages));
	}
	
	/// <summary>
	/// Publishes 50 global-chat entries attributed to `userRecord`, local only and never sent over
	/// the network. With a delay of 0, all of them are published in a single frame.
	/// </summary>
	public IEnumerator FillLogWithSpamDelay(UserRecord userRecord, float delayBetweenMessages)
	{
		string[] spamStrings = new string[]
		{
			"ajlk adj",
			"y",
			"abcde fghi jklmnop qrs tuvwxyz.  Q",
			"ABC DE FGG HIJKLMNOPQRS",
			"TUVXYZ. ",
			"1234 5678910",
			"!@#$^%*&%( )(*&&^%$#@!",
			"<>..?/''\";:][}{\\|+_",
			"`~",
			"TastyCakes!  For all your tasty caking needs.  It is best tasting cake.  No cake Better than TastyCake!",
			"who?"
		};
		
		for (int i = 0; i < 50; ++i)
		{
			ChatEntry newEntry = new ChatEntry();
			newEntry.Developer = userRecord.IsDeveloper;
			newEntry.Admin = userRecord.IsAdmin;
			newEntry.Name = userRecord.Handle;
        	// `Random.Range` with int arguments excludes the upper bound, so the index always
        	// falls inside the array.
        	newEntry.Text = spamStrings[UnityEngine.Random.Range(0, spamStrings.Length)];
        	newEntry.Type = MessageType.CHAT_GLOBAL;
			
			LogChatLine(newEntry);
			if (delayBetweenMessages > 0f)
			{
				yield return new WaitForSeconds(delayBetweenMessages);
			}
		}
	}

	public static void ToggleMinimap()
	{
		int layerIndex = LayerMask.NameToLayer("Minimap Icons") ;
		// Builds a one-bit mask from the layer index; layer 8, for example, gives mask 256.
		int layerMask = 1 << layerIndex;
	
		Camera[] cameraArray = FindObjectsOfType( typeof(Camera) ) as Camera[];
	
		for ( int i = 0; i < cameraArray.Length; ++i )
		{
			Camera cur = cameraArray[i];
			// Toggles every camera whose culling mask includes the layer, so a second call
			// restores the previous state.
			if ( (cur.cullingMask & layerMask) > 0 )
			{
				cur.enabled = !cur.enabled;
			}
		}
	}

	public static void ToggleFogOfWar()
	{
		// Fog of war is tied to the "Water" layer. Cameras that render it and particle emitters
		// placed on it are both toggled.
		int layerIndex = LayerMask.NameToLayer("Water") ;
		int layerMask = 1 << layerIndex;
		
	    Camera[] cameraArray = FindObjectsOfType( typeof(Camera) ) as Camera[];
	
	    for ( int i = 0; i < cameraArray.Length; ++i )
	    {
	        Camera cur = cameraArray[i];
	        if ( (cur.cullingMask & layerMask) > 0 )
	        {
	            cur.enabled = !cur.enabled;
	        }
	    }
	
	    ParticleEmitter[] emitterArray = FindObjectsOfType( typeof(ParticleEmitter) ) as ParticleEmitter[];
	    for ( int i = 0; i < emitterArray.Length; ++i )
	    {
	        ParticleEmitter cur = emitterArray[i];
	        if (cur.gameObject.layer == layerIndex)
	        {
	        	// Flips both the emitting flag and the component's enabled state.
	        	cur.emit = !cur.emit;
	    		cur.enabled = !cur.enabled;
	        }
	    }
	}
	
	public static void ToggleMobileControls()
	{
		bool active = false;
		// Reads the current mobile-controls state, flips it and sets it back.
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetMobileControls, ref active);
		active = !active;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetMobileControls, ref active);
	}
	
	public static void DropForgeElement(int elemID)
	{
		Messenger<int>.BroadcastToAllListeners("ForceSpawnForgeCollectable", ref elemID);
	}
	
	public static void EndAdventureStage()
	{
		TutorialPopup[] popupArray = FindObjectsOfType(typeof(TutorialPopup)) as TutorialPopup[];
		for (int i = 0; i < popupArray.Length; ++i)
		{
			// Triggers only the first popup flagged to send adventure completion.
			if (popupArray[i].m_SendAdventureComplete)
			{ 
				popupArray[i].OnActivationEvent();
				break;
			}
		}
	}
}
