using UnityEngine;

public class ApiTester : MonoBehaviour 
{
	void OnEnable()
	{
		// Only the load-complete event is logged; refreshes are not.
		Messenger<long>.AddListener(
			gameObject, "EndAPI:LoadUserInfoCompleteForUser", OnUserOptionsLoaded);
	}
	
	void OnUserOptionsLoaded(ref long endAccountID)
	{
		Debug.Log("Testing api");
	}
}
