/*
 * Drives a store purchase dialog on a UI panel: a message carrying an option ID and a currency
 * opens it, and the button callbacks then carry the purchase out. OnPurchaseDialog looks the
 * option up, settles the currency, and either shows a message box, opens the Steam store overlay,
 * or fills the panel and shows only the matching buy panel. The stored _option and the
 * _isBroughtIn flag are shared by every later callback, so the buy and cancel handlers only work
 * after a successful OnPurchaseDialog. Purchases, user info and message boxes all go out as
 * Messenger broadcasts.
 */
using UnityEngine;
using System;
using static Steamworks;
using ManagedSteam;

public class PurchaseDialogListener : MonoBehaviour
{
	/// <summary>
	/// When true, the IGC and PC buttons first open a Yes/Cancel box whose callbacks are
	/// ConfirmBuyWithIgc or ConfirmBuyWithPc and CancelConfirmation; when false, they buy at once.
	/// </summary>
	public bool _useConfirmationPrompt = false;
	public SpriteText _itemNameText = null;
	public SpriteText _itemDescriptionText = null;
	public SpriteText _igcAmountText = null;
	public SpriteText _iapAmountText = null;
	public SpriteText _pcAmountText = null;
	public SpriteText _salePcAmountText = null;
	public UIPanel _panelBuyWithIgc = null;
	public UIPanel _panelBuyWithIap = null;
	public UIPanel _panelBuyWithPc = null;
	public UIButton _buttonBuyWithIgc = null;
	public UIButton _buttonBuyWithIap = null;
	public UIButton _buttonBuyWithPc = null;
	public UIButton _buttonCancel = null;
	public UIScrollList _scrollDescription = null;
	
	// Sale Stuff
	public GameObject _saleParent = null;
	public SpriteText _saleTime = null;
	public SpriteText _salePercent = null;
	
	// Extra Stuff
	public GameObject _extraHolder = null;
	
	// Preview Image
	public WebUIImage _previewImage = null;
	public GameObject _requiresShip = null;



	
	/// <summary>
	/// Names of the messages this object listens for; an empty string skips registering that
	/// listener in OnEnable and OnDisable.
	/// </summary>
	public string _ListenerMessage = "PurchaseDialog";
	public string _ExtraListenerMessage = "PurchaseDialogExtra";
	
	
	
	
	/// <summary>
	/// Taken from this same GameObject in Awake; without it OnPurchaseDialog only logs a warning
	/// and returns.
	/// </summary>
	private UIPanel _thisPanel = null;
	public enum Currency
	{
		AUTO = 0,
		IGC,
		IAP,
		PC
	};
	
	
	// Local Vars
	private QuavaVoAPIModels.Option _option = null;
	
	private GameObject _extraAttachment = null;
	
	/// <summary>
	/// Tracks whether _thisPanel is currently brought in, so BringIn and Dismiss are called only
	/// once per open and close.
	/// </summary>
	private bool _isBroughtIn = false;
	
	void Awake()
	{
		_thisPanel = GetComponent<UIPanel>();
		
		if( null == _thisPanel )
		{
			Debug.LogError("Attached PurchaseDialogListener To Non-UIPanel Object (" + gameObject.name + ")");
		}
	}
	
	/// <summary>
	/// Buttons name their callbacks as strings, so renaming OnBuyWithIgc, OnBuyWithIap, OnBuyWithPc
	/// or OnCancel silently breaks these bindings.
	/// </summary>
	void OnEnable()
	{
		
		if( null != _buttonBuyWithIgc )
		{
			_buttonBuyWithIgc.scriptWithMethodToInvoke = this;
			_buttonBuyWithIgc.methodToInvoke = "OnBuyWithIgc";
		}
		
		if( null != _buttonBuyWithIap )
		{
			_buttonBuyWithIap.scriptWithMethodToInvoke = this;
			_buttonBuyWithIap.methodToInvoke = "OnBuyWithIap";
		}
		
		if( null != _buttonBuyWithPc )
		{
			_buttonBuyWithPc.scriptWithMethodToInvoke = this;
			_buttonBuyWithPc.methodToInvoke = "OnBuyWithPc";
		}
		
		if( null != _buttonCancel )
		{
			_buttonCancel.scriptWithMethodToInvoke = this;
			_buttonCancel.methodToInvoke = "OnCancel";
		}
		
		if( _ListenerMessage.Length > 0 )
		{
			Messenger<int, Currency>.AddListener( gameObject, _ListenerMessage, OnPurchaseDialog );
		}
		
		if( _ExtraListenerMessage.Length > 0 )
		{
			Messenger<GameObject>.AddListener( gameObject, _ExtraListenerMessage, OnPurchaseDialogExtra );
		}
	}
	
