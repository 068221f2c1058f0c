/*
 * Runs a configurable list of scene actions when the trigger fires. It can fire on a collision
 * with a spawnable of the right team, on an ObjectiveComplete message, or remotely from another
 * trigger's FireTrigger action. OnEnable picks the source: triggers that are not Collision type
 * deactivate their child sphere collider, and objective triggers subscribe to the messenger until
 * OnDisable. FireTrigger starts the ExecuteTriggerActions coroutine, which waits m_TriggerDelay
 * and then applies each TriggerAction in list order. One-shot triggers deactivate their own
 * GameObject afterwards, while repeating ones clear m_TriggerFired after m_triggerInterval so
 * collisions can fire them again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ContentTrigger : MonoBehaviour {

	public enum TriggerType { Collision, ObjectiveComplete, Remote }
	
	/// <summary>
	/// Only Collision keeps the child sphere collider active, and only ObjectiveComplete subscribes
	/// to messages.
	/// </summary>
	public TriggerType m_Type;    
    /// <summary>
    /// Compared by exact string equality with the completed objective's name, and only when
    /// m_AnyObjective is false.
    /// </summary>
    public string m_TriggerObjectiveName;
	public List<TriggerAction> m_TriggerActions;
	
	/// <summary>
	/// Gates only collision firing in OnTriggered; it is set by FireTrigger and cleared only by
	/// CheckTimer on repeating triggers.
	/// </summary>
	private bool m_TriggerFired = false;
	/// <summary>
	/// Seconds ExecuteTriggerActions waits before running any action.
	/// </summary>
	public float m_TriggerDelay = 0f;
	
	/// <summary>
	/// Collision firing requires the other object's Spawnable.m_Team to equal this value.
	/// </summary>
	public int m_ValidTeam = 0;
	
	
	public enum TriggerActionType {Spawn, Activate, Deactivate, Dialog, ObjectiveIncrement, 
		ScenarioComplete, ChangeTeam, FireTrigger, UnlockObjective, EndMatch, 
        CounterIncrement, CounterDecriment};
	
	/// <summary>
	/// One step of the action list; which fields are read depends on m_TriggerType. Activate,
	/// Deactivate, ChangeTeam, ObjectiveIncrement and both counter types act on
	/// m_TargetGameObjects, while Spawn uses that list as the pool of spawn points.
	/// </summary>
	[System.Serializable]
	public class TriggerAction {
		public TriggerActionType m_TriggerType;
		
		//dialog properties
		public string m_DialogPortrait;
		public string m_DialogText;
		
		//objects being targeted by the Activate/Deactivate actions
		public List<GameObject> m_TargetGameObjects;
		public List<GameObject> m_SpawnPrefabs; 
		
		/// <summary>
		/// Read by the UnlockObjective action, which Scenario matches against objective names.
		/// </summary>
		public string m_ObjectiveName;
		public int m_ObjectiveIncrementAmount;
        
        public int m_CounterChangeAmount;
		
		public int m_NewTeam;
	}
	
    /// <summary>
    /// When true, any completed objective fires this trigger regardless of m_TriggerObjectiveName.
    /// </summary>
    public bool m_AnyObjective = true;
    /// <summary>
    /// One-shot triggers deactivate their GameObject after the actions run; otherwise CheckTimer
    /// re-arms collision firing.
    /// </summary>
    public bool m_OneShotTrigger = true;
	
    /// <summary>
    /// Seconds after a repeating trigger fires before m_TriggerFired is cleared again.
    /// </summary>
    public float m_triggerInterval = 5f;
	
	void OnEnable() 
	{
		if ( m_Type != TriggerType.Collision )
		{
			// Deactivating the collider's GameObject stops collision events from reaching this
			// trigger through ContentTriggerCollider.
			SphereCollider childCollider = gameObject.GetComponentInChildren<SphereCollider>();
			
			if ( null != childCollider )
				childCollider.gameObject.SetActive(false);
		}
		
		if ( m_Type == TriggerType.ObjectiveComplete )
		{
			Messenger<string>.AddListener(
			    gameObject, 
				"ObjectiveComplete", 
				OnObjectiveComplete);
		}
	}

	void OnDisable() 
	{
		if ( m_Type == TriggerType.ObjectiveComplete )
		{
			Messenger<string>.RemoveListener(
			    gameObject, 
				"ObjectiveComplete", 
				OnObjectiveComplete);
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void FixedUpdate () {
	}

	/// <summary>
	/// ObjectiveComplete messages are not gated by m_TriggerFired, so an active repeating trigger
	/// fires on every matching completion.
	/// </summary>
	public void OnObjectiveComplete( ref string objName )
	{
		if ( m_Type == TriggerType.ObjectiveComplete ) 
		{
			if ( m_AnyObjective == true )
			{
				FireTrigger(m_OneShotTrigger);
			}
			else
			{
				if ( m_TriggerObjectiveName == objName )
				{
                    FireTrigger(m_OneShotTrigger);
				}
			}
		}
	}
	
	/// <summary>
	/// Called from ContentTriggerCollider; the other collider must carry a Spawnable whose team
	/// matches m_ValidTeam.
	/// </summary>
	public void OnTriggered( ref Collider other )
	{
		if ( m_TriggerFired == false )
		{
			//check if it's a Spawnable before doing anything
			Spawnable spawnable = other.gameObject.GetComponent<Spawnable>();
			
			//narrow triggers down to the proper team
			if ( null != spawnable && m_ValidTeam == spawnable.m_Team )
			{	
				FireTrigger(m_OneShotTrigger);
			}
		}
	}
	
	private IEnumerator ExecuteTriggerActions() {
		yield return new WaitForSeconds(m_TriggerDelay);
		
		foreach( TriggerAction action in m_TriggerActions )
		{
			switch( action.m_TriggerType )
			{
			case(TriggerActionType.Activate):
				foreach( GameObject go in action.m_TargetGameObjects )
				{
					go.SetActive(true);
				}
				break;
			case(TriggerActionType.Deactivate):
				foreach( GameObject go in action.m_TargetGameObjects )
				{
					go.SetActive(false);
				}
				break;
			case(TriggerActionType.Dialog):
				// The portrait and text fields are handed by ref to every DisplayDialog listener.
				Messenger<string, string>.BroadcastToAllListeners("DisplayDialog", ref action.m_DialogPortrait, ref action.m_DialogText);
				break;
			case(TriggerActionType.ObjectiveIncrement):
				foreach( GameObject go in action.m_TargetGameObjects )
				{
					// A foreach iteration variable cannot be passed by ref, so it is copied into a
					// local first.
					GameObject targetObjectiveObject = go;
					Messenger<GameObject, int>.BroadcastToAllListeners("IncrementObjective", ref targetObjectiveObject, ref action.m_ObjectiveIncrementAmount);
				}
				break;
			case(TriggerActionType.ScenarioComplete):
				Messenger.BroadcastToAllListeners("CompleteScenarioRequested");
				break;
             case(TriggerActionType.ChangeTeam):
                    foreach( GameObject go in action.m_TargetGameObjects )
                    {
                        Spawnable spawn = go.GetComponent<Spawnable>();
                        if(null != spawn)
                            spawn.m_Team = action.m_NewTeam;
                    }
                    break;
             case(TriggerActionType.Spawn):
                    DoSpawns(action);
                    break;
             case(TriggerActionType.FireTrigger):
                    FireRemoteTriggers(action);
                    break;
			case(TriggerActionType.UnlockObjective):
					Messenger<string>.BroadcastToAllListeners("UnlockObjective", ref action.m_ObjectiveName);
				break;
			case(TriggerActionType.EndMatch):
					Utilities.LogDate("ContentTrigger::EndMatch trigger was triggered so game is over!");
					Messenger.BroadcastToAllListeners("RequestEndMatch");
					break;
            case(TriggerActionType.CounterIncrement):
                    foreach( GameObject go in action.m_TargetGameObjects )
                    {
                        SimpleCounter spawner = go.GetComponent<SimpleCounter>();
                        if(null != spawner)
                            spawner.IncrementSpawner(action.m_CounterChangeAmount);
                    }
                    break;
            case(TriggerActionType.CounterDecriment):
                    foreach( GameObject go in action.m_TargetGameObjects )
                    {
                        SimpleCounter spawner = go.GetComponent<SimpleCounter>();
                        if(null != spawner)
                            spawner.DecrementSpawner(action.m_CounterChangeAmount);
                    }
                    break;
           default:
            break;
			}
		}
		
		// Deactivation happens only after all actions ran; it blocks later FireTrigger calls,
		// which require activeInHierarchy.
		if(m_OneShotTrigger)
			gameObject.SetActive(false);
	}
    /// <summary>
    /// Spawns each prefab at a randomly chosen target object's position and rotation, rerolling so
    /// that consecutive prefabs avoid the same point. index starts at Count, which no roll can
    /// equal, so the first prefab may take any point. With a single point, e.g. Count 1, the second
    /// prefab's rolls always give 0, so the loop gives up after about 300 tries, logs, and reuses
    /// that point.
    /// </summary>
    private void DoSpawns(TriggerAction action)
    {
        if(null != action.m_SpawnPrefabs && null != action.m_TargetGameObjects)
        {
            int maxRange = action.m_TargetGameObjects.Count;
            int index = maxRange;
            foreach(GameObject go in action.m_SpawnPrefabs)
            {
              int temp = index;
              int breaker = 0;
              while(temp == index)
              {
                // Unity's integer Random.Range excludes the maximum, so temp falls in 0 to
                // Count-1.
                temp = Random.Range(0, maxRange);
                ++breaker;
                if(breaker > 300) 
                {
                        Debug.Log("You've created an infinite loop with your content trigger's spawn action, you idiot.");
                        break;
                }
               }
              Transform spawnPoint = action.m_TargetGameObjects[temp].transform;
              index = temp;
              Instantiate(go, spawnPoint.position, spawnPoint.rotation);
            }
        }
    }
    /// <summary>
    /// Only active target objects with a ContentTrigger are fired, each with its own one-shot
    /// setting; their m_TriggerFired flag is not checked.
    /// </summary>
    private void FireRemoteTriggers(TriggerAction _action)
    {
      foreach(GameObject go in _action.m_TargetGameObjects)
      {
          ContentTrigger trig = go.GetComponent<ContentTrigger>();
          if(null != trig && go.activeInHierarchy)
              trig.FireTrigger(trig.m_OneShotTrigger);
      }
    }
	
	/// <summary>
	/// Does nothing while this GameObject is inactive in the hierarchy. Each call starts a new
	/// action coroutine, so two calls inside the delay run the action list twice.
	/// </summary>
	public void FireTrigger ( bool OneShot )
	{
        
		if ( gameObject.activeInHierarchy == true )
		{
			m_TriggerFired = true;
			StartCoroutine(ExecuteTriggerActions());
            //if this trigger is a repeating trigger, we start a timer to fire this 
            //trigger again at a later time if not otherwise deactivated
            if(!m_OneShotTrigger)
            {
                StartCoroutine(CheckTimer());
            }
		}
	}
    
    /// <summary>
    /// Re-arms collision firing for repeating triggers; it does not fire the trigger itself.
    /// </summary>
    private IEnumerator CheckTimer()
    {
        yield return new WaitForSeconds(m_triggerInterval);
          m_TriggerFired = false;
    }
	
}
