/*
 * Labels an object with a kill type and sub-type and answers Messenger queries about them through
 * ref parameters. The match queries only ever set Result to true and never back to false, so
 * callers must start it at false.
 */
using UnityEngine;

public class KillTag : MonoBehaviour {
 
    public enum KillTagType
    {
        Unset, // nominal type case
        DotaTower,
        DotaBase,
        DotaCreep,
        Krill,
        Player,
        DotaShield,
        Self //the object was killed by "YOU"
    }
    
    public enum KillTagSubType
    {
        Unset, // nominal type case
        ChaosTitan,
        ElementalCannon,
        ElementalMissile,
        ElementalLightning,
        Obelisk,
        Shrine,
        SpawnedByPlayer,
    }
    
    public KillTagType m_KillTagType;
    public KillTagSubType m_KillTagSubType;

    private void OnEnable()
    {
        Messenger<KillTagType, KillTagSubType, bool>.AddListener(this.gameObject, "GetMatchesKillTag", OnGetMatchesKillTag);
        Messenger<KillTagType[], bool>.AddListener(this.gameObject, "GetMatchesKillTags", OnGetMatchesKillTags);
        Messenger<KillTagType, KillTagSubType>.AddListener(this.gameObject, "GetKillTagType", OnGetKillTagType);
    }
    
    private void OnDisable()
    {
        Messenger<KillTagType, KillTagSubType, bool>.RemoveListener(this.gameObject, "GetMatchesKillTag", OnGetMatchesKillTag);
        Messenger<KillTagType[], bool>.RemoveListener(this.gameObject, "GetMatchesKillTags", OnGetMatchesKillTags);
        Messenger<KillTagType, KillTagSubType>.RemoveListener(this.gameObject, "GetKillTagType", OnGetKillTagType);
    }
    
    private void OnGetMatchesKillTags(ref KillTagType[] TypeQuery, ref bool Result) 
    {
        // Matches if the tag's type appears anywhere in the query array; an Unset tag never
        // matches, even when the query contains Unset.
        foreach(KillTagType query in TypeQuery)
        {
            if(m_KillTagType == query && KillTagType.Unset != m_KillTagType)
            {
                Result = true;
                break;
            }
        }
    }
    
    private void OnGetMatchesKillTag(ref KillTagType TypeQuery, ref KillTagSubType SubTypeQuery, ref bool Result)
    {
        if(m_KillTagType == TypeQuery && KillTagType.Unset != m_KillTagType)
        {
            // An Unset sub-type in the query matches any sub-type. For example, querying (Player,
            // Unset) matches a Player tagged SpawnedByPlayer, while (Player, Shrine) does not.
            if(KillTagSubType.Unset == SubTypeQuery || m_KillTagSubType == SubTypeQuery)
            {
                Result = true;
            }
        }
    }
    
    private void OnGetKillTagType(ref KillTagType ReturnedKillTagType, ref KillTagSubType ReturnedKillTagSubType) 
    {
        ReturnedKillTagType = m_KillTagType;
        ReturnedKillTagSubType = m_KillTagSubType;
    }
    
}
