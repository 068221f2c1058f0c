using UnityEngine;
using System.Collections.Generic;
using Network = uLink.Network;

// Un-necessary (?) class, since CapturePoint contains all info it needs, and all Spawner
// functions (such as Spawn()) happen clientside, so spawning can just be moved to CapturePoints
// OnNetworkInstantiate()...
public class CapturePointSpawner : Spawner
{
    public GameObject m_NeutralCapturePoint;

    public GameObject m_DarkCapturePoint;
    public GameObject m_LightCapturePoint;

    public GameObject m_DarkTurret;
    public GameObject m_LightTurret;

    public GameObject m_DarkShield;
    public GameObject m_LightShield;

	public GameObject m_DarkConduit;
	public GameObject m_LightConduit;

    public Transform[] m_TurretTransforms;
	public Transform[] m_ConduitTransforms;

    private List<Transform> m_SpawnedTurrets;
    private GameObject m_SpawnedCapturePoint;
    public int m_SpawnerID = 1;

    /// <summary>
    /// Starts every spawner as neutral. -1 takes the neutral branch unless it equals one of the
    /// team IDs.
    /// </summary>
    public override void Start()
    {
        base.Start();

        //default to neutral
        int newTeam = -1;
        OnOwnershipChange(ref newTeam);
    }

    /// <summary>
    /// Spawns the capture point and that team's shield, turrets and conduits. This runs only on the
    /// server or offline, so clients spawn nothing here: the server's points reach them.
    /// </summary>
    public void OnOwnershipChange(ref int newTeam)
    {
		m_Team = newTeam;
		
        if ( Network.isServerOrCellServer || OfflineManager.IsOfflineMode() )
		{
			GameObject CapturePoint = null;
			GameObject shield = null;
			GameObject turret = null;
			GameObject conduit = null;

			if (newTeam == TeamManager.LightTeamID) //light
			{
				CapturePoint = m_LightCapturePoint;
				shield = m_LightShield;
				turret = m_LightTurret;
				conduit = m_LightConduit;
			}
			else if (newTeam == TeamManager.DarkTeamID) //dark
			{
				CapturePoint = m_DarkCapturePoint;
				shield = m_DarkShield;
				turret = m_DarkTurret;
				conduit = m_DarkConduit;
			}
			else
			{
				// A neutral point gets only the point itself. Shield, turret and conduit stay
				// null, so their steps are skipped.
				CapturePoint = m_NeutralCapturePoint;
			}

			GameObject curShield = null;

			//clear out the old turrets
			m_SpawnedTurrets = new List<Transform>();

			// spawn the CapturePoint
			Spawnable CaptureSpawnable = CapturePoint.GetComponent<Spawnable>();
			if (CaptureSpawnable != null)
			{
				m_SpawnedCapturePoint = this.SpawnPrefab(CaptureSpawnable, transform.position);
				this.OnSpawnableSpawned(m_SpawnedCapturePoint);

				//notify the script that a new point has been captured
                CapturePoint CP = m_SpawnedCapturePoint.GetComponent<CapturePoint>();
                CP.m_Spawner = this;
                Transform teleSpot = transform;

                // OnCapture runs before the broadcast. Teleporters match on m_SpawnerID and use
                // this spawner's transform as their exit.
                CP.OnCapture(m_Team, m_SpawnerID);
                Messenger<int, int, Transform>.BroadcastToAllListeners(MsgKeys.CapturePointCaptured, ref m_Team, ref m_SpawnerID, ref teleSpot);
			}

			if (shield != null)
			{
				Spawnable shieldSpawnable = shield.GetComponent<Spawnable>();

				if (shieldSpawnable != null)
				{
					curShield = SpawnPrefab(shieldSpawnable, transform.position);
					OnSpawnableSpawned(curShield);
				}
			}

			if (turret != null)
			{
				Spawnable TurretSpawnable = turret.GetComponent<Spawnable>();
				Transform[] loc = GetTurrets();

				//spawn the turrets
				for (int i = 0; i < loc.Length; i++)
				{
					if (TurretSpawnable != null)
					{
						GameObject newTurret = SpawnPrefab(TurretSpawnable, loc[i].position);

						OnSpawnableSpawned(newTurret);
						m_SpawnedTurrets.Add(newTurret.transform);

						if (conduit != null)
						{
							Spawnable newcondSpawn = conduit.GetComponent<Spawnable>();

							// Conduits pair with turrets by index. Turrets past the end of
							// m_ConduitTransforms get no conduit.
							if (newcondSpawn != null && i < m_ConduitTransforms.Length)
							{
								GameObject newConduit = SpawnPrefab(newcondSpawn, m_ConduitTransforms[i].position, m_ConduitTransforms[i].rotation);
								OnSpawnableSpawned(newConduit);

								// Scale is copied from the marker because only position and
								// rotation are passed to SpawnPrefab.
								newConduit.transform.localScale = m_ConduitTransforms[i].localScale;

								if (newConduit)
								{
									newConduit.GetComponent<Spawnable>().SetImmunityObjects(new Transform[] { newTurret.transform });
								}
							}
						}
					}
				}
			}

			// The shield is linked to every turret from this spawn, and only when both a shield
			// and turrets exist.
			if (curShield != null && m_SpawnedTurrets.Count != 0)
			{
				//set up the shield
                Spawnable shieldSp = curShield.GetComponent<Spawnable>();
				shieldSp.SetImmunityObjects(m_SpawnedTurrets.ToArray());
			}
		}
    }

    public Transform[] GetSpawnedTurrets()
    {
        // Returns a copy, so callers cannot change the spawner's list.
        return m_SpawnedTurrets.ToArray();
    }

    public CapturePoint GetSpawnedCapturePoint()
    {
        CapturePoint retVal = null;

        if (m_SpawnedCapturePoint != null)
        {
            retVal = m_SpawnedCapturePoint.GetComponent<CapturePoint>();
        }

        return retVal;
    }

    Transform[] GetTurrets()
    {
        return m_TurretTransforms;
    }

    /// <summary>
    /// Removes the depot's invulnerability, loadout lock and negative-effect clearing from the
    /// spawned point.
    /// </summary>
    public void ImmunityObjectsDestroyed()
    {
        if (m_SpawnedCapturePoint != null)
        {
            //if shield and turret are gone, destroy the image
            Depot captureDepot = m_SpawnedCapturePoint.GetComponent<Depot>();

            if (captureDepot != null)
            {
                captureDepot.DefinitionChanged();
                captureDepot.m_Definition.providesInvulnerability = false;
                captureDepot.m_Definition.locksLoadouts = false;
                captureDepot.m_Definition.clearsNegativeEffects = false;
            }
        }
    }
}
