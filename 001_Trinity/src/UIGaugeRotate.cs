/*
 * Rotates an object about its local z axis to show a value. It maps the value range linearly onto
 * an angle range and eases toward a target value over time with SmoothDamp.
 */
using UnityEngine;
using System.Collections;

public class UIGaugeRotate : MonoBehaviour
{
    public GameObject m_ObjToRotate = null;

    public float m_MinRotate        = 0.0f;
    public float m_MaxRotate        = 180.0f;
    public float m_MinValue         = 0.0f;
    public float m_MaxValue         = 1.0f;

    protected float m_StopValue = 0.0f;
    protected float m_StartValue = 0.0f;
    protected float m_CurValue = 0.0f;
    protected float m_RotateDuration = 0.0f;
    protected float m_StartTime = 0.0f;
    protected float m_RotateVelocity = 0.0f;

    public void BeginRotate(float start, float stop, float duration)
    {
        m_CurValue = m_StartValue = start;
        m_StopValue = stop;
        m_RotateDuration = duration;
        m_StartTime = Time.time;
        m_RotateVelocity = 0.0f;
        StartCoroutine(UpdateRotation());
    }

    IEnumerator UpdateRotation()
    {
        SetRotationFromValues();
        // Loops each frame until the current value is within float.Epsilon of the target; the
        // duration serves as SmoothDamp's smooth time.
        while(Mathf.Abs(m_CurValue - m_StopValue) > float.Epsilon)
        {
            yield return null;
            m_CurValue = Mathf.SmoothDamp(m_CurValue, m_StopValue, ref m_RotateVelocity, m_RotateDuration);
            SetRotationFromValues();
        }
    }

    void SetRotationFromValues()
    {
        if(null != m_ObjToRotate)
        {
            Vector3 angles = m_ObjToRotate.transform.localEulerAngles;
            // Example: mapping values 0 to 1 onto 0 to 180 degrees, a value of 0.25 gives 45
            // degrees.
            angles.z = (m_CurValue - m_MinValue)/ (m_MaxValue - m_MinValue) * (m_MaxRotate - m_MinRotate) + m_MinRotate;
            m_ObjToRotate.transform.localEulerAngles = angles;
        }
    }
}
