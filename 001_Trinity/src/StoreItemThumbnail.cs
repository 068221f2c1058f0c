/*
 * Drives one store tile for a purchasable option. It fetches the option by id through a messenger
 * request, derives owned, sale and buyable flags from it, and then shows, hides, colours and
 * labels its buttons and badges to match. Most state changes only set controlsAreDirty, and
 * LateUpdate then redraws once with RefreshControls. While the tile is enabled, messenger events
 * for user info, option loading, purchases and locale changes re-run the ownership and cost steps.
 * Hover comes from the main button's input delegate plus a raycast exit check. The buy buttons
 * broadcast a purchase dialog request that carries the chosen currency.
 */
using UnityEngine;

public class StoreItemThumbnail : MonoBehaviour
{
	public UIButton buttonMain;
	public UIButton buttonBuyIGC;
	public UIButton buttonBuyPC;
	public UIButton buttonBuyIAP;
	public SpriteText textName;
	public SpriteText textComingSoon;
	public PackedSprite bgFrame;
	
	public PackedSprite iconSale;
	public PackedSprite iconLimited;
	public PackedSprite iconNew;
	public Vector2 offsetIcon;
	
	public SpriteText saleText;
	public SpriteText saleCostPcText;
	public SpriteText salePercentOffText;
	public GameObject saleRollover;
	public SpriteText limitedText;
	public GameObject limitedRollover;
	
	public WebUIImage webThumbnail;
	/// <summary>
	/// -1 means no option is set. Start and OnLoadOptionsComplete skip Load then, and the buy
	/// handlers require an id of 0 or more.
	/// </summary>
	public int optionID = -1;
	
	public bool requireParent = false;

	public Color frameColorOwned;
	public Color frameColorUnselected;
	public Color frameColorHover;
	/// <summary>
	/// Holds the inspector's unselected colour, captured in Awake. It is restored on losing
	/// ownership because frameColorUnselected itself gets overwritten with the owned colour.
	/// </summary>
	protected Color frameColorOriginal;
	
	protected string itemName;
	/// <summary>
	/// Guards against registering the listeners twice, or removing them when they were never added.
	/// </summary>
	protected bool objIsEnabled = false;

	public bool isComingSoon = false;
	protected bool isOwned = false;
	protected bool isFree = false;
	protected bool isOnSale = false;
	protected float saleAmount = 0.0f;
	/// <summary>
	/// MinValue, with Ticks of 0, means no sale end. RefreshControls then hides saleText and starts
	/// no countdown.
	/// </summary>
	protected System.DateTime EndSaleDate = System.DateTime.MinValue;
	protected bool isMouseOver = false;
	protected bool canBuyWithIgc = false;
	protected bool canBuyWithPc = false;
	protected bool canBuyWithIap = false;
	
	/// <summary>
	/// Starts true so the first LateUpdate draws the tile.
	/// </summary>
	protected bool controlsAreDirty = true;
	
	/// <summary>
	/// Set only at the end of Start. SetFromOption and OnLoadOptionsComplete wait for it before
	/// loading.
	/// </summary>
	protected bool started = false;
	
	protected QuavaVoAPIModels.Option option;
	
	public virtual void Awake()
	{
		frameColorOriginal = frameColorUnselected;
	}
	
	// Use this for initialization
	public virtual void Start () 
	{
		if(optionID != -1)
			Load();
		
		
		bool errored = false;
		// A listener writes back through the ref bool. Ownership and cost are read only when it
		// comes back true.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref errored);
		
		if( errored )
		{
			RefreshOwnedStatus();
			
			RefreshCostStatus();
		}
		

		
		if( buttonMain != null )
		{
			buttonMain.AddInputDelegate(OnMainButtonInputDelegate);
		}
		
		if( buttonBuyIGC != null)
		{
			// The buy buttons call their handler by name, so the private OnBuyIgc, OnBuyPc and
			// OnBuyIap methods must keep these exact names.
			buttonBuyIGC.scriptWithMethodToInvoke = this;
			buttonBuyIGC.methodToInvoke = "OnBuyIgc";
		}
		
		if( buttonBuyPC != null)
		{
			buttonBuyPC.scriptWithMethodToInvoke = this;
			buttonBuyPC.methodToInvoke = "OnBuyPc";	
		}
		
		if( buttonBuyIAP != null)
		{
			buttonBuyIAP.scriptWithMethodToInvoke = this;
			buttonBuyIAP.methodToInvoke = "OnBuyIap";	
		}
		
		
		started = true;

		RefreshControls();
	}
	
