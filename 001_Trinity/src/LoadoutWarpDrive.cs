using UnityEngine;

/// <summary>
/// Warps the owner m_MaxWarpDistance ahead along its facing (the ship's local X axis), or with m_WarpToDepot to the
/// nearest depot of its team that takes warps. m_DelayOnFire delays the jump. The owner's NetworkHints hears "Warped"
/// so the server accepts the jump; a connected human player's client moves its own ship.
/// </summary>
public class LoadoutWarpDrive : Loadout
{
	public float m_MaxWarpDistance = 50.0f;
	public bool m_WarpToDepot = false;
	public BasicEffect m_ArriveEffect = null;

	public override void DoActualFire()
	{
		base.DoActualFire();
		Warp();
	}

	protected void Warp()
	{
		if (null == m_Owner)
		{
			return;
		}

		Vector3 target = m_Owner.transform.position + m_Owner.transform.right * m_MaxWarpDistance;
		if (m_WarpToDepot)
		{
			Vector3 depotPosition = Vector3.zero;
			GameObject warpingObject = m_Owner;
			bool exact = false;
			Messenger<Vector3, GameObject, bool>.BroadcastToAllListeners("GetDepotWarpPosition", ref depotPosition, ref warpingObject, ref exact);
			if (depotPosition.magnitude == 0)
			{
				return;
			}
			target = depotPosition;
		}
		target.z = 0.0f;

		float distance = (target - m_Owner.transform.position).magnitude;
		bool queued = false;
		Messenger<Vector3, float, bool>.Broadcast(m_Owner, "Warped", ref target, ref distance, ref queued, true);

		bool connectedClient = uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected;
		bool isLocalPlayer = (null != m_OwnerPlayerNode) && m_OwnerPlayerNode.m_IsMe;
		bool remoteHuman = uLink.Network.isServerOrCellServer && null != m_OwnerPlayerNode && !m_OwnerPlayerNode.m_IsBot && m_OwnerPlayerNode.m_NetworkPlayer != uLink.NetworkPlayer.unassigned;
		if (connectedClient ? isLocalPlayer : !remoteHuman)
		{
			TrailEffect.KillExistingTrailEffects(m_Owner);
			m_Owner.transform.position = target;
		}
		if (!uLink.Network.isServerOrCellServer)
		{
			PlayEffect(m_ArriveEffect, target);
		}
	}
}
