/*
 * When this object is destroyed, it tells its spawning CapturePointSpawner that the immunity
 * objects are gone and makes that spawner's capture point capturable again. On the server it also
 * sends the spawner ID through NetworkObject.sm_Self. The static handler repeats the spawner and
 * capturable updates on a connected client, finding the capture point by spawner ID through a
 * message.
 */
using UnityEngine;

public class CapturePointShield : MonoBehaviour 
{
	
	//	THIS DESTROYS CIRCLE OF PROTECTION
	private void OnDestroy()
	{
		Spawnable spawnable = GetComponent<Spawnable>();
		int CapturePointSpawnerID = -1;
		if(spawnable != null)
		{
			GameObject spawningGameObject = spawnable.GetSpawningGameObject();
			if (null != spawningGameObject)
			{
				CapturePointSpawner capturePointSpawner = spawningGameObject.GetComponent<CapturePointSpawner>();
				if(null != capturePointSpawner)
				{
					capturePointSpawner.ImmunityObjectsDestroyed();
					CapturePointSpawnerID = capturePointSpawner.m_SpawnerID;
					CapturePoint spawnedCapturePoint = capturePointSpawner.GetSpawnedCapturePoint();
					if (null != spawnedCapturePoint)
					{
						// Reset is Capturable flag.
						spawnedCapturePoint.SetIsCapturable(true);
					}
					
					
					//	server shall update clients to the shield destruction state.
					if ( uLink.Network.isServerOrCellServer && null != NetworkObject.sm_Self )
					{
						NetworkObject.sm_Self.SendCPDestroyedRPC(CapturePointSpawnerID);
					}
				}
			}
		}
	}

	public static void OnCapturePointShieldDestroyed(int spawnerID)
	{
		
		// Only a connected client acts here; on the server, OnDestroy has already made these
		// changes.
		if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
		{
			CapturePoint capturePoint = null;
			// capturePoint stays null if no listener answers for this ID, and then nothing
			// changes.
			Messenger<int, CapturePoint>.BroadcastToAllListeners("GetCapturePointBySpawnerID", ref spawnerID, ref capturePoint);
			if (null != capturePoint && null != capturePoint.m_Spawner)
			{
				capturePoint.m_Spawner.ImmunityObjectsDestroyed();
				capturePoint.SetIsCapturable(true);
			}
		}
	}
}
