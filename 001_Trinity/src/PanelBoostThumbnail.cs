/*
 * A thumbnail for one boost, chosen by boostIndex, that can be equipped into a boost slot. Start
 * loads the boost info, then ownership, developer status, lobby state, countdown lock, hover and
 * equipped matches arrive through Messenger listeners. Each change sets controlsAreDirty, and
 * LateUpdate then runs RefreshControls once to redraw the slot frame, lock overlay and cost text.
 * OnBoostClicked writes the boost into the shared static slot. Without directSelectionMode it then
 * alternates between two slots; in direct mode it closes the enclosing panel. Hover is confirmed
 * by raycasting the main button's collider.
 */
using UnityEngine;

public class PanelBoostThumbnail : PanelUtility
{
    /// <summary>
    /// Static, so every thumbnail shares it; a JoinedLobbyRoom message resets it to 0, and
    /// SetCurrentSlot sets it from outside.
    /// </summary>
    private static int currentSlot = 0; // i know it's lame, but we don't have any other way to save data from one panel to another, and switching the game to an observer pattern at this point is lame
    
    /// <summary>
    /// True: a chosen boost goes into currentSlot without advancing it, and the enclosing panel is
    /// dismissed. False: slots alternate between 0 and 1.
    /// </summary>
    public bool directSelectionMode = true;


	public UIButton			buttonMain;
	public UIButton			buttonMiniIcon;
	public UIButton			buttonMoreInfo;
	public SpriteText		textSelectedSlotNumber;
	
	public PackedSprite		bgFrame;
	public SpriteRoot		selectedSlotFrame;
	
	public GameObject		boostThumbnailPrefab;
	
	public WebUIImage		webThumbnail;
	
	public GameObject       m_BuyButton;
    public SpriteText       m_BuyCostText;
    public SpriteText       m_BoostDescriptionText;
    
	private BoostListUI.SBoostInfo boostPrefab;
	
	private GameObject									boostThumbnail;
	
	public int											boostIndex = -1;
	public bool											devsIgnoreLevelReq = true;
	public bool											devsIgnoreComingSoon = true;

	public bool											isComingSoon;
	
	public Color										frameColorUnselected;
	public Color										frameColorSelected;
	public Color										frameColorHover;

    public bool                                         blockRollover; // after "buying" a boost, prevents mouse rollover from graying it out again
	
	
	private bool										controlsAreDirty = true; // used to decide when to call RefreshControls
	
	private bool										isSelected;
	private bool										isDev;
	private bool										isOwned;
	private	bool										isMouseOver;
    private bool                                        isInLobbyRoom;
	private bool										isLocked;
    private int                                         m_NumOwned;
    private int                                         m_NumEquipped;
    /// <summary>
    /// Stays -1 until SetPCCost; it is shown as text verbatim and compared with the PC balance
    /// before buying.
    /// </summary>
    private int costToBuyWithPC = -1;
	
	public bool											isMobile;
	
	public PackedSprite overlayLocked;
	
	/// <summary>
	/// Lets OnEnable and OnDisable add and remove the listeners once each, even if OnEnable runs
	/// twice.
	/// </summary>
	private bool	objIsEnabled;



	// Use this for initialization
	public override void Start() {
		base.Start();
		
		// Has to run before RefreshStatus and RefreshControls, which both read boostPrefab.
		LoadBoost();
			
		// force an update when the player info is available
		bool isUserLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref isUserLoaded);
		// If the user isn't loaded yet, ownership waits for the EndAPI user-info messages handled
		// by OnLoadUserInfo.
		if (isUserLoaded)
		{
			RefreshStatus();
		}
		
		
		// force an update of the lobby room status
		bool isInLobby = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
		if (isInLobby)
		{
			// Runs only when already in the lobby; it also resets the shared currentSlot to 0.
			OnJoinedLobbyRoom(ref isInLobby);
		}
		
		
		if (null != buttonMain)
        {
			// Both buttons feed the same hover logic.
			buttonMain.AddInputDelegate(OnMainButtonInputDelegate);
        }
		
