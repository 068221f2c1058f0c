/*
 * Uses a capture-progress animation as a frozen progress bar: the clip plays at speed 0, and
 * normalizedTime is set directly. Start fills it if the object reports a team and empties it
 * otherwise, and each CaptureStatusUpdate then moves it to the captured fraction.
 */
using UnityEngine;

public class CapturePointIndicator : MonoBehaviour 
{
	private string m_CaptureAnimation = "Anim_CapturePoint-progress";
	
	public void Start()
	{
		//	get team so I can set this up correctly
		int aTeam = -1;
		// aTeam stays -1 when no listener answers, so an unanswered query shows an empty bar.
		Messenger<int>.Broadcast(gameObject, "GetTeam", ref aTeam, true);
		if (aTeam > -1 )
		{
			animation[m_CaptureAnimation].normalizedTime = 1.0f;
		}
		else
		{
			animation[m_CaptureAnimation].normalizedTime = 0.0f;
		}
		animation.Play(m_CaptureAnimation);
		animation[m_CaptureAnimation].speed = 0;
	}
	
	public void OnEnable()
	{
		Messenger<float, int>.AddListener(gameObject, MsgKeys.CaptureStatusUpdate, OnCaptureUpdate);
	}
	
	public void OnDisable()
	{
		Messenger<float, int>.RemoveListener(gameObject, MsgKeys.CaptureStatusUpdate, OnCaptureUpdate);
	}

	private void OnCaptureUpdate(ref float percent, ref int owningTeam)
	{
		animation.Play(m_CaptureAnimation);
		animation[m_CaptureAnimation].speed = 0;
		// For example, 30 of 60 units captured gives percent 0.5, which holds the clip at its
		// halfway frame.
		animation[m_CaptureAnimation].normalizedTime = percent;
	}
}