	public virtual void OnEnable()
	{
		if( !objIsEnabled )
		{
			objIsEnabled = true;
			Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserOptions );
			Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptions);
			Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
			
			Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "EndAPI:PurchaseResponse", OnMadePurchase);
			Messenger<QuavaVo.Localization.Locale>.AddListener(gameObject, "LocaleChanged", OnLocaleChanged);
			
			// The hover visuals are applied through a zero-delay Invoke rather than a direct call.
			Invoke("ShowOrHideControlsBasedOnMouseOver", 0.0f);
		}
	}

	public virtual void OnDisable()
	{
		if( objIsEnabled )
		{
			objIsEnabled = false;
			Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserOptions );
			Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptions );
			Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
			
			Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "EndAPI:PurchaseResponse", OnMadePurchase);
			Messenger<QuavaVo.Localization.Locale>.RemoveListener(gameObject, "LocaleChanged", OnLocaleChanged);
		}
	}

	void FixedUpdate() 
	{
		// While hovered, the raycast is re-checked every physics step so the hover state can clear
		// without a MOVE_OFF event.
		if(isMouseOver)
			CheckIfMouseExited();
	}
	
	void LateUpdate()
	{
		if(controlsAreDirty)
		{
			CheckIfMouseExited();
			RefreshControls();
		}
	}
	
	public void OnMainButtonInputDelegate(ref POINTER_INFO ptr)
	{

		// MOVE only enters on a change from not hovered. MOVE_OFF does not clear hover directly;
		// it re-checks with a raycast, so hover stays while the cursor is still over the collider.
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
		{
			if(!isMouseOver)
			{
				OnMouseEnter();
			}
		}
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
		{
			CheckIfMouseExited();
		}
	}
	
	public void OnMouseEnterInputDelegate(ref POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
		{
			if(!isMouseOver)
			{
				OnMouseEnter();
			}
		}
	}
	
	
	public void OnMouseEnter()
	{
		isMouseOver = true;
		ShowOrHideControlsBasedOnMouseOver();
	}
	
	public void OnMouseExit()
	{
		isMouseOver = false;
		ShowOrHideControlsBasedOnMouseOver();
	}
	
	public void OnShipSelected()
	{
		// The id is broadcast even for coming-soon tiles, but those open no purchase dialog.
		Messenger<int>.BroadcastToAllListeners("ShopItemButtonPressed", ref optionID );
		if(!ComingSoon())
		{
			OnGetDetails();
		}
	}

	private void OnLoadUserOptions()
	{
		RefreshOwnedStatus();
		RefreshCostStatus();
	}
	
	private void OnLoadOptionsComplete()
	{
		if(optionID != -1 && started)
			Load();
	}
	
	protected virtual void OnGetDetails()
	{		
		// Picks the first visible buy button in the order IGC, PC, IAP. If all are hidden, nothing
		// happens.
		if((buttonBuyIGC != null) && !buttonBuyIGC.IsHidden())
		{
			OnBuyIgc();
		}
		else if((buttonBuyPC != null) && !buttonBuyPC.IsHidden())
		{
			OnBuyPc();
		}
		else if((buttonBuyIAP != null) && !buttonBuyIAP.IsHidden())
		{
			OnBuyIap();
		}
	}
	
	private void OnMadePurchase(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		RefreshOwnedStatus();
		
		if(option != null)
		{
			// Ownership is re-read for any purchase. A redraw is forced only when the purchase was
			// this option's parent, which can change NeedsParent.
			if(optionID == option.ParentOptionID )
			{
				controlsAreDirty = true;
			}
		}
	}
	

	public void RefreshControls()
	{
		bool showThisStuff = false;

		
		if(itemName != null)
			Utilities.UpdateTextOnParentAndChildren(textName, itemName, false);
	
		if(buttonBuyIGC != null)
		{
			// Each buy button is hidden when the item is owned, coming soon, has no cost in that
			// currency, or still needs its parent.
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyIGC.gameObject, (isOwned || ComingSoon() || !canBuyWithIgc || NeedsParent()));
		}
		if(buttonBuyPC != null)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyPC.gameObject, (isOwned || ComingSoon() || !canBuyWithPc || NeedsParent()));
		}
		if(buttonBuyIAP != null)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyIAP.gameObject, (isOwned || ComingSoon() || !canBuyWithIap || NeedsParent()));
		}
		
		if(textComingSoon != null)
		{
			textComingSoon.gameObject.SetActive(isComingSoon);
		}
		
		if(iconSale != null || saleRollover != null)
		{
			// Passed as the hide argument, so the sale widgets show only for an unowned item that
			// is on sale.
			showThisStuff = isOwned || !isOnSale;
			if(iconSale != null)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconSale.gameObject, showThisStuff);
			}
			if(saleRollover != null)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(saleRollover, showThisStuff);
			}
			
			if(saleText != null)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(saleText.gameObject, (showThisStuff || EndSaleDate.Ticks == 0));
	
			}
			
			if(salePercentOffText != null)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(salePercentOffText.gameObject, (showThisStuff || Mathf.Abs(saleAmount) < 0.001f));
			}
			
			if(!showThisStuff)
			{	
				// Cancelling first stops repeated refreshes from stacking UpdateSale timers. The
				// per-second countdown starts only when there is an end date.
				CancelInvoke("UpdateSale");
				if(EndSaleDate.Ticks > 0)
				{
					InvokeRepeating("UpdateSale", 0.0f, 1.0f);
				}
				
				if(salePercentOffText != null)
				{
					// For example, a saleAmount of 0.25 gives "25%".
					salePercentOffText.Text = Mathf.RoundToInt(100.0f * saleAmount) + "%";
				}
			}
		}
		
		if(iconLimited != null || limitedRollover != null)
		{
			showThisStuff = true;
			if(iconLimited != null)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconLimited.gameObject, showThisStuff);
			}
			if(limitedRollover != null)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(limitedRollover, showThisStuff);
			}
			
			if(limitedText != null)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(limitedText.gameObject, showThisStuff);
	
			}
		}
		
		if(iconNew != null)
		{
			showThisStuff = true;
			if(iconNew != null)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconNew.gameObject, showThisStuff);
			}
		}
		
		// Re-applies hover colour and rollovers after the visibility changes above.
		ShowOrHideControlsBasedOnMouseOver();
		controlsAreDirty = false;
	}
	
	private void UpdateSale()
	{
		// Remaining time until the sale ends. For example, 3.2 days shows "3 days", a value under
		// 2 days uses "day", and 5h 3m 9s shows "05:03:09". Once the time is past, the countdown
		// stops, the sale flag clears, and a refresh is requested.
		System.TimeSpan timeValue = new System.TimeSpan(EndSaleDate.Ticks - System.DateTime.UtcNow.Ticks);
		if( timeValue.TotalDays > 1.0)
		{
			string units = "days";
			
			if(timeValue.TotalDays < 2.0)
				units = "day";
			
			if(saleText != null)
				saleText.Text = timeValue.TotalDays.ToString("N0") + " " + units;
		}
		else if(timeValue.TotalDays >= 0.0)
		{
			if(saleText != null)
				saleText.Text = timeValue.Hours.ToString("d2") + ":" + timeValue.Minutes.ToString("d2") + ":" + timeValue.Seconds.ToString("d2");
		}
		else
		{
			CancelInvoke("UpdateSale");
			isOnSale = false;
			controlsAreDirty = true;
			bool refreshed = true;
			Messenger<bool>.BroadcastToAllListeners("EndAPI:Refresh", ref refreshed);
		}
	}
	
	public void RefreshOwnedStatus()
	{
		bool priorOwned = isOwned;
		
		isOwned = false;
		
		// Repeatable options never count as owned.
		if(option != null && !option.IsRepeatable)
		{
			QuavaVoAPIModels.UserOption userOption;
			
			// Child options read this id's unlock state from the sibling values; top-level options
			// use their own UserValues.
			if(option.ParentOptionID > 0)
			{			
				userOption = option.GetSiblingValues(optionID);
			}
			else
			{
				userOption = option.UserValues;
			}
			
			if(userOption != null)
			{
				if(userOption.Unlocked)
				{
					isOwned = true;
				}
			}
		}
		
		
		// Redraws only when ownership actually changed.
		if(isOwned != priorOwned)
		{
			UpdateUnselectedFrameColorFromOwnedStatus();
			controlsAreDirty = true;		
		}
	}
	
	protected virtual void UpdateUnselectedFrameColorFromOwnedStatus()
	{
		if(isOwned)
		{
			frameColorUnselected = frameColorOwned;
		}
		else
		{
			frameColorUnselected = frameColorOriginal;
		}
	}
	
	public void RefreshCostStatus()
	{
		bool priorFree = isFree;
		bool priorOnSale = isOnSale;
		System.DateTime priorEndSaleDate = EndSaleDate;
		float priorSaleAmount = saleAmount;
		
		// Reset before reading, so a null option or negative id leaves the tile not free and not
		// on sale.
		isFree = false;
		isOnSale = false;
		EndSaleDate = System.DateTime.MinValue;
		saleAmount = 0.0f;
		
		
		if(optionID >= 0)
		{
			if(option != null)
				isFree = option.AutoSet;
			
			if(option != null)
			{
				isOnSale = option.IsOnSale;
				
				EndSaleDate = option.EndTime;
				
				// With floating-point costs, a PcSaleCost of 750 against a PcCost of 1000 gives
				// 0.25.
				saleAmount = isOnSale ? (float)(1.0 - (option.PcSaleCost/ option.PcCost)) : 0.0f;

				canBuyWithIgc = option.IgcCost > 0;
				// Buying with PC also needs the platform to allow PC purchasing.
				canBuyWithPc = (option.PcCost > 0) && PlatformExtraInfo.AllowPcPurchasing();
				canBuyWithIap = option.IapCost > 0;
	            

				if (buttonBuyIGC) 
				{
					SpriteText textIGC = buttonBuyIGC.GetComponentInChildren<SpriteText>();
					if(textIGC != null)
	                {
						textIGC.Text = option.IgcCost.ToString("N0");
	                }
				}
				
				if (buttonBuyPC) 
				{
					SpriteText textPC = buttonBuyPC.GetComponentInChildren<SpriteText>();
					if(textPC != null)
	                {
						textPC.Text = option.PcCost.ToString("N0");
	                }
				}
	            
				if (buttonBuyIAP) 
				{
					SpriteText textIAP = buttonBuyIAP.GetComponentInChildren<SpriteText>();
					if(textIAP != null)
	                {
						// The IAP price is localized; OnLocaleChanged re-runs this method to
						// relabel it.
						textIAP.Text = LocalizationManager.GetLocalizedPrice(option.IapCost);
	                }
				}

				
				if(saleCostPcText != null)
				{
					saleCostPcText.Text = isOnSale ? option.PcSaleCost.ToString("N0") : string.Empty;
				}
			}

		}
		
		
		// Each comparison marks the tile dirty only when that value changed.
		if(isFree != priorFree)
		{
			controlsAreDirty = true;	
		}
		if(isOnSale != priorOnSale)
		{
			controlsAreDirty = true;
		}
		if(EndSaleDate != priorEndSaleDate)
		{
			controlsAreDirty = true;
		}
		if(saleAmount != priorSaleAmount)
		{
			controlsAreDirty = true;
		}
	}
	
	/// <summary>
	/// Takes the values the store list worked out; Start still loads the option for its image.
	/// </summary>
	public void SetValues(int ID, string name, bool comingSoon, bool free, bool owned, bool onSale, double iapCost, double igcCost, double pcCost)
	{
		// Fills the state directly without an option, and LateUpdate draws it. The sale amount and
		// end date are left as they were.
		optionID = ID;
		itemName = name;
		isComingSoon = comingSoon;
		isFree = free;
		isOwned = owned;
		isOnSale = onSale;
		canBuyWithIap = iapCost > 0;
		canBuyWithIgc = igcCost > 0;
		canBuyWithPc = pcCost > 0 && PlatformExtraInfo.AllowPcPurchasing();
		UpdateUnselectedFrameColorFromOwnedStatus();
		controlsAreDirty = true;
	}

	/// <summary>
	/// A higher depth puts the tile (and its rollovers) nearer the camera, over the tiles after it.
	/// </summary>
	public void SetDepth(int depth)
	{
		Vector3 position = transform.localPosition;
		// For example, a depth of 3 gives a z of -0.03.
		position.z = -0.01f * depth;
		transform.localPosition = position;
	}

	public bool ComingSoon()
	{
		return isComingSoon;
	}
	
	public bool NeedsParent()
	{
		bool hasNeededParent = false;
		
		// This applies only when requireParent is set and the option has a parent id above 0. A
		// ship parent counts as present if any tier of it is owned; other parents use
		// GetHasOption. The method returns true when the parent is missing.
		if(requireParent && option != null && option.ParentOptionID > 0)
		{
			if(option.Parent != null && option.Parent.Type == "ship")
			{
				hasNeededParent = !QuavaVoAPIUtilities.HasAnyTier(option.ParentOptionID);
			}
			else
			{
				hasNeededParent = !QuavaVoAPIUtilities.GetHasOption(option.ParentOptionID);
			}
		}
		
		return hasNeededParent;
	}
	
	public void SetFromOption(int ID)
	{
		
		optionID = ID;
		
		// Before Start has run, only the id is stored, and Start does the loading.
		if(started)
		{
			if(optionID != -1)
				Load();
			
			bool errored = false;
			Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref errored);
			
			if( errored )
			{
				RefreshOwnedStatus();
				
				RefreshCostStatus();
			}
					
			controlsAreDirty = true;
		}
	}

	private void Load()
	{
		// A listener fills option through the ref. If the option stays null, the method returns
		// early and the name and image are left unchanged.
		Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref optionID, ref option );
		
		if(option == null)
		{
			return;
		}
		
		itemName = option.Name;
		
		if(webThumbnail != null)
		{
			webThumbnail.LoadImage(option.ImageUrl);
		}

		controlsAreDirty = true;
	}
	
	private void CheckIfMouseExited()
	{
		// Casts a ray from the button's render camera through the mouse position. It tests only
		// the button's own collider, so other objects cannot block the hit.
		if( buttonMain != null && 	(buttonMain.RenderCamera != null) )
		{
			Vector3 pos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
			Ray r = buttonMain.RenderCamera.ScreenPointToRay(pos);
			RaycastHit hitInfo;
			
			if( false == buttonMain.collider.Raycast(r, out hitInfo, Mathf.Infinity) )
			{ // hit nothing
				OnMouseExit();
			}
		}	
	}
	
	private void ShowOrHideControlsBasedOnMouseOver()
	{
		if(bgFrame != null)
		{
			// Coming-soon tiles never take the hover colour.
			Color frameColor = (isMouseOver && (!ComingSoon()))  ? frameColorHover : frameColorUnselected;
			
			Utilities.SetColorOnParentAndChildrenButtonsSpritesAndText(bgFrame.gameObject, frameColor);
		}
			
		if(saleRollover != null)
			saleRollover.SetActive(isMouseOver);
		
		if(limitedRollover != null)
			limitedRollover.SetActive(isMouseOver);
	}
	
	
	private void OnBuyIgc()
	{
		if(optionID >= 0)
		{				
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IGC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref currency);
		}
	}
	
	private void OnBuyPc()
	{
		// The PC path broadcasts this even when the id is negative.
		Messenger.BroadcastToAllListeners("ShopShipButtonPressed");
		
		if(optionID >= 0)
		{				
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.PC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref currency);
		}
	}
	
	private void OnBuyIap()
	{
		if(optionID >= 0)
		{				
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IAP;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref currency);
		}
	}
	
	private void SendSkinSelectMessage()
	{
		Messenger<int>.BroadcastToAllListeners("StoreSkinSelected", ref optionID);
	}
	
	protected void OnLocaleChanged(ref QuavaVo.Localization.Locale NewLocaleCode)
	{
		// Rebuilds the cost labels so the localized IAP price matches the new locale.
		RefreshCostStatus();
	}
}
