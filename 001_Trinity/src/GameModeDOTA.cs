using UnityEngine;
using System.Collections;

public class GameModeDOTA : GameMode
{
	public override void Awake()
	{
		m_GameModeTypeIndex = GameModeEnum.DOTA;
		base.Awake();
	}
	
	public override void Start()
	{
		base.Start();
		
		if( !TutorialManager.IsTutorialActive() )
		{
			StartCoroutine(ShowLoadingPanel());
		}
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
