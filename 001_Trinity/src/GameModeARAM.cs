using UnityEngine;
using System.Collections;

/// <summary>
/// Lane-battle variant. It only sets its mode type and requests the loading panel.
/// </summary>
public class GameModeARAM : GameMode
{
	public override void Awake( )
	{
		m_GameModeTypeIndex = GameModeEnum.ARAM;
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
		// The broadcast returns false until it can be sent again, so it is retried each frame
		// until it goes out.
		while (!Messenger.BroadcastToAllListeners ("ShowLoading")) 
		{
			yield return null;
		}
	}
}
