/*
 * Scales this object uniformly with the first UI camera's orthographic size, relative to the scale
 * it had in Awake, and checks for changes in LateUpdate. Nothing happens until both that camera
 * and its CameraAspectRatio are found.
 */
using UnityEngine;

public class FixScaleForUI : MonoBehaviour
{
	protected Camera _uiCamera;
	protected CameraAspectRatio _aspectRatio;
	protected float _orthographicSize;
	protected Vector3 _originalScale;
	
	void Awake()
	{
		_originalScale = transform.localScale;
	}
	
	void Start()
	{
		if (CheckCamera())
		{
			_orthographicSize = _uiCamera.orthographicSize;
			Resize();
		}
	}
	
	void LateUpdate()
	{
		if (!CheckCamera())
		{
			return;
		}
		
		if (_orthographicSize != _uiCamera.orthographicSize)
		{
			_orthographicSize = _uiCamera.orthographicSize;
			Resize();
		}
	}
	
	private void	Resize()
	{
		if (null != _aspectRatio)
		{
			// Example: a size of 7.5 over an OriginalOrthoSize of 5 times a HeightScaleModifier of
			// 1.5 gives 1, the original scale; a size of 15 doubles it.
			float scale = _orthographicSize / (_aspectRatio.OriginalOrthoSize * _aspectRatio.HeightScaleModifier);
			transform.localScale = new Vector3(scale * _originalScale.x, scale * _originalScale.y, scale * _originalScale.z);
		}
	}
	
	private bool CheckCamera()
	{
		if (null == _uiCamera)
		{
			_uiCamera = UIManager.Exists() && UIManager.instance.uiCameras.Length > 0 ? UIManager.instance.uiCameras[0].camera : null;
			if (null != _uiCamera)
			{
				// This is looked up only when the camera is first found, so a camera without the
				// component leaves CheckCamera false from then on.
				_aspectRatio = _uiCamera.GetComponent<CameraAspectRatio>();
			}
		}
	
		return null != _uiCamera && null != _aspectRatio;
	}
}
