/*
 * Shows a calendar of daily rewards read from a server option, marking claimed days, today's
 * claimable day and locked days. Start loads the option's "daily" properties and the user's saved
 * progress, trims the day panels to the rewards that are defined, and starts a 30-second poll of
 * claim eligibility. Bring-in resets every day to locked, and bring-in end reveals the real status
 * day by day. Claiming sends a request message and advances local progress at once. The static
 * CanClaimDaily overloads let other code test eligibility without this panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelDailyCalendar : PanelUtility
{
	public int m_RewardsOptionID;
	public PanelDailyCalendarDay[] m_DayPanels;
	public Color m_LockedColor;
	public Color m_UnlockedColor;
	public Color m_TodayColor;
	public GameObject[] m_HideForClaim;
	public GameObject[] m_ShowForClaim;
	public SpriteText m_TimerText;

	private QuavaVoAPIModels.Option m_Option;
	private QuavaVoAPIModels.DailyProperties m_DailyRewardProperties;
	/// <summary>
	/// Minutes subtracted from UTC to get the user's local time.
	/// </summary>
	private int m_TimemzoneOffset;
	private QuavaVoAPIModels.UserDailyData m_UserData;
	/// <summary>
	/// Written only by UpdateStatus; it decides which claim objects show and whether the countdown
	/// runs.
	/// </summary>
	private bool m_CanClaim;

	public override void Start()
	{
		base.Start();

		if (!TryGetOption(m_RewardsOptionID, out m_Option, out this.m_DailyRewardProperties))
		{
			// If the option or the user data fails to load, no rewards or status poll are set up.
			return;
		}

		if (!TryGetUserData(m_Option, out m_UserData, out m_TimemzoneOffset))
		{
			return;
		}

		SetupRewards();
		StartCoroutine(CheckStatus());
	}

	private void Update()
	{
		UpdateTimer();
	}

	private void SetupRewards()
	{
		if (m_DayPanels.Length == 0)
		{
			return;
		}
		
		List<PanelDailyCalendarDay> panels = new List<PanelDailyCalendarDay>(m_DayPanels.Length);
		for (int i = 0; i < m_DayPanels.Length; ++i)
		{
			PanelDailyCalendarDay day = m_DayPanels[i];
			// Reward keys are one-based, so panel 0 shows reward 1.
			int key = i + 1;
			if (this.m_DailyRewardProperties.Rewards.ContainsKey(key))
			{
				day.SetReward(key, m_DailyRewardProperties.Rewards[key], m_LockedColor);
				panels.Add(day);
			}
			else
			{
				// There are less rewards specified in the option than panels, but this can
				// be legitimate
				GameObject.Destroy(day.gameObject);
			}
		}
		
		// The array is rebuilt from the surviving panels only, so later indexes line up with
		// reward days.
		m_DayPanels = panels.ToArray();
	}

	private void ResetUI()
	{
		for (int i = 0; i < m_DayPanels.Length; ++i)
		{
			PanelDailyCalendarDay day = m_DayPanels[i];
			day.SetStatus(m_LockedColor, true, false);
		}
		
		foreach (GameObject go in m_HideForClaim)
		{
			go.SetActive(false);
		}

		foreach (GameObject go in m_ShowForClaim)
		{
			go.SetActive(false);
		}
	}

	private void RefreshUI()
	{
		StartCoroutine(RefreshUIAsync());
	}

	private IEnumerator RefreshUIAsync()
	{
		for (int i = 0; i < m_DayPanels.Length; ++i)
		{
			// The 0.05 second stagger between days only happens when a claim is open; otherwise
			// every day updates in one frame.
			if (m_CanClaim)
			{
				yield return new WaitForSeconds(0.05f);
			}

			PanelDailyCalendarDay day = m_DayPanels[i];
			// Days counts claimed days: indexes below it are unlocked, the next index is today
			// when claimable, and the rest are locked. With Days 2 and a claim open, panels 0 and
			// 1 are unlocked and panel 2 is today.
			if (i < m_UserData.Days)
			{
				day.SetStatus(m_UnlockedColor, false, false);
			}
			else if (i == m_UserData.Days && m_CanClaim)
			{
				day.SetStatus(m_TodayColor, false, true);
			}
			else
			{
				day.SetStatus(m_LockedColor, true, false);
			}
		}

		foreach (GameObject go in m_HideForClaim)
		{
			go.SetActive(!m_CanClaim);
		}

		foreach (GameObject go in m_ShowForClaim)
		{
			go.SetActive(m_CanClaim);
		}
	}

	private void UpdateTimer()
	{
		// The countdown only runs while claiming is closed and the timer text is visible.
		if (m_TimerText == null || !m_TimerText.gameObject.activeInHierarchy || m_UserData == null || m_CanClaim)
		{
			return;
		}
		
		DateTime userNow = DateTime.UtcNow.AddMinutes(-m_TimemzoneOffset);
		// Time left until the user's local midnight; at 21:30 local time the remaining span is 2
		// hours 30 minutes.
		TimeSpan remaining = TimeSpan.FromDays(1) - userNow.TimeOfDay;
		m_TimerText.Text = Utilities.TimeSpanToHourMinSec(remaining);
	}

	private void UpdateStatus()
	{
		m_CanClaim = CanClaimDaily(m_UserData, m_DailyRewardProperties, m_TimemzoneOffset);
	}

	private IEnumerator CheckStatus()
	{
		while (true)
		{
			UpdateStatus();
			yield return new WaitForSeconds(30);
		}
	}

	public static bool TryGetOption(int optionID, out QuavaVoAPIModels.Option option, out QuavaVoAPIModels.DailyProperties properties)
	{
		option = null;
		properties = null;
		// Any exception while building the properties is swallowed and leaves them null, which the
		// check below reports.
		if (QuavaVoAPIUtilities.GetOption(optionID, out option, QuavaVo.Localization.Locale.xx) && option.HasExtra("daily"))
		{
			try
			{
				properties = new QuavaVoAPIModels.DailyProperties(option.GetExtra("daily"));
			}
			catch
			{}
		}
	
		if (option == null || properties == null)
		{
			Debug.LogError("Daily rewards option data could not be loaded.");
			return false;
		}
		
		return true;
	}

	private static bool TryGetUserData(QuavaVoAPIModels.Option option, out QuavaVoAPIModels.UserDailyData userDailyData, out int timezoneOffset)
	{
		QuavaVoAPIModels.UserRecord user = QuavaVoAPIUtilities.GetCurrentUser();
		timezoneOffset = user.TimezoneOffset;
		userDailyData = null;
		
		// Missing or empty saved data yields a fresh UserDailyData instead of a failure; only data
		// that fails to deserialize returns false.
		string userData = (option.UserValues == null) ? null : option.UserValues.Data;
		if (!string.IsNullOrEmpty(userData))
		{
			try
			{
				userDailyData = JsonWrapper.Deserialize<QuavaVoAPIModels.UserDailyData>(userData);
			}
			catch
			{
				Debug.LogError("User's daily game data is malformed");
				return false;
			}
		}

		if (userDailyData == null)
		{
			userDailyData = new QuavaVoAPIModels.UserDailyData();
		}
		
		return true;
	}

	public static bool CanClaimDaily(int optionID)
	{
		QuavaVoAPIModels.Option option = null;
		QuavaVoAPIModels.DailyProperties properties = null;
		if (!TryGetOption(optionID, out option, out properties))
		{
			return false;
		}
		
		QuavaVoAPIModels.UserDailyData userDailyData = null;
		int timezoneOffset = 0;
		if (!TryGetUserData(option, out userDailyData, out timezoneOffset))
		{
			return false;
		}
		
		return CanClaimDaily(userDailyData, properties, timezoneOffset);
	}
	
	public static bool CanClaimDaily(QuavaVoAPIModels.UserDailyData userData, QuavaVoAPIModels.DailyProperties properties, int timezoneOffset)
	{
		if (userData == null || properties == null)
		{
			return false;
		}

		int daysNow = Utilities.GetTimeSinceCentury(System.DateTime.UtcNow.AddMinutes(-timezoneOffset)).Days;
		// A null Last counts as day 0, so a first-time user shows a large gap and is reset to day
		// 0.
		int daysLastRoll = userData.Last == null ? 0 : Utilities.GetTimeSinceCentury(userData.Last.Value.AddMinutes(-timezoneOffset)).Days;
		
		// Reset data if they've missed more than one day, or if they've gone through all the rewards.
		int daysSinceLastClaim = daysNow - daysLastRoll;
		// This changes userData.Days. A gap of more than one day, or a claim yesterday after every
		// reward was used, restarts the streak. For example, with 7 rewards, Days 7 and a claim
		// yesterday, Days becomes 0 and a claim is allowed.
		if (daysSinceLastClaim > 1 || (daysSinceLastClaim == 1 && userData.Days >= properties.Rewards.Count))
		{
			userData.Days = 0;
		}

		// Can claim if this is the consecutive day of play or the first day ever.
		return (daysSinceLastClaim == 1) || (userData.Days == 0);
	}

	public void OnClaim()
	{
		// Local progress advances without waiting for a reply. After it, UpdateStatus sees a gap
		// of 0 with Days above 0 and closes claiming.
		Messenger<int>.BroadcastToAllListeners("EndAPI:RequestNewDailyGame", ref m_RewardsOptionID);
		m_UserData.Days++;
		m_UserData.Last = DateTime.UtcNow;
		UpdateStatus();
		RefreshUI();
	}
	
	public override void OnBringInStart (EZTransition EZTFinished)
	{
		base.OnBringInStart (EZTFinished);
		
		// Status is computed before ResetUI so the reveal in OnBringInEnd uses current
		// eligibility.
		UpdateStatus();
		ResetUI();
	}
	
	public override void OnBringInEnd (EZTransition EZTFinished)
	{
		base.OnBringInEnd (EZTFinished);
		
		RefreshUI();
	}
	
	public override void OnDismissStart (EZTransition EZTFinished)
	{
		base.OnDismissStart (EZTFinished);
	}
}
