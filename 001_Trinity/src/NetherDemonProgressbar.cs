/*
 * Shows one team's demon spawn progress on a gauge and a progress bar, fed by the
 * "NetherDemonProgressUpdate" message while the component is enabled. Each update for the matching
 * team refreshes both widgets. On clients only, it also compares the previous and new fill
 * fractions against the configured thresholds, raising at most one alert per update.
 */
using UnityEngine;


public class NetherDemonProgressbar : MonoBehaviour
{
	public UIGaugeNumber m_UIGaugeNumber;
	public UIProgressBar m_UIProgressBar;
	/// <summary>
	/// Thresholds are fractions of full, and they need not be sorted because the highest one
	/// reached is looked up by scanning them all.
	/// </summary>
	public AlertPercent[] m_AlertAtPercentages;
	public int m_TeamID = -1;

	protected float m_PrevPercent = 0f;

	[System.Serializable]
	public class AlertPercent
	{
		public Alert alert;
		public float percentFull;
	}
	
	// Unity Overrides
	public void OnEnable()
	{
		Messenger<int, float, float>.AddListener( gameObject, "NetherDemonProgressUpdate", OnNetherDemonProgressUpdate );
	}
	
	public void OnDisable()
	{
		Messenger<int, float, float>.RemoveListener( gameObject, "NetherDemonProgressUpdate", OnNetherDemonProgressUpdate );
	}
	
	/****** PRIVATE MEMBER FUNCTIONS ******/
	private void UpdateDisplay( float Current, float Max ) {
		float percent = Current / Max;

		if( null != m_UIGaugeNumber )
			m_UIGaugeNumber.SetValue( Current, Max );
		
		if( null != m_UIProgressBar )
			m_UIProgressBar.Value = percent;

		if ( Mathf.Abs(percent - m_PrevPercent) > float.Epsilon )
			CheckAlerts(m_PrevPercent, percent);

		m_PrevPercent = percent;
	}


	private void CheckAlerts(float prevPercent, float curPercent)
	{
		if (uLink.Network.isServerOrCellServer)
			return;

		if (m_AlertAtPercentages == null || m_AlertAtPercentages.Length == 0)
			return;

		int prevIndex = GetAlertIndex(prevPercent);
		int curIndex = GetAlertIndex(curPercent);

		// Fires only when progress crosses into a higher threshold, and only for the highest one
		// reached: with thresholds 0.25, 0.5 and 0.75, going from 0.3 to 0.8 raises just the 0.75
		// alert, and falling progress raises nothing.
		if (curIndex > prevIndex)
		{
			if (null != m_AlertAtPercentages[curIndex].alert)
			{
				Alert alert = Instantiate(m_AlertAtPercentages[curIndex].alert) as Alert;
				alert.victim = gameObject;
				alert.teamID = m_TeamID;
				Messenger<Alert>.BroadcastToAllListeners( MsgKeys.Alert, ref alert );
			}
		}
	}


	private int GetAlertIndex (float percent)
	{
		// -1 means no threshold has been reached yet.
		int alertIndex = -1;
		float highest = 0f;
		for (int i = 0; i < m_AlertAtPercentages.Length; i++)
		{
			if (percent >= m_AlertAtPercentages[i].percentFull && m_AlertAtPercentages[i].percentFull >= highest)
			{
				alertIndex = i;
				highest = m_AlertAtPercentages[i].percentFull;
			}
		}
		return alertIndex;
	}


	/* Server responds to all listeners, including cell server */
	private void OnNetherDemonProgressUpdate( ref int teamID, ref float currentValue, ref float maxValue ) 
	{
		if ( m_TeamID == teamID ) 
		{
			UpdateDisplay( currentValue, maxValue );
		}
	}
}
