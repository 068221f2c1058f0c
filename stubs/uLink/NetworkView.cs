// Stand-in for the uLink networking library: NetworkView, the component that names an object on the network
// (view id, owner, instantiation data) and sends RPCs to the same object in other processes.
using UnityEngine;

namespace uLink
{
    public class NetworkView : UnityEngine.MonoBehaviour
    {
        private NetworkViewID _viewID = NetworkViewID.unassigned;
        public Component observed;
        public NetworkGroup group;

        public NetworkViewID viewID
        {
            get { return _viewID; }
            set { NetworkViewID old = _viewID; _viewID = value; Network.RegisterView(this, old); }
        }

        /// <summary>The view this one is a child of; null for a view of its own.</summary>
        public NetworkView parent { get; }
        public bool isMine { get { return _viewID.isMine; } }

        /// <summary>The arguments given to Network.Instantiate, read back in order (null for a scene view).</summary>
        public BitStream initialData { get; internal set; }

        public void RPC(string rpcName, RPCMode mode, params object[] args) { Network.SendRpc(this, rpcName, mode, args); }
        public void RPC(string rpcName, NetworkPlayer target, params object[] args) { Network.SendRpc(this, rpcName, target, args); }
        public void RPC<T>(string rpcName, RPCMode mode, T arg) { Network.SendRpc(this, rpcName, mode, new object[] { arg }); }
        public void UnreliableRPC(string rpcName, RPCMode mode, params object[] args) { Network.SendRpc(this, rpcName, mode, args); }
        public void UnreliableRPC(string rpcName, NetworkPlayer target, params object[] args) { Network.SendRpc(this, rpcName, target, args); }

        /// <summary>The live view with that id, or null.</summary>
        public static NetworkView Find(NetworkViewID viewID) { return Network.FindView(viewID); }

        /// <summary>As in the editor, a new view observes its own Transform.</summary>
        private void Awake() { if (observed == null) observed = transform; }

        private void OnDestroy() { Network.UnregisterView(this); }
    }
}
