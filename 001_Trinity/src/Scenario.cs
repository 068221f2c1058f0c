/*
 * Tracks the progress of the scenario's objectives and reports it through messenger broadcasts.
 * OnEnable subscribes to ship kills, local scrap changes, helper registration, objective
 * increment, unlock and forced-completion messages. Start counts unlocked objectives per type,
 * waits half a second, activates the helper and talk box, and asks for the player's ship. Each
 * event handler turns its input into a count increase and passes it to UpdateObjectiveStatus. That
 * method broadcasts progress or completion, unlocks chained objectives and checks whether every
 * objective has reached its required count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Scenario : MonoBehaviour {
	public ScenarioHelper m_Scenariohelper; 
	public TalkBox m_TalkBox;
	
	/// <summary>
	/// Checked for completion including locked entries; progress is written straight into each
	/// objective's m_CurrentCount.
	/// </summary>
	public ScenarioObjective[] m_Objectives;
	
	public string m_ScenarioName = "New Scenario";
	public bool m_EndsMatch = true;
	
	/// <summary>
	/// Sent by ref with every ScenarioComplete broadcast.
	/// </summary>
	public int m_ScenarioOptionID;
	
	private bool m_ScenarioHelperActive = false;
	private bool m_TalkBoxActive = false;
	
	//For our scenario to determine completion, we count the number of objective 
	//types to make sure they all hit 0
	private int m_NumKillObjs = 0;
	/// <summary>
	/// These per-type counts cover unlocked, unfinished objectives; the kill, collect and deliver
	/// handlers skip their work while their count is zero.
	/// </summary>
	private int m_NumCollectAtomObjs = 0;
	private int m_NumDeliverAtomObjs = 0;
	private int m_NumTriggeredObjs = 0;
	
	//For determining what the player has collected and deposited
	private int m_PlayerScrapCollected = 0;
	/// <summary>
	/// Last scrap level seen; collection progress is measured as the rise above this value.
	/// </summary>
	private int m_PlayerLastScrapLevel = 0;
	private int m_PlayerScrapDeposited = 0;
	/// <summary>
	/// Last deposited amount seen; delivery progress is measured as the rise above this value.
	/// </summary>
	private int m_PlayerLastScrapDeposit = 0;
    
    private Timer m_TalkBoxTimer;
    
    //references
    GameObject m_MyPlayerReference = null;
	
	/// <summary>
	/// Listeners are keyed to this GameObject and removed again in OnDisable.
	/// </summary>
	void OnEnable() 
	{
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(
		    gameObject, 
			MsgKeys.EnergyPoolDepleted, 
			OnShipDied);
		Messenger<int, int>.AddListener(gameObject, "LocalPlayerScrapAltered", OnPlayerScrapAltered);
		Messenger<int, int>.AddListener(gameObject, "LocalPlayerDepositedScrapAltered", OnPlayerDepositedScrapAltered);
		
		Messenger<GameObject>.AddListener(
		    gameObject, 
			"RegisterScenarioHelper", 
			OnScenarioHelperRegistrationRequest);
		Messenger<GameObject, int>.AddListener(
		    gameObject, 
			"IncrementObjective", 
			OnIncrementObjectiveRequest);
	
		Messenger<string>.AddListener(gameObject, "UnlockObjective", UnlockObjective);
		
		Messenger.AddListener(
			gameObject, 
			"CompleteScenarioRequested", 
			OnScenarioCompleteRequest);
	}
	
	void OnDisable() 
	{
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(
		    gameObject, 
			MsgKeys.EnergyPoolDepleted, 
			OnShipDied);
		Messenger<int, int>.RemoveListener(gameObject, "LocalPlayerScrapAltered", OnPlayerScrapAltered);
		Messenger<int, int>.RemoveListener(gameObject, "LocalPlayerDepositedScrapAltered", OnPlayerDepositedScrapAltered);
	
		Messenger<GameObject>.RemoveListener(
		    gameObject, 
			"RegisterScenarioHelper", 
			OnScenarioHelperRegistrationRequest);
		Messenger<GameObject, int>.RemoveListener(
		    gameObject, 
			"IncrementObjective", 
			OnIncrementObjectiveRequest);
	
		Messenger<string>.RemoveListener(gameObject, "UnlockObjective", UnlockObjective);
		
		Messenger.RemoveListener(
			gameObject, 
			"CompleteScenarioRequested", 
			OnScenarioCompleteRequest);
	}
	
	// Use this for initialization
	IEnumerator Start () {

		// Only unlocked objectives are counted here; locked ones join the counts when
		// UnlockObjective runs.
		foreach( ScenarioObjective _so in m_Objectives )
		{
			if ( !_so.m_Locked )
            {
				switch ( _so.m_Type )
				{
				case (ScenarioObjective.ObjectiveTypeEnum.Collect):
					++m_NumCollectAtomObjs;
					break;
				case (ScenarioObjective.ObjectiveTypeEnum.Deliver):
					++m_NumDeliverAtomObjs;
					break;
				case (ScenarioObjective.ObjectiveTypeEnum.Kill):
					++m_NumKillObjs;
					break;
				case (ScenarioObjective.ObjectiveTypeEnum.Triggered):
					++m_NumTriggeredObjs;
					break;
				default:
					break;
				}
			}
		}
		yield return new WaitForSeconds(0.5f);
        //wait a sec in case the scenario helper is deactivated in the editor
        //and we need to activate it
        if(null != m_Scenariohelper && !m_ScenarioHelperActive )
        {
            // Activating the helper runs its OnEnable, which subscribes to NewScenario before the
            // direct registration call below broadcasts it.
            m_Scenariohelper.gameObject.SetActive(true);
            GameObject helper = m_Scenariohelper.gameObject;
            OnScenarioHelperRegistrationRequest(ref helper);
            m_ScenarioHelperActive = true;
        }
        
        if(null != m_TalkBox && !m_TalkBoxActive)
        {
            m_TalkBox.gameObject.SetActive(true);
            m_TalkBoxActive = true;
        }
        
		// A listener can write the ship into m_MyPlayerReference through the ref; while it stays
		// null, OnShipDied counts no kills.
		Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref m_MyPlayerReference);
	}
    
	/// <summary>
	/// Returns false as soon as any objective, locked or not, is below its required count. On
	/// success it broadcasts ScenarioComplete and, if m_EndsMatch, RequestEndMatch; it runs after
	/// every objective completion, so these go out each time the check passes.
	/// </summary>
	protected bool IsScenarioComplete()
	{
		bool IsComplete = true;
		
		foreach( ScenarioObjective objective in m_Objectives )
		{
			if ( objective.m_CurrentCount < objective.m_RequiredCount )
			{
				IsComplete = false;
				break;
			}
		}

		if ( IsComplete == true )
		{
			Messenger<int>.BroadcastToAllListeners("ScenarioComplete", ref m_ScenarioOptionID);

			if( m_EndsMatch )
			{
				Utilities.LogDate("ScenarioComplete - " + gameObject.name + " ends match so game is over!");
				Messenger.BroadcastToAllListeners("RequestEndMatch");
			}
		}
		
		return IsComplete;
	}
	
	/// <summary>
	/// Counts a kill only when the killer is the local player's ship and a Kill objective is still
	/// counted. The dead ship's prefab name is compared with each unfinished Kill objective's
	/// target object name, and every match advances by one.
	/// </summary>
	void OnShipDied(ref GameObject Ship, ref GameObject Killer, ref PlayerNode InstigatorPlayerNode, 
		ref GameObject bullet)
	{
		//check to see if Ship is a shmo in our list
		if ( null != m_MyPlayerReference && Killer == m_MyPlayerReference && m_NumKillObjs > 0 )
		{
			PrefabPointer ShipTarget = Ship.GetComponent<PrefabPointer>();
			
			foreach( ScenarioObjective objective in m_Objectives )
			{
				if ( objective.m_Type == ScenarioObjective.ObjectiveTypeEnum.Kill )
				{
					if ( objective.m_CurrentCount < objective.m_RequiredCount &&
						null != objective.m_Target &&
						objective.m_Target.name == ShipTarget.GetPrefabName() )
					{
						UpdateObjectiveStatus(objective, 1);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Only rises in the scrap level count as collection: with last level 10, Current 15 gives diff
	/// 5; a drop to 3 just resets the baseline, and a later rise to 8 counts 5 again. Each
	/// unlocked, unfinished Collect objective advances by the full diff, and the baseline is
	/// updated only while a Collect objective is counted.
	/// </summary>
	void OnPlayerScrapAltered( ref int Current, ref int Capacity )
	{
		if ( m_NumCollectAtomObjs > 0  )
		{
			int diff = 0;
			
			if ( m_PlayerLastScrapLevel < Current )
			{
				diff = Current - m_PlayerLastScrapLevel;
				m_PlayerScrapCollected += diff;
				m_PlayerLastScrapLevel = Current;
			}
			else 
			{
				m_PlayerLastScrapLevel = Current;
			}

			if ( diff > 0 )
			{
				foreach( ScenarioObjective objective in m_Objectives )
				{
					if ( !objective.m_Locked && objective.m_Type == ScenarioObjective.ObjectiveTypeEnum.Collect &&
						objective.m_CurrentCount < objective.m_RequiredCount )
					{
						UpdateObjectiveStatus(objective, diff);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Uses the same rise-only counting as OnPlayerScrapAltered, advancing every unlocked Deliver
	/// objective by the rise.
	/// </summary>
	public void OnPlayerDepositedScrapAltered( ref int Deposited, ref int LevelThreshold )
	{
		if ( m_NumDeliverAtomObjs > 0 )
		{
			int diff = 0;
			
			if ( m_PlayerLastScrapDeposit < Deposited )
			{
				diff = Deposited - m_PlayerLastScrapDeposit;
				m_PlayerScrapDeposited += diff;
				m_PlayerLastScrapDeposit = Deposited;
			}
			else 
			{
				m_PlayerLastScrapDeposit = Deposited;
			}
			
			if ( diff > 0 )
			{
				foreach( ScenarioObjective objective in m_Objectives )
				{
					if ( !objective.m_Locked && objective.m_Type == ScenarioObjective.ObjectiveTypeEnum.Deliver )
					{
						UpdateObjectiveStatus(objective, diff);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Adds CountIncrement to an unlocked objective. On reaching the required count it unlocks each
	/// chained objective by name, lowers its type count, broadcasts RemoveObjective and runs the
	/// completion check. Only then does it broadcast ObjectiveComplete, so ScenarioComplete and
	/// RequestEndMatch go out before ContentTriggers hear of the objective. Below the required
	/// count it broadcasts UpdateObjective with the new values.
	/// </summary>
	protected void UpdateObjectiveStatus ( ScenarioObjective so, int CountIncrement )
	{
		if ( null != so 
			&& so.m_Locked == false )
		{
			so.m_CurrentCount += CountIncrement;
			
			if ( so.m_CurrentCount >= so.m_RequiredCount )
			{ 
				if ( so.m_UnlockedObjectives.Length > 0 )
				{
					foreach ( ScenarioObjective lockedObjective in so.m_UnlockedObjectives )
					{
						UnlockObjective(ref lockedObjective.m_ObjectiveName);
					}
				}
				
				//any objective that is completed signals its removal from the checklist
				//and those of the two main types we'll count towards the ability to 
				//determine scenario completion when both checkpoints equal zero.
				switch (so.m_Type)
				{
				case (ScenarioObjective.ObjectiveTypeEnum.Kill):
					--m_NumKillObjs;
					break;
				case (ScenarioObjective.ObjectiveTypeEnum.Collect):
					--m_NumCollectAtomObjs;
					break;
				case (ScenarioObjective.ObjectiveTypeEnum.Deliver):
					--m_NumDeliverAtomObjs;
					break;
				case (ScenarioObjective.ObjectiveTypeEnum.Triggered):
					--m_NumTriggeredObjs;
					break;
				default:
					break;
				}
				
				Messenger<string, int>.BroadcastToAllListeners(
				    "RemoveObjective", ref so.m_ObjectiveName, ref so.m_RequiredCount);
				IsScenarioComplete();
				Messenger<string>.BroadcastToAllListeners(
				    "ObjectiveComplete", ref so.m_ObjectiveName);
			}
			else 
			{
				Messenger<string, int, int>.BroadcastToAllListeners(
				    "UpdateObjective", ref so.m_ObjectiveName, ref so.m_CurrentCount, ref so.m_RequiredCount);
			}
		}
	}
	
	/// <summary>
	/// Only the first objective whose name matches is considered; later ones with the same name are
	/// never reached, and an already unlocked match changes nothing. AddObjective is broadcast
	/// before m_Locked is cleared, and the type count rises so the matching handler starts
	/// counting.
	/// </summary>
	void UnlockObjective( ref string Objective)
	{
		foreach( ScenarioObjective objective in m_Objectives )
		{
			if( objective.m_ObjectiveName == Objective )
			{
				if( false != objective.m_Locked )
				{
					Messenger<string, string, int, int>.BroadcastToAllListeners("AddObjective", ref objective.m_ObjectiveName, 
						ref objective.m_Description, ref objective.m_CurrentCount, ref objective.m_RequiredCount);
					objective.m_Locked = false;
					switch (objective.m_Type)
					{
					case (ScenarioObjective.ObjectiveTypeEnum.Collect):
						++m_NumCollectAtomObjs;
						break;
					case (ScenarioObjective.ObjectiveTypeEnum.Deliver):
						++m_NumDeliverAtomObjs;
						break;
					case (ScenarioObjective.ObjectiveTypeEnum.Kill):
						++m_NumKillObjs;
						break;
					case (ScenarioObjective.ObjectiveTypeEnum.Triggered):
						++m_NumTriggeredObjs;
						break;
					default:
						break;
					}
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Stores the helper and broadcasts this Scenario as NewScenario so the helper can fill its
	/// title and entry list; reached by message or directly from Start.
	/// </summary>
	void OnScenarioHelperRegistrationRequest( ref GameObject Scenariohelper )
	{
		ScenarioHelper helper = Scenariohelper.GetComponent<ScenarioHelper>();
		
		if ( null != helper )
		{
			m_Scenariohelper = helper;
			Scenario script = GetComponent<Scenario>();
			
			if ( null != script )
			{
				Messenger<Scenario>.BroadcastToAllListeners("NewScenario", ref script);
			}
		}
	}
	
	/// <summary>
	/// Reached from a ContentTrigger ObjectiveIncrement action; every objective on the target
	/// GameObject advances by IncrementAmount.
	/// </summary>
	void OnIncrementObjectiveRequest( ref GameObject TargetObjective, ref int IncrementAmount )
	{
		foreach( ScenarioObjective objective in m_Objectives )
		{
			if ( objective.gameObject == TargetObjective )
			{
				UpdateObjectiveStatus(objective, IncrementAmount);
			}
		}
	}
	
	/// <summary>
	/// Forces completion without checking any objective, for the ContentTrigger ScenarioComplete
	/// action; unlike IsScenarioComplete it writes no log entry.
	/// </summary>
	void OnScenarioCompleteRequest()
	{
		Messenger<int>.BroadcastToAllListeners("ScenarioComplete", ref m_ScenarioOptionID);
		
		if( m_EndsMatch )
		{
			Messenger.BroadcastToAllListeners("RequestEndMatch");
		}
	}
}
