using QuavaVo.Localization;
using QuavaVoAPIModels;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Act panel: the title, the stage list, and a countdown to the soonest pending timed unlock.
/// </summary>
public class PanelAct : PanelUtility
{
    public SpriteText       m_ActTitle;
    public ActStageList     m_ActStageList;

    public GameObject       m_UnlockTimer;
    public SpriteText       m_UnlockTimerText;
    public GameObject       m_ComingSoonObjs;
    public GameObject       m_MainEntryObjs;
    public GameObject       m_ReplayTextTip;
    public int              m_StageOptionCompletedForPopup = 4462;
    public UIPanel          m_AdventuringPopup;

    /// <summary>
    /// Option ID unlocked by the appointment being counted down. 0 means nothing is timed, and
    /// OnUserOptionsUpdated then ignores every update.
    /// </summary>
    protected int           m_UnlockTimerOptionID       = 0;


    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<int>.AddListener(gameObject, "BringInActPanel", OnBringInActPanel);

        Messenger<UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);        

        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<int>.RemoveListener(gameObject, "BringInActPanel", OnBringInActPanel);

        Messenger<UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);

        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }

    void OnBringInActPanel(ref int actIndex)
    {
        Option actOption = QuavaVoAPIUtilities.GetActOption(actIndex);

        if ( actOption == null )
        {
            Debug.LogWarning("Trying to open panel for nonexistent Act (" + actIndex + ")");
            return;
        }

        if (null != m_ComingSoonObjs)
        {
            // A hidden act shows only the coming-soon objects. Its stage list is also not loaded
            // below.
            m_ComingSoonObjs.SetActive(!actOption.Visible);
        }

        if (null != m_MainEntryObjs)
        {
            m_MainEntryObjs.SetActive(actOption.Visible);
        }

        if (null != m_ActTitle)
        {
            // Act 0 gets no numbered prefix. Other acts read "Name - LongName".
            if (actIndex > 0)
            {
                m_ActTitle.Text = actOption.Name + " - " + actOption.LongName;
            }
            else
            {
                m_ActTitle.Text = actOption.LongName;
            }
        }

        if ( null != m_ActStageList && actOption.Visible)
        {
            m_ActStageList.LoadAct(actIndex);
        }

        if (null != m_ReplayTextTip)
        {
            // Whether the replay tip is hidden depends only on whether this is act 0.
            Utilities.HideAllRecursively(m_ReplayTextTip, actIndex == 0); 
        }
        // Refreshed on every open, so the countdown reflects current appointments and not those
        // seen for a previous act.
        RefreshUnlockTimer();

        if (m_MyUIPanel != null)
        {
            m_MyUIPanel.BringIn();
        }

        MainMenuManager.Menu sendMenuID = MainMenuManager.Menu.Act;
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref sendMenuID);

        CheckExplanationPopup();
    }

    /// <summary>
    /// Shows the adventuring explanation once, after act 1 stage 1 is auto-set or unlocked. The
    /// stored flag stops it from showing on later opens.
    /// </summary>
    void CheckExplanationPopup()
    {
        bool completedStage = false;

        Option act1Stage1 = QuavaVoAPIUtilities.GetStageOption(1, 1);
        UserOption userValues = act1Stage1 != null ? act1Stage1.GetSiblingValues(act1Stage1.OptionID) : null;

        if (act1Stage1 != null)
        {
            
            // An AutoSet stage counts as done even when the player has no user values for it.
            if (act1Stage1.AutoSet || (userValues != null && userValues.Unlocked))
            {
                completedStage = true;
            }
        }

        bool popupAlreadyShown = GlobalSettings.GetAdventuringPopupShown();
        
        if (completedStage && !popupAlreadyShown && null != m_AdventuringPopup)
        {
            m_AdventuringPopup.BringIn();
            GlobalSettings.SetAdventuringPopupShown(true);
        }
    }

    void OnUserOptionsUpdated(ref UserOptionUpdateList list)
    {
        // Nothing is being timed, so no option update can change the countdown.
        if (m_UnlockTimerOptionID <= 0)
        {
            return;
        }

        // See if one of the user options is the one we're timing
        for (int index = 0; index < list.Updates.Count; index++)
        {
            if (list.Updates[index].UserOption.OptionID == m_UnlockTimerOptionID)
            {
                // Refresh timer on the next frame
                Invoke("RefreshUnlockTimer", 0.0f);
                break;
            }
        }        
    }

    void OnJoinedLobbyRoom(ref bool joined)
    {
        if (m_MyUIPanel != null)
        {
            m_MyUIPanel.Dismiss();
        }
    }

    /// <summary>
    /// Starts a coroutine based on the next appointment
    /// </summary>
    void RefreshUnlockTimer()
    {
        // Clear the timeout
        m_UnlockTimerOptionID = 0;

        bool anyWaitingAppointments = false;

        // Request the appointment list from the api
        int APIMethod = 9; // PlayerGetAppointments
        List<UserAppointment> appList = null;
        Messenger<List<UserAppointment>, int>.BroadcastToAllListeners("EndAPI:GetUserAppointments", ref appList, ref APIMethod);

        // Look for the appointment that ends the closest to now, and start a coroutine with it.        
        if (null != appList)
        {
            // Now
            System.DateTime now = System.DateTime.UtcNow;

            // The difference between the appointment's finish time and Now, which we're minmizing
            System.TimeSpan soonestDifference = new System.TimeSpan(0);

            for (int index = 0; index < appList.Count; index++)
            {
                UserAppointment userApp = appList[index];

                // Ignore appointments that unlock Options that we already have
                if (QuavaVoAPIUtilities.GetHasOption(userApp.ExtraOptionID))
                {
                    continue;
                }

                // Time until this appointment is finished
                if (userApp.FinishTime > now)
                {
                    System.TimeSpan finishDifference = userApp.FinishTime - now;

                    // A zero soonestDifference means "none found yet". Only finish times strictly
                    // after now are compared, so every candidate span is positive. Example: spans
                    // of 2h, 30m and 5h keep 30m and time that appointment's ExtraOptionID.
                    if (soonestDifference.Ticks == 0 || finishDifference < soonestDifference)
                    {
                        // Found a closer one--store for later use
                        m_UnlockTimerOptionID = userApp.ExtraOptionID;
                        soonestDifference = finishDifference;
                        anyWaitingAppointments = true;
                    }
                }
            }

            // The coroutine is started by name so StopCoroutine(string) can stop the earlier one.
            // Otherwise repeated refreshes would leave several countdowns writing the same text.
            if (anyWaitingAppointments)
            {               
                // Kick off the timer update coroutine
                StopCoroutine("UnlockTimerUpdate");
                StartCoroutine("UnlockTimerUpdate", soonestDifference);
            }
            
           
        }

         // Update even if we're not setting it, so it doesn't appear using old timing data.
        if (null != m_UnlockTimer)
        {
            m_UnlockTimer.SetActive(anyWaitingAppointments);
        }
    }

    /// <summary>
    /// This updates m_UnlockTimerText until it hits zero
    /// </summary>
    /// <param name="timeUntilFinish">The TimeSpan at the time the coroutine is invoked, counting down to zero.</param>
    IEnumerator UnlockTimerUpdate(System.TimeSpan timeUntilFinish)
    {
        if (null == m_UnlockTimerText)
        {
            yield break;
        }
         
        // Elapsed time comes from Time.time, which follows Time.timeScale, not from
        // DateTime.UtcNow.
        float prevTime = Time.time;
        
        while (true)
        {
            // Calculate how long passed since the last call of this routine
            float curTime = Time.time;
            float deltaTime = curTime - prevTime;
            prevTime = curTime;
            // Truncated to whole milliseconds. On the first pass the delta is 0, so the starting
            // value is shown unchanged. After that each step subtracts about 1000 ms.
            System.TimeSpan elapsedSpan = new System.TimeSpan(0, 0, 0, 0, (int)(deltaTime * 1000f));
            
            // See if we passed zero
            if (timeUntilFinish <= elapsedSpan)
            {
                // We did, so clear the TimeSpan
                timeUntilFinish = new System.TimeSpan(0);
                // Shows a zero time before the timer is hidden.
                m_UnlockTimerText.Text = Utilities.TimeSpanToHourMinSec(timeUntilFinish);

                if (null != m_UnlockTimer)
                {
                    // Hide the timer since there's nothing upcoming
                    m_UnlockTimer.SetActive(false);
                }
                break;
            }
            
            // We didn't pass zero, so just subtract the time
            timeUntilFinish = timeUntilFinish.Subtract(elapsedSpan);
            
            m_UnlockTimerText.Text = Utilities.TimeSpanToHourMinSec(timeUntilFinish);
            // The text changes once per second.
            yield return new WaitForSeconds(1);
        }
        
        // Clear the timeout
        m_UnlockTimerOptionID = 0;
    }

    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        
        bool enabled = false;
        // Map controls are disabled while this panel comes in. The value is passed by ref to every
        // listener.
        Messenger<bool>.BroadcastToAllListeners("MapControlsEnabled", ref enabled);
    }

    public override void OnDismissStart(EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);
    }
}
