using UnityEngine;

public class MoveToMouse : MonoBehaviour {

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
      Vector3 mousePos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
      // This runs every frame, so the object stays on the stereoscopic mouse point.
      transform.position = mousePos;
	}
}
