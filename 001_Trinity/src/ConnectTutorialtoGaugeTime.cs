using System;
using UnityEngine;

/// <summary>
/// Converts Tutorial Popup times and converts them to Text
/// </summary>
public class ConnectTutorialtoGaugeTime : MonoBehaviour
{
    /// <summary>
    /// The tutorial popup that will grab the current time and max time
    /// </summary>
    public TutorialPopup m_TutorialPopup;

    /// <summary>
    /// The text that will be displaying the calculated time
    /// </summary>
    public SpriteText m_SpriteText;

    /// <summary>
    /// Count down?
    /// If false, will count up from zero... If true, will countdown from max time to zero
    /// </summary>
    public bool m_CountDown = false;

    /// <summary>
    /// Clock display
    /// </summary>
    public bool m_ClockDisplay = false;

    /// <summary>
    /// If this is set, it will only show seconds
    /// </summary>
    public bool m_OnlySeconds = false;

    /// <summary>
    /// The max time this tutorial popup can have
    /// Because I'm an idiot that didn't think of it as a member of the tutorial popup class
    /// </summary>
    private float m_MaxTime = 0f;

    /// <summary>
    /// The formatting string that will be used when putting text into the spritetext object
    /// </summary>
    public string m_FormatString = "F1";
	
    #region MonoBehaviour

    private void Start()
    {
        if(null != m_TutorialPopup && null != m_SpriteText)
        {
            SetTimeString(m_TutorialPopup.m_MaxTimeToDismiss);
            m_MaxTime = m_TutorialPopup.m_MaxTimeToDismiss;
        }
    }

    private void Update()
    {
        if(null != m_TutorialPopup && null != m_SpriteText)
        {
            SetTimeString (m_TutorialPopup.GetElapsedTime());
        }
    }

    #endregion


    private void SetTimeString (float Seconds)
    {

        if(m_CountDown)
        {
            // A countdown shows the time remaining; for example, a max of 30 with 12.4 elapsed
            // gives 17.6.
            Seconds = m_MaxTime - Seconds;
        }

        // The span is built from the truncated seconds before the Ceil below, so 17.6 gives 17
        // seconds here. A negative result is never shown.
        TimeSpan time = new TimeSpan(0,0,(int)Seconds);

        //If the number was negative (which will happen when we want a countdown that's a little smaller than the total time)
        //don't bother showing text.
        if(Seconds >= 0.0f)
        {		
            //Round the number up so that when it's like .003 sec we see "1sec" because in actuality we've got, like 1 sec less where we need to be
            Seconds = Mathf.Ceil(Seconds);

            //Show our text
            m_SpriteText.Hide(false);

            // m_OnlySeconds wins over m_ClockDisplay. It formats the rounded-up float, so 17.6
            // becomes 18, shown as "18.0" with "F1".
            if(m_OnlySeconds)
            {
                m_SpriteText.Text = string.Format( "{0:"+m_FormatString+"}", Seconds);
            }
            else if(!m_ClockDisplay)
            {

                // Only the largest non-zero unit is shown, and ':' marks plain seconds. For
                // example, 45 s gives ":45.0" with "F1", and 90 s gives "1.0m".
                if(time.TotalMinutes < 1)
                    m_SpriteText.Text = string.Format (":{0:"+m_FormatString+"}", time.Seconds);
                else if(time.TotalHours < 1)
                    m_SpriteText.Text = string.Format ("{0:"+m_FormatString+"}m", time.Minutes);
                else if(time.TotalDays < 1)
                    m_SpriteText.Text = string.Format ("{0:"+m_FormatString+"}h", time.Hours);
                else
                    m_SpriteText.Text = string.Format ("{0}d", time.Days);
            }
            else if(m_ClockDisplay)
            {
                // Only the minute and second parts are used, so hours and days drop out. For
                // example, 3725 s (1h 2m 5s) shows "02:05" with format "00".
                m_SpriteText.Text = String.Format ("{0:"+m_FormatString+"}:{1:"+m_FormatString+"}", time.Minutes, time.Seconds);
            }
        }
    }
}
