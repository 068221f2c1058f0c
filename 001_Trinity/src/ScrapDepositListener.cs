/*
 * Counts scrap that players deposit toward a threshold and starts a team event when that threshold
 * is reached. On the server, or when not connected as a client, deposits add to the count, which
 * is capped at the threshold. Reaching it spawns a batch and tells remote peers through the BSDE
 * RPC, and every change is mirrored with the PDS RPC. Connected clients take the count only from
 * PDS and raise an alert when the fill fraction moves into a higher band. EndScrapDepositEvent may
 * zero the count, and newly listened-for players get the current value.
 */
using UnityEngine;
using uLink;

public class ScrapDepositListener : uLink.MonoBehaviour 
{
	[System.Serializable]
	public class AlertPercent
	{
		public Alert alert;
		public float percentFull;
	}
	
	/// <summary>
	/// -1 accepts deposits from any team; any other value accepts only players on that team.
	/// </summary>
	public int m_Team = -1;
	public int m_EventThreshold = 10000;
	public bool m_ResetOnEvent = true;
	public bool m_ResetOnlyIfTeamMatches = false;
	public bool m_ImmediateReset = false;
	public AlertPercent[] m_AlertAtPercentages;
	
	/// <summary>
	/// Never exceeds m_EventThreshold on the deposit path, because the count is clamped when the
	/// threshold is reached.
	/// </summary>
	protected int m_Deposited = 0;
	protected int m_ActiveTeam = -1;
	protected bool m_EventInProgress = false;
	
	
	private void OnEnable()
	{
		Messenger<int>.AddListener(gameObject, "BeginScrapDepositEvent", OnBeginScrapDepositEvent);
		Messenger.AddListener(gameObject, "EndScrapDepositEvent", OnEndScrapDepositEvent);
		Messenger<int, PlayerNode>.AddListener(gameObject, "PlayerDepositedScrap", OnPlayerDepositedScrap);
		Messenger<uLink.NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
	}
	
	
	private void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "BeginScrapDepositEvent", OnBeginScrapDepositEvent);
		Messenger.RemoveListener(gameObject, "EndScrapDepositEvent", OnEndScrapDepositEvent);
		Messenger<int, PlayerNode>.RemoveListener(gameObject, "PlayerDepositedScrap", OnPlayerDepositedScrap);
		Messenger<uLink.NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
	}
	
	
	private void OnBeginScrapDepositEvent(ref int teamBegan)
	{
		// While this is set, deposits are ignored until EndScrapDepositEvent clears it.
		m_EventInProgress = true;
		m_ActiveTeam = teamBegan;
	}
	
	
	private void OnEndScrapDepositEvent()
	{
		if(m_ResetOnEvent)
		{
			// With team matching on and m_Team 2, an event begun by team 1 leaves the count alone
			// but still clears the event state below.
			if(!m_ResetOnlyIfTeamMatches || m_ActiveTeam == m_Team)
			{
				m_Deposited = 0;
				SendScrapDepositUpdate(null);
				
				if(uLink.Network.isServerOrCellServer && null != networkView)
				{
					// Peers get 0 with an unassigned view ID, meaning no depositing player.
					NetworkManager.RPC(networkView, "PDS", uLink.RPCMode.Others, m_Deposited, uLink.NetworkViewID.unassigned);
				}
			}
		}
		
		m_EventInProgress = false;
		m_ActiveTeam = -1;
	}
	
	
	private void OnPlayerDepositedScrap(ref int Deposited, ref PlayerNode player)
	{		
		// Connected clients take their count from PDS instead, so counting here would add deposits
		// twice.
		if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			return;
		}
		
		if(m_Team == -1 || m_Team == player.Metrics.Team)
		{
			if(!m_EventInProgress)
			{
				bool allowReset = false;
				// The value before the deposit is kept so CheckAlerts can tell whether a band was
				// crossed.
				int prev = m_Deposited;
				m_Deposited += Deposited;
				
				Messenger<int, int, PlayerNode>.BroadcastToAllListeners(
					"ScrapDepositedWithThreshold", ref m_Deposited, ref m_EventThreshold, ref player);
				
				if(m_Deposited >= m_EventThreshold)
				{
					// With a threshold of 10000, a count of 9500 plus 800 is clamped to 10000.
					m_Deposited = m_EventThreshold;
					// The event is begun with this listener's own team, which may be -1.
					Messenger<int>.BroadcastToAllListeners("BeginScrapDepositEvent", ref m_Team);
					
					BatchSpawner batchSpawner = GetComponent<BatchSpawner>();
					if(null != batchSpawner)
					{
						batchSpawner.Spawn();
					}
					
					if(uLink.Network.isServerOrCellServer && null != networkView)
					{
						NetworkManager.RPC(networkView, "BSDE", uLink.RPCMode.Others, m_Team);
					}
					
					// Only a deposit that reached the threshold may trigger the immediate reset
					// below.
					allowReset = true;
				}
				
				SendScrapDepositUpdate(player);
				CheckAlerts(prev, m_Deposited);
				
				if(uLink.Network.isServerOrCellServer && null != networkView)
				{
					uLink.NetworkViewID playerViewID = uLink.NetworkViewID.unassigned;
					
					// A player with no spawned ship is sent as unassigned.
					if(null != player.m_SpawnedObject && null != player.m_SpawnedObject.m_ShipInstance)
					{
						playerViewID = player.m_SpawnedObject.m_ShipInstance.networkView.viewID;
					}
					NetworkManager.RPC(networkView, "PDS", uLink.RPCMode.Others, m_Deposited, playerViewID);
				}
				
				if(allowReset && m_ImmediateReset)
				{
					// Ends the event in the same call, zeroing the count if the reset settings
					// allow it.
					Messenger.BroadcastToAllListeners("EndScrapDepositEvent");
				}
			}
		}
	}
	
	
	[UnityEngine.RPC]
	private void BSDE(int team)
	{
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}
		
		Messenger<int>.BroadcastToAllListeners("ClientBeginScrapDepositEvent", ref team);
	}
	
	
	[UnityEngine.RPC]
	private void PDS(int deposited, uLink.NetworkViewID playerViewID)
	{
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			return;
		}
		
		// Replaces the local count with the server's value, then updates and checks alerts exactly
		// as the deposit path does.
		PlayerNode player = NetworkObject.sm_Self.GetPlayerNodeFromID(playerViewID);
		int prev = m_Deposited;
		m_Deposited = deposited;
		
		SendScrapDepositUpdate(player);
		CheckAlerts(prev, m_Deposited);
	}
	
	
	private void CheckAlerts(int previous, int current)
	{
		if(uLink.Network.isServerOrCellServer)
		{
			return;
		}
		
		if(null == m_AlertAtPercentages || m_AlertAtPercentages.Length == 0)
		{
			return;
		}
		
		int prevIndex = GetAlertIndex(previous);
		int currentIndex = GetAlertIndex(current);
		
		// The index rises only when a band is entered, so it is never -1 here; falling or staying
		// in a band raises nothing.
		if(currentIndex > prevIndex &&
			null != m_AlertAtPercentages[currentIndex].alert)
		{
			Alert alert = Instantiate(m_AlertAtPercentages[currentIndex].alert) as Alert;
			alert.victim = gameObject;
			alert.teamID = m_Team;
			
			Messenger<Alert>.BroadcastToAllListeners(MsgKeys.Alert, ref alert);
		}
	}
	
	
	private int GetAlertIndex(int deposit)
	{
		// A count of 6000 against a threshold of 10000 gives 0.6.
		float percentFull = (float)deposit / (float)m_EventThreshold;
		
		int index = - 1;
		float prevMax = 0.0f;
		
		for(int i = 0; i < m_AlertAtPercentages.Length; i++)
		{
			// Picks the entry with the largest percentFull that the fraction reaches, with ties
			// going to the later entry. For entries 0.5, 0.25 and 0.75 at 0.6, it returns index 0,
			// or -1 if none is reached.
			if(percentFull >= m_AlertAtPercentages[i].percentFull && 
				m_AlertAtPercentages[i].percentFull >= prevMax)
			{
				index = i;
				prevMax = m_AlertAtPercentages[i].percentFull;
			}
		}
		
		return index;
	}
	
	
	private void SendScrapDepositUpdate(PlayerNode player)
	{
		// Player may be null, as it is after a reset.
		Messenger<int, int, int, PlayerNode>.BroadcastToAllListeners("TeamScrapDepositUpdate", 
			ref m_Deposited, ref m_EventThreshold, ref m_Team, ref player);
	}
	
	
	private void OnListenForPlayer(ref uLink.NetworkPlayerWrapper Player, ref bool Enabled)
	{
		if(Enabled &&
			uLink.Network.isServerOrCellServer && null != networkView)
		{
			// Sends the current count only to this player, so a player who joins later starts in
			// sync.
			NetworkManager.RPC(networkView, "PDS", Player.np, m_Deposited, uLink.NetworkViewID.unassigned);
		}
	}
}
