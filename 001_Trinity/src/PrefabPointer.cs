/*
 * Stores a reference to a prefab so objects can report which prefab they came from and be compared
 * by it.
 */
using UnityEngine;

public class PrefabPointer : MonoBehaviour
{
	public GameObject m_Prefab;

	public void SetPrefab( GameObject Prefab )
	{
		m_Prefab = Prefab;
	}

	public static void SetPrefab( GameObject Obj, GameObject Prefab )
	{
		// Objects without a PrefabPointer are left unchanged.
		PrefabPointer prefabPointer = Obj.GetComponent< PrefabPointer >();
		if ( null != prefabPointer )
		{
			prefabPointer.SetPrefab( Prefab );
		}
	}

	public int GetPrefabInstanceID()
	{
		return m_Prefab.GetInstanceID();
	}

	public string GetPrefabName()
	{
		return m_Prefab.name;
	}

	public GameObject GetPrefab()
	{ 
		return m_Prefab;
	}

	public bool Is( PrefabPointer TestPrefabPointer )
	{
		// Two pointers match when their prefabs share an instance ID; both must have a prefab set.
		return GetPrefabInstanceID() == TestPrefabPointer.GetPrefabInstanceID();
	}
}
