/*
 * Returns a pooled debris object after a random lifetime picked once in Awake; a negative
 * lifetime, as with the -1 defaults, is never scheduled.
 */
using UnityEngine;

[RequireComponent(typeof(Spawnable))]
public class Debris : MonoBehaviour
{
	public float m_MinLifetime = -1.0f;
	public float m_MaxLifetime = -1.0f;
	private float m_Lifetime = -1.0f;
	
	public void Awake()
	{
		// Keeps the range valid, so min 2 and max 1 becomes 2 to 2.
		m_MaxLifetime = Mathf.Max(m_MaxLifetime, m_MinLifetime);
		
		m_Lifetime = Random.Range(m_MinLifetime, m_MaxLifetime);
	}
	
    public void OnEnable()
    {
    	if(m_Lifetime >= 0.0f)
    	{
        	Invoke("SelfDestruct", m_Lifetime);
		}
    }

    private void SelfDestruct()
    {
        GameObjectPoolManager.Destroy(gameObject, true);
    }
	
	private void OnCancelSelfDestruct()
	{
		CancelInvoke("SelfDestruct");
	}
}
