/*
 * A loadout that gathers debris objects into a ring around its owner, holds up to
 * m_AccumulatedDebrisCapacity of them, and hands them out as projectiles when a launcher asks.
 * Other components drive it only through messages: collect attempts, auto spawns, has-debris
 * queries, retrieval, and the client collect and remove calls relayed by
 * LoadoutDebrisShieldNetwork. Start adds that network component to the owner when networked. The
 * server or an offline game owns the real list and removes debris once it is fired. A connected
 * client instead advances m_AssumedFireIndex and keeps its entries. Update spins the ring at
 * m_OrbitDegreesPerSecond while cancelling out the owner's own roll.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collector))]
public class LoadoutDebrisShield : Loadout
{
	public string m_LayerForCollectedDebris = "DebrisShield";
	public string m_LayerForCollectedDebrisClient = "DebrisShieldClient";
	public BasicEffect m_AccumulateStartEffect;
	public BasicEffect m_AccumulateEffect;
	public float m_OrbitDegreesPerSecond = 90.0f;
	public int m_AccumulatedDebrisCapacity = 4;

	/// <summary>
	/// Collected debris in collection order. Destroyed objects compare equal to null here and are
	/// purged by HousecleanAccumulatedDebris.
	/// </summary>
	ArrayList m_AccumulatedDebris = new ArrayList();
	float m_DebrisRadius;
	BasicEffect m_AccumulateEffectInstance;
	float m_LastOwnerLocalRotationZ;
	/// <summary>
	/// On a connected client, the index of the next entry to fire, since the client keeps fired
	/// entries in its list.
	/// </summary>
	int m_AssumedFireIndex;

	public override void Awake()
	{
		// The Collector radius is reused as the distance at which auto debris is spawned.
		m_DebrisRadius = GetComponent<Collector>().m_Radius;

		base.Awake();
	}

	public override void Start()
	{
		base.Start();

		m_LastOwnerLocalRotationZ = GetOwnerLocalRotationZ();

		if(null != m_Owner)
		{
			if(uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
			{
				m_Owner.AddComponent<LoadoutDebrisShieldNetwork>();
			}
			else if(uLink.Network.isServerOrCellServer)
			{
				m_Owner.AddComponent<LoadoutDebrisShieldNetwork>();
			}
		}
	}

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<GameObject>.AddListener(gameObject, "AttemptDebrisShieldCollect", OnAttemptDebrisShieldCollect);
		Messenger<GameObject>.AddListener(gameObject, "AttemptAutoDebrisShieldCollect", OnAttemptAutoDebrisShieldCollect);
		Messenger<int, Vector3, Quaternion>.AddListener(gameObject, "ClientDebrisShieldCollect", OnClientDebrisShieldCollect);
		Messenger<int, bool>.AddListener(gameObject, "ClientDebrisShieldRemove", OnClientDebrisShieldRemove);
		Messenger<bool>.AddListener(gameObject, "GetHasDebris", OnGetHasDebris);
		Messenger<Projectile>.AddListener(gameObject, "RetrieveDebris", OnRetrieveDebris);
	}
	
	public override void OnDisable()
	{
        base.OnDisable();
        Messenger<GameObject>.RemoveListener(gameObject, "AttemptDebrisShieldCollect", OnAttemptDebrisShieldCollect);
        Messenger<GameObject>.RemoveListener(gameObject, "AttemptAutoDebrisShieldCollect", OnAttemptAutoDebrisShieldCollect);
        Messenger<int, Vector3, Quaternion>.RemoveListener(gameObject, "ClientDebrisShieldCollect", OnClientDebrisShieldCollect);
		Messenger<int, bool>.RemoveListener(gameObject, "ClientDebrisShieldRemove", OnClientDebrisShieldRemove);
		Messenger<bool>.RemoveListener(gameObject, "GetHasDebris", OnGetHasDebris);
		Messenger<Projectile>.RemoveListener(gameObject, "RetrieveDebris", OnRetrieveDebris);
	}

	public override void Update()
	{
		base.Update();

		if(null == m_Owner)
		{
			return;
		}

		UpdateDebrisOrbit();
	}

	void OnAttemptDebrisShieldCollect(ref GameObject CandidateGameObject)
	{
		AttemptDebrisShieldCollect(CandidateGameObject);
	}

	void OnAttemptAutoDebrisShieldCollect(ref GameObject AutoAccumulateDebrisPrefab)
	{
		AttemptAutoDebrisShieldCollect(AutoAccumulateDebrisPrefab);
	}

	bool CanAccumulateDebris()
	{
		return m_AccumulatedDebris.Count < m_AccumulatedDebrisCapacity;
	}

	bool HasDebris()
	{
		return m_AccumulatedDebris.Count > 0;
	}

	void HousecleanAccumulatedDebris()
	{
        // Connected clients skip the purge, so their list keeps the positions that
        // OnClientDebrisShieldRemove indexes into.
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            return;
        }

        // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
        for (int index = m_AccumulatedDebris.Count - 1; index >= 0; --index)
		{
			GameObject accumulatedDebrisGameObject = m_AccumulatedDebris[index] as GameObject;
			if(null == accumulatedDebrisGameObject)
			{
				m_AccumulatedDebris.RemoveAt(index);
			}
		}
	}

	void AttemptDebrisShieldCollect(GameObject CandidateGameObject)
	{
		if(null != m_Owner)
		{
			DebrisShieldCollectable debrisShieldCollectable = CandidateGameObject.GetComponent<DebrisShieldCollectable>();
			if(null != debrisShieldCollectable)
			{
				// A connected client does not keep the candidate. When there is room it destroys
				// it silently, and its own list is filled only through
				// OnClientDebrisShieldCollect.
				if(uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
				{
					if(CanAccumulateDebris())
					{
						Messenger.Broadcast(CandidateGameObject, "PrepareForSilentDeath");
						Destroy(CandidateGameObject);
					}
				}
				else
				{
					// Purging first means destroyed entries do not count against capacity: with
					// capacity 4 and one of four entries destroyed, one more can be collected.
					HousecleanAccumulatedDebris();
					if(CanAccumulateDebris())
					{
						GameObject debrisGameObject = CandidateGameObject;
						Utilities.AssignHierarchyLayer(debrisGameObject, m_LayerForCollectedDebris);
						
						OnNewDebrisAdded(debrisGameObject);
						
						if((uLink.Network.isServerOrCellServer) && (null != m_Owner.GetComponent<uLink.NetworkView>()))
						{
							int lookupIndex = -1;
							Messenger<int>.Broadcast(debrisGameObject, "GetPrefabIndexCached", ref lookupIndex);
						}
					}
				}
			}
		}
	}

	void AttemptAutoDebrisShieldCollect(GameObject AutoAccumulateDebrisPrefab)
	{
        HousecleanAccumulatedDebris();
		if(CanAccumulateDebris())
		{
			Vector3 spawnLocation = transform.position;
			// Picks a random point on a circle of m_DebrisRadius around the shield in the XY
			// plane. For example, an angle of π/2 with radius 2 puts the point 2 units above.
			float spawnAngle = UnityEngine.Random.Range(0.0f, 2.0f * Mathf.PI);
			spawnLocation.x += Mathf.Cos(spawnAngle) * m_DebrisRadius;
			spawnLocation.y += Mathf.Sin(spawnAngle) * m_DebrisRadius;
			GameObject autoAccumulateDebrisGameObject = Instantiate(AutoAccumulateDebrisPrefab, spawnLocation, transform.rotation) as GameObject;
			// The spawned object goes through the normal collect path, so it is kept only if it
			// has a DebrisShieldCollectable component.
			AttemptDebrisShieldCollect(autoAccumulateDebrisGameObject.gameObject);
		}
	}

	/// <summary>
	/// Turns a collected object into shield debris. It stops the object's self-destruct, lets
	/// global listeners react, disables collisions with the owner, and parents the object under
	/// this rotating transform so it orbits. It then plays the accumulate effects and appends the
	/// object to the list.
	/// </summary>
	void OnNewDebrisAdded(GameObject GameObjectBeingAdded)
	{
		// tell the projectile it's been saved from the brink of death
		GameObjectBeingAdded.BroadcastMessage("OnCancelSelfDestruct", SendMessageOptions.DontRequireReceiver);

		GameObject m_OwnerGameObject = m_Owner;
        Loadout thisLoadout = this;
		Messenger<GameObject, GameObject, Loadout>.BroadcastToAllListeners("PreAddedToDebrisShield", ref GameObjectBeingAdded, ref m_OwnerGameObject, ref thisLoadout);
		
		Utilities.IgnoreCollisionBetweenHierarchies(m_Owner.transform.gameObject, GameObjectBeingAdded, true);
		GameObjectBeingAdded.transform.parent = gameObject.transform;
		BasicEffect.PlayEffect(GameObjectBeingAdded, m_AccumulateStartEffect);
		m_AccumulateEffectInstance = BasicEffect.PlayEffect(GameObjectBeingAdded, m_AccumulateEffect);
		m_AccumulatedDebris.Add(GameObjectBeingAdded);
		
		Messenger.Broadcast(GameObjectBeingAdded, "ForGameVisualOnly");
	}

	protected void OnClientDebrisShieldCollect(ref int PrefabIndex, ref Vector3 Position, ref Quaternion Rotation)
	{
		GameObject prefabGameObject = null;
		Messenger<int, GameObject>.BroadcastToAllListeners("GetPrefabFromIndex", ref PrefabIndex, ref prefabGameObject);
		GameObject instancedGameObject = Instantiate(prefabGameObject) as GameObject;

		Utilities.AssignHierarchyLayer(instancedGameObject, m_LayerForCollectedDebrisClient);
		
		OnNewDebrisAdded(instancedGameObject);

		// Applied as local values after parenting, so they are relative to the rotating shield.
		instancedGameObject.transform.localPosition = Position;
		instancedGameObject.transform.localRotation = Rotation;
	}

    void OnClientDebrisShieldRemove(ref int Index, ref bool RemoveDeathEffect)
	{
		// Removes the entry at the index it is given. Removing at or before m_AssumedFireIndex
		// moves that index down by one, never below 0. With an assumed index of 2, removing index
		// 0 or index 2 leaves it at 1.
		GameObject gameObject = m_AccumulatedDebris[Index] as GameObject;
		if(null != gameObject)
		{
			if(RemoveDeathEffect)
			{
				Messenger.Broadcast(gameObject, "PrepareForSilentDeath");
			}
			Destroy(gameObject);
		}
		
		m_AccumulatedDebris.RemoveAt(Index);
		if(Index <= m_AssumedFireIndex)
		{
			m_AssumedFireIndex = Mathf.Max(0, m_AssumedFireIndex - 1);
		}
	}

	void OnGetHasDebris(ref bool HasDebrisReturned)
	{
		HousecleanAccumulatedDebris();
		HasDebrisReturned = HasDebris();
	}

	void OnRetrieveDebris(ref Projectile RetrievedDebrisProjectile)
	{
		RetrievedDebrisProjectile = RetrieveDebrisProjectile();
	}

	/// <summary>
	/// The server and offline games always fire the first entry. A connected client fires the
	/// assumed index, and fails once that index has reached the end of the list, for example 3
	/// entries with an assumed index of 3.
	/// </summary>
	bool GetFireIndex(ref int FireIndex)
	{
		if((uLink.Network.isClient) && (uLink.Network.status == uLink.NetworkStatus.Connected))
		{
			if(m_AssumedFireIndex >= m_AccumulatedDebris.Count)
			{
				return false;
			}
			
			FireIndex = m_AssumedFireIndex;
		}
		else
		{
			FireIndex = 0;
		}

		return true;
	}

	Projectile RetrieveDebrisProjectile()
	{
		Projectile retrievedDebrisProjectile = null;

		HousecleanAccumulatedDebris();

		if(HasDebris())
		{
			int fireIndex = 0;
			if(GetFireIndex(ref fireIndex))
			{
				GameObject debrisGameObject = m_AccumulatedDebris[fireIndex] as GameObject;

				if(null != debrisGameObject)
				{
					GameObject m_OwnerGameObject = m_Owner;
                    Loadout thisLoadout = this;
					Messenger<GameObject, GameObject, Loadout>.Broadcast(debrisGameObject, "PreFiredFromDebrisShield", ref debrisGameObject, ref m_OwnerGameObject, ref thisLoadout, false);

					BasicEffect.StopEffect(ref m_AccumulateEffectInstance);
					
					// When networked, the projectile is a new instance of the debris's prefab,
					// looked up by its cached index. A connected client returns null for objects
					// flagged as server-only creations. Offline, the debris's Projectile component
					// is cloned directly.
					if((uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected)) || uLink.Network.isServerOrCellServer)
					{
						bool isServerOnlyCreation = NetworkHelpers.IsServerOnlyCreation(debrisGameObject);
						if(!isServerOnlyCreation || uLink.Network.isServerOrCellServer)
						{
							int prefabIndex = -1;
							Messenger<int>.Broadcast(debrisGameObject, "GetPrefabIndexCached", ref prefabIndex);
							GameObject prefabGameObject = null;
							Messenger<int, GameObject>.BroadcastToAllListeners("GetPrefabFromIndex", ref prefabIndex, ref prefabGameObject);
							GameObject instancedGameObject = Instantiate(prefabGameObject, m_Owner.transform.position, m_Owner.transform.rotation) as GameObject;
							retrievedDebrisProjectile = instancedGameObject.GetComponent<Projectile>();
                        }
					}
					else
					{
						Projectile debrisProjectile = debrisGameObject.GetComponent<Projectile>();
						if(null != debrisProjectile)
						{
							debrisProjectile.transform.parent = debrisProjectile.transform;
							retrievedDebrisProjectile = Instantiate(debrisProjectile, m_Owner.transform.position, m_Owner.transform.rotation) as Projectile;
						}
					}
					
					// The server and offline games destroy the fired piece and drop it from the
					// list. A connected client keeps it and moves on to the next index.
					if(!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected))
					{
						Messenger.Broadcast(debrisGameObject, "PrepareForSilentDeath");
						Destroy(debrisGameObject);
						m_AccumulatedDebris.RemoveAt(fireIndex);
					}
					else
					{
						m_AssumedFireIndex++;
					}
				}
			}
		}
		
		return retrievedDebrisProjectile;
	}

	float GetOwnerLocalRotationZ()
	{
		if(null == m_Owner)
		{
			return 0.0f;
		}

		return m_Owner.transform.localRotation.eulerAngles.z;
	}

	/// <summary>
	/// Rotates by the orbit speed minus the owner's change in roll since the last frame. At 90
	/// degrees per second and 0.1 seconds, with the owner rolling +5, the shield turns 9 - 5 = 4
	/// degrees.
	/// </summary>
	void UpdateDebrisOrbit()
	{
		float currentOwnerLocalRotationZ = GetOwnerLocalRotationZ();
		float ownerRotationZChange = currentOwnerLocalRotationZ - m_LastOwnerLocalRotationZ;
		transform.Rotate(0.0f, 0.0f, m_OrbitDegreesPerSecond * Time.deltaTime - ownerRotationZChange);
		m_LastOwnerLocalRotationZ = currentOwnerLocalRotationZ;
	}
}
