/*
 * Relays Ouya gamer info to the game: registered with the SDK for this object's lifetime, and
 * success broadcasts "OuyaLoggedIn" with the uuid and username.
 */
using UnityEngine;

public class OuyaInterface : MonoBehaviour, OuyaSDK.IFetchGamerInfoListener
{
	void Awake()
	{
		OuyaSDK.registerFetchGamerInfoListener(this);
	}

	void OnDestroy()
	{
		OuyaSDK.unregisterFetchGamerInfoListener(this);
	}

	public void OuyaFetchGamerInfoOnSuccess(string uuid, string username)
	{
		Messenger<string, string>.Broadcast(JavaScriptCommunicator.Instance.gameObject, "OuyaLoggedIn", ref uuid, ref username);
	}

	/// <summary>
	/// Failure and cancel are ignored, so no message is sent in those cases.
	/// </summary>
	public void OuyaFetchGamerInfoOnFailure(int errorCode, string errorMessage)
	{
	}

	public void OuyaFetchGamerInfoOnCancel()
	{
	}
}
