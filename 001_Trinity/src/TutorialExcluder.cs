using UnityEngine;

// Script used to cull certain objects when starting a tutorial
public class TutorialExcluder : MonoBehaviour
{
	private void Start()
	{
		// Checked once at Start; objects created before the tutorial flag is set are not removed
		// later.
		if (TutorialManager.IsTutorialActive())
		{
			Destroy(gameObject);
		}
	}
}
