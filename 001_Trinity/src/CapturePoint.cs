using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tracks who stands in the zone. It moves capture progress toward the outnumbering team and
/// destroys itself when ownership changes.
/// </summary>
public class CapturePoint : uLink.MonoBehaviour
{
	public int m_UnitsPerSecond = 1;
	/// <summary>
	/// Extra rate fraction per head of advantage, applied only when the lead is more than one.
	/// </summary>
	public float m_PercentPerDragon = 0.2f;
	
	public int m_UnitsToCapture = 60;
	private float m_UnitsCaptured = 0.0f;
	
	public int m_OwningTeam = -1;	//	all CPs start neutral

	public bool m_MinionsCanCapture = false;

	private int m_TeamCapturingPoint = -1;
	private int m_SpawnerID = -1;

	private List<GameObject> m_ObjectsInPoint = new List<GameObject>();
	
	public CapturePointSpawner m_Spawner;
	
	public Alert.AlertType alertOnLostType = Alert.AlertType.NONE;
	public Alert.AlertType alertOnGainedType = Alert.AlertType.NONE;

	bool m_Capturable = true;
	
	public void Awake() 
	{
	}
	
	public void PoolAwake() 
	{
	}
	
	public void Start() 
	{
		//	tell everyone I've been created
		CapturePoint me = this;
		Messenger<CapturePoint>.BroadcastToAllListeners(MsgKeys.RegisterCapturePoint, ref me);
	}
	
	public void OnEnable() 
	{
		Messenger<uLink.NetworkPlayerWrapper, bool>.AddListener( gameObject, "ListenForPlayer", OnListenForPlayer );
	}
	
	public void OnDisable()
	{
		Messenger<uLink.NetworkPlayerWrapper, bool>.RemoveListener( gameObject, "ListenForPlayer", OnListenForPlayer );
	}
	
	public void Update() 
	{
		ProcessObjectsInPoint();
		
	}
	
	//	keep track of who is here for proximal vision / team control
	protected void OnTriggerEnter(Collider OtherCollider)
	{
		{
			if(null == OtherCollider.gameObject)
				return;
			
			// Objects with several colliders fire this more than once; each object is listed once.
			if (m_ObjectsInPoint.Contains(OtherCollider.gameObject))
				return;

			
			//	if the guy coming in is a dota creep or player, process him in the capture point list.
			bool cheatDetected = false;
			KillTag kt = OtherCollider.GetComponent<KillTag>();
			if (null != kt)
			{
				// Only players, and creeps when m_MinionsCanCapture is set, are listed. Other
				// objects still trigger the state RPC below.
				if (kt.m_KillTagType == KillTag.KillTagType.Player ||
					(kt.m_KillTagType == KillTag.KillTagType.DotaCreep && m_MinionsCanCapture))
				{
					NetworkHints hints = OtherCollider.gameObject.GetComponent<NetworkHints>();
					if(hints != null)
					{
						// Flagged objects are neither listed nor followed by the RPC.
						cheatDetected = hints.GetIsCheaterSuspect();
						if(!cheatDetected)
						{
							AddObjectToPoint(OtherCollider.gameObject);
						}
					}
					else
					{
						AddObjectToPoint(OtherCollider.gameObject);
					}
				}
			}
			
			//	make sure of current capply state if I'm the host
			if (uLink.Network.isServerOrCellServer && !cheatDetected)
			{
				float percentCaptured = 0.0f;
				percentCaptured = m_UnitsCaptured / m_UnitsToCapture;
				NetworkManager.RPC(
					networkView,
					"CUpdt",
					uLink.RPCMode.Others,
					percentCaptured,
					m_UnitsCaptured,
					m_Capturable
				);
			}
		}
	}
	
	protected void AddObjectToPoint(GameObject colliderGameObject)
	{
		// Objects entering while uncapturable are dropped and not added later unless they leave
		// and re-enter.
		if(colliderGameObject == null || !m_Capturable)
			return;
			
		m_ObjectsInPoint.Add(colliderGameObject);
	}	
	
