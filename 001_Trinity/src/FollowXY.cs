/*
 * In each LateUpdate, sets the world position to the starting local position plus the target's
 * world X and Y, so Z keeps its starting value; running in LateUpdate means movement made in
 * Update is already applied.
 */
using UnityEngine;

public class FollowXY : MonoBehaviour {
  public Transform m_FollowTarget = null;
  private Vector3 m_InitialOffset = Vector3.zero;

  public void Awake() {
    m_InitialOffset = transform.localPosition;
  }
  // Update is called once per frame
  public void LateUpdate() {
    FollowTarget();
  }

  private void FollowTarget() {
    if(null != m_FollowTarget) {
      Vector3 pos = m_InitialOffset;
      pos.x += m_FollowTarget.position.x;
      pos.y += m_FollowTarget.position.y;
      transform.position = pos;
    }
  }
}
