/*
 * Runs a trigger area that tracks which objects are inside and tells each one, through
 * DepotEntered and DepotExited messages, about the depot's definition, the depot's team and the
 * object's own team. It also plays deposit, heal and mana effects for events near it. It answers
 * warp-position queries by offering a spot inside its sphere. Awake records the starting team and
 * enabled state so that PoolAwake can restore them when the object is reused from a pool. Start
 * may then replace the team with one read from m_GetTeamFromObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class Depot : MonoBehaviour
{
    /// <summary>
    /// These flags are sent whole to objects entering or leaving the depot; this code itself reads
    /// only isWarpTarget.
    /// </summary>
    [System.Serializable]
    public class DepotDefinition 
    {
        public bool clearsNegativeEffects = false;
        public bool healsShips = true;
        public bool rechargesMana = true;
        public bool collectsScrap = true;
        public bool providesInvulnerability = true;
        public bool invulnerabilityIgnoresTeam = true;
        public bool locksLoadouts = true;
		public bool isWarpTarget = true;
    }

    public DepotDefinition m_Definition = new DepotDefinition();
    /// <summary>
    /// -1 means no team; as a warp target, the depot then accepts objects of any team.
    /// </summary>
    public int m_Team = -1;

	public BasicEffect	m_DepositEffect;
	public BasicEffect	m_HealEffect;
	public BasicEffect	m_ManaEffect;
	public BasicEffect	m_GoldToTitanUIEffect;

	public GameObject	m_GetTeamFromObject;
	
	protected  int m_OriginalTeam;

    /// <summary>
    /// Holds each object once, so several colliders on one object produce only one enter and one
    /// leave.
    /// </summary>
    protected HashSet<GameObject> m_ObjectsInDepot = new HashSet<GameObject>();
	
	protected bool m_EnabledAtAwake = true;
	
	public void Awake()
	{
		m_EnabledAtAwake = enabled;
		
		m_OriginalTeam = m_Team;
	}
	
	// This is an awake that is called whenever a pooled object
	// is brought to life. Reset your stuff here.
	public void PoolAwake()
	{
		m_Team = m_OriginalTeam;
		
		if(enabled != m_EnabledAtAwake)
		{
			enabled = m_EnabledAtAwake;
		}
		if(enabled)
		{
       		// Runs Start again after reuse so the team is read again from m_GetTeamFromObject.
       		Invoke("Start", 0);
		}
	}
	
    public void Start()
    {
        if (null != m_GetTeamFromObject)
		{
			Messenger<int>.Broadcast(m_GetTeamFromObject, "GetTeam", ref m_Team, true);
		}
    }
	
    public void OnEnable()
    {
        Messenger<float, float>.AddListener(gameObject, "ScrapDepoted", PlayDepositEffect);
        Messenger<EnergyPool.Type, float, float>.AddListener(gameObject, "EnergyDepoted", PlayEnergyEffect);
		
		Messenger<Vector3, GameObject, bool>.AddListener(gameObject, "GetDepotWarpPosition", OnGetValidWarpPosition);
    }

    public void OnDisable()
    {
        Messenger<float, float>.RemoveListener(gameObject, "ScrapDepoted", PlayDepositEffect);
        Messenger<EnergyPool.Type, float, float>.RemoveListener(gameObject, "EnergyDepoted", PlayEnergyEffect);
        
		Messenger<Vector3, GameObject, bool>.RemoveListener(gameObject, "GetDepotWarpPosition", OnGetValidWarpPosition);
		
		// Sends DepotExited to everything still inside before the depot stops listening.
		RemoveAllInDepot();
    }

    public void DefinitionChanged()
    {
        // Objects inside get DepotExited and are forgotten; only a later trigger entry adds them
        // again.
        RemoveAllInDepot();

    }

    protected void RemoveAllInDepot()
    {
		foreach( GameObject obj in m_ObjectsInDepot )
		{
			if (null == obj)
	        {
	            continue;
	        }
		    
			HandleTriggerLeave(obj);
		}
		
		// The set is replaced after the loop instead of being changed inside it, which would break
		// the enumeration.
		m_ObjectsInDepot = new HashSet<GameObject>();
    }

    protected void OnTriggerEnter(Collider OtherCollider)
    {
        if(null == OtherCollider.gameObject || m_ObjectsInDepot.Contains(OtherCollider.gameObject))
        {
            return;
        }

        m_ObjectsInDepot.Add(OtherCollider.gameObject);
        HandleTriggerEnter(OtherCollider.gameObject);
    }

    protected void HandleTriggerEnter(GameObject colliderObj)
    {
		int team = -1;
		Messenger<int>.Broadcast(colliderObj, "GetTeam", ref team, true);
		
        Messenger<DepotDefinition, int, int>.Broadcast(colliderObj, "DepotEntered", ref m_Definition, ref m_Team, ref team, false);

		// no client.
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			if(!uLink.Network.isServerOrCellServer)
			{
				Player tutorialPlayer = colliderObj.GetComponent<Player>();
				if (null != tutorialPlayer)
				{
					Messenger.BroadcastToAllListeners("TutorialDepotEntered");
				}
			}
		}
    }

    protected void OnTriggerExit(Collider OtherCollider)
    {
        if(null == OtherCollider.gameObject || !m_ObjectsInDepot.Contains(OtherCollider.gameObject))
        {
            return;
        }
        
        m_ObjectsInDepot.Remove(OtherCollider.gameObject);
        
        HandleTriggerLeave(OtherCollider.gameObject);
    }

    protected void HandleTriggerLeave(GameObject colliderObj)
    {
		int team = -1;
		Messenger<int>.Broadcast(colliderObj, "GetTeam", ref team, true);
		
        Messenger<DepotDefinition, int, int>.Broadcast(colliderObj, "DepotExited", ref m_Definition, ref m_Team, ref team, false);

		// no client.
		if(!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		{
			if(!uLink.Network.isServerOrCellServer)
			{
				Player tutorialPlayer = colliderObj.GetComponent<Player>();
				if (null != tutorialPlayer)
				{
					Messenger.BroadcastToAllListeners("TutorialDepotExited");
				}
			}
		}
    }
	
	private void PlayDepositEffect(ref float x, ref float y)
	{
		PlayDepotFX(m_DepositEffect, x, y);
	}

	private void PlayEnergyEffect(ref EnergyPool.Type type, ref float x, ref float y)
	{
		PlayDepotFX(EnergyPool.Type.MANA == type ? m_ManaEffect : m_HealEffect, x, y);
	}

	private void PlayDepotFX(BasicEffect effect, float x, float y)
    {
		if(null == effect)
		{
			return;
		}

		SphereCollider thisCol = GetComponent<SphereCollider>();
		if(null != thisCol)
		{
			// Distance is measured in the XY plane only. With radius 20, an event at distance 45
			// plays the effect because 45 is less than 50.
			float dist = (new Vector2(x - transform.position.x, y - transform.position.y)).magnitude;
			if(dist < (thisCol.radius + 30.0f))
			{
				BasicEffect.PlayEffect(gameObject, effect);
			}
		}
    }
	
	private void OnGetValidWarpPosition(ref Vector3 Position, ref GameObject WarpingObject, ref bool Exact)
	{
        if (!m_Definition.isWarpTarget)
        {
            return;
        }
		
		// A depot that has a team accepts only objects of that same team.
		if(-1 != m_Team)
		{
			int WarpingObjectTeamID = -1;
			Messenger<int>.Broadcast(WarpingObject, "GetTeam", ref WarpingObjectTeamID, true);
			
			if(WarpingObjectTeamID != m_Team)
			{
				return;
			}
		}
		
		SphereCollider thisCol = GetComponent<SphereCollider>();
		if(null != thisCol)
		{
			Vector3	TempPosition = new Vector3();
			
			if(!Exact)
			{
				float fWarpingRadius = 0;
				
				if(null != WarpingObject && null != WarpingObject.collider)
				{
					if(WarpingObject.collider is SphereCollider)
					{
						fWarpingRadius = (WarpingObject.collider as SphereCollider).radius;
					}
					else
					{
						fWarpingRadius = Mathf.Max(WarpingObject.collider.bounds.extents.x, WarpingObject.collider.bounds.extents.y);
					}
				}
				
				// Subtracting the object's own radius keeps it inside the depot: a depot radius of
				// 50 and a ship radius of 10 give a distance from 0 to 40.
				float maxDist = thisCol.radius - fWarpingRadius;
				
				//keep warp inside safe dist
				float dist = Random.Range(0, maxDist);
				float angle = Random.Range(0, (Mathf.PI * 2));
				TempPosition.x = transform.position.x + Mathf.Cos(angle) * dist;
				TempPosition.y = transform.position.y + Mathf.Sin(angle) * dist;
			}
			else
			{
				TempPosition.x = transform.position.x;
				TempPosition.y = transform.position.y;
			}
			
			// Every depot answers the same query. A zero Position means no earlier answer;
			// otherwise the candidate nearest the warping object wins.
			if(Position.magnitude == 0)
			{
				Position = TempPosition;
			}
			else
			{
				float currDist = (TempPosition - WarpingObject.transform.position).sqrMagnitude;
				float oldDist = (Position - WarpingObject.transform.position).sqrMagnitude;
		
				if(currDist < oldDist)
				{
					Position = TempPosition;
				}
			}
		}
	}
}
