/*
 * Shows a Titan Pass offer with a localized price and hands purchases to a purchase dialog. When
 * the panel finishes coming in, the price text is filled from the option fetched in Awake, and
 * then either the free-to-play page or the Titan Pass page is shown. Continue moves from the first
 * page to the second, and Close dismisses the pass page and asks for no menu to be displayed.
 */
using UnityEngine;
using QuavaVo.Localization;

public class PanelTitanPass : PanelUtility
{
	public UIPanel					m_FreeToPlay;
	public UIPanel					m_TitanPass;
	public UIButton					m_PurchaseButton;
	public QuavaVoAPIModels.Option m_PurchaseOption;
	
	public override void Awake()
	{
		base.Awake();
		
		// The option comes back through an out parameter and may be null, so the price and
		// purchase steps check it before use.
		QuavaVoAPIUtilities.GetOption(5734, out m_PurchaseOption, Locale.xx);
	}
	
	public override void OnBringInEnd(EZTransition EZTFinished)
	{
		base.OnBringInEnd(EZTFinished);
		RefreshControls();
		ShowPanel();
	}
	
	private void RefreshControls()
	{
		if(m_PurchaseButton != null && m_PurchaseOption != null)
		{
			SpriteText buttonText = m_PurchaseButton.GetComponentInChildren<SpriteText>();
			if(buttonText != null)
			{
				buttonText.Text = LocalizationManager.GetLocalizedPrice(m_PurchaseOption.IapCost);
			}
		}
	}
	
	private void ShowPanel()
	{
		// Only one page is brought in here: the free-to-play page whenever it is assigned, and the
		// Titan Pass page only when it is not.
		if(m_FreeToPlay != null)
		{
			m_FreeToPlay.BringIn();
		}
		else
		{
			if(m_TitanPass != null)
			{
				m_TitanPass.BringIn();
			}
		}
	}
	
	public void OnPurchase()
	{
		if(m_PurchaseOption == null)
			return;
		
		// Closing runs first, so the pass page is dismissed and the menu cleared before the
		// purchase dialog is requested.
		OnClose();

		PurchaseDialogListener.Currency currencyType = PurchaseDialogListener.Currency.IAP;
    	int optionID = m_PurchaseOption.OptionID;
        Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref currencyType);
	}
	
	public void OnContinue()
	{
		if(m_FreeToPlay != null)
		{
			m_FreeToPlay.Dismiss();
		}
		
		if(m_TitanPass != null)
		{
			m_TitanPass.BringIn();
		}
	}
	
	public void OnClose()
	{
		if(m_TitanPass != null)
		{
			m_TitanPass.Dismiss();
		}
		
		MainMenuManager.Menu menu = MainMenuManager.Menu.None;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
	}
}
