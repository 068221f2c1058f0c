/*
 * Shows and hides a SpriteText banner in response to two messages scoped to this GameObject. The
 * show message sets the text and unhides it; the hide message hides it. Listeners exist only while
 * the component is enabled.
 */
using UnityEngine;

public class StatusBanner : MonoBehaviour {
	
	[SerializeField]
	private SpriteText m_StatusText;

	public virtual void	OnEnable()
	{
		// Falls back to the first SpriteText on this object or its children. The handlers still
		// null-check because none may be found.
		if( m_StatusText == null )
		{
			m_StatusText = GetComponentInChildren<SpriteText>();
		}
		Messenger<string>.AddListener(gameObject, MsgKeys.ShowStatusBannerMessage, OnShowStatusBannerMessage);
		Messenger.AddListener(gameObject, MsgKeys.HideStatusBannerMessage, OnHideStatusBannerMessage);
	}
	
	public virtual void OnDisable()
	{
		Messenger<string>.RemoveListener(gameObject, MsgKeys.ShowStatusBannerMessage, OnShowStatusBannerMessage);
		Messenger.RemoveListener(gameObject, MsgKeys.HideStatusBannerMessage, OnHideStatusBannerMessage);
	}
	
	private void OnShowStatusBannerMessage(ref string msg)
	{
		if( m_StatusText != null )
		{
			m_StatusText.Text = msg;
			m_StatusText.Hide(false);
		}
	}
	
	private void OnHideStatusBannerMessage()
	{
		if( m_StatusText != null )
		{
			m_StatusText.Hide(true);
		}
	}
	
}
