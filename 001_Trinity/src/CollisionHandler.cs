/*
 * Turns physics collisions on clients into collision effects. Each mapping pairs a layer mask and
 * an optional prefab filter with a CollisionEffect prefab. When a collision lies near the main
 * camera, each mapping that matches the other object, and whose prefab speed threshold is met,
 * gets an effect at the first contact point. That effect is played with the relative speed as its
 * magnitude.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class CollisionHandler : MonoBehaviour
{
	[Serializable]
	public class CollisionMapping
	{
		public LayerMask m_LayerFilter;

		public PrefabPointer m_ColliderPrefabFilter;

		public CollisionEffect m_CollisionEffectPrefab;
	}

	public CollisionHandler.CollisionMapping[] m_CollisionMappings;

	protected float m_LastEffect;

	/// <summary>
	/// Minimum seconds between handled collisions, shared by all mappings.
	/// </summary>
	protected float m_SpazTimer = 0.1f;

	private void Awake()
	{
		bool hasEffect = false;
		CollisionHandler.CollisionMapping[] collisionMappings = this.m_CollisionMappings;
		for (int i = 0; i < collisionMappings.Length; i++)
		{
			CollisionHandler.CollisionMapping collisionMapping = collisionMappings[i];
			if (null != collisionMapping.m_CollisionEffectPrefab)
			{
				hasEffect = true;
				break;
			}
		}
		// With no effect prefab in any mapping, or with no mappings at all, the component removes
		// itself.
		if (!hasEffect)
		{
			UnityEngine.Debug.LogWarning("CollisionHandler has no effect (" + base.name + ")");
			UnityEngine.Object.Destroy(this);
		}
	}

	public void OnCollisionEnter(Collision CollisionInfo)
	{
		if (!uLink.Network.isServerOrCellServer && null != Camera.main)
		{
			Vector3 vector = CollisionInfo.contacts[0].point - Camera.main.transform.position;
			// Distance is measured in the XY plane only. 250000 is 500 squared, so contacts more
			// than 500 units from the camera are ignored.
			vector.z = 0f;
			if (vector.sqrMagnitude < 250000f)
			{
				this.HandleCollision(CollisionInfo);
			}
		}
	}

	private void HandleCollision(Collision CollisionInfo)
	{
		GameObject gameObject = CollisionInfo.gameObject;
		if (null != gameObject)
		{
			float now = Time.time;
			if (now - this.m_LastEffect < this.m_SpazTimer)
			{
				return;
			}
			// The timer resets before the mappings are checked, so a collision that matches
			// nothing still starts the cooldown.
			this.m_LastEffect = now;
			PrefabPointer component = gameObject.GetComponent<PrefabPointer>();
			CollisionHandler.CollisionMapping[] collisionMappings = this.m_CollisionMappings;
			foreach (CollisionHandler.CollisionMapping collisionMapping in collisionMappings)
			{
				// The layer test needs bit gameObject.layer set in the mask; for example, layer 8
				// needs bit 256.
				if (null != collisionMapping.m_CollisionEffectPrefab && CollisionInfo.relativeVelocity.magnitude >= collisionMapping.m_CollisionEffectPrefab.m_CollisionSpeedThreshold && (collisionMapping.m_LayerFilter.value & 1 << gameObject.layer) != 0 && (null == collisionMapping.m_ColliderPrefabFilter || (null != component && collisionMapping.m_ColliderPrefabFilter.Is(component))))
				{
					BasicEffect effect = BasicEffect.GetEffect(collisionMapping.m_CollisionEffectPrefab, CollisionInfo.contacts[0].point, base.transform.rotation);
					CollisionEffect collisionEffect = effect as CollisionEffect;
					// Only CollisionEffect results are played.
					if (null != collisionEffect)
					{
						collisionEffect.Play(base.gameObject, gameObject, CollisionInfo.relativeVelocity.magnitude);
					}
				}
			}
		}
	}
}