	protected void OnTriggerExit(Collider OtherCollider)
	{
		if (null == OtherCollider.gameObject)
			return;
		
		if (!m_ObjectsInPoint.Contains(OtherCollider.gameObject))
			return;
		
		m_ObjectsInPoint.Remove(OtherCollider.gameObject);
	}	
	
	//	keep track of who is in this point and see if someone is capturing it / changing ownership
	private void ProcessObjectsInPoint()
	{
		//	remove reference to me if the object that entered me is destroyed
		m_ObjectsInPoint.RemoveAll(delegate(GameObject item) 
		{
			// Must run before the active check, which dereferences each item.
			return item == null; 
		});
		
		//	remove reference to me if the object is no longer active
		m_ObjectsInPoint.RemoveAll(delegate(GameObject item) 
		{
			return !item.activeInHierarchy; 
		});
		
		//	no valid objects in the point, no capturing/holding to do.
		if (m_ObjectsInPoint.Count <= 0)
			return;
		
		int numTeam0Objects = 0;
		int numTeam1Objects = 0;
		//	see which guys are playing side 0 or 1
		foreach (GameObject pointEntered in m_ObjectsInPoint)
		{
			int aTeam = -1;
			Messenger<int>.Broadcast(pointEntered, "GetTeam", ref aTeam, true);
			if (aTeam == 0)
			{
				numTeam0Objects++;
			}
			else if (aTeam == 1)
			{
				numTeam1Objects++;
			}
		}
		
		//	if points aren't empty and there aren't an even number on both sides, determine the result of the CP
		if (m_ObjectsInPoint.Count > 0 && numTeam0Objects != numTeam1Objects)
		{
			ProcessCapture(numTeam0Objects, numTeam1Objects);
		}
	}	
	
	//	get a total number of enemies in the point from a requesting team
	public int GetNumEnemiesInPoint(int peekingTeam)
	{
		// Objects whose team is unknown (-1) are not counted as enemies.
		int totalEnemies = 0;
		for (int i = 0; i < m_ObjectsInPoint.Count; ++i)
		{
			int teamOfObject = -1;
			Messenger<int>.Broadcast(m_ObjectsInPoint[i], "GetTeam", ref teamOfObject, true);
			
			if(teamOfObject != -1 && teamOfObject != peekingTeam)
			{
				++totalEnemies;
			}
		}
		return totalEnemies;
	}
	
	//	let's run a capture process. lot of random variables in here ripe for balance adjusting.
	//	Note: this works under the assumption that the player got into the point via some collider enter/exit trigger. if there hasn't been some event to move the player / teams in/out of the point, no state changes here.
	private void ProcessCapture(int numTeam0Objects, int numTeam1Objects)
	{
		// A tie never reaches here, so team 1 means team 1 strictly leads.
		int teamWithMorePresent = numTeam0Objects > numTeam1Objects ? 0 : 1;
		int numCapturing = Mathf.Abs(numTeam0Objects - numTeam1Objects);
		//	This decides who we're going to try to get points for at the end of this call
		bool addingUnits = true;
		// Snapshot used to send a HUD update only when progress moved.
		float unitsCaptured = m_UnitsCaptured;
		
		// Order matters: presence picks the direction, the award moves the units, and ownership is
		// resolved from the result.
		ProcessTeamPresence(teamWithMorePresent, ref addingUnits);
		
		AwardCaptureUnits(numCapturing, ref addingUnits);
			
		HandleCPOwnership(teamWithMorePresent, ref addingUnits);
		
		//	if capturing status has changed, then update server so clients can know about it
		if (unitsCaptured != m_UnitsCaptured)
		{
			float percentCaptured = 0.0f;
			percentCaptured = m_UnitsCaptured / m_UnitsToCapture;
			Messenger<float, int>.Broadcast(gameObject, MsgKeys.CaptureStatusUpdate, ref percentCaptured, ref m_OwningTeam, true);
		}
	}
	
