using UnityEngine;

/// <summary>
/// Holds one team's base shield value. Only the server or an unconnected game changes it; connected
/// clients mirror the server's absolute value through the ACS RPC.
/// </summary>
public class CapitalShieldsPool : MonoBehaviour 
{	

	public float m_Current = 1000.0f;
	public float m_Max = 1000.0f;
	public float m_DamageDeflection = 0.1f;
	public float m_DecayAmount = 1.0f;
	public float m_DecayInterval = 1.0f;	//	in seconds
	public float m_FlatChangeOnPlayerRespawn = 0.0f;
	public float m_PerLevelChangeOnPlayerRespawn = -1.0f;
	public bool m_DestroyWhenEmpty = true;
	public Alert.AlertType alertOnDestroyType = Alert.AlertType.NONE;
	public int m_TeamID;
	public BasicEffect m_ShieldsDeflectionEffect = null;
	
	private Timer m_DecayTimer = null;
	private uLink.NetworkView m_NetworkView = null;
	private Spawnable m_mySpawnableComponent = null;
	public int m_decayPerCapturePointOwned = -1;
	public int[] m_CapturePointDecayPerDifference = new int[5];
	
	public float m_ServerLastSent = -1;

	float m_DamageFactor = 1.0f;
	float m_RepairFactor = 1.0f;
	 
	public void	 Awake() 
	{
		// Overwrites any m_Current set in the inspector, so every pool starts full.
		m_Current = m_Max;
		m_DecayTimer = new Timer(m_DecayInterval, true);
		m_NetworkView = GetComponent<uLink.NetworkView>();
		m_mySpawnableComponent = GetComponent<Spawnable>();
	}
	public void OnEnable()
	{
		Messenger<int, float>.AddListener(gameObject, MsgKeys.ShieldBatteryDestroyed, OnShieldBatteryDestroyed);
		Messenger<int, float>.AddListener(gameObject, MsgKeys.ShieldEmitterDestroyed, OnShieldEmitterDestroyed);
		Messenger<GameObject>.AddListener(gameObject, MsgKeys.PlaySpecialHitEffect, OnPlaySpecialHitEffect);
		Messenger<GameObject>.AddListener(gameObject, "PlayerRespawned", OnPlayerRespawned );
		Messenger<uLink.NetworkPlayerWrapper, bool>.AddListener( gameObject, "ListenForPlayer", OnListenForPlayer );
		Messenger<int>.AddListener(gameObject, "GetTeam", OnGetTeam );
		Messenger<int, float, float>.AddListener(gameObject, MsgKeys.GetCapitalShields, OnGetCapitalShields );
		Messenger<int, string, string>.AddListener( gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat );
		Messenger<int, int>.AddListener( gameObject, MsgKeys.CapturePointUpdate, OnCapturePointUpdate );
	}
	public void OnDisable()
	{
		Messenger<int, float>.RemoveListener(gameObject, MsgKeys.ShieldBatteryDestroyed, OnShieldBatteryDestroyed);
		Messenger<int, float>.RemoveListener(gameObject, MsgKeys.ShieldEmitterDestroyed, OnShieldEmitterDestroyed);
		Messenger<GameObject>.RemoveListener(gameObject, MsgKeys.PlaySpecialHitEffect, OnPlaySpecialHitEffect);
		Messenger<GameObject>.RemoveListener(gameObject, "PlayerRespawned", OnPlayerRespawned );
		Messenger<uLink.NetworkPlayerWrapper, bool>.RemoveListener( gameObject, "ListenForPlayer", OnListenForPlayer );
		Messenger<int>.RemoveListener(gameObject, "GetTeam", OnGetTeam );
		Messenger<int, float, float>.RemoveListener(gameObject, MsgKeys.GetCapitalShields, OnGetCapitalShields );
		Messenger<int, string, string>.RemoveListener( gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat );
		Messenger<int, int>.RemoveListener( gameObject, MsgKeys.CapturePointUpdate, OnCapturePointUpdate );
	}
	public void Start() 
	{
		//	let the HUD know we are set up
		Messenger<int>.BroadcastToAllListeners(MsgKeys.CapitalShieldsCreated, ref m_TeamID);
	}
	
