using UnityEngine;
using System.CodeDom;

using QuavaVoAPIModels;

#if !WEB_BUILD
using static Steamworks;
#endif

public class PanelOpsThumbnail : PanelUtility {
	
	//used to track direct selection vs cycling selection
	public bool directSelectionMode = true;
	
#region fields
	public int opIndex = -1;
	public UIButton buttonMain;
	public UIButton buttonMiniIcon;
	public UIButton buttonMoreInfo;
	public SpriteText textOpName;
	public SpriteText textSelectedSlotNumber;
	public SpriteText textLevelRequirement;
	public SpriteText textComingSoon;
	public PackedSprite bgFrame;
	public SpriteRoot selectedSlotFrame;
	public PackedSprite overlayLocked;
	public GameObject opThumbnailPrefab;
	public WebUIImage webThumbnail;
	public Color frameColorUnselected;
	public Color frameColorSelected;
	public Color frameColorHover;
	
	public bool devsIgnoreLevelReq = true;
	public bool devsIgnoreComingSoon = true;

	private PerkListUI.SPerkInfo opPrefab;

	private GameObject opThumbnail = null;
	private bool objIsEnabled = false;
	private bool controlsAreDirty = true;
	public bool isComingSoon = false;
	public bool blockRollover = false;
	private bool isSelected = false;
	private bool isDev = false;
	private int selectionSlot = -1;
	private bool isOwned = false;
	private bool isMouseOver = false;
	private bool isInLobbyRoom = false;
	private bool isLocked = false;
#endregion

	private static int currentSlot = 0;
	
#region init methods
	public override void Start() {
		base.Start();
		
		LoadOp();

		bool userIsLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref userIsLoaded);
		if(userIsLoaded) {
			RefreshStatus();
		}

		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);
		if(isInLobbyRoom) {
			OnJoinedLobbyRoom(ref isInLobbyRoom);
		}

		if(buttonMain) {
			AutoSpriteControlBase rbtn = (AutoSpriteControlBase)buttonMain;
			if(rbtn) {
				rbtn.AddInputDelegate(OnMainButtonInputDelegate);
			}
		}
		
		if(buttonMiniIcon) {
			AutoSpriteControlBase rbtn = (AutoSpriteControlBase)buttonMiniIcon;
			if(rbtn) {
				rbtn.AddInputDelegate(OnMainButtonInputDelegate);
			}
		}
	}
	
	public override void OnEnable() {
		if(!objIsEnabled) {
			objIsEnabled = true;
			base.OnEnable();
			
			Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool, bool, float>.AddListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
			Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
			Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);

			Messenger<int[], bool>.AddListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);
			
			controlsAreDirty = true;
		}
	}
	
	public override void OnDisable() {
		if(objIsEnabled) {
			objIsEnabled = false;
			base.OnDisable();
			
			Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool, bool, float>.RemoveListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
			Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserInfo);
			Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserInfo);

			Messenger<int[], bool>.RemoveListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);
		}
	}
#endregion
	
	//causes pop-in earlier than pop-out timing if mouse exits outside of FixedUpdate()
	private void FixedUpdate() {	
		if(isMouseOver) {
			CheckIfMouseExited();
		}
	}
	
	//delay core changes till later to apply results from DirtyControls
	private void LateUpdate() {
		if(controlsAreDirty) {
			if(isMouseOver) {
				CheckIfMouseExited();
			}
			RefreshControls();
		}
	}

