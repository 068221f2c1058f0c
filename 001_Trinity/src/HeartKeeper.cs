using UnityEngine;
using QuavaVoAPIModels;

/// <summary>
/// This script will keep track of the player's remaining lives and update the UI accordingly.
/// </summary>
public class HeartKeeper : MonoBehaviour 
{													
	/// <summary>
	/// Deaths are counted against this value. ResetLives also reads it, so a change after Awake
	/// applies only at the next reset.
	/// </summary>
	public int m_NumberOfLives = 3;
	public GameObject[] m_Hearts;
	
	public BasicEffect m_HeartRemoveEffect;

	public UIPanel m_DiedPanel;
	public UIPanel m_OutOfLivesPanel;
	public UIPanel m_TimeFailedPanel;
	
	public SpriteText m_DefeatMessage;
	public SpriteText m_ReviveMessage;

	float m_PreviousTimeScale = 0.0f;
	int m_CurrentNumLives;
	string m_TutorialEventResponse = null;
	string m_DefaultDefeatText;
	string m_DefaultReviveText;
	bool m_WaitingOnStageContinue = false;
	UIPanel m_ActivePanel;
	bool m_Paused = false;
	
	/// <summary>
	/// Let's set the current amount of lives we'll have to the one defined.
	/// </summary>
	protected void Awake()
	{
		m_CurrentNumLives = m_NumberOfLives;

		// The default texts are captured here, before any tutorial override. OnPlayerDied and
		// empty overrides restore them.
		if(null != m_DefeatMessage)
			m_DefaultDefeatText = m_DefeatMessage.Text;
		
		if(null != m_ReviveMessage)
			m_DefaultReviveText = m_ReviveMessage.Text;
	}
	
	/// <summary>
	/// Listens for allocated events.
	/// </summary>
	public void OnEnable()
	{
		// Each listener added here must be removed in OnDisable with the same name and handler.
		Messenger<string, string, string>.AddListener(this.gameObject, "TutorialFailEvent", OnTutorialFailEvent);
		Messenger.AddListener(this.gameObject, "LocalPlayerDied", OnPlayerDied);
		Messenger<StageContinueResponse>.AddListener(gameObject, "StageContinueResponse", OnStageContinueResponse);
		Messenger.AddListener(gameObject, "ChallengeTimeFailed", OnChallengeTimeFailed);
		Messenger<bool>.AddListener(gameObject, "PauseAdventureGame", OnSetPause);
		Messenger.AddListener(gameObject, "ShowLoading", OnShowLoading);
	}

	/// <summary>
	/// Stops listening to events.
	/// </summary>
	public void OnDisable()
	{
		Messenger<string, string, string>.RemoveListener(this.gameObject, "TutorialFailEvent", OnTutorialFailEvent);
		Messenger.RemoveListener(this.gameObject, "LocalPlayerDied", OnPlayerDied);
		Messenger<StageContinueResponse>.RemoveListener(gameObject, "StageContinueResponse", OnStageContinueResponse);
		Messenger.RemoveListener(gameObject, "ChallengeTimeFailed", OnChallengeTimeFailed);
		Messenger<bool>.RemoveListener(gameObject, "PauseAdventureGame", OnSetPause);
		Messenger.RemoveListener(gameObject, "ShowLoading", OnShowLoading);
	}
	/// <summary>
	/// An empty defeat or revive text falls back to the default captured in Awake. The response is
	/// stored and only broadcast once play resumes or a continue succeeds.
	/// </summary>
	private void OnTutorialFailEvent(ref string response, ref string defeatText, ref string reviveText)
	{
		if(null != m_DefeatMessage)
		{
			if(string.IsNullOrEmpty(defeatText))
				m_DefeatMessage.Text = m_DefaultDefeatText;
			else
				m_DefeatMessage.Text = defeatText;
		}
		
		if(null != m_ReviveMessage)
		{
			if(string.IsNullOrEmpty(reviveText))
				m_ReviveMessage.Text = m_DefaultReviveText;
			else
				m_ReviveMessage.Text = reviveText;
		}
		
		m_TutorialEventResponse = response;
		
		ProcessPlayerDeath();
	}
	
	private void OnPlayerDied()
	{
		if(null != m_DefeatMessage)
			m_DefeatMessage.Text = m_DefaultDefeatText;
		
		if(null != m_ReviveMessage)
			m_ReviveMessage.Text = m_DefaultReviveText;
		
		// This is cleared so a response left by an earlier tutorial failure is not broadcast on a
		// later resume.
		m_TutorialEventResponse = null;
		
		ProcessPlayerDeath();
	}
	
	private void OnStageContinueResponse(ref StageContinueResponse response)
	{
		// Responses that PlayerRestart did not request are ignored, as are responses arriving
		// after a reload or exit cleared the flag. On failure the panel stays up and the flag is
		// cleared, so another continue can be requested.
		if(!m_WaitingOnStageContinue)
			return;
		
		m_WaitingOnStageContinue = false;

		if(response.success)
		{
			DismissDeathPanel();
			ResetLives();
			SendTutorialEventResponse();
		}
	}
	
	private void OnChallengeTimeFailed()
	{
		BringInDeathPanel(m_TimeFailedPanel);
	}
	
	/// <summary>
	/// Decrements the lives counter and brings in the out of lives panel if we're out.
	/// </summary>
	private void ProcessPlayerDeath()
	{
		// Disable the current heart
		if( m_CurrentNumLives > 0 
		    && m_Hearts.Length > m_CurrentNumLives-1
			&& null != m_Hearts[m_CurrentNumLives-1] )
		{
			m_Hearts[m_CurrentNumLives-1].renderer.enabled = false;
			
			if( null != m_HeartRemoveEffect )
				BasicEffect.PlayEffect( m_Hearts[m_CurrentNumLives-1], m_HeartRemoveEffect );
		}
		
		m_CurrentNumLives--;
		
		// The heart at index lives-1 was hidden before the decrement. With 3 lives, deaths one to
		// three show m_DiedPanel, and the fourth takes the count to -1 and shows
		// m_OutOfLivesPanel.
		if(0 > m_CurrentNumLives)
			BringInDeathPanel(m_OutOfLivesPanel);
		else
			BringInDeathPanel(m_DiedPanel);
	}
	