	/// <summary>
	/// Must remove the same listeners OnEnable added, with the same message names, so a disabled
	/// dialog stops reacting to broadcasts.
	/// </summary>
	void OnDisable()
	{
		if( _ListenerMessage.Length > 0 )
		{
			Messenger<int, Currency>.RemoveListener( gameObject, _ListenerMessage, OnPurchaseDialog );
		}	
		
		if( _ExtraListenerMessage.Length > 0 )
		{
			Messenger<GameObject>.RemoveListener( gameObject, _ExtraListenerMessage, OnPurchaseDialogExtra );
		}
	}
	
	
	/// <summary>
	/// Parameters are ref only because the Messenger delegate shape requires it; the currency is
	/// copied to a local so the AUTO resolution never writes back to the sender.
	/// </summary>
	private void OnPurchaseDialog(ref int optionID, ref Currency refCurrency)
	{
		var currency = refCurrency;
		
		
		if( null == _thisPanel )
		{
			Debug.LogWarning("Received Message For PurchaseDialog (" + gameObject.name + ") But Can't Do Anything Without A Panel!");
			return;
		}
		
		QuavaVoAPIModels.Option option = null;
		// Another listener fills option through the ref; if none answers, it stays null and the
		// not-purchasable-at-this-time box is shown.
		Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref optionID, ref option);
		_option = option;
		
		if( null == _option )
		{
			ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Purchasing_Itemcannotbepurchasedatthistime"), LocalizationManager.Translate("UImainmenuassets_OK"));
			return;
		}
		
		// AUTO picks the first currency with a positive cost, in the order IGC, PC, IAP; for
		// IgcCost 0, PcCost 50 and IapCost 2 it picks PC. If every cost is zero or less it stays
		// AUTO and falls into the not-purchasable branch.
		if( currency == Currency.AUTO )
		{
			if( option.IgcCost > 0 )
			{
				currency = Currency.IGC;
			}
			else if( option.PcCost > 0 )
			{
				currency = Currency.PC;
			}
			else if( option.IapCost > 0 )
			{
				currency = Currency.IAP;
			}
		}
		
