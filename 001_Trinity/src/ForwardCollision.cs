/*
 * Forwards each collision and trigger callback this object receives to m_ObjToForward through
 * SendMessage, using the same method name and argument. A script on another object can then react
 * to this object's colliders. Nothing is sent while no target is set. DontRequireReceiver means a
 * target without the matching method raises no error.
 */
using UnityEngine;

public class ForwardCollision : MonoBehaviour {
  public GameObject m_ObjToForward;

  public void OnCollisionEnter(Collision CollisionInfo) {
    if(null != m_ObjToForward) {
      m_ObjToForward.SendMessage("OnCollisionEnter", CollisionInfo, SendMessageOptions.DontRequireReceiver);
    }
  }

  public void OnCollisionStay(Collision CollisionInfo) {
    if(null != m_ObjToForward) {
      m_ObjToForward.SendMessage("OnCollisionStay", CollisionInfo, SendMessageOptions.DontRequireReceiver);
    }
  }

  public void OnCollisionExit(Collision CollisionInfo) {
    if(null != m_ObjToForward) {
      m_ObjToForward.SendMessage("OnCollisionExit", CollisionInfo, SendMessageOptions.DontRequireReceiver);
    }
  }


  void OnTriggerEnter(Collider other) {
    if(null != m_ObjToForward) {
      m_ObjToForward.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
    }
  }

  void OnTriggerStay(Collider other) {
    if(null != m_ObjToForward) {
      m_ObjToForward.SendMessage("OnTriggerStay", other, SendMessageOptions.DontRequireReceiver);
    }
  }

  void OnTriggerExit(Collider other) {
    if(null != m_ObjToForward) {
      m_ObjToForward.SendMessage("OnTriggerExit", other, SendMessageOptions.DontRequireReceiver);
    }
  }
}
