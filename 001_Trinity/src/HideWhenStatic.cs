using UnityEngine;

/// <summary>
/// Shows its label when the pointer is over its collider or its value changes. After
/// m_StaticTimeThreshold seconds without either, it fades over m_StaticFadeTime seconds and then
/// hides.
/// </summary>
public class HideWhenStatic : MonoBehaviour 
{
	//--------------------------------------------------------------------------------------

	private SpriteText m_SpriteText;			//------//	SpriteText component
	private PackedSprite m_PackedSprite;		//------//	PackedSprite component
	/// <summary>
	/// Captured once in Awake. Fades scale this value, so a native alpha of 0.8 fades from 0.8 down
	/// to 0.
	/// </summary>
	private float m_SpriteTextNativeAlpha; 		//------//	SpriteText native alpha
	private float m_PackedSpriteNativeAlpha;	//------//	PackedSprite native alpha

	private Timer m_StaticTimer;				//------//	Static timeout
	private Timer m_StaticFadeTimer; 			//------//	Static fade time

	public float m_StaticTimeThreshold = 1.0f;	//------//	Time before starting to fade out.
	/// <summary>
	/// Awake clamps this to at least 0.0001. It is the divisor of the fade ratio, so it must never
	/// be zero.
	/// </summary>
	public float m_StaticFadeTime = 1.0f;		//------//	Time to fade out over

	//--------------------------------------------------------------------------------------
	
	public virtual void Awake()
	{
		// Get the SpriteText component on this object
		m_SpriteText = gameObject.GetComponent<SpriteText>();
		if (null != m_SpriteText)
		{
			// Save the current alpha 
			m_SpriteTextNativeAlpha = m_SpriteText.color.a;
		}

		// Get the PackedSprite component on this object
		m_PackedSprite = gameObject.GetComponent<PackedSprite>();
		if (null != m_PackedSprite)
		{
			// Save the current alpha
			m_PackedSpriteNativeAlpha = m_PackedSprite.color.a;
		}

		// Clamp the static time to a minimum nonzero value
		m_StaticTimeThreshold = Mathf.Max(m_StaticTimeThreshold, 0.0001f);

		// Clamp the static fade time to a minimum nonzero value
		m_StaticFadeTime = Mathf.Max(m_StaticFadeTime, 0.0001f);

		// Create the static timer, the period after which the object starts to fade out 
		m_StaticTimer = new Timer(m_StaticTimeThreshold, true);

		// Create the fade timer, the period over which the object fades out
		m_StaticFadeTimer = new Timer(m_StaticFadeTime, true);

		// Hide the fadeable, and set its alpha scalar to zero
		Hide(true);
		// Starts hidden and fully transparent. The first mouse-over or value change brings it to
		// full native alpha.
		SetAlphaScalar(0.0f);
	}

	//--------------------------------------------------------------------------------------
	
	public void OnEnable()
	{
		// A value change re-shows the label and restarts the countdown, the same as a mouse-over.
		Messenger.AddListener(gameObject, MsgKeys.ValueChanged, OnChanged);
	}

	//--------------------------------------------------------------------------------------
	
	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.ValueChanged, OnChanged);
	}

	//--------------------------------------------------------------------------------------

	public virtual void Update()
	{
		// Check if the mouse has become static over the object collider
		CheckForMouseOver();

		// Time-dependant updates to runtime fade values
		UpdateHideWhenStatic();
	}	

	//--------------------------------------------------------------------------------------

	public virtual void Hide(bool Hide)
	{
		if (null != m_SpriteText)
		{
			m_SpriteText.Hide(Hide);
		}

		if (null != m_PackedSprite)
		{
			m_PackedSprite.Hide(Hide);
		}
	}

	//--------------------------------------------------------------------------------------

	private void SetAlphaScalar(float AlphaScalar)
	{
		if (null != m_SpriteText)
		{
			// get its current color
			Color color = m_SpriteText.color;
			
			// Set its alpha
			color.a = m_SpriteTextNativeAlpha * AlphaScalar;
			
			// Apply the change to the SpriteText
			m_SpriteText.SetColor(color);
		}
		
		if (null != m_PackedSprite)
		{
			// get its current color
			Color color = m_PackedSprite.color;
			
			// Set its alpha
			color.a = m_PackedSpriteNativeAlpha * AlphaScalar;
			
			// Apply the change to the PackedSprite
			m_PackedSprite.SetColor(color);
		}
	}
	
	//--------------------------------------------------------------------------------------

	private void UpdateHideWhenStatic()
	{
		// Count down to start the object beginning to fade out 
		if (!m_StaticTimer.GetIsElapsed())
		{
			// tick down
			m_StaticTimer.Update(Time.deltaTime);

			// Entered only on the frame the delay elapses. Resetting the fade timer here starts
			// the fade in the same frame's code below.
			if ( m_StaticTimer.GetIsElapsed() )
			{
				// if the timer has elapsed, reset the fade timer
				// so that the object starts fading out.
				m_StaticFadeTimer.Reset();
			}
		}
		
		// Count down to fade out the object
		if (!m_StaticFadeTimer.GetIsElapsed())
		{
			// tick down
			m_StaticFadeTimer.Update(Time.deltaTime);

			// set the alpha scalar appropriately
			SetAlphaScalar(m_StaticFadeTimer.GetRemaining() / m_StaticFadeTimer.GetLength());

			// Alpha scalar is remaining/length, e.g. 0.25 remaining of 1.0 gives a quarter of
			// native alpha. At zero, hide as well.
			if ( m_StaticFadeTimer.GetIsElapsed() )
			{
				Hide( true );
			}
		}
	}

	//--------------------------------------------------------------------------------------

	private void ShowIfHideWhenStatic()
	{
		// reset the 'delay' timer
		m_StaticTimer.Reset();

		// fast-forward the fade timer, since there's no fade out time.
		m_StaticFadeTimer.Elapse();
		
		// unhide
		Hide(false);
		
		// set the alpha scalar appropriately
		SetAlphaScalar(1.0f);
	}
	
	//--------------------------------------------------------------------------------------
	
	private void OnChanged()
	{
		ShowIfHideWhenStatic();
	}
	
	//--------------------------------------------------------------------------------------
	
	private void CheckForMouseOver()
	{
		// Mouse testing needs a collider, a SpriteText and its render camera. An object with only
		// a PackedSprite is shown only by value changes.
		if (null != collider && null != m_SpriteText && null != m_SpriteText.RenderCamera)
		{
			// get the current mouse position, and make it a 3D vector
			Vector3 mousePosition = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
			
			// make a ray that passes through the camera position and the mouse position
			Ray mouseRay = m_SpriteText.RenderCamera.ScreenPointToRay(mousePosition);
			
			// test whether it intersects with the collider volume
			RaycastHit hitInfo;
			if (collider.Raycast(mouseRay, out hitInfo, Mathf.Infinity))
			{
				// This runs every frame the pointer ray hits the collider, restarting the delay.
				// Fading begins only m_StaticTimeThreshold seconds after the pointer leaves.
				ShowIfHideWhenStatic();
			}
		}
	}

	//--------------------------------------------------------------------------------------
}
