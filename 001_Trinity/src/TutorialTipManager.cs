/*
 * Turns every direct child of this object on or off together. Start applies the saved setting from
 * GlobalSettings, and later TutorialTipsEnabled messages apply new values while the component is
 * enabled.
 */
using UnityEngine;

public class TutorialTipManager : MonoBehaviour
{
    private void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, "TutorialTipsEnabled", OnTutorialTipsEnabled);
    }

    private void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, "TutorialTipsEnabled", OnTutorialTipsEnabled);
    }

	// Use this for initialization
	void Start()
    {
        SetTipsEnabled(GlobalSettings.GetTutorialTipsEnabled());
	}
	
    void SetTipsEnabled(bool enabled)
    {
        Transform trans = transform;
        int childCount = trans.childCount;
        // Only direct children are toggled; deeper objects follow their parent's active state.
        for (int i = 0; i < childCount; ++i)
        {
            Transform childTrans = trans.GetChild(i);
            GameObject childObj = childTrans.gameObject;
            childObj.SetActive(enabled);
        }
    }

    private void OnTutorialTipsEnabled(ref bool enabled)
    {
        SetTipsEnabled(enabled);
    }
}
