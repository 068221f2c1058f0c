/*
 * Drives one thumbnail in an op-selection grid. It looks up its op by opIndex through the
 * messenger, then tracks ownership (player level against the op's requirement), selection, lobby
 * lock and coming-soon state. Message handlers and input only change fields and set
 * controlsAreDirty, and LateUpdate then repaints once through RefreshControls. OnOpClicked
 * broadcasts SetUserOpType for the static currentSlot that every thumbnail shares, saves the
 * choice to GlobalSettings, then either advances that slot or dismisses the enclosing panel. Hover
 * styling is applied at once by ShowOrHideControlsBasedOnMouseOver, on top of what RefreshControls
 * painted.
 */
using UnityEngine;
using QuavaVo.Localization;

/// <summary>
///	PanelOpsThumbnailBackflip
///	Represents one possible op for a slot
/// </summary>
public class PanelOpsThumbnailBackflip : PanelUtility
{
	/// <summary>
	/// Besides taking clicks, its collider is what the hover raycasts test against.
	/// </summary>
	public UIButton			buttonMain;
	public bool				directSelectionMode = true;		///< If false, clicking button selects for current, then next op; if true, clicking button selects for currentSlot
	/// <summary>
	/// Index passed to GetPerkInfoFromIndex and matched against the entries of SetOpsSelection.
	/// </summary>
	public int				opIndex = -1;
	public UIButton			buttonMiniIcon;
	public UIButton			buttonMoreInfo;
	public SpriteText		textOpName;
	public SpriteText		textSelectedSlotNumber;
	public SpriteText		textLevelRequirement;
	public SpriteText		textComingSoon;
	public PackedSprite		bgFrame;
	public SpriteRoot		selectedSlotFrame;
	public PackedSprite		overlayLocked;
	public GameObject		opThumbnailPrefab;
	public WebUIImage		webThumbnail;
	public SpriteText		textDescription;
	public SpriteText		textCooldown;
	public SpriteText		textDuration;
	public Color			frameColorUnselected;
	public Color			frameColorSelected;
	public Color			frameColorHover;
	public bool				devsIgnoreLevelReq = true;
	public bool				devsIgnoreComingSoon = true;

	/// <summary>
	/// Filled by LoadOp through a ref broadcast. It stays null if no listener answers, and then no
	/// op text is written and the level requirement reads as 0.
	/// </summary>
	private PerkListUI.SPerkInfo 	opPrefab = null;
	private GameObject				opThumbnail;
	private bool					objIsEnabled = false;	// because apparently it sometimes calls onDisable twice?
	/// <summary>
	/// Starts true so the first LateUpdate paints every control.
	/// </summary>
	private bool					controlsAreDirty = true;
	public bool						isComingSoon = false;	// set by PanelOps during RefreshIconStates(); for some reason remainingUses is -1 if they're locked, and 0 if not - set permanentLock, refreshOpIcons and RefreshIconStates in PanelOps to change this
	public bool						blockRollover = false;	// set by PanelOps during OnMouseOverButton(); prevents one slot from looking at mouse over of other slot
	private bool					isSelected = false;
	private bool					isDev = false;
	/// <summary>
	/// Zero-based slot this op is selected in. It is shown to the player as selectionSlot + 1.
	/// </summary>
	private int						selectionSlot = -1;
	private bool					isOwned = false;
	private bool					isMouseOver = false;
	/// <summary>
	/// Static, so all thumbnails share the slot the next click writes to. In non-direct mode it
	/// alternates between 0 and 1.
	/// </summary>
	private static int				currentSlot = 0;
	private bool					isInLobbyRoom = false;
	private bool					isLocked = false;

	//
	// Callbacks
	//
	public override void Start()
	{
		base.Start();
		// LoadOp must run before RefreshStatus, because ownership compares against the level
		// requirement taken from opPrefab.
		LoadOp();

		bool quavaVoApiLoaded = false;
		// Listeners write the answer into the ref value, which stays false if none responds. In
		// that case status is refreshed later by OnLoadUserInfo.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref quavaVoApiLoaded);
		if(quavaVoApiLoaded)
			RefreshStatus();

		bool lookingForInGame = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref lookingForInGame);
		if(lookingForInGame)
			OnJoinedLobbyRoom(ref lookingForInGame);

