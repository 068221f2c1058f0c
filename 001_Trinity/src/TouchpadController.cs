/*
 * Publishes the latest touch through static fields, so other code can read it without a reference
 * to this instance. The ScreenTouched override records each touch, and Update clears all of it
 * once m_CurrentTouchId is -1. OnEnable and OnDisable set the IsActive flag and manage the
 * MobileJoystick subscription.
 */
using UnityEngine;

public class TouchpadController : ControllerBase
{
    protected static bool m_IsActive = false;
    public static bool IsActive { get { return m_IsActive; } }

    protected static bool m_InUse = false;
    public static bool InUse { get { return m_InUse; } }

    protected static Vector2 m_LastTouchPoint = Vector2.zero;
    protected static Vector2 m_LastTouchDirection = Vector2.zero;
    public static Vector2 LastTouchDirection { get { return m_LastTouchDirection; } }
    protected static float m_LastTouchMagnitude = 0f;
    public static float LastTouchMagnitude { get { return m_LastTouchMagnitude; } }
    protected static bool m_InReverse = false;
    public static bool IsReverse { get { return m_InReverse; } }


	private void OnEnable()
	{
		m_IsActive = true;

        Messenger<bool>.AddListener(gameObject, "MobileJoystick", OnMobileJoystick);
        
        bool enabled = GlobalSettings.GetMobileJoystick();
        // Applies the stored setting right away instead of waiting for a MobileJoystick message.
        OnMobileJoystick(ref enabled);
	}   

	private void OnDisable()
	{
        Messenger<bool>.RemoveListener(gameObject, "MobileJoystick", OnMobileJoystick);

		m_IsActive = false;
	}    

    private void OnMobileJoystick(ref bool enabled)
    {
        Utilities.HideAllRecursively(gameObject, !enabled);
    }

    // Update is called once per frame
	protected override void Update ()
	{
		// The base update runs before the release check, which reads m_CurrentTouchId.
		base.Update();

		//handle the release equivalent
        if (m_CurrentTouchId == -1)
		{
		    m_InUse = false;
            m_LastTouchPoint = Vector2.zero;
            m_LastTouchDirection = Vector2.zero;
            m_LastTouchMagnitude = 0f;
            m_InReverse = false;
        }
	}

    protected override void ScreenTouched(Vector3 relativePosition)
    {
        m_InUse = true;

        // A double tap puts the touch into reverse until the touch is released.
        m_InReverse = m_IsDoubleTap;

        m_LastTouchPoint = new Vector2(relativePosition.x, relativePosition.y);
        m_LastTouchMagnitude = m_LastTouchPoint.magnitude;
        // Guards the division: a touch of (3,4) gives magnitude 5 and direction (0.6,0.8). A touch
        // at exactly zero keeps the previous direction.
        if (m_LastTouchMagnitude > float.Epsilon)
        {
            m_LastTouchDirection = m_LastTouchPoint/m_LastTouchMagnitude;
        }        
    }
}
