/*
 * Wraps a uLink peer-to-peer object with the lobby operations that subclasses use: set up a
 * listening lobby, connect out to one, check status, close connections, send RPCs, and pack player
 * records into bytes. m_LobbyPeer is the one peer treated as the lobby. It starts as NullPeer and
 * each connect call replaces it, so RPCtoLobby and the no-argument status checks act on the latest
 * connect target. Methods that call uLink in a way that may throw catch the exception, log a dated
 * warning and return false. The nested enums and serializable classes give lobby messages a shared
 * vocabulary.
 */
using uLink;
using System.Collections;

using System.Collections.Generic;

/// <summary>
/// Unity adds a uLinkNetworkP2P to the GameObject whenever this component is added, so one is
/// always present alongside it.
/// </summary>
[UnityEngine.RequireComponent(typeof(uLinkNetworkP2P))]

public class NetworkLobbyBase : MonoBehaviour
{
   public enum GameType
   {
      ADVENTURE,
      BATTLE,
      TUTORIAL
   }

   public enum LoginErrors
   {
      INVALID_UID,
      INVALID_TOKEN,
      BAD_ACCOUNT,
      NOT_READY,
   }

   public enum PartyInviteErrors
   {
      PARTY_FULL,
      STILL_IN_MATCH,
      ALREADY_IN_TEAM,
      INVITEE_NOT_ONLINE,
      INVITEE_IN_MATCH,
      INVITEE_TIMED_OUT_RESPONSE,
      INVITEE_DECLINED,
      INVITEE_ALREADY_IN_TEAM,
      INVITEE_HAS_ANOTHER_OFFER,
      INVITER_NOT_ONLINE,
      INVITER_IN_MATCH,
      INVITEE_IS_SELF,
      INVALID_SESSION,
      INVITEE_INVALID_SESSION,
   }

   public enum PartyLeaveReasons
   {
      PLAYER_LEFT,
      PLAYER_DISCONNECTED,
      LEADER_LEFT,
      LAST_PLAYER,
      MAX_PARTY_CHANGED,
   }

   // The discipline type sent with a ban (EndAPI:BanPlayer).
   public enum BanReasons
   {
      /// <summary>
      /// This member has the explicit value 2, so adding or reordering members cannot shift it. Its
      /// number is part of what is sent with a ban.
      /// </summary>
      CANCEL_OR_DISCONNECT = 2,
   }

   public enum MatchTypes
   {
      PVP,
      PVP_WITH_AI,
      COOP,
      COOP_WITH_AI,
      COOP_TEAM_ONLY
   }

   public enum PlayerState
   {
      InMenu,
      InMatch,
      InForge,
      InAdventure,
   }

   [System.Serializable]
   public class ServerPlayerInfo
   {
      public string Username;
      public long Uid;
      public string Token;
      public long SessionID;
      public int Team;
      public int SelectedShip;
      public int SelectedShipSkin;
      public int SelectedWeapon;
      public int SelectedWeaponSkin;
      public int SelectedAvatar;
      public int SelectedAvatarSkin;
      public string SelectedTech;
      /// <summary>
      /// Each new record starts with two slots set to -1; SelectedBoosts below has the same length
      /// and default.
      /// </summary>
      public int[] SelectedOps = new int[] { -1, -1 };
      public int[] SelectedBoosts = new int[] { -1, -1 };
      public bool IsBot;
      public int LobbyID;
      public int ShipMasteryLevel;
      public int WeaponMasteryLevel;
      public int ShipTier;
      public string ForgeLoadout;
   }

	[System.Serializable]
	public class QueuedClientInfo
	{
		public float YourWaitTime;
		public float LastWaitTime;
		public int YourQueuePosition;
		public int QueuedClientCount;
		public int RequiredClientsForRoom;
		public int MatchesInProgress;
		public int RoomsWaitingToStart;
        public int EmptyServers;
        public int PlayersInSameTier;
	};

   public NetworkLobbySettings m_Settings;

