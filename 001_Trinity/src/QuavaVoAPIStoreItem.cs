using UnityEngine;

using Localization = QuavaVo.Localization;
using Models = QuavaVoAPIModels;

///
/// QuavaVoAPIStoreItem
///
/// Handles displaying and accessing common fields of a base user option.
///
public class QuavaVoAPIStoreItem : QuavaVoAPIUsuableItem
{
	// Public data
	public string					m_IapIdPrefix;				// (REQUIRED) Prefix that when combined with the OptionID form the nearl iTunes ID.
	/// <summary>
	/// When the option is missing or level-gated, the title is left blank instead of "Unavailable"
	/// and the use button is treated as usable.
	/// </summary>
	public bool						m_AlwaysAvailable;
	//
	public SpriteText				m_IapCostSpriteText;		// SpriteText that displays the item IAP cost.  [Optional]
	public SpriteText				m_IgcCostSpriteText;		// SpriteText that displays the item IGC cost.  [Optional]
	public SpriteText				m_PcCostSpriteText;			// SpriteText that displays the item PC cost.  [Optional]
	public SpriteText				m_DescriptionSpriteText;	// SpriteText that displays the item description.  [Optional]
	public SpriteText				m_TitleSpriteText;			// SpriteText that dispalys the item title.  [Optional]
	public WebUIImage				m_WebImage;					// WebUIImage to display the item image.  [Optional]
	public WebUIImage				m_WebThumbnail;				// WebUIImage to display the item thumbnail.  [Optional]
	public GameObject[]				m_OwnedIndicators;			// Array of GameObjects that are only displayed when the user owns the item.  [Optional]
	public GameObject[]				m_NotOwnedIndicators;		// Array of GameObjects that are only displayed when the user does not own the item.   [Optional]
	public SpriteText				m_CountSpriteText;			// SpriteText used to display the item count (number user owns).  [Optional]
	public GameObject				m_IapCostIcon;				// GameObject to display by the IAP cost.  [Optional]
	public GameObject				m_IgcCostIcon;				// GameObject to display by the IGC cost.   [Optional]
	public GameObject				m_PcCostIcon;				// GameObject to display by the PC cost.  [Optional]
	public UIButton					m_BuyButton;				// UIButton used to perform the buy action for the item.  [Optional]
	public UIButton					m_UseButton;				// UIButton used to perform the use action for the item.  [Optional]
	/// <summary>
	/// When true, enabling the item does not trigger a refresh of its own.
	/// </summary>
	public bool						m_ParentUpdates;			// If true, this item will not update itself, but wait for the parent to tell it to update.  This is used when grouping items together, like the puppies.
	/// <summary>
	/// Zero turns the level gate off. The gate also needs a user record from the GetUserInfo
	/// broadcast.
	/// </summary>
	public int						m_HideTillLevel;			// If the user is less than this level, show item in an unavailable state.
	public int						m_OptionIdRedirectOnBuy = -1;		// If this is set, the option id will be changed to this option at time of the buy.  This is used for upgrades.
	public QuavaVoAPIUtilities.InvalidButtonBehavior m_BuyButtonCantBuyBehavior = QuavaVoAPIUtilities.InvalidButtonBehavior.Hide;
	public QuavaVoAPIUtilities.InvalidButtonBehavior m_BuyButtonCantBuyAnotherBehavior;
	public QuavaVoAPIUtilities.InvalidButtonBehavior m_UseButtonCantUseBehavior;
	public int						m_PurchaseCount = 1;		// The number of item to purchase or increment, 1 equal means a single item one time.
	public string					m_IapCostText = "{0:C2}";	// The format string to use to display the IAP cost.
	public string					m_IgcCostText = "{0:N0}";	// The format string to use to display the IGC cost.
	public string					m_PcCostText = "{0:N0}";	// The format string to use to display the PC cost.
	public int						m_EnabledControlAlpha = 255;	// The alpha level of various controls when they are in an enabled state.
	public int						m_DisabledControlAlpha = 255;	// The alpha level of various controls when they are in a disabled state.
	public GameObject				m_CantBuyMask;					// A game object that is applied when the item cannot be purchased.
	public string					m_ConfirmIapBuyMessageBoxName = "MessageBox_ConfirmIapBuy";		// Message box to display to confirm IAP buy.
	public string					m_ConfirmIapBuyMessage = "Buy for {0:C2}?";						// The message to give when confirming the action.
	public string					m_ConfirmIgcBuyMessageBoxName = "MessageBox_ConfirmIgcBuy";		// Message box to display to confirm IGC buy.
	public string					m_ConfirmIgcBuyMessage = "Buy for {0:N0}?";						// The message to give when confirming the action.
	public string					m_ConfirmPcBuyMessageBoxName = "MessageBox_ConfirmPcBuy";		// Message box to display to confirm PC buy.
	public string					m_ConfirmPcBuyMessage = "Buy for {0:N0}?";						// The message to give when confirming the action.
	public UIPanel					m_PurchasingIapPanel;	// The panel to show while waiting for product info from iTunes.
	public string					m_InsufficientIapFundsMessageBoxName = "MessageBox_InsufficientIapFunds";	// The message box to display when the user has insufficient IAP funds.
	public string					m_InsufficientIapFundsMessage = "Insufficient funds!";						// The message to show when insufficient funds.
	public string					m_InsufficientIgcFundsMessageBoxName = "MessageBox_InsufficientIgcFunds";	// The message box to display when the user has insufficient IGC funds.
	public string					m_InsufficientIgcFundsMessage = "Insufficient funds!";						// The message to show when insufficient funds.
	public string					m_InsufficientPcFundsMessageBoxName = "MessageBox_InsufficientPcFunds";	// The message box to display when the user has insufficient PC funds.
	public string					m_InsufficientPcFundsMessage = "Insufficient funds!";						// The message to show when insufficient funds.
	public string					m_IapFailureMessageBoxName = "MessageBox_IapBuyFailed";	// The message box to display when the IAP buy fails or is canceled.
	public BasicEffect				m_BuySuccessEffect;			// The effect to play when the IAP buy succeeds.
	public BasicEffect				m_BuyFailureEffect;			// The effect to play when the IAP buy fails.
	public bool						m_PostFBAction = false;
	/// <summary>
	/// Only values above zero take effect in UpdateItemCountText.
	/// </summary>
	public int						m_CountOverride = -1;		// If non-negative, this overrides the count for display only.
	
