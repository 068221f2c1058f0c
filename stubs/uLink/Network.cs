// Stand-in for the uLink networking library: Network, the roles (server, client, offline), connections over TCP,
// RPC routing, network instantiation and destruction, and the uLink_On* callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace uLink
{
    public static class Network
    {
        private const byte Welcome = 1, Refuse = 2, RpcFrame = 3, InstantiateFrame = 4, DestroyFrame = 5, Bye = 6;
        private const byte RouteServer = 0, RouteOthers = 1, RouteAll = 2, RoutePlayer = 3;

        private class Spawn { public NetworkViewID id; public string prefab; public Vector3 pos; public Quaternion rot; public int group; public byte[] data; }

        private static NetworkPeerType s_PeerType = NetworkPeerType.Disconnected;
        private static NetworkStatus s_Status = NetworkStatus.Disconnected;
        private static NetworkPlayer s_Player = NetworkPlayer.unassigned;
        private static TcpListener s_Listener;
        private static int s_ListenPort, s_MaxConnections, s_NextPlayerId = 2, s_NextViewId = 1000, s_Attempt;
        private static PeerLink s_ServerLink;
        private static bool s_ServerSaidBye;
        private static readonly Dictionary<int, PeerLink> s_Clients = new Dictionary<int, PeerLink>();
        private static readonly Dictionary<int, NetworkView> s_Views = new Dictionary<int, NetworkView>();
        private static readonly List<Spawn> s_Spawns = new List<Spawn>();
        private static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        private static double s_TimeOffset;

        public static readonly NetworkConfig config = new NetworkConfig();
        public static readonly NetworkEmulation emulation = new NetworkEmulation();
        public static float sendRate = 15f;
        public static float trackRate = 0f;
        public static string licenseKey = "";
        public static bool isAuthoritativeServer = false;
        public static bool isMessageQueueRunning = true;
        public static bool isOfflineMode = false;

        public static NetworkPeerType peerType { get { return s_PeerType; } }
        public static NetworkStatus status { get { return s_Status; } }
        public static NetworkPlayer player { get { return s_Player; } }
        public static bool isServer { get { return s_PeerType == NetworkPeerType.Server; } }
        public static bool isServerOrCellServer { get { return isServer; } }
        public static bool isClient { get { return s_PeerType == NetworkPeerType.Client; } }
        public static int listenPort { get { return s_ListenPort; } }
        /// <summary>The engine's unscaled clock; a client's is set to the server's when it connects.</summary>
        public static double time { get { return Time.realtimeSinceStartup + s_TimeOffset; } }

        public static NetworkPlayer[] connections
        {
            get
            {
                if (isServer) return s_Clients.Keys.Select(id => new NetworkPlayer(id)).ToArray();
                if (isClient && s_Status == NetworkStatus.Connected) return new[] { NetworkPlayer.server };
                return new NetworkPlayer[0];
            }
        }

        public static NetworkView[] networkViews { get { return s_Views.Values.Where(v => v != null).ToArray(); } }

        // ---- starting and stopping ------------------------------------------------------------

        /// <summary>Listens on the first free port from listenStartPort to listenEndPort (127.0.0.1).</summary>
        public static NetworkConnectionError InitializeServer(int maxConnections, int listenStartPort, int listenEndPort, bool useNat)
        {
            if (s_PeerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToServer;
            // useNat is ignored in this stub, while uLink uses it to turn on NAT punch-through.
            s_Listener = PeerLink.Listen(listenStartPort, listenEndPort, OnAccepted);
            if (s_Listener == null) return NetworkConnectionError.CreateSocketOrThreadFailure;
            s_ListenPort = ((IPEndPoint)s_Listener.LocalEndpoint).Port;
            s_MaxConnections = maxConnections;
            s_PeerType = NetworkPeerType.Server;
            s_Status = NetworkStatus.Connected;
            s_Player = NetworkPlayer.server;
            s_TimeOffset = 0;
            NetQueue.EnsureRunning();
            NetQueue.Post(() => { if (isServer) NetCalls.ToAll("uLink_OnServerInitialized"); }, false);
            return NetworkConnectionError.NoError;
        }

        /// <summary>A cell server needs a PikkoServer, which this stand-in does not have.</summary>
        public static NetworkConnectionError InitializeCellServer(int maxConnections, string host, int port)
        {
            UnityEngine.Debug.LogError("uLink: cell servers (PikkoServer) are not available");
            return NetworkConnectionError.CreateSocketOrThreadFailure;
        }

        public static NetworkConnectionError Connect(string host, int port)
        {
            if (s_PeerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToServer;
            s_PeerType = NetworkPeerType.Connecting;
            s_Status = NetworkStatus.Connecting;
            int attempt = ++s_Attempt;
            NetQueue.EnsureRunning();
            PeerLink.ConnectAsync(host, port, link =>
            {
                if (attempt != s_Attempt) { if (link != null) link.Close(); return; }
                if (link == null) { ResetState(); NetCalls.ToAll("uLink_OnFailedToConnect", NetworkConnectionError.ConnectionFailed); return; }
                s_ServerLink = link;
                s_ServerSaidBye = false;
                link.PlayerId = NetworkPlayer.server.id;
                link.Start(OnClientFrame, OnServerLost, true);
            });
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            if (isServer)
            {
                foreach (PeerLink l in s_Clients.Values.ToList()) { l.Send(new[] { Bye }); l.Close(); }
                s_Listener.Stop();
                ResetState();
                NetQueue.Post(() => NetCalls.ToAll("uLink_OnServerUninitialized"), false);
            }
            else if (s_PeerType != NetworkPeerType.Disconnected)
            {
                bool wasConnected = s_Status == NetworkStatus.Connected;
                if (s_ServerLink != null) { s_ServerLink.Send(new[] { Bye }); s_ServerLink.Close(); }
                ResetState();
                if (wasConnected) NetQueue.Post(() => NetCalls.ToAll("uLink_OnDisconnectedFromServer", NetworkDisconnection.Disconnected), false);
            }
        }

        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            PeerLink l;
            if (isServer && s_Clients.TryGetValue(target.id, out l))
            {
                if (sendDisconnectionNotification) l.Send(new[] { Bye });
                l.Close();
                s_Clients.Remove(target.id);
                NetQueue.Post(() => NetCalls.ToAll("uLink_OnPlayerDisconnected", target), true);
            }
            else if (isClient && target == NetworkPlayer.server) Disconnect();
        }

        private static void ResetState()
        {
            s_Attempt++;
            s_PeerType = NetworkPeerType.Disconnected;
            s_Status = NetworkStatus.Disconnected;
            s_Player = NetworkPlayer.unassigned;
            s_Listener = null;
            s_ListenPort = 0;
            s_ServerLink = null;
            s_Clients.Clear();
            s_Spawns.Clear();
            s_TimeOffset = 0;
        }

        // ---- server side ----------------------------------------------------------------------

        private static void OnAccepted(TcpClient c)
        {
            PeerLink l;
            try { l = new PeerLink(c); } catch (Exception) { c.Close(); return; }
            if (!isServer) { l.Close(); return; }
            if (s_Clients.Count >= s_MaxConnections)
            {
                BitStream refuse = Frame(Refuse);
                refuse.WriteValue(typeof(int), (int)NetworkConnectionError.TooManyConnectedPlayers);
                l.Send(refuse._data);
                l.Close();
                return;
            }
            l.PlayerId = s_NextPlayerId++;
            s_Clients[l.PlayerId] = l;
            l.Start(OnServerFrame, OnClientLost, true);
            BitStream welcome = Frame(Welcome);
            welcome.WriteValue(typeof(int), l.PlayerId);
            welcome.WriteValue(typeof(double), time);
            l.Send(welcome._data);
            foreach (Spawn s in s_Spawns) l.Send(SpawnFrame(s));
            NetCalls.ToAll("uLink_OnPlayerConnected", new NetworkPlayer(l.PlayerId));
        }

        private static void OnClientLost(PeerLink l)
        {
            PeerLink known;
            if (!isServer || !s_Clients.TryGetValue(l.PlayerId, out known) || known != l) return;
            s_Clients.Remove(l.PlayerId);
            NetCalls.ToAll("uLink_OnPlayerDisconnected", new NetworkPlayer(l.PlayerId));
        }

        private static void OnServerFrame(PeerLink from, byte[] frame)
        {
            if (!isServer || !s_Clients.ContainsKey(from.PlayerId) || frame.Length == 0 || frame[0] != RpcFrame) return;
            BitStream s = Reader(frame);
            int viewId = (int)s.ReadValue(typeof(int));
            s.ReadValue(typeof(int));
            byte route = (byte)s.ReadValue(typeof(byte));
            int target = (int)s.ReadValue(typeof(int));
            string name = (string)s.ReadValue(typeof(string));
            double ts = (double)s.ReadValue(typeof(double));
            byte[] args = (byte[])s.ReadValue(typeof(byte[]));
            NetworkPlayer sender = new NetworkPlayer(from.PlayerId);
            byte[] relay = RpcPayload(viewId, sender, route, target, name, ts, args);
            if (route == RoutePlayer && target != NetworkPlayer.server.id)
            {
                PeerLink to;
                if (s_Clients.TryGetValue(target, out to)) to.Send(relay);
                return;
            }
            if (route == RouteOthers || route == RouteAll)
                foreach (PeerLink to in s_Clients.Values.ToList()) if (to != from) to.Send(relay);
            RunRpc(viewId, sender, name, ts, args);
        }

        // ---- client side ----------------------------------------------------------------------

        private static void OnClientFrame(PeerLink from, byte[] frame)
        {
            if (from != s_ServerLink || frame.Length == 0) return;
            BitStream s = Reader(frame);
            switch (frame[0])
            {
                case Welcome:
                    s_Player = new NetworkPlayer((int)s.ReadValue(typeof(int)));
                    s_TimeOffset = (double)s.ReadValue(typeof(double)) - Time.realtimeSinceStartup;
                    s_PeerType = NetworkPeerType.Client;
                    s_Status = NetworkStatus.Connected;
                    NetCalls.ToAll("uLink_OnConnectedToServer");
                    break;
                case Refuse:
                    NetworkConnectionError error = (NetworkConnectionError)(int)s.ReadValue(typeof(int));
                    from.Close();
                    ResetState();
                    NetCalls.ToAll("uLink_OnFailedToConnect", error);
                    break;
                case Bye:
                    s_ServerSaidBye = true;
                    break;
                case RpcFrame:
                    int viewId = (int)s.ReadValue(typeof(int));
                    NetworkPlayer sender = new NetworkPlayer((int)s.ReadValue(typeof(int)));
                    s.ReadValue(typeof(byte));
                    s.ReadValue(typeof(int));
                    string name = (string)s.ReadValue(typeof(string));
                    double ts = (double)s.ReadValue(typeof(double));
                    RunRpc(viewId, sender, name, ts, (byte[])s.ReadValue(typeof(byte[])));
                    break;
                case InstantiateFrame:
                    Spawn sp = new Spawn();
                    sp.id = (NetworkViewID)s.ReadValue(typeof(NetworkViewID));
                    sp.prefab = (string)s.ReadValue(typeof(string));
                    sp.pos = (Vector3)s.ReadValue(typeof(Vector3));
                    sp.rot = (Quaternion)s.ReadValue(typeof(Quaternion));
                    sp.group = (int)s.ReadValue(typeof(int));
                    sp.data = (byte[])s.ReadValue(typeof(byte[]));
                    GameObject prefab = FindPrefab(sp.prefab);
                    if (prefab == null) { UnityEngine.Debug.LogError("uLink: no prefab named " + sp.prefab + " to instantiate"); break; }
                    GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, sp.pos, sp.rot);
                    SetUp(go, sp, NetworkPlayer.server);
                    break;
                case DestroyFrame:
                    NetworkView view = NetworkView.Find(new NetworkViewID((int)s.ReadValue(typeof(int))));
                    if (view != null) { UnregisterView(view); UnityEngine.Object.Destroy(view.gameObject); }
                    break;
            }
        }

        private static void OnServerLost(PeerLink l)
        {
            if (l != s_ServerLink) return;
            bool wasConnected = s_Status == NetworkStatus.Connected;
            ResetState();
            if (wasConnected) NetCalls.ToAll("uLink_OnDisconnectedFromServer", s_ServerSaidBye ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection);
            else NetCalls.ToAll("uLink_OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
        }

        // ---- RPCs -----------------------------------------------------------------------------

        internal static void SendRpc(NetworkView view, string name, RPCMode mode, object[] args)
        {
            byte route = mode == RPCMode.Server ? RouteServer : mode == RPCMode.Others ? RouteOthers : RouteAll;
            Route(view, name, route, NetworkPlayer.unassigned, args);
        }

        internal static void SendRpc(NetworkView view, string name, NetworkPlayer target, object[] args)
        {
            Route(view, name, RoutePlayer, target, args);
        }

        private static void Route(NetworkView view, string name, byte route, NetworkPlayer target, object[] args)
        {
            byte[] data = NetArgs.Write(args);
            double ts = time;
            int viewId = view.viewID.id;
            bool local = route == RouteAll || (route == RoutePlayer && target == s_Player) || (route == RouteServer && isServer);
            byte[] payload = RpcPayload(viewId, s_Player, route, target.id, name, ts, data);
            if (isServer)
            {
                if (route == RoutePlayer) { PeerLink to; if (s_Clients.TryGetValue(target.id, out to)) to.Send(payload); }
                else if (route != RouteServer) foreach (PeerLink to in s_Clients.Values.ToList()) to.Send(payload);
            }
            else if (isClient && s_ServerLink != null && !(route == RoutePlayer && target == s_Player))
                s_ServerLink.Send(payload);
            if (local) RunRpc(viewId, s_Player, name, ts, data);
        }

        private static void RunRpc(int viewId, NetworkPlayer sender, string name, double ts, byte[] args)
        {
            NetworkView view = NetworkView.Find(new NetworkViewID(viewId));
            if (view == null) { UnityEngine.Debug.LogWarning("uLink: RPC " + name + " for unknown view " + viewId); return; }
            NetCalls.Rpc(view.gameObject, name, args, new NetworkMessageInfo(sender, ts, view));
        }

        private static byte[] RpcPayload(int viewId, NetworkPlayer sender, byte route, int target, string name, double ts, byte[] args)
        {
            BitStream s = Frame(RpcFrame);
            s.WriteValue(typeof(int), viewId);
            s.WriteValue(typeof(int), sender.id);
            s.WriteValue(typeof(byte), route);
            s.WriteValue(typeof(int), target);
            s.WriteValue(typeof(string), name);
            s.WriteValue(typeof(double), ts);
            s.WriteValue(typeof(byte[]), args);
            return s._data;
        }

        private static BitStream Frame(byte kind)
        {
            BitStream s = new BitStream(null, 0, 0, true, false);
            s.WriteValue(typeof(byte), kind);
            return s;
        }

        private static BitStream Reader(byte[] frame)
        {
            return new BitStream(frame, 8, (frame.Length - 1) * 8, false, false);
        }

        // ---- instantiation --------------------------------------------------------------------

        public static T Instantiate<T>(T prefab, Vector3 position, Quaternion rotation, NetworkGroup group, params object[] initialData) where T : UnityEngine.Object
        {
            return (T)DoInstantiate(prefab, position, rotation, group, initialData);
        }

        public static GameObject Instantiate<T0>(GameObject prefab, Vector3 position, Quaternion rotation, NetworkGroup group, T0 arg0)
        {
            return (GameObject)DoInstantiate(prefab, position, rotation, group, new object[] { arg0 });
        }

        public static T Instantiate<T, T0>(T prefab, Vector3 position, Quaternion rotation, NetworkGroup group, T0 arg0) where T : UnityEngine.Object
        {
            return (T)DoInstantiate(prefab, position, rotation, group, new object[] { arg0 });
        }

        /// <summary>Creates the object here and, on a server, on every client (now and on later connects).</summary>
        private static UnityEngine.Object DoInstantiate(UnityEngine.Object prefab, Vector3 position, Quaternion rotation, NetworkGroup group, object[] initialData)
        {
            GameObject prefabObject = prefab as GameObject ?? ((Component)prefab).gameObject;
            s_Prefabs[prefabObject.name] = prefabObject;
            BitStream data = new BitStream(null, 0, 0, true, true);
            foreach (object arg in initialData ?? new object[0]) data.WriteObject(arg);
            Spawn sp = new Spawn();
            sp.id = AllocateViewID();
            sp.prefab = prefabObject.name;
            sp.pos = position;
            sp.rot = rotation;
            sp.group = group.id;
            sp.data = data._data ?? new byte[0];
            UnityEngine.Object clone = UnityEngine.Object.Instantiate(prefab, position, rotation);
            GameObject go = clone as GameObject ?? ((Component)clone).gameObject;
            SetUp(go, sp, s_Player);
            if (isServer)
            {
                s_Spawns.Add(sp);
                byte[] frame = SpawnFrame(sp);
                foreach (PeerLink l in s_Clients.Values.ToList()) l.Send(frame);
            }
            return clone;
        }

        private static void SetUp(GameObject go, Spawn sp, NetworkPlayer sender)
        {
            NetworkView view = go.GetComponent<NetworkView>() ?? go.AddComponent<NetworkView>();
            view.viewID = sp.id;
            view.group = sp.group;
            view.initialData = new BitStream(sp.data, 0, sp.data.Length * 8, false, true);
            NetworkMessageInfo info = new NetworkMessageInfo(sender, time, view);
            foreach (UnityEngine.MonoBehaviour c in go.GetComponents<UnityEngine.MonoBehaviour>())
            {
                view.initialData.Rewind();
                NetCalls.Call(c, "uLink_OnNetworkInstantiate", info, true);
            }
            view.initialData.Rewind();
        }

        private static byte[] SpawnFrame(Spawn sp)
        {
            BitStream s = Frame(InstantiateFrame);
            s.WriteValue(typeof(NetworkViewID), sp.id);
            s.WriteValue(typeof(string), sp.prefab);
            s.WriteValue(typeof(Vector3), sp.pos);
            s.WriteValue(typeof(Quaternion), sp.rot);
            s.WriteValue(typeof(int), sp.group);
            s.WriteValue(typeof(byte[]), sp.data);
            return s._data;
        }

        /// <summary>A prefab this process has network-instantiated before, else one under Resources by that name.</summary>
        private static GameObject FindPrefab(string name)
        {
            GameObject prefab;
            if (s_Prefabs.TryGetValue(name, out prefab) && prefab != null) return prefab;
            return UnityEngine.Resources.Load(name) as GameObject;
        }

        public static NetworkViewID AllocateViewID()
        {
            return new NetworkViewID(s_NextViewId++, s_Player);
        }

        // ---- destruction ----------------------------------------------------------------------

        public static void Destroy(GameObject target)
        {
            if (target == null) return;
            NetworkView view = target.GetComponent<NetworkView>();
            if (view != null && view.viewID != NetworkViewID.unassigned) Forget(view.viewID);
            UnityEngine.Object.Destroy(target);
        }

        public static void Destroy(NetworkViewID viewID)
        {
            NetworkView view = NetworkView.Find(viewID);
            if (view != null) Destroy(view.gameObject);
            else Forget(viewID);
        }

        private static void Forget(NetworkViewID viewID)
        {
            NetworkView view;
            if (s_Views.TryGetValue(viewID.id, out view)) UnregisterView(view);
            s_Spawns.RemoveAll(s => s.id == viewID);
            if (!isServer) return;
            BitStream frame = Frame(DestroyFrame);
            frame.WriteValue(typeof(int), viewID.id);
            foreach (PeerLink l in s_Clients.Values.ToList()) l.Send(frame._data);
        }

        public static void DestroyPlayerObjects(NetworkPlayer target)
        {
            foreach (NetworkView view in networkViews)
                if (view.viewID.owner == target) Destroy(view.gameObject);
        }

        /// <summary>Only network instantiations are kept for later clients; those the player owns are dropped.</summary>
        public static void RemoveRPCs(NetworkPlayer target)
        {
            s_Spawns.RemoveAll(s => s.id.owner == target);
        }

        // ---- views and players ----------------------------------------------------------------

        internal static void RegisterView(NetworkView view, NetworkViewID old)
        {
            NetworkView known;
            if (old != NetworkViewID.unassigned && s_Views.TryGetValue(old.id, out known) && known == view) s_Views.Remove(old.id);
            if (view.viewID != NetworkViewID.unassigned) s_Views[view.viewID.id] = view;
        }

        internal static void UnregisterView(NetworkView view)
        {
            NetworkView known;
            if (s_Views.TryGetValue(view.viewID.id, out known) && ReferenceEquals(known, view)) s_Views.Remove(view.viewID.id);
        }

        internal static NetworkView FindView(NetworkViewID viewID)
        {
            NetworkView view;
            if (!s_Views.TryGetValue(viewID.id, out view)) return null;
            if (view == null) { s_Views.Remove(viewID.id); return null; }
            return view;
        }

        internal static bool IsConnectedPlayer(NetworkPlayer p)
        {
            if (isServer) return p == NetworkPlayer.server || s_Clients.ContainsKey(p.id);
            return isClient && s_Status == NetworkStatus.Connected && (p == NetworkPlayer.server || p == s_Player);
        }

        internal static IPEndPoint EndpointOf(NetworkPlayer p)
        {
            PeerLink l;
            if (isServer && s_Clients.TryGetValue(p.id, out l)) return l.Remote;
            if (isClient && p == NetworkPlayer.server && s_ServerLink != null) return s_ServerLink.Remote;
            return null;
        }

        /// <summary>Loopback links answer at once: a connected player's ping is 0 ms, an unknown one's -1.</summary>
        public static int GetAveragePing(NetworkPlayer target) { return IsConnectedPlayer(target) ? 0 : -1; }
        internal static int GetLastPing(NetworkPlayer target) { return GetAveragePing(target); }
    }
}
