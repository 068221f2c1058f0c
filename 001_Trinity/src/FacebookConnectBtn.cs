/*
 * Keeps a button in step with Facebook login: while enabled it listens for "FacebookLoggedIn" and
 * refreshes the button on that message and on enable.
 */
using UnityEngine;

public class FacebookConnectBtn : MonoBehaviour
{
	private UIButton _Btn;

	void Awake()
	{
		_Btn = GetComponent<UIButton>();
	}

	void OnEnable()
	{
		Messenger.AddListener(gameObject, "FacebookLoggedIn", OnFBLoggedIn);

		if (null != _Btn)
		{
			UpdateBtn();
		}
		else
		{
			// If Awake found no button, the refresh is retried 0.1 seconds later; UpdateBtn
			// returns at once while the button is still null.
			Invoke("UpdateBtn", 0.1f);
		}
	}

	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "FacebookLoggedIn", OnFBLoggedIn);
	}

	void OnFBLoggedIn()
	{
		UpdateBtn();
	}

	void UpdateBtn()
	{
		if (null == _Btn)
		{
			return;
		}
	}

	void OnClicked()
	{
	}
}
