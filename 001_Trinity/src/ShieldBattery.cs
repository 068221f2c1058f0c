/*
 * Represents one team's shield battery. It announces its creation on Start and its destruction
 * when its disable action runs, passing the shields lost. It answers count and ID lookup
 * broadcasts for its team. The server sends batteryID to clients through the ID RPC at start and
 * again to each player it begins listening for; clients store it and broadcast
 * ShieldBatteryUpdated.
 */
using UnityEngine;
using uLink;
using Network = uLink.Network;
using RPCMode = uLink.RPCMode;
using RPC = UnityEngine.RPC;

public class ShieldBattery : ActOnDisable {
    public int teamID;
    public float shieldsLostOnDestroy = -150.0f;
    public int batteryID = -1;
    
    protected override void OnDisableAction() {
        base.OnDisableAction();
        // shieldsLostOnDestroy is negative by default, so listeners receive -150 as the change.
        Messenger<int, float>.BroadcastToAllListeners(MsgKeys.ShieldBatteryDestroyed, ref teamID, ref shieldsLostOnDestroy);
    }

    public override void OnEnable() {
        // Listeners are added only while the inherited m_Enabled flag is false, and removed only
        // while it is true; both checks run before the base call.
        if (!m_Enabled) {
            Messenger<int, int>.AddListener(gameObject, MsgKeys.GetShieldBatteryCount, OnGetShieldBatteryCount);
            Messenger<int, int, ShieldBattery>.AddListener(gameObject, MsgKeys.GetShieldBatteryByID, OnGetShieldBatteryByID);
            Messenger<int>.AddListener(gameObject, MsgKeys.CapitalShieldsDown, OnCapitalShieldsDown);
            if (Network.isServerOrCellServer) {
                Messenger<NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
            }
        }
        base.OnEnable();
    }

    public override void OnDisable() {
        if (m_Enabled) {
            Messenger<int, int>.RemoveListener(gameObject, MsgKeys.GetShieldBatteryCount, OnGetShieldBatteryCount);
            Messenger<int, int, ShieldBattery>.RemoveListener(gameObject, MsgKeys.GetShieldBatteryByID, OnGetShieldBatteryByID);
            Messenger<int>.RemoveListener(gameObject, MsgKeys.CapitalShieldsDown, OnCapitalShieldsDown);
            if (Network.isServerOrCellServer) {
                Messenger<NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
            }
        }
        base.OnDisable();
    }

    public void Start() {
        Messenger<int>.BroadcastToAllListeners(MsgKeys.ShieldBatteryCreated, ref teamID);
        if (Network.isServerOrCellServer) {
            if (batteryID != -1) {
                // A batteryID of -1 means no ID, so nothing is sent.
                NetworkManager.RPC(networkView, "ID", RPCMode.Others, new object[] { batteryID });
            }
        }
    }

    /// <summary>
    /// Each battery on the asked team adds one to the caller's Count, so the caller must start it
    /// at 0.
    /// </summary>
    private void OnGetShieldBatteryCount(ref int Team, ref int Count) {
        if (Team == teamID) {
            ++Count;
        }
    }

    private void OnCapitalShieldsDown(ref int Team) {
        if (Team != teamID)
            return;
        ShieldEmitter.DestroyImmunityObjectsRecursively(this.transform);
    }

    private void OnGetShieldBatteryByID(ref int Team, ref int ID, ref ShieldBattery battery) {
        if ((Team == teamID) && (ID == batteryID)) {
            // The first match fills battery; a later match warns and replaces it, so the last
            // battery to answer is returned.
            if (null != battery) {
                Debug.LogWarning("There are multiple ShieldBatteries on the same team (" + Team + ") with the same ID! (" + ID + ")");
            }
            battery = this;
        }
    }

    /// <summary>
    /// Resends the ID to a player the server starts listening to, so players who join late also
    /// learn it.
    /// </summary>
    private void OnListenForPlayer(ref NetworkPlayerWrapper Player, ref bool Enabled) {
        if (Enabled) {
            if (batteryID != -1) {
                NetworkManager.RPC(networkView, "ID", Player.np, new object[] { batteryID });
            }

        }
    }

    [RPC]
    private void ID(int serverBatteryID) {
        // Servers already hold the authoritative ID.
        if (Network.isServerOrCellServer) {
            return;
        }

        batteryID = serverBatteryID;
        Messenger<int>.BroadcastToAllListeners(MsgKeys.ShieldBatteryUpdated, ref teamID);
    }
}
