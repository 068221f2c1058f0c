using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A gate on a gate projectile. A ship of the gate's team that enters it comes out at the other live gate placed by the
/// same ship; both gates then recharge for m_RechargeDuration seconds. A connected human player's client moves its own ship.
/// </summary>
public class Portal : MonoBehaviour
{
	public float m_RechargeDuration = 5.0f;
	public BasicEffect m_TeleportEffect = null;

	protected static List<Portal> sm_Portals = new List<Portal>();

	protected Projectile m_Projectile = null;
	protected float m_ChargedAtTime = 0.0f;

	void OnEnable()
	{
		m_Projectile = null;
		for (Transform t = transform; null != t && null == m_Projectile; t = t.parent)
		{
			m_Projectile = t.GetComponent<Projectile>();
		}
		m_ChargedAtTime = 0.0f;
		sm_Portals.Add(this);
	}

	void OnDisable()
	{
		sm_Portals.Remove(this);
	}

	public bool GetIsCharged()
	{
		return Time.time >= m_ChargedAtTime;
	}

	GameObject GetPlacer()
	{
		return (null != m_Projectile) ? m_Projectile.GetOriginatingGameObject() : null;
	}

	/// <summary>
	/// The newest other gate placed by the same ship.
	/// </summary>
	Portal GetLinkedPortal()
	{
		GameObject placer = GetPlacer();
		if (null == placer)
		{
			return null;
		}
		for (int i = sm_Portals.Count - 1; i >= 0; --i)
		{
			Portal other = sm_Portals[i];
			if (other != this && null != other && other.GetPlacer() == placer)
			{
				return other;
			}
		}
		return null;
	}

	void OnTriggerEnter(Collider other)
	{
		if (!GetIsCharged())
		{
			return;
		}
		Portal exit = GetLinkedPortal();
		if (null == exit || !exit.GetIsCharged())
		{
			return;
		}

		GameObject traveller = other.gameObject;
		PlayerNode node = null;
		Messenger<PlayerNode>.Broadcast(traveller, "GetPlayerNode", ref node, true);
		if (null == node)
		{
			return;
		}
		int gateTeam = -1;
		int travellerTeam = -2;
		Messenger<int>.Broadcast(gameObject, "GetTeam", ref gateTeam, true);
		if (-1 == gateTeam && null != m_Projectile)
		{
			Messenger<int>.Broadcast(m_Projectile.gameObject, "GetTeam", ref gateTeam, true);
		}
		Messenger<int>.Broadcast(traveller, "GetTeam", ref travellerTeam, true);
		if (gateTeam != travellerTeam)
		{
			return;
		}

		m_ChargedAtTime = exit.m_ChargedAtTime = Time.time + m_RechargeDuration;

		Vector3 exitPosition = exit.transform.position;
		exitPosition.z = 0.0f;
		float distance = (exitPosition - traveller.transform.position).magnitude;
		bool queued = false;
		Messenger<Vector3, float, bool>.Broadcast(traveller, "Warped", ref exitPosition, ref distance, ref queued, true);

		bool connectedClient = uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected;
		bool remoteHuman = uLink.Network.isServerOrCellServer && !node.m_IsBot && node.m_NetworkPlayer != uLink.NetworkPlayer.unassigned;
		if (connectedClient ? node.m_IsMe : !remoteHuman)
		{
			TrailEffect.KillExistingTrailEffects(traveller);
			traveller.transform.position = exitPosition;
		}
		if (!uLink.Network.isServerOrCellServer)
		{
			BasicEffect.PlayEffect(gameObject, m_TeleportEffect);
			BasicEffect.PlayEffect(exit.gameObject, m_TeleportEffect);
		}
	}
}
