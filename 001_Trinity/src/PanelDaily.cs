/*
 * Runs a daily dice game panel. When the panel is brought in, it waits for the user record and
 * uses the last play date to decide whether the player may roll today. It then fills the per-day
 * status labels and shows either the roll panel or the wait panel. PlayDice sends a request
 * message and shows a loading indicator. A success reply carries one digit per die: the digits set
 * the crystal reward, throw the dice and schedule the rewards summary, while a failure reply shows
 * an OK dialog. While the panel is shown, a coroutine checks every five seconds for a new local
 * day and refreshes the state.
 */
using UnityEngine;
using System.Collections;
using QuavaVo.Localization;

public class PanelDaily : PanelUtility
{
	public UIPanel m_TimeUntilReady = null;
	public UIPanel m_RollTheDice = null;
	public UIPanel m_RewardsSummary = null;
	public DailyGameDie[] m_Dice = null;
	public SpriteText[] m_DayLabels;
	public SpriteText[] m_DailyStatus;
	public string[] m_DailyStatusLocalKeys = null;
	public GameObject m_LoadingIndicator;
	public SpriteText m_CrystalRewardText;
	public SpriteText m_DragonBucksRewardText;
	
	/// <summary>
	/// Set from CheckRollStatus: 0 brings in the roll panel, 1 the wait panel, and any other value
	/// dismisses the current panel.
	/// </summary>
	private int m_DailyMode = 0;
	/// <summary>
	/// Number of leading status labels left blank, capped at 6 by CheckRollStatus.
	/// </summary>
	private int m_CurrentDayIndex = 0;
	private int[] m_DiceValues;
	/// <summary>
	/// GetGamePlayData resets both values to zero before ShowResults reads them on the success
	/// path.
	/// </summary>
	private int m_CrystalReward = 123;
	private int m_DragonBucksReward = 321;
	private string[] m_DailyStatusValues;
	
	private UIPanel m_CurrentPanel = null;

