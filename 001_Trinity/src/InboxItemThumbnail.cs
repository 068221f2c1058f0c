using UnityEngine;

/// <summary>
/// One inbox row: a social request's title, message and image. Accept answers the request (the ask-friends row opens
/// the friend invite instead), Ignore declines it; either way the panel's delegate gets the request ID to drop the row.
/// </summary>
public class InboxItemThumbnail : MonoBehaviour
{
	public delegate void ButtonPressDelegate(string requestID);

	public SpriteText m_Title;
	public SpriteText m_Message;
	public WebUIImage m_Image;
	public UIButton m_AcceptButton;
	public UIButton m_IgnoreButton;

	protected string m_RequestID = string.Empty;
	protected JavaScriptCommunicator.SocialRequest m_Request;
	protected ButtonPressDelegate m_ButtonDelegate;

	void Awake()
	{
		if (null != m_AcceptButton)
		{
			m_AcceptButton.scriptWithMethodToInvoke = this;
			m_AcceptButton.methodToInvoke = "OnAcceptButton";
		}
		if (null != m_IgnoreButton)
		{
			m_IgnoreButton.scriptWithMethodToInvoke = this;
			m_IgnoreButton.methodToInvoke = "OnIgnoreButton";
		}
	}

	public void SetFromSocialRequest(string requestID, JavaScriptCommunicator.SocialRequest request)
	{
		m_RequestID = requestID;
		m_Request = request;
		if (null == request)
		{
			return;
		}
		if (null != m_Title)
		{
			m_Title.Text = request.title;
		}
		if (null != m_Message)
		{
			m_Message.Text = request.message;
		}
		if (null != m_Image && !string.IsNullOrEmpty(request.image))
		{
			m_Image.LoadImage(request.image);
		}
	}

	public string GetRequestID()
	{
		return m_RequestID;
	}

	public void SetButtonDelegate(ButtonPressDelegate callback)
	{
		m_ButtonDelegate = callback;
	}

	void OnAcceptButton()
	{
		if (null != m_Request && Constants.SocialRequestType.ask == m_Request.type)
		{
			JavaScriptCommunicator.InviteFriends();
		}
		else
		{
			Answer(QuavaVoAPI.SocialRequestAction.Accept);
		}
		if (null != m_ButtonDelegate)
		{
			m_ButtonDelegate(m_RequestID);
		}
	}

	void OnIgnoreButton()
	{
		Answer(QuavaVoAPI.SocialRequestAction.Ignore);
		if (null != m_ButtonDelegate)
		{
			m_ButtonDelegate(m_RequestID);
		}
	}

	void Answer(QuavaVoAPI.SocialRequestAction action)
	{
		if (null == m_Request || Constants.SocialRequestType.ask == m_Request.type)
		{
			return;
		}
		if (Application.isWebPlayer || PlatformExtraInfo.IsMobile(true))
		{
			JavaScriptCommunicator.ProcessRequest(m_RequestID, action, m_Request.from, QuavaVoAPI.SocialRequestSource.Inbox);
		}
		else
		{
			// Elsewhere (Steam) the request lives in the web API alone: answer it there.
			string requestID = m_RequestID;
			QuavaVoAPIModels.ResponseDelegate none = null;
			Messenger<string, QuavaVoAPI.SocialRequestAction, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:AcceptSocialRequest", ref requestID, ref action, ref none);
		}
	}
}
