using UnityEngine;

/// <summary>
/// Creates one instance of each prefab in m_ChildPrefabs under this object when it starts (preview copies remove it).
/// </summary>
public class SpawnChildObjects : MonoBehaviour
{
	public GameObject[] m_ChildPrefabs;

	void Start()
	{
		if (null == m_ChildPrefabs)
		{
			return;
		}
		foreach (GameObject prefab in m_ChildPrefabs)
		{
			if (null != prefab)
			{
				GameObject child = Instantiate(prefab, transform.position, transform.rotation) as GameObject;
				child.transform.parent = transform;
			}
		}
	}
}
