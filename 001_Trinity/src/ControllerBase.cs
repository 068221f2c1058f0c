/*
 * Turns a press that lands on this object's collider, as seen through the first UI camera, into a
 * stream of positions for subclasses. Each frame, Update either follows the one touch (or held
 * left mouse button) it has already captured or, if none is captured, looks for a new one whose
 * ray hits the collider. The captured point is converted by GetRelativePoint into an offset from
 * the collider's screen centre, measured in units of its screen half-width, and passed to the
 * virtual ScreenTouched. The finger id in m_CurrentTouchId, which is -1 when nothing is captured,
 * is the state that carries from frame to frame.
 */
using UnityEngine;

[RequireComponent( typeof(Collider) )]
public class ControllerBase : MonoBehaviour
{
    protected Camera                    m_UICamera;
    protected Vector3                   m_ColliderExtents   = Vector3.zero;

    protected Collider                  m_Collider;

    protected bool                      m_ProcessTouch;
    /// <summary>
    /// -1 means nothing is captured. In mouse mode the captured id is always 0.
    /// </summary>
    protected int                       m_CurrentTouchId    = -1;

    protected bool                      m_IsDoubleTap;
    protected Transform                 m_Transform;

    protected Vector2                   m_StartingTouchPosition;

    protected Vector3                   m_CenterScreenCoords        = Constants.Infinity;
    protected Vector3                   m_ExtentsScreenCoords       = Constants.Infinity;



    private void Awake()
    {
        m_Collider          = collider; 
        m_Transform         = transform;
    
        // The extents come from the world bounds at Awake and are not refreshed later.
        m_ColliderExtents   = m_Collider.bounds.extents;

        m_ProcessTouch      = GlobalSettings.UseTouch();
        
        if ( m_ProcessTouch )
        {
            Input.multiTouchEnabled = true;
        }
    }
        
    // Cache the UI Camera as soon as we can
    protected void UpdateUICamera()
    {
        if ( null != m_UICamera )
        {
            return;
        }

        // m_UICamera stays null while there is no UIManager or it has no cameras, which keeps
        // Update idle until one appears.
        if ( UIManager.Exists() && ( UIManager.instance.uiCameras.Length > 0 ) )
        {
            m_UICamera  = UIManager.instance.uiCameras[ 0 ].camera;
        }
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        UpdateUICamera();

        if ( ( null != m_UICamera )  && ( GlobalSettings.GetMobileJoystick() ) )
        {
            // In mouse mode the held left button counts as one touch at index 0, so releasing the
            // button makes touchCount 0 and the index check below frees the capture.
            int touchCount              = m_ProcessTouch                    ?   Input.touchCount         :
                                          Input.GetMouseButton(0)           ?   1                        : 0;

            // Special case when we are currently handling some input
            if ( m_CurrentTouchId != -1 )
            {
                int fingerIndex         = m_ProcessTouch                    ?    GetTouchIndexByFingerId(m_CurrentTouchId) : 0;
                // The check is also true when the finger id is no longer among the current
                // touches, because GetTouchIndexByFingerId then returns -1. A frame that frees the
                // capture neither reports a point nor searches for a new touch; the search starts
                // on the next frame.
                if ( ( fingerIndex < 0 ) || ( fingerIndex >= touchCount ) )
                {
                    // We must have ended up with a new number of touches so we can't find the index corresponding to this touch.
                    m_CurrentTouchId = -1;
                }
                else 
                {
                    // Make sure the corresponding touch is okay
                    if ( m_ProcessTouch )
                    {
                        Touch touch             = Input.GetTouch( fingerIndex );
                        if ( ( touch.phase == TouchPhase.Canceled ) || ( touch.phase == TouchPhase.Ended ) )
                        {
                            // Our controlling touch has finished
                            m_CurrentTouchId    = -1;
                        }
                        else
                        {
                            // The double-tap flag is set only on touch devices while a touch is
                            // held, and it keeps its last value after the capture ends.
                            m_IsDoubleTap       = ( touch.tapCount > 1 );
                        }
                    }

                    if ( -1 != m_CurrentTouchId )
                    {
                        // Once a touch is captured, its point is reported every frame even after
                        // the finger slides off the collider; only ending the touch releases it.
                        Vector3 MousePositionOnScreen   = GetTouchPosition( fingerIndex );
                        Vector3 relativePoint           = GetRelativePoint( MousePositionOnScreen );

                        ScreenTouched( relativePoint );
                        return;
                    }
                }
            }
            else
            {
                // Touches are tried in index order and the first one whose ray hits the collider
                // is captured, so a second finger on the control is ignored while the first one
                // holds it.
                for ( int t = 0; t< touchCount; t++ )
                {
                    Vector3 MousePositionOnScreen   = GetTouchPosition( t );       

                    Ray controllerRay             = m_UICamera.ScreenPointToRay( MousePositionOnScreen );
                    RaycastHit hitInfo;

                    // Collider.Raycast tests only this collider, so other objects in front of it
                    // do not block the hit.
                    if ( m_Collider.Raycast( controllerRay, out hitInfo, Mathf.Infinity ) )
                    {
                        Vector3 relativePoint           = GetRelativePoint( MousePositionOnScreen );

                        ScreenTouched( relativePoint );

                        m_CurrentTouchId                = m_ProcessTouch                    ?   Input.GetTouch( t ).fingerId :
                                                                                                0;
                        break;
                    }
                }
            }
        }
    }


