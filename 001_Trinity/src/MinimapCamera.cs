/*
 * Hands this object's camera, with its stationary flag, to "SetupMinimapCamera" listeners at
 * Start, and while enabled answers GetMinimapCamera requests by writing that camera into the ref
 * argument.
 */
using UnityEngine;

public class MinimapCamera : MonoBehaviour
{
	private bool m_Stationary = false;
	
	void Start()
	{
		var camera = this.camera;
		Messenger<Camera, bool>.BroadcastToAllListeners
			(
			"SetupMinimapCamera", 
			ref camera,
			ref m_Stationary
			);
	}
	
	void OnEnable()
	{
		Messenger<Camera>.AddListener(gameObject, MsgKeys.GetMinimapCamera, OnGetMinimapCamera);
	}
	
	void OnDisable()
	{
		Messenger<Camera>.RemoveListener(gameObject, MsgKeys.GetMinimapCamera, OnGetMinimapCamera);
	}
	
	void OnGetMinimapCamera(ref Camera minimapCamera)
	{
		minimapCamera = this.camera;
	}
}
