/*
 * Publishes a team's gate health for the UI. The maximum is taken from the sibling EnergyPool at
 * start, announced, and returned on request. Damage reports arriving through the TD RPC are
 * relayed from the server to the other peers and broadcast locally.
 */
using UnityEngine;

public class NetherGate: uLink.MonoBehaviour
{
    public int m_TeamID = -1;
    
    private float m_MaxHealth = -1f;
    
    void Start()
    {
        EnergyPool energy = GetComponent<EnergyPool>();
        if(energy != null)
        {
            m_MaxHealth = energy.m_Max;
            Messenger<int, float>.BroadcastToAllListeners("NetherGateInitialized", ref m_TeamID, ref energy.m_Max);
        }
    }
    
    public void OnEnable()
    {
        Messenger<int, float>.AddListener( gameObject, "GetNetherGateMax", OnGetNetherGateMax );
    }
    
    public void OnDisable()
    {
        Messenger<int, float>.RemoveListener( gameObject, "GetNetherGateMax", OnGetNetherGateMax );
    }

    void OnDestroy()
	{
        // Reports a current health of minus the maximum, so listeners see the gate at or below
        // zero once it is destroyed.
        float damage = -m_MaxHealth;
        float maxHP = m_MaxHealth;
        Messenger<int, float, float>.BroadcastToAllListeners("NetherGateTookDamage", ref m_TeamID, ref damage, ref maxHP);
	}
    
    /* Broadcasts Nether Gate RPC to clients, s.t. the UI only gets updated when the NG is altered OR attacked*/
    [RPC]
    public void TD(float currentHealth, float maxHealth)
    {
        // The server forwards the call to the other peers before its own broadcast, while clients
        // only broadcast.
        if ( uLink.Network.isServerOrCellServer )
        {
            NetworkManager.RPC(networkView, "TD", uLink.RPCMode.Others, currentHealth, maxHealth);
        }
        
        Messenger<int, float, float>.BroadcastToAllListeners("NetherGateTookDamage", ref m_TeamID, ref currentHealth, ref maxHealth);
    }
    
    public void OnGetNetherGateMax(ref int teamIDToGet, ref float maxHP)
    {
        if(teamIDToGet == m_TeamID)        
        { 
            maxHP = m_MaxHealth;
        }
    }
}
