/*
 * Adds connection management on top of NetworkLobbyBase. It answers Messenger requests to connect
 * or report status, tracks the lobby peer through uLink's connect, disconnect and failure
 * callbacks, and retries after failed attempts. ConnectToLobby only decides whether a new attempt
 * is allowed; ConnectAsClient and ConnectAsServer are what start one through the base class. Each
 * failure schedules ConnectToLobby again after m_RetryDelay real seconds, up to m_ConnectRetries
 * times. A successful connection resets the count, and virtual On hooks let subclasses react to
 * each outcome.
 */
using uLink;
using System.Collections;

public class NetworkLobbyPeer : NetworkLobbyBase
{
   public bool m_AutoConnect = false;
   /// <summary>
   /// A negative value retries without limit. With 10, CheckRetryConnect allows retries while the
   /// attempt count is 0 through 9, so ten retries follow the first failure before it returns
   /// false.
   /// </summary>
   public int m_ConnectRetries = 10;
   public float m_RetryDelay = 1f;

   /// <summary>
   /// Only OnLobbyConnected resets this count, so failures from separate connect requests add up
   /// until a connection succeeds.
   /// </summary>
   protected int m_RetryAttempts = 0;

   protected virtual void OnEnable()
   {
      Messenger<bool>.AddListener(gameObject, MsgKeys.IsConnectedToLobby, OnIsConnectedToLobby);
      Messenger.AddListener(gameObject, MsgKeys.RequestConnectToLobby, OnRequestConnectToLobby);
   }

   protected virtual void OnDisable()
   {
      Messenger<bool>.RemoveListener(gameObject, MsgKeys.IsConnectedToLobby, OnIsConnectedToLobby);
      Messenger.RemoveListener(gameObject, MsgKeys.RequestConnectToLobby, OnRequestConnectToLobby);

      // The no-argument Disconnect closes every open or opening uLink connection, not only the
      // lobby one.
      if (IsConnected() || IsConnecting())
         Disconnect();
   }

   protected virtual void Start()
   {
      if (m_AutoConnect == true)
      {
          ConnectToLobby();
      }
   }

   private void uLink_OnPeerConnected(NetworkPeer peer)
   {
      // A callback is accepted only when a lobby peer has been set and equals the reported peer.
      // Equals can still match when the endpoints differ; that case is logged before the peer
      // uLink reported replaces the stored one.
      if ((NetworkLobbyBase.NullPeer() != m_LobbyPeer) && peer.Equals(m_LobbyPeer))
      {
         if (peer.endpoint != m_LobbyPeer.endpoint)
            Utilities.LogDateWarning("Got Mismatched Endpoints: " + peer.endpoint.ToString() + " (" + ((NetworkLobbyBase.NullPeer() != m_LobbyPeer) ? m_LobbyPeer.endpoint.ToString() : "null") + ")");

         m_LobbyPeer = peer;
         OnLobbyConnected();
      }
      else
      {
         Utilities.LogDateWarning("Got Unknown Peer Connect: " + peer.endpoint.ToString() + " (" + ((NetworkLobbyBase.NullPeer() != m_LobbyPeer) ? m_LobbyPeer.endpoint.ToString() : "null") + ")");
      }
   }

   private void uLink_OnPeerDisconnected(NetworkPeer peer)
   {
      if ((NetworkLobbyBase.NullPeer() != m_LobbyPeer) && peer.Equals(m_LobbyPeer))
      {
         if (peer.endpoint != m_LobbyPeer.endpoint)
            Utilities.LogDateWarning("Got Mismatched Endpoints: " + peer.endpoint.ToString() + " (" + ((NetworkLobbyBase.NullPeer() != m_LobbyPeer) ? m_LobbyPeer.endpoint.ToString() : "null") + ")");

         // After this reset, later callbacks for the old peer count as unknown. A disconnect
         // starts no retry; retries begin only when a connect attempt fails.
         m_LobbyPeer = NetworkLobbyBase.NullPeer();
         OnLobbyDisconnected();
      }
      else
      {
         Utilities.LogDateWarning("Got Unknown Peer Disconnect: " + peer.endpoint.ToString() + " (" + ((NetworkLobbyBase.NullPeer() != m_LobbyPeer) ? m_LobbyPeer.endpoint.ToString() : "null") + ")");
      }
   }

   private void uLink_OnFailedToConnectToPeer(NetworkConnectionError error)
   {
      OnLobbyFailedToConnect(error);
   }

   protected virtual void OnLobbyConnected()
   {
      Utilities.LogDate("Connected To Lobby");
      m_RetryAttempts = 0;
   }

   protected virtual void OnLobbyDisconnected()
   {
      Utilities.LogDate("Disconnected From Lobby");
   }

   protected virtual void OnLobbyFailedToConnect(NetworkConnectionError error)
   {
      Utilities.LogDateError("Could not connect to Lobby: " + error);
      CheckRetryConnect();
   }

   /// <summary>
   /// Returns false while connected or connecting, and true otherwise. It starts no connection
   /// itself, so the auto-connect, retry and Messenger paths open one only if an override goes on
   /// to call ConnectAsClient or ConnectAsServer.
   /// </summary>
   protected virtual bool ConnectToLobby()
   {
      if (IsConnected() || IsConnecting())
      {
         Utilities.LogDate("Already Connected To Lobby - ignoring subsequent connect request");
         return false;
      }
      return true;
   }

   protected virtual bool GetIsConnectedToLobby()
   {
      return IsConnected();
   }

   protected bool CheckRetryConnect()
   {
      // Retry indefinitely if negative
      if (m_RetryAttempts < m_ConnectRetries || m_ConnectRetries < 0)
      {
         m_RetryAttempts++;
         StartCoroutine(ReconnectToLobby(m_RetryDelay));
         return true;
      }
      return false;
   }

   IEnumerator ReconnectToLobby(float time)
   {
      // The wait checks realtimeSinceStartup once per frame, so the delay ignores Time.timeScale
      // and still runs out while game time is paused.
      float curTime = UnityEngine.Time.realtimeSinceStartup;
      while ((UnityEngine.Time.realtimeSinceStartup - curTime) < time)
         yield return null;

      ConnectToLobby();
   }

   protected bool ConnectAsClient(string IP, int port)
   {
      Utilities.LogDate("Connecting to Lobby: " + IP + ":" + port);
      NetworkConnectionError nce = ConnectToLobbyAsClient(IP, port);
      // The base connect methods return NoError, so failures normally reach OnLobbyFailedToConnect
      // through uLink_OnFailedToConnectToPeer rather than through this branch.
      if (nce != NetworkConnectionError.NoError)
         OnLobbyFailedToConnect(nce);
      return (nce == NetworkConnectionError.NoError);
   }

   protected bool ConnectAsServer(string IP, int port)
   {
      Utilities.LogDate("Connecting To Lobby: " + IP + ":" + port);
      NetworkConnectionError nce = ConnectToLobbyAsServer(IP, port);
      if (nce != NetworkConnectionError.NoError)
         OnLobbyFailedToConnect(nce);
      return (nce == NetworkConnectionError.NoError);
   }

   /// <summary>
   /// Writes into the caller's ref bool, so the sender reads the answer from its own variable once
   /// the message has been delivered.
   /// </summary>
   protected void OnIsConnectedToLobby(ref bool isConnected)
   {
      isConnected = GetIsConnectedToLobby();
   }

   protected void OnRequestConnectToLobby()
   {
      ConnectToLobby();
   }
}