	private void ProcessTeamPresence(int teamWithMorePresent, ref bool addingUnits)
	{
		// On a neutral point, the first team to outnumber becomes the capturing team. Anyone else
		// leading only reduces progress.
		if (-1 == m_OwningTeam)
		{
			if (-1 == m_TeamCapturingPoint)
			{
				m_TeamCapturingPoint = teamWithMorePresent;
				Messenger<int>.Broadcast(gameObject, "SetCapturingTeam", ref m_TeamCapturingPoint);
				addingUnits = true;
			}
			else
			{
				//	if capturing team has more people than the other team, then they are adding units
				addingUnits = teamWithMorePresent == m_TeamCapturingPoint;
			}
		}
		else
		{
			//	if owning team has more people than the other team, then they are adding units
			addingUnits = teamWithMorePresent == m_OwningTeam;
		}
	}
	
	private void AwardCaptureUnits(int numCapturing, ref bool addingUnits)
	{
		//	the adjustment ratio amount where units captured is multiplied by
		float amountToMultiplyRate = numCapturing == 1 ? 0.0f : m_PercentPerDragon;
		
		if (addingUnits)
		{
			if (m_UnitsCaptured < m_UnitsToCapture)
				m_UnitsCaptured += (m_UnitsPerSecond + m_UnitsPerSecond * numCapturing * amountToMultiplyRate) * Time.deltaTime;
		}
		else
		{
			if (m_UnitsCaptured > 0.0f)
				m_UnitsCaptured -= (m_UnitsPerSecond + m_UnitsPerSecond * numCapturing * amountToMultiplyRate) * Time.deltaTime;
		}
	}
	
	private void HandleCPOwnership(int teamWithMorePresent, ref bool addingUnits)
	{
		//	if we don't control it and my units captured is negative, it's unowned again
		int prevTeamOwningPoint = m_OwningTeam;

		// Progress reduced to zero leaves the point neutral and hands the capture to the leading
		// team.
		if (!addingUnits && m_UnitsCaptured <= 0)
		{
			m_OwningTeam = -1;
			m_TeamCapturingPoint = teamWithMorePresent;
			m_UnitsCaptured = 0.0f;
			Messenger<int>.Broadcast(gameObject, "SetCapturingTeam", ref m_TeamCapturingPoint);
		}
		//	if we control it or I'm just foolish, make sure I'm at the max units captured if Units get surppases that number.
		else if (addingUnits && m_UnitsCaptured >= m_UnitsToCapture)
		{
			// Reaching the limit gives ownership to the capturing team.
			m_OwningTeam = m_TeamCapturingPoint;				
			m_UnitsCaptured = m_UnitsToCapture;
		}
		
		//	subbing and re-creation as neutral if our ownership changes
		if (prevTeamOwningPoint != m_OwningTeam)
		{
			//	if that was successful, reset state and let everyone know I'm gone
			BroadcastAlert(alertOnLostType, prevTeamOwningPoint);
			CapturePoint me = this;
			Messenger<CapturePoint>.BroadcastToAllListeners(MsgKeys.UnregisterCapturePoint, ref me);
			
			if (null != m_Spawner)
			{
				m_Spawner.OnOwnershipChange(ref m_OwningTeam);
			}	
		
			// The server's networked destroy removes connected clients' copies, so they do nothing
			// here. An unconnected game returns the object to the pool.
			if ( uLink.Network.isServerOrCellServer && null != networkView )
			{
				uLink.Network.Destroy(gameObject);
			}
			else if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
			{
			}
			else
			{
				GameObjectPoolManager.Destroy(gameObject, true);				
			}
		}
	}
	
