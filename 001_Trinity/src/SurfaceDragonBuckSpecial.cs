/*
 * Shows an offer panel when the half-off message arrives and remembers the option ID it carries,
 * so the confirm button prompts an IAP for that option. Until the first message the stored ID is
 * -1.
 */
using UnityEngine;

public class SurfaceDragonbuckSpecial : MonoBehaviour
{
	private int m_optionIDShowing = -1;
#region FUNCTIONS
    public void OnEnable()
    {
		Messenger<int>.AddListener(gameObject, "ShowDragonBucksHalfOffOffer", ShowPanel);
    }
    
    public void OnDisable()
    {
        Messenger<int>.RemoveListener(gameObject, "ShowDragonBucksHalfOffOffer", ShowPanel);
	}
	
	private void ShowPanel(ref int optionIDToShow)
	{
		m_optionIDShowing = optionIDToShow;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel)
		{
			panel.BringIn();
		}
	}
	
	private void OnConfirmButtonPress()
	{
		JavaScriptCommunicator.PromptIapPurchase(m_optionIDShowing);
	}
	
	private void HidePanel()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel)
		{
			panel.Dismiss();
		}
	}
#endregion
}
