/*
 * Turns a mouse drag that starts on this object's collider into rotation deltas, broadcast each
 * frame as a "DragToRotate" message with m_DragLabel so listeners can tell the sources apart. A
 * drag begins when a ray from the first UI camera hits the collider. It ends when the button is
 * released or, if m_DragMustStayOverCollider is set, when the pointer leaves the collider.
 */
using UnityEngine;

public class DragToRotate : MonoBehaviour
{
    protected Camera m_UICamera;
    protected Collider m_Collider;
    protected bool m_Dragging;
    protected Vector3 m_LastMousePosition = Vector3.zero;
    protected float m_RotatePower = 400f;
    public string m_DragLabel = string.Empty;
    public bool m_DragMustStayOverCollider = false;
    public bool m_ClickMustOriginateOverCollider = false;

    void Awake()
    {
        m_Collider = collider;
    }
	
    protected void UpdateUICamera()
    {
        // The camera is looked up each frame until one is found, since UIManager may not exist or
        // have cameras yet.
        if (null != m_UICamera) return;
        if (UIManager.Exists() && UIManager.instance.uiCameras.Length > 0)
            m_UICamera = UIManager.instance.uiCameras[0].camera;
    }
	
    protected Vector3 GetTouchPosition()
    {
        Vector3 touchPosition = Input.mousePosition;
        VelsaZoUtilities.GetStereoscopicCameraScreenPosition(ref touchPosition);
        return touchPosition;
    }

    protected void Update()
    {
        UpdateUICamera();
        if (null != m_UICamera && null != m_Collider)
        {
            if (Input.GetMouseButton(0))
            {
                Vector3 touchPosition = GetTouchPosition();
                if (!m_Dragging)
                {
                    // With this flag a drag can start only on the frame the button goes down, so
                    // holding the button and sliding onto the collider does not start one.
                    if (m_ClickMustOriginateOverCollider && !Input.GetMouseButtonDown(0))
                    {
                        return;
                    }

                    Ray ray = m_UICamera.ScreenPointToRay(touchPosition);
                    RaycastHit rh;
                    if (m_Collider.Raycast(ray, out rh, Mathf.Infinity))
                    {
                        m_Dragging = true;
                        m_LastMousePosition = touchPosition;
                    }
                }
                else
                {
                    if (m_DragMustStayOverCollider)
                    {
                        Ray ray = m_UICamera.ScreenPointToRay(touchPosition);
                        RaycastHit rh;
                        if (!m_Collider.Raycast(ray, out rh, Mathf.Infinity))
                        {
                            m_Dragging = false;
                            return;
                        }
                    }

                    Vector3 deltaPos = touchPosition - m_LastMousePosition;
                    m_LastMousePosition = touchPosition;

                    if (deltaPos.sqrMagnitude > 0.0f)
                    {
                        // Deltas are scaled by screen size, so a full-width drag gives 400 on x; a
                        // 100 pixel move on an 800 pixel wide screen gives 50.
                        Vector2 deltaVec = new Vector2(deltaPos.x / Screen.width * m_RotatePower,
                                                        deltaPos.y / Screen.height * m_RotatePower);

                        Messenger<string, Vector2>.BroadcastToAllListeners("DragToRotate", ref m_DragLabel, ref deltaVec);
                    }
                }
            }
            else
            {
                m_Dragging = false;
            }
        }
    }
}