    protected Vector3 GetTouchPosition( int touchIndex )
    {
        Vector3 touchPosition;
        if ( m_ProcessTouch )
        {
            Vector2                     touchPosition2  = Input.GetTouch( touchIndex).position;
            touchPosition = new Vector3( touchPosition2.x, touchPosition2.y, 0.0f );
        }
        else
        {
            touchPosition = Input.mousePosition;
        }
        VelsaZoUtilities.GetStereoscopicCameraScreenPosition( ref touchPosition );
        return touchPosition;

    }

    protected Vector3 GetRelativePoint( Vector3 MousePosition )
    {
        // The centre and half-size are computed once, on the first call, and later moves of the
        // object or the camera are not picked up.
        if ( Constants.Infinity == m_CenterScreenCoords )
        {
            Vector3         center              = m_Collider.bounds.center;
            m_CenterScreenCoords                = m_UICamera.WorldToScreenPoint( center );
            // Projecting the centre plus the extents and subtracting the projected centre gives
            // the half-size in pixels; for example, a projected x of 450 against a centre x of 400
            // gives 50.
            m_ExtentsScreenCoords               = m_UICamera.WorldToScreenPoint( m_ColliderExtents + center ) - m_CenterScreenCoords;
        }
        // Both axes are divided by the horizontal half-width. With a centre at (400, 300) and a
        // half-width of 50, a press at (450, 325) gives x = 1 and y = 0.5.
        return ( MousePosition - m_CenterScreenCoords ) / m_ExtentsScreenCoords.x;
    }


    /// <summary>
    /// This hook is empty here. The offset passed to it is not clamped, so a captured finger
    /// dragged outside the collider gives values beyond plus or minus 1.
    /// </summary>
    protected virtual void ScreenTouched( Vector3 relativePosition )
    {
    }
    


    /// <summary>
    /// Gets the index of the touch by specified finger identifier.
    /// </summary>
    /// <returns>The touch by finger identifier.</returns>
    /// <param name="fingerID">Finger identifier.</param>
    protected int GetTouchIndexByFingerId( int fingerID )
    {
        // The method returns -1 when no current touch has that finger id, and Update treats -1 as
        // the touch having gone away.
        int result = -1;

        for ( int i = 0; i < Input.touchCount; ++i )
        {
            if ( Input.GetTouch( i ).fingerId == fingerID )
            {
                result = i;
                break;
            }
        }

        return result;
    }

}