	// Private data
	private bool					m_Started = false;
	/// <summary>
	/// Set when an option update arrives while the object is inactive. It is consumed on the next
	/// enable.
	/// </summary>
	private bool					m_UpdateNeeded = false;
	
	// Construction
	
	/// Awake()
	/// Initializes system and creates data
	public override void Awake()
	{
		// Default logic
		base.Awake();
		
		// Init button parents
		if(null!=m_BuyButton)
		{
			// The button finds its handler by method name, so renaming OnBuyButton silently
			// unbinds the buy button.
			m_BuyButton.scriptWithMethodToInvoke = this;
			m_BuyButton.methodToInvoke = "OnBuyButton";
		}
		
		if(null!=m_UseButton)
		{
			// The button finds its handler by method name, so renaming OnUseButton silently
			// unbinds the use button.
			m_UseButton.scriptWithMethodToInvoke = this;
			m_UseButton.methodToInvoke = "OnUseButton";
		}
		
		// Init data
		m_EnabledControlAlpha = Mathf.Clamp(m_EnabledControlAlpha,0,255);
		// Both alphas are kept within 0 to 255, so 300 becomes 255 and -5 becomes 0.
		m_DisabledControlAlpha = Mathf.Clamp(m_DisabledControlAlpha,0,255);
		
		// Register event handlers
		Messenger<int,int>.AddListener(gameObject, "UpdateOptionStoreItem", OnUpdateOptionStoreItem);
	}
	
	/// Destructor
	private void OnDestroy()
	{
		// Unregister event handlers
		Messenger<int,int>.RemoveListener(gameObject, "UpdateOptionStoreItem", OnUpdateOptionStoreItem);
	}
	
	/// Start()
	public override void Start()
	{
		// Default logic
		base.Start();
		
		// Finish creation
		m_Started = true;
	}
	
	/// OnEnable()
	public override void OnEnable()
	{
		// Default logic
		base.OnEnable();
		
		// Register event handlers
		Messenger.AddListener(gameObject, "UpdateOptionStoreItems", OnUpdateOptionStoreItems);
		Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
		Messenger<Models.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
		
		// Update ourselves
		if(m_UpdateNeeded || (!m_ParentUpdates && m_Started))
			UpdateDisplay(0);
		
		// The deferred flag is cleared on every enable, whether or not the refresh ran.
		m_UpdateNeeded = false;
	}
	
	/// OnDisable()
	public override void OnDisable()
	{
		// Default logic
		base.OnDisable();
		
		// Deregister event handlers
		Messenger.RemoveListener(gameObject, "UpdateOptionStoreItems", OnUpdateOptionStoreItems);
		Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
		Messenger<Models.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
	}
	
	/// OnOptionUpdate()
	///
	/// Invoked when an option has been updated.
	/// Handles the update.
	///
	/// @param	updates		The option updates.
	///
	private void OnOptionUpdate(ref Models.UserOptionUpdateList optionList)
	{
		// Go through each update and see if it is a match
		foreach(Models.UserOptionUpdate update in optionList.Updates)
		{
			// Check if this is a match
			if(update.UserOption.OptionID == m_OptionID)
			{
				// Update ourselves, but only if we are enggaed because we will Start() if not.
				if(!gameObject.activeInHierarchy)
					m_UpdateNeeded = true;
				else
					UpdateDisplay(0);
				
				// Only the first matching update is handled, since one refresh covers any
				// duplicates in the list.
				break;
			}
		}
	}
	
	// Events
	
	/// OnBuyButton()
	///
	/// Invoked when the buy button is pressed.
	/// Handles the buy action.
	///
	public virtual void OnBuyButton()
	{
		HandleBuyButton();
	}
	
	/// OnUseButton()
	///
	/// Invoked when the use button is pressed.
	/// Handles the use action.
	///
	public virtual void OnUseButton()
	{
		HandleUseButton();
	}
	
	// Updating

	/// UpdateItemBuyButton()
	///
	/// Allows the subclasses to update the buy button according to their specific rules.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemBuyButton(Models.Option Option, bool HasOption)
	{
		// Handle buy button
		if(null!=m_BuyButton)
		{
			// Determine whether or not to show buy button according to rules.
			bool ShowButton = false;
			// Hide is the default, so a null option always hides the buy button whatever the
			// configured behaviors are.
			QuavaVoAPIUtilities.InvalidButtonBehavior InvalidBehavior = QuavaVoAPIUtilities.InvalidButtonBehavior.Hide;
			if(null==Option)
			{
				ShowButton = false;
			}
			else if((false==Option.IsPurchasableViaIap() && false==Option.IsPurchasableViaIgc() && false==Option.IsPurchasableViaPc()) || false==Option.IsParentUnlocked())
			{
				ShowButton = false;
				// This covers an option with no purchasable currency at all, or one whose parent
				// is still locked.
				InvalidBehavior = m_BuyButtonCantBuyBehavior;
			}
			else if(HasOption && false==Option.IsRepeatable)
			{
				ShowButton = false;
				// The item is owned and not repeatable, so a second purchase is not offered.
				InvalidBehavior = m_BuyButtonCantBuyAnotherBehavior;
			}
			else
			{
				ShowButton = true;
			}
			
			// Update buy button based on determination above.
			if(true==ShowButton)
			{
				QuavaVoAPIUtilities.HideControl(m_BuyButton.gameObject, false);
				if(false==m_BuyButton.controlIsEnabled)
					m_BuyButton.controlIsEnabled = true;
				QuavaVoAPIUtilities.SetControlAlpha(m_BuyButton.gameObject,m_EnabledControlAlpha);
			}
			else
			{
				// Any behavior other than Hide or Disable leaves the button shown and enabled, and
				// only the alpha changes.
				if(QuavaVoAPIUtilities.InvalidButtonBehavior.Hide==InvalidBehavior)
					QuavaVoAPIUtilities.HideControl(m_BuyButton.gameObject, true);
				else if(QuavaVoAPIUtilities.InvalidButtonBehavior.Disable==InvalidBehavior)
				{
					QuavaVoAPIUtilities.HideControl(m_BuyButton.gameObject, false);
					if(true==m_BuyButton.controlIsEnabled)
						m_BuyButton.controlIsEnabled = false;
				}
				// The disabled alpha is applied even when the button is hidden, so it is already
				// dimmed if it is shown again.
				QuavaVoAPIUtilities.SetControlAlpha(m_BuyButton.gameObject,m_DisabledControlAlpha);
			}
		}
	}
	
