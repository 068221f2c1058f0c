// Stand-in for the uLink networking library: uLink.MonoBehaviour, a script base that reaches its NetworkView and NetworkP2P.
namespace uLink
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
        public NetworkP2P networkP2P { get { return GetComponent<NetworkP2P>(); } }
    }
}
