/*
 * Stops this camera's continuous rendering below a quality level, first rendering one more frame
 * by hand if the camera is enabled. The level is checked five seconds after Start and again on
 * each SetRenderQualityLevel message.
 */
using UnityEngine;

public class RenderTargetCamera : MonoBehaviour
{
	public int _minLevelForRenderUpdates = 3;			// render with this quality and above, otherwise stop rendering after one frame.
	
	protected Camera _camera;
	
	private void Awake()
	{
		_camera = camera;
	}

	private void OnEnable()
	{
		Messenger<int>.AddListener( gameObject, MsgKeys.SetRenderQualityLevel, OnSetRenderQualityLevel );
	}
	
	private void OnDisable()
	{
		Messenger<int>.RemoveListener( gameObject, MsgKeys.SetRenderQualityLevel, OnSetRenderQualityLevel );
	}

	private void Start()
	{
		this.Invoke( "RunOnce", 5.0f );
	}

	private void RunOnce()
	{
		int level = QualitySettings.GetQualityLevel();
		OnSetRenderQualityLevel( ref level );
	}
	
	private void OnSetRenderQualityLevel( ref int level )
	{
		if( null != _camera )
		{
			// With the default of 3, level 2 renders once and then disables the camera, and level
			// 3 or above enables it.
			if( level < _minLevelForRenderUpdates )
			{
				if( _camera.enabled )
				{
					_camera.Render();
				}
				CameraCrashPreventer.SetCameraEnabled( _camera, false );
			}
			else
			{
				CameraCrashPreventer.SetCameraEnabled( _camera, true );
			}
		}	
	}
}
