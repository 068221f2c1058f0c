/*
 * Copies the emulation values set on this component into uLink's global network emulation settings
 * once, at Start.
 */
using UnityEngine;
using uLink;
using MonoBehaviour = UnityEngine.MonoBehaviour;

public class NetworkEmulator : MonoBehaviour
{
	/// <summary>
	/// Each field defaults to -1, which leaves the matching uLink setting as it is; any value of
	/// zero or more is written over it at Start.
	/// </summary>
	public float m_ChanceOfDuplicates = -1.0f;
	public float m_ChanceOfLoss = -1.0f;
	public float m_MaxBandwidth = -1.0f;
	public float m_MaxLatency = -1.0f;
    public float m_MinLatency = -1.0f;
    
    void Start()
    {
		// NOTE -- The editor ULink bootstrapper overrides this on some network calls
		if (m_ChanceOfDuplicates >= 0)
        {
            uLink.Network.emulation.chanceOfDuplicates = m_ChanceOfDuplicates;
        }
		if (m_ChanceOfLoss >= 0)
		{
			uLink.Network.emulation.chanceOfLoss = m_ChanceOfLoss;
		}
		if (m_MaxBandwidth >= 0)
		{
			uLink.Network.emulation.maxBandwidth = m_MaxBandwidth;
		}
		if (m_MaxLatency >= 0)
		{
			uLink.Network.emulation.maxLatency = m_MaxLatency;
		}
		if (m_MinLatency >= 0)
		{
			uLink.Network.emulation.minLatency = m_MinLatency;
		}
    }
}
