/*
 * Manages the single weapon model attached under this object. Messages pick it by index, reskin it
 * and report it. Choosing a new weapon type destroys the old instance, looks up the prefab through
 * a broadcast, and instantiates and parents the new one here.
 */
using UnityEngine;


public class WeaponAttachPoint : MonoBehaviour
{
    /// <summary>
    /// Null until a weapon type resolves to a prefab, and again after a replacement whose lookup
    /// fails.
    /// </summary>
    protected GameObject m_AttachedWeapon;
    protected int m_AttachedWeaponID = -1;

    void OnEnable()
    {
        Messenger<int>.AddListener(gameObject, "SetUserWeaponType", OnSetUserWeaponType);
        Messenger<int>.AddListener(gameObject, "SetUserWeaponSkinType", OnSetUserWeaponSkinType);
        Messenger<GameObject>.AddListener(gameObject, "GetAttachedWeapon", OnGetAttachedWeapon);
    }

    void OnDisable()
    {
        Messenger<int>.RemoveListener(gameObject, "SetUserWeaponType", OnSetUserWeaponType);
        Messenger<int>.RemoveListener(gameObject, "SetUserWeaponSkinType", OnSetUserWeaponSkinType);
        Messenger<GameObject>.RemoveListener(gameObject, "GetAttachedWeapon", OnGetAttachedWeapon);
    }

    private void OnGetAttachedWeapon(ref GameObject obj)
    {
        obj = m_AttachedWeapon;
    }

    private void OnSetUserWeaponType(ref int Type)
    {
        // The old weapon is removed before the lookup, so an unknown index leaves no weapon
        // attached.
        if (null != m_AttachedWeapon)
        {
            DestroyObject(m_AttachedWeapon);
            m_AttachedWeapon = null;
        }

        GameObject WeaponPrefab = null;
        Messenger<int, GameObject>.BroadcastToAllListeners(MsgKeys.GetWeaponFromIndex, ref Type, ref WeaponPrefab);
        if (null != WeaponPrefab)
        {
            // Spawned at this point's position and rotation, then parented so that it follows the
            // point.
            m_AttachedWeapon = Instantiate(WeaponPrefab, transform.position, transform.rotation) as GameObject;
            m_AttachedWeapon.transform.parent = transform;

            // for editor debugging purposes
            PrefabPointer.SetPrefab(m_AttachedWeapon, WeaponPrefab);
        }
    }

    private void OnSetUserWeaponSkinType(ref int Type)
    {
        if (null != m_AttachedWeapon)
        {
            // Forwards the skin index to the weapon object under the "SetUserShipSkinType"
            // message.
            Messenger<int>.Broadcast(m_AttachedWeapon, "SetUserShipSkinType", ref Type, true);
        }
    }
}