	[RPC]
	public void OnCapture(int teamCapturingPoint, int spawnerID)
	{
		//	someone captured the point! wicked!
		//	-1 can never actually capture a point so this means the point is neutral. 
		//		(non client) destroy my objects as things are reset
		//		(client)	play Effects + update resources.
		if (-1 != teamCapturingPoint)
		{
			m_UnitsCaptured = m_UnitsToCapture;
			m_TeamCapturingPoint = teamCapturingPoint;
			m_SpawnerID = spawnerID;
		}
		else
		{
			//	I gotta be on the client since server doesn't handle this guy, so reset state
			SetIsCapturable(true);
		}
		BroadcastAlert(alertOnGainedType);
		
		//	Only let the server call his function because the client is certain about the state of this point at this point. if this is the last message a client will get, it's the right one. let's broadcast this to everyone in the GAME
		if ( uLink.Network.isServerOrCellServer && null != networkView )
		{
			NetworkManager.RPC(
				networkView,
				"OnCapture",
				uLink.RPCMode.Others,
				teamCapturingPoint,spawnerID	//	arguments
			);
		}
		else
		{
			Transform exit = transform;
			Messenger<int, int, Transform>.BroadcastToAllListeners(MsgKeys.CapturePointCaptured, ref teamCapturingPoint, ref spawnerID, ref exit);
		}
	}
	

	
	public float GetPercentCaptured()
	{
		return m_UnitsCaptured / m_UnitsToCapture;
	}
	
	[RPC]
	public void CUpdt(float percent, float unitsCaptured, bool isCapturable)
	{
		//	update capture state + send to hud
		if (!uLink.Network.isServerOrCellServer)
		{
			m_Capturable = isCapturable;
			m_UnitsCaptured = unitsCaptured;
			Messenger<float, int>.Broadcast(gameObject, MsgKeys.CaptureStatusUpdate, ref percent, ref m_OwningTeam, true);
		}
	}
	
	//	Maintain this method for minion spawner guys, for the changes. The value should always be -1 if not required.
	public int GetSpawnerID()
	{
		if (null != m_Spawner)
		{
			return m_Spawner.m_SpawnerID;
		}
		return -1;
	}
	
	[RPC]
	public void SetIsCapturable(bool isCapturable)
	{
		m_Capturable = isCapturable;
		// Only the server relays, so a client's call changes only its local copy.
		if (uLink.Network.isServerOrCellServer)
		{
			NetworkManager.RPC(
				networkView,
				"SetIsCapturable",
				uLink.RPCMode.Others,
				isCapturable
			);
		}
	}
	
	
	private void BroadcastAlert(Alert.AlertType whichAlert, int alertTeam = -1)
	{
		//	clients should egt calls about alerts, no the server.
		if (Alert.AlertType.NONE != whichAlert && !uLink.Network.isServerOrCellServer)
		{
			Alert cap = null;
			Messenger<Alert.AlertType, Alert>.BroadcastToAllListeners(MsgKeys.GetAlertByType, ref whichAlert, ref cap);
			if (null != cap)
			{
				Alert alert = Instantiate(cap) as Alert;
				alert.victim = gameObject;
				// -1 means use the current owner.
				alert.teamID = (alertTeam == -1 ? m_OwningTeam : alertTeam);
				Messenger<Alert>.BroadcastToAllListeners(MsgKeys.Alert, ref alert);
			}
		}
	}	
	
	//	SERVERNOTE:	send states out and mark ratio of guys capturing if a new player comes along. guard this also for script-destroyed CPs that are initialized after the script is sent. (This is benign)
	public void OnListenForPlayer(ref uLink.NetworkPlayerWrapper Player, ref bool Enabled)
	{
		if (!Enabled)
			return;

		// Skips points whose network view has no id yet.
		if (uLink.Network.isServerOrCellServer && null != networkView && networkView.viewID != uLink.NetworkViewID.unassigned)
		{
			//	capture state
			NetworkManager.RPC(
				networkView,
				"OnCapture",
				Player.np,
				(int)(-1 == m_OwningTeam ? -1 : m_TeamCapturingPoint),
				(int)m_SpawnerID
			);

			//	capturable
			NetworkManager.RPC(
				networkView,
				"SetIsCapturable",
				Player.np,
				m_Capturable
			);
			
			//	unit percentages
			float percentCaptured = 0.0f;
			percentCaptured = m_UnitsCaptured / m_UnitsToCapture;
			NetworkManager.RPC(
				networkView,
				"CUpdt",
				Player.np,
				percentCaptured,
				m_UnitsCaptured,
				m_Capturable
			);
		}
	}
}
