/*
 * Pins this object to a screen anchor, either the centre or an edge on each axis, plus a pixel
 * offset, converted to world space through the UI camera. Each Offsets entry applies once the
 * screen is at least its threshold size, so the layout can differ by resolution. LateUpdate
 * repositions the object when the screen size, fullscreen flag or orthographic size changes.
 */
using UnityEngine;

public class FixedScreenUI : MonoBehaviour 
{	
	[System.Serializable]
	public class Offsets
	{
		public enum ScreenRelativeX { CENTER, LEFT_EDGE, RIGHT_EDGE };
		public enum ScreenRelativeY { CENTER, TOP_EDGE, BOTTOM_EDGE };
		
		public ScreenRelativeX _screenRelativeX;
		public ScreenRelativeY _screenRelativeY;

		public Vector2 _screenSizeThreshold = Vector2.zero;
		/// <summary>
		/// x and y are pixels from the chosen anchor; z is passed to ScreenToWorldPoint as the
		/// depth.
		/// </summary>
		public Vector3 _pixelOffset = Vector3.zero;
	}
	
	/// <summary>
	/// Can be set in the inspector; if left null, the first UIManager UI camera is used.
	/// </summary>
	public Camera 		_uiCamera;
	public Offsets[]	_offsets = new Offsets[0];
	
	protected Vector2 _screenSize;
	protected bool	_fullScreen;
	protected float _orthographicSize;
	
	void Start()
	{
		CheckCamera();
		
		_screenSize	= new Vector2(Screen.width, Screen.height);
		_fullScreen	= Screen.fullScreen;
		
		if (null != _uiCamera)
		{
			_orthographicSize = _uiCamera.orthographicSize;
		}
		
		UpdatePosition();
	}
	
	void LateUpdate ()
	{	
		if (!CheckCamera())
		{
			return;
		}
		
		if (Screen.width != _screenSize.x || Screen.height != _screenSize.y || Screen.fullScreen != _fullScreen || _orthographicSize != _uiCamera.orthographicSize)
		{
			_screenSize	= new Vector2(Screen.width, Screen.height);
			_fullScreen	= Screen.fullScreen;
			_orthographicSize = _uiCamera.orthographicSize;
			UpdatePosition();
		}
	}
	
	private void UpdatePosition()
	{
		if (!CheckCamera())
		{
			return;
		}
		
		//Determine offsets for current screen size.
		Offsets.ScreenRelativeX relativeX= Offsets.ScreenRelativeX.CENTER;
		Offsets.ScreenRelativeY relativeY = Offsets.ScreenRelativeY.CENTER;
		Vector3 offset = Vector3.zero;
		bool found = false;
		// Later matches overwrite earlier ones, so the last entry that fits wins, and if none fits
		// the last entry is used. For example, thresholds (0,0) then (1024,768) on a 1280x720
		// screen pick the first, because 720 is below 768. With no entries the object sits at the
		// screen centre.
		for (int index = 0; index < _offsets.Length; ++index)
		{
			if ((_offsets[index]._screenSizeThreshold.x <= Screen.width && _offsets[index]._screenSizeThreshold.y <= Screen.height)
				|| (!found && index == (_offsets.Length - 1)))
			{
				relativeX = _offsets[index]._screenRelativeX;
				relativeY = _offsets[index]._screenRelativeY;
				offset = _offsets[index]._pixelOffset;				
				found = true;	
			}
		}
		
		// set origin at specified position relative to screen position
		Vector3 screenPoint = offset;
		switch(relativeX)
		{
			case Offsets.ScreenRelativeX.CENTER:
				screenPoint.x += Screen.width * 0.5f;
				break;
			
			case Offsets.ScreenRelativeX.LEFT_EDGE: // nothing to do
				break;

			case Offsets.ScreenRelativeX.RIGHT_EDGE:
				screenPoint.x += Screen.width;
				break;
		}
		
		switch(relativeY)
		{
			case Offsets.ScreenRelativeY.CENTER:
				screenPoint.y += Screen.height * 0.5f;
				break;
			
			case Offsets.ScreenRelativeY.TOP_EDGE:
				screenPoint.y += Screen.height;
				break;
			
			case Offsets.ScreenRelativeY.BOTTOM_EDGE: // nothing to do
				break;
		}
		
		Vector3 fixedScreenPosition = _uiCamera.ScreenToWorldPoint(screenPoint);
		// The world point is written to localPosition, so this expects a parent that adds no
		// transform of its own.
		transform.localPosition = fixedScreenPosition;
	}

	private bool CheckCamera()
	{
		if (null == _uiCamera)
		{
			_uiCamera = UIManager.Exists() && UIManager.instance.uiCameras.Length > 0 ? UIManager.instance.uiCameras[0].camera : null;
		}
		
		return null != _uiCamera;
	}
}
