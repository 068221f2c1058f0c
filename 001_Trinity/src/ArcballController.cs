/*
 * Spins this object like a trackball from touch drags, then lets the spin coast and decay.
 * ScreenTouched turns each drag step into a rotation axis and speed, and Update applies that spin
 * every frame and damps it. The touch and activity fields are static, so every instance shares
 * them and other code can read them through the static properties. OnEnable also shows or hides
 * the control according to the mobile joystick setting.
 */
using UnityEngine;

public class ArcballController : ControllerBase
{
    private const int kNoTouchId = -1;

    protected static bool m_IsActive = false;
    public static bool IsActive { get { return m_IsActive; } }

    protected static bool m_InUse = false;
    public static bool InUse { get { return m_InUse; } }

    protected static bool m_Grabbing = false;

    public float damping = 0.9f;		// can slow down the rotation 
    public float speed = 0.1f;		// pixels of movement to angles
    public float maxvelocity = 100.0f;	// max velocity of rotation

    protected Vector3 rotationAxis;
    protected float angularVelocity = 0.0f; //current velocity
    protected static Vector2 m_LastTouchPoint = Vector2.zero;
    protected static Vector2 m_LastTouchDirection = Vector2.zero;
    public static Vector2 LastTouchDirection { get { return m_LastTouchDirection; } }
    protected static float m_LastTouchMagnitude = 0.0f;
    public static float LastTouchMagnitude { get { return m_LastTouchMagnitude; } }

    void OnEnable()
    {
        m_IsActive = true;
        Messenger<bool>.AddListener(gameObject, "MobileJoystick", OnMobileJoystick);

        // Applies the current setting right away instead of waiting for the next "MobileJoystick"
        // message.
        bool enabled = GlobalSettings.GetMobileJoystick();
        OnMobileJoystick(ref enabled);
    }

    void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, "MobileJoystick", OnMobileJoystick);

        m_IsActive = false;
    }

    void OnMobileJoystick(ref bool enabled)
    {
        Utilities.HideAllRecursively(gameObject, !enabled);
    }

    protected override void Update()
    {
        base.Update();

        // The base class clears the touch id on release, so the next touch is treated as a fresh
        // grab.
        if (m_CurrentTouchId == kNoTouchId)
        {
            m_Grabbing = false;
        }

        if (angularVelocity > 0.0f)
        {
            m_InUse = true;
            // smoothly slow it down
            transform.Rotate(rotationAxis, angularVelocity * Time.deltaTime * Mathf.Rad2Deg);
            // Decays geometrically each frame and snaps to zero once at or below 0.01, so coasting
            // ends. For example, 5 with damping 0.9 becomes 4.5, then 4.05, and so on.
            angularVelocity = (angularVelocity > 0.01f) ? angularVelocity * damping : 0.0f;

            // While coasting, the reported magnitude is the spin speed capped at 1 instead of the
            // drag length.
            m_LastTouchMagnitude = Mathf.Min(angularVelocity, 1.0f);
        }
        else
        {
            m_InUse = false;
        }
    }

    protected override void ScreenTouched(Vector3 relativePosition)
    {
        // calculate velocity
        if (m_Grabbing)
        {
            Vector2 panelPosition = new Vector2(relativePosition.x, relativePosition.y);           
            Vector2 delta = panelPosition - m_LastTouchPoint;

            m_LastTouchMagnitude = delta.magnitude;

            // A zero-length step keeps the previous direction, which avoids a divide by zero.
            if (m_LastTouchMagnitude > float.Epsilon)
            {
                m_LastTouchDirection = delta / m_LastTouchMagnitude;
            }

            // For example, a 50 pixel step at speed 0.1 gives 5 rad/s, capped at maxvelocity.
            angularVelocity = Mathf.Min(m_LastTouchMagnitude * this.speed, this.maxvelocity);

            // The cross product with the screen normal gives (y, -x, 0), an axis perpendicular to
            // the drag in the screen plane. A rightward drag (1,0) rotates about (0,-1,0).
            rotationAxis = Vector3.Cross(new Vector3(m_LastTouchDirection.x, m_LastTouchDirection.y, 0.0f), new Vector3(0.0f, 0.0f, 1.0f));
        }

        m_Grabbing = true;
        m_LastTouchPoint = new Vector2(relativePosition.x, relativePosition.y);
    }
}