#region event handlers
	public void OnMainButtonInputDelegate(ref POINTER_INFO ptr) {
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE) {
			if(!isMouseOver && !blockRollover) {
				OnMouseEnter();
			}
		} else if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF) {
            if(isMouseOver) {
				CheckIfMouseExited();
			}
		}
	}
	
	public void OnMouseEnter() {
		isMouseOver = true;
		ShowOrHideControlsBasedOnMouseOver();
		
		//broadcast mouseover message
		Messenger<PerkListUI.SPerkInfo>.BroadcastToAllListeners("MouseOverOps", ref this.opPrefab);
	}
	
	public void OnMouseExit() {
		isMouseOver = false;
		ShowOrHideControlsBasedOnMouseOver();
		
		//broadcast mouseover message
		PerkListUI.SPerkInfo nullPerk = null;
		Messenger<PerkListUI.SPerkInfo>.BroadcastToAllListeners("MouseOverOps", ref nullPerk);
	}
	
	void OnJoinedLobbyRoom(ref bool entered) {
		isInLobbyRoom = entered;

		isLocked = false;
		isSelected = false;

		controlsAreDirty = true;
	}
	
	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining) {
        if(ImminentLaunch) { //only care about the second phase of the countdown
            if(isLocked != Active) {
		        isLocked = Active;
                controlsAreDirty = true;
            }
        }
	}
	
	void OnLoadUserInfo() {
		RefreshStatus();
	}
	
	void OnSetOpsSelection(ref int[] ops, ref bool isLocalPlayer) {
		if(isLocalPlayer) {
			bool foundUs = false;
			for(int opSlot = 0; opSlot < ops.Length; opSlot++) {
				int val = ops[opSlot];
				if(val == opIndex) {
					foundUs = true;
					if(!isSelected) {
						isSelected = true;
						controlsAreDirty = true;
					}
					selectionSlot = opSlot;
					break;
				}
			}
			
			if(!foundUs && isSelected) {
				isSelected = false;
				controlsAreDirty = true;
			}
		}
	}
	
	private void OnOpClicked() {
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);

		if(!isLocked && !IsComingSoon() && IsOwned() && isInLobbyRoom) {

			//if we are cycling show none as an option
			if(currentSlot == 0 && !directSelectionMode){
				int noneOp = -1;
				int myRole = 1;
				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserOpType, ref noneOp, ref myRole);
			}


			if(directSelectionMode && isSelected && selectionSlot != currentSlot) {
				return;
			}
			
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserOpType, ref opIndex, ref currentSlot);
			isSelected = true;
			selectionSlot = currentSlot;
			
			controlsAreDirty = true;
			
			// Write it out to start creds after assigning selection
			GlobalSettings.SetOp(currentSlot, opIndex);
			GlobalSettings.Save();
			
			//if we are cycling set new set slot
			if(!directSelectionMode){
				currentSlot = (currentSlot + 1) % 2;	
			} else {
				UIPanelManager upm = Utilities.GetComponentInParents<UIPanelManager>(gameObject);
				if(null != upm) {
					upm.Dismiss(UIPanelManager.MENU_DIRECTION.Auto);
				} else {
					UIPanel upb = Utilities.GetComponentInParents<UIPanel>(gameObject);
					if(null != upb) {
						upb.Dismiss();
					}
				}
			}
		}
	}	
	
#endregion
	
	public static void SetCurrentSlot(int slotNumber){
		currentSlot = slotNumber;
	}
	