   protected NetworkP2P m_P2P;
   /// <summary>
   /// Starts as NullPeer, so status checks and NetworkLobbyPeer's NullPeer comparisons have a
   /// defined value before any connect call.
   /// </summary>
   protected NetworkPeer m_LobbyPeer = NetworkLobbyBase.NullPeer();

   /// <summary>
   /// Sets uLink's global timing and log levels, then caches the P2P object. Every other method
   /// uses m_P2P, so a call made before Awake finds it null.
   /// </summary>
   protected virtual void Awake()
   {
      Network.config.timeMeasurementFunction = NetworkTimeMeasurementFunction.TickCountPrecise;
      NetworkLog.minLevel = NetworkLogLevel.Off;
      // ~ inverts none and selects every flag bit that none leaves clear, so the level taken from
      // NetworkObject.sm_NetworkLogLevel covers all of those categories.
      NetworkLog.SetLevel(~NetworkLogFlags.none, NetworkObject.sm_NetworkLogLevel);
      m_P2P = networkP2P;
   }

   protected virtual void OnDestroy()
   {

   }

   /// <summary>
   /// Writes the records back to back with no count in front, which is why UnserializePlayerInfo
   /// must be given numPlayers. A null list writes nothing.
   /// </summary>
   protected byte[] SerializePlayerInfo(ServerPlayerInfo[] spiList)
   {
      BitStream stream = new BitStream(null, 0, 0, true, false);

      if (spiList != null)
      {
         for (int i = 0; i < spiList.Length; i++)
            stream.Serialize(ref spiList[i]);
      }

      // Returns an empty array in place of null when the stream holds no buffer.
      return stream._data != null ? stream._data : new byte[0];
   }

   protected ServerPlayerInfo[] UnserializePlayerInfo(int numPlayers, byte[] data)
   {
      // The array is sized from numPlayers before the data is checked. With null or empty data and
      // numPlayers 3, the result holds three null entries rather than being empty.
      ServerPlayerInfo[] ret = new ServerPlayerInfo[numPlayers];
      if (numPlayers > 0 && data != null && data.Length > 0)
      {
         // The readable length is in bits: 40 bytes of data give 320 bits.
         BitStream stream = new BitStream(data, 0, data.Length * 8, false, false);

         for (int i = 0; i < ret.Length; i++)
         {
            ret[i] = new ServerPlayerInfo();
            stream.Serialize(ref ret[i]);
         }
      }
      return ret;
   }

   /// <summary>
   /// Only configures m_P2P and leaves it disabled. It always returns NoError.
   /// </summary>
   protected NetworkConnectionError InitializeLobby(int maxConnections, int listenPort)
   {
      m_P2P.enabled = false;
      m_P2P.maxConnections = maxConnections;
      m_P2P.listenPort = listenPort;
      return NetworkConnectionError.NoError;
   }

   /// <summary>
   /// Replaces m_LobbyPeer with a new peer for this host and port, then starts connecting. The
   /// outcome arrives later through uLink callbacks, and this method returns NoError regardless.
   /// </summary>
   protected NetworkConnectionError ConnectToLobbyAsClient(string host, int remotePort)
   {
      m_P2P.enabled = false;
      m_LobbyPeer = new NetworkPeer(host, remotePort);
      m_P2P.Connect(m_LobbyPeer);
      return NetworkConnectionError.NoError;
   }

   /// <summary>
   /// Performs the same steps as ConnectToLobbyAsClient.
   /// </summary>
   protected NetworkConnectionError ConnectToLobbyAsServer(string host, int remotePort)
   {
      m_P2P.enabled = false;

      m_LobbyPeer = new NetworkPeer(host, remotePort);
      m_P2P.Connect(m_LobbyPeer);
      return NetworkConnectionError.NoError;
   }

   protected bool IsConnected()
   {
      return IsConnected(m_LobbyPeer);
   }

   protected bool IsConnected(NetworkPeer peer)
   {
      return m_P2P.GetStatus(peer) == NetworkStatus.Connected;
   }

   protected bool IsConnecting()
   {
      return m_P2P.GetStatus(m_LobbyPeer) == NetworkStatus.Connecting;
   }

