using QuavaVo.Localization;
using UnityEngine;

public class PanelIntroPlayButton : PanelUtility
{
	/// <summary>
	/// Static, so it outlives this instance. After a reload, a panel with m_AutoPlayOnReload set
	/// goes straight to PlayGame instead of showing the button.
	/// </summary>
	protected static bool sm_PressedPlay = false;

	protected bool m_AutoPlayOnReload = false;
	protected bool m_PressedPlay      = false;

	
	public override void OnEnable()
	{
		base.OnEnable();
		Messenger.AddListener( gameObject, MsgKeys.LoadingFinished, OnLoadingFinished );
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
		Messenger.RemoveListener( gameObject, MsgKeys.LoadingFinished, OnLoadingFinished );
	}

	public override void Start()
	{
		// Children stay hidden until LoadingFinished arrives.
		EnableChildren( false );
	}

	private void OnLoadingFinished()
	{
		if( m_AutoPlayOnReload && sm_PressedPlay )
		{
			PlayGame();
		}
		else
		{
			EnableChildren( true );
			BringIn();
		}
	}

	private void EnableChildren( bool active )
	{
		for( int i = 0; i < transform.childCount; ++i )
		{
			transform.GetChild( i ).gameObject.SetActive( active );
		}
	}

	private void PlayGame()
	{
		if( m_PressedPlay )
		{ // already pressed, early delegate call before we tween off
			return;
		}
		// Both flags are set before the fade starts, so a second press during the tween returns
		// early.
		m_PressedPlay = sm_PressedPlay = true;
		
		// camera fade event
		Color from = Color.black;
		// Fades from transparent black to opaque black over 0.2 s.
		Color to   = from;
		from.a     = 0.0f;
		EZAnimation.EASING_TYPE easingType = EZAnimation.EASING_TYPE.Linear;
		float duration = 0.2f;

		Messenger<Color,Color,EZAnimation.EASING_TYPE,float>.BroadcastToAllListeners( "DoCameraFade", ref from, ref to, ref easingType, ref duration );

		// dismiss all objects/tweens associated w/this menu state
		Invoke( "SwapStates", duration ); // do swap 'half way' through the camera fade
	}
	
	private void SwapStates()
	{
		// begin the new menu state
		MenuState state = MenuState.MainMenuMapIntro;
		Messenger<MenuState>.BroadcastToAllListeners("BeginMenuState", ref state);
		
		// end the previous state
		state = MenuState.Intro;
		Messenger<MenuState>.BroadcastToAllListeners("EndMenuState", ref state);
	
		// camera fade event
		Color from = Color.black;
		// The reverse fade runs from opaque to transparent over 0.4 s. EndMapIntroState is
		// scheduled with the same duration.
		Color to   = from;
		to.a       = 0.0f;
		EZAnimation.EASING_TYPE easingType = EZAnimation.EASING_TYPE.Linear;
		float duration = 0.4f;

		Messenger<Color,Color,EZAnimation.EASING_TYPE,float>.BroadcastToAllListeners( "DoCameraFade", ref from, ref to, ref easingType, ref duration );


		// camera pan event
		float currentValue = 150.0f;

		Messenger<float>.BroadcastToAllListeners("PullCameraPanOut", ref currentValue );

		Invoke( "EndMapIntroState", duration );
	}

	private void EndMapIntroState()
	{
		// end it after giving the tween time to complete (its the last tween)
		MenuState state = MenuState.MainMenuMapIntro;
		Messenger<MenuState>.BroadcastToAllListeners( "EndMenuState", ref state );
	}
}
