using UnityEngine;

/// <summary>
/// This is a manager component on a gameobject that is tied to 1-1 loadout numbers (may change later though) and contains a list of possible prefabs to create
/// </summary>
public class TechIconList : MonoBehaviour
{
    [System.Serializable]
    public class Icon
    {
        public string name;
        public PackedSprite prefab;
    }

    public Icon [] m_IconList;
    public TechButton m_TechButtonTemplate;

    /// <summary>
    /// Returns the first entry whose name matches, or null when none does.
    /// </summary>
    public PackedSprite GetIconPrefab(string name)
    {
        foreach ( Icon icon in m_IconList )
        {
            if ( icon.name == name )
            {
                return icon.prefab;
            }
        }

        return null;
    }

    public TechButton CreateTechButton(int techID)
    {
        Tech Proto = null;
        // Proto stays null when no listener knows the id, and then no button is created.
        Messenger<int, Tech>.BroadcastToAllListeners("GetTechByOptionID", ref techID, ref Proto);
        return CreateTechButton(Proto);
    }

    public TechButton CreateTechButton(Tech tech)
    {
        if (null != tech &&
            null != m_TechButtonTemplate)
        {
            PackedSprite IconPrefab = GetIconPrefab(tech.m_Icon);
            if (null == IconPrefab)
            {
                return null;
            }
            GameObject TechButtonInst = Instantiate(m_TechButtonTemplate.gameObject) as GameObject;
            TechButton Result = TechButtonInst.GetComponent<TechButton>();
            Result.InitTech(IconPrefab, tech.m_Tier);
            return Result;
        }
        return null;
    }
}
