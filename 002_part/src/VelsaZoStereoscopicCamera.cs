/*
 * Drives one eye's camera in the stereoscopic rig. It slides the camera sideways by a position
 * offset and rebuilds its view matrix, including a skew, before rendering. It also gives the
 * camera one half-width strip of the screen.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class VelsaZoStereoscopicCamera : MonoBehaviour
{
    private Transform m_Transform = null;
    private Camera m_Camera = null;

    private float m_PixelRectXOffset = 0.0f;
    private float m_PositionOffset = 0.0f;
    private float m_Skew = 0.0f;

    public void Awake()
    {
        m_Transform = transform;
        m_Camera = camera;
    }

    public void PrepareForRender(float Aspect, float PositionOffset, float Skew)
    {
        SetPositionOffset(PositionOffset);

        SetSkew(Skew);

        if (Aspect != m_Camera.aspect)
        {
            m_Camera.aspect = Aspect;
        }

        Matrix4x4 WTV = m_Transform.worldToLocalMatrix;
        // Negating the Z row turns the left-handed local space into the right-handed,
        // negative-Z-forward view space that worldToCameraMatrix expects.
        WTV.SetRow(2, -WTV.GetRow(2));

        Matrix4x4 InvSkew = Matrix4x4.identity;
        // Pre-multiplying shears view-space x by depth: x' = x - skew * z.
        InvSkew[0, 2] = -m_Skew;

        WTV = InvSkew * WTV;

        m_Camera.worldToCameraMatrix = WTV;
    }

    public void SetPixelRectXOffset(float PixelRectXOffset)
    {
        m_PixelRectXOffset = PixelRectXOffset;
        // Each eye gets half the screen width at full height, and the x offset picks the half.
        m_Camera.pixelRect = new Rect(m_PixelRectXOffset, 0.0f, Screen.width * 0.5f, (float)Screen.height);
    }

    public void SetPositionOffset(float PositionOffset)
    {
        m_PositionOffset = PositionOffset;
        m_Transform.localPosition = new Vector3(m_PositionOffset, 0.0f, 0.0f);
    }

    public float GetPositionOffset()
    {
        return m_PositionOffset;
    }

    public void SetSkew(float Skew)
    {
        // Stored only; it reaches the view matrix at the next PrepareForRender.
        m_Skew = Skew;
    }

    public float GetSkew()
    {
        return m_Skew;
    }
}
