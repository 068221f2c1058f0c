using UnityEngine;
using QuavaVo.Localization;
using QuavaVoAPIModels;

/// <summary>
/// This script handles the UI logic of the random pack reveal.
/// </summary>
public class RandomPackReveal : PanelUtility
{
    public int m_DragonPackOptionID = -1;
    public int m_WeaponPackOptionID = -1;
    public PanelPackThumbnail.PackType m_PackType = PanelPackThumbnail.PackType.SHIP;
    public SpriteText m_DragonPackRemainingCount = null;
    public SpriteText m_WeaponPackRemainingCount = null;
    public SpriteText m_ClickToOpenText = null;
    public RandomPackItem[] m_Slots = null;
    public GameObject[] m_HideableUI = null;
    public GameObject[] m_HideWhenHatchingAvailable = null;
    public GameObject m_UnopenedPackGraphic = null;
    public SpriteText m_PackCostIgc = null;
	public SpriteText m_PackCostIap = null;
    public SpriteText m_PackCostPc = null;
	public string m_UnopenedPackObjectHandle = "DragonEggClump";
    public UIButton m_HatchButton = null;
    public UIButton m_DoneHatchingButton = null;
    private bool m_WaitingForOpenPackContents = false;
    private int m_PackItemsRemainingForOpen = 0;
    private bool m_Started = false;


