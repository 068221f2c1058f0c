/*
 * Capture mode that tracks capture points registered by message and reports once a second how many
 * points teams 0 and 1 own. A list holds the registered points for duplicate checks and spawner
 * lookups. An array copy of it, rebuilt on each change, is what GetCapturePoints returns and what
 * the periodic count goes through. The periodic broadcast starts in Start and is cancelled when
 * the match ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameModeCapture : GameMode
{
	List<CapturePoint> m_RegisteredCapPoints = new List<CapturePoint>();
	/// <summary>
	/// Starts empty so that the count and GetCapturePoints work before any point registers. Callers
	/// receive this shared array, which is replaced rather than edited on changes.
	/// </summary>
	CapturePoint[] m_CapPointArray  = new CapturePoint[0];
	public override void Awake( )
	{
		m_GameModeTypeIndex = GameModeEnum.Capture;
		base.Awake();
	}

	public override void Start()
	{
		base.Start();

		// The first update goes out at once, then one every second.
		InvokeRepeating("SendCapturePointUpdates", 0f, 1f);
		
		if( !TutorialManager.IsTutorialActive() )
		{
			StartCoroutine(ShowLoadingPanel());
		}
	}

	protected override void GameOver()
	{
		// Cancelled before the base sequence so that no counts are broadcast after the match ends.
		CancelInvoke("SendCapturePointUpdates");
		base.GameOver();
	}

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<CapturePoint>.AddListener(gameObject, MsgKeys.RegisterCapturePoint, OnRegisterCapturePoint);
		Messenger<CapturePoint>.AddListener(gameObject, MsgKeys.UnregisterCapturePoint, OnUnregisterCapturePoint);
		Messenger<CapturePoint[]>.AddListener(gameObject, "GetCapturePoints", OnGetCapturePoints);
		Messenger<int, CapturePoint>.AddListener(gameObject, "GetCapturePointBySpawnerID", OnGetCapturePointBySpawnerID);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<CapturePoint>.RemoveListener(gameObject, MsgKeys.RegisterCapturePoint, OnRegisterCapturePoint);
		Messenger<CapturePoint>.RemoveListener(gameObject, MsgKeys.UnregisterCapturePoint, OnUnregisterCapturePoint);
		Messenger<CapturePoint[]>.RemoveListener(gameObject, "GetCapturePoints", OnGetCapturePoints);
		Messenger<int, CapturePoint>.RemoveListener(gameObject, "GetCapturePointBySpawnerID", OnGetCapturePointBySpawnerID);
	}
	
	private void OnRegisterCapturePoint(ref CapturePoint cp)
	{
		// Duplicate registrations are ignored.
		if (! m_RegisteredCapPoints.Contains(cp)) 
		{
			m_RegisteredCapPoints.Add(cp);
			m_CapPointArray = m_RegisteredCapPoints.ToArray();
		}
	}
	
	private void OnUnregisterCapturePoint(ref CapturePoint cp)
	{
		if (m_RegisteredCapPoints.Contains(cp)) 
		{
			m_RegisteredCapPoints.Remove(cp);
			m_CapPointArray = m_RegisteredCapPoints.ToArray();
		}
	}
	
	private void OnGetCapturePoints(ref CapturePoint[] capturePoints)
	{
		capturePoints = m_CapPointArray;
	}
	
	private void OnGetCapturePointBySpawnerID(ref int spawnerID, ref CapturePoint cp)
	{
		// Returns the first non-null point with a matching spawner ID, or null if none matches.
		for (int i=0; i < m_RegisteredCapPoints.Count; i++) {
			if(m_RegisteredCapPoints[i] != null && m_RegisteredCapPoints[i].GetSpawnerID() == spawnerID) {
				cp = m_RegisteredCapPoints[i];
				return;
			}
		}
		cp = null;
	}

	private void SendCapturePointUpdates()
	{
		int team0CP = 0;
		int team1CP = 0;
		
		foreach (CapturePoint cp in m_CapPointArray) {
			// Points owned by any other team value are not counted.
			if (cp.m_OwningTeam == 0) {
				team0CP++;
			} else if (cp.m_OwningTeam == 1) {
				team1CP++;
			}
		}
		
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.CapturePointUpdate, ref team0CP, ref team1CP);
	}

	//	Wait a frame for BroadcastToAllListeners to reset. if we don't, the message won't go out.
	private IEnumerator ShowLoadingPanel()
	{
		while (!Messenger.BroadcastToAllListeners ("ShowLoading")) 
		{
			yield return null;
		}
	}
}
