using UnityEngine;

/// <summary>
/// The stereo rig: holds the stereo settings and, while split, gives each eye half the screen and
/// its view for the frame (left eye at -offset, right eye at +offset, skews mirrored). Un-split,
/// both eyes see the whole screen from the rig's centre.
/// </summary>
public class VelsaZoStereoscopicCameras : MonoBehaviour
{
    public VelsaZoStereoscopicCamera m_LeftCamera;
    public VelsaZoStereoscopicCamera m_RightCamera;
    public bool m_IsSplit = true;
    public bool m_UseAutoCam = false;
    public float m_PositionOffset = 0.03f;
    public float m_Skew = 0.0f;
    public float m_AutoCamMinSeparation = 0.01f;
    public float m_AutoCamMaxSeparation = 0.05f;
    public float m_AutoCamScreenWidth = 1.0f;
    public float m_AutoCamCameraRatio = 1.0f;
    public float m_DBANu = 1.0f;

    public void LateUpdate()
    {
        if (null == m_LeftCamera || null == m_RightCamera)
        {
            return;
        }

        if (!m_IsSplit)
        {
            foreach (VelsaZoStereoscopicCamera Eye in new[] { m_LeftCamera, m_RightCamera })
            {
                Eye.camera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                Eye.PrepareForRender((float)Screen.width / Screen.height, 0.0f, 0.0f);
            }
            return;
        }

        float PositionOffset = m_PositionOffset;
        float Skew = m_Skew;
        if (m_UseAutoCam)
        {
            // The auto camera converges the eyes on the screen's plane, as far ahead as a viewer sits
            // from the screen (ScreenWidth * CameraRatio), and parts them by DBANu times 1/30 of that
            // distance (the 1/30 rule of stereo photography), kept between the min and max separation.
            float Convergence = m_AutoCamScreenWidth * m_AutoCamCameraRatio;
            PositionOffset = Mathf.Clamp(m_DBANu * Convergence / 30.0f, m_AutoCamMinSeparation, m_AutoCamMaxSeparation) * 0.5f;
            Skew = PositionOffset / Convergence;
        }

        // Each eye's aspect is that of its half of the screen.
        float Aspect = (Screen.width * 0.5f) / Screen.height;
        m_LeftCamera.SetPixelRectXOffset(0.0f);
        m_RightCamera.SetPixelRectXOffset(Screen.width * 0.5f);
        m_LeftCamera.PrepareForRender(Aspect, -PositionOffset, -Skew);
        m_RightCamera.PrepareForRender(Aspect, PositionOffset, Skew);
    }

    public bool GetIsSplit() { return m_IsSplit; }
    public bool GetIsUsingAutoCam() { return m_UseAutoCam; }

    public float GetPositionOffset() { return m_PositionOffset; }
    public void SetPositionOffset(float Value) { m_PositionOffset = Value; }
    public float GetSkew() { return m_Skew; }
    public void SetSkew(float Value) { m_Skew = Value; }
    public float GetAutoCamMinSeparation() { return m_AutoCamMinSeparation; }
    public void SetAutoCamMinSeparation(float Value) { m_AutoCamMinSeparation = Value; }
    public float GetAutoCamMaxSeparation() { return m_AutoCamMaxSeparation; }
    public void SetAutoCamMaxSeparation(float Value) { m_AutoCamMaxSeparation = Value; }
    public float GetAutoCamScreenWidth() { return m_AutoCamScreenWidth; }
    public void SetAutoCamScreenWidth(float Value) { m_AutoCamScreenWidth = Value; }
    public float GetAutoCamCameraRatio() { return m_AutoCamCameraRatio; }
    public void SetAutoCamCameraRatio(float Value) { m_AutoCamCameraRatio = Value; }
    public float GetDBANu() { return m_DBANu; }
    public void SetDBANu(float Value) { m_DBANu = Value; }
}
