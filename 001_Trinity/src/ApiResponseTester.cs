using UnityEngine;

public class ApiResponseTester : MonoBehaviour {
	protected float m_LastResponseTime = 0.0f;
	protected float m_ResponseStart = 0.0f;

	void OnGUI() {
		if (GUI.Button(new Rect(10, 10, 80, 30), "Test")) {
			RunTest();
		}
		GUI.TextField(new Rect(10, 50, 200, 22), "Response Time: " + m_LastResponseTime);
	}

	void RunTest() {
		// A nonzero start time marks a request in flight; it is cleared when user info arrives.
		if (m_ResponseStart > 0) {
			// We are already running the test.
			return;
		}
		m_ResponseStart = Time.time;
		// Either event ends the timing, whichever arrives first.
		Messenger<long>.AddListener(gameObject, "EndAPI:LoadUserInfoCompleteForUser", OnUserInfoLoaded);
		Messenger<long>.AddListener(gameObject, "EndAPI:UserInfoRefreshedForUser", OnUserInfoLoaded);
		// Just load the first account for testing.
		long accountID = 1;
		QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags(true, true);
		Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.BroadcastToAllListeners("EndAPI:LoadAccount", ref accountID, ref flags);
	}

	void OnUserInfoLoaded(ref long userID) {
		// Remove both so the second event cannot recompute the time against a cleared start.
		Messenger<long>.RemoveListener(gameObject, "EndAPI:LoadUserInfoCompleteForUser", OnUserInfoLoaded);
		Messenger<long>.RemoveListener(gameObject, "EndAPI:UserInfoRefreshedForUser", OnUserInfoLoaded);
		m_LastResponseTime = Time.time - m_ResponseStart;
		m_ResponseStart = 0;
	}
}