	/// UpdateItemUseButton()
	///
	/// Allows the subclasses to update the use button according to their specific rules.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemUseButton(Models.Option Option, bool HasOption)
	{
		// Handle use button
		if(null!=m_UseButton)
		{
			// Determine whether its possible to use.
			bool CanUse = false;
			// Ownership alone decides whether the item can be used.
			if(HasOption)
				CanUse = true;
			
			// Show buttons based on whether or not we can use.
			QuavaVoAPIUtilities.InvalidButtonBehavior InvalidBehavior = m_UseButtonCantUseBehavior;
			if(true==CanUse)
			{
				QuavaVoAPIUtilities.HideControl(m_UseButton.gameObject, false);
				if(false == m_UseButton.controlIsEnabled)
					m_UseButton.controlIsEnabled = true;
				QuavaVoAPIUtilities.SetControlAlpha(m_UseButton.gameObject,m_EnabledControlAlpha);
			}
			else
			{
				if(QuavaVoAPIUtilities.InvalidButtonBehavior.Hide==InvalidBehavior)
					QuavaVoAPIUtilities.HideControl(m_UseButton.gameObject, true);
				else if(QuavaVoAPIUtilities.InvalidButtonBehavior.Disable==InvalidBehavior)
				{
					if(true==m_UseButton.controlIsEnabled)
						m_UseButton.controlIsEnabled = false;
				}
				QuavaVoAPIUtilities.SetControlAlpha(m_UseButton.gameObject,m_DisabledControlAlpha);
			}
		}
	}
	
	/// UpdateCantBuyMask()
	///
	/// Updates the can't buy mask.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateCantBuyMask(Models.Option Option, bool HasOption)
	{
		// Any work to do?
		if(null!=m_CantBuyMask)
		{
			// Determine the state of the item
			bool ShowMask = false;
			// The mask shows only for an existing option that cannot be bought. A null option
			// hides it.
			if(null!=Option)
			{
				// Determine buy state
				if((false==Option.IsPurchasableViaIap() && false==Option.IsPurchasableViaIgc() && false==Option.IsPurchasableViaPc()) || false==Option.IsParentUnlocked())
					ShowMask = true;
			}
			
			// Update controls
			QuavaVoAPIUtilities.HideControl(m_CantBuyMask.gameObject,!ShowMask);
		}
	}
	
	/// UpdateItemIapCost()
	///
	/// Allows the subclasses to update the IAP cost according to their specific rules.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemIapCost(Models.Option Option, bool HasOption)
	{
		// Handle cost controls
		if(null!=m_IapCostSpriteText || null!=m_IapCostIcon)
		{
			// Determine the cost for the option and whether or not to show them.
			string CostText = string.Empty;
			bool ControlEnabled = true;
			// The IAP cost is formatted with m_IapCostText in the current culture. With "{0:C2}",
			// 0.99 shows as a two-decimal currency amount.
			if(null!=Option)
			{
				// Show IAP cost (add argument for cost)
				CostText = string.Format(m_IapCostText,(float)Option.IapCost);
				// The cost stays visible but dimmed when the parent is locked or when an owned
				// item is not repeatable.
				if(false==Option.IsParentUnlocked() || (HasOption && false==Option.IsRepeatable))
					ControlEnabled = false;
			}
			else
			{
				ControlEnabled = false;
			}
			
			// Submit cost to control if fond
			if(null!=m_IapCostSpriteText)
			{
				if(m_IapCostSpriteText.Text!=CostText)
					m_IapCostSpriteText.Text = CostText;
				// The text is updated even when disabled. Only the alpha reflects the enabled
				// state.
				QuavaVoAPIUtilities.SetControlAlpha(m_IapCostSpriteText.gameObject,ControlEnabled?m_EnabledControlAlpha:m_DisabledControlAlpha);
			}
			
			// Submit icon if found
			if(null!=m_IapCostIcon)
			{
				QuavaVoAPIUtilities.SetControlAlpha(m_IapCostIcon.gameObject,ControlEnabled?m_EnabledControlAlpha:m_DisabledControlAlpha);
			}
		}
	}
	
	/// UpdateItemIgcCost()
	///
	/// Allows the subclasses to update the IGC cost according to their specific rules.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemIgcCost(Models.Option Option, bool HasOption)
	{
		// Handle cost controls
		if(null!=m_IgcCostSpriteText || null!=m_IgcCostIcon)
		{
			// Determine the cost for the option and whether or not to show them.
			string CostText = string.Empty;
			bool ControlEnabled = true;
			// The IGC cost is rounded to a whole number. With "{0:N0}", 1234 shows as "1,234" in a
			// culture that groups by commas.
			if(null!=Option)
			{
				// Show IGC cost
				CostText = string.Format(m_IgcCostText,Mathf.RoundToInt((float)Option.IgcCost));
				if(false==Option.IsParentUnlocked() || (HasOption && false==Option.IsRepeatable))
					ControlEnabled = false;
			}
			else
			{
				ControlEnabled = false;
			}
			
			// Submit cost to control if fond
			if(null!=m_IgcCostSpriteText)
			{
				if(m_IgcCostSpriteText.Text!=CostText)
					m_IgcCostSpriteText.Text = CostText;
				QuavaVoAPIUtilities.SetControlAlpha(m_IgcCostSpriteText.gameObject,ControlEnabled?m_EnabledControlAlpha:m_DisabledControlAlpha);
			}
			
			// Submit icon if found
			if(null!=m_IgcCostIcon)
			{
				QuavaVoAPIUtilities.SetControlAlpha(m_IgcCostIcon.gameObject,ControlEnabled?m_EnabledControlAlpha:m_DisabledControlAlpha);
			}
		}
	}
	
