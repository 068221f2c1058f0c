/*
 * Destroys its own game object when the "ForGameVisualOnly" message reaches it while enabled.
 */
using UnityEngine;

public class UIRadarContact : MonoBehaviour {
    void OnEnable()
    {
        Messenger.AddListener(gameObject, "ForGameVisualOnly", OnForGameVisualOnly);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "ForGameVisualOnly", OnForGameVisualOnly);
    }

	void OnForGameVisualOnly()
	{
		Destroy(gameObject);
	}
}
