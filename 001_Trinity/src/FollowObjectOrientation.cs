using UnityEngine;

public class FollowObjectOrientation : MonoBehaviour {
  public GameObject FollowObject;

	// Update is called once per frame
	void Update () {
    if(FollowObject != null) {
      // Copies local rotation, so world orientations match only when both parents share one.
      transform.localRotation = FollowObject.transform.localRotation;
    }
	}
}
