// Stand-in for the uLink networking library: players, view ids, peers, groups and message infos.
using System.Net;

namespace uLink
{
    public struct NetworkPlayer
    {
        private readonly int _id;
        public NetworkPlayer(int id) { _id = id; }
        public static readonly NetworkPlayer unassigned = new NetworkPlayer(0);
        public static readonly NetworkPlayer server = new NetworkPlayer(1);
        public int id { get { return _id; } }
        public bool isConnected { get { return Network.IsConnectedPlayer(this); } }
        public string ipAddress { get { IPEndPoint ep = Network.EndpointOf(this); return ep != null ? ep.Address.ToString() : ""; } }
        public int port { get { IPEndPoint ep = Network.EndpointOf(this); return ep != null ? ep.Port : 0; } }
        /// <summary>
        /// Both pings are fixed in this stub (0 when connected, -1 otherwise), unlike uLink, which
        /// reports measured round-trip times.
        /// </summary>
        public int averagePing { get { return Network.GetAveragePing(this); } }
        public int lastPing { get { return Network.GetLastPing(this); } }
        public override bool Equals(object o) { return o is NetworkPlayer && ((NetworkPlayer)o)._id == _id; }
        public override int GetHashCode() { return _id; }
        public override string ToString() { return _id.ToString(); }
        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a._id == b._id; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a._id != b._id; }
    }

    public struct NetworkViewID
    {
        private readonly int _id;
        private readonly NetworkPlayer _owner;
        /// <summary>A manual (scene) view id, owned by the server: the same number in every process.</summary>
        public NetworkViewID(int id) : this(id, NetworkPlayer.server) { }
        public NetworkViewID(int id, NetworkPlayer owner) { _id = id; _owner = id == 0 ? NetworkPlayer.unassigned : owner; }
        public static readonly NetworkViewID unassigned = new NetworkViewID(0, NetworkPlayer.unassigned);
        public int id { get { return _id; } }
        public NetworkPlayer owner { get { return _owner; } }
        public bool isMine { get { return _owner == Network.player; } }
        public override bool Equals(object o) { return o is NetworkViewID && ((NetworkViewID)o)._id == _id; }
        public override int GetHashCode() { return _id; }
        public override string ToString() { return "ViewID " + _id; }
        public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a._id == b._id; }
        public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a._id != b._id; }
    }

    public struct NetworkPeer
    {
        private readonly IPEndPoint _endpoint;
        public NetworkPeer(string host, int port) : this(new IPEndPoint(NetworkUtility.ResolveAddress(host), port)) { }
        public NetworkPeer(IPEndPoint endpoint) { _endpoint = endpoint; }
        public static readonly NetworkPeer unassigned = new NetworkPeer(new IPEndPoint(IPAddress.None, 0));
        public IPEndPoint endpoint { get { return _endpoint ?? unassigned._endpoint; } }
        public override bool Equals(object o) { return o is NetworkPeer && endpoint.Equals(((NetworkPeer)o).endpoint); }
        public override int GetHashCode() { return endpoint.GetHashCode(); }
        public override string ToString() { return endpoint.ToString(); }
        public static bool operator ==(NetworkPeer a, NetworkPeer b) { return a.Equals(b); }
        public static bool operator !=(NetworkPeer a, NetworkPeer b) { return !a.Equals(b); }
    }

    public struct NetworkGroup
    {
        private readonly int _id;
        public NetworkGroup(int id) { _id = id; }
        public int id { get { return _id; } }
        public static implicit operator NetworkGroup(int id) { return new NetworkGroup(id); }
        public override string ToString() { return _id.ToString(); }
    }

    public class NetworkMessageInfo
    {
        public readonly NetworkPlayer sender;
        public readonly double timestamp;
        public readonly NetworkView networkView;
        public NetworkMessageInfo(NetworkPlayer sender, double timestamp, NetworkView networkView)
        {
            this.sender = sender; this.timestamp = timestamp; this.networkView = networkView;
        }
    }

    public class NetworkP2PMessageInfo
    {
        public readonly NetworkPeer sender;
        public readonly double timestamp;
        public readonly NetworkP2P networkP2P;
        public NetworkP2PMessageInfo(NetworkPeer sender, double timestamp, NetworkP2P networkP2P)
        {
            this.sender = sender; this.timestamp = timestamp; this.networkP2P = networkP2P;
        }
    }

    public static class NetworkUtility
    {
        /// <summary>Parses or looks up a host name; an IPv4 address is preferred.</summary>
        public static IPAddress ResolveAddress(string host)
        {
            IPAddress address;
            if (IPAddress.TryParse(host, out address)) return address;
            IPAddress[] all = Dns.GetHostAddresses(host);
            foreach (IPAddress a in all)
                if (a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) return a;
            return all[0];
        }
    }
}
