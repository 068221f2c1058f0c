using UnityEngine;
using uLink;

/// <summary>
/// Trigger that moves entering objects to the exit transform, playing effects at both ends.
/// </summary>
public class Teleporter : uLink.MonoBehaviour {
  public Transform exit;
  public bool ignoreHeight = false;
  public bool m_onlyTeleportPlayers = false;
  public BasicEffect m_StartTeleportEffect;
  public BasicEffect m_EndTeleportEffect;

  private static Transform last = null;
  protected int m_Team = -1;

  void Start() {
    // The team stays -1 if no listener on this object answers.
    Messenger<int>.Broadcast(this.gameObject, "GetTeam", ref m_Team);
  }

  virtual public void OnTriggerEnter(Collider other) {
    // prevent death loop by catching original enter
    // and preventing exit from triggering entry
    if (exit == last) {
      return;
    }

    if(m_onlyTeleportPlayers) {
      Player player = null;
      player = other.GetComponent<Player>();
      if(player==null) {
        return;
      }
    }

    // this is the original event
    TeleportToExit(other);
  }

  virtual public void OnTriggerExit(Collider other) {
    // when leaving as a result of a successful warp,
    // clear last so that enter can recognize origin
    if (exit == last) {
      last = null;
    }
  }

  protected void TeleportToExit(Collider other) {
    // remember for exit trigger
    last = transform;

    // if we were this gate nothing would have happened because
    // our value for exit is set to null until it is calculated
    if (exit != null) {
      float speed = 0.0f;
      bool snap = false;

      Vector3 exitPos = exit.transform.position;
      // Tells the moved object its destination before it moves, with zero speed and no snap.
      Messenger<Vector3, float, bool>.Broadcast(other.gameObject, "Warped", ref exitPos, ref speed, ref snap);

      // On the server, a connected human player's ship is not moved here; the owning client is
      // told to teleport itself, and the return skips the move and effects. Bots and unowned
      // objects move on the server.
      if(uLink.Network.isServerOrCellServer) {
        PlayerNode owner=null;
        Messenger<PlayerNode>.Broadcast(other.gameObject, "GetPlayerNode", ref owner);
        if(null!=owner && !owner.m_IsBot && !owner.IsDisconnected() && owner.m_NetworkPlayer!=uLink.NetworkPlayer.unassigned) {
          NetworkManager.RPC(networkView, "TlprtExt", owner.m_NetworkPlayer);
          return;
        }
      }

      PlayEffectAt(m_StartTeleportEffect, this.gameObject, other.gameObject, m_Team);
      if(ignoreHeight) {
        Vector3 pos = exit.transform.position;
        // The object lands on the z = 0 plane.
        pos.z = 0.0f;
        other.transform.position = pos;
      } else {
        other.transform.position = exit.transform.position;
      }
      PlayEffectAt(m_EndTeleportEffect, exit.gameObject, other.gameObject, m_Team);
    }
  }

  public void SetExit(Transform exitTransform) {
    exit = exitTransform;
  }

  protected void PlayEffectAt(BasicEffect effect, GameObject portalObj, GameObject teleportedObj, int teamID) {
    // note* returns early if effect is null
    if (uLink.Network.isServerOrCellServer || null == effect) {
      return;
    }

    bool isLocalPlayer = false;
    if(null!=teleportedObj) {
      Messenger<bool>.Broadcast(teleportedObj, "GetIsLocalPlayer", ref isLocalPlayer);
    } else {
      // With no object to ask, the effect is treated as the local player's and is never culled.
      isLocalPlayer = true;
    }
    Vector3 effectPosition = portalObj.transform.position;
    if(isLocalPlayer || effect.m_DoNotCull || BasicEffect.CheckCulling(effect, effectPosition, portalObj)) { // only cull non-player planets
      BasicEffect newEffect = BasicEffect.GetEffect(effect, effectPosition, portalObj.transform.rotation);
      if (null != newEffect) {
        newEffect.m_TeamID = teamID;
        newEffect.Play(portalObj);
      }
    }
  }

  public void SetStartTeleportEffect(BasicEffect startEffect) {
    m_StartTeleportEffect = startEffect;
  }

  public void SetEndTeleportEffect(BasicEffect endEffect) {
    m_EndTeleportEffect = endEffect;
  }

  [UnityEngine.RPC]
  protected void TlprtExt() {
    // only run on local player
    if(!uLink.Network.isClient || uLink.Network.status!=uLink.NetworkStatus.Connected) {
      return;
    }

    GameObject playerShip = null;
    Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip",ref playerShip);
    if(null!=playerShip) {
      TeleportToExit(playerShip.collider);
    }
  }
}