		// On Steam, an IAP option with a steamID extra never shows this dialog; it opens the store
		// overlay for that app ID instead, or explains that the overlay is off.
		if( PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.STEAM && currency == Currency.IAP && _option.HasExtra("steamID") )
		{
			if( ! SteamInterface.Utils.IsOverlayEnabled() )
			{
				ShowMessageBox(string.Empty, string.Empty, "This DLC can be purchased in the Steam Store.", LocalizationManager.Translate("UImainmenuassets_OK"));
				
			}
			else
			{
				ulong theAppId;
				if( ulong.TryParse(_option.GetExtra("steamID"), out theAppId) )
				{
					ManagedSteam.SteamTypes.AppID theAppIID = new ManagedSteam.SteamTypes.AppID(theAppId);
				
					SteamInterface.Friends.ActivateGameOverlayToStore( theAppIID, SteamTypes.OverlayToStoreFlag.None );
				}
				else
				{
					ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Purchasing_Itemisnotpurchasable"), LocalizationManager.Translate("UImainmenuassets_OK"));
				}
			}
		}
		else if( ( currency == Currency.IAP && option.IapCost <= 0 ) ||
			( currency == Currency.IGC && option.IgcCost <= 0 ) ||
			( currency == Currency.PC && option.PcCost <= 0 ) ||
			( currency == Currency.AUTO ) )
		{
			ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Purchasing_Itemisnotpurchasable"), LocalizationManager.Translate("UImainmenuassets_OK"));
		}
		else if( option.UserValues.Unlocked && ! option.IsRepeatable )
		{
			ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Purchasing_Itemisalreadyowned"), LocalizationManager.Translate("UImainmenuassets_OK"));
		}
		else
		{
			// The panel is brought in only on this final branch; every earlier branch goes through
			// ShowMessageBox, which closes it.
			if( ! _isBroughtIn )
			{
				_thisPanel.BringIn();
				_isBroughtIn = true;
			}
			
			Utilities.UpdateTextOnParentAndChildren(_itemNameText, ( null != _option.Name ? _option.Name : string.Empty ), false);
			Utilities.UpdateTextOnParentAndChildren(_itemDescriptionText, ( null != _option.Description ? _option.Description : string.Empty ), false);
			
			// Restores full opacity on the description text in case an earlier transition left it
			// partly faded.
			if( null != _itemDescriptionText && _itemDescriptionText.transitionColor.a < 1.0f )
			{
				Utilities.SetTransitionAlphaOnParentAndChildrenText(_itemDescriptionText.gameObject, 1.0f, true);
			}
			
			if( null != _scrollDescription )
			{
				// Resets the description scroll so each newly shown item starts at the top.
				_scrollDescription.ScrollPosition = 0f;
			}
			
			// Exactly one of the three buy panels stays visible: the chosen currency's panel is
			// brought in and the other two are dismissed.
			if( currency == Currency.IAP )
			{
				if( null != _iapAmountText )
				{
					_iapAmountText.Text = LocalizationManager.GetLocalizedPrice(_option.IapCost);
				}
				
				if( null != _panelBuyWithIap )
				{
					_panelBuyWithIap.BringIn();
				}
				
			}
			else if( null != _panelBuyWithIap )
			{
				_panelBuyWithIap.Dismiss();
			}
			
			
			if( currency == Currency.IGC )
			{
				if( null != _igcAmountText )
				{
					// "N0" adds group separators and no decimals in the current culture, so 1500
					// shows as "1,500" under en-US.
					_igcAmountText.Text = _option.IgcCost.ToString("N0");
				}
				
				if( null != _panelBuyWithIgc )
				{
					_panelBuyWithIgc.BringIn();
				}
			}
			else if( null != _panelBuyWithIgc )
			{
				_panelBuyWithIgc.Dismiss();
			}
			
			
			if( currency == Currency.PC )
			{
				if( null != _pcAmountText )
				{
					_pcAmountText.Text = _option.PcCost.ToString("N0");
				}
				
				if( null != _salePcAmountText )
				{
					_salePcAmountText.Text = _option.PcSaleCost.ToString("N0");
				}
				
				if( null != _panelBuyWithPc )
				{
					_panelBuyWithPc.BringIn();
				}
			}
			else if( null != _panelBuyWithPc )
			{
				_panelBuyWithPc.Dismiss();
			}
			
			if( _option.IsOnSale && currency == Currency.PC )
			{
				if( null != _saleParent )
				{
					_saleParent.SetActive(true);
				}

				if( null != _salePercent )
				{
					// The sale percentage is one minus the sale-to-full price ratio; PcSaleCost 75
					// against PcCost 100 gives 0.25, shown as "25%".
					float percent = (float)(1.0 - ( _option.PcSaleCost / _option.PcCost ));
					
					Utilities.UpdateTextOnParentAndChildren(_salePercent, Mathf.RoundToInt(percent * 100f).ToString() + "%", false);
				}
				
				// Cancelling first keeps reopened dialogs from stacking several repeating
				// UpdateSale timers.
				CancelInvoke("UpdateSale");
				InvokeRepeating("UpdateSale", 0f, 1f);
			}
			else if( null != _saleParent )
			{
				_saleParent.SetActive(false);
			}
			
			// The hide flag is true, hiding the requires-ship marker, when the option has no
			// parent, its parent is already unlocked, or the parent is not a ship.
			Utilities.HideAllRecursively(_requiresShip, _option.Parent == null || _option.IsParentUnlocked() || _option.Parent.Type != "ship");
			
			// Set Image
			if( null != _previewImage )
			{
				_previewImage.LoadImage(option.ImageUrl);
			}
		}
	}
	
	/// <summary>
	/// Runs once a second while a PC sale is shown, formatting the time left until _option.EndTime.
	/// 3.2 days shows "3 days"; 5 h 3 min 9 s shows "05:03:09"; once the end time has passed it
	/// stops itself and hides the sale group.
	/// </summary>
	private void UpdateSale()
	{	
		TimeSpan saleRemainder = new TimeSpan(_option.EndTime.Ticks - DateTime.UtcNow.Ticks);
		
		if( saleRemainder.TotalDays > 1 )
		{
			string days = "days";
			
			if( saleRemainder.TotalDays < 2 )
			{
				days = "day";
			}
			
			Utilities.UpdateTextOnParentAndChildren(_saleTime, saleRemainder.TotalDays.ToString("N0") + " " + days, false);
		}
		else if( saleRemainder.TotalDays >= 0 )
		{
			Utilities.UpdateTextOnParentAndChildren(_saleTime, saleRemainder.Hours.ToString("d2") + ":" + saleRemainder.Minutes.ToString("d2") + ":" + saleRemainder.Seconds.ToString("d2"), false);
		}
		else
		{	
			CancelInvoke("UpdateSale");
			if( null != _saleParent )
			{
				_saleParent.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Takes over the sent GameObject: any previous attachment is destroyed, the new one is placed
	/// at _extraHolder, and the caller's reference is nulled to show it was taken. With no holder,
	/// the object is left with the caller.
	/// </summary>
	private void OnPurchaseDialogExtra(ref GameObject extraAttachment)
	{	
		if( null != _extraHolder )
		{
			
			if( null != _extraAttachment )
			{
				DestroyObject(_extraAttachment);
			}

			_extraAttachment = extraAttachment;
			
			_extraAttachment.transform.parent = _extraHolder.transform;
			
			_extraAttachment.transform.position = _extraHolder.transform.position;
			
			extraAttachment = null;
		}
	}
	
	
	
	//////////////////////////////////////////////////
	// ON BUY WITH IGC
	//////////////////////////////////////////////////
	private void OnBuyWithIgc()
	{
		if( _useConfirmationPrompt )
		{
			ShowMessageBox(
				"ConfirmBuyWithIgc",
				"CancelConfirmation",
				LocalizationManager.Translate("Purchasing_areyousureyouwanttobuyforcrystals", null, new object[] { _option.Name, _option.IgcCost }),
				LocalizationManager.Translate("UImainmenuassets_Yes") + "|" + LocalizationManager.Translate("UImainmenuassets_Cancel"));
		}
		else
		{
			ConfirmBuyWithIgc();
		}
	}
	
	/// <summary>
	/// A missing user record skips the balance check and goes on to buy; for IgcCost 500 against
	/// IgcBalance 300 the not-enough box is shown instead.
	/// </summary>
	private void ConfirmBuyWithIgc()
	{
		QuavaVoAPIModels.UserRecord userRecord = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);
		
		if( null != userRecord && _option.IgcCost > userRecord.IgcBalance )
		{
			ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Purchasing_Youdonthaveenoughcrystals"), LocalizationManager.Translate("UImainmenuassets_OK"));
		}
		else
		{
			// A null button text gives the please-wait box no button; the purchase broadcast
			// follows straight after.
			ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Misc_PleaseWait"), null);
			
			int optionID = _option.OptionID;
			int parentOptionID = _option.ParentOptionID;
			QuavaVoAPI.CurrencyType currency = QuavaVoAPI.CurrencyType.IGC;
			
			Messenger<int, int, QuavaVoAPI.CurrencyType>.BroadcastToAllListeners("EndAPI:PurchaseOption", ref optionID, ref parentOptionID, ref currency);
		}
	}
	
	
	
	
	//////////////////////////////////////////////////
	// ON BUY WITH PC
	//////////////////////////////////////////////////
	private void OnBuyWithPc()
	{
		if( _useConfirmationPrompt )
		{
			ShowMessageBox(
				"ConfirmBuyWithPc",
				"CancelConfirmation",
				LocalizationManager.Translate("Purchasing_areyousureyouwanttobuyforDragonBucks", null, new object[] { _option.Name, ( _option.IsOnSale ? _option.PcSaleCost : _option.PcCost ) }),
				LocalizationManager.Translate("UImainmenuassets_Yes") + "|" + LocalizationManager.Translate("UImainmenuassets_Cancel"));
		}
		else
		{
			ConfirmBuyWithPc();
		}
	}
	
	private void ConfirmBuyWithPc()
	{
		QuavaVoAPIModels.UserRecord userRecord = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRecord);
		
		// Compares the sale price while the option is on sale, else the full price; a shortfall
		// offers GetMorePc as the accept callback.
		if( null != userRecord && ( _option.IsOnSale ? _option.PcSaleCost : _option.PcCost ) > userRecord.PcBalance )
		{
			// Show Get More Pc
			ShowMessageBox("GetMorePc", string.Empty, LocalizationManager.Translate("Purchasing_YoudonthaveenoughDragonBucks"), LocalizationManager.Translate("UImainmenuassets_Restock") + "|" + LocalizationManager.Translate("UImainmenuassets_OK"));
		}
		else
		{
			ShowMessageBox(string.Empty, string.Empty, LocalizationManager.Translate("Misc_PleaseWait"), null);
			
			int optionID = _option.OptionID;
			int parentOptionID = _option.ParentOptionID;
			QuavaVoAPI.CurrencyType currency = QuavaVoAPI.CurrencyType.PC;
			
			Messenger<int, int, QuavaVoAPI.CurrencyType>.BroadcastToAllListeners("EndAPI:PurchaseOption", ref optionID, ref parentOptionID, ref currency);
		}
	}
	
	/// <summary>
	/// Called when the confirmation box is declined; it brings the dialog back, since
	/// ShowMessageBox dismissed it.
	/// </summary>
	private void CancelConfirmation()
	{
		if( ! _isBroughtIn )
		{
			_thisPanel.BringIn();
			_isBroughtIn = true;
		}
	}
	
	
	
	//////////////////////////////////////////////////
	// ON BUY WITH IAP
	//////////////////////////////////////////////////
	private void OnBuyWithIap()
	{
		// IAP purchases go out through the JavaScript bridge with only the option ID, and the
		// dialog closes right away.
		JavaScriptCommunicator.PromptIapPurchase(_option.OptionID);
		OnCancel();
	}
	
	
	private void OnCancel()
	{
		if( _isBroughtIn )
		{
			_thisPanel.Dismiss();
			_isBroughtIn = false;
		}
	}
	
	
	
	//////////////////////////////////////////////////
	// MESSAGE BOX
	//////////////////////////////////////////////////
	private void ShowMessageBox(string acceptFunc, string cancelFunc, string message, string buttonText)
	{
		// We're closing this panel!
		if( _isBroughtIn )
		{
			// Closes the dialog first, so the message box never appears on top of it.
			_thisPanel.Dismiss();
			_isBroughtIn = false;
		}
		
		MonoBehaviour script = this;
		string type = "MessageBox_YesNo";
		// The accept and cancel names are methods of this class, sent together with this script
		// reference; an empty string means no callback.
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref type, ref script, ref acceptFunc, ref cancelFunc, ref message, ref buttonText);
	}



	//////////////////////////////////////////////////
	// Messages
	//////////////////////////////////////////////////
	private void GetMoreIgc()
	{
		Messenger.BroadcastToAllListeners("DisplayIgcRequest");
	}
	
	
	private void GetMorePc()
	{
		// Opens the main menu's Dragonbucks screen, the accept callback for the not-enough-PC box.
		MainMenuManager.Menu menu = MainMenuManager.Menu.Dragonbucks;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
	}

}
