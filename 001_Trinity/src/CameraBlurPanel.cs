/*
 * Owns one shared blur panel under this camera and reference counts blur requests. BeginCameraBlur
 * returns a new tag and stores its depth, and EndCameraBlur drops a tag. IsCameraBlurActive
 * reports whether any tags remain. The panel is created or shown with the first tag, hidden when
 * none remain, and kept at the smallest stored depth.
 */
using UnityEngine;
using System.Collections.Generic;
using QuavaVo.Localization;

[RequireComponent(typeof(Camera))]
public class CameraBlurPanel : MonoBehaviour
{
    public GameObject m_BlurPanelPrefab;
    public GameObject m_BlurPanelInstance;
    protected int m_referenceTagCounter;
    /// <summary>
    /// Maps each tag to its requested z depth. The number of entries decides whether the panel is
    /// shown.
    /// </summary>
    protected Dictionary<int, float> m_blurRefs = new Dictionary<int, float>();
    public bool m_ExcludeOnMobile = true;

    void Awake()
    {
        Messenger<float, int>.AddListener(gameObject, "BeginCameraBlur", OnBeginCameraBlur);
        Messenger<int>.AddListener(gameObject, "EndCameraBlur", OnEndCameraBlur);
        Messenger<bool>.AddListener(gameObject, "IsCameraBlurActive", OnIsCameraBlurActive);
    }

    void OnDestroy()
    {
        Messenger<float, int>.RemoveListener(gameObject, "BeginCameraBlur", OnBeginCameraBlur);
        Messenger<int>.RemoveListener(gameObject, "EndCameraBlur", OnEndCameraBlur);
        Messenger<bool>.RemoveListener(gameObject, "IsCameraBlurActive", OnIsCameraBlurActive);
    }


    void OnBeginCameraBlur(ref float zDepth, ref int referenceTag)
    {
        // Tags come from an increasing counter, so each begin gets a distinct key for Add.
        referenceTag = m_referenceTagCounter++ ;

        m_blurRefs.Add(referenceTag, zDepth);
        // On mobile with exclusion on, the tag is still stored, so IsCameraBlurActive reports true
        // while no panel is shown.
        if (m_ExcludeOnMobile && PlatformExtraInfo.IsMobile(true))
        {
            return;
        }

        // Only the first active request creates or reactivates the panel; later requests only move
        // it.
        if (m_blurRefs.Count == 1)
        {
            if (null == m_BlurPanelInstance)
            {
                if (null == m_BlurPanelPrefab)
                {
                    Debug.LogError("Missing Blur Panel Prefab on Camera " + name);
                    return;
                }
                m_BlurPanelInstance = Instantiate(m_BlurPanelPrefab) as GameObject;
                m_BlurPanelInstance.transform.parent = transform;
                m_BlurPanelInstance.transform.position = Vector3.zero;
                m_BlurPanelInstance.transform.rotation = Quaternion.identity;
                m_BlurPanelInstance.transform.localScale = m_BlurPanelPrefab.transform.localScale;
            }
            else
            {
                m_BlurPanelInstance.SetActive(true);
            }
        }

        if (null != m_BlurPanelInstance)
        {
            m_BlurPanelInstance.transform.position = new Vector3(0, 0, GetHighestZ());
        }
    }

    void OnEndCameraBlur(ref int referenceTag)
    {
        // Remove ignores a tag that is not present.
        m_blurRefs.Remove(referenceTag);
        if (m_blurRefs.Count == 0)
        {
            if (null != m_BlurPanelInstance)
            {
                m_BlurPanelInstance.SetActive(false);
            }
        }
        else if (null != m_BlurPanelInstance)
        {
            m_BlurPanelInstance.transform.position = new Vector3(0, 0, GetHighestZ());
        }
    }


    void OnIsCameraBlurActive(ref bool isActive)
    {
        isActive = m_blurRefs.Count > 0;
    }

    /// <summary>
    /// Returns the smallest stored depth, or float.MaxValue when empty. Example: depths 5.0 and 3.2
    /// give 3.2.
    /// </summary>
    float GetHighestZ()
    {
        float highest = float.MaxValue;
        foreach(float value in m_blurRefs.Values)
        {
            if(value < highest)
            {
                highest = value;
            }
        }
        return highest;
    }
}
