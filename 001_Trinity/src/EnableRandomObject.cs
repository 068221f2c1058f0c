/*
 * Activates one randomly chosen object from the list at start; an empty list does nothing.
 */
using UnityEngine;

public class EnableRandomObject: MonoBehaviour
{
	public GameObject [] m_ObjectsToEnable;


	// Use this for initialization
	void Start () 
	{
		if(m_ObjectsToEnable.Length > 0)
		{
			int randomnum = Random.Range(0, m_ObjectsToEnable.Length);
			m_ObjectsToEnable[randomnum].SetActive(true);
		}
	}
}
