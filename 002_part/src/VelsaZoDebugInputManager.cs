/*
 * Lets a developer drive a stereoscopic camera rig from mouse and keyboard, once per frame in
 * LateUpdate. When camera movement is enabled, the mouse turns the rig and the movement axes fly
 * it relative to its own facing. While the rig reports a split view, held keys nudge its tuning
 * values: the manual position offset and skew, or the auto-camera values if the rig says
 * auto-camera is in use. Each change is read from the rig, shifted by a fixed increment and
 * written back.
 */
using UnityEngine;


public class VelsaZoDebugInputManager : MonoBehaviour {

    /// <summary>
    /// Pitch limits in degrees, so mouse look cannot tip the rig over the vertical.
    /// </summary>
    private const float s_LocalEulerAngleXMin = -60.0f;
    private const float s_LocalEulerAngleXMax = 60.0f;

    public VelsaZoStereoscopicCameras m_StereoscopicCameras;
    public bool m_EnableCameraMove = false;
    public float m_CameraTranslateSpeed = 1.0f;
    public float m_CameraRotateSpeed = 1.0f;
    public float m_SkewIncrement = 0.001f;
    public float m_PositionOffsetIncrement = 0.001f;
    public float m_AutoCamSeparationIncrement = 0.001f;
    public float m_AutoCamScreenWidthIncrement = 0.1f;
    public float m_AutoCamCameraRatioIncrement = 0.01f;
    public float m_DBANuIncrement = 0.01f;

    /// <summary>
    /// Orientation is accumulated here rather than read back from the transform, because Unity
    /// reports localEulerAngles in 0..360, so a pitch of -10 would come back as 350 and clamp
    /// wrongly.
    /// </summary>
    private Vector3 m_LocalEulerAngles = Vector3.zero;

    public void LateUpdate()
    {
        HandleInput();
    }

    private void HandleInput()
    {
        if (null != m_StereoscopicCameras)
        {
            if (m_EnableCameraMove)
            {
                // Mouse Y is negated because a positive X rotation pitches down. Example: Mouse X
                // of 2, speed 1, deltaTime 0.02 adds 0.04 degrees of yaw.
                m_LocalEulerAngles += new Vector3(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X"), 0.0f) * m_CameraRotateSpeed * Time.deltaTime;
                // C# % keeps the sign, so a yaw of -370 wraps to -10 rather than 350.
                m_LocalEulerAngles.y = m_LocalEulerAngles.y % 360.0f;
                // Example: an accumulated pitch of -75 is clamped to -60.
                m_LocalEulerAngles.x = Mathf.Clamp(m_LocalEulerAngles.x, s_LocalEulerAngleXMin, s_LocalEulerAngleXMax);
                m_StereoscopicCameras.gameObject.transform.localEulerAngles = m_LocalEulerAngles;
                // Space.Self makes forward and strafe follow the rig's current facing, and there
                // is no vertical movement.
                m_StereoscopicCameras.gameObject.transform.Translate(m_CameraTranslateSpeed * Input.GetAxis("Horizontal") * Time.deltaTime, 0.0f, m_CameraTranslateSpeed * Input.GetAxis("Vertical") * Time.deltaTime, Space.Self);
            }

            // All tuning keys are ignored unless the rig is split.
            if (m_StereoscopicCameras.GetIsSplit())
            {
                if (!m_StereoscopicCameras.GetIsUsingAutoCam())
                {
                    if (Input.GetKey(KeyCode.I))
                    {
                        m_StereoscopicCameras.SetPositionOffset(m_StereoscopicCameras.GetPositionOffset() - m_PositionOffsetIncrement);
                    }
                    else if (Input.GetKey(KeyCode.O))
                    {
                        m_StereoscopicCameras.SetPositionOffset(m_StereoscopicCameras.GetPositionOffset() + m_PositionOffsetIncrement);
                    }
                    else if (Input.GetKey(KeyCode.K))
                    {
                        m_StereoscopicCameras.SetSkew(m_StereoscopicCameras.GetSkew() - m_SkewIncrement);
                    }
                    else if (Input.GetKey(KeyCode.L))
                    {
                        m_StereoscopicCameras.SetSkew(m_StereoscopicCameras.GetSkew() + m_SkewIncrement);
                    }
                }
                else
                {
                    // Keys work in pairs, the first lowering and the second raising: R/T minimum
                    // separation, F/G maximum separation, V/B screen width, Y/U camera ratio, H/J
                    // DBANu.
                    if (Input.GetKey(KeyCode.R))
                    {
                        m_StereoscopicCameras.SetAutoCamMinSeparation(m_StereoscopicCameras.GetAutoCamMinSeparation() - m_AutoCamSeparationIncrement);
                    }
                    else if (Input.GetKey(KeyCode.T))
                    {
                        m_StereoscopicCameras.SetAutoCamMinSeparation(m_StereoscopicCameras.GetAutoCamMinSeparation() + m_AutoCamSeparationIncrement);
                    }
                    else if (Input.GetKey(KeyCode.F))
                    {
                        m_StereoscopicCameras.SetAutoCamMaxSeparation(m_StereoscopicCameras.GetAutoCamMaxSeparation() - m_AutoCamSeparationIncrement);
                    }
                    else if (Input.GetKey(KeyCode.G))
                    {
                        m_StereoscopicCameras.SetAutoCamMaxSeparation(m_StereoscopicCameras.GetAutoCamMaxSeparation() + m_AutoCamSeparationIncrement);
                    }
                    else if (Input.GetKey(KeyCode.V))
                    {
                        m_StereoscopicCameras.SetAutoCamScreenWidth(m_StereoscopicCameras.GetAutoCamScreenWidth() - m_AutoCamScreenWidthIncrement);
                    }
                    else if (Input.GetKey(KeyCode.B))
                    {
                        m_StereoscopicCameras.SetAutoCamScreenWidth(m_StereoscopicCameras.GetAutoCamScreenWidth() + m_AutoCamScreenWidthIncrement);
                    }
                    else if (Input.GetKey(KeyCode.Y))
                    {
                        m_StereoscopicCameras.SetAutoCamCameraRatio(m_StereoscopicCameras.GetAutoCamCameraRatio() - m_AutoCamCameraRatioIncrement);
                    }
                    else if (Input.GetKey(KeyCode.U))
                    {
                        m_StereoscopicCameras.SetAutoCamCameraRatio(m_StereoscopicCameras.GetAutoCamCameraRatio() + m_AutoCamCameraRatioIncrement);
                    }
                    else if (Input.GetKey(KeyCode.H))
                    {
                        m_StereoscopicCameras.SetDBANu(m_StereoscopicCameras.GetDBANu() - m_DBANuIncrement);
                    }
                    else if (Input.GetKey(KeyCode.J))
                    {
                        m_StereoscopicCameras.SetDBANu(m_StereoscopicCameras.GetDBANu() + m_DBANuIncrement);
                    }
                }
            }
        }
    }
}
