/*
 * Keeps one persistent instance that owns three prefab lists (ships, weapons and avatars) and
 * answers lookup messages about them. Requests arrive through Messenger handlers that take ref
 * parameters: the first carries the key and the second receives the answer. Lookups by index clamp
 * out-of-range values to 0. Lookups by ID scan for a SkinList whose m_ShipOptionID matches.
 * Listeners exist only between OnEnable and OnDisable, so queries sent while the object is
 * disabled get no answer from it.
 */
using UnityEngine;
using QuavaVo.Localization;

public class PlayerShipList : MonoBehaviour
{
    public GameObject[] m_ShipPrefabs;
    public GameObject[] m_WeaponPrefabs;
    public GameObject[] m_AvatarPrefabs;

    /// <summary>
    /// Guards against registering or removing the listener set twice.
    /// </summary>
    protected bool m_Enabled = false;
    public bool m_WarnOnUnsupportedMessages = true;

    /// BEGIN SINGLETON PATTERN
    
    static protected PlayerShipList sm_This = null;
    
    /// <summary>
    /// First come, first served. A later duplicate destroys its whole GameObject at once, and the
    /// survivor is kept across scene loads.
    /// </summary>
    void Awake()
    {
        // destroy self if similar object exists first-come first-serve
        if (null != sm_This)
        {
            DestroyImmediate(this.gameObject);
            return;
        }
        
        // register singleton
        sm_This = this;
        DontDestroyOnLoad(this.gameObject);
    }
    void OnDestroy()
    {
        // Clears the static only for the registered instance, so destroying a duplicate does not
        // unregister the live one.
        if (sm_This == this)
        {
            sm_This = null;
        }
    }
    
    /// END SINGLETON PATTERN

