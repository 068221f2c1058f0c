/*
 * Stores the GameObject's instance ID in a public field during Awake.
 */
using UnityEngine;

public class InstanceID : MonoBehaviour
{

	public int m_InstanceID;
	
    public void Awake()
	{
		m_InstanceID = gameObject.GetInstanceID();
	}
}
