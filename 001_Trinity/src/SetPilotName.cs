/*
 * Keeps a SpriteText on this object showing the player's handle. On Start, and whenever user info
 * finishes loading, it broadcasts for the current user record and shows its handle, falling back
 * to "Anonymous" when no record comes back. A SetPilotName message sets the text directly, and
 * TurnOffPilotName hides it. Listeners exist only while the object is enabled.
 */
using UnityEngine;

public class SetPilotName : MonoBehaviour
{
	public void OnEnable()
	{
		Messenger<string>.AddListener(gameObject, MsgKeys.SetPilotName, OnSetPilotName);
		Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.AddListener(gameObject, MsgKeys.TurnOffPilotName, OnTurnOffPilotName);
	}

	public void OnDisable()
	{
		Messenger<string>.RemoveListener(gameObject, MsgKeys.SetPilotName, OnSetPilotName);
		Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.RemoveListener(gameObject, MsgKeys.TurnOffPilotName, OnTurnOffPilotName);
	}

	public void Start()
	{
		FetchAndSetPilotName();
	}

	private void FetchAndSetPilotName()
	{
		string pilot_name = "Anonymous";
		QuavaVoAPIModels.UserRecord user_record = null;
		// The record goes by ref starting as null and stays null unless a listener fills it in.
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref user_record);
		if (null == user_record)
		{
			Debug.LogWarning("userInfo not found, anonymous user.");
		}
		else
		{
			pilot_name = user_record.Handle;	
		}
		OnSetPilotName(ref pilot_name);
	}
		
	private void OnSetPilotName(ref string PilotName)
	{
		SpriteText pilotText = gameObject.GetComponent("SpriteText") as SpriteText;
		if (null != pilotText)
		{
			pilotText.Text = PilotName;
		}
	}

	private void OnLoadUserInfoComplete()
	{
		// Pilot name may have changed, update.
		FetchAndSetPilotName();
	}

	private void OnTurnOffPilotName()
	{
		SpriteText pilotText = gameObject.GetComponent("SpriteText") as SpriteText;
		if (null != pilotText)
		{
			pilotText.Hide(true);			
		}
	}
}
