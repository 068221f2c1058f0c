/*
 * Displays one team's gate health, hiding its panel when health reaches zero and bringing it back
 * when health is positive. Start asks the gate for its maximum, and the initialized message covers
 * a gate that starts later. Damage messages update the display and, at zero or below, are repeated
 * as a capital shields message.
 */
using UnityEngine;


public class NetherGateHealthBar : MonoBehaviour
{
	public UIGaugeNumber m_UIGaugeNumber;
	public UIProgressBar m_UIProgressBar;
	public UIPanel m_UIPanel;
	public int m_TeamID = -1;
	/// <summary>
	/// Starts true so that the first zero reading dismisses the panel.
	/// </summary>
	private bool m_PanelEnabled = true;

	public void Start()
	{
		float max = -1f;
		Messenger<int, float>.BroadcastToAllListeners("GetNetherGateMax", ref m_TeamID, ref max);
		// If no gate answers, max stays -1: the bar shows -1/-1 = 1, but the panel is dismissed
		// because -1 is not above zero.
		UpdateDisplay(max, max);
	}

	public void OnEnable()
	{
		Messenger<int, float, float>.AddListener( gameObject, "NetherGateTookDamage", OnNetherGateTookDamage );

		Messenger<int, float>.AddListener( gameObject, "NetherGateInitialized", OnNetherGateInitialized );
	}
	
	public void OnDisable()
	{
		Messenger<int, float, float>.RemoveListener( gameObject, "NetherGateTookDamage", OnNetherGateTookDamage );
		
		Messenger<int, float>.RemoveListener( gameObject, "NetherGateInitialized", OnNetherGateInitialized );
	}
	
	
	/****** PRIVATE MEMBER FUNCTIONS ******/
	private void OnNetherGateTookDamage(ref int gateTeamID, ref float currentGateHP, ref float maxGateHP)
	{
		if (m_TeamID != -1 && gateTeamID == m_TeamID)
		{
			UpdateDisplay( currentGateHP, maxGateHP );
			
			if(currentGateHP <= 0f)
			{
				// Copies are passed so that listeners writing through the references cannot change
				// this call's values.
				float cshp2 = currentGateHP;
				float max2 = maxGateHP;
				Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.CapitalShieldsAltered, ref m_TeamID, ref cshp2, ref max2);
			}
		}
	}

	private void OnNetherGateInitialized( ref int teamID, ref float maxHP )
	{
		if (m_TeamID != -1 && teamID == m_TeamID)
			UpdateDisplay( maxHP, maxHP );
	}

	private void UpdateDisplay( float currentGateHP, float maxGateHP )
	{
		if ( m_UIProgressBar != null )
			m_UIProgressBar.Value = currentGateHP / maxGateHP; 
		
		if( null != m_UIGaugeNumber )
			m_UIGaugeNumber.SetValue( currentGateHP, maxGateHP );

		if ( m_UIPanel != null )
		{
			if (currentGateHP > 0)
			{
				if (!m_PanelEnabled)
				{
					m_UIPanel.BringIn();
					m_PanelEnabled = true;
				}
			}
			else if (m_PanelEnabled)
			{
				m_UIPanel.Dismiss();
				m_PanelEnabled = false;
			}
		}
	}
}
