/*
 * Animates the cargo and deposited-scrap gauges toward new values instead of jumping to them. Each
 * value change sets a target and starts a repeating update every m_UIUpdateFrequency seconds. That
 * update moves the shown value from the last reached amount toward the target over m_TimeToFill
 * seconds, then stops. Cargo and depot follow the same pattern with separate state.
 */
using UnityEngine;
using QuavaVo.Localization;

///<summary>
/// Sets up Cargo and Deposited scrap UI
///</summary>
public class ScrapKeeper : MonoBehaviour 
{
	public UIGaugeNumber m_CargoUIGaugeNumber;
	public UIProgressBar m_CargoUIProgressBar;
	public UIGaugeNumber m_DepositedScrapUIGaugeNumber;
	public UIProgressBar m_DepositedScrapUIProgressBar;
	public UIGaugeNumber m_DepositedScrapNeededUIGaugeNumber;
	
	public float m_TimeToFill = 0.49f;
	public float m_UIUpdateFrequency = 0.03f;
	
	/// <summary>
	/// The amount the display last settled on; it is the starting point of each animation.
	/// </summary>
	private int m_CurrentCargoAmount;
	private int m_CurrentDepotAmount;
	/// <summary>
	/// Target minus the settled amount when the change arrived; 0 once the animation finishes.
	/// </summary>
	private int m_DiffCargo;
	private int m_DiffDepot;
	private int m_TargetCargoAmount;
	private int m_TargetDepotAmount;
	private int m_CargoCapacity;
	private int m_DepotCapacity;
	/// <summary>
	/// Time the current animation started, used to scale the difference.
	/// </summary>
	private float m_DepotTime;
	private float m_CargoTime;
	
	//Register with Messenger for scrap update
	public void OnEnable() 
	{
		Messenger<int, int>.AddListener(gameObject, "LocalPlayerScrapAltered", OnPlayerScrapAltered);
		Messenger<int, int>.AddListener(gameObject, "LocalPlayerDepositedScrapAltered", OnPlayerDepositedScrapAltered);
	}
	
	//Deregister with Messenger for scrap update
	public void OnDisable() 
	{
		Messenger<int, int>.RemoveListener(gameObject, "LocalPlayerScrapAltered", OnPlayerScrapAltered);
		Messenger<int, int>.RemoveListener(gameObject, "LocalPlayerDepositedScrapAltered", OnPlayerDepositedScrapAltered);
	}
	
	//Changes Cargo value
	private void OnPlayerScrapAltered(ref int Current, ref int Capacity)
	{
		// A new capacity alone is enough to schedule a redraw, even when the amount hasn't
		// changed.
		bool capacityChanged = (m_CargoCapacity != Capacity);
		m_CargoCapacity = Capacity;
			
		m_TargetCargoAmount = Current;
		m_DiffCargo = m_TargetCargoAmount - m_CurrentCargoAmount;

		//if values are different, let's schedule some updates
		if (Mathf.Abs(m_DiffCargo) > 0 || capacityChanged)
		{
			// An animation that is already running keeps its start time, so the new difference is
			// scaled by the time that has already passed.
			if (!IsInvoking("UpdateCargoDisplay"))
			{
				m_CargoTime = Time.time;
				InvokeRepeating("UpdateCargoDisplay", 0f, m_UIUpdateFrequency);
			}
		}
	}
	
	private void UpdateCargoDisplay() 
	{
		// Going from 100 to 300 with m_TimeToFill at 0.49 shows 200 after 0.245 seconds and
		// reaches 300 at 0.49 seconds.
		int displayValue = (int)(m_CurrentCargoAmount + m_DiffCargo * ((Time.time - m_CargoTime) / m_TimeToFill));

		//we are all done when the values overlap
		if ((m_DiffCargo > 0 && displayValue >= m_TargetCargoAmount) || 
			(m_DiffCargo < 0 && displayValue <= m_TargetCargoAmount))
		{
			m_CurrentCargoAmount = m_TargetCargoAmount;
			displayValue = m_TargetCargoAmount;
			CancelInvoke("UpdateCargoDisplay");
			m_DiffCargo = 0;
		}
		
		if(null != m_CargoUIGaugeNumber)
		{
			m_CargoUIGaugeNumber.SetValue(displayValue);
		}
		
		if (null != m_CargoUIProgressBar)
		{
			m_CargoUIProgressBar.Value = (float)displayValue / (float)m_CargoCapacity;
		}		
	}
	
	//Changes Deposited Scrap value
	private void OnPlayerDepositedScrapAltered(ref int Deposited, ref int LevelThreshold)
	{		
		// A negative threshold keeps the previous capacity and counts as no capacity change.
		bool capacityChanged = (LevelThreshold >= 0 && m_DepotCapacity != LevelThreshold);
		m_DepotCapacity = (LevelThreshold >= 0 ? LevelThreshold : m_DepotCapacity);
			
		m_TargetDepotAmount = Deposited;
		m_DiffDepot = m_TargetDepotAmount - m_CurrentDepotAmount;

		//if values are different, let's schedule some updates
		if (Mathf.Abs(m_DiffDepot) > 0 || capacityChanged)
		{
			if (!IsInvoking("UpdateDepositedScrapDisplay"))
			{
				m_DepotTime = Time.time;
				InvokeRepeating("UpdateDepositedScrapDisplay", 0f, m_UIUpdateFrequency);
			}
		}
	}
	
	private void UpdateDepositedScrapDisplay() 
	{
		int displayValue = (int) (m_CurrentDepotAmount + m_DiffDepot * ((Time.time - m_DepotTime) / m_TimeToFill));

		//we are all done when the values overlap
		if ((m_DiffDepot > 0 && displayValue >= m_TargetDepotAmount) || 
			(m_DiffDepot < 0 && displayValue <= m_TargetDepotAmount))
		{
			m_CurrentDepotAmount = m_TargetDepotAmount;
			displayValue = m_TargetDepotAmount;
			CancelInvoke("UpdateDepositedScrapDisplay");
			m_DiffDepot = 0;
		}
		
		if (null != m_DepositedScrapUIGaugeNumber)
		{
			m_DepositedScrapUIGaugeNumber.SetValue(displayValue);
		}
		
		if (null != m_DepositedScrapUIProgressBar)
		{
			m_DepositedScrapUIProgressBar.Value = (float)displayValue / (float)m_DepotCapacity;
		}
		
		if (null != m_DepositedScrapNeededUIGaugeNumber)
		{
			// Shows how much is still needed: a capacity of 10000 with 2500 shown displays 7500.
			m_DepositedScrapNeededUIGaugeNumber.SetValue(m_DepotCapacity - displayValue);
		}
	}
}