		if (null != buttonMiniIcon)
        {
			buttonMiniIcon.AddInputDelegate(OnMainButtonInputDelegate);
        }
	}
	
	public override void OnEnable()
	{
		if (!objIsEnabled)
		{
			// OnEnable is also called OnAwake, so we have to make sure it's not called a second time after manually calling it in Start
			objIsEnabled = true; 
			
			base.OnEnable();
			Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool, bool, float>.AddListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
            Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
            Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
            Messenger<int[], bool>.AddListener(gameObject, MsgKeys.SetBoostsSelection, OnSetBoostsSelection);
            Messenger<int>.AddListener(gameObject, "AutoSelectedBoost", OnAutoSelectedBoost);

			controlsAreDirty = true;
		}
	}
	
	public override void OnDisable() {
		if (objIsEnabled)
		{
			objIsEnabled = false;
			base.OnDisable();
			Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool, bool, float>.RemoveListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
            Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
            Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
            Messenger<int[], bool>.RemoveListener(gameObject, MsgKeys.SetBoostsSelection, OnSetBoostsSelection);
            Messenger<int>.RemoveListener(gameObject, "AutoSelectedBoost", OnAutoSelectedBoost);
		}
	}
	
	void FixedUpdate()
	{
		
		// Checked every physics step, so hover ends once the pointer leaves the main button's
		// collider, even if no MOVE_OFF reaches the delegate.
		if (isMouseOver)
		{
			// make sure the mouse is still over this button
			CheckIfMouseExited();
		}
	}

	void LateUpdate()
	{
        
		// However many handlers set the flag during a frame, the redraw runs at most once per
		// frame.
		if (controlsAreDirty)
		{
			// check if the mouse is no longer over this button
			if (isMouseOver)
			{
				CheckIfMouseExited();
			}
			
			RefreshControls();
		}
	}

	public void OnMainButtonInputDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
		{
			// blockRollover stops only MOVE from starting a hover; a hover already running can
			// still end through the raycast check.
			if (!isMouseOver && !blockRollover)
            {
				OnMouseEnter();
            }
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
		{
			if (isMouseOver)
            {
				// MOVE_OFF does not end the hover by itself; the raycast check keeps it while the
				// pointer is still over the main button's collider.
				CheckIfMouseExited();
            }
		}
	}
	
	public void OnMouseEnter()
	{
		isMouseOver = true;
		
        ShowOrHideControlsBasedOnMouseOver();
		// PanelBoostsDetails fills its name and description from this info; the null sent on exit
		// leaves its text unchanged.
		Messenger<BoostListUI.SBoostInfo>.BroadcastToAllListeners("MouseOverBoost", ref boostPrefab);
	}

	public void OnMouseExit()
	{
		isMouseOver = false;
		
	    ShowOrHideControlsBasedOnMouseOver();
		
		BoostListUI.SBoostInfo nullObj = null;
		Messenger<BoostListUI.SBoostInfo>.BroadcastToAllListeners("MouseOverBoost", ref nullObj);
	}
	
	private void OnJoinedLobbyRoom(ref bool entered)
	{
		// Runs on both entering and leaving, and clears selection, lock and the equipped count.
		currentSlot = 0;
		isInLobbyRoom = entered;
		isLocked = false;
		isSelected = false;
        controlsAreDirty = true;
        m_NumEquipped = 0;
	}
	
	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		// The lock follows Active only while ImminentLaunch is true. For example, (true, true)
		// locks, a later (false, false) keeps the lock, and (true, false) unlocks.
		if (ImminentLaunch && isLocked != Active)
		{
			isLocked = Active;
			controlsAreDirty = true;
		}
	}
    
    private void OnLoadUserInfo()
	{
		RefreshStatus();
	}
    
    private void OnSetBoostsSelection(ref int[] boosts, ref bool isLocalPlayer)
    {
        m_NumEquipped = 0;

        if (isLocalPlayer)
        {
            bool found = false;
            // Counts every slot holding this boost: with boosts {7, 7} and boostIndex 7,
            // m_NumEquipped becomes 2 and the thumbnail is selected.
            for (int i = 0; i < boosts.Length; i++)
            {
                if (boosts[i] == boostIndex)
                {
                    found = true;
                    ++m_NumEquipped;
                    if (!isSelected)
                    {
                        isSelected = true;
                        controlsAreDirty = true;
                    }
                }
            }

            // Deselects only when no slot matched, so flags are raised only on a real change.
            if (!found && isSelected)
            {
                isSelected = false;
                controlsAreDirty = true;
            }
        }
    }

    private void OnAutoSelectedBoost(ref int autoBoostIndex)
    {
        if (autoBoostIndex == boostIndex)
        {
            // Uses whatever slot currentSlot holds and does not advance it, unlike OnBoostClicked.
            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserBoostType, ref boostIndex, ref currentSlot);
            controlsAreDirty = true;
        }
    }
	
	private void OnBoostClicked()
	{
		// Overwrites isInLobbyRoom with the pre-room answer before the test below.
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);
		// Needs all four: no countdown lock, not coming soon, owned (or a developer override), and
		// in the pre-room.
		if (!isLocked && !IsComingSoon() && IsOwned() && isInLobbyRoom)
		{
            if (currentSlot == 0 && !directSelectionMode)
            {
                // if we're only trying to change the second boost, we need to make sure to also set the first one.  If the player changes it later,
                // it will change to the proper setting.
                int firstBoostIndex = -1;
                int firstSlotTemp = 1;
			    // Sends boost index -1 for slot 1 before slot 0 is written.
			    Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserBoostType, ref firstBoostIndex, ref firstSlotTemp);
            }

            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserBoostType, ref boostIndex, ref currentSlot);
			controlsAreDirty = true;

            if (!directSelectionMode)
            {
                // cycle through slots by default, so that boost on main ship list can be toggled one at a time, replacing the oldest first
                currentSlot = (currentSlot+1) % 2;
            }
            else
            {
                // upgrade trees ignore boost slots, and directly become the boost in the first slot.  This function should dismiss the panel regardless of boost availability/panel type.

                UIPanelManager panelParent = Utilities.GetComponentInParents<UIPanelManager>(gameObject); // trees are connected to a panel manager
                // A panel manager ancestor is tried first, then a UIPanel ancestor; if neither
                // exists, nothing is dismissed.
                if (null != panelParent)
                {
                    panelParent.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
                }
                else
                {
                    UIPanel panelParent2 = Utilities.GetComponentInParents<UIPanel>(gameObject); // large detail panels are a panel base
                    if (null != panelParent2)
                    {
                        panelParent2.Dismiss();
                    }
                }
            }
		}
	}

    public void SetPCCost(int cost)
    {
        costToBuyWithPC = cost;
    }

    public static void SetCurrentSlot(int slotNumber)
    {
        currentSlot = slotNumber;
    }
	
	public void RefreshControls()
	{
		// The pre-room answer decides below whether the slot frame shows.
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);
		
		// update the ship info now that we have real data
		if (null != webThumbnail && !string.IsNullOrEmpty(boostPrefab.option.ThumbnailUrl))
		{
			// LoadImage is called on every refresh while a URL exists; boostPrefab has to be
			// non-null here.
			webThumbnail.LoadImage(boostPrefab.option.ThumbnailUrl);
		}
		
		if (null != buttonMain)
		{
			buttonMain.controlIsEnabled = !isLocked;
		}
		
		if (null != buttonMiniIcon)
		{
            bool hasMiniIcon = false;
			buttonMiniIcon.controlIsEnabled = hasMiniIcon;
			buttonMiniIcon.Hide(!hasMiniIcon);
		}
		
		if (null != buttonMoreInfo)
		{
			buttonMoreInfo.Hide(true);
		}
		
		if (null != bgFrame)
		{
			Color newColor = isSelected ? frameColorSelected : frameColorUnselected;
			if (newColor != bgFrame.color)
			{
				bgFrame.Color = newColor;
			}
		}
		
		if (null != selectedSlotFrame)
		{
			Color newColor = isSelected ? frameColorSelected : frameColorUnselected;
			if (newColor != selectedSlotFrame.color)
			{
				selectedSlotFrame.Color = newColor;
			}
			
			// The slot frame is visible only when this boost is selected and the player is in the
			// pre-room.
			selectedSlotFrame.Hide(!isSelected || !isInLobbyRoom);
		}

        ShowOrHideControlsBasedOnMouseOver();

        if (null != overlayLocked)
		{
            // hide the overlay when the player has one or more extra of this item that can be equipped
            int numExtra = m_NumOwned - m_NumEquipped;
            // For example, 3 owned and 2 equipped leaves 1 extra, so the overlay hides and the
            // button enables; 1 owned and 1 equipped shows the overlay and disables the button.
            overlayLocked.Hide(numExtra > 0);
            if (buttonMain != null)
            {
                // With overlayLocked assigned, this replaces the !isLocked value given to
                // buttonMain above.
                buttonMain.controlIsEnabled = numExtra > 0;
            }
		}

        if (null != m_BuyCostText)
        {
            m_BuyCostText.Text = costToBuyWithPC.ToString();
        }
		
		// Cleared last, so a flag raised before this point in the refresh is dropped.
		controlsAreDirty = false;
	}
	
	public void RefreshStatus()
	{
		// Without a user record both fall back to false, clearing ownership and developer status.
		bool newOwned = false;
		bool newDev = false;
		
		QuavaVoAPIModels.UserRecord record = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref record);
		if (record != null)
		{
			// Ownership comes from the option count; the record only decides whether that count is
			// checked.
			newOwned = QuavaVoAPIUtilities.GetOptionCount(boostPrefab.optionID) > 0;
			newDev = record.IsDeveloper;
		}
		
		if (newOwned != isOwned)
		{
			isOwned = newOwned;
			controlsAreDirty = true;
		}
		
		if (newDev != isDev)
		{
			isDev = newDev;
			controlsAreDirty = true;
		}
	}

    /// <summary>
    /// Setting this does not mark controls dirty; the overlay changes on the next refresh.
    /// </summary>
    public int numOwned
    {
        set
        {
            m_NumOwned = value;
        }
        get
        {
            return m_NumOwned;
        }
    }
	
	private bool IsComingSoon()
	{
		// Read as (devsIgnoreComingSoon && isDev) ? false : isComingSoon, so a developer never
		// sees the boost as coming soon; IsOwned below likewise counts it as owned.
		return devsIgnoreComingSoon && isDev ? false : isComingSoon;
	}
	
	private bool IsOwned()
	{
		return devsIgnoreLevelReq && isDev ? true : isOwned;
	}
    
	private void LoadBoost()
	{
        // boostPrefab is filled by ref; with no listener it keeps its earlier value, null at
        // first.
        Messenger<int, BoostListUI.SBoostInfo>.BroadcastToAllListeners("GetBoostInfoFromIndex", ref boostIndex, ref boostPrefab);
        controlsAreDirty = true;
	}
	
	private void CreateImage(out GameObject createdImage, GameObject sourceImage, UIButton parent, float adjustZ)
	{
		if (null != sourceImage && null != parent)
		{
			Vector3 spawnPosition = parent.transform.position;
			spawnPosition.z += adjustZ;
			
			createdImage = Instantiate(sourceImage, spawnPosition, parent.transform.rotation) as GameObject;
			if (null != createdImage)
			{
				PackedSprite packedSprite = createdImage.GetComponent<PackedSprite>();
				if (null != packedSprite)
				{
					packedSprite.SetSize(parent.width, parent.height);
					packedSprite.SetAnchor(parent.anchor);
					
					createdImage.transform.parent = parent.transform;
				}
				else
				{
					createdImage.transform.parent = parent.transform;
				}
				
				ScanChildrenUpward(transform);
			}
		}
		else
		{
			createdImage = null;
		}
	}
	
	private void ScanChildrenUpward(Transform curTrans)
	{
		UIPanelBase panel = curTrans.GetComponent<UIPanelBase>();
		if (null != panel)
		{
			panel.ScanChildren();
		}
		
		UIListItemContainer list = curTrans.GetComponent<UIListItemContainer>();
		if (null != list)
		{
			list.ScanChildren();
		}
		
		UIScrollList scrollList = curTrans.GetComponent<UIScrollList>();
		if (null != scrollList)
		{
			scrollList.CalcClippingRect();
		}
		
		if (null != curTrans.parent)
		{
			ScanChildrenUpward(curTrans.parent);
		}
	}
	
	private void CheckIfMouseExited()
	{
		if (null != buttonMain)
		{
			// Only the main button's collider is tested, along a ray from its render camera with
			// unlimited distance.
			Vector3 mousePos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
		
			Ray ray = buttonMain.RenderCamera.ScreenPointToRay(mousePos);
			RaycastHit hit;
			bool isRayHitting = buttonMain.collider.Raycast(ray, out hit, float.PositiveInfinity);
			if (!isRayHitting)
			{
				// With no buttonMain, this check never ends a hover.
				OnMouseExit();
			}
		}
	}
	
	private bool ConfirmMouseEntered()
	{
		if (null != buttonMain)
		{
			Vector3 mousePos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
		
			Ray ray = buttonMain.RenderCamera.ScreenPointToRay(mousePos);
			RaycastHit hit;
			bool isRayHitting = buttonMain.collider.Raycast(ray, out hit, float.PositiveInfinity);
			
			return isRayHitting;
		}
		
		return false;
	}
	
	private void ShowOrHideControlsBasedOnMouseOver()
	{
        if (null != boostThumbnail)
        {
			ParticleSystem[] particleSystems = boostThumbnail.GetComponentsInChildren<ParticleSystem>();
            foreach (var particleSystem in particleSystems)
            {
                // Particles under boostThumbnail play while hovered and stop otherwise.
                if (isMouseOver)
                {
                    particleSystem.Play();
                }
                else
                {
                    particleSystem.Stop();
                }
            }
		}
	
		if (null != bgFrame)
		{
			// Selection is not considered here: bgFrame gets the hover color or the unselected
			// color.
			Color newColor = isMouseOver ? frameColorHover : frameColorUnselected;
			if (newColor != bgFrame.color)
			{
				bgFrame.Color = newColor;
			}
		}
       
        if (null != m_BuyCostText)
        {
            m_BuyCostText.Text = costToBuyWithPC.ToString();
        }
	}
	
    private void OnBuyButtonPressed()
    {
        BoostListUI.SBoostInfo boost = null;
		Messenger<int, BoostListUI.SBoostInfo>.BroadcastToAllListeners("GetBoostInfoFromIndex", ref boostIndex, ref boost);
		if (null != boost)
		{
			QuavaVoAPIModels.UserRecord record = null;
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref record);
			if (record != null)
			{
                // For example, a balance of 50 against a cost of 80 opens a Yes/No message box
                // whose only label is the translated OK. Otherwise the purchase dialog opens for
                // the boost's option in PC currency.
                if (record.PcBalance < costToBuyWithPC)
                {
                    MonoBehaviour handler = this;
                    string id = "";
                    string cancelButton = "";
                    string type = "MessageBox_YesNo";
                    string messageText = LocalizationManager.Translate("Purchasing_YoudonthaveenoughDragonBucks");
                    string okButton = LocalizationManager.Translate("UImainmenuassets_OK");
                    Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref type, ref handler, ref id, ref cancelButton, ref messageText, ref okButton);
                }
                else
                {
                    int optionID = boost.optionID; 
                    var currency = PurchaseDialogListener.Currency.PC;
                    Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref currency);
                }
			}
		}
    }
}
