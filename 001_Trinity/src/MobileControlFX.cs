/*
 * Creates one instance each of the click-to-move and target effect prefabs when the component
 * starts, and hands those instances out through the getters so other code can place or show them.
 */
using UnityEngine;

public class MobileControlFX : MonoBehaviour
{
    public GameObject m_ClickToMoveFX;
    public GameObject m_TargetObjectFX;
    private GameObject m_ClickToMoveObject = null;
    private GameObject m_TargetObject = null;

	public void Start() 
    {
        if (m_ClickToMoveFX != null)
        {
            m_ClickToMoveObject = (GameObject)GameObject.Instantiate(m_ClickToMoveFX);
        }
        if (m_TargetObjectFX != null)
        {
            m_TargetObject = (GameObject)GameObject.Instantiate(m_TargetObjectFX);
        }
	}

    
    /// <summary>
    /// Returns null before Start has run or when no prefab was assigned.
    /// </summary>
    public GameObject GetClickToMoveObject()
    {
        return m_ClickToMoveObject;
    }
    public GameObject GetTargetedObject()
    {
        return m_TargetObject;
    }
}