	/// <summary>
	/// Resets the number of lives available to the player.
	/// </summary>
	private void ResetLives()
	{
		m_CurrentNumLives = m_NumberOfLives;
		
		UpdateHearts();
	}
	
	/// <summary>
	/// Updates the hearts to reflect the number of lives left
	/// </summary>
	private void UpdateHearts()
	{
		// Update lives display according to current remaining lives
		for(int i = 0; i < m_Hearts.Length; ++i)
		{
			// Heart i is shown only while i is below the life count, so hearts past
			// m_NumberOfLives stay hidden.
			if( null != m_Hearts[i] )
				m_Hearts[i].renderer.enabled = i < m_CurrentNumLives;
		}
	}
	
	private void BringInDeathPanel( UIPanel whichDeathPanel )
	{
		// A repeat of the panel already shown is ignored, so it is not brought in or paused twice.
		if(m_ActivePanel == whichDeathPanel)
			return;
			
		// Dismissing first unpauses and restores the time scale, so the pause below saves the
		// running scale rather than zero. A null panel only clears the current one and leaves play
		// unpaused.
		DismissDeathPanel();
		
		if(null != whichDeathPanel)
		{
			m_ActivePanel = whichDeathPanel;
			m_ActivePanel.BringIn();
			SetPause(true);
		}
	}
	
	private void DismissDeathPanel()
	{
		if(null != m_ActivePanel)
		{
			m_ActivePanel.Dismiss();
			m_ActivePanel = null;
			SetPause(false);
		}
	}
	
	private void OnSetPause(ref bool pause)
	{
		SetPause(pause);
	}
	
	private void SetPause(bool Pause)
	{
		// Repeating the same state does nothing, so a second pause cannot overwrite the saved
		// scale with zero.
		if(m_Paused == Pause)
			return;
			
		m_Paused = Pause;
		
		Messenger<bool>.BroadcastToAllListeners("SetPlayerControlsLocked", ref Pause );
		Messenger<bool>.BroadcastToAllListeners("PauseAI", ref Pause );
		
		if(Pause)
		{
			m_PreviousTimeScale = Time.timeScale;
			
			// During a level load, controls and AI are still locked but time keeps running.
			if(false == LoadLevelUtility.isLoadingLevel)
				Time.timeScale = 0.0f;
		}
		else
		{
			// A saved scale of zero, as before the first pause, leaves the current time scale
			// unchanged.
			if(m_PreviousTimeScale > 0.0f)
				Time.timeScale = m_PreviousTimeScale;
		}
	}
	
	private void SendTutorialEventResponse()
	{
		if(!string.IsNullOrEmpty(m_TutorialEventResponse))
		{
			Messenger.BroadcastToAllListeners(m_TutorialEventResponse);
		}
	}
	
	private void OnShowLoading()
	{
		// Forward
		Vector3 p = transform.position;
		p.z += 10.0f;
		transform.position = p;
	}
	
	//====
	// callback functions
	//====
	
	private void ResumePlay()
	{
		// Lives are not restored here; only a successful paid continue resets them.
		DismissDeathPanel();
		
		SendTutorialEventResponse();
	}
	
	private void PlayerRestart()
	{
		// only attempt a restart if we're not already waiting on a response
		if(m_WaitingOnStageContinue)
			return;
		
		UserRecord record = null;
		Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref record);
		
		Option continueOption = null;
		QuavaVoAPIUtilities.GetOption(4513, out continueOption);
				
		// A continue is requested only when the balance covers the cost. The flag then blocks
		// further requests until a response arrives.
		if(null != record && null != continueOption && record.PcBalance >= continueOption.PcCost)
		{
			m_WaitingOnStageContinue = true;
			
			Messenger<int, int, int, int>.BroadcastToAllListeners("EndAPI:RequestStageContinue", ref GlobalSettings.sAdventureAct, ref GlobalSettings.sAdventureStage, ref GlobalSettings.sAdventureDifficulty, ref GlobalSettings.sAdventureChallenge);
		}
		else
		{
			// This asks for an option covering the shortfall, never less than 1. A cost of 50 with
			// a balance of 30 asks for 20.
			Option option = Utilities.GetDragonbucksOptionsForRequiredNumber(Mathf.Max(continueOption.PcCost - record.PcBalance, 1));
			
			if(null != option)
			{
				PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.AUTO;
	            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref option.OptionID, ref currency);
			}
			else
				Debug.LogError("Missing DB Option For Adventure Continue Purchase (" + continueOption.PcCost + ", " + record.PcBalance + ")");
		}
	}
	
	private void ReloadCurrentScene()
	{
		// Careful here, we may proceed to reload the scene before the call below has returned,
		// in which case we don't want to potentially hide the new scene's panel.
		m_WaitingOnStageContinue = false;
		
		DismissDeathPanel();
		SceneLoader.GetInstance().LoadScene(Application.loadedLevelName, false, true, true, false);
	}
	
	private void LoadMainMenu()
	{
		// Careful here, we may proceed to reload the scene before the call below has returned,
		// in which case we don't want to potentially hide the new scene's panel.
		m_WaitingOnStageContinue = false;
		
		DismissDeathPanel();
		
		UserPressedExit.LoadScene("UI - Main Menu");
	}
}
