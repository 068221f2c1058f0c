/*
 * Keeps at most one avatar instance parented under this object. A SetUserAvatarType message
 * destroys any current avatar, asks every listener for the prefab at that index, and instantiates
 * it here. A skin message is passed on only while an avatar exists.
 */
using UnityEngine;

public class AvatarAttachPoint : MonoBehaviour {

    protected GameObject m_AttachedAvatar;
    protected int m_AttachedAvatarID = -1;

    void OnEnable() {
        Messenger<int>.AddListener(gameObject, "SetUserAvatarType", OnSetUserAvatarType);
        Messenger<int>.AddListener(gameObject, "SetUserAvatarSkinType", OnSetUserAvatarSkinType);
    }

    void OnDisable() {
        Messenger<int>.RemoveListener(gameObject, "SetUserAvatarType", OnSetUserAvatarType);
        Messenger<int>.RemoveListener(gameObject, "SetUserAvatarSkinType", OnSetUserAvatarSkinType);
    }
	
    void OnSetUserAvatarType(ref int Type)
    {
        // Destroy ship
        if (null != m_AttachedAvatar)
        {
            GameObject.DestroyObject(m_AttachedAvatar);
            m_AttachedAvatar = null;
        }


        GameObject FetchedAvatar = null;
        // If no listener fills FetchedAvatar, this point stays empty, because the old avatar is
        // already gone.
        Messenger<int, GameObject>.BroadcastToAllListeners(MsgKeys.GetAvatarFromIndex, ref Type, ref FetchedAvatar);
        if (null != FetchedAvatar)
        {
            m_AttachedAvatar = GameObject.Instantiate(FetchedAvatar, transform.position, transform.rotation) as GameObject;
            m_AttachedAvatar.transform.parent = transform;
            PrefabPointer.SetPrefab(m_AttachedAvatar, FetchedAvatar);
        }
    }

    void OnSetUserAvatarSkinType(ref int Type)
    {
        if (null != m_AttachedAvatar)
        {
            // Forwarded under the ship skin message name; before any avatar is attached, the skin
            // request is dropped.
            Messenger<int>.Broadcast(m_AttachedAvatar, "SetUserShipSkinType", ref Type, true);
        }
    }
}
