/*
 * Keeps a short-lived object in step between server and clients by sending one snapshot of its
 * transform rather than continuous updates. On the server, Init takes an ID from the
 * NetworkOneOffManager singleton. The first team assignment asks NetworkObject.sm_Self to spawn
 * the object on clients, SendOnce pushes an update 0.1 seconds after enabling, a player who starts
 * listening gets a copy of their own, and destruction sends a destroy message. Objects that have a
 * networkView use the SPV RPC instead. Clients read the team and an optional account ID from the
 * instantiate data, and apply snapshots through UpdateFromOneOffData.
 */
using uLink;
using UnityEngine;
using Network = uLink.Network;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using NetworkPlayer = uLink.NetworkPlayer;
using RPCMode = uLink.RPCMode;
using BitStream = uLink.BitStream;
using NetworkStatus = uLink.NetworkStatus;

public class NetworkOneOff : uLink.MonoBehaviour
{
    /// <summary>
    /// When true, the snapshot carries a rotation after the position; sender and receiver must
    /// agree on this, or every later field is misread.
    /// </summary>
    public bool m_IncludeRotation = false;
    public bool m_HasCollectablePlayerID = false;

    protected bool m_DestroyFlag = false;
    /// <summary>
    /// m_SentCreate and m_SentDestroy make the create and destroy messages go out at most once per
    /// use of the object; Init clears both so a pooled object can be spawned again.
    /// </summary>
    protected bool m_SentCreate = false;
    protected bool m_SentDestroy = false;

    // Unique ID used to identify this object between server and clients
    protected int m_UniqueID = -1;
    protected int m_Team = -1;  // invalid team, we need a team assigned to give it to clients

    #region Generic MonoBehaviour Methods

    void Awake()
    {
        Init();
    }

    /// <summary>
    /// A pooled object is reused without a fresh Awake, so the pool's awake hook runs the same
    /// reset.
    /// </summary>
    void PoolAwake()
    {
        Init();
    }

    void Init()
    {
        m_DestroyFlag = false;
        m_SentCreate = false;
        m_SentDestroy = false;

        // Only the server hands out IDs; on a client the previous value stays until SetUniqueID
        // replaces it.
        if (Network.isServerOrCellServer)
        {
            m_UniqueID = NetworkOneOffManager.GetSingleton().GetNewUniqueID();
        }
    }

    void OnDestroy()
    {
        HandleDestroy();
    }

    void OnPoolDestroy()
    {
        HandleDestroy();
    }

    void HandleDestroy()
    {
        // Only objects without a networkView send an explicit destroy, and only if one has not
        // already gone out.
        if (Network.isServerOrCellServer && !m_SentDestroy && null == networkView && null != NetworkObject.sm_Self)
        {
            NetworkObject.sm_Self.ClientDestroyOneOff(m_UniqueID);
        }

        // Set even on clients and when nothing was sent, so an OnDestroy that follows
        // OnPoolDestroy sends nothing more.
        m_SentDestroy = true;
    }

    private void uLink_OnNetworkInstantiate(NetworkMessageInfo info)
    {
        // Clients only; an empty initial data stream skips both reads. Fields are read in a fixed
        // order: an int team, then a long account ID only when m_HasCollectablePlayerID is set. A
        // failed read logs a warning and skips that broadcast.
        if (Network.isClient && !info.networkView.initialData.isEOF)
        {
            // Read in the team (shouldn't need to set another team, will be at instantiated object layer)
            int Team;
            if (info.networkView.initialData.TryRead<int>(out Team))
            {
                Messenger<int>.Broadcast(gameObject, "SetTeam", ref Team);
            }
            else
            {
                Debug.LogWarning("Failed to get team info from NetworkInstantiate");
            }

            if (m_HasCollectablePlayerID)
            {
                long EndAccountID;
                if (info.networkView.initialData.TryRead<long>(out EndAccountID))
                {
                    Messenger<long>.Broadcast(gameObject, "SetCollectablePlayer", ref EndAccountID);
                }
                else
                {
                    Debug.LogWarning("Failed to get endAccountID info from NetworkInstantiate");
                }
            }
        }
    }

