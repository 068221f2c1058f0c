/*
 * When m_ForceState is set, assigns one fixed state to every listed element at start and redraws
 * those that are active and enabled.
 */
using UnityEngine;
using ForgeState = ForgeElement.State;

public class ForgeElementList : MonoBehaviour 
{
    public ForgeElement[] m_ElementList;
    public bool m_ForceState;
    public ForgeState m_ElementState;

	// Use this for initialization
	void Start () 
    {
        if (m_ForceState)
        {
            foreach (ForgeElement element in m_ElementList)
            {
                element.ElementState = m_ElementState;
                if (element.gameObject.activeInHierarchy && element.enabled)
                {
                    element.UpdateVisualState();
                }
            }
        }
	}
}
