/*
 * When this object's Spawnable is destroyed, rolls m_MaxDropCount times and spawns m_DropPrefab
 * for each successful roll, giving each drop to the destroying team. Connected clients never drop.
 * A server uses network instantiation for prefabs with a NetworkView; every other case uses the
 * object pool. Each drop may take the dead object's velocity plus a random push.
 */
using UnityEngine;

/// <summary>
/// This class causes a spawn of a given prefab when it's spawnable
/// is destroyed (by given change) and has not magically killed itself.
/// </summary>
[RequireComponent(typeof(Spawnable))]
public class DropOnDeath : uLink.MonoBehaviour
{
    public Spawnable m_DropPrefab;
	public bool m_InheritRotation;
	public bool m_InheritZ;
	public int m_ChanceToDrop = 100;
	public bool m_InheritVelocity = true;

	public bool m_RandomVelocity = true;
	public int m_MaxDropCount = 5;
	public float m_MaxRandomVelocity = 30.0f;
	
    public void Awake()
    {
        // The chance is a percentage, so values outside 0 to 100 are pinned to that range.
        m_ChanceToDrop = Mathf.Clamp(m_ChanceToDrop, 0, 100);
        m_MaxRandomVelocity = Mathf.Max( 0.0f, m_MaxRandomVelocity );
    }

    public void OnEnable()
    {
        Messenger<GameObject, GameObject, int>.AddListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
    }

    public void OnDisable()
    {
        Messenger<GameObject, GameObject, int>.RemoveListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
    }

    private void OnSpawnableDestroyed(ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int DestroyingTeam)
    {
        if ( null == Spawnable )
        {
            return;
        }

        if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            return;
        }

        if ( null == m_DropPrefab )
        {
            return;
        }

        // Drops happen only when the destroyed object named in the message is this one.
        if ( Spawnable.GetInstanceID() != gameObject.GetInstanceID() )
        {
            return;
        }

        Drop(Spawnable, DestroyingTeam);
    }
	
	private void Drop(GameObject DestroyedSpawnableGameObject, int DestroyingTeam)
	{
		for(int i = 0; i < m_MaxDropCount; ++i)
		{
			// The integer range is 1 to 100 inclusive, and a roll drops when it is at most the
			// chance: 30 drops on 30 of the 100 values, 100 always drops and 0 never does.
			int chance = Random.Range(1, 101);
			if(chance <= m_ChanceToDrop)
			{
				Quaternion rot = new Quaternion();
				if(m_InheritRotation)
				{
					rot = DestroyedSpawnableGameObject.transform.rotation;
				}
			
				Vector3 pos = DestroyedSpawnableGameObject.transform.position;
				
				if(!m_InheritZ)
				{
					// The drop is flattened to z = 0 unless the dead object's depth is kept.
					pos.z = 0.0f;
				}
				
				Spawnable spawnable;
                if (uLink.Network.isServerOrCellServer && m_DropPrefab.GetComponent<uLink.NetworkView>() != null)
                {
					spawnable = uLink.Network.Instantiate(m_DropPrefab, pos, rot, 0, DestroyingTeam);
                }
                else
                {
					spawnable = GameObjectPoolManager.Instantiate(m_DropPrefab.gameObject, pos, rot).GetComponent<Spawnable>();
                }

				Messenger<int>.Broadcast(spawnable.gameObject, "SetTeam", ref DestroyingTeam);
				// Keeps the new drop from colliding with the object it came from.
				Utilities.IgnoreCollisionBetweenHierarchies(DestroyedSpawnableGameObject, spawnable.gameObject, true);
				
				if(spawnable.gameObject.rigidbody != null)
				{
					if(m_InheritVelocity)
					{
						if(DestroyedSpawnableGameObject.rigidbody != null)
						{
							spawnable.gameObject.rigidbody.velocity = DestroyedSpawnableGameObject.rigidbody.velocity;
						}
					}
					// The random push is added on top of any inherited velocity, with each axis
					// drawn from -m_MaxRandomVelocity to m_MaxRandomVelocity.
					if(m_RandomVelocity)
					{
						Vector3 randVel = new Vector3();
						randVel.x = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
						randVel.y = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
						randVel.z = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
						spawnable.gameObject.rigidbody.velocity += randVel;
					}
				}
			}
		}
	}
}