    public void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, "SetDestroyFlag", OnSetDestroyFlag);

        Messenger<NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
        Messenger<int>.AddListener(gameObject, "SetTeam", OnSetTeam);

        // SendOnce runs 0.1 seconds after enabling; CancelInvoke in OnDisable drops it if the
        // object is disabled sooner.
        Invoke("SendOnce", 0.1f);
    }

    public void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, "SetDestroyFlag", OnSetDestroyFlag);

        Messenger<NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
        Messenger<int>.RemoveListener(gameObject, "SetTeam", OnSetTeam);

        CancelInvoke();
    }

    #endregion

    #region Event Handlers

    public void OnListenForPlayer(ref NetworkPlayerWrapper Player, ref bool Enabled)
    {
        // Sends the current snapshot to the new player only. With a networkView this goes through
        // the SPV RPC; otherwise it is sent as a spawn aimed at that player, but only once the
        // broadcast create has gone out. Before that, the create in OnSetTeam reaches everyone.
        if (Network.isServerOrCellServer && Enabled)
        {
            byte[] data;
            GetOneOffData(out data);

            if (null != networkView)
            {
                NetworkManager.RPC(networkView, "SPV", Player.np, data);
            }
            else if (null != NetworkObject.sm_Self && m_SentCreate)
            {
                NetworkObject.sm_Self.ClientSpawnOneOff(gameObject, m_UniqueID, m_Team, data, Player.np);
            }
        }
    }

    public void OnSetTeam(ref int Team)
    {
        m_Team = Team;

        // The first team assignment on the server sends the create for objects without a view;
        // later calls only update m_Team.
        if (Network.isServerOrCellServer && !m_SentCreate && null == networkView && null != NetworkObject.sm_Self)
        {
            m_SentCreate = true;

            byte[] data;
            GetOneOffData(out data);
            // Passes NetworkPlayer.unassigned where OnListenForPlayer passes a specific player.
            NetworkObject.sm_Self.ClientSpawnOneOff(gameObject, m_UniqueID, Team, data, NetworkPlayer.unassigned);
        }
    }

    #endregion

    #region Generic Methods

    void SendOnce()
    {
        // Sends the same snapshot as an update rather than a create: to all other peers by RPC, or
        // through ClientUpdateOneOff with NetworkPlayer.unassigned.
        if (Network.isServerOrCellServer)
        {
            byte[] data;
            GetOneOffData(out data);

            // Update older systems
            if (null != networkView)
            {
                NetworkManager.RPC(networkView, "SPV", RPCMode.Others, data);
            }
            else if (null != NetworkObject.sm_Self)
            {
                NetworkObject.sm_Self.ClientUpdateOneOff(m_UniqueID, data, NetworkPlayer.unassigned);
            }
        }
    }

    [UnityEngine.RPC]
    void SPV(byte[] data)
    {
        // Make sure our connection is good
        if (!Network.isClient || Network.status != NetworkStatus.Connected)
        {
            return;
        }
        UpdateFromOneOffData(data);
    }

    /// <summary>
    /// Layout is position, then rotation only if m_IncludeRotation is set, then velocity only if a
    /// non-kinematic rigidbody is attached. DeserializeOneOff and UpdateFromOneOffData read the
    /// fields in this same order under the same conditions.
    /// </summary>
    void GetOneOffData(out byte[] data)
    {
        // One offs really only need TWO message to be sent for most of our object
        //  One to create the object with Server owned variables (2 Vector3s, 1 Quaternion)
        //  Another to confirm anything else
        //  - We dont need to send over the Scale, because it is already sent with the Instantiate

        BitStream stream = new BitStream(null, 0, 0, true, false);
        stream.Write(transform.position);     // Write through a built in function
        if (m_IncludeRotation)
        {
            stream.Write(transform.rotation);     // Write through a built in function
        }

        if (null != rigidbody && !rigidbody.isKinematic)
        {
            stream.Write(rigidbody.velocity);
        }

        // The stream's _data buffer is handed back as the payload.
        data = stream._data;
    }

    /// <summary>
    /// Decodes a payload without touching the object; fields absent from the layout come back as
    /// Quaternion.identity or Vector3.zero. The local m_IncludeRotation and rigidbody decide what
    /// is read, so they must match the sender's.
    /// </summary>
    public void DeserializeOneOff(byte[] data, out Vector3 position, out Quaternion rotation, out Vector3 velocity ) 
    {
        // The bit count is the byte length times 8; for example, 24 bytes gives 192 bits.
        BitStream stream = new BitStream(data, 0, data.Length * 8, false, false);

        position = stream.Read<Vector3>();
        if (m_IncludeRotation)
        {
            rotation = stream.Read<Quaternion>();
        }
        else
        {
            rotation = Quaternion.identity;
        }

        if (null != rigidbody && !rigidbody.isKinematic)
        {
            velocity = stream.Read<Vector3>();
        }
        else
        {
            velocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Writes a payload straight into the transform and rigidbody; fields absent from the layout
    /// leave the current rotation or velocity unchanged.
    /// </summary>
    public void UpdateFromOneOffData(byte[] data)
    {
        BitStream stream = new BitStream(data, 0, data.Length * 8, false, false);

        transform.position = stream.Read<Vector3>();     // Read through a built in function
        if (m_IncludeRotation)                          // Position/Rotation
        {
            transform.rotation = stream.Read<Quaternion>();     // Read through a built in function
        }

        if (null != rigidbody && !rigidbody.isKinematic)
        {
            rigidbody.velocity = stream.Read<Vector3>();
        }
    }

    // Utility methods

    public void OnSetDestroyFlag(ref bool DestroyFlag)
    {
        m_DestroyFlag = DestroyFlag;
    }

    public void SetUniqueID(int NewID)
    {
        m_UniqueID = NewID;
    }

    public int GetUniqueID()
    {
        return m_UniqueID;
    }
    #endregion
}