#region update methods
	public void RefreshControls() {
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);
		
		if(opPrefab != null) {
			Utilities.UpdateTextOnParentAndChildren(textOpName, opPrefab.option.Name);
		}
		
		if(null != textLevelRequirement) {
			Utilities.UpdateTextOnParentAndChildren(textLevelRequirement, string.Format("{0} {1}", LocalizationManager.Translate("UImainmenuassets_Level"), GetOpLevelRequirement()));
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textLevelRequirement.gameObject, isOwned || isComingSoon);
		}

		if(null != textSelectedSlotNumber) {
			int slotLabelNumber = (isSelected ? selectionSlot : currentSlot) +1;
			Utilities.UpdateTextOnParentAndChildren(textSelectedSlotNumber, slotLabelNumber.ToString());
			textSelectedSlotNumber.Hide(!isSelected || !isInLobbyRoom);
		}

		if(null != webThumbnail && null != opPrefab && !string.IsNullOrEmpty(opPrefab.option.ImageUrl)) {
			webThumbnail.LoadImage(opPrefab.option.ImageUrl);
		}

		if(null != textComingSoon) {
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textComingSoon.gameObject, !isComingSoon);
		}
		
		if(null != buttonMain) {
			buttonMain.controlIsEnabled = !isLocked;
		}
		
		if(null != buttonMiniIcon) {
			bool showIt = false;
			buttonMiniIcon.controlIsEnabled = showIt;
			buttonMiniIcon.Hide(!showIt);
		}
		
		if(null != buttonMoreInfo) {
			buttonMoreInfo.Hide(true);
		}
		
		if(null != bgFrame) {
			Color c = isSelected ? frameColorSelected : frameColorUnselected;
			if(c != bgFrame.color) {
				bgFrame.Color = c;
			}
		}

		if(null != selectedSlotFrame) {
			Color c = isSelected ? frameColorSelected : frameColorUnselected;
			if(c != selectedSlotFrame.color) {
				selectedSlotFrame.Color = c;
			}
			selectedSlotFrame.Hide(!isSelected || !isInLobbyRoom);
		}

		if(null != overlayLocked) {
			overlayLocked.Hide(!isLocked && IsOwned() && !IsComingSoon());
		}

		ShowOrHideControlsBasedOnMouseOver();
		controlsAreDirty = false;
	}
	
	public void RefreshStatus() {
		bool owned = false;
		bool dev = false;
		UserRecord userInfo = null;
		Messenger<UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userInfo);
		if(null != userInfo) {
			owned = (userInfo.Lvl >= GetOpLevelRequirement());
			dev = userInfo.IsDeveloper;
		}
		
		if(owned != isOwned) {
			isOwned = owned;
			controlsAreDirty = true;
		}
		
		if(dev != isDev) {
			isDev = dev;
			controlsAreDirty = true;
		}
	}
	
	private int GetOpLevelRequirement() {
		return ((opPrefab != null) ? opPrefab.minUpgradeLevel : 0);
	}
	
	private bool IsComingSoon() {
		if(isDev && devsIgnoreComingSoon) {
			return false;
		}
		
		return isComingSoon;	
	}
	
	private bool IsOwned() {
		if(isDev && devsIgnoreLevelReq) {
			return true;
		}
		
		return isOwned;
	}

	private void LoadOp() {
		Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref opIndex, ref opPrefab);
		controlsAreDirty = true;
	}
	
	private void CreateImage(out GameObject createdImage, GameObject sourceImage, UIButton parent, float adjustZ) {
		if(null != sourceImage && null != parent) {
			
			Vector3 pos = parent.transform.position;
			pos.z += adjustZ;
			
	        createdImage = Instantiate(sourceImage, pos, parent.transform.rotation) as GameObject;
			if(null != createdImage) {
				PackedSprite img = createdImage.GetComponent<PackedSprite>();
				if(null != img) {
					img.SetSize(parent.width, parent.height);
					img.SetAnchor(parent.anchor);
					createdImage.transform.parent = parent.transform;
				} else {
					createdImage.transform.parent = parent.transform;
				}
				
				ScanChildrenUpward(this.transform); //to get new subpanel added
			}
		} else {
			createdImage = null;
		}
	}

	
	private void ScanChildrenUpward(Transform curTrans) {
		UIPanelBase pnl = curTrans.GetComponent<UIPanelBase>();
		if(null != pnl) {
			pnl.ScanChildren();
		}
		
		UIListItemContainer container = curTrans.GetComponent<UIListItemContainer>();
		if(null != container) {
			container.ScanChildren();
		}
		
		UIScrollList list = curTrans.GetComponent<UIScrollList>();
		if(null != list) {
			list.CalcClippingRect();
		}
				
		
		if(null != curTrans.parent) {
			ScanChildrenUpward(curTrans.parent);
		}
	}

	private void CheckIfMouseExited() {
		if(null != buttonMain) {
			Vector3 screenPosition = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
			Ray ray = buttonMain.RenderCamera.ScreenPointToRay(screenPosition);
			RaycastHit hit;
			
			if(!buttonMain.collider.Raycast(ray, out hit, float.PositiveInfinity)) {		
				OnMouseExit();			
			}		 
		}
	}
	
	//for use in registered inputdelegate which doesn't update frequently
	private bool ConfirmMouseEntered() {
		if(null != buttonMain) {
			Vector3 screenPosition = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
			Ray ray = buttonMain.RenderCamera.ScreenPointToRay(screenPosition);
			RaycastHit hit;

			return (buttonMain.collider.Raycast(ray, out hit,  float.PositiveInfinity));
		}
		
		return false;
	}
	
	private void ShowOrHideControlsBasedOnMouseOver() {
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);
		
		if(null != textOpName) {
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textOpName.gameObject, !isMouseOver);
		}
		
		if(null != opThumbnail) {
			ParticleSystem[] allPartSyses = opThumbnail.GetComponentsInChildren<ParticleSystem>();
			
			foreach(ParticleSystem partSys in allPartSyses) {
				if(isMouseOver) {
					partSys.Play();
				} else {
					partSys.Stop();
				}
			}
		}
		
		if(null != bgFrame && !isSelected) {
			Color c = isMouseOver ? frameColorHover : frameColorUnselected;
			if(c != bgFrame.color) {
				bgFrame.Color = c;
			}
		}

		if(null != selectedSlotFrame && !isSelected) {
			Color c = isMouseOver ? frameColorHover : frameColorUnselected;
			if(c != selectedSlotFrame.color) {
				selectedSlotFrame.Color = c;
			}
			selectedSlotFrame.Hide(!isMouseOver || !isInLobbyRoom || IsComingSoon());
		}

		if(null != textSelectedSlotNumber && !isSelected) {
			textSelectedSlotNumber.Hide(!isMouseOver || !isInLobbyRoom || IsComingSoon());
		}
	}
#endregion
}