	/// UpdateItemPcCost()
	///
	/// Allows the subclasses to update the PC cost according to their specific rules.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemPcCost(Models.Option Option, bool HasOption)
	{
		// Handle cost controls
		if(null!=m_PcCostSpriteText || null!=m_PcCostIcon)
		{
			// Determine the cost for the option and whether or not to show them.
			string CostText = string.Empty;
			bool ControlEnabled = true;
			// The sale price replaces the regular PC cost while IsOnSale holds. It is rounded to a
			// whole number before formatting, e.g. 249.5 shows as "250" with "{0:N0}".
			if(null!=Option)
			{
				// Show PC cost
				CostText = string.Format(m_PcCostText,Mathf.RoundToInt((float)(Option.IsOnSale ? Option.PcSaleCost : Option.PcCost)));
				if(false==Option.IsParentUnlocked() || (HasOption && false==Option.IsRepeatable))
					ControlEnabled = false;
			}
			else
			{
				ControlEnabled = false;
			}
			
			// Submit cost to control if fond
			if(null!=m_PcCostSpriteText)
			{
				if(m_PcCostSpriteText.Text!=CostText)
					m_PcCostSpriteText.Text = CostText;
				QuavaVoAPIUtilities.SetControlAlpha(m_PcCostSpriteText.gameObject,ControlEnabled?m_EnabledControlAlpha:m_DisabledControlAlpha);
			}
			
			// Submit icon if found
			if(null!=m_PcCostIcon)
			{
				QuavaVoAPIUtilities.SetControlAlpha(m_PcCostIcon.gameObject,ControlEnabled?m_EnabledControlAlpha:m_DisabledControlAlpha);
			}
		}
	}
	
	/// UpdateItemOwnedIndicators()
	///
	/// Show or hide the owned indicators depending on whether or not the user owns the item.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemOwnedIndicators(Models.Option Option, bool HasOption)
	{
		// Go through all owned indicators
		foreach(GameObject OwnedIndicator in m_OwnedIndicators)
		{
			if(null!=OwnedIndicator)
			{
				// Null entries in the array are skipped.
				bool ShouldShow = HasOption;
				QuavaVoAPIUtilities.HideControl(OwnedIndicator,!ShouldShow);
			}
		}
	}
	
	/// UpdateItemNotOwnedIndicators()
	///
	/// Show or hide the not owned indicators depending on whether or not the user owns the item.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemNotOwnedIndicators(Models.Option Option, bool HasOption)
	{
		// Go through all not owned indicators
		foreach(GameObject NotOwnedIndicator in m_NotOwnedIndicators)
		{
			if(null!=NotOwnedIndicator)
			{
				bool ShouldShow = !HasOption;
				QuavaVoAPIUtilities.HideControl(NotOwnedIndicator,!ShouldShow);
			}
		}
	}
	
	/// UpdateItemCountText()
	///
	/// Shows the count of the number of items the user owns.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemCountText(Models.Option Option, bool HasOption)
	{
		// Display info if we have a count sprite
		if(null!=m_CountSpriteText)
		{
			// Display count if number is valid
			bool CanDisplay = false;
			// Only an override above zero replaces the owned count. An override of zero behaves
			// like no override.
			if(HasOption || m_CountOverride>0)
			{
				// Get count from whatever source we want.
				int Count = (m_CountOverride>0) ? m_CountOverride : Option.UserValues.Count;
				// A count of zero or less hides the text. Otherwise 3 shows as "x3".
				if(Count>0)
				{
					// Update sprite
					string CountText = "x" + Count.ToString();
					if(m_CountSpriteText.Text!=CountText)
						m_CountSpriteText.Text = CountText;
						
					// Make sure its displayable
					CanDisplay = true;
				}
			}
			
			// Show or hide as necessary
			QuavaVoAPIUtilities.HideControl(m_CountSpriteText.gameObject,!CanDisplay);
		}
	}
	
	/// UpdateItemTitleText()
	///
	/// Allows the subclasses to update the item title according to their specific rules.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	ParentOption	The parent option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemTitleText(Models.Option Option, Models.Option ParentOption, bool HasOption)
	{
		// Handle title
		if(null!=m_TitleSpriteText)
		{
			// Determine what title to use.
			string Title = string.Empty;
			if(null!=Option)
			{
				// Dragontier titles are built from the parent ID and the tier, and they need a
				// parent. Without one the title stays empty.
				if(Option.Type=="dragontier" && null!=ParentOption)
				{
					// Special case that uses the parent image and prepends the tier name to the item name. Localized through the text files.
					int TierLevel = QuavaVoAPIUtilities.GetTierFromOption(Option);
					Title = QuavaVoAPIUtilities.GetTieredName(ParentOption.OptionID,TierLevel,Localization.Locale.xx);
				}
				else if(Option.Type!="dragontier" && null!=Option.Name)
				{
					// Normal case uses the option name itself.  NOT LOCALIZED!
					Title = Option.Name;
				}
			}
			
			// Submit new text to text sprite that needs to change.
			if(null!=Option && m_TitleSpriteText.Text!=Title)
				m_TitleSpriteText.Text = Title;
			else if(null==Option)
			{
				// With no option the title reads "Unavailable", unless the item is always
				// available, in which case it is blank.
				if(false==m_AlwaysAvailable)
					m_TitleSpriteText.Text = "Unavailable";
				else
					m_TitleSpriteText.Text = string.Empty;
			}
		}
	}
	
	/// UpdateItemDescriptionText()
	///
	/// Allows the subclasses to update the item description according to their specific rules.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemDescriptionText(Models.Option Option, bool HasOption)
	{
		// Handle description
		if(null!=m_DescriptionSpriteText)
		{
			// Determine what description to display
			string Description = (null!=Option && null!=Option.Description) ? Option.Description : string.Empty;
			
			// Submit new text to text sprite that needs to change.
			if(m_DescriptionSpriteText.Text!=Description)
				m_DescriptionSpriteText.Text = Description;
		}
	}
	
	/// UpdateItemImage()
	///
	/// Allows the subclasses to update the item image according to their specific rules.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	ParentOption	The parent option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemImage(Models.Option Option, Models.Option ParentOption, bool HasOption)
	{
		// Handle image
		if(null!=m_WebImage)
		{
			// Determine what is the url for the image (assumed to be fully specified urls)
			if(null!=Option && Option.Type=="dragontier")
			{
				// Tries the passed parent first, then the option's own Parent. If neither has a
				// URL, the previous image is left in place.
				if(null!=ParentOption && false==string.IsNullOrEmpty(ParentOption.ImageUrl))
				{
					// Special case that uses the parent image
					m_WebImage.LoadImage(ParentOption.ImageUrl);
				}
				else if(null!=Option.Parent && false==string.IsNullOrEmpty(Option.Parent.ImageUrl))
				{
					// Special case that uses the parent image
					m_WebImage.LoadImage(Option.Parent.ImageUrl);
				}
			}
			else if(null!=Option && Option.Type!="dragontier")
			{
				// Normal case uses the option image itself
				if(false==string.IsNullOrEmpty(Option.ImageUrl))
				{
					// An empty URL leaves the previously loaded image in place.
					m_WebImage.LoadImage(Option.ImageUrl);
				}
			}
			else if(null==Option)
			{
				// Nullify current image
				m_WebImage.EndColor = Color.clear;
			}
		}
	}
	
