/*
 * When a collider enters this trigger, m_ObjectToDestroy is passed to
 * GameObjectPoolManager.Destroy. If m_OnlyPlayerTrigger is set, only colliders whose own object
 * has a Player component count.
 */
using UnityEngine;

public class DestroyObjectOnCollide : MonoBehaviour
{
    public GameObject           m_ObjectToDestroy;
    public bool                 m_OnlyPlayerTrigger;

    void OnTriggerEnter( Collider other )
    {
        // Nothing happens while no target is assigned.
        if ( m_ObjectToDestroy != null )
        {
            if ( m_OnlyPlayerTrigger )
            {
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