    /// <summary>
    /// OnEnable sets up the event listeners for this panel
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
        Messenger<int>.AddListener(gameObject, "IsWaitingForOpenPackContents", OnIsWaitingForOpenPackContents);
        Messenger<PanelPackThumbnail.PackType>.AddListener(gameObject, "ShowPackPanel", OnShowPackPanel);
        Messenger<PanelPackThumbnail.PackType>.AddListener(gameObject, "HideAllPackPanels", OnHidePackPanel);
        Messenger<PanelPackThumbnail.PackType>.AddListener(gameObject, "OnOpenedPackItem", OnOpenedPackItem);
    }


    /// <summary>
    /// OnDisable takes down the event listeners for this, when the panel is turned off
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnOptionUpdate);
        Messenger<int>.RemoveListener(gameObject, "IsWaitingForOpenPackContents", OnIsWaitingForOpenPackContents);
        Messenger<PanelPackThumbnail.PackType>.RemoveListener(gameObject, "ShowPackPanel", OnShowPackPanel);
        Messenger<PanelPackThumbnail.PackType>.RemoveListener(gameObject, "HideAllPackPanels", OnHidePackPanel);
        Messenger<PanelPackThumbnail.PackType>.RemoveListener(gameObject, "OnOpenedPackItem", OnOpenedPackItem);
    }


    /// <summary>
    /// Start hooks up and initializes this panel
    /// </summary>
    public override void Start()
    {
        // Start can run early from OnShowPackPanel, so this guard keeps the setup from running
        // twice.
        if (m_Started)
            return;
        m_Started = true;

        base.Start();

        // An inspector-assigned graphic wins. The handle is fetched only when none is assigned.
        if ((null == m_UnopenedPackGraphic) && (false == string.IsNullOrEmpty(m_UnopenedPackObjectHandle)))
        {
            m_UnopenedPackGraphic = ObjectFetcher.Fetch(m_UnopenedPackObjectHandle);
        }

        // Turn off the Done Hatching button
        if (null != m_DoneHatchingButton)
        {
            Utilities.HideAllRecursively(m_DoneHatchingButton.gameObject, true);
        }

        // Turn off the Hatch button
        if (null != m_HatchButton)
        {
            Utilities.HideAllRecursively(m_HatchButton.gameObject, true);
        }

        // Update the remaining count value
        UpdateCount(GetPackRemainingCount());
        UpdatePackPrices();
    }


    /// <summary>
    /// Close the panel
    /// </summary>
    private void CloseButtonPressed()
    {
        Dismiss();
    }


    /// <summary>
    /// Dismiss the panel
    /// </summary>
    private void OnDismiss()
    {
        Dismiss();
    }

	public override void OnDismissStart(EZTransition EZTFinished)
	{
		base.OnDismissStart (EZTFinished);
		// Clearing the flag makes OnOptionUpdate ignore option updates that arrive after the panel
		// leaves.
		m_WaitingForOpenPackContents = false;
		string val = "all";
		// "all" clears every reveal slot of this pack type.
		Messenger<string, PanelPackThumbnail.PackType>.
			BroadcastToAllListeners("OnClearRandomPackItem", ref val, ref m_PackType);

		// This pairs with the false broadcast in OnShowPackPanel for weapon packs.
		if (PanelPackThumbnail.PackType.WEAPON == m_PackType)
		{
			bool bShow = true;
			Messenger<bool>.BroadcastToAllListeners("HephIsShowing", ref bShow);
		}

		ShowUnopenedPackGraphic(false);
	}


	/// <summary>
	/// Open a dragon pack
	/// </summary>
	private void OnOpenDragonPack()
    {
        // Use an option
		int extraData = 0;
		// No slots are filled here. The items are placed by OnOptionUpdate when the server reports
		// positive count deltas.
		Messenger<int, int>.BroadcastToAllListeners("EndAPI:UseOption", ref m_DragonPackOptionID, ref extraData);
        // Do not init any pack items, just wait for the callback to
        // OnOptionUpdate with positive count indiciating
        // that we just got some stuff.
        m_PackItemsRemainingForOpen = 0;
        m_WaitingForOpenPackContents = true;

        // Disable the Hatch button (replace it immediately) 
        if (null != m_HatchButton)
            Hide(m_HatchButton.gameObject, true);

		ShowUnopenedPackGraphic(false);
    }


    /// <summary>
    /// Open a weapon pack
    /// </summary>
    private void OnOpenWeaponPack()
    {
        // Use an option
		int extraData = 0;
		Messenger<int, int>.BroadcastToAllListeners("EndAPI:UseOption", ref m_WeaponPackOptionID, ref extraData);
        // Do not init any pack items, just wait for the callback to
        // OnOptionUpdate with positive count indiciating
        // that we just got some stuff.
        m_PackItemsRemainingForOpen = 0;
        m_WaitingForOpenPackContents = true;

        // Disable the Hatch button (replace it immediately) 
        if (null != m_HatchButton)
            Hide(m_HatchButton.gameObject, true);

		ShowUnopenedPackGraphic(false);
    }

    /// <summary>
    /// Pressed purchase with IGC
    /// </summary>
    private void OnPurchaseDragonsPressed_IGC()
    {
        DoPurchaseDialog(m_DragonPackOptionID, PurchaseDialogListener.Currency.IGC);
    }


    private void OnPurchaseDragonsPressed_IAP()
	{
		DoPurchaseDialog(m_DragonPackOptionID, PurchaseDialogListener.Currency.IAP);
	}


	/// <summary>
	/// Pressed purchase with premium currency
	/// </summary>
	private void OnPurchaseDragonsPressed_PC()
    {
        DoPurchaseDialog(m_DragonPackOptionID, PurchaseDialogListener.Currency.PC);
    }


    /// <summary>
    /// Pressed purchase with IGC
    /// </summary>
    private void OnPurchaseWeaponsPressed_IGC()
    {
        DoPurchaseDialog(m_WeaponPackOptionID, PurchaseDialogListener.Currency.IGC);
    }


    private void OnPurchaseWeaponsPressed_IAP()
	{
		DoPurchaseDialog(m_WeaponPackOptionID, PurchaseDialogListener.Currency.IAP);
	}

	/// <summary>
	/// Pressed purchase with premium currency
	/// </summary>
	private void OnPurchaseWeaponsPressed_PC()
    {
        DoPurchaseDialog(m_WeaponPackOptionID, PurchaseDialogListener.Currency.PC);
    }

    private void DoPurchaseDialog(int OptionID, PurchaseDialogListener.Currency currency)
    {
        Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref OptionID, ref currency);
        // Setting the flag means that when the bought pack's count rises, OnOptionUpdate opens one
        // pack automatically.
        m_WaitingForOpenPackContents = true;
    }


    /// <summary>
    /// Done hatching pressed!
    /// </summary>
    private void OnDoneHatchingPressed()
    {
        // Show the ui we were hiding
        HideHideableUI(false);
		// Reshowing the panel clears the slots and restores the hatch button for the next pack.
		OnShowPackPanel(ref m_PackType);

		Messenger<PanelPackThumbnail.PackType>.BroadcastToAllListeners("OnDoneHatching", ref m_PackType);

	    // The flag is cleared so that later count changes do not trigger another automatic open.
	    m_WaitingForOpenPackContents = false;
    }


    /// <summary>
    /// OnOptionUpdate.  Called when we open a pack
    /// </summary>
    /// <param name="optionList">UpdateList of options from the server</param>
    private void OnOptionUpdate(ref UserOptionUpdateList optionList)
    {
        // Update the remaining count value
        UpdateCount(GetPackRemainingCount());

        // Check for the response to the open pack request
        if (m_WaitingForOpenPackContents == true)
        {
			// This is set when the pack of this panel's own type gained count, for example after a
			// purchase.
			bool bShowUnopenedPack = false;
            // Iterate through any items that came back 
            int numItems = optionList.Updates.Count;
            for (int nItem = 0; nItem < numItems; nItem++)
            {
                int delta = optionList.Updates[nItem].CountDelta;
                // Skip items with a change of <= 0
                if (delta <= 0)
                    continue;

                // Init items with gain of >= 1
                int optionId = optionList.Updates[nItem].UserOption.OptionID;
                int parentOptionId = optionList.Updates[nItem].UserOption.ParentOptionID;

                // Check that it is not the pack we just opened
                if ((optionId == m_DragonPackOptionID) ||
                    (optionId == m_WeaponPackOptionID))
                {
                    // A gain on the other pack type's option is skipped without triggering an
                    // open.
                    if (((PanelPackThumbnail.PackType.SHIP == m_PackType) && (optionId == m_DragonPackOptionID)) ||
                        ((PanelPackThumbnail.PackType.WEAPON == m_PackType) && (optionId == m_WeaponPackOptionID)))
                    {
                        bShowUnopenedPack = true;
                    }
                    continue;
                }

                // Add drones and weapons at end
                for (int nCount = 0; nCount < delta; nCount++)
                {
                    // The count of placed items is also the next slot index. Spot names are
                    // 1-based, so with 2 items placed the next target is "dragonspot3" or
                    // "weaponspot3".
                    if (m_PackItemsRemainingForOpen < m_Slots.Length)
                    {
                        // Check to see if a pack item will accept these options                        
                        bool bAccepted = false;
						string receivingPanel = (PanelPackThumbnail.PackType.SHIP == m_PackType) ? "dragonspot" : "weaponspot";
						receivingPanel += (m_PackItemsRemainingForOpen+1).ToString();
						Messenger<string, int, int, bool>.
							BroadcastToAllListeners("OnInitRandomPackItem", ref receivingPanel,
                                                                       ref optionId, ref parentOptionId, ref bAccepted);
						if (bAccepted)
						{
							m_PackItemsRemainingForOpen++;
						}
                        else
                        {
                            // If no listener accepts the item, the rest of this option's delta is
                            // dropped and the loop moves to the next update.
                            break;
                        }
                    }
                    else
                    {
                        // Nothing more we can do.  If anything is left over in optionList
                        // it will just stop displaying.
                        break;
                    }
                }
            }

            // Hide certain panels
            if (m_PackItemsRemainingForOpen > 0)
            {
                // The surrounding UI and the click prompt change only when at least one item was
                // placed.
                HideHideableUI(true);
                if (m_ClickToOpenText != null)
				    Hide(m_ClickToOpenText.gameObject, false);				
            }

			// A pack is opened automatically only when the own pack gained count and nothing was
			// placed. Opening sends UseOption again and leaves the flag set, so the results come
			// back through this method.
			if (bShowUnopenedPack && m_PackItemsRemainingForOpen <= 0)
			{
				if (PanelPackThumbnail.PackType.SHIP == m_PackType)
				{
					OnOpenDragonPack();				
				}
				else if (PanelPackThumbnail.PackType.WEAPON == m_PackType)
				{
					OnOpenWeaponPack();				
				}
			}
        }
    }

    /// <summary>
    /// OnIsWaitingForOpenPackContents
    /// </summary>
    /// <param name="numWaiting">Number of panels waiting for open pack contents</param>
    private void OnIsWaitingForOpenPackContents(ref int numWaiting)
    {
        if (m_WaitingForOpenPackContents == true)
        {
            // Every waiting panel adds one, so the caller receives the total across panels.
            numWaiting += 1;
        }
    }


    /// <summary>
    /// OnShowPackPanel
    /// </summary>
    private void OnShowPackPanel(ref PanelPackThumbnail.PackType type)
    {
        // All pack panels receive this message, and only the one with the matching type reacts.
        if (type != m_PackType)
            return;

        // The message can arrive before Unity has called Start, so the setup runs here first.
        if (!m_Started)
            Start();

		if (PanelPackThumbnail.PackType.WEAPON == type)
		{
			bool bShow = false;
			Messenger<bool>.BroadcastToAllListeners("HephIsShowing", ref bShow);
		}

		string val = "all";
		Messenger<string, PanelPackThumbnail.PackType>.
			BroadcastToAllListeners("OnClearRandomPackItem", ref val, ref type);

		// Make sure click to open message is hidden
		if (m_ClickToOpenText != null)
			Hide(m_ClickToOpenText.gameObject, true);

		// Do not show the Done hatching button
        if (null != m_DoneHatchingButton)
            Hide(m_DoneHatchingButton.gameObject, true);

        // Make sure hatch button is hidden if packs remaining == 0
        int nPacksRemaining = GetPackRemainingCount();
        // The hatch button stays hidden while no packs are left.
        if (null != m_HatchButton)
            Hide(m_HatchButton.gameObject, (nPacksRemaining <= 0));

        // Things that are *supposed* to be hidden if pack count > 0
        if (null != m_HideWhenHatchingAvailable)
        {
            for (int nUI = 0; nUI < m_HideWhenHatchingAvailable.Length; nUI++)
            {
                // These are the inverse of the hatch button: they are hidden while at least one
                // pack remains.
                Hide(m_HideWhenHatchingAvailable[nUI], (nPacksRemaining > 0));
            }
        }

        // Set remaining count
        UpdateCount(nPacksRemaining);

		// Set models to an unopened pack status
		ShowUnopenedPackGraphic(true);
		BringIn();
    }


    /// <summary>
    /// OnHidePackPanel
    /// </summary>
    private void OnHidePackPanel(ref PanelPackThumbnail.PackType type)
    {
        if (type != m_PackType)
            return;

        Dismiss();

		// Make sure click to open message is hidden
		if (m_ClickToOpenText != null)
			Hide(m_ClickToOpenText.gameObject, true);
	}

    /// <summary>
    /// OnOpenedPackItem
    /// </summary>
    private void OnOpenedPackItem(ref PanelPackThumbnail.PackType type)
    {
        if (type != m_PackType)
            return;

        // Decrement this count
        m_PackItemsRemainingForOpen--;

        // Do we show the Done hatching button?
        if (m_PackItemsRemainingForOpen <= 0)
        {
            // The count is clamped at zero in case more opened messages arrive than items were
            // placed.
            m_PackItemsRemainingForOpen = 0;
            if (m_DoneHatchingButton != null)
                Hide(m_DoneHatchingButton.gameObject, false);
            if (m_ClickToOpenText != null)
                Hide(m_ClickToOpenText.gameObject, true);
        }
    }


    /// <summary>
    /// Hide the object
    /// </summary>
    private void Hide(GameObject go, bool hide)
    {
        if (null != go)
        {
            Utilities.HideAllRecursively(go, hide);
        }
    }


    /// <summary>
    /// Hide the HideableUI
    /// </summary>
    private void HideHideableUI(bool hide)
    {
        if (null != m_HideableUI)
        {
            for (int nUI = 0; nUI < m_HideableUI.Length; nUI++)
            {
                Hide(m_HideableUI[nUI], hide);
            }
        }
    }


    /// <summary>
    /// ShowUnopenedPackGraphic
    /// </summary>
    /// <param name="show"></param>
    private void ShowUnopenedPackGraphic(bool show)
    {
        if (null != m_UnopenedPackGraphic)
        {
            for (int nChild = 0; nChild < m_UnopenedPackGraphic.transform.childCount; nChild++)
            {
                // Only the children are toggled, and the root object stays active.
                m_UnopenedPackGraphic.transform.GetChild(nChild).gameObject.SetActive(show);
            }
        }
    }


    /// <summary>
    /// GetPackRemainingCount
    /// </summary>
    /// <returns></returns>
    private int GetPackRemainingCount()
    {
        UserOption option = null;
        if (PanelPackThumbnail.PackType.SHIP == m_PackType)
            Messenger<int, UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref m_DragonPackOptionID, ref option);
        else if (PanelPackThumbnail.PackType.WEAPON == m_PackType)
            Messenger<int, UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref m_WeaponPackOptionID, ref option);

        // When no listener supplies the option, the count reads as 0.
        return (null == option) ? 0 : option.Count;
    }


    /// <summary>
    /// Update the remaining count
    /// </summary>
    /// <param name="packsRemaining"></param>
    private void UpdateCount(int packsRemaining)
    {
        // Update the remaining count value
        if ((PanelPackThumbnail.PackType.SHIP == m_PackType) && (null != m_DragonPackRemainingCount))
        {
            m_DragonPackRemainingCount.Text = packsRemaining.ToString();
        }
        else if ((PanelPackThumbnail.PackType.WEAPON == m_PackType) && (null != m_WeaponPackRemainingCount))
        {
            m_WeaponPackRemainingCount.Text = packsRemaining.ToString();
        }
    }


    /// <summary>
    /// Show the current prices of the packs in IGC (and the IGC string) and IAP (and the IAP string)
    /// </summary>
    private void UpdatePackPrices()
	{
		QuavaVo.Localization.Locale locale = QuavaVo.Localization.Locale.xx;
		QuavaVoAPIModels.Option option;
        // If the option is not available yet, this retries on a later frame and keeps retrying
        // until it succeeds.
        if (!QuavaVoAPIUtilities.GetOption(m_PackType == PanelPackThumbnail.PackType.SHIP ? m_DragonPackOptionID : m_WeaponPackOptionID, out option, locale))
        {
            Invoke("UpdatePackPrices", 0.0f);
            return;
        }

		// Fetch premium currenty pack price - take into account sale price as needed
		double pc = option.IsOnSale ? option.PcSaleCost : option.PcCost;

        // Set the text
		Utilities.UpdateTextOnParentAndChildren(m_PackCostIap, LocalizationManager.GetLocalizedPrice(option.IapCost));
		// "N0" gives whole numbers with group separators in the current culture, for example 12500
		// becomes "12,500".
		Utilities.UpdateTextOnParentAndChildren(m_PackCostIgc, option.IgcCost.ToString("N0"));
		Utilities.UpdateTextOnParentAndChildren(m_PackCostPc, pc.ToString("N0"));
	}

}