	/// UpdateItemThumbnail()
	///
	/// Allows the subclasses to update the item thumbnail according to their specific rules.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	ParentOption	The parent option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemThumbnail(Models.Option Option, Models.Option ParentOption, bool HasOption)
	{
		// Handle thumbnail
		if(null!=m_WebThumbnail)
		{
			// Determine if have a thumbnail
			bool HaveThumbnail = false;
			// The fallback order is: the option's thumbnail, then its image. Either one is then
			// replaced by the parent's thumbnail or image when a parent applies.
			if(null!=Option)
			{
				// Determine what is the url for the thumbnail (assumed to be fully specified urls)
				string ThumbnailUrl = string.IsNullOrEmpty(Option.ThumbnailUrl) ? Option.ImageUrl : Option.ThumbnailUrl;
				if(Option.Type=="dragontier" && null!=ParentOption)
				{
					// Special case that uses the parent thumbnail
					ThumbnailUrl = string.IsNullOrEmpty(ParentOption.ThumbnailUrl) ? ParentOption.ImageUrl : ParentOption.ThumbnailUrl;
				}
				else if(Option.Type!="dragontier" && null!=Option.Parent)
				{
					// Special case that uses the parent thumbnail
					ThumbnailUrl = string.IsNullOrEmpty(Option.Parent.ThumbnailUrl) ? Option.Parent.ImageUrl : Option.Parent.ThumbnailUrl;
				}
				
				// Submit image to control
				if(false==string.IsNullOrEmpty(ThumbnailUrl))
				{
					// Only a non-empty URL counts. An empty one ends with the thumbnail cleared
					// below.
					m_WebThumbnail.LoadImage(ThumbnailUrl);
					HaveThumbnail = true;
				}
			}
			
			// Nullify current thumbnail if need be
			if(false==HaveThumbnail)
			{
				m_WebThumbnail.EndColor = Color.clear;
			}
		}
	}
	
	/// UpdateItemOtherControls()
	///
	/// Allows the subclasses to update other items according to their specific rules.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void UpdateItemOtherControls(Models.Option Option, bool HasOption)
	{
	}
	
	/// UpdateDisplay()
	///
	///	Updates the display.
	///
	///	@param	parentOptionID	The parent option id, or 0 if no parent.
	///
	protected virtual void UpdateDisplay(int parentOptionID)
	{
		// Determine whether we have this option to build methods.
		Models.Option Option = null;
		// Option can be set while HasOption is false, meaning the option exists but the user does
		// not own it. The two are checked separately throughout.
		bool HasOption = QuavaVoAPIUtilities.GetHasOption(m_OptionID, out Option);
		
		// Get parent option for update
		Models.Option ParentOption = null;
		// Only the title, image and thumbnail read ParentOption. When it is null, a dragontier
		// title stays empty and its image falls back to Option.Parent.
		QuavaVoAPIUtilities.GetHasOption(parentOptionID,out ParentOption);
		
		// See if the item should be hidden till the user is high enough level.
		if(0!=m_HideTillLevel)
		{
			// Get level from whatever source
			Models.UserRecord UserRecord = null;
			// The user record is filled in by whichever listener answers the broadcast. If none
			// answers, it stays null and the level gate is skipped.
			Messenger<Models.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref UserRecord);
			if(null!=UserRecord && UserRecord.Lvl<m_HideTillLevel)
			{
				// Below the required level the item is drawn exactly like a missing option,
				// through the branch below.
				Option = null;
				HasOption = false;
			}
		}
		