	public void Update() 
	{
		//	if I'm a client, don't bother since only the server owns critical data - just decay what the server tells me to
		if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
		{
			return;
		}

		if (CanDecay())
		{
			m_DecayTimer.Update(Time.deltaTime);
			if (m_DecayTimer.GetIsElapsed())
			{
				// m_DecayAmount is signed: negative drains the pool and positive regenerates it,
				// once per m_DecayInterval.
				float potentialDecay = m_DecayAmount;
				TryToAlterPool(ref potentialDecay, string.Empty);
				
				// Once full, the timer stays elapsed and CanDecay stops positive decay; the next
				// change that lowers the pool resets the timer inside TryToAlterPool.
				if (!GetIsFull())
					m_DecayTimer.Reset();
			}
		}
	}
	
	private void OnShieldBatteryDestroyed(ref int teamID, ref float amountLost)
	{
		if(teamID == m_TeamID)
		{
			// amountLost is added as given, so only a negative value drains. Afterwards the
			// caller's variable holds the clamped change actually made.
			TryToAlterPool(ref amountLost, string.Empty);
			// The name string must match the method. The delay lets objects destroyed this frame
			// compare equal to null before the check.
			Invoke("CheckImmunityObjectsForTotalAnnhilation", 0.2f);
		}
	}
	
	private void OnShieldEmitterDestroyed(ref int teamID, ref float decayAmount)
	{
		if(teamID == m_TeamID)
		{
			// A later CapturePointUpdate assigns m_DecayAmount outright and replaces this
			// addition.
			m_DecayAmount += decayAmount;
			Invoke("CheckImmunityObjectsForTotalAnnhilation", 0.2f);
		}
	}

	private void OnPlaySpecialHitEffect(ref GameObject SourceGameObject)
	{
		BasicEffect.PlayEffect(
				SourceGameObject,
				m_ShieldsDeflectionEffect,
				gameObject,
				false,
				-2,
				false);
	}
	
	private void OnPlayerRespawned(ref GameObject playerObject)
	{
		//	if any flat/percentage based refresh on player respawn, then handle that here
		if (m_FlatChangeOnPlayerRespawn != 0.0f || m_PerLevelChangeOnPlayerRespawn != 0.0f)
		{
			// -2 matches no team, so a player nobody answers for leaves the pool alone.
			int teamID = -2;
			//	get team of respawning player
			Messenger<int>.Broadcast(playerObject, "GetTeam", ref teamID, true);
			//	if my team, update my pool
			if (teamID == m_TeamID)
			{
				float amountToRespawn = m_FlatChangeOnPlayerRespawn;
				//	incorporate per-level calcs if I'm set up that way
				if (m_PerLevelChangeOnPlayerRespawn != 0.0f)
				{
					int playerLevel = 0;
					Messenger<int>.Broadcast(playerObject, MsgKeys.GetPlayerLevel, ref playerLevel, true);
					// Example: flat 0, per-level -1, level 10 gives a change of -10.
					amountToRespawn += playerLevel * m_PerLevelChangeOnPlayerRespawn;
				}
				TryToAlterPool(ref amountToRespawn, string.Empty);
			}
		}
	}
   
	
	private void OnListenForPlayer(ref uLink.NetworkPlayerWrapper Player, ref bool Enabled)
	{
		if (Enabled && uLink.Network.isServerOrCellServer && null != m_NetworkView)
		{
			// Sends the absolute value to the one newly listening player, so that client matches
			// without replaying any history.
			NetworkManager.RPC(
				m_NetworkView,
				"ACS",
				Player.np,
				(object)m_Current);
		}
	}
	
	//	completely fill the pool and I don't care if there is nothing there currently so force it and display messages as necessary
	private void OnCompletelyFillPool()
	{
		float delta = m_Max - m_Current;
		TryToAlterPool(ref delta, string.Empty);
	}
	
	public void OnGetTeam(ref int Team)
	{
		Team = m_TeamID;	
	}
	
	public void OnGetCapitalShields(ref int Team, ref float Current, ref float Max)
	{
		if(Team == m_TeamID)
		{
			Current = m_Current;
			Max = m_Max;
		}
	}

