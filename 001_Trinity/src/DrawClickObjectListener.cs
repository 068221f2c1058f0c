/*
 * Drives the click-to-move marker from three messages. A new position shows the marker there and
 * halts any running animation. Releasing the mouse starts the animation from its first frame, and
 * arriving at the location hides the marker.
 */
using UnityEngine;

/// <summary>
/// Shows the click-to-move marker at the clicked position and plays its animation.
/// </summary>
[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(Renderer))]
public class DrawClickObjectListener : MonoBehaviour
{
    protected Animation m_Animation;
    protected Renderer m_Renderer;
    protected Transform m_Transform;

    public void Awake()
    {
        m_Animation = animation;
        m_Renderer = renderer;
        m_Transform = transform;

        // The marker stays hidden until the first click position arrives.
        ShowObject(false);
    }

    public void OnEnable()
    {
        Messenger<Vector3>.AddListener(gameObject, MsgKeys.UpdateClickToMovePosition, OnUpdateClickObject);
        Messenger.AddListener(gameObject, MsgKeys.UpdateClickToMovePositionArrived, OnArrivedAtLocation);
        Messenger.AddListener(gameObject, MsgKeys.MouseButtonReleased, OnMouseReleased);
    }

    public void OnDisable()
    {
        Messenger<Vector3>.RemoveListener(gameObject, MsgKeys.UpdateClickToMovePosition, OnUpdateClickObject);
        Messenger.RemoveListener(gameObject, MsgKeys.UpdateClickToMovePositionArrived, OnArrivedAtLocation);
        Messenger.RemoveListener(gameObject, MsgKeys.MouseButtonReleased, OnMouseReleased);
    }

    private void OnUpdateClickObject(ref Vector3 NewPostion)
    {
        // Show the object
        ShowObject(true);

        // set the position of our transform to the given position
        m_Transform.localPosition = NewPostion;

        // reset the animation if it is playing
        if (m_Animation.isPlaying)
        {
            // Sample applies the rewound first frame before Stop, so the marker is not left frozen
            // in a mid-animation pose.
            m_Animation.Rewind();
            m_Animation.Sample();
            m_Animation.Stop();
        }
    }

    private void OnMouseReleased()
    {
        // The animation always restarts from the beginning on release.
        m_Animation.Rewind();
        m_Animation.Sample();
        m_Animation.Play();
    }

    private void OnArrivedAtLocation()
    {
		ShowObject(false);
    }

    private void ShowObject(bool show)
    {
        // Only the renderer is toggled; the object and its listeners stay active.
        m_Renderer.enabled = show;
    }
}
