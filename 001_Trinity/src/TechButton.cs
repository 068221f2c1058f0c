using UnityEngine;

/// <summary>
/// Derives off UIButton and supports a prefab of an icontype for displaying tech items.
/// </summary>
public class TechButton : UIButton
{
    public PackedSprite m_IconHolder;
    public SpriteText m_TierNumeral;
    protected GameObject m_InstantiatedIcon;
    [HideInInspector] public bool m_IsStoreItem = true;

    /// <summary>
    /// iconPrefab is dereferenced, so it must not be null. Calling this again replaces the previous
    /// icon.
    /// </summary>
    public void InitTech(PackedSprite iconPrefab, int tier)
    {
        // get rid of current icon if exists
        if (null != m_InstantiatedIcon)
        {
            // DestroyObject is deferred to the end of the frame, so the old icon still exists
            // briefly beside the new one.
            DestroyObject(m_InstantiatedIcon);
        }

        // adopt the same position as Icon Holder
        Transform tmpXf = (null != m_IconHolder) ? m_IconHolder.transform : transform;

        Vector3 NewPos = tmpXf.position;
        NewPos.z += -.01f; // nudge closer to camera so that its visible
        m_InstantiatedIcon = Instantiate(iconPrefab.gameObject, NewPos, tmpXf.rotation) as GameObject;
        m_InstantiatedIcon.transform.parent = tmpXf.transform;   // this will subsume the scalings and stuff

        // update the tier icon
        Utilities.UpdateTextOnParentAndChildren(m_TierNumeral, Utilities.ToRoman(tier), false);
    }
}
