/*
 * Displays the timer broadcasts from popups on this object's SpriteText as ":SS", or "!" at 0.1
 * seconds or less. The sequence ID is ignored, so the timer of any popup is shown.
 */
using UnityEngine;

[RequireComponent (typeof (SpriteText))]
public class TutorialTimerUpdate : MonoBehaviour
{
	private SpriteText m_TimerText;
	
    // Use this for initialization
    void Awake()
    {
        m_TimerText = GetComponent<SpriteText>();
    }

    private void OnEnable()
    {
        Messenger<string, float>.AddListener(gameObject, MsgKeys.MissionTimerUpdate, BroadcatSequenceUpdate);
    }

    private void OnDisable()
    {
        Messenger<string, float>.RemoveListener(gameObject, MsgKeys.MissionTimerUpdate, BroadcatSequenceUpdate);
    }

    private void BroadcatSequenceUpdate(ref string SequenceID, ref float TimeLeft)
    {
		if(null != m_TimerText)
		{
			string newString = "!";
			if(TimeLeft > 0.1f)
			{
				// The float is rounded to two digits, for example 4.6 gives ":05".
				newString = string.Format(":{0:00}", TimeLeft);
			}
			// Assigns the text only when it changed.
			if(m_TimerText.Text != newString)
			{
				m_TimerText.Text = newString;
			}
		}
    }
}