   /// <summary>
   /// Walks every uLink connection, not only m_LobbyPeer. Each Connected or Connecting peer gets a
   /// close with notification and a 1000 timeout. A throw on one peer is logged and the loop
   /// carries on, and the method returns false if any close threw.
   /// </summary>
   protected bool Disconnect()
   {
      bool ret = true;
      foreach (var entry in m_P2P.allConnections)
      {
         // Ignore Disconnecting & Disconnected connections
         if (entry.Value == NetworkStatus.Connected || entry.Value == NetworkStatus.Connecting)
         {
            try
            {
               m_P2P.CloseConnection(entry.Key, true, 1000);
            }
            catch (System.Exception e)
            {
               Utilities.LogDateWarning("Unable to close connection for Peer (status " + m_P2P.GetStatus(entry.Key).ToString() + ") (" + entry.Key.endpoint.ToString() + "): " + e.ToString());
               ret = false;
            }
         }
      }

      // Cached RPCs are cleared even when some closes failed. m_LobbyPeer is not reset here.
      m_P2P.ClearCachedRPCs();
      return ret;
   }

   /// <summary>
   /// Closes the given peer whatever its current status, unlike the loop above, which skips peers
   /// that are already disconnecting or disconnected.
   /// </summary>
   protected bool Disconnect(NetworkPeer peer)
   {
      bool ret = true;

      try
      {
        m_P2P.CloseConnection(peer, true, 1000);
      }
      catch (System.Exception e)
      {
        Utilities.LogDateWarning("Unable to close connection for Peer due to status " + m_P2P.GetStatus(peer).ToString() + " (" + peer.endpoint.ToString() + "): " + e.ToString());
        ret = false;
      }

      return ret;
   }

   protected bool IsDisconnected(NetworkPeer peer)
   {
      return m_P2P.GetStatus(peer) == NetworkStatus.Disconnected;
   }

   /// <summary>
   /// All four RPC helpers share this shape. On any exception from m_P2P.RPC they log a dated
   /// warning and return false, so callers learn of a failure only from the return value.
   /// </summary>
   protected bool RPCtoLobby(string rpcName, params object[] args)
   {
      bool ret = true;
      try
      {
         m_P2P.RPC(rpcName, m_LobbyPeer, args);
      }
      catch (System.Exception e)
      {
         Utilities.LogDateWarning("Unable to RPC to lobby (status " + m_P2P.GetStatus(m_LobbyPeer).ToString() + ") (" + m_LobbyPeer.endpoint.ToString() + "): " + e.ToString());
         ret = false;
      }

      return ret;
   }

   protected bool RPCtoPeer(string rpcName, NetworkPeer peer, params object[] args)
   {
      bool ret = true;
      try
      {
         m_P2P.RPC(rpcName, peer, args);
      }
      catch (System.Exception e)
      {
        Utilities.LogDateWarning("Unable to RPC to Peer due to status " + m_P2P.GetStatus(peer).ToString() + " (" + peer.endpoint.ToString() + "): " + e.ToString());
        ret = false;
      }

      return ret;
   }

   protected bool RPCtoPeer(string rpcName, IList<NetworkPeer> peers, params object[] args)
   {
      bool ret = true;
      try
      {
         m_P2P.RPC(rpcName, peers, args);
      }
      catch (System.Exception e)
      {
         Utilities.LogDateWarning("Unable to RPC to Peer List: " + e.ToString());
         ret = false;
      }

      return ret;
   }

   /// <summary>
   /// Sends with PeerMode.Everyone instead of naming a peer or a peer list.
   /// </summary>
   protected bool RPCtoAll(string rpcName, params object[] args)
   {
      bool ret = true;
      try
      {
         m_P2P.RPC(rpcName, PeerMode.Everyone, args);
      }
      catch (System.Exception e)
      {
         Utilities.LogDateWarning("Unable to RPC to All: " + e.ToString());
         ret = false;
      }

      return ret;
   }

   /// <summary>
   /// NetworkLobbyPeer compares m_LobbyPeer against this value before it accepts connect and
   /// disconnect callbacks.
   /// </summary>
   public static NetworkPeer NullPeer()
   {
      return NetworkPeer.unassigned;
   }
}
