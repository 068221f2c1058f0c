/*
 * Keeps this orthographic camera fitted to a target aspect of m_width by m_height and scales it
 * further on tall screens. Awake records the starting orthographic size. Update recomputes the
 * size whenever the aspect changes or, with height scaling on, the screen height changes.
 * HeightScaleModifier exposes the aspect factor.
 */
using UnityEngine;
using QuavaVo.Localization;

[RequireComponent (typeof (Camera))]
public class CameraAspectRatio : MonoBehaviour
{
    public float m_width = 4.0f;
    public float m_height = 2.5f;
    public float m_fixScaleAboveHeight = 600;
    public float m_fixScaleBelowHeight = 900;
    protected float m_fixScaleSizeModifier = 0.45f;
    public bool m_dontFixScaleOnMobile = true;
    protected float m_heightScaleModifier = 1.0f;

    public float HeightScaleModifier { get { return m_heightScaleModifier; } }
    public bool m_ignoreOnMobile = false;
    protected Camera _camera;
    protected float _aspect;
    protected float _height;
    protected float _originalOrthoSize;

    public float OriginalOrthoSize { get { return _originalOrthoSize; } }

    void Awake()
    {
        _camera = camera;
        if (null != _camera)
        {
            _originalOrthoSize = _camera.orthographicSize;
            _aspect = _camera.aspect;
            _height = Screen.height;
            UpdateAspectRatio();
        }
    }

    void Update()
    {
        if (null != _camera)
        {
            float aspect = _camera.aspect;
            if (aspect != _aspect || (m_fixScaleAboveHeight > 0.0f && _height != Screen.height))
            {
                _aspect = aspect;
                _height = Screen.height;
                UpdateAspectRatio();
            }
        }
    }

    void UpdateAspectRatio()
    {
        float targetAspect = m_width / m_height;
        m_heightScaleModifier = 1.0f;
        if (_aspect < targetAspect)
        {
            // Narrower screens widen the view. Example: target 4 / 2.5 = 1.6 with aspect 1.25
            // gives 1.28 times the original size. Wider screens keep a factor of 1.
            m_heightScaleModifier = targetAspect / _aspect;
        }
        float size = _originalOrthoSize * m_heightScaleModifier;
        if (m_fixScaleAboveHeight > 0.0f && _height > m_fixScaleAboveHeight)
        {
            if (!m_dontFixScaleOnMobile || !PlatformExtraInfo.IsMobile(true))
            {
                // The growth is capped by (m_fixScaleBelowHeight - m_fixScaleAboveHeight) /
                // m_fixScaleAboveHeight * (1 - 0.45). With 600 and 900, an 800 pixel screen gives
                // 200 / 600 * 0.55 ≈ 0.18, and any height of 900 or more gives 0.275.
                float scaleModifier = (Mathf.Min(m_fixScaleBelowHeight, _height) - m_fixScaleAboveHeight) / m_fixScaleAboveHeight * (1 - m_fixScaleSizeModifier);
                size += size * scaleModifier;
            }
        }

        if (_camera.orthographicSize != size)
        {
            // On mobile with m_ignoreOnMobile set, the size is computed but never applied.
            if (!m_ignoreOnMobile || !PlatformExtraInfo.IsMobile(true))
            {
                _camera.orthographicSize = size;
            }
        }
    }
}
