/*
 * A team-tagged shield emitter that announces itself when it starts and when its disable action
 * runs. It answers count and lookup-by-ID queries by changing the ref arguments the broadcaster
 * passes in. A capital-shields-down message for its team tears down the immunity objects hanging
 * off it. On a server, each player it is told to listen for receives its emitterID by RPC; clients
 * store that ID and broadcast an update so displays can refresh.
 */
using System;
using UnityEngine;
using uLink;

public class ShieldEmitter : ActOnDisable
{
	public int teamID;
	public float shieldDecayOnDestroy = 1f;
	public int emitterID = -1;
	
    protected override void OnDisableAction()
    {
        base.OnDisableAction();
		Messenger<int, float>.BroadcastToAllListeners(MsgKeys.ShieldEmitterDestroyed, ref teamID, ref shieldDecayOnDestroy);
    }
	
	public override void OnEnable()
	{
		// Listeners are added only while m_Enabled is false and removed only while it is true, so
		// repeated enable or disable calls do not register twice.
		if(!m_Enabled)
		{
			Messenger<int, int>.AddListener(gameObject, MsgKeys.GetShieldEmitterCount, OnGetShieldEmitterCount);
			Messenger<int,int,ShieldEmitter>.AddListener(gameObject, MsgKeys.GetShieldEmitterByID, OnGetShieldEmitterByID);
			Messenger<int>.AddListener(gameObject, MsgKeys.CapitalShieldsDown, OnCapitalShieldsDown);

			if(uLink.Network.isServerOrCellServer)
			{
				Messenger<NetworkPlayerWrapper,bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
			}
		}
		
		base.OnEnable();
	}
	
	public override void OnDisable()
	{
		if(m_Enabled)
		{
			Messenger<int, int>.RemoveListener(gameObject, MsgKeys.GetShieldEmitterCount, OnGetShieldEmitterCount);
			Messenger<int,int,ShieldEmitter>.RemoveListener(gameObject, MsgKeys.GetShieldEmitterByID, OnGetShieldEmitterByID);
			Messenger<int>.RemoveListener(gameObject, MsgKeys.CapitalShieldsDown, OnCapitalShieldsDown);
			if( uLink.Network.isServerOrCellServer)
			{
				Messenger<NetworkPlayerWrapper,bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
			}
		}
		
		base.OnDisable();
	}
	
	public void Start()
	{
		Messenger<int>.BroadcastToAllListeners(MsgKeys.ShieldEmitterCreated, ref teamID);
	}
	
	private void OnGetShieldEmitterCount(ref int Team, ref int Count)
	{
		if (Team == teamID)
		{
			// Every emitter on the queried team adds one, so a broadcaster that starts at zero
			// ends with that team's emitter count.
			Count++;
		}
	}
	
	private void OnCapitalShieldsDown(ref int Team)
	{
		if (Team == teamID)
		{
			ShieldEmitter.DestroyImmunityObjectsRecursively(transform);
		}
	}
	
	private void OnGetShieldEmitterByID(ref int Team, ref int ID, ref ShieldEmitter emitter)
	{
		if (Team == teamID && ID == emitterID)
		{
			if(null != emitter) Debug.LogWarning("There are multiple ShieldEmitters on the same team (" + Team + ") with the same ID! (" + ID + ")");
			emitter = this;
		}
	}
	
	public static void DestroyImmunityObjectsRecursively(Transform parent)
	{
		if(null == parent) return;
		
		Spawnable spawnable = parent.GetComponent<Spawnable>();
		
		if(null != spawnable)
		{
			bool destroySelf = spawnable.DestroySelfWhenImmunityGone;
			
			// Children are torn down depth-first before their parent, and objects without a
			// Spawnable are neither destroyed nor searched.
			foreach(Transform child in spawnable.m_ImmunityObjects)
			{
				ShieldEmitter.DestroyImmunityObjectsRecursively(child);
			}
			
			if(false == destroySelf)
			{
				ShieldEmitter.DestroyObjectProperly(parent.gameObject);
			}
		}
	}
	
	void OnListenForPlayer(ref NetworkPlayerWrapper Player, ref bool Enabled)
	{
		// Emitters still holding the default -1 send nothing.
		if(Enabled && emitterID != -1) NetworkManager.RPC(networkView, "ID", Player.np, emitterID);
	}
	
	[UnityEngine.RPC]
	private void ID(int serverEmitterID)
	{
		// Servers already hold the ID, so only clients accept it.
		if(uLink.Network.isServerOrCellServer) return;
		
		emitterID = serverEmitterID;
		Messenger<int>.BroadcastToAllListeners(MsgKeys.ShieldEmitterUpdated, ref teamID);
	}
	
	private static void DestroyObjectProperly(GameObject obj)
	{
		// Networked objects on a server are destroyed through uLink; anything else is destroyed
		// locally.
		if( uLink.Network.isServerOrCellServer && null != obj.GetComponent<uLink.NetworkView>())
		{
			uLink.Network.Destroy(obj);
		}
		else
		{
			UnityEngine.Object.Destroy(obj);
		}
	}
}
