/*
 * Shows an end-of-match victory or defeat panel for the local player. Each instance listens for
 * the DisplayVictoryOrDefeat message and reacts only when its isVictory setting matches the
 * outcome for the local team. It then sets the end message, mutes music, plays the audio effect
 * and brings the panel in, optionally after a delay. Bringing the panel in starts a camera
 * animation and a timer that reveals the Continue button. OnDisplayMatchEndScoreboard later posts
 * to the feed if chosen and passes the saved stats strings on to the reward panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelVictoryOrDefeat : MonoBehaviour 
{
    public bool isVictory = true;
    /// <summary>
    /// A value of -1 means the local team is requested by message; any other value is used as the
    /// local team directly.
    /// </summary>
    public int teamOverride = -1;
    public bool m_VictoryPanel = true;
    public BasicEffect audioEffect = null;
    public float panelBringInDelay = 0.0f;
    public SpriteText m_EndMessageText = null;
    public UIStateToggleBtn m_SendToFacebookCheck = null;
    public int m_FacebookFeedOptionID = 0;
    public GameObject m_ContinueButton = null;
    public AnimationClip m_CameraAnim = null;
    public MenuState m_MenuState = MenuState.None;
    
    private UIPanel m_MyUIPanel = null;
    /// <summary>
    /// Indexes 0 and 1 hold the defeat texts and 2 and 3 the free-to-rule texts; the lookup adds 2
    /// to the local team for a victory panel.
    /// </summary>
    private string[] m_EndMessagesByTeam = new string[4];
    private string playerStatsString;
    private string gameDataString;
    
    public void Awake()
    {
        // The Continue button starts hidden; passing true hides it and false shows it, as the
        // timer does later.
        Utilities.HideAllRecursively(m_ContinueButton, true);
    
        m_EndMessagesByTeam[0] = LocalizationManager.Translate("UImainmenuassets_TheTitanHyperionDefeat");
        m_EndMessagesByTeam[1] = LocalizationManager.Translate("UImainmenuassets_TheTitanAstarothDefeat");
        m_EndMessagesByTeam[2] = LocalizationManager.Translate("UImainmenuassets_TheTitanHyperionisfreetorule");
        m_EndMessagesByTeam[3] = LocalizationManager.Translate("UImainmenuassets_TheTitanAsterothisfreetorule");
    }

    public void Start()
    {
        m_MyUIPanel = GetComponent<UIPanel>();
    }
    
    public virtual void OnEnable()
    {
        Messenger<int, string, string>.AddListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
    }

    public virtual void OnDisable()
    {
        Messenger<int, string, string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
    }
    
    private void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string GameDataString)
    {
        // Determine which panel to bring up
        int localTeam = teamOverride;
        
        if (teamOverride == -1)
        {
            Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localTeam);
        }
        
        // Example: with winning team 1 and local team 1, a panel with isVictory true shows and one
        // with false stays hidden. With local team 0 the reverse holds.
        if ((WinningTeam == localTeam && isVictory) ||
        	(WinningTeam != localTeam && isVictory == false))
        {
            // Kept for OnDisplayMatchEndScoreboard, which forwards both strings to the reward
            // panel.
            playerStatsString = PlayerStatsString;
            gameDataString = GameDataString;
            
            int endMessageIndex = 0;
            
            if (m_VictoryPanel)
            {
                endMessageIndex = 2;
            }
            
            if (m_EndMessageText != null && m_EndMessagesByTeam.Length > localTeam)
            {
                // Example: a victory panel with local team 1 reads index 3, while a defeat panel
                // with local team 0 reads index 0.
                Utilities.UpdateTextOnParentAndChildren(m_EndMessageText, m_EndMessagesByTeam[localTeam + endMessageIndex], false);
            }
            
            bool muted = true;
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetMusicMuted, ref muted);
            
            BasicEffect.PlayEffect(gameObject, audioEffect);

            // Clear Continue button, and if a delay, set timer else pop-in now
            Utilities.HideAllRecursively(m_ContinueButton, true);
            SetShareState();
            
            if (panelBringInDelay > 0.0f)
            {
                // Invoked by name, so the panel appears panelBringInDelay seconds later; a zero or
                // negative delay brings it in at once.
                Invoke("BringInPanel", panelBringInDelay);
            }
            else
            {
                BringInPanel();
            }
        }
    }
    
    private void BringInPanel()
    {
        if (m_MyUIPanel != null)
        {
            m_MyUIPanel.BringIn();
        }
        
        // Begin Continue button timer
        if (m_ContinueButton != null)
        {  
            // Stopping first keeps only one timer running if the panel is brought in again.
            StopCoroutine("CheckToShowContinue");
            StartCoroutine("CheckToShowContinue");
        }
        
        if (m_CameraAnim != null)
        {
        	CameraAnimParams CameraParams = new CameraAnimParams();
        	CameraParams.animClip = m_CameraAnim;
        	CameraParams.relative = true;
        	CameraParams.infinite = true;
        	CameraParams.postAnimDampening = 5.0f;
			Messenger<CameraAnimParams>.BroadcastToAllListeners("PlayCameraAnim", ref CameraParams);
        }
    }
    private IEnumerator CheckToShowContinue()
    {
        float TimeStarted = Time.time;
        // The button appears once the uLink connection is no longer Connected, or after 20
        // seconds, whichever comes first.
        while (uLink.Network.status == uLink.NetworkStatus.Connected)
        {
        	// We've been waiting for server to save Metrics for 20 seconds and it still has not received our GG
        	// Something is wrong and we need to allow the player to continue anyway (G.G. !?)
        	if (Time.time - TimeStarted > 20.0f)
        	{
        		Debug.LogWarning("Continue Button Timed Out Waiting For Server To Save Metrics");
        		break;
        	}
        	
            yield return null;
        }
        Utilities.HideAllRecursively(m_ContinueButton, false);
    }
    
    public void OnDisplayMatchEndScoreboard()
    {
        // Skip if anon or share button UNset
        if (isVictory && m_SendToFacebookCheck != null && m_SendToFacebookCheck.StateNum == 0)
        {
            // Post
            if (m_FacebookFeedOptionID != 0)
            {
                JavaScriptCommunicator.PostToFeed(m_FacebookFeedOptionID);
            }
        }
        
        if (m_MyUIPanel != null)
        {
            m_MyUIPanel.Dismiss();
            
            // If anonymous, prompt to auth
            if (QuavaVoAPIUtilities.IsUserAnonymous() == true)
            {
                // Anonymous users get the social sign-in prompt instead of the reward panel.
                JavaScriptCommunicator.PromptSocialAuth();
            }
            else
            {    
                // Bring in the MatchStatRow panel to display Stats to user
                Messenger<string, string>.BroadcastToAllListeners(MsgKeys.DisplayRewardSelectPanel, ref playerStatsString, ref gameDataString);  
            }
        }
    }
    
    private void SetShareState()
    {
        // The share toggle is shown only when posting to the feed is allowed for
        // m_FacebookFeedOptionID; otherwise it is hidden.
        if (m_SendToFacebookCheck != null)
        {
            // No opportunity to post to feed in this case
            if (!QuavaVoAPIUtilities.GetCanPostStream(-1, m_FacebookFeedOptionID))
            {
                Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, true);
            }
            else
            {
                Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, false);
            }
        }
    }
}
