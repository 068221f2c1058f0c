/*
 * Averages frame rate over half-second windows driven from Update. At the end of each window it
 * broadcasts the result and sets a shared flag when it falls below 15. CheckPhysics then moves
 * between three physics levels, using a longer fixed timestep at lower frame rates.
 */
using UnityEngine;

/// <summary>
/// Keeps tracking of FPS. It broadcasts an event every half second. 
/// </summary>
public class PerformanceManager : MonoBehaviour
{	
	float m_FPS;
	
	// Frame rate updates.
	float m_FPSUpdateInterval = 0.5f;
	float m_Accum = 0;
	int m_Frames  = 0;
	float m_Timeleft;
	
	/// <summary>
	/// Static, so every reader sees the latest window's result. It is true until the first window
	/// completes.
	/// </summary>
	public static bool m_NeedToPrioritize = true;
	float m_PrioritizeThreshold = 15.0f;
	
	// Physics quality adjustment.
	int m_PhysicsLevel;
	float m_InitialPhysicsFixedStep;
	int m_NumPhysicsAdjustments = 0;
	
	/// <summary>
	/// Level i below 2 uses m_AdjustedPhysicsFixedStep[i], and level 2 uses the initial 0.02. The
	/// gap between the low and high thresholds adds hysteresis: falling below 10 drops to level 0
	/// at 0.06, and the rate must then exceed 15 to climb to level 1.
	/// </summary>
	float[] m_PhysicsThresholdLow = { 10.0f, 50.0f };
	float[] m_PhysicsThresholdHigh = { 15.0f, 55.0f };
	float[] m_AdjustedPhysicsFixedStep = { 0.06f, 0.04f };
	
	private void Awake()
	{
		m_Timeleft = m_FPSUpdateInterval;
		
		m_InitialPhysicsFixedStep = 0.02f;
		m_PhysicsLevel = m_PhysicsThresholdLow.Length;
		Time.fixedDeltaTime = m_InitialPhysicsFixedStep;
    }
    
    void Update()
    {
    	 UpdateFPS();
    }
    
    /***************************************************************************/
	protected void UpdateFPS()
	{
		m_Timeleft -= Time.deltaTime;
		// Sums per-frame rates rather than counting frames. For example, frames of 0.02 s at
		// timeScale 1 each add 50.
		m_Accum += Time.timeScale / Time.deltaTime;
		++m_Frames;
		
		if( m_Timeleft <= 0.0f )
		{
			m_FPS = m_Accum / m_Frames;
			m_Timeleft = m_FPSUpdateInterval;
			m_Accum = 0.0f;
			m_Frames = 0;
			Messenger<float>.BroadcastToAllListeners( MsgKeys.UpdateFPS, ref m_FPS);
			
			//prioritize all FX?
			if ( m_FPS < m_PrioritizeThreshold )
			{
				m_NeedToPrioritize = true;
			}
			else
			{
				m_NeedToPrioritize = false;
			}
			
			CheckPhysics();
		}		
	}
	
	/***************************************************************************/
	private void CheckPhysics()
	{
		int nextPhysicsLevel = m_PhysicsLevel;
		
		// Trace: at level 2 with 45 FPS, i=0 fails (45<10) and i=1 matches (45<50), so the next
		// level is 1. The high loop starts at 1, which is below 2, so it does not run. At level 1,
		// 56 FPS exceeds 55 and returns to level 2.
		for (int i = 0; i < m_PhysicsThresholdLow.Length && i < m_PhysicsLevel; i++)
		{
			if (m_FPS < m_PhysicsThresholdLow[i])
			{
				nextPhysicsLevel = i;
				break;
			}
		}
		
		for (int i = m_PhysicsThresholdHigh.Length - 1; i >= m_PhysicsLevel; i--)
		{
			if (m_FPS > m_PhysicsThresholdHigh[i])
			{
				nextPhysicsLevel = i + 1;
				break;
			}
		}
		
		if (m_PhysicsLevel == nextPhysicsLevel)
		{
			return;
		}
		
		m_PhysicsLevel = nextPhysicsLevel;
		
		// Adjust simulation tick to the number of updates per frame. Prevent the game from slowing down on low FPS scenarios.
		m_NumPhysicsAdjustments++;

		if (m_PhysicsLevel >= m_AdjustedPhysicsFixedStep.Length)
		{
			Time.fixedDeltaTime = m_InitialPhysicsFixedStep;
		}
		else
		{
			Time.fixedDeltaTime = m_AdjustedPhysicsFixedStep[m_PhysicsLevel];
		}
	}
}
