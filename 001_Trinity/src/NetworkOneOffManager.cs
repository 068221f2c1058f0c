/*
 * Lazily created singleton that hands out increasing integer IDs starting at 1. It also maps those
 * IDs to GameObjects, so an object can be looked up by its ID; an unknown ID returns null.
 */
using System;
using System.Collections;
using UnityEngine;

/*
 * This class handles keeping track of network objects that POP IN/OUT frequently
*/
public class NetworkOneOffManager
{
    #region Variables
    static NetworkOneOffManager s_Instance = null;

    protected int m_NextUniqueID = 1;
    protected Hashtable m_ObjectHash = new Hashtable();
    #endregion

    #region Utility Methods
    public static  NetworkOneOffManager GetSingleton()
    {
        if (null == s_Instance)
        {
            s_Instance = new NetworkOneOffManager();
        }
        return s_Instance;
    }

    public int GetNewUniqueID()
    {
        // Post-increment: the first call returns 1 and the next returns 2, so an ID is not handed
        // out twice.
        return m_NextUniqueID++;
    }

    public void RegisterObject(int UniqueID, GameObject ObjectRef)
    {
        // Hashtable.Add throws if the ID is already registered.
        m_ObjectHash.Add(UniqueID, ObjectRef);
    }

    public GameObject GetRegisteredObject(int UniqueID)
    {
        if (m_ObjectHash.Contains(UniqueID))
        {
            return m_ObjectHash[UniqueID] as GameObject;
        }
        return null;
    }

    public void UnregisterObject(int UniqueID)
    {
        m_ObjectHash.Remove(UniqueID);
    }
    #endregion
}
