/*
 * Applies the same trigger rule as DestroyObjectOnCollide: an entering collider, or only one on an
 * object with a Player component when m_OnlyPlayerTrigger is set, sends m_ObjectToDestroy to
 * GameObjectPoolManager.Destroy.
 */
using UnityEngine;

public class DestroyObjectOnCollideSimple : MonoBehaviour 
{
    
    public GameObject           m_ObjectToDestroy;
    public bool                 m_OnlyPlayerTrigger;

    void OnTriggerEnter( Collider other )
    {
        if ( m_ObjectToDestroy != null )
        {
            if ( m_OnlyPlayerTrigger )
            {
                // The Player component must be on the collider's own object; one on a parent or a
                // child does not count.
                Player player               = other.gameObject.GetComponent<Player>();
                
                if ( null!= player )
                {
                    DestroyNow( other );
                }
            }
            else
            {
                DestroyNow( other );
            }
        }
    }
    
    void DestroyNow( Collider other )
    {
        GameObjectPoolManager.Destroy( m_ObjectToDestroy, true );
    }

}
