/*
 * Global name-to-GameObject registry. In Awake, each instance adds its GameObject under
 * m_NameOverride, or under its object name when the override is empty, and it removes that entry
 * in OnDestroy. Fetch looks an object up by that name and returns null when it is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectFetcher : MonoBehaviour
{
    protected bool m_Added = false;

    public string m_NameOverride = string.Empty;

    protected static Dictionary<string, GameObject> sm_FetchList = new Dictionary<string, GameObject>();

    public static GameObject Fetch(string name)
    {
        GameObject retVal = null;
        if (!sm_FetchList.TryGetValue(name, out retVal))
        {
            return null;
        }

        return retVal;
    }

    void Awake()
    {
        try
        {
            // Dictionary.Add throws on a duplicate name; the catch logs this and leaves m_Added
            // false, so OnDestroy won't remove the entry that belongs to the other object.
            sm_FetchList.Add(FetchName(), gameObject);
            m_Added = true;
        }
        catch
        {
            Debug.LogWarning("ObjectFetcher: Failed To Add Object To Fetch List!  (" + name + ")");
            return;
        }
    }

    void OnDestroy()
    {
        if (m_Added && !sm_FetchList.Remove(FetchName()))
        {
            Debug.LogWarning("ObjectFetcher: Failed To Remove Object From Fetch List!  (" + name + ")");
        }
    }

    string FetchName()
    {
        if (!String.IsNullOrEmpty(m_NameOverride))
        {
            return m_NameOverride;
        }

        return name;
    }
}
