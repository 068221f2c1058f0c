/*
 * Fills one team's demon meter on the server or offline, and spawns a demon through the batch
 * spawner each time the meter reaches its maximum. The fill per tick comes from capture point
 * ownership messages, and a forced-spawn message fills the meter at once. Every change is
 * broadcast locally and, on the server, also sent over the network so progress bars can follow it.
 */
using UnityEngine;

public class NetherDemonSpawner: uLink.MonoBehaviour
{
    public float m_Current = 0f;
    public float m_Max = 1000f;
    public int m_TeamID = -1;
    public int m_SpawnerTickPerSecond = 1;

    public BatchSpawner m_DemonSpawner = null;
    public int m_TickScalarPerPointOwned = 10;

    /// <summary>
    /// Stays 0 until the first capture point update, so the meter does not advance before then.
    /// </summary>
    private float m_TickAmount = 0f;
    private float m_TickIntervalSeconds = 1f;
    private Timer m_TickerTimer = null;
    // Unity Overrides
    void Start()
    {
        m_TickerTimer = new Timer(m_TickIntervalSeconds, false);
    }
 
    public void OnEnable()
    {
        Messenger<int, int>.AddListener( gameObject, MsgKeys.CapturePointUpdate, OnCapturePointUpdate );
        Messenger<int>.AddListener( gameObject, "ForceSpawnNetherDemon", OnForceSpawnNetherDemon );
    }
    
    public void OnDisable()
    {
        Messenger<int, int>.RemoveListener( gameObject, MsgKeys.CapturePointUpdate, OnCapturePointUpdate );
        Messenger<int>.RemoveListener( gameObject, "ForceSpawnNetherDemon", OnForceSpawnNetherDemon );
    }
    
    void Update()
    {
        // Skipped only on a connected client, so the server, the cell server and offline play all
        // advance the meter.
        if(!(uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected)))
        {
            m_TickerTimer.Update(Time.deltaTime);
            if (m_TickerTimer.GetIsElapsed() == true)
            {
                AddCount(m_TickAmount);
                m_TickerTimer.Reset();
            }
        }
    }
    
    public void OnCapturePointUpdate(ref int team0Owned, ref int team1Owned)
    {
        // Example: team 0 owning 3 points to team 1's 1 gives a difference of 2, so with a scalar
        // of 10 team 0 gains 20 per tick. The trailing or tied team gets the base tick instead.
        int playersDiff = Mathf.Abs(team0Owned - team1Owned);

        if (m_TeamID == 1 && team0Owned < team1Owned)
        {
            m_TickAmount = playersDiff * m_TickScalarPerPointOwned;
        }
        else if (m_TeamID == 0 && team0Owned > team1Owned)
        {
            m_TickAmount = playersDiff * m_TickScalarPerPointOwned;
        }
        else
        {
            m_TickAmount = m_SpawnerTickPerSecond;
        }
    }
    
    public void OnForceSpawnNetherDemon(ref int team)
    {
        if(m_TeamID != team)
            return;
        AddCount(m_Max);
    }

    /* Sends the spawner's progress to all listeners (including cell server) */
    private void NDPU( int teamID, float current, float max ) 
    {
        if ( uLink.Network.isServerOrCellServer )
        {
            NetworkObject.sm_Self.SendNetherDemonProgressupdate( teamID, current, max );
        }

        Messenger<int, float, float>.BroadcastToAllListeners( "NetherDemonProgressUpdate", ref teamID, ref current, ref max );
    }

    // AddCount only runs on the server
    private void AddCount(float amount)
    {
        m_Current = Mathf.Min( m_Current + amount, m_Max);
        
        NDPU( m_TeamID, m_Current, m_Max );
        
        // After spawning, the meter is reset and broadcast a second time so that displays drop
        // back to empty.
        if(m_Current >= m_Max)
        {
            //spawn demon
            if(m_DemonSpawner != null)
            {
                Debug.Log("Spawning Nether Demon for Team: " + m_TeamID);
                //only on server
                m_DemonSpawner.Spawn();
            }
            
            m_Current = 0f;
            NDPU( m_TeamID, m_Current, m_Max );
        }
    }
}
