using UnityEngine;

/// <summary>
/// The stereo rig: holds the stereo settings and, while split, gives each eye half the screen and
/// its view for the frame (left eye at -offset, right eye at +offset, skews mirrored).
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
        if (!m_IsSplit || null == m_LeftCamera || null == m_RightCamera)
        {
            return;
        }

        // Each eye's aspect is that of its half of the screen.
        float Aspect = (Screen.width * 0.5f) / Screen.height;
        m_LeftCamera.SetPixelRectXOffset(0.0f);
        m_RightCamera.SetPixelRectXOffset(Screen.width * 0.5f);
        m_LeftCamera.PrepareForRender(Aspect, -m_PositionOffset, -m_Skew);
        m_RightCamera.PrepareForRender(Aspect, m_PositionOffset, m_Skew);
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
