using UnityEngine;

/// <summary>
/// Keeps the camera off while either screen side is 10 pixels or less, and restores the wanted
/// state once the screen grows back.
/// </summary>
public class CameraCrashPreventer : MonoBehaviour
{
	protected Camera m_Camera;	// Enable / Disable this camera
	
	protected bool m_CameraShouldBeEnabled = true;			// Cameras are randomly enabled and disabled, so we track what should be happening and handle it in update
	protected bool m_CameraScreenRenderOkay = true;			// Track is the screen size is valid
	
	void Awake()
	{
		m_Camera = camera;
		if( null == m_Camera )
		{
			Debug.LogError( "Object (" + name + ") has CameraCrashPreventer but no Camera!" );
			DestroyImmediate( this );
			return;
		}
		
		m_CameraShouldBeEnabled = m_Camera.enabled;
	}
		
	void Update()
	{
		m_CameraScreenRenderOkay = Screen.width > 10 && Screen.height > 10;	// Define valid screen size on update since it can change
		UpdateCameraEnableState();
	}
	
	void UpdateCameraEnableState()
	{
		InternalSetCameraEnabled( m_CameraShouldBeEnabled && m_CameraScreenRenderOkay );
	}
	
	void InternalSetCameraEnabled( bool enabled )
	{
		if( null != m_Camera && m_Camera.enabled != enabled )
		{
			m_Camera.enabled = enabled;
		}		
	}

	/// <summary>
	/// Cameras without this component are toggled directly. With it, the request is stored so the
	/// screen-size check still applies.
	/// </summary>
	public static void SetCameraEnabled( Camera cam, bool enabled ) 
	{
		CameraCrashPreventer ccp = cam.GetComponent<CameraCrashPreventer>();
		if( null != ccp )
		{
			ccp.m_CameraShouldBeEnabled = enabled;
			ccp.UpdateCameraEnableState();
		}
		else if( cam.enabled != enabled )
		{
			cam.enabled = enabled;
		}
	}
}