	public void OnDisplayVictoryOrDefeat( ref int WinningTeam, ref string PlayerStatsString, ref string Gamedata )
	{
		m_DecayAmount = 0f;
	}

	public void OnCapturePointUpdate(ref int team0Owned, ref int team1Owned)
	{
		
		// Example: team 0 holds 1 and team 1 holds 3, so diff is 2. A difference past the table's
		// end uses -1.
		int diff = Mathf.Abs(team0Owned - team1Owned);
		
		int differenceDecay = (diff >= 0 && diff < m_CapturePointDecayPerDifference.Length) ? m_CapturePointDecayPerDifference[diff] : -1;
		
		// Only the side holding fewer points takes the table value. Mathf.Min keeps the more
		// negative of the two rates. With table[2] = -3 and per-point -1, team 0 drains 3 per
		// tick.
		if(m_TeamID == 1 && team0Owned > team1Owned)
		{
			m_DecayAmount = Mathf.Min(differenceDecay, m_decayPerCapturePointOwned );	// Cap Regen at the difference in CPs
		}
		else if(m_TeamID == 0 && team0Owned < team1Owned)
		{
			m_DecayAmount = Mathf.Min(differenceDecay, m_decayPerCapturePointOwned );	// Cap Regen at the difference in CPs
		}
		else
		{
			// Also reached by the leading side and on a tie.
			m_DecayAmount = m_decayPerCapturePointOwned;	// Missing CPs reduce shields
		}
	}
	
	public bool GetIsEmpty() { return m_Current <= 0; }
	public bool GetIsFull() { return m_Current >= m_Max; }
	/// <summary>
	/// Divides by m_Max; a zero maximum gives a non-finite result.
	/// </summary>
	public float GetPercentFull() { return m_Current / m_Max; }
	
	public float ApplyDirectDamage(float damageAmount)
	{
		// Example: 0.1 × 200 = 20. Only a positive product is applied, and it is subtracted from the
		// pool. The return value is the clamped change actually made.
		float deflectedDamage = m_DamageDeflection * damageAmount;
		if (deflectedDamage > 0.0f)
		{
			deflectedDamage = -deflectedDamage;
			TryToAlterPool(ref deflectedDamage, string.Empty);
		}
		return deflectedDamage;
	}

	public void DestroyShields()
	{
		// With the damage factor at 1, subtracting m_Max always clamps the pool to 0.
		float delta = -m_Max;
		TryToAlterPool(ref delta, string.Empty);
	}
	
	
	private void CheckImmunityObjectsForTotalAnnhilation()
	{
		if (null != m_mySpawnableComponent)
		{
			bool immunityObjectsStillExist = false;
			// A destroyed Transform compares equal to null. An empty list counts as every object
			// gone and wipes the pool.
			foreach (Transform immunityObj in m_mySpawnableComponent.m_ImmunityObjects)
			{
				if (null != immunityObj)
				{
					immunityObjectsStillExist = true;
					break;
				}
			}
			if (!immunityObjectsStillExist)
			{
				float delta = -m_Max;
				TryToAlterPool(ref delta, string.Empty);
			}
		}
	}
	
	//	can only decay if not at zero pool / max pool
	private bool CanDecay()
	{
		if (m_DecayAmount == 0.0f)
			return false;
			
		// Draining stops at empty and regenerating stops at full.
		return (m_DecayAmount < 0.0f && !GetIsEmpty()) || (m_DecayAmount > 0.0f && !GetIsFull());
	}
	