    void OnEnable()
    {
        // Each listener is keyed by this GameObject. Any message added here must also be removed
        // in OnDisable with the same key and handler, or it stays registered.
        if (m_Enabled)
        {
            return;
        }
        m_Enabled = true;

        // attach this to message channels
        Messenger<int, Spawnable>.AddListener(this.gameObject, MsgKeys.GetShipSpawnableFromIndex, OnGetShipSpawnableFromIndex);
        Messenger<int, Spawnable>.AddListener(this.gameObject, MsgKeys.GetShipSpawnableFromID, OnGetShipSpawnableFromID);

        Messenger<int, Ship>.AddListener(this.gameObject, MsgKeys.GetShipFromID, OnGetShipFromID);
        Messenger<int, Ship>.AddListener(this.gameObject, MsgKeys.GetShipFromIndex, OnGetShipFromIndex);
        Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetShipInfoFromID, OnGetShipInfoFromID);
        Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetShipInfoFromIndex, OnGetShipInfoFromIndex);
        Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetShipIDFromIndex, OnGetShipIDFromIndex);
        Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetShipIndexFromID, OnGetShipIndexFromID);
        Messenger<int>.AddListener(this.gameObject, MsgKeys.GetShipCount, OnGetShipCount);

        Messenger<int, GameObject>.AddListener(this.gameObject, MsgKeys.GetWeaponFromID, OnGetWeaponFromID);
        Messenger<int, GameObject>.AddListener(this.gameObject, MsgKeys.GetWeaponFromIndex, OnGetWeaponFromIndex);
        Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetWeaponInfoFromID, OnGetWeaponInfoFromID);
        Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetWeaponInfoFromIndex, OnGetWeaponInfoFromIndex);
        Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetWeaponIDFromIndex, OnGetWeaponIDFromIndex);
        Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetWeaponIndexFromID, OnGetWeaponIndexFromID);
        Messenger<int>.AddListener(this.gameObject, MsgKeys.GetWeaponCount, OnGetWeaponCount);
        
        Messenger<int, GameObject>.AddListener(this.gameObject, MsgKeys.GetAvatarFromID, OnGetAvatarFromID);
        Messenger<int, GameObject>.AddListener(this.gameObject, MsgKeys.GetAvatarFromIndex, OnGetAvatarFromIndex);
        Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetAvatarInfoFromID, OnGetAvatarInfoFromID);
        Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetAvatarInfoFromIndex, OnGetAvatarInfoFromIndex);
        Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetAvatarIDFromIndex, OnGetAvatarIDFromIndex);
        Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetAvatarIndexFromID, OnGetAvatarIndexFromID);
        Messenger<int>.AddListener(this.gameObject, MsgKeys.GetAvatarCount, OnGetAvatarCount);
    }

    void OnDisable()
    {
        if (!m_Enabled)
        {
            return;
        }
        m_Enabled = false;

        // Mirrors the OnEnable list one for one.
        Messenger<int, Spawnable>.RemoveListener(this.gameObject, MsgKeys.GetShipSpawnableFromIndex, OnGetShipSpawnableFromIndex);
        Messenger<int, Spawnable>.RemoveListener(this.gameObject, MsgKeys.GetShipSpawnableFromID, OnGetShipSpawnableFromID);

        Messenger<int, Ship>.RemoveListener(this.gameObject, MsgKeys.GetShipFromID, OnGetShipFromID);
        Messenger<int, Ship>.RemoveListener(this.gameObject, MsgKeys.GetShipFromIndex, OnGetShipFromIndex);
        Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetShipInfoFromID, OnGetShipInfoFromID);
        Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetShipInfoFromIndex, OnGetShipInfoFromIndex);
        Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetShipIDFromIndex, OnGetShipIDFromIndex);
        Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetShipIndexFromID, OnGetShipIndexFromID);
        Messenger<int>.RemoveListener(this.gameObject, MsgKeys.GetShipCount, OnGetShipCount);

        Messenger<int, GameObject>.RemoveListener(this.gameObject, MsgKeys.GetWeaponFromID, OnGetWeaponFromID);
        Messenger<int, GameObject>.RemoveListener(this.gameObject, MsgKeys.GetWeaponFromIndex, OnGetWeaponFromIndex);
        Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetWeaponInfoFromID, OnGetWeaponInfoFromID);
        Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetWeaponInfoFromIndex, OnGetWeaponInfoFromIndex);
        Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetWeaponIDFromIndex, OnGetWeaponIDFromIndex);
        Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetWeaponIndexFromID, OnGetWeaponIndexFromID);
        Messenger<int>.RemoveListener(this.gameObject, MsgKeys.GetWeaponCount, OnGetWeaponCount);
        
        Messenger<int, GameObject>.RemoveListener(this.gameObject, MsgKeys.GetAvatarFromID, OnGetAvatarFromID);
        Messenger<int, GameObject>.RemoveListener(this.gameObject, MsgKeys.GetAvatarFromIndex, OnGetAvatarFromIndex);
        Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetAvatarInfoFromID, OnGetAvatarInfoFromID);
        Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetAvatarInfoFromIndex, OnGetAvatarInfoFromIndex);
        Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetAvatarIDFromIndex, OnGetAvatarIDFromIndex);
        Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetAvatarIndexFromID, OnGetAvatarIndexFromID);
        Messenger<int>.RemoveListener(this.gameObject, MsgKeys.GetAvatarCount, OnGetAvatarCount);
    }

    /// <summary>
    /// Yields null when no prefab has a matching option id or the match lacks a Spawnable
    /// component.
    /// </summary>
    void OnGetShipSpawnableFromID(ref int ShipID, ref Spawnable ShipPrefabSpawnable)
    {
        GameObject Prefab = GetPrefabFromID(ShipID, m_ShipPrefabs);
        ShipPrefabSpawnable = (null != Prefab) ? Prefab.GetComponent<Spawnable>() : null;
    }

    void OnGetShipSpawnableFromIndex(ref int ShipIndex, ref Spawnable ShipPrefabSpawnable)
    {
        // Never yields null because of a bad index while the array is non-empty; an out-of-range
        // index gives the first ship's Spawnable.
        GameObject Prefab = GetPrefabFromIndex(ShipIndex, m_ShipPrefabs);
        ShipPrefabSpawnable = (null != Prefab) ? Prefab.GetComponent<Spawnable>() : null;
    }

    void OnGetShipFromID(ref int ShipID, ref Ship ShipPrefab)
    {
        GameObject Prefab = GetPrefabFromID(ShipID, m_ShipPrefabs);
        ShipPrefab = (null != Prefab) ? Prefab.GetComponent<Ship>() : null; 
    }
    void OnGetShipFromIndex(ref int ShipIndex, ref Ship ShipPrefab)
    {
        GameObject Prefab = GetPrefabFromIndex(ShipIndex, m_ShipPrefabs);
        ShipPrefab = (null != Prefab) ? Prefab.GetComponent<Ship>() : null;
    }
    /// <summary>
    /// The ID becomes an index first. An unknown ID maps to index 0, so the first ship's info is
    /// returned.
    /// </summary>
    void OnGetShipInfoFromID(ref int ID, ref PlayerShipListUI.SShipInfo info)
    {
        int Type = GetPrefabTypeFromID( ID, m_ShipPrefabs );
        OnGetShipInfoFromIndex(ref Type, ref info);
    }
    /// <summary>
    /// Builds a new info object. It copies the prefab's option id, fetches the option data for it,
    /// and records one skin entry, with its option id and button colour, per skin on the prefab.
    /// </summary>
    void OnGetShipInfoFromIndex(ref int Index, ref PlayerShipListUI.SShipInfo info)
    {
        info = new PlayerShipListUI.SShipInfo();
        GameObject Prefab = GetPrefabFromIndex(Index, m_ShipPrefabs);
        SkinList props = Prefab.GetComponent<SkinList>();
        info.optionID = props.m_ShipOptionID;
        QuavaVoAPIUtilities.GetOption(info.optionID, out info.option, Locale.xx);
        info.skinInfo = new PlayerShipListUI.SSkinInfo[props.m_Skins.Length];
        for (int i = 0; i < info.skinInfo.Length; ++i)
        {
            info.skinInfo[i] = new PlayerShipListUI.SSkinInfo();
            info.skinInfo[i].optionID = props.m_Skins[i].m_OptionID;
            info.skinInfo[i].buttonColor = props.m_Skins[i].m_ButtonColor;
        }
    }
    /// <summary>
    /// An out-of-range index is clamped to 0. A result of 0 can also mean an empty list, a missing
    /// prefab or no SkinList.
    /// </summary>
    void OnGetShipIDFromIndex(ref int Index, ref int ID)
    {
        ID = GetPrefabIDFromType(Index, m_ShipPrefabs);
    }
    /// <summary>
    /// Returns the first matching position, or 0 when none matches.
    /// </summary>
    void OnGetShipIndexFromID(ref int ID, ref int Index)
    {
        Index = GetPrefabTypeFromID(ID, m_ShipPrefabs);
    }
    void OnGetShipCount(ref int Count)
    {
        Count = m_ShipPrefabs.Length;
    }

    /// <summary>
    /// Null when no weapon prefab carries the ID.
    /// </summary>
    void OnGetWeaponFromID(ref int ID, ref GameObject Prefab)
    {
        Prefab = GetPrefabFromID(ID, m_WeaponPrefabs);
    }
    void OnGetWeaponFromIndex(ref int Index, ref GameObject Prefab)
    {
        Prefab = GetPrefabFromIndex(Index, m_WeaponPrefabs);
    }
    void OnGetWeaponInfoFromID(ref int ID, ref PlayerShipListUI.SShipInfo info)
    {
        int Type = GetPrefabTypeFromID(ID, m_WeaponPrefabs);
        OnGetWeaponInfoFromIndex(ref Type, ref info);
    }
    /// <summary>
    /// Same layout as the ship info, read from the weapon list.
    /// </summary>
    void OnGetWeaponInfoFromIndex(ref int Index, ref PlayerShipListUI.SShipInfo info)
    {
        info = new PlayerShipListUI.SShipInfo();
        GameObject Prefab = GetPrefabFromIndex(Index, m_WeaponPrefabs);
        info = new PlayerShipListUI.SShipInfo();
        SkinList props = Prefab.GetComponent<SkinList>();
        info.optionID = props.m_ShipOptionID;
        QuavaVoAPIUtilities.GetOption(info.optionID, out info.option, Locale.xx);
        info.skinInfo = new PlayerShipListUI.SSkinInfo[props.m_Skins.Length];
        for (int i = 0; i < props.m_Skins.Length; ++i)
        {
            info.skinInfo[i] = new PlayerShipListUI.SSkinInfo();
            info.skinInfo[i].optionID = props.m_Skins[i].m_OptionID;
            info.skinInfo[i].buttonColor = props.m_Skins[i].m_ButtonColor;
        }
    }
    void OnGetWeaponIndexFromID(ref int ID, ref int Index)
    {
        Index = GetPrefabTypeFromID(ID, m_WeaponPrefabs);
    }
    void OnGetWeaponIDFromIndex(ref int Index, ref int ID)
    {
        ID = GetPrefabIDFromType(Index, m_WeaponPrefabs);
    }
    void OnGetWeaponCount(ref int Count)
    {
        Count = m_WeaponPrefabs.Length;
    }

    void OnGetAvatarFromID(ref int ID, ref GameObject Prefab)
    {
        Prefab = GetPrefabFromID(ID, m_AvatarPrefabs);
    }
    void OnGetAvatarFromIndex(ref int Index, ref GameObject Prefab)
    {
        Prefab = GetPrefabFromIndex(Index, m_AvatarPrefabs);
    }
    /// <summary>
    /// With warnings on, the answer is forced to null and an error is logged. With warnings off,
    /// info is left as the sender passed it.
    /// </summary>
    void OnGetAvatarInfoFromID(ref int ID, ref PlayerShipListUI.SShipInfo info)
    {
        if (m_WarnOnUnsupportedMessages)
        {
            info = null;
            Debug.LogError("NOT SUPPORTED");
        }
    }
    void OnGetAvatarInfoFromIndex(ref int Index, ref PlayerShipListUI.SShipInfo info)
    {
        if (m_WarnOnUnsupportedMessages)
        {
            info = null;
            Debug.LogError("NOT SUPPORTED");
        }
    }
    /// <summary>
    /// Avatar prefabs are matched by their SkinList option id, as ships and weapons are.
    /// </summary>
    void OnGetAvatarIndexFromID(ref int ID, ref int Index)
    {
        Index = GetPrefabTypeFromID(ID, m_AvatarPrefabs);
    }
    void OnGetAvatarIDFromIndex(ref int Index, ref int ID)
    {
        ID = GetPrefabIDFromType(Index, m_AvatarPrefabs);
    }
    void OnGetAvatarCount(ref int Count)
    {
        Count = m_AvatarPrefabs.Length;
    }

    /// <summary>
    /// An empty list returns null. Otherwise a bad index is clamped, so with 3 prefabs an index of
    /// 7 or -1 returns Prefabs[0].
    /// </summary>
    GameObject GetPrefabFromIndex( int Index, GameObject[] Prefabs )
    {
        if (Prefabs.Length == 0)
        {
            return null;
        }
        if ((Index < 0) || (Index >= Prefabs.Length))
        {
            Index = 0;
        }
        return Prefabs[Index];
    }
    /// <summary>
    /// Linear scan in which the first match wins. Entries without a SkinList are skipped, and the
    /// result is null when nothing matches.
    /// </summary>
    GameObject GetPrefabFromID(int  ShipID, GameObject[] Prefabs)
    {
        for (int i = 0; i < Prefabs.Length; i++ )
        {
            SkinList props = Prefabs[i].GetComponent<SkinList>();
            if ((null != props) && (props.m_ShipOptionID == ShipID))
            {
                return Prefabs[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Returns 0 for an empty list, a null slot (which also logs an error) or a prefab with no
    /// SkinList. Otherwise it returns the prefab's option id after clamping the index.
    /// </summary>
    int GetPrefabIDFromType(int Index, GameObject[] Prefabs)
    {
        if (Prefabs.Length == 0)
        {
            return 0;
        }
        if ((Index < 0) || (Index >= Prefabs.Length))
        {
            Index = 0;
        }
        if (null == Prefabs[Index])
        {
            Debug.LogError("Missing Prefab In PlayerShipList (index " + Index + ")");
            return 0;
        }
        SkinList props = Prefabs[Index].GetComponent<SkinList>();
        return (null != props) ? props.m_ShipOptionID : 0;
    }
    /// <summary>
    /// Returns the index of the first prefab whose option id equals the argument. When none matches
    /// it returns 0, the same value as a match at the first slot, so callers cannot tell the two
    /// apart.
    /// </summary>
    int GetPrefabTypeFromID( int ShipID, GameObject[] Prefabs )
    {
        for (int i = 0; i < Prefabs.Length; i++ )
        {
            SkinList props = Prefabs[i].GetComponent<SkinList>();
            if ((null != props) && (props.m_ShipOptionID == ShipID))
            {
                return i;
            }
        } 
        return 0;
    }
}
