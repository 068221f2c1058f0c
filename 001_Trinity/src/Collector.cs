using UnityEngine;

/// <summary>
/// Collects the pickups within m_Radius for its ship (the loadout's owner when it sits on a loadout), and offers the
/// shield debris within m_Radius to its own object by the debris' collect message ("Attempt" + m_CollectMessage).
/// </summary>
public class Collector : MonoBehaviour
{
	public float m_Radius = 5.0f;

	protected Loadout m_Loadout;
	protected bool m_CollectsDebris;

	void Start()
	{
		m_Loadout = GetComponent<Loadout>();
		m_CollectsDebris = null != GetComponent<LoadoutDebrisShield>();
	}

	void Update()
	{
		Vector3 position = transform.position;
		GameObject owner = (null != m_Loadout) ? m_Loadout.GetOriginatorObject() : gameObject;
		if (null != owner)
		{
			float radiusSqr = m_Radius * m_Radius;
			for (int i = Collectable.sm_Active.Count - 1; i >= 0; --i)
			{
				if (i >= Collectable.sm_Active.Count)
				{
					continue;
				}
				Collectable collectable = Collectable.sm_Active[i];
				if (null != collectable && (collectable.transform.position - position).sqrMagnitude <= radiusSqr)
				{
					collectable.AttemptCollect(owner);
				}
			}
		}

		if (m_CollectsDebris)
		{
			foreach (Collider other in Physics.OverlapSphere(position, m_Radius))
			{
				DebrisShieldCollectable debris = other.GetComponent<DebrisShieldCollectable>();
				if (null != debris)
				{
					GameObject candidate = debris.gameObject;
					Messenger<GameObject>.Broadcast(gameObject, "Attempt" + debris.m_CollectMessage, ref candidate);
				}
			}
		}
	}
}
