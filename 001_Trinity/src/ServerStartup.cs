/*
 * Destroys the Camera on this object at start unless m_UseCamera is set; without a Camera, nothing
 * happens.
 */
using UnityEngine;

public class ServerStartup : MonoBehaviour {
    public bool m_UseCamera = false;

	// Use this for initialization
	void Start () {
        if (!m_UseCamera)
        {
            Camera cam = GetComponent<Camera>();
            if (null != cam)
            {
                Destroy(cam);
                Debug.Log("Camera destroyed");
            }
        }
	}	
}
