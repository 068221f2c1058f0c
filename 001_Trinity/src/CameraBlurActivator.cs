/*
 * Ties a blur behind m_PanelListener to its show and dismiss transitions. Both bring-in
 * transitions start a blur just in front of this object's depth. Both dismiss transitions end that
 * blur when they finish. m_reference holds the tag returned by the blur owner, and -1 when none is
 * held.
 */
using UnityEngine;

public class CameraBlurActivator : MonoBehaviour
{
    public UIPanel m_PanelListener;
    protected int m_reference = -1;

    void Awake()
    {
        if (null != m_PanelListener)
        {
            EZTransition transition = m_PanelListener.GetTransition(UIPanelManager.SHOW_MODE.BringInForward);
            if (transition != null)
            {
                // Each transition is checked because a panel may not have it. Only the bring-in
                // start and dismiss end handlers do any work.
                transition.AddTransitionStartDelegate(OnBringInStart);
                transition.AddTransitionEndDelegate(OnBringInEnd);
            }
            transition = m_PanelListener.GetTransition(UIPanelManager.SHOW_MODE.BringInBack);
            if (transition != null)
            {
                transition.AddTransitionStartDelegate(OnBringInStart);
                transition.AddTransitionEndDelegate(OnBringInEnd);
            }
            transition = m_PanelListener.GetTransition(UIPanelManager.SHOW_MODE.DismissForward);
            if (transition != null)
            {
                transition.AddTransitionStartDelegate(OnDismissStart);
                transition.AddTransitionEndDelegate(OnDismissEnd);
            }
            transition = m_PanelListener.GetTransition(UIPanelManager.SHOW_MODE.DismissBack);
            if (transition != null)
            {
                transition.AddTransitionStartDelegate(OnDismissStart);
                transition.AddTransitionEndDelegate(OnDismissEnd);
            }
        }
    }

    public void OnBringInStart(EZTransition EZTFinished)
    {
        // Invoke with zero delay schedules DelayedBlur instead of running it inside this
        // transition callback.
        Invoke("DelayedBlur", 0.0f);
    }

    void DelayedBlur()
    {
        // Ends any blur still held, so a second bring-in without a dismiss does not leave an extra
        // tag.
        if (m_reference >= 0)
        {
            Messenger<int>.BroadcastToAllListeners("EndCameraBlur", ref m_reference);
        }
        // The blur sits 0.001 in front of this object's z. The listener writes the new tag back
        // into m_reference through the ref argument.
        float zP = transform.position.z - 0.001f;
        Messenger<float, int>.BroadcastToAllListeners("BeginCameraBlur", ref zP, ref m_reference);
    }

    public void OnBringInEnd(EZTransition EZTFinished)
    {
    }

    public void OnDismissStart(EZTransition EZTFinished)
    {
    }

    public void OnDismissEnd(EZTransition EZTFinished)
    {
        if (m_reference >= 0)
        {
            Messenger<int>.BroadcastToAllListeners("EndCameraBlur", ref m_reference);
            m_reference = -1;
        }
    }
}
