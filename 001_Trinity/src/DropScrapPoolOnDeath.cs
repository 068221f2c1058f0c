/*
 * When this object's energy pool is depleted, it turns part of the scrap held in its ScrapPool
 * into collectable scrap objects at its position. Connected clients skip this; the server or an
 * unconnected process does it. Awake clamps the settings and builds a copy of the prefab list
 * sorted by worth. OnEnable and OnDisable add and remove the depletion listener on this object.
 * Drop first subtracts the amount from the object through an AlterATOMs broadcast. It then keeps
 * spawning the most valuable prefab that still fits. Spawns go over the network when running as
 * server and the prefab has a NetworkView, otherwise through the local object pool.
 */
using UnityEngine;

[RequireComponent(typeof(ScrapPool))]
public class DropScrapPoolOnDeath: uLink.MonoBehaviour {

	public ScrapCollectable[] m_ScrapCollectablePrefabs;
	/// <summary>
	/// Clamped to 0..1 in Awake and multiplied with the scrap currently in cargo.
	/// </summary>
	public float m_FractionOfPoolToDrop = 1.0f;
	public bool m_InheritRotation = false;
	public bool m_InheritVelocity = true;
	public bool m_RandomVelocity = true;
	/// <summary>
	/// Clamped to at least zero in Awake, so Random.Range always gets a valid -max..max span per
	/// axis.
	/// </summary>
	public float m_MaxRandomVelocity = 30.0f;
	private ScrapPool m_ScrapPool;
	/// <summary>
	/// Highest worth first, built once in Awake, so later edits to m_ScrapCollectablePrefabs are
	/// not picked up.
	/// </summary>
	private ScrapCollectable [] m_ScrapCollectablePrefabsSortedByWorth;

	public void Awake() {
		m_FractionOfPoolToDrop = Mathf.Clamp(m_FractionOfPoolToDrop, 0.0f, 1.0f);
		m_MaxRandomVelocity = Mathf.Max(0.0f, m_MaxRandomVelocity);
		m_ScrapPool = gameObject.GetComponent<ScrapPool>();
		BuildScrapCollectablePrefabsSortedByWorth();
	}

