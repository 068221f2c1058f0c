/*
 * Keeps the header's profile picture in step with the current user record. The image reloads on
 * user load and refresh events. Start also catches a record that was loaded before the listeners
 * existed.
 */
using QuavaVoAPIModels;
using UnityEngine;

public class PanelLordHeader : PanelUtility
{
	public WebUIImage m_ProfilePic;

	protected string m_ProfilePicUrl = string.Empty;

	public override void OnEnable()
	{
		Messenger.AddListener(base.gameObject, "EndAPI:UserInfoRefreshed", OnUserRecordLoaded);
		Messenger.AddListener(base.gameObject, "EndAPI:LoadUserInfoComplete", OnUserRecordLoaded);
		base.OnEnable();
	}

	public override void OnDisable()
	{
		Messenger.RemoveListener(base.gameObject, "EndAPI:UserInfoRefreshed", OnUserRecordLoaded);
		Messenger.RemoveListener(base.gameObject, "EndAPI:LoadUserInfoComplete", OnUserRecordLoaded);
		base.OnDisable();
	}

	public override void Start()
	{
		base.Start();
		bool message = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref message);
		if (message)
		{
			OnUserRecordLoaded();
		}
	}

	public void OnUserRecordLoaded()
	{
		UserRecord userRecord = null;
		Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);
		// The cached URL avoids reloading the same image on every refresh; it starts empty so the
		// first differing URL loads.
		if (userRecord != null && m_ProfilePicUrl != userRecord.ImageUrl)
		{
			m_ProfilePicUrl = userRecord.ImageUrl;
			if (null != m_ProfilePic)
			{
				m_ProfilePic.LoadImage(m_ProfilePicUrl);
			}
		}
	}
}
