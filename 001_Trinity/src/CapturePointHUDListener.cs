/*
 * Shows which team holds a capture point by switching two disc objects whenever a
 * CapturePointCaptured message carries this listener's spawner ID, hiding both when the point goes
 * neutral.
 */
using UnityEngine;

public class CapturePointHUDListener : uLink.MonoBehaviour
{
	public GameObject m_RedDisc;
	public GameObject m_BluDisc;
	public int m_SpawnerID = -1;
	
	public void OnEnable()
	{
		Messenger<int, int, Transform>.AddListener(gameObject, MsgKeys.CapturePointCaptured, OnCapturePointCaptured);
	}
	
	public void OnDisable()
	{
		Messenger<int, int, Transform>.RemoveListener(gameObject, MsgKeys.CapturePointCaptured, OnCapturePointCaptured);
	}
	
	private void OnCapturePointCaptured(ref int TeamCaptured, ref int spawnerID, ref Transform exit)
	{
		ShowDisc(TeamCaptured, spawnerID);
	}
	
	private void ShowDisc(int teamCaptured, int spawnerID)
	{
		// Messages for other spawners are ignored, so several listeners can share one message.
		if (spawnerID == m_SpawnerID)
		{
			if (-1 == teamCaptured)
			{
				m_RedDisc.SetActive(false);
				m_BluDisc.SetActive(false);
			}
			else
			{
				// Team 0 activates m_BluDisc and hides m_RedDisc; any other team ID does the
				// reverse.
				bool isRed = teamCaptured == 0;
				m_RedDisc.SetActive(!isRed);
				m_BluDisc.SetActive(isRed);
			}
		}
	}
}