	public void OnEnable() {
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(this.gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
	}

	public void OnDisable() {
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(this.gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
	}

	private static int CompareScrapCollectablePrefabs(ScrapCollectable A, ScrapCollectable B) {
		// Comparing B to A reverses the usual order, so worths 5, 20, 10 sort to 20, 10, 5.
		return B.m_Worth.CompareTo(A.m_Worth);
	}

	private void BuildScrapCollectablePrefabsSortedByWorth() {
		// Sorting a clone leaves the inspector array in its own order.
		m_ScrapCollectablePrefabsSortedByWorth = (ScrapCollectable[]) m_ScrapCollectablePrefabs.Clone();
		System.Array.Sort(m_ScrapCollectablePrefabsSortedByWorth, CompareScrapCollectablePrefabs);
	}

	public void OnEnergyPoolDepleted(ref GameObject DepletedGameObject, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Projectile) {
		if(null != DepletedGameObject) {
			if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected) {
				// The listener is keyed to this object, but the instance id check still makes sure
				// the depleted object is this one.
				if(m_ScrapCollectablePrefabs.Length > 0 && DepletedGameObject.GetInstanceID() == this.gameObject.GetInstanceID()) {
					int Team = 0;
					// Team stays 0 if nothing answers the query.
					Messenger<int>.Broadcast(this.gameObject, "GetTeamKilledBy", ref Team);
					Drop(DepletedGameObject, Team);
				}
			}
		}
	}

	private void Drop(GameObject DestroyedSpawnableGameObject, int DestroyingTeam) {
		// Without inheritance this stays the default struct with all components zero, not
		// Quaternion.identity.
		Quaternion rotation = new Quaternion();

		if(m_InheritRotation) {
			rotation = DestroyedSpawnableGameObject.transform.rotation;
		}

		// Example: 47 scrap with a fraction of 0.5 gives 23.5, floored to 23.
		int ScrapToDrop = Mathf.FloorToInt(m_ScrapPool.GetCurrentScrapInCargo()*m_FractionOfPoolToDrop);
		//remove dropped scrap from ship on death
		int AlterAmount = -(ScrapToDrop);
		Messenger<int>.Broadcast(DestroyedSpawnableGameObject, MsgKeys.AlterATOMs, ref AlterAmount);

		int CurrentScrapCollectablePrefab = 0;
		// The index only moves forward because the remainder only shrinks. With worths 20, 10, 5
		// and 23 to drop: spawn 20, leaving 3. No prefab fits 3, so the scan runs past the end and
		// the loop stops.
		while (ScrapToDrop > 0) {
			
			//get lesser valued prefab if we dont have enough left to drop this one
			for(;CurrentScrapCollectablePrefab < m_ScrapCollectablePrefabsSortedByWorth.Length 
			&& null != m_ScrapCollectablePrefabsSortedByWorth[CurrentScrapCollectablePrefab]
			&& ScrapToDrop < m_ScrapCollectablePrefabsSortedByWorth[CurrentScrapCollectablePrefab].m_Worth; CurrentScrapCollectablePrefab++) {
				//intentionally left blank
			}

			// A remainder smaller than the cheapest prefab ends the drop here.
			if(CurrentScrapCollectablePrefab >= m_ScrapCollectablePrefabsSortedByWorth.Length) {
				ScrapToDrop = 0; //not enough worth in small scrap prefabs to round out what we have left, leave some scrap in pool
				break;
			}

			ScrapCollectable scrapInstance;

			//spawn over network if we are the server
			if(uLink.Network.isServerOrCellServer && null != m_ScrapCollectablePrefabsSortedByWorth[CurrentScrapCollectablePrefab].GetComponent<uLink.NetworkView>()) {
				// The destroying team is passed as the last argument of the networked instantiate.
				scrapInstance = (ScrapCollectable) uLink.Network.Instantiate(m_ScrapCollectablePrefabsSortedByWorth[CurrentScrapCollectablePrefab], 
																DestroyedSpawnableGameObject.transform.position, 
																rotation,
																(uLink.NetworkGroup) 0,
																DestroyingTeam);
			}
			//spawn locally if we are the client
			else {
				scrapInstance = GameObjectPoolManager.Instantiate(m_ScrapCollectablePrefabsSortedByWorth[CurrentScrapCollectablePrefab].gameObject, 
																		DestroyedSpawnableGameObject.transform.position, 
																		rotation).GetComponent<ScrapCollectable>();
			}


			// The team is also set on the spawned scrap by message, which covers the locally
			// pooled path too.
			Messenger<int>.Broadcast(scrapInstance.gameObject, "SetTeam", ref DestroyingTeam);
			//ignore collisions between dropper's parent hierarchy and dropped scrap
			Utilities.IgnoreCollisionBetweenHierarchies(DestroyedSpawnableGameObject, scrapInstance.gameObject, true);

			// Velocity is inherited first and the random offset is added after it, so with a
			// maximum of 30 each axis ends within ±30 of the dropper's velocity.
			if(null != scrapInstance.gameObject.rigidbody) {
				if(m_InheritVelocity && null != DestroyedSpawnableGameObject.rigidbody) {
					scrapInstance.gameObject.rigidbody.velocity = DestroyedSpawnableGameObject.rigidbody.velocity;
				}
				if(m_RandomVelocity) {
					Vector3 randVelocityAdd = new Vector3();
					randVelocityAdd.x = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
					randVelocityAdd.y = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
					randVelocityAdd.z = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
					
					scrapInstance.gameObject.rigidbody.velocity += randVelocityAdd;
				}
			}

			// The worth is subtracted only after a spawn, so the next pass re-checks the same
			// prefab against the smaller remainder.
			ScrapToDrop -= m_ScrapCollectablePrefabsSortedByWorth[CurrentScrapCollectablePrefab].m_Worth;
		}
	}

}
