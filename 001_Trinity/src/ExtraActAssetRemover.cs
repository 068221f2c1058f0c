/*
 * At Start, destroys every object listed under each entry whose m_MapName equals
 * GlobalSettings.sSubMapName; if several entries share that name, each one's objects are
 * destroyed.
 */
using UnityEngine;

public class ExtraActAssetRemover : MonoBehaviour {
  [System.Serializable]
  public class _GameObjectList {
    public string m_MapName = null;
    public GameObject[] m_ObjectList = null;
  }

  public _GameObjectList[] m_MapList = null;

	private void Start () {
    for(int map=0;map<m_MapList.Length;map++){
      if(m_MapList[map].m_MapName == GlobalSettings.sSubMapName){
        for(int object_=0;object_<m_MapList[map].m_ObjectList.Length;object_++) {
          Object.Destroy(m_MapList[map].m_ObjectList[object_]);
        }
      }
    }
	}
}