    public override void Awake()
    {
        base.Awake();
		// Awake also runs CheckRollStatus, which returns -1 if no listener supplies a user record
		// yet.
		SetDailyStatusText();
		Utilities.HideAllRecursively(m_LoadingIndicator, true);		
    }

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<string>.AddListener(gameObject, MsgKeys.EndApi_DailyGameSuccess, OnDailyGameSuccess);
		Messenger.AddListener(gameObject, MsgKeys.EndApi_DailyGameFailure, OnDailyGameFailure);
		// A locale change reruns SetDailyStatusText, so the translated labels and the day offset
		// are rebuilt together.
		Messenger<QuavaVo.Localization.Locale>.AddListener(gameObject, MsgKeys.LocaleChanged, OnLocaleChanged);
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<string>.RemoveListener(gameObject, MsgKeys.EndApi_DailyGameSuccess, OnDailyGameSuccess);
		Messenger.RemoveListener(gameObject, MsgKeys.EndApi_DailyGameFailure, OnDailyGameFailure);
		Messenger<QuavaVo.Localization.Locale>.RemoveListener(gameObject, MsgKeys.LocaleChanged, OnLocaleChanged);
	}

    public override void Start()
    {
		base.Start();
    }

	private void OnLocaleChanged(ref QuavaVo.Localization.Locale NewLocaleCode)
	{
		SetDailyStatusText();
	}

    /// <summary>
    /// Returns 1 when the last play falls on today or a later local day, 0 when a roll is allowed,
    /// and -1 when no user record comes back. It also sets m_CurrentDayIndex as a side effect.
    /// </summary>
    private int CheckRollStatus()
    {
        m_CurrentDayIndex = 0;

		QuavaVoAPIModels.UserRecord user = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners ("EndAPI:GetUserInfo", ref user);
		if (user == null)
		{
			// Shouldn't ever see this, but just in case.
			return -1;
		}

		if (user.LastDailyPlay.HasValue)
		{
			// Both times are shifted by the user's timezone offset in minutes before whole days
			// are taken, so the day boundary is the user's local midnight.
			int daysNow = Utilities.GetTimeSinceCentury(System.DateTime.UtcNow.AddMinutes(-user.TimezoneOffset)).Days;
			int daysLastRoll = Utilities.GetTimeSinceCentury(user.LastDailyPlay.Value.AddMinutes(-user.TimezoneOffset)).Days;

			if (daysNow <= daysLastRoll)
			{
				// Same day or greater
				if (0 < user.DailyConsecutive)
				{
					// For example, a streak of 3 that already played today gives index 2; streaks
					// above 7 are capped at index 6.
					m_CurrentDayIndex = Mathf.Min(user.DailyConsecutive - 1, 6);
				}

				return 1;
			}
			else
			{
				// A play yesterday continues the streak, so the index is the streak length itself,
				// capped at 6. A gap of two or more days leaves it at 0.
				if (daysNow == (daysLastRoll + 1))
				{
					// We get some rewards
					m_CurrentDayIndex = Mathf.Min((int)user.DailyConsecutive, 6);
				}
			}			
		}
		
		return 0;
    }
	
	private void SetDailyStatusText()
	{
		// Every value is reset to empty first, so the labels blank out when localization is not
		// ready or a key has no translation.
		m_DailyStatusValues = new string[m_DailyStatus.Length];
		for (int i = 0; i < m_DailyStatus.Length; i++)
		{
			m_DailyStatusValues[i] = string.Empty;
		}
		
		if (!LocalizationManager.IsReady)
		{
			return;
		}

		for (int i = 0; i < m_DailyStatus.Length; i++)
		{
			// When there are fewer keys than labels, the extra labels stay empty instead of the
			// loop indexing past the key array.
			if (m_DailyStatusLocalKeys.Length <= i)
			{
				break;
			}
		
			string translation = LocalizationManager.Translate(m_DailyStatusLocalKeys[i]);
			if (translation != null)
			{
				m_DailyStatusValues[i] = translation;
			}		
		}
		
		// Roll status is only recomputed after translations are available.
		m_DailyMode = CheckRollStatus();
		UpdateDailyStatus();
	}
	
	private void UpdateDailyStatus()
	{
		if (m_DailyStatusValues == null)
		{
			// still init'ing
			return;
		}
		
		for (int i = 0; i < m_DailyStatus.Length; i++)
		{
			// Labels before the day index are blank and the rest are shifted back by it. With
			// index 2, label 2 shows value 0 and label 3 shows value 1.
			m_DailyStatus[i].Text = i < m_CurrentDayIndex ? string.Empty : m_DailyStatusValues[i - m_CurrentDayIndex];
		}
	}
	
	private void DisplayProperPanel()
	{
		switch (m_DailyMode)
		{
			case 0:
			BringInPanel(m_RollTheDice);
			break;
			
			case 1:
			BringInPanel(m_TimeUntilReady);
			break;	
			
			default:
			DismissPanels();
			break;
		}
	}
	
    private void BringInPanel(UIPanel panel)
    {
        // Asking for the panel that is already current does nothing, so its transition is not
        // dismissed and replayed.
        if ((null != panel) && (m_CurrentPanel != panel))
        {
            DismissPanels();
			m_CurrentPanel = panel;
			m_CurrentPanel.BringIn();
		}
    }

    private void DismissPanels()
    {
        if (null != m_CurrentPanel)
        {
            m_CurrentPanel.Dismiss();
			m_CurrentPanel = null;
        }
    }
	
	private void PlayDice()
	{
		DismissPanels();
		// The loading indicator stays visible until OnDailyGameSuccess or OnDailyGameFailure hides
		// it.
		Messenger.BroadcastToAllListeners("EndAPI:RequestDailyGame");
		Utilities.HideAllRecursively(m_LoadingIndicator, false);		
	}
	
	private void ShowResults()
	{
		if (null != m_CrystalRewardText)
		{
			m_CrystalRewardText.Text = m_CrystalReward.ToString();
		}
		
		if (null != m_DragonBucksRewardText)
		{
			m_DragonBucksRewardText.Text = m_DragonBucksReward.ToString();
		}

		BringInPanel(m_RewardsSummary);
	}
	
	private void GetGamePlayData(string results)
	{
		m_CrystalReward = 0; 
		m_DragonBucksReward = 0;
		
		m_DiceValues = new int[results.Length];
		for (int i = 0; i < results.Length; i++)
		{
			// Each character must be a digit; int.Parse throws on anything else.
			m_DiceValues[i] = int.Parse(results[i].ToString());
			
			// Digits 0 to 4 earn the digit plus one crystals, and any higher digit earns 25. For
			// "047" the total is 1 + 5 + 25 = 31.
			if (m_DiceValues[i] < 5)
			{
				m_CrystalReward += m_DiceValues[i] + 1;
			}
			else
			{
				m_CrystalReward += 25;
			}
		}
	}
	
	protected void DialogOK(string customMessage)
	{
		MonoBehaviour id = this;
		string title = string.Empty;
		string body = string.Empty;
		string templateName = "MessageBox_YesNo";
		string buttonLayout = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
		Messenger<string,MonoBehaviour,string,string,string,string>.BroadcastToAllListeners
				("MessageBoxCustom",  ref templateName, ref id, ref title, ref body, ref customMessage, ref buttonLayout);	
	}
	
	private void OnDailyGameSuccess(ref string results)
	{
		Utilities.HideAllRecursively(m_LoadingIndicator, true);
		
		// show results
	    GetGamePlayData(results);
		
		int i = 0;
		for (; i < m_DiceValues.Length && i < m_Dice.Length; ++i)
		{
			m_Dice[i].gameObject.SetActive(true);
			// Result digits are zero-based, so a digit 0 is thrown as face 1.
			int dieValue = m_DiceValues[i] + 1;
			m_Dice[i].ThrowDie(dieValue);
		}
		
		// Dice beyond the number of result digits are hidden.
		for (; i < m_Dice.Length; ++i)
		{
			m_Dice[i].gameObject.SetActive(false);
		}
		
		// The delay grows from 3 to 6 seconds with the share of dice used; 2 results on 4 dice
		// gives 4.5 seconds. Max with 1 keeps the divisor nonzero when no dice are assigned.
		float timer = Mathf.Lerp(3.0f, 6.0f, (float)m_DiceValues.Length / (float)Mathf.Max(m_Dice.Length, 1));
		// Cancelling first leaves only one pending summary if a success reply arrives twice.
		CancelInvoke("ShowResults");
		Invoke("ShowResults", timer);
	}

	private void OnDailyGameFailure()
	{
		Utilities.HideAllRecursively(m_LoadingIndicator, true);
		DialogOK(LocalizationManager.Translate("Error_Sorryyouveplayedtoorecently"));
	}

	/// <summary>
	/// First polls each frame until the user is loaded and a record comes back, then checks every
	/// five seconds whether the local day has changed.
	/// </summary>
	private IEnumerator CheckCurrentDate()
	{
		//wait for login or not
		QuavaVoAPIModels.UserRecord userInfo = null;
		while (true)
		{
			bool userLoaded = false;
			Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref userLoaded);
			if (userLoaded)
			{
				Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userInfo);
				if (userInfo != null)
				{
					break;
				}
			}
			yield return null;
		}
		
		//store the day
		int StartDay = GetCurrentDay(userInfo.TimezoneOffset);
		while (true)
		{
			yield return new WaitForSeconds(5);
			int CurrentDay = GetCurrentDay(userInfo.TimezoneOffset);
			if (CurrentDay != StartDay)
			{
				// reset and update
				StartDay = CurrentDay;
				m_DailyMode = CheckRollStatus();
				UpdateDailyStatus();
				DisplayProperPanel();
			}
		}
	}
	
	private int GetCurrentDay(int timezoneOffset)
	{
		// This is the day of the month, so any change, including a month rollover, counts as a new
		// day.
		return System.DateTime.UtcNow.AddMinutes(-timezoneOffset).Day;
	}
	
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		for (int i = 0; i < m_Dice.Length; ++i)
		{
			m_Dice[i].gameObject.SetActive(false);
		}
		
		for (int i = 0; i < m_DailyStatus.Length; ++i)
		{
			m_DailyStatus[i].Text = string.Empty;
		}
		
		// The real work is deferred to DoBringIn through Invoke; cancelling first avoids stacking
		// duplicate calls.
		CancelInvoke("DoBringIn");
		Invoke("DoBringIn", 0);
	}
	
	private void DoBringIn()
	{
		bool userLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref userLoaded);
		if (!userLoaded)
		{
			// Retries with zero delay until the user is loaded; OnDismissStart cancels this loop.
			Invoke("DoBringIn", 0);
			return;
		}
		
		m_DailyMode = CheckRollStatus();
		UpdateDailyStatus();
		DisplayProperPanel();
		
		// Stopping by name before starting keeps a single day-watch coroutine per bring-in.
		StopCoroutine("CheckCurrentDate");
		StartCoroutine("CheckCurrentDate");
	}
	
	public override void OnDismissStart(EZTransition EZTFinished)
	{
		base.OnDismissStart(EZTFinished);
		CancelInvoke("DoBringIn");
		StopCoroutine("CheckCurrentDate");
	}
}
