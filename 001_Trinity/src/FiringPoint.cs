/*
 * Answers a "GetFiringPoint" query on its object: while enabled, it writes itself into the reply
 * when the requested name matches m_FiringPointName.
 */
using UnityEngine;

public class FiringPoint : MonoBehaviour
{
    public string m_FiringPointName;

    void OnEnable()
    {
        Messenger<string, GameObject>.AddListener(base.gameObject, "GetFiringPoint", OnGetFiringPoint);
    }

    void OnDisable()
    {
        Messenger<string, GameObject>.RemoveListener(base.gameObject, "GetFiringPoint", OnGetFiringPoint);
    }

    void OnGetFiringPoint(ref string PointName, ref GameObject PointObject)
    {
        // On a mismatch the ref argument is left untouched, so another listener can fill it in.
        if (PointName == m_FiringPointName)
        {
            PointObject = this.gameObject;
        }
    }
}