	//	Modify the pool and do all the network/messenger calls as may be appropriate
	private void TryToAlterPool(ref float Delta, string DamageDisplay)
	{
		//	don't allow any modifications here if I'm a client - these are really only for server and single player mode
		if ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
		{
			// Returns before Delta is written, so the caller's variable keeps the requested amount
			// rather than 0.
			return;
		}
		
		float actualDeltaV = 0.0f;
	
		//	if we're not empty and this is going to destroy us, then destroy on client + server. otherwise destroy it on server and send pool results to the client.
		if (!GetIsEmpty())
		{
			actualDeltaV = AlterPool(Delta);
			
			if (uLink.Network.isServerOrCellServer && null != m_NetworkView)
			{
				// The absolute value is sent, so a dropped or reordered update is corrected by the
				// next one.
				NetworkManager.RPC(
					m_NetworkView,
					"ACS",
					uLink.RPCMode.Others,
					(object)m_Current);
			}
			
			// Reached only on the step from non-empty to empty, so this fires once per emptying.
			if (GetIsEmpty())
			{
				BroadcastAlert(alertOnDestroyType);
				Messenger<int>.BroadcastToAllListeners(MsgKeys.CapitalShieldsDown, ref m_TeamID);
				
				if (m_DestroyWhenEmpty)
				{
					if (uLink.Network.isServerOrCellServer)
					{
						// A networked destroy also removes the object on clients; offline the
						// object is destroyed locally.
						uLink.Network.Destroy(gameObject);
					}
					else
					{
						Destroy(gameObject);
					}
				}
			}
			else if (CanDecay())
			{
				//	if I can decay, then reset the timer when this is altered
				m_DecayTimer.Reset();
			}
		}
		//	if we ARE empty and this is going to make us not empty, then run and populate client + server
		else if (!GetIsFull())
		{
			actualDeltaV = AlterPool(Delta);
			
			if (uLink.Network.isServerOrCellServer && null != m_NetworkView)
			{
				NetworkManager.RPC(
					m_NetworkView,
					"ACS",
					uLink.RPCMode.Others,
					(object)m_Current);
			}
		}
		
		// Delta becomes the clamped change, or 0 when neither branch ran.
		Delta = actualDeltaV;
	}
	
	
		
	private float AlterPool(float PoolDelta)
	{
		float originalCurrent = m_Current;

		float AmountToRepairOrDamage = PoolDelta;
		//	incorporate repair/damage factor modifiers into this function and not the public level function.
		if ( PoolDelta < 0f )
		{
			// Factors are applied before clamping. Both are 1 in the shown code.
			AmountToRepairOrDamage *= m_DamageFactor;
		}
		else
		{
			AmountToRepairOrDamage *= m_RepairFactor;
		}

		// Example: current 30 with delta -50 clamps to 0 and returns -30.
		m_Current = Mathf.Clamp(m_Current + AmountToRepairOrDamage, 0.0f, m_Max);
		
		// Sent on every call, even when clamping left the value unchanged.
		SendCapitalShieldsAlteredNotification();
		return (m_Current - originalCurrent);	//	actualDelta
	}
	
	private void SendCapitalShieldsAlteredNotification()
	{
		float curr = m_Current;
		float max = m_Max;
		Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.CapitalShieldsAltered, ref m_TeamID, ref curr, ref max);
	}		
		
	
	private void BroadcastAlert(Alert.AlertType whichAlert)
	{
		// Alerts are built only where no server runs, which means clients or an unconnected game.
		if (Alert.AlertType.NONE != whichAlert && !uLink.Network.isServerOrCellServer)
		{
			Alert cap = null;
			Messenger<Alert.AlertType, Alert>.BroadcastToAllListeners(MsgKeys.GetAlertByType, ref whichAlert, ref cap);
			if (null != cap)
			{
				Alert alert = Instantiate(cap) as Alert;
				alert.victim = gameObject;
				alert.teamID = m_TeamID;
				Messenger<Alert>.BroadcastToAllListeners(MsgKeys.Alert, ref alert);
			}
		}
	}
	/// <summary>
	/// The name must match the "ACS" strings. The server's absolute value becomes a delta so
	/// AlterPool sends the HUD notification. With factors of 1, the delta lands exactly on Pool. An
	/// incoming zero repeats the alert on every message, unlike the server.
	/// </summary>
	[RPC]
	protected void ACS(float Pool)
	{
		//	only clients shall receive this
		if (!(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected))
			return;
		
		//	compute how much I should alter the pool
		float delta = Pool - m_Current;
		
		//	do any alterations to my pool
		AlterPool(delta);
		
		//	if I just destroyed the pool, then show any messages as appropriate
		if (GetIsEmpty())
		{
			BroadcastAlert(alertOnDestroyType);
			Messenger<int>.BroadcastToAllListeners(MsgKeys.CapitalShieldsDown, ref m_TeamID);
		}
	}
}