		if(null != buttonMain)
			buttonMain.AddInputDelegate(OnMainButtonInputDelegate);
		if(null != buttonMiniIcon)
			buttonMiniIcon.AddInputDelegate(OnMainButtonInputDelegate);
	}
	
	public override void OnEnable()
	{
		if(objIsEnabled)
			return; // since we're calling it directly
		objIsEnabled = true;
		base.OnEnable();
		
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<bool, bool, float>.AddListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
		Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
		Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
		Messenger<int[], bool>.AddListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);

		// Marks the controls dirty so a re-enabled thumbnail repaints with any changes it missed
		// while its listeners were removed.
		controlsAreDirty = true;
	}
	
	public override void OnDisable()
	{
		if(!objIsEnabled)
			return; // since we're calling it directly
		objIsEnabled = false;
		base.OnDisable();
		
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<bool, bool, float>.RemoveListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
		Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
		Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);
		Messenger<int[], bool>.RemoveListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);
	}

	//
	// mouseovers
	//
	private void FixedUpdate()
	{
		// Polls for exit every physics step while hovered, because a MOVE_OFF event alone is not
		// relied on.
		if(isMouseOver)
			CheckIfMouseExited();
	}

	private void LateUpdate()
	{
		// Skips the frame unless something marked the controls dirty.
		if(false == controlsAreDirty)
			return;

		if(isMouseOver)
			CheckIfMouseExited();
		RefreshControls();
	}

	public void OnMainButtonInputDelegate(ref POINTER_INFO ptr)
	{
		// EZAnchor sends spurious mouseover / mouseout messages because it doesn't recognize overlap of children out of its area
		if(POINTER_INFO.INPUT_EVENT.MOVE == ptr.evt)
		{
			// A rollover is ignored while blockRollover is set or the thumbnail is already
			// hovered.
			if(false == isMouseOver && false == blockRollover)
				OnMouseEnter();
		}
		else if(POINTER_INFO.INPUT_EVENT.MOVE_OFF == ptr.evt)
		{
			// A MOVE_OFF is only accepted if the raycast confirms the pointer really left the main
			// button's collider.
			if(isMouseOver)
				CheckIfMouseExited();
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

	//
	// messaging
	//
	private void OnJoinedLobbyRoom(ref bool entered)
	{
		// Entering or leaving a lobby room clears both lock and selection. Selection comes back
		// only when a later SetOpsSelection names this op.
		isInLobbyRoom = entered;
		isLocked = false;
		isSelected = false;
		controlsAreDirty = true;
	}

	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		// The lock follows Active only while ImminentLaunch is true, and a repaint is requested
		// only on change. For example, (true, true) locks the thumbnail and disables buttonMain,
		// while any call with ImminentLaunch false leaves the lock as it was.
		if(ImminentLaunch && isLocked != Active)
		{
			isLocked = Active;
			controlsAreDirty = true;
		}
	}

	private void OnLoadUserInfo()
	{
		RefreshStatus();
	}

	private void OnSetOpsSelection(ref int[] ops, ref bool isLocalPlayer)
	{
		// Selections for other players are ignored.
		if(false == isLocalPlayer)
			return;
		
		// are we set in these slots?
		bool found = false;
		// The first slot holding this op wins. For example, ops {3, 7} with opIndex 7 gives
		// selectionSlot 1, which is shown as "2".
		for(int slot = 0; slot < ops.Length; ++slot)
		{
			if(ops[slot] == opIndex)
			{
				found = true;
				if(false == isSelected)
				{
					isSelected = true;
					controlsAreDirty = true;
				}
				selectionSlot = slot;
				break;
			}
		}
		
		// Deselects only if it was selected, so an unchanged state causes no repaint.
		if(false == found && isSelected)
		{
			isSelected = false;
			controlsAreDirty = true;
		}
	}

	void OnOpClicked()
	{
		// Clicks do nothing while locked, coming soon, not owned, or outside a lobby room. The dev
		// overrides apply through IsComingSoon and IsOwned.
		if(isLocked || IsComingSoon() || IsOwned() == false || false == isInLobbyRoom)
			return;
		
		// if selecting with next free spot, makes sure slot 0 is actually unlocked
		if(0 == currentSlot && false == directSelectionMode)
		{
			// Sends op -1 for slot 1, clearing the second slot before a new cycle fills slot 0.
			int invalidOp = -1;
			int slot0 = 1;
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserOpType, ref invalidOp, ref slot0);
		}

		// if already active, and clicked active, return - don't set it in the other slot
		if(directSelectionMode && isSelected && selectionSlot != currentSlot)
			return;
		
		// change it directly, and make message with slot it happens on
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserOpType, ref opIndex, ref currentSlot);
		
		isSelected = true;
		selectionSlot = currentSlot;
		controlsAreDirty = true;

		// Persists the choice per slot, and Save writes it out immediately.
		GlobalSettings.SetOp(currentSlot, opIndex);
		GlobalSettings.Save();
		
		// next slot, if setting currentSlot based on next slot
		if(false == directSelectionMode)
		{
			// Cycles 0 -> 1 -> 0, so successive clicks fill the two slots alternately.
			currentSlot = (currentSlot + 1) % 2;
		}
		else
		{
			// dismiss now, if in direct selection mode - we selected the specific op we want
			UIPanelManager uiman = Utilities.GetComponentInParents<UIPanelManager>(gameObject);
			if(null != uiman)
			{
				uiman.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
			}
			else
			{
				UIPanel parentPanel = Utilities.GetComponentInParents<UIPanel>(gameObject);
				if(null != parentPanel)
					parentPanel.Dismiss();
			}
		}
	}
	
	public static void SetCurrentSlot(int slotNumber)
	{
		// Affects every thumbnail, but nothing is marked dirty, so each shows the new slot only on
		// its next repaint or hover.
		currentSlot = slotNumber;
	}

	//
	// support
	//
	public void RefreshControls()
	{
		if(null != opPrefab)
		{
			// Writes the op's name, description, cooldown and duration, but only when the op info
			// was found.
			Utilities.UpdateTextOnParentAndChildren(textOpName, opPrefab.option.Name);
			Utilities.UpdateTextOnParentAndChildren(textDescription, opPrefab.option.Description);
			Utilities.UpdateTextOnParentAndChildren(textCooldown, opPrefab.cooldown.ToString());
			Utilities.UpdateTextOnParentAndChildren(textDuration, GetDuration(opPrefab));
		}
		
		if(null != textLevelRequirement)
		{
			Utilities.UpdateTextOnParentAndChildren(textLevelRequirement, LocalizationManager.Translate("UImainmenuassets_Level") + " " + GetOpLevelRequirement());
			// Uses the raw isOwned and isComingSoon fields, so the dev overrides do not hide the
			// level text.
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textLevelRequirement.gameObject, isOwned || isComingSoon);
		}

		if(null != textSelectedSlotNumber)
		{
			// A selected op shows its own slot, and an unselected one previews currentSlot. For
			// example, currentSlot 0 shows "1" on hover.
			int slot = (isSelected ? selectionSlot : currentSlot) + 1;
			Utilities.UpdateTextOnParentAndChildren(textSelectedSlotNumber, slot.ToString());
			textSelectedSlotNumber.Hide(!isSelected || !isInLobbyRoom);
		}

		if(null != webThumbnail && null != opPrefab)
		{
			// The image URL is passed to LoadImage on every repaint that has a non-empty URL.
			if(false == string.IsNullOrEmpty(opPrefab.option.ImageUrl))
				webThumbnail.LoadImage(opPrefab.option.ImageUrl);
		}
		
		if(null != textComingSoon)
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textComingSoon.gameObject, !isComingSoon);

		if(null != buttonMain)
			buttonMain.controlIsEnabled = !isLocked;

		if(null != buttonMiniIcon)
		{
			bool disable = false;
			buttonMiniIcon.controlIsEnabled = disable;
			buttonMiniIcon.Hide(!disable);
		}

		if(null != buttonMoreInfo)
			buttonMoreInfo.Hide(true);

		if(null != bgFrame)
		{
			// Base frame colour by selection. The hover colour is layered on later by
			// ShowOrHideControlsBasedOnMouseOver.
			Color color = isSelected ? frameColorSelected : frameColorUnselected;
			if(color != bgFrame.color)
				bgFrame.Color = color;
		}

		if(null != selectedSlotFrame)
		{
			Color color = isSelected ? frameColorSelected : frameColorUnselected;
			if(color != selectedSlotFrame.color)
				selectedSlotFrame.Color = color;

			// The slot frame is visible only for a selected op inside a lobby room.
			selectedSlotFrame.Hide(!isSelected || !isInLobbyRoom);
		}
		
		if(null != overlayLocked)
			overlayLocked.Hide(!isLocked && IsOwned() && !IsComingSoon());

		// Cleared last so every change made above is covered by one repaint.
		controlsAreDirty = false;
	}

	public void RefreshStatus()
	{
		// get player info
		bool isOwned = false;
		bool isDev = false;
		QuavaVoAPIModels.UserRecord player = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref player);
		if(null != player)
		{
			// Owned when the level meets the requirement, e.g. Lvl 5 against minUpgradeLevel 5 is
			// owned. A null player yields not owned and not a developer.
			isOwned = (player.Lvl >= GetOpLevelRequirement());
			isDev = player.IsDeveloper;
		}
		if(isOwned != this.isOwned)
		{
			this.isOwned = isOwned;
			controlsAreDirty = true;
		}
		if(isDev != this.isDev)
		{
			this.isDev = isDev;
			controlsAreDirty = true;
		}
	}

	protected string GetDuration(PerkListUI.SPerkInfo op)
	{
		// Durations of 0 or less show the translated "Misc_NA" text instead of a number.
		return (op.duration > 0) ? op.duration.ToString() : LocalizationManager.Translate("Misc_NA");
	}
	
	// get lvl requirement for selected op
	private int GetOpLevelRequirement()
	{
		// Returns 0 when no op info is loaded, so any loaded player counts as owning it.
		return (null != opPrefab) ? opPrefab.minUpgradeLevel : 0;
	}
	
	private bool IsComingSoon()
	{
		// Developers see coming-soon ops as available only while devsIgnoreComingSoon is set.
		if(isDev && devsIgnoreComingSoon)
			return false;
		return isComingSoon;
	}
	
	private bool IsOwned()
	{
		// Developers own every op only while devsIgnoreLevelReq is set.
		if(isDev && devsIgnoreLevelReq)
			return true;
		return isOwned;
	}
	
	private void LoadOp()
	{
		Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref opIndex, ref opPrefab);
		controlsAreDirty = true;
	}
	
	private void CreateImage(out GameObject createdImage, GameObject sourceImage, UIButton parent, float adjustZ)
	{
		if(null != sourceImage && null != parent)
		{
			Vector3 createPos = parent.transform.position;
			createPos.z += adjustZ;
			createdImage = Instantiate(sourceImage, createPos, parent.transform.rotation) as GameObject;
			if(null != createdImage)
			{
				PackedSprite createdSprite = createdImage.GetComponent<PackedSprite>();
				if(null != createdSprite)
				{
					createdSprite.SetSize(parent.width, parent.height);
					createdSprite.SetAnchor(parent.anchor);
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
		UIPanelBase curPanel = curTrans.GetComponent<UIPanelBase>();
		if(null != curPanel)
		{
			curPanel.ScanChildren();
		}
		
		UIListItemContainer curContainer = curTrans.GetComponent<UIListItemContainer>();
		if(null != curContainer)
		{
			curContainer.ScanChildren();
		}

		UIScrollList curScrollList = curTrans.GetComponent<UIScrollList>();
		if(null != curScrollList)
		{
			curScrollList.CalcClippingRect();
		}
		
		if(null != curTrans.parent)
		{
			ScanChildrenUpward(curTrans.parent);
		}
	}
	
	private void CheckIfMouseExited()
	{
		// Casts a ray from the mouse position through buttonMain's render camera and treats a miss
		// of its collider as the pointer leaving. Without buttonMain, hover never ends here.
		if(null != buttonMain)
		{				
			Vector3 pos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
			Ray ray = buttonMain.RenderCamera.ScreenPointToRay(pos);
			RaycastHit hit;
			bool wasHit = buttonMain.collider.Raycast(ray, out hit, Mathf.Infinity);
			
			if(!wasHit)
				OnMouseExit();
		}
	}

	private bool ConfirmMouseEntered()
	{
		if(null != buttonMain)
		{				
			Vector3 pos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
			Ray ray = buttonMain.RenderCamera.ScreenPointToRay(pos);
			RaycastHit hit;
			bool wasHit = buttonMain.collider.Raycast(ray, out hit, Mathf.Infinity);
			return wasHit;
		}
		return false;
	}

	private void ShowOrHideControlsBasedOnMouseOver()
	{
		// The op name is shown only while hovered.
		if(null != textOpName)
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textOpName.gameObject, !isMouseOver);

		if(null != opThumbnail)
		{
			ParticleSystem[] parts = opThumbnail.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem part in parts)
			{
				if(isMouseOver)
					part.Play();
				else
					part.Stop();
			}
		}
		
		if(null != bgFrame)
		{
			// Hover colours and the slot preview only touch unselected thumbnails, so the selected
			// styling from RefreshControls is left alone.
			if(false == isSelected)
			{
				Color color = isMouseOver ? frameColorHover : frameColorUnselected;
				if(color != bgFrame.color)
					bgFrame.Color = color;
			}
		}

		if(null != selectedSlotFrame)
		{
			if(false == isSelected)
			{
				Color color = isMouseOver ? frameColorHover : frameColorUnselected;
				if(color != selectedSlotFrame.color)
					selectedSlotFrame.Color = color;

				// Outside a lobby room, or for coming-soon ops, hovering shows no slot frame or
				// number.
				selectedSlotFrame.Hide(!isMouseOver || !isInLobbyRoom || IsComingSoon());
			}
		}

		if(null != textSelectedSlotNumber)
		{
			if(false == isSelected)
				textSelectedSlotNumber.Hide(!isMouseOver || !isInLobbyRoom || IsComingSoon());
		}
	}
}
