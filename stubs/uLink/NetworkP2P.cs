// Stand-in for the uLink networking library: NetworkP2P, direct links between peers (lobby, game servers, clients)
// over TCP, with RPCs by name to the scripts on its GameObject and the uLink_OnPeer* callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace uLink
{
    public class NetworkP2P : UnityEngine.MonoBehaviour
    {
        private const byte RpcFrame = 10;

        public int maxConnections = 64;
        public readonly NetworkConfig config = new NetworkConfig();

        private int _listenPort;
        private TcpListener _listener;
        private readonly Dictionary<NetworkPeer, PeerLink> _links = new Dictionary<NetworkPeer, PeerLink>();
        private readonly HashSet<NetworkPeer> _connecting = new HashSet<NetworkPeer>();

        /// <summary>Setting a port above 0 listens on it (127.0.0.1); 0 stops listening.</summary>
        public int listenPort
        {
            get { return _listenPort; }
            set
            {
                if (value == _listenPort && _listener != null) return;
                if (_listener != null) { _listener.Stop(); _listener = null; }
                _listenPort = value;
                if (value <= 0) return;
                NetQueue.EnsureRunning();
                _listener = PeerLink.Listen(value, value, OnAccepted);
                if (_listener == null) UnityEngine.Debug.LogError("uLink: P2P cannot listen on port " + value);
            }
        }

        public Dictionary<NetworkPeer, NetworkStatus> allConnections
        {
            get
            {
                Dictionary<NetworkPeer, NetworkStatus> all = new Dictionary<NetworkPeer, NetworkStatus>();
                foreach (NetworkPeer p in _connecting) all[p] = NetworkStatus.Connecting;
                foreach (NetworkPeer p in _links.Keys) all[p] = NetworkStatus.Connected;
                return all;
            }
        }

        public NetworkStatus GetStatus(NetworkPeer peer)
        {
            if (_links.ContainsKey(peer)) return NetworkStatus.Connected;
            return _connecting.Contains(peer) ? NetworkStatus.Connecting : NetworkStatus.Disconnected;
        }

        public void Connect(NetworkPeer peer)
        {
            if (GetStatus(peer) != NetworkStatus.Disconnected) return;
            _connecting.Add(peer);
            NetQueue.EnsureRunning();
            PeerLink.ConnectAsync(peer.endpoint.Address.ToString(), peer.endpoint.Port, link =>
            {
                if (!_connecting.Remove(peer) || this == null)
                {
                    if (link != null) link.Close();
                    return;
                }
                if (link == null) { NetCalls.ToObject(gameObject, "uLink_OnFailedToConnectToPeer", NetworkConnectionError.ConnectionFailed, true); return; }
                Open(link, peer);
            });
        }

        private void OnAccepted(TcpClient c)
        {
            PeerLink link;
            try { link = new PeerLink(c); } catch (Exception) { c.Close(); return; }
            if (this == null || _links.Count >= maxConnections) { link.Close(); return; }
            Open(link, new NetworkPeer(link.Remote));
        }

        private void Open(PeerLink link, NetworkPeer peer)
        {
            link.Peer = peer;
            _links[peer] = link;
            link.Start(OnFrame, OnLost, false);
            NetCalls.ToObject(gameObject, "uLink_OnPeerConnected", peer, true);
        }

        private void OnLost(PeerLink link)
        {
            PeerLink known;
            if (!_links.TryGetValue(link.Peer, out known) || known != link) return;
            _links.Remove(link.Peer);
            if (this != null) NetCalls.ToObject(gameObject, "uLink_OnPeerDisconnected", link.Peer, true);
        }

        public void CloseConnection(NetworkPeer peer, bool sendDisconnectionNotification, int timeout)
        {
            _connecting.Remove(peer);
            PeerLink link;
            if (!_links.TryGetValue(peer, out link)) return;
            link.Close();
            _links.Remove(peer);
            NetQueue.Post(() => { if (this != null) NetCalls.ToObject(gameObject, "uLink_OnPeerDisconnected", peer, true); }, false);
        }

        /// <summary>Nothing is cached: RPCs go out at once.</summary>
        public void ClearCachedRPCs() { }

        public void RPC(string rpcName, NetworkPeer target, params object[] args)
        {
            PeerLink link;
            if (!_links.TryGetValue(target, out link)) throw new InvalidOperationException("Peer " + target + " is not connected");
            link.Send(Payload(rpcName, args));
        }

        public void RPC(string rpcName, IEnumerable<NetworkPeer> targets, params object[] args)
        {
            foreach (NetworkPeer target in targets) RPC(rpcName, target, args);
        }

        public void RPC(string rpcName, PeerMode mode, params object[] args)
        {
            byte[] payload = Payload(rpcName, args);
            foreach (PeerLink link in _links.Values.ToList()) link.Send(payload);
        }

        private static byte[] Payload(string rpcName, object[] args)
        {
            BitStream s = new BitStream(null, 0, 0, true, false);
            s.WriteValue(typeof(byte), RpcFrame);
            s.WriteValue(typeof(string), rpcName);
            s.WriteValue(typeof(double), Network.time);
            s.WriteValue(typeof(byte[]), NetArgs.Write(args));
            return s._data;
        }

        private void OnFrame(PeerLink link, byte[] frame)
        {
            if (this == null || frame.Length == 0 || frame[0] != RpcFrame) return;
            BitStream s = new BitStream(frame, 8, (frame.Length - 1) * 8, false, false);
            string name = (string)s.ReadValue(typeof(string));
            double ts = (double)s.ReadValue(typeof(double));
            byte[] args = (byte[])s.ReadValue(typeof(byte[]));
            NetCalls.Rpc(gameObject, name, args, new NetworkP2PMessageInfo(link.Peer, ts, this));
        }

        private void OnDestroy()
        {
            if (_listener != null) _listener.Stop();
            foreach (PeerLink link in _links.Values.ToList()) link.Close();
            _links.Clear();
            _connecting.Clear();
        }
    }
}

/// <summary>The component form of uLink.NetworkP2P that scripts require.</summary>
public class uLinkNetworkP2P : uLink.NetworkP2P
{
}