		// Update everything
		if(null!=Option)
		{
			// Update everything
			UpdateItemBuyButton(Option, HasOption);
			UpdateItemUseButton(Option, HasOption);
			UpdateCantBuyMask(Option, HasOption);
			UpdateItemIapCost(Option, HasOption);
			UpdateItemIgcCost(Option, HasOption);
			UpdateItemPcCost(Option, HasOption);
			UpdateItemOwnedIndicators(Option, HasOption);
			UpdateItemNotOwnedIndicators(Option, HasOption);
			UpdateItemCountText(Option, HasOption);
			UpdateItemTitleText(Option, ParentOption, HasOption);
			UpdateItemDescriptionText(Option, HasOption);
			UpdateItemImage(Option, ParentOption, HasOption);
			UpdateItemThumbnail(Option, ParentOption, HasOption);
		}
		else
		{
			// Update all except certain parts.
			UpdateItemIapCost(null, HasOption);
			UpdateItemIgcCost(null, HasOption);
			UpdateItemPcCost(null, HasOption);
			UpdateItemDescriptionText(null, HasOption);
			UpdateItemTitleText(null, ParentOption, HasOption);
			UpdateItemImage(null, ParentOption, HasOption);
			UpdateItemThumbnail(null, ParentOption, HasOption);
			// With no option, the buttons get m_AlwaysAvailable instead of HasOption. An
			// always-available item keeps its use button enabled. The buy button always hides,
			// because a null option forces the Hide behavior.
			UpdateItemUseButton(null, m_AlwaysAvailable);
			UpdateItemBuyButton(null, m_AlwaysAvailable);
			UpdateCantBuyMask(null, HasOption);
			// Owned and not-owned indicators are forced to the not-owned state, whatever HasOption
			// says.
			UpdateItemOwnedIndicators(null, false);
			UpdateItemNotOwnedIndicators(null, true);
		}
	}
	
	// Buy button
	
	/// GetCanBuyWithIap()
	///
	/// Determines whether there are sufficient funds to perform the IAP buy.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///	@return					True if can buy, false otherwise.
	///
	protected virtual bool GetCanBuyWithIap(Models.Option Option, bool HasOption)
	{
		// Can always attempt an IAP buy
		if(Option.IsPurchasableViaIap())
			return true;
		
		// Otherwise this item cannot be bought.
		return false;
	}
	
	/// GetCanBuyWithIgc()
	///
	/// Determines whether there are sufficient funds to perform the IGC buy.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///	@return					True if can buy, false otherwise.
	///
	protected virtual bool GetCanBuyWithIgc(Models.Option Option, bool HasOption)
	{
		// Make sure allowed to buy
		if(Option.IsPurchasableViaIgc())
		{
			// Get the user balance
			Models.UserRecord UserRecord = null;
			Messenger<Models.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref UserRecord);
			// A balance equal to the cost is enough. A missing user record means the item cannot
			// be bought.
			if(null!=UserRecord && UserRecord.IgcBalance >= Option.IgcCost)
			{
				return true;
			}
		}
		
		// Otherwise this item cannot be bought.
		return false;
	}
	
	/// GetCanBuyWithPc()
	///
	/// Determines whether there are sufficient funds to perform the PC buy.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///	@return					True if can buy, false otherwise.
	///	
	protected virtual bool GetCanBuyWithPc(Models.Option Option, bool HasOption)
	{
		// Make sure allowed to buy
		if(Option.IsPurchasableViaPc())
		{
			// Get the user balance
			Models.UserRecord UserRecord = null;
			Messenger<Models.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref UserRecord);
			// Uses the same sale-or-regular cost choice as the displayed PC price, so the shown
			// price and the balance check agree.
			if(null != UserRecord && UserRecord.PcBalance >= (Option.IsOnSale ? Option.PcSaleCost : Option.PcCost))
			{
				return true;
			}
		}
			
		// Otherwise this item cannot be bought.
		return false;
	}
	
	/// DisplayIapBuyConfirmationMessageBox()
	///
	/// Displays the message box to the user to allow the user to confirm the IAP buy.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void DisplayIapBuyConfirmationMessageBox(Models.Option Option, bool HasOption)
	{
		PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IAP;
		Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref Option.OptionID, ref currency);
	}
	
	/// DisplayIgcBuyConfirmationMessageBox()
	///
	/// Displays the message box to the user to allow the user to confirm the IGC buy.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void DisplayIgcBuyConfirmationMessageBox(Models.Option Option, bool HasOption)
	{
		PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IGC;
		Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref Option.OptionID, ref currency);
	}
	
	/// DisplayPcBuyConfirmationMessageBox()
	///
	/// Displays the message box to the user to allow the user to confirm the PC buy.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void DisplayPcBuyConfirmationMessageBox(Models.Option Option, bool HasOption)
	{
		PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.PC;
		Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref Option.OptionID, ref currency);
	}	

	/// DisplayInsufficientIapMessageBox()
	///
	/// Displays the message box to the user to alert the user that they have insufficient IAP funds for the IAP buy.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void DisplayInsufficientIapMessageBox(Models.Option Option, bool HasOption)
	{
		// Play effect
		BasicEffect.PlayEffect(gameObject, m_BuyFailureEffect, null, false, -2, false);
		
		// Prepare callback
		MonoBehaviour SelfScript = (MonoBehaviour)this;
		string MessageBoxName = m_InsufficientIapFundsMessageBoxName;
		// The message box calls back by this method name on SelfScript, so renaming
		// OnInsufficientIapFundsConfirmed breaks the callback.
		string TargetMethod = "OnInsufficientIapFundsConfirmed";
		string TargetParams = "";
		string Message = m_InsufficientIapFundsMessage;
		string Button1Text = "OK";
		
		// Submit for display
		Messenger<string,MonoBehaviour,string,string,string,string>.BroadcastToAllListeners("MessageBoxCustom", ref MessageBoxName, ref SelfScript, ref TargetMethod, ref TargetParams, ref Message, ref Button1Text);
	}
	
	/// DisplayInsufficientIgcMessageBox()
	///
	/// Displays the message box to the user to alert the user that they have insufficient IGC funds for the IGC buy.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void DisplayInsufficientIgcMessageBox(Models.Option Option, bool HasOption)
	{
		// Play effect
		BasicEffect.PlayEffect(gameObject, m_BuyFailureEffect, null, false, -2, false);
		
		// Prepare callback
		MonoBehaviour SelfScript = (MonoBehaviour)this;
		string MessageBoxName = m_InsufficientIgcFundsMessageBoxName;
		// The message box calls back by this method name on SelfScript, so renaming
		// OnInsufficientIgcFundsConfirmed breaks the callback.
		string TargetMethod = "OnInsufficientIgcFundsConfirmed";
		string TargetParams = "";
		string Message = m_InsufficientIgcFundsMessage;
		string Button1Text = "OK";
		
		// Submit for display
		Messenger<string,MonoBehaviour,string,string,string,string>.BroadcastToAllListeners("MessageBoxCustom", ref MessageBoxName, ref SelfScript, ref TargetMethod, ref TargetParams, ref Message, ref Button1Text);
	}
	
	/// DisplayInsufficientPcMessageBox()
	///
	/// Displays the message box to the user to alert the user that they have insufficient PC funds for the PC buy.
	///
	///	@param	Option			The option record, or null if not valid.
	///	@param	HasOption		Whether or not there is an option.
	///
	protected virtual void DisplayInsufficientPcMessageBox(Models.Option Option, bool HasOption)
	{
		// Play effect
		BasicEffect.PlayEffect(gameObject, m_BuyFailureEffect, null, false, -2, false);
		
		// Prepare callback
		MonoBehaviour SelfScript = (MonoBehaviour)this;
		string MessageBoxName = m_InsufficientPcFundsMessageBoxName;
		// The message box calls back by this method name on SelfScript, so renaming
		// OnInsufficientPcFundsConfirmed breaks the callback.
		string TargetMethod = "OnInsufficientPcFundsConfirmed";
		string TargetParams = "";
		string Message = m_InsufficientPcFundsMessage;
		string Button1Text = "OK";
		
		// Submit for display
		Messenger<string,MonoBehaviour,string,string,string,string>.BroadcastToAllListeners("MessageBoxCustom", ref MessageBoxName, ref SelfScript, ref TargetMethod, ref TargetParams, ref Message, ref Button1Text);
	}
	
	/// HandleBuyButton()
	///
	/// Handles the buy button action.
	///
	protected virtual void HandleBuyButton()
	{
		// Get the option
		Models.Option Option = null;
		bool HasOption = QuavaVoAPIUtilities.GetHasOption(m_OptionID,out Option);
		// Nothing happens for a missing option or for an owned item that cannot be bought again.
		// This matches the hidden buy button state.
		if(null==Option || (HasOption && false==Option.IsRepeatable))
			return;
		
		// Determine if we can buy using IAP.
		bool CanBuyIap = GetCanBuyWithIap(Option, HasOption);
		// All three checks run up front, but the branches below pick one currency in the fixed
		// order IAP, IGC, PC. An option purchasable several ways is always offered through the
		// first of these.
		bool CanBuyIgc = GetCanBuyWithIgc(Option, HasOption);
		bool CanBuyPc = GetCanBuyWithPc(Option, HasOption);
		
		// Buy IAP
		if(Option.IsPurchasableViaIap())
		{
			// Show message boxes as appropriate.
			if(true==CanBuyIap)
			{
				if(string.Empty!=m_ConfirmIapBuyMessageBoxName)
				{
					// Display IAP buy confirmation message box
					DisplayIapBuyConfirmationMessageBox(Option,HasOption);
				}
			}
			else
			{
				// In this class CanBuyIap always holds inside this branch. This insufficient-funds
				// path only runs when a subclass overrides GetCanBuyWithIap.
				if(string.Empty!=m_InsufficientIapFundsMessageBoxName)
				{
					// Display insufficient funds message box, OnInsufficientIapFundsConfirmed() will be invoked if confirmed
					DisplayInsufficientIapMessageBox(Option,HasOption);
				}
				else
				{
					// Fake confirm
					OnInsufficientIapFundsConfirmed();
				}
			}
		}
		// Buy IGC
		else if(Option.IsPurchasableViaIgc())
		{
			// Show message boxes as appropriate.
			if(true==CanBuyIgc)
			{
				if(string.Empty!=m_ConfirmIgcBuyMessageBoxName)
				{
					// Display IGC buy confirmation message box, OnIgcBuyConfirmed() will be invoked if confirmed
					DisplayIgcBuyConfirmationMessageBox(Option,HasOption);
				}
				else
				{
					// Acknowledge immediately
					OnIgcBuyConfirmed();
				}
			}
			else
			{
				if(string.Empty!=m_InsufficientIgcFundsMessageBoxName)
				{
					// Display insufficient funds message box, OnInsufficientIgcFundsConfirmed() will be invoked if confirmed
					DisplayInsufficientIgcMessageBox(Option,HasOption);
				}
				else
				{
					// Fake confirm
					OnInsufficientIgcFundsConfirmed();
				}
			}
		}		
		// Buy PC
		else if(Option.IsPurchasableViaPc())
		{
			// Show message boxes as appropriate.
			if(true==CanBuyPc)
			{
				if(string.Empty!=m_ConfirmIgcBuyMessageBoxName)
				{
					// Display PC buy confirmation message box, OnPcBuyConfirmed() will be invoked if confirmed
					DisplayPcBuyConfirmationMessageBox(Option,HasOption);
				}
				else
				{
					// Acknowledge immediately
					OnPcBuyConfirmed();
				}
			}
			else
			{
				if(string.Empty!=m_InsufficientIgcFundsMessageBoxName)
				{
					// Display insufficient funds message box, OnInsufficientPcFundsConfirmed() will be invoked if confirmed
					DisplayInsufficientPcMessageBox(Option,HasOption);
				}
				else
				{
					// Fake confirm
					OnInsufficientPcFundsConfirmed();
				}
			}
		}
	}
	
	// Buy button effects
	
	/// OnBought()
	///
	/// Invoked when something has been bought or given.
	/// Handles sending the bought message if needed.
	///	Handles incrementing when bought.
	///
	/// @param	Option	The option record.
	///
	protected virtual void OnBought(Models.Option Option)
	{
		// Play effect
		BasicEffect.PlayEffect(gameObject, m_BuySuccessEffect, null, false, -2, false);
		
		// Save option changes if needed
		QuavaVoAPIUtilities.IncrementOptionCount(m_OptionIdRedirectOnBuy!=-1 ? m_OptionIdRedirectOnBuy : m_OptionID, m_PurchaseCount);
		// The increment goes to m_OptionIdRedirectOnBuy unless it is -1. For example, redirect 12
		// on item 7 adds m_PurchaseCount to option 12. Saving runs only after the increment so the
		// new count is stored.
		QuavaVoAPIUtilities.SaveOptions();
		
		// Alert everyone about the bought item
		int OptionIdBought = m_OptionID;
		// The broadcast reports m_OptionID, not the redirect target, so listeners see the item
		// that was pressed.
		Messenger<int>.BroadcastToAllListeners("OptionStoreItemBought", ref OptionIdBought);
		
		// Update all store items because something might have changed.
		Messenger.BroadcastToAllListeners("UpdateOptionStoreItems");
	}
	
	/// OnIapBuyAttemptBegin()
	///
	/// Invoked when the buy process via IAP begins.
	///
	protected virtual void OnIapBuyAttemptBegin()
	{
		// Bring in ticker
		if(null!=m_PurchasingIapPanel)
		{
			m_PurchasingIapPanel.BringIn();
		}
	}
	
	/// OnIapBuyAttemptDone()
	///
	/// Invoked when the buy process via IAP has ended.
	///
	protected virtual void OnIapBuyAttemptDone()
	{
		// Remove ticker
		if(null!=m_PurchasingIapPanel)
		{
			// This is called from the failed, cancelled and succeeded paths, so the ticker closes
			// on every outcome.
			m_PurchasingIapPanel.Dismiss();
		}
	}
	
	/// DisplayIapFailureMessageBox()
	///
	/// Displays the message box for an IAP failure.
	///
	protected virtual void DisplayIapFailureMessageBox()
	{
		// Play effect
		BasicEffect.PlayEffect(gameObject, m_BuyFailureEffect, null, false, -2, false);
		
		// Prepare callback
		MonoBehaviour SelfScript = (MonoBehaviour)this;
		string MessageBoxName = m_IapFailureMessageBoxName;
		string TargetMethod = "";
		string Message = "";
		
		// Submit for display
		Messenger<string,MonoBehaviour,string,string>.BroadcastToAllListeners("MessageBox", ref MessageBoxName, ref SelfScript, ref TargetMethod, ref Message);
	}
	
	/// OnIapBuyFailed()
	///
	/// Invoked when the buy process via IAP has failed.
	///	This could be for multiple reasons like there as a problem with itunes or the transaction was canceled.
	///
	/// @param	Error	The error.
	///
	protected virtual void OnIapBuyFailed(string Error)
	{
		// Play effect
		BasicEffect.PlayEffect(gameObject, m_BuyFailureEffect, null, false, -2, false);
		
		// Stop ticker
		OnIapBuyAttemptDone();
		
		// Output details
		Debug.LogError("====== IAP FAILED: " + Error);
		
		// Display the failure message box
		if(string.Empty!=m_IapFailureMessageBoxName)
		{
			// An empty box name skips the message box, but the failure effect above still plays.
			DisplayIapFailureMessageBox();
		}
	}
	
	/// OnIapBuyCancelled()
	///
	/// Invoked when the buy process via IAP has been canceled.
	///
	/// @param	Error	The error.
	///
	protected virtual void OnIapBuyCancelled(string Error)
	{
		// Stop ticker
		OnIapBuyAttemptDone();
	}


	/// OnIapBought()
	///
	/// Invoked when the buy process via IAP has succeeded.
	///
	/// @param	ProductID	The ProductID that was purchased.
	///
	protected virtual void OnIapBought(string ProductID)
	{
		// Stop ticker
		OnIapBuyAttemptDone();

		// Make sure its right product
		if(ProductID == GetProductID())
		{
			// Get the option
			Models.Option Option = null;
			// Reached only when the product matches this item. Results for other products fall
			// through, though the ticker was already dismissed for them.
			QuavaVoAPIUtilities.GetOption(m_OptionID,out Option, Localization.Locale.xx);
			if(null != Option)
			{
				// Tell ourselves about the buy
				OnBought(Option);
			}
		}
	}
	
	/// OnIgcBought()
	///
	/// Invoked when the buy process via IGC has succeeded.
	/// 
	/// @param	Option	The option record.
	///
	protected virtual void OnIgcBought(Models.Option Option)
	{
		// Tell ourselves about the buy
		OnBought(Option);
	}
	
	/// OnIgcBuyConfirmed()
	///
	/// Invoked when the buy process via IGC has been confirmed and should occur.
	///
	protected virtual void OnIgcBuyConfirmed()
	{
		// Get the option
		Models.Option Option = null;
		QuavaVoAPIUtilities.GetOption(m_OptionID,out Option, Localization.Locale.xx);
		if(null!=Option)
		{
			// All currently only support IGC and are always successful
			OnIgcBought(Option);
		}
	}
	
	/// OnIgcBuyCanceled()
	///
	/// Invoked when the buy process via IGC has been be canceled by the user.
	///
	protected virtual void OnIgcBuyCanceled()
	{
	}

	/// OnPcBought()
	///
	/// Invoked when the buy process via PC has succeeded.
	/// 
	/// @param	Option	The option record.
	///
	protected virtual void OnPcBought(Models.Option Option)
	{
		// Tell ourselves about the buy
		OnBought(Option);
	}
	
	/// OnPcBuyConfirmed()
	///
	/// Invoked when the buy process via PC has been confirmed and should occur.
	///
	protected virtual void OnPcBuyConfirmed()
	{
		// Get the option
		Models.Option Option = null;
		QuavaVoAPIUtilities.GetOption(m_OptionID, out Option, Localization.Locale.xx);
		if(null != Option)
		{
			// All are currently successfull
			OnPcBought(Option);
		}
	}

	/// OnPcBuyCanceled()
	///
	/// Invoked when the buy process via PC has been be canceled by the user.
	///
	protected virtual void OnPcBuyCanceled()
	{
	}
	
	/// OnInsufficientIapFundsConfirmed()
	///
	/// Invoked when the user confirms that they have insufficient IAP funds.
	///
	protected virtual void OnInsufficientIapFundsConfirmed()
	{
	}
	
	/// OnInsufficientIgcFundsConfirmed()
	///
	/// Invoked when the user confirms that they have insufficient IGC funds.
	///
	protected virtual void OnInsufficientIgcFundsConfirmed()
	{
	}
	
	/// OnInsufficientPcFundsConfirmed()
	///
	/// Invoked when the user confirms that they have insufficient PC funds.
	///
	protected virtual void OnInsufficientPcFundsConfirmed()
	{
	}
	
	// Use button effects
	
	/// OnUsed()
	///
	/// Invoked when something has been used.
	/// Handles sending the used message if needed.
	///
	/// @param	Option	The option record.
	///
	protected virtual void OnUsed(Models.Option Option)
	{
		// Update all store items because something might have changed.
		Messenger.BroadcastToAllListeners("UpdateOptionStoreItems");
	}
	
	/// HandleUseButton()
	///
	/// Handles the use button action.
	///
	protected virtual void HandleUseButton()
	{
		// Get the option
		Models.Option Option = null;
		// Using requires an owned option. A missing or unowned option makes the press a no-op.
		bool HasOption = QuavaVoAPIUtilities.GetHasOption(m_OptionID,out Option);
		if(null==Option || false==HasOption)
			return;
		
		// Take the appropriate action
		if(AttemptToUse())
		{
			// The store-wide refresh is broadcast only when AttemptToUse succeeds.
			OnUsed(Option);
		}
	}
	
	/// OnUpdateOptionStoreItems()
	///
	/// Invoked when all option items are told to update.
	/// Updates everything for this store item.
	///
	private void OnUpdateOptionStoreItems()
	{
		// A store-wide refresh passes no parent (0), so dragontier items fall back to their own
		// Parent for images.
		UpdateDisplay(0);
	}
	
	/// OnUpdateOptionStoreItem()
	///
	/// Invoked when a particular option item is told to update.
	/// Updates everything for this store item if the IDs match.
	///
	private void OnUpdateOptionStoreItem(ref int OptionID, ref int ParentOptionID)
	{
		// Only the item whose ID matches refreshes, using the supplied parent for dragontier
		// titles and images.
		if(m_OptionID==OptionID)
			UpdateDisplay(ParentOptionID);
	}
	
	/// OnLoadOptionsComplete()
	///
	/// Tells everything for this store item to update the display when options load.
	///
	private void OnLoadOptionsComplete()
	{
		// Same as a store-wide refresh: no parent (0).
		UpdateDisplay(0);
	}
	
	// Helpers
	
	/// GetProductID()
	///
	/// Gets the ProductID used for the option
	///
	/// @return		ProductID
	///
	private string GetProductID()
	{
		// Plain concatenation, so a prefix of "store_" with option 42 gives "store_42". A purchase
		// result only matches when this string equals the product ID exactly.
		return m_IapIdPrefix + m_OptionID;
	}
}
