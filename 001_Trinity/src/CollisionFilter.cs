/*
 * Makes this object ignore physics collisions with Spawnable objects, chosen by their team
 * relation to it. At Start it reads its own team from m_TeamObject and checks every Spawnable in
 * the scene. After that, each OnSpawnableCreated message on this object checks the new spawnable.
 * The team an object reports through GetTeam picks the teammate, enemy or neutral CollideType, and
 * that setting decides whether collisions are ignored across both hierarchies. PoolAwake restores
 * the enabled state recorded in Awake and reruns Start when the object is reused.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class CollisionFilter : MonoBehaviour
{
	/// <summary>
	/// NONE keeps collisions. ALL ignores them. PLAYERS_ONLY ignores objects whose NetworkHints has
	/// useInitialPlayerData set. SHIPS_ONLY ignores objects tagged Player, DotaCreep or Krill.
	/// </summary>
	public enum CollideType
	{
		NONE,
		ALL,
		PLAYERS_ONLY,
		SHIPS_ONLY
	}

	public GameObject m_TeamObject;

	public CollisionFilter.CollideType m_IgnoreCollisionWithTeammates;

	public CollisionFilter.CollideType m_IgnoreCollisionWithEnemies;

	public CollisionFilter.CollideType m_IgnoreCollisionWithNeutrals;

	/// <summary>
	/// -1 means no team; objects reporting -1 are treated as neutrals.
	/// </summary>
	public int m_Team = -1;

	protected bool m_EnabledAtAwake = true;

	private void Awake()
	{
		this.m_EnabledAtAwake = this.enabled;
	}

	private void OnEnable()
	{
		Messenger<GameObject, GameObject>.AddListener(base.gameObject, "OnSpawnableCreated", new Callback<GameObject, GameObject>(this.OnSpawnableCreated));
	}

	private void OnDisable()
	{
		Messenger<GameObject, GameObject>.RemoveListener(base.gameObject, "OnSpawnableCreated", new Callback<GameObject, GameObject>(this.OnSpawnableCreated));
	}

	private void PoolAwake()
	{
		if (this.enabled != this.m_EnabledAtAwake)
		{
			this.enabled = this.m_EnabledAtAwake;
		}
		if (this.enabled)
		{
			base.Invoke("Start", 0f);
		}
	}

	private void Start()
	{
		if (null != this.m_TeamObject)
		{
			Messenger<int>.Broadcast(this.m_TeamObject, "GetTeam", ref this.m_Team, true);
		}
		// Scans the whole scene, so cost grows with the number of Spawnables.
		Spawnable[] spawnables = UnityEngine.Object.FindObjectsOfType(typeof(Spawnable)) as Spawnable[];
		for (int i = 0; i < spawnables.Length; i++)
		{
			Spawnable spawnable = spawnables[i];
			this.ProcessObject(spawnable.gameObject);
		}
	}

	private void ProcessObject(GameObject obj)
	{
		// The object never filters against itself.
		if (obj == base.gameObject)
		{
			return;
		}
		int objTeam = -1;
		Messenger<int>.Broadcast(obj, "GetTeam", ref objTeam, true);
		// Example with own team 2: an object reporting 2 uses the teammate setting, 3 uses the
		// enemy setting and -1 the neutral setting. While m_Team is still -1, any object with a
		// team counts as an enemy.
		CollisionFilter.CollideType collideType = (objTeam != -1) ? ((objTeam != this.m_Team) ? this.m_IgnoreCollisionWithEnemies : this.m_IgnoreCollisionWithTeammates) : this.m_IgnoreCollisionWithNeutrals;
		bool ignores = false;
		if (collideType == CollisionFilter.CollideType.ALL)
		{
			ignores = true;
		}
		else if (collideType == CollisionFilter.CollideType.PLAYERS_ONLY)
		{
			NetworkHints networkHints = obj.GetComponent<NetworkHints>();
			if (null != networkHints)
			{
				ignores = networkHints.useInitialPlayerData;
			}
		}
		else if (collideType == CollisionFilter.CollideType.SHIPS_ONLY)
		{
			KillTag killTag = obj.GetComponent<KillTag>();
			if (null != killTag && (killTag.m_KillTagType == KillTag.KillTagType.Player || killTag.m_KillTagType == KillTag.KillTagType.DotaCreep || killTag.m_KillTagType == KillTag.KillTagType.Krill))
			{
				ignores = true;
			}
		}
		// Applied only when both objects are active in the hierarchy and neither has a disabled
		// collider; a missing collider does not prevent it.
		if (ignores && (!(null != base.gameObject.collider) || base.gameObject.collider.enabled) && (!(null != obj.collider) || obj.collider.enabled) && base.gameObject.activeInHierarchy && obj.activeInHierarchy)
		{
			Utilities.IgnoreCollisionBetweenGameObjectAndHierarchy(base.gameObject, obj, true);
		}
	}

	private void OnSpawnableCreated(ref GameObject Spawnable, ref GameObject Spawner)
	{
		this.ProcessObject(Spawnable);
	}
}
