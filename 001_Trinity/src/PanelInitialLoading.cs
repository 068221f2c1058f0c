/*
 * Loading panel kept across scene loads that dismisses itself on HideLoading; when the dismiss
 * transition ends it broadcasts LoadingFinished and, if m_DestroyOnDismiss is set, destroys its
 * object after m_DestroyDelay seconds.
 */
using UnityEngine;

public class PanelInitialLoading : PanelUtility
{
	public float m_DestroyDelay          = 0.0f;
	public bool  m_DestroyOnDismiss      = true;


	public override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad( this );
	}

	public override void OnEnable()
	{
		base.OnEnable();
		
		Messenger.AddListener(gameObject, "HideLoading",  OnHideLoading);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		
		Messenger.RemoveListener(gameObject, "HideLoading",  OnHideLoading);
	}

	private void OnHideLoading()
	{
		Dismiss();
	}
	
	public override void OnDismissEnd( EZTransition EZTFinished )
	{
		base.OnDismissEnd( EZTFinished );
		// Broadcast before the delayed destroy is scheduled, so listeners hear it whether or not
		// the object is later removed.
		Messenger.BroadcastToAllListeners( MsgKeys.LoadingFinished );
		if( m_DestroyOnDismiss )
		{
    		Invoke( "DestroySelf", m_DestroyDelay );
        }
	}

	private void DestroySelf()
	{
		Destroy( this.gameObject );
	}
}
