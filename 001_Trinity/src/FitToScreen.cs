/*
 * Stretches a SpriteRoot, and a BoxCollider on the same object if one exists, to cover the screen
 * in world units of the first UI camera registered with UIManager. Start fits it once. LateUpdate
 * fits it again whenever the screen width, height, fullscreen flag or camera orthographic size
 * differs from the values cached at the last fit. The camera is looked up lazily, so no fit
 * happens until UIManager has one, and the lookup is retried each frame.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRoot))]
public class FitToScreen : MonoBehaviour
{
	public bool m_FitX = true;
	public bool m_FitY = true;
	
	protected SpriteRoot _sprite;
	protected BoxCollider _collider;
	protected Camera _uiCamera;
	
	protected Vector2 _screenSize;
	protected bool	_fullScreen;
	protected float _orthographicSize;
	
	void Awake()
	{
		_sprite = GetComponent (typeof(SpriteRoot)) as SpriteRoot;
		_collider = GetComponent<BoxCollider>();
	}
	
	void Start()
	{
		_screenSize	= new Vector2(Screen.width, Screen.height);
		_fullScreen	= Screen.fullScreen;
		
		if(CheckCamera())
		{
			_orthographicSize = _uiCamera.orthographicSize;
			ResizeSprite();
		}
	}
	
	void LateUpdate()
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
			ResizeSprite();
		}
	}
	
	private void	ResizeSprite()
	{
		Vector3 spritePosition		= _sprite.transform.position;
		// Width and height come from the world point 10 pixels past the top-right corner, doubled.
		// This holds when the camera view is centred on world x=0, y=0; for example, a corner at
		// x=8.9 yields a width of 17.8.
		Vector3 screenSize			= _uiCamera.ScreenToWorldPoint(new Vector3(Screen.width + 10, Screen.height + 10, spritePosition.z));
		// set sprite's position again, in case it's on its own camera and it gets ruined by ScreenToWorldPoint()
		_sprite.transform.position = spritePosition;
		
		// An axis that is not being fitted keeps the sprite's current size.
		float width = m_FitX ? screenSize.x * 2 : _sprite.width;
		float height = m_FitY ? screenSize.y * 2 : _sprite.height;
	
		_sprite.SetSize (width, height);
		if (null != _collider)
		{
		    // Only x and y follow the sprite; the collider keeps its depth.
		    Vector3 colliderSize = _collider.size;
	        colliderSize.x = width;
	        colliderSize.y = height;
	        _collider.size = colliderSize;
		}
	}
	
	private bool	CheckCamera()
	{
		if (null == _uiCamera)
		{
			_uiCamera = UIManager.Exists() && UIManager.instance.uiCameras.Length > 0 ? UIManager.instance.uiCameras[0].camera : null;
		}
	
		return null != _uiCamera;
	}
}
