/*
 * Drives one selectable tile in a grid of ships, weapons or avatars, with m_Type choosing which
 * family of message names it uses. Start and OnEnable register input callbacks and Messenger
 * listeners. LoadShip turns shipTypeIndex into shipID and fetches the name and image; the status
 * refreshers then fill ownership, price, sale, selection and resting flags. Message handlers only
 * change those flags and set controlsAreDirty, and LateUpdate redraws once per frame through
 * RefreshControls. LoadShip must run before the ownership and cost refreshers, because they do
 * nothing while shipID is still -1.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PanelShipThumbnail : MonoBehaviour
{

	/// <summary>
	/// Chooses which URL LoadShip loads: option.ImageUrl for IMAGE, option.ThumbnailUrl for
	/// THUMBNAIL.
	/// </summary>
	public enum ImageType
	{
		IMAGE = 0,
		THUMBNAIL,
	}

	/// <summary>
	/// The integer value of each member indexes the c_ message-name arrays below, so the order
	/// SHIP, WEAPON, AVATAR must match the order of entries in every one of those arrays.
	/// </summary>
	public enum Type
	{
		SHIP = 0,
		WEAPON,
		AVATAR,
	}

	public PanelShipThumbnail.Type m_Type = PanelShipThumbnail.Type.SHIP;
	public ImageType m_ImageType = ImageType.IMAGE;

	/// <summary>
	/// This is a list index, not an option ID. LoadShip resolves it into shipID by a broadcast. -1
	/// means no item, and Start and OnLoadOptionsComplete then skip LoadShip.
	/// </summary>
	public int shipTypeIndex = -1; //use ShipRecord to get more information

	// UI
	public UIButton buttonShip; // button. with texture
	public UIButton buttonBuyIGC; // button. with amount text
	public UIButton buttonBuyPC; // button. with amount text
	public UIButton buttonBuyIAP; // button, with localized price text
	public UIButton buttonMoreInfo;
	public UIButton buttonForgeGoto;
	public UIButton buttonForgeFinish;
	public UISkinSelect[] buttonSkin;
	public SpriteText textShipName;
	public SpriteText textComingSoon; // coming soon if item is not released
	public PackedSprite bgFrame; // background frame
	public PackedSprite overlayDisableState; // dark overlay with active color based on selected/disabled state
	public SpriteText overlaySelectedByOther; // disable overlay that means someone else has selected this ship.
	// Resting overlay group
	public GameObject restingOverlay;
	public SpriteText restingTimeRemainingText;
	/// <summary>
	/// Option whose PcCost is shown on the resting overlay and checked against the user's balance
	/// before an instant wake-up.
	/// </summary>
	public int wakeUpOptionID = 4588;
	public SpriteText restingPriceLabel;
	// Icon group
	public GameObject iconFree;
	public PackedSprite iconSale;
	public PackedSprite iconLimited;
	public PackedSprite iconNew;
	public GameObject iconRecommended;
	public SpriteText amountOwned;
	public Vector2 offsetIcon = new Vector2( 0.0f, 0.0f ); // all icons are on right of texture
	// Sale group
	public SpriteText saleText;
	public SpriteText saleCostPcText;
	public SpriteText salePercentOffText;
	public GameObject saleRollover;
	// Limited group
	public SpriteText limitedText;
	public GameObject limitedRollover;

	// Forge group
	public SpriteText forgeFinishTime;
	public SpriteText forgeFinishPcCost;
	public GameObject forgeStatusComplete;
	public GameObject forgeStatusInProgress;
	public SpriteText forgeStatusPercent;

	public float thumbnailOffset = 5.0f;  // used to prevent ships with interesting features from being cut off

	public WebUIImage webThumbnail;

	/// <summary>
	/// Indexed by mastery level; SetMasteryLevel instantiates at most one of these as a child at a
	/// time.
	/// </summary>
	public GameObject[] masteryFrames;
	public Vector3 masteryFrameOffset;

	/// <summary>
	/// Stays null until LoadShip finds an option; RefreshControls writes the name label only when
	/// this is non-null.
	/// </summary>
	private string shipName = null;
	/// <summary>
	/// AddTierToName clears this so that later LoadShip calls keep the tiered name instead of
	/// replacing it with the plain option name.
	/// </summary>
	private bool nameIsWritable = true;
	private GameObject shipThumbnail = null;

	/// <summary>
	/// Guards OnEnable and OnDisable so that the listeners are added and removed exactly once per
	/// enable cycle.
	/// </summary>
	private bool objIsEnabled = false;
	/// <summary>
	/// Set only at the end of Start. OnEnable schedules a status refresh only after that, since
	/// Start does the first fetch itself.
	/// </summary>
	private bool started = false;

	private bool playerIsDeveloper = false;
	/// <summary>
	/// -1 means no skin chosen; no skin broadcast is sent and the base image is used.
	/// </summary>
	private int selectedSkin = -1;

	GameObject masteryFrameInstance;
	/// <summary>
	/// Starts at -1 so that a first SetMasteryLevel(-1) returns early without touching
	/// masteryFrameInstance.
	/// </summary>
	private int curMasteryFrameLevel = -1;

	public bool selectionIsExclusive = false; // cannot select a ship that is selected by another player
	public bool selectForScrollList = false; // used to indicate that the ship should be selected when snapped to and not when it is clicked on
	public bool hasRolloverPopup = true;
	public bool hasRolloverIfNotMobile = false;
	public bool mobileTapToRollover = false;
	public bool isComingSoon = false;
	public bool isDeveloperAccessible = false; // certain identified accounts can use this ship
	public bool alwaysShowName = false; // disables hiding the ship name at the scene start
	public bool includeTierInName = false;
	public bool isPreselect = false; // true if the ship can be pre-selected
	public Color frameColorOwned; // color of the frame when it has been owned
	public Color frameColorUnselected; // color of the frame when not highlighted
	public Color frameColorSelected; // color of the frame when selected
	public Color frameColorHover; // color of the frame when hovered
	public Color overlayColorEnabled;
	public Color overlayColorDisabled;
	public AudioSource soundOnClick_Success; // assign in editor
	public AudioSource soundOnClick_Failure; // assign in editor

	public bool isShowingRotationOffer;
	public UIButton m_CombineButton;
	public int m_Tier2Option = -1;
	public int m_Tier3Option = -1;
	public bool m_PressRollovers;

	/// <summary>
	/// Stays -1 until LoadShip resolves it. The purchase, forge and status methods check for &gt;=
	/// 0 before acting.
	/// </summary>
	private int shipID = -1;
	private bool isOwned;
	private bool[] isSkinOwned;
	private bool isFree;
	private bool isOnSale;
	/// <summary>
	/// Compared by ticks. A zero tick count means the sale has no end time, which hides the
	/// countdown text and skips the UpdateSale timer.
	/// </summary>
	private DateTime EndSaleDate = DateTime.MinValue;
	private float saleAmount;
	private bool isMouseOver;
	private bool isSelectedByLocalPlayer;
	private bool isSelectedByOtherPlayer;
	private bool isRestingAdventure;
	private bool isInLobbyRoom;
	private bool isRecommended;
	private bool isLocked;
	/// <summary>
	/// Starts true so that the first LateUpdate redraws even if no handler has fired yet.
	/// </summary>
	private bool controlsAreDirty = true;
	private bool portraitMode;
	private bool canBuyWithIgc;
	private bool canBuyWithPc;
	private bool canBuyWithIap;
	private bool forDisplayOnly;
	/// <summary>
	/// Both resting fields use their maximum value as "no countdown"; UpdateRestingTime stops as
	/// soon as it sees either sentinel.
	/// </summary>
	private DateTime wakeUpFinishTime = DateTime.MaxValue;
	private int secondsRemainingForWakeup = int.MaxValue;
	/// <summary>
	/// Owned counts for tiers one to three. RefreshDragonControls fills all three entries,
	/// RefreshWeaponControls only the first, and RefreshControls shows their sum.
	/// </summary>
	private List<int> m_NumOwnedByTier = new List<int>() { 0, 0, 0 };

	/// <summary>
	/// Each of these arrays is indexed by (int)m_Type, so one tile class serves all three item
	/// families with different message names.
	/// </summary>
	public static string[] c_SetLobbyType = new string[]{"SetLobbyShipType", "SetLobbyWeaponType", "SetLobbyAvatarType"};
	public static string[] c_SetLobbySkin = new string[]{"SetLobbyShipSkin", "SetLobbyWeaponSkin", "SetLobbyAvatarSkin"};
	public static string[] c_SetSelection = new string[]{MsgKeys.SetShipSelection, MsgKeys.SetWeaponSelection, MsgKeys.SetAvatarSelection};
	public static string[] c_GetSelection = new string[]{MsgKeys.GetShipSelection, MsgKeys.GetWeaponSelection, MsgKeys.GetAvatarSelection};
	public static string[] c_SelectSkinByIndex = new string[]{"SelectShipSkinByIndex", "SelectWeaponSkinByIndex", "SelectAvatarSkinByIndex"};
	public static string[] c_GetIDFromIndex = new string[]{MsgKeys.GetShipIDFromIndex, MsgKeys.GetWeaponIDFromIndex, MsgKeys.GetAvatarIDFromIndex};
	public static string[] c_GetInfoFromIndex = new string[]{MsgKeys.GetShipInfoFromIndex, MsgKeys.GetWeaponInfoFromIndex, MsgKeys.GetAvatarInfoFromIndex};
	public static string[] c_GetInfoFromID = new string[]{MsgKeys.GetShipInfoFromID, MsgKeys.GetWeaponInfoFromID, MsgKeys.GetAvatarInfoFromID};
	public static string[] c_GetFreeList = new string[]{MsgKeys.GetFreeShipList, MsgKeys.GetFreeWeaponList, MsgKeys.GetFreeAvatarList};

	/// <summary>
	/// When SetPortraitOnlyMode runs first, Start returns here: no buttons are wired, no status is
	/// fetched and started stays false, so OnEnable never schedules refreshes either.
	/// </summary>
	public void Start()
	{
		if (portraitMode)
		{
			return;
		}

		if (shipTypeIndex != -1)
		{
			LoadShip();
		}

		// Runs after LoadShip because the ownership and cost refreshers read shipID, which
		// LoadShip sets.
		FetchInitialStatus();

		//setup sounds
		if(null != soundOnClick_Success)
		{
			// Replaces the editor reference with whatever Utilities.GetAudioSourceInScene returns
			// for it, and that result is what the click sounds play through.
			soundOnClick_Success = Utilities.GetAudioSourceInScene(soundOnClick_Success);
		}
		if(null != soundOnClick_Failure)
		{
			soundOnClick_Failure = Utilities.GetAudioSourceInScene(soundOnClick_Failure);
		}
		
		// button setups

		// ship select button
		if(null != buttonShip)
		{
			buttonShip.AddInputDelegate(OnShipButtonInputDelegate);
		}
		// buy igc button
		if(null != buttonBuyIGC)
		{
			// The buy and forge buttons call their handlers by method name, so renaming OnBuyIgc,
			// OnBuyPc, OnBuyIap, OnForgeGoto or OnForgeFinish silently breaks these buttons.
			buttonBuyIGC.scriptWithMethodToInvoke = this;
			buttonBuyIGC.methodToInvoke = "OnBuyIgc";
		}
		// buy pc button
		if(null != buttonBuyPC)
		{
			buttonBuyPC.scriptWithMethodToInvoke = this;
			buttonBuyPC.methodToInvoke = "OnBuyPc";
		}
		// buy iap button
		if(null != buttonBuyIAP)
		{
			buttonBuyIAP.scriptWithMethodToInvoke = this;
			buttonBuyIAP.methodToInvoke = "OnBuyIap";
		}

		// Forge buttons
		if (null != buttonForgeGoto)
		{
			buttonForgeGoto.scriptWithMethodToInvoke = this;
			buttonForgeGoto.methodToInvoke = "OnForgeGoto";
		}
		if (null != buttonForgeFinish)
		{
			buttonForgeFinish.scriptWithMethodToInvoke = this;
			buttonForgeFinish.methodToInvoke = "OnForgeFinish";
		}

		// Draws the first state at once instead of waiting for the next LateUpdate.
		RefreshControls();

		started = true;
	}

	/// <summary>
	/// Only stores the index. It takes effect on the next LoadShip, which picks the skin image, or
	/// on the next selection broadcast; it does not mark the controls dirty.
	/// </summary>
	public void SetSelectedSkin(int skinIndex)
	{
		selectedSkin = skinIndex;
	}

	/// <summary>
	/// LoadShip resets and re-resolves shipID, but owned and cost status are not refreshed here, so
	/// they keep describing the previous item until a user or option event arrives.
	/// </summary>
	public void ChangeShipType(int shipIndex)
	{
		shipTypeIndex = shipIndex;
		
		LoadShip();
	}

	public void SetRecommended(bool recommended)
	{
		isRecommended = recommended;
		controlsAreDirty = true;
	}

	// register for events
	public void OnEnable()
	{
		if(!objIsEnabled)
		{
			objIsEnabled = true;

			Messenger<int>.AddListener(gameObject, c_SetLobbyType[(int)m_Type], OnSetLobbyShipType);
			Messenger<int, bool, bool>.AddListener(gameObject, c_SetSelection[(int)m_Type], OnSetShipSelection);
			Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool, bool, float>.AddListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);

			Messenger.AddListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserOptions);
			Messenger.AddListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptions);
			Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);
			Messenger<int, int>.AddListener(gameObject, c_SelectSkinByIndex[(int)m_Type], OnSelectShipSkinByIndex);
			Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "EndAPI:PurchaseResponse", OnMadePurchase);
			Messenger<int[]>.AddListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
			Messenger<long, int, string>.AddListener(gameObject, "EndAPI:UpdateForgeLoadoutLocal", OnUpdateForgeLoadoutLocal);

			Messenger<QuavaVoAPIModels.AwakenOptionResponse>.AddListener(gameObject, "AwakenOptionResponse", OnWakeUpResponse);

			if (mobileTapToRollover)
			{
				Messenger<int>.AddListener(gameObject, "ClosedShipDetailsPanel", OnClosedShipDetailsPanel);
			}

			// secondsRemainingForWakeup starts at int.MaxValue, so this usually starts the
			// coroutine, which then exits at once unless a resting countdown has been set up.
			if (secondsRemainingForWakeup > 0)
			{
				StartCoroutine("UpdateRestingTime");
			}

			if (started)
			{
				if (!portraitMode)
				{
					// Deferred by Invoke so the re-fetch runs after this enable call. It picks up
					// lobby, selection and price changes that were missed while disabled.
					Invoke("RefreshOnEnable", 0f);
				}

				Invoke("ShowOrHideControlsBasedOnMouseOver", 0f);
			}
		}
	}

	public void OnDisable()
	{
		if(objIsEnabled)
		{
			objIsEnabled = false;

			// remove as a listener
			Messenger<int>.RemoveListener(gameObject, c_SetLobbyType[(int)m_Type], OnSetLobbyShipType);
			Messenger<int, bool, bool>.RemoveListener(gameObject, c_SetSelection[(int)m_Type], OnSetShipSelection);
			Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool, bool, float>.RemoveListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);

			Messenger.RemoveListener(gameObject, "EndAPI:UserInfoRefreshed", OnLoadUserOptions);
			Messenger.RemoveListener(gameObject, "EndAPI:LoadUserInfoComplete", OnLoadUserOptions);
			Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "EndAPI:UserOptionsUpdated", OnUserOptionsUpdated);
			Messenger<int, int>.RemoveListener(gameObject, c_SelectSkinByIndex[(int)m_Type], OnSelectShipSkinByIndex);
			Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "EndAPI:PurchaseResponse", OnMadePurchase);
			Messenger<int[]>.RemoveListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
			Messenger<long, int, string>.RemoveListener(gameObject, "EndAPI:UpdateForgeLoadoutLocal", OnUpdateForgeLoadoutLocal);

			Messenger<QuavaVoAPIModels.AwakenOptionResponse>.RemoveListener(gameObject, "AwakenOptionResponse", OnWakeUpResponse);

			if (mobileTapToRollover)
			{
				Messenger<int>.RemoveListener(gameObject, "ClosedShipDetailsPanel", OnClosedShipDetailsPanel);
			}

			// Stops by the same string name that was used to start it; a coroutine started by name
			// can only be stopped this way.
			StopCoroutine("UpdateRestingTime");
		}
	}

	// FixedUpdate is independent of framerate, this is the preferred way to poll for mouse position over a collider
	// without resorting to custom colliders exclusively for this popup work
	private void FixedUpdate()
	{
		// Polls for the pointer leaving the tile only while it is over it, and only for tiles
		// without a rollover popup.
		if (isMouseOver && !hasRolloverPopup)
		{
			CheckIfMouseExited();
		}
	}

	private void LateUpdate()
	{
		// Without a popup this raycasts every frame, so OnMouseExit also runs every frame while
		// the pointer is outside the tile.
		if (!hasRolloverPopup)
		{
			CheckIfMouseExited();
		}

		// All handlers set only the dirty flag, so several state changes in one frame cost a
		// single redraw.
		if (controlsAreDirty)
		{
			RefreshControls();
		}
	}

	/// <summary>
	/// There are two input styles. Hover mode reacts to MOVE and MOVE_OFF. Press mode
	/// (m_PressRollovers) reacts to TAP, and because TAP is caught by the first branch, only the
	/// release events reach the second one.
	/// </summary>
	public void OnShipButtonInputDelegate(ref POINTER_INFO ptr)
	{
		if(!m_PressRollovers)
		{
			// mouse enter
			if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
			{
				// With mobileTapToRollover set, hovering never opens the rollover.
				if(!isMouseOver && !mobileTapToRollover)
				{
					OnMouseEnter();
				}
			}
			// mouse exit
			else if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
			{
				CheckIfMouseExited();
			}
		}
		
		if(m_PressRollovers)
		{
			// mouse up, down, or drag -- if roll over is shown, dismiss
			if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
			{
				if(!isMouseOver)
				{
					OnMouseEnter();
				}
				else
				{
					// Tapping an already open tile exits and re-enters, which re-broadcasts the
					// rollover for this item rather than closing it.
					OnMouseExit();
					OnMouseEnter();
				}
			}
			else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
			{
				if(isMouseOver)
				{
					OnMouseExit();
				}
			}
		}		
	}

	public void OnMouseEnterInputDelegate(ref POINTER_INFO ptr)
	{
		// mouse enter
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE && !isMouseOver)
		{
			OnMouseEnter();
		}
	}

	/// <summary>
	/// Announces this item through MouseOverShip with its option ID; OnMouseExit sends -1 on the
	/// same message to hide the popup.
	/// </summary>
	public void OnMouseEnter()
	{
		if (portraitMode)
		{
			return;
		}
		
		isMouseOver = true;
		
		ShowOrHideControlsBasedOnMouseOver();
		
		// rollover popup
		if(!ComingSoon())
		{
			// A popup is shown either always (hasRolloverPopup) or only off mobile
			// (hasRolloverIfNotMobile).
			if(hasRolloverPopup || (hasRolloverIfNotMobile && !PlatformExtraInfo.IsMobile(true)))
			{
				int idToShow = GetShipID();
				Messenger<int, Type>.BroadcastToAllListeners("MouseOverShip", ref idToShow, ref m_Type);
			}
		}
	}

	public void OnMouseExit()
	{
		// In mobileTapToRollover mode the pointer leaving does nothing; only
		// OnClosedShipDetailsPanel clears the hover state.
		if (portraitMode || mobileTapToRollover)
		{
			return;
		}
		
		isMouseOver = false;
		ShowOrHideControlsBasedOnMouseOver();

		// rollover popup
		if(!ComingSoon())
		{
			if(hasRolloverPopup || (hasRolloverIfNotMobile && !PlatformExtraInfo.IsMobile(true)))
			{
				int idToShow = -1; // pass an invalid index to hide
				Messenger<int, Type>.BroadcastToAllListeners("MouseOverShip", ref idToShow, ref m_Type);
			}
		}
	}

	/// <summary>
	/// Scroll lists select on snap through this path; clicks come through OnShipSelected instead.
	/// </summary>
	public void OnShipSelectedBySnapping()
	{
		// say who was selected
		ProcessShipSelection();
	}

	public void OnShipSelected()
	{
		// In scroll-list mode a click only tells the list which tile was clicked, and the list
		// selects the tile later by snapping.
		if (selectForScrollList)
		{
			PanelShipThumbnail pst = this;
			Messenger<PanelShipThumbnail>.BroadcastToAllListeners("ShipThumbnailClicked", ref pst);
			return;
		}

		// say who was selected
		ProcessShipSelection();
	}

	/// <summary>
	/// Outside a lobby, pre-room or preselect screen a click opens details, or an IAP prompt for
	/// rotation offers to non-premium users. Inside them, it tries to equip the item. A tile
	/// already selected by the local player ignores clicks.
	/// </summary>
	private void ProcessShipSelection()
	{
		// say who was selected
		bool isPre = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isPre);
		if(!isInLobbyRoom && !isPre && !isPreselect)
		{
			if(!ComingSoon())
			{
				QuavaVoAPIModels.UserRecord userRec = null;
				Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref userRec);

				if (isShowingRotationOffer && !forDisplayOnly && !userRec.PremiumUser)
				{
					JavaScriptCommunicator.PromptIapPurchase(GetShipID());
				}
				else
				{
					OnGetShipDetails();
				}
			}
		}
		else if (!isSelectedByLocalPlayer)
		{
			// restrictions on selecting particular ships
			if (GlobalSettings.sAdventureRequiredOptions != null && GlobalSettings.sAdventureRequiredOptions.Length > 0)
			{
				int thisShipOptionID = GetShipID();
				QuavaVoAPIModels.Option thisOption = null;
				if (QuavaVoAPIUtilities.GetOption(thisShipOptionID, out thisOption, QuavaVo.Localization.Locale.xx))
				{
					bool canUse = true;

					QuavaVoAPIModels.Option otherOption;
					for (int i = 0; i < GlobalSettings.sAdventureRequiredOptions.Length; ++i)
					{
						if (GlobalSettings.sAdventureRequiredOptions[i] == thisShipOptionID)
						{
							break;
						}

						if (QuavaVoAPIUtilities.GetOption(GlobalSettings.sAdventureRequiredOptions[i], out otherOption, QuavaVo.Localization.Locale.xx) &&
								otherOption.Type == thisOption.Type)
						{
							// another option of this type was found, thus mustn't be able to equip this one
							canUse = false;
							break;
						}
					}

					if (!canUse)
					{
						return;
					}
				}
			}

			int shipIndex = GetShipID();
			// SelectShip is broadcast before the ownership test, so listeners hear about unowned
			// and coming-soon items too.
			Messenger<int, Type>.BroadcastToAllListeners("SelectShip", ref shipIndex, ref m_Type);

			if(!ComingSoon())
			{
				// Equipping needs the item to be owned, free or usable by a developer, and it must
				// not be held by another player when selection is exclusive.
				if((isOwned || isFree || playerIsDeveloper) && (!isSelectedByOtherPlayer || !selectionIsExclusive))
				{
					if (!string.IsNullOrEmpty(GlobalSettings.sAdventureMapName))
					{
						// A resting item in Adventure mode is refused without playing either
						// sound.
						if (isRestingAdventure)
						{
							// don't select ships that are flying right now in Adventure mode
							return;
						}
					}

					// The lobby is given the list index, not the option ID.
					Messenger<int>.BroadcastToAllListeners(c_SetLobbyType[(int)m_Type], ref shipTypeIndex);

					// Preselect keeps the stored favorites. It reads the current weapon and ship
					// IDs, replaces the one matching this tile's type with this item's ID, and
					// writes both back. For avatars neither ID is replaced, so the favorites are
					// resent unchanged.
					if (isPreselect)
					{
						int newWeapon = -1;
						int newShip = -1;
						Messenger<int, int>.BroadcastToAllListeners("EndAPI:GetFavoriteOptions", ref newWeapon, ref newShip);
						int preselectDragonID = newShip;
						int preselectWeaponID = newWeapon;
						
						if (m_Type == Type.SHIP)
						{
							Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref shipTypeIndex, ref preselectDragonID);
						}
						else if (m_Type == Type.WEAPON)
						{
							Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref shipTypeIndex, ref preselectWeaponID);
						}
						
						Messenger<int, int>.BroadcastToAllListeners("EndAPI:FavoriteOptionChanged", ref preselectWeaponID, ref preselectDragonID);
					}

					if (selectedSkin != -1)
					{
						Messenger<int>.BroadcastToAllListeners(c_SetLobbySkin[(int)m_Type], ref selectedSkin);
					}
					
					// play a sound
					if(null != soundOnClick_Success)
					{
						soundOnClick_Success.PlayOneShot(soundOnClick_Success.clip, AudioListener.volume);
					}
				}
				else
				{	
					// play a sound
					if(null != soundOnClick_Failure)
					{
						soundOnClick_Failure.PlayOneShot(soundOnClick_Failure.clip, AudioListener.volume);
					}
				}

			}
			else
			{
				// play a sound
				if(null != soundOnClick_Failure)
				{
					soundOnClick_Failure.PlayOneShot(soundOnClick_Failure.clip, AudioListener.volume);
				}
			}
		}
	}
	
	/// <summary>
	/// Selection is matched by list index. This broadcast is honoured only outside the lobby room;
	/// inside it, OnSetShipSelection tracks selection per player.
	/// </summary>
	private void OnSetLobbyShipType(ref int newShipIndex)
	{
		if (!isInLobbyRoom) {
			controlsAreDirty |= SetValue(ref isSelectedByLocalPlayer, (newShipIndex == shipTypeIndex));
		}
	}

	/// <summary>
	/// Selected by the local player and selected by another player are exclusive outcomes of one
	/// message, and a false selected clears both flags.
	/// </summary>
	private void OnSetShipSelection(ref int shipIndex, ref bool selected, ref bool localPlayer)
	{
		// only do something if this is sent to me
		if(shipTypeIndex == shipIndex)
		{
			controlsAreDirty |= SetValue(ref isSelectedByLocalPlayer, (selected && localPlayer));
			controlsAreDirty |= SetValue(ref isSelectedByOtherPlayer, (selected && !localPlayer));

			// force refresh control
			controlsAreDirty = true;
		}
	}

	/// <summary>
	/// Any entry or exit resets selection and lock. Prices are re-read on entry because the free
	/// state comes from the lobby free list there.
	/// </summary>
	private void OnJoinedLobbyRoom(ref bool entered)
	{
		bool prevStateSelected = GetStateSelected();
		bool prevStateDisabled = GetStateDisabled();

		isInLobbyRoom = entered;
		
		// was anything selected at this time?
		controlsAreDirty |= SetValue(ref isSelectedByLocalPlayer, false);
		controlsAreDirty |= SetValue(ref isSelectedByOtherPlayer, false);
		controlsAreDirty |= SetValue(ref isLocked, false);

		//is the color different?
		if(isInLobbyRoom)
		{
			if((prevStateSelected != GetStateSelected()) || (prevStateDisabled != GetStateDisabled()))
			{
				// force refresh control
				controlsAreDirty = true;
			}
		}

		if (isInLobbyRoom)
		{
			//Be sure prices are correct
			RefreshCostStatus();
		}
	}
	
	/// <summary>
	/// Only an imminent launch updates the lock, so a lock taken during the countdown stays until
	/// the next imminent-launch message or a room change.
	/// </summary>
	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		if (ImminentLaunch)
		{
			controlsAreDirty |= SetValue(ref isLocked, Active);
		}
	}

	/// <summary>
	/// Writes only on change and reports whether it changed. Callers combine the result with |=, so
	/// a handler can set the dirty flag but never clear it. Example: isLocked false and val true
	/// gives a write and true.
	/// </summary>
	private bool SetValue<T>(ref T variable, T val) where T: IComparable
	{
		if (variable.CompareTo(val) != 0)
		{
			variable = val;
			return true;
		}

		return false;
	}
	
	private void OnLoadUserOptions()
	{
		if (portraitMode)
		{
			return;
		}

		RefreshOwnedStatus();
		RefreshCostStatus();
	}
	
	/// <summary>
	/// Options arriving later can finally resolve an index that had no option when Start ran.
	/// </summary>
	private void OnLoadOptionsComplete()
	{
		if(shipTypeIndex != -1)
		{
			LoadShip();
		}
	}
	
	protected void OnUserOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList updatedOptions)
	{
		if (updatedOptions == null || updatedOptions.Updates == null)
		{
			return;
		}

		// A single matching update is enough, so the loop stops at the first one.
		foreach (QuavaVoAPIModels.UserOptionUpdate update in updatedOptions.Updates)
		{
			if (update.UserOption.OptionID == shipID)
			{
				RefreshOwnedStatus();
				controlsAreDirty = true;
				break;
			}
		}
	}
	
	/// <summary>
	/// AUTO leaves the currency choice to the purchase dialog, unlike the per-currency buy handlers
	/// below.
	/// </summary>
	private void OnBuyShip()
	{
		int purchaseShipIndex = GetShipID();
		PurchaseDialogListener.Currency cur = PurchaseDialogListener.Currency.AUTO;
		Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref purchaseShipIndex, ref cur);
	}

	private void OnGetShipDetails()
	{
		MainMenuManager.Menu shipDetails = MainMenuManager.Menu.ShipDetails;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.CreateMenu, ref shipDetails);

		// request this ship's detail info
		int shipOption = GetShipID();
		Messenger<int>.BroadcastToAllListeners("OpenWebDetails", ref shipOption);
	}

	/// <summary>
	/// Ownership is re-read after any purchase because RefreshOwnedStatus also works out developer
	/// access and mastery.
	/// </summary>
	private void OnMadePurchase(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		RefreshOwnedStatus();

		// force refresh control
		if (optionID == shipID)
		{
			controlsAreDirty = true;
		}
	}

	private void OnSetForgeRequiresVisitList(ref int[] requiresVisitList)
	{
		if (null != forgeStatusComplete)
		{
			controlsAreDirty = true;
		}
	}

	private void OnUpdateForgeLoadoutLocal(ref long endAccountID, ref int weaponID, ref string loadout)
	{
		if ((null != forgeStatusComplete) || (null != forgeStatusInProgress))
		{
			controlsAreDirty = true;
		}
	}

	/// <summary>
	/// Skin changes are keyed by list index, like selection.
	/// </summary>
	private void OnSelectShipSkinByIndex(ref int skinIndex, ref int shipIndex)
	{
		if (shipIndex != shipTypeIndex)
		{
			// stop something is happening to a different ship
			return;
		}
		
		// set it to the texture
		if (null != shipThumbnail)
		{
			Messenger<int>.Broadcast(shipThumbnail, "SetThumbnailSkin", ref skinIndex);
		}
		
		if (skinIndex != selectedSkin)
		{
			selectedSkin = skinIndex;
			
			// A changed skin is forwarded to the lobby only while this tile is the local player's
			// lobby choice.
			if (isInLobbyRoom && isSelectedByLocalPlayer)
			{
				Messenger<int>.BroadcastToAllListeners(c_SetLobbySkin[(int)m_Type], ref selectedSkin);
			}
		}
	}

	private void OnWakeUpResponse(ref QuavaVoAPIModels.AwakenOptionResponse response)
	{
		// Only a successful wake-up for this exact option clears the resting state and hides its
		// overlay.
		if (response.success && response.OptionIDAwoken == shipID)
		{
			isRestingAdventure = false;
			Utilities.HideAllRecursively(restingOverlay, true);// Hide resting overlay
		}
	}

	/// <summary>
	/// used only when ships that are portrait-only select a thumbnail, they can dismiss via this web call
	/// </summary>
	private void OnClosedShipDetailsPanel(ref int optionID)
	{
		// Does the same work as OnMouseExit but without its early returns, which is how mobile
		// tap-to-rollover tiles close their popup.
		if (optionID == shipID)
		{
			isMouseOver = false;
			
			ShowOrHideControlsBasedOnMouseOver();

			// rollover popup
			if (!ComingSoon())
			{
				if (hasRolloverPopup || (hasRolloverIfNotMobile && !PlatformExtraInfo.IsMobile(true)))
				{
					int idToShow = -1; // pass an invalid index to hide
					Messenger<int, Type>.BroadcastToAllListeners("MouseOverShip", ref idToShow, ref m_Type);
				}
			}
		}
	}

	//
	// Set the controls on/off based on state
	//
	public void RefreshControls()
	{
		// Redraws every widget from the cached flags. Each widget is optional and null-checked, so
		// one prefab may carry any subset of them.
		if(null != shipName)
		{
			string textName = shipName;
			if( m_Type == Type.SHIP )
			{
				if(includeTierInName)
				{
					if (isOwned || isFree || playerIsDeveloper)
					{
						// Owned, free or developer-usable ships get their highest owned tier,
						// converted by Utilities.ToRoman, appended to the name.
						textName = textName + " " + Utilities.ToRoman(QuavaVoAPIUtilities.GetHighestTier(shipID));
					}
				}
			}
			Utilities.UpdateTextOnParentAndChildren(textShipName, textName, false);
		}

		if(null != buttonBuyIGC)
		{
			// Each buy button is hidden while the item is coming soon or its currency is not
			// allowed, as decided by RefreshCostStatus.
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyIGC.gameObject, (ComingSoon() || !canBuyWithIgc));
		}

		if(null != buttonBuyPC)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyPC.gameObject, (ComingSoon() || !canBuyWithPc));
		}

		if(null != buttonBuyIAP)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyIAP.gameObject, (ComingSoon() || !canBuyWithIap));
		}

		if(null != textComingSoon)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textComingSoon.gameObject, (!isComingSoon));
		}

		if(null != buttonShip)
		{
			// The lobby countdown lock disables clicking but leaves the button visible.
			buttonShip.controlIsEnabled = (!isLocked);
		}
		
		if(null != iconFree)
		{
			bool hideFree = (!isFree || ComingSoon());
			// A LocalizedObject, when present, handles hiding the free icon itself; otherwise the
			// generic recursive hide is used.
			LocalizedObject locFree = iconFree.GetComponent<LocalizedObject>();

			if (null != locFree)
			{
				locFree.Hide(hideFree);
			}
			else
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconFree.gameObject, hideFree);
			}
		}
		
		if(null != iconRecommended)
		{
			iconRecommended.SetActive(isRecommended);
		}

		if ((null != iconSale) || (null != saleRollover))
		{
			// Sale widgets are hidden once the item is owned, even if the sale is still running.
			bool hideSale = (isOwned || !isOnSale);

			if (null != iconSale)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconSale.gameObject, hideSale);
			}
			
			if( null != saleRollover )
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText( saleRollover, hideSale );
			}

			if (null != saleText)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(saleText.gameObject, (hideSale || EndSaleDate.Ticks == 0));
			}
			
			if(null != salePercentOffText)
			{
				// Sale amounts under 0.001 in magnitude count as zero and hide the percentage
				// label.
				Utilities.HideParentAndChildrenButtonsSpritesAndText( salePercentOffText.gameObject, 
				                                                     ( hideSale || !( Mathf.Abs( saleAmount ) >= 0.001f ) ) );
			}
			
			if(!hideSale)
			{
				// Cancelling first keeps repeated redraws from stacking several one-second
				// UpdateSale timers.
				CancelInvoke("UpdateSale");
				if (EndSaleDate.Ticks > 0)
				{
					InvokeRepeating("UpdateSale", 0.0f, 1.0f);
				}

				if (null != salePercentOffText)
				{
					// Example: saleAmount 0.25 rounds to 25 and shows "25%".
					salePercentOffText.Text = Mathf.RoundToInt(saleAmount*100.0f).ToString() + "%";
				}
			}
		}

		if ((null != iconLimited) || (null != limitedRollover))
		{
			bool hideLimited = true;

			if (null != iconLimited)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconLimited.gameObject, hideLimited);
			}

			if (null != limitedRollover)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(limitedRollover, hideLimited);
			}

			if (null != limitedText)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(limitedText.gameObject, hideLimited);
			}
		}

		if (null != iconNew)
		{
			bool hideNew = true;
			
			if (null != iconNew)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconNew.gameObject, hideNew);
			}
		}

		if(null != bgFrame)
		{
			// Selected and unselected colors are set here, and ShowOrHideControlsBasedOnMouseOver
			// at the end may then replace the unselected one with the hover color.
			Color frameToUse = GetStateSelected() ? frameColorSelected : frameColorUnselected;
			Utilities.SetColorOnParentAndChildrenButtonsSpritesAndText(bgFrame.gameObject, frameToUse);

		}

		if(null != overlayDisableState)
		{
			bool isDisabled = GetStateDisabled();
			Color stateColor = isDisabled ? overlayColorDisabled : overlayColorEnabled;
			// The overlay color is compared first so an unchanged color is not rewritten on every
			// redraw.
			if(stateColor != overlayDisableState.color)
			{
				overlayDisableState.Color = stateColor;
			}
		}

		if (null != overlaySelectedByOther)
		{
			overlaySelectedByOther.Hide(!(isSelectedByOtherPlayer && selectionIsExclusive));
		}

		if (null != buttonForgeFinish)
		{
			Utilities.HideAllRecursively(buttonForgeFinish.gameObject, true);
		}


		if (m_Type == Type.SHIP)
		{
			RefreshDragonControls();
		}
		else if (m_Type == Type.WEAPON)
		{
			RefreshWeaponControls();
		}

		if ((null != forgeStatusComplete) || (null != forgeStatusInProgress) || (null != forgeStatusPercent))
		{
			// The forge block treats this tile's option ID as a weapon ID. The complete marker
			// shows when the ID is in the requires-visit list, unless it is the weapon currently
			// open in the forge.
			int weaponID = GetShipID();

			bool forgeStatusVis = false;
			bool repairStatusVis = false;
			if (ForgeManager.ActiveWeaponID != weaponID)
			{
				int[] copy = null;
				Messenger<int[]>.BroadcastToAllListeners("GetForgeRequiresVisitList", ref copy);
				if (null != copy)
				{
					for (int i = 0; i < copy.Length; ++i)
					{
						if (copy[i] == weaponID)
						{
							forgeStatusVis = true;
							break;
						}
					}
				}
			}
			
			// compute the %
			long userEndID = -1;
			string loadoutJson = string.Empty;
			Messenger<long, int, string>.BroadcastToAllListeners("EndAPI:GetUserForgeLoadout", ref userEndID, ref weaponID, ref loadoutJson);
			ForgeLoadout loadoutData = new ForgeLoadout(loadoutJson);
			int loadoutCount = 0;
			// Filled loadout entries decide whether the in-progress marker can show; the empty
			// ones feed the percentage.
			foreach (string curLoadoutEntry in loadoutData.Entries.Values)
			{
				if (!string.IsNullOrEmpty(curLoadoutEntry))
				{
					loadoutCount++;
				}
			}
			repairStatusVis = loadoutCount > 0;

			int loadoutCountNone = loadoutData.Entries.Count - loadoutCount;
			float loadoutPct = 0.0f;
			ForgeDefinition def = null;
			Messenger<ForgeDefinition>.BroadcastToAllListeners("GetForgeDefinition", ref def);
			if (null != def)
			{
				// Example: 10 entries with 7 filled and a definition total of 10 leave 3 empty, so
				// the label reads 30%. A value of 0.4 is raised to 1 so it does not read 0%.
				loadoutPct = (loadoutCountNone * 100.0f) / def.GetTotalDefinitionCount();
				// rounding up so that a barely started forge does not show 0%
				if ((loadoutPct > 0.0f) && (loadoutPct < 1.0f))
				{
					loadoutPct = 1.0f;
				}
			}

			if (null != forgeStatusComplete)
			{
				Utilities.HideAllRecursively(forgeStatusComplete, !forgeStatusVis);
			}

			if (null != forgeStatusInProgress)
			{
				// In progress is hidden when nothing is loaded, and also when complete is showing,
				// so at most one marker is visible.
				Utilities.HideAllRecursively(forgeStatusInProgress, (!repairStatusVis || forgeStatusVis));
			}

			if (null != forgeStatusPercent)
			{
				forgeStatusPercent.Text = LocalizationManager.Translate("UImainmenuassets_percentForged", null, Mathf.FloorToInt(loadoutPct).ToString());
			}

		}

		int waitForOpenPackContents = 0;
		// While pack contents are pending, the owned count text is still updated but its
		// visibility is left as it was.
		Messenger<int>.BroadcastToAllListeners("IsWaitingForOpenPackContents", ref waitForOpenPackContents);

		if (amountOwned != null)
		{
			if (isOwned)
			{
				int count = 0;
				for (int i = 0; i < m_NumOwnedByTier.Count; i++)
				{
					count += m_NumOwnedByTier[i];
				}
				amountOwned.Text = count.ToString();

				if (waitForOpenPackContents == 0)
				{
					// A total of zero hides the count even for owned items.
					Utilities.HideAllRecursively(amountOwned.gameObject, (count > 0 ? false : true));
				}
			}
			else
			{
				Utilities.HideAllRecursively(amountOwned.gameObject, true);
			}
		}

		// Runs last so hover colors and rollover alpha take precedence over what was set above.
		ShowOrHideControlsBasedOnMouseOver();

		controlsAreDirty = false;
	}
	
	/// <summary>
	/// The tier counts come from the option's user values: the option itself gives tier one, and
	/// the children keyed by m_Tier2Option and m_Tier3Option give the others. If the option or its
	/// values are missing, the previous counts are kept.
	/// </summary>
	private void RefreshDragonControls()
	{
		int dragonID = GetShipID();
		QuavaVoAPIModels.Option dragonOption = null;
		Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref dragonID, ref dragonOption);

		if (m_CombineButton != null)
		{
			Utilities.HideAllRecursively(m_CombineButton.gameObject, true);
		}

		if (dragonOption != null && (dragonOption.UserValues != null))
		{
			m_NumOwnedByTier[0] = dragonOption.UserValues.Count;

			QuavaVoAPIModels.UserOption tier2 = null;
			if (dragonOption.UserValues != null && dragonOption.UserValues.Children != null && dragonOption.UserValues.Children.TryGetValue(m_Tier2Option, out tier2))
			{
				m_NumOwnedByTier[1] = tier2.Count;
			}

			tier2 = null;
			if (dragonOption.UserValues != null && dragonOption.UserValues.Children != null && dragonOption.UserValues.Children.TryGetValue(m_Tier3Option, out tier2))
			{
				m_NumOwnedByTier[2] = tier2.Count;
			}
		}

		// The combine button appears when any single tier holds at least three copies.
		for (int i = 0; i < m_NumOwnedByTier.Count; i++)
		{
			if (m_CombineButton != null && m_NumOwnedByTier[i] >= 3)
			{
				Utilities.HideAllRecursively(m_CombineButton.gameObject, false);
				break;
			}
		}
	}

	/// <summary>
	/// Weapons track only a single count; the combine button appears at three or more copies.
	/// </summary>
	private void RefreshWeaponControls()
	{
		if (m_CombineButton != null)
		{
			Utilities.HideAllRecursively(m_CombineButton.gameObject, true);
		}

		int wepID = GetShipID();
		QuavaVoAPIModels.UserOption weaponOption = null;
		Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref wepID, ref weaponOption);

		if (weaponOption != null)
		{
			m_NumOwnedByTier[0] = weaponOption.Count;

			if (m_CombineButton != null && weaponOption.Count >= 3)
			{
				Utilities.HideAllRecursively(m_CombineButton.gameObject, false);
			}
		}
	}

	private bool GetStateSelected()
	{
		// Local selection counts as selected only in the lobby room or on a preselect tile.
		return isSelectedByLocalPlayer && (isInLobbyRoom || isPreselect);
	}

	private bool GetStateDisabled()
	{
		// Disabled is a lobby-only state: taken by another player with exclusive selection, or
		// neither owned nor free.
		return isInLobbyRoom && ((isSelectedByOtherPlayer && selectionIsExclusive) || (!(isOwned || isFree)));
	}
	
	private void UpdateSale()
	{
		// EndSaleDate is compared with UtcNow, so option end times must be in UTC for the
		// countdown to be right.
		TimeSpan span = new TimeSpan(EndSaleDate.Ticks - System.DateTime.UtcNow.Ticks);
        // More than one day shows a rounded day count, for example 3.2 days becomes "3 days".
        // Under a day it shows hours, minutes and seconds, for example "05:03:09".
        if (span.TotalDays > 1)
		{
			string unit = "days";
			if (span.TotalDays < 2)
			{
				unit = "day";
			}

            if (null != saleText)
			    saleText.Text = span.TotalDays.ToString("N0") + " " + unit;
		}
        else if(span.TotalDays >= 0)
		{
            if (null != saleText)
			    saleText.Text = span.Hours.ToString("d2") + ":" + span.Minutes.ToString("d2") + ":" + span.Seconds.ToString("d2");
		}
		else
		{
			// Once the sale has ended the timer stops, the sale flag is cleared and a back-end
			// refresh is requested so the new prices arrive.
			CancelInvoke("UpdateSale");

			controlsAreDirty = true;
			isOnSale = false;

			bool isUserIncompleteRefresh = true;
			Messenger<bool>.BroadcastToAllListeners("EndAPI:Refresh", ref isUserIncompleteRefresh);
		}
	}
	
	//
	// Ship option values
	//
	public void RefreshOwnedStatus()
	{
		// The ownership result is built locally and assigned only on change, so an unchanged state
		// does not redirty the controls.
		bool owned = false;
		int shipID = GetShipID();

		if (shipID >= 0)
		{
			controlsAreDirty = true;
	
			if (m_Type == Type.SHIP)
			{
				// Ships count as owned when any tier is held. Other items need an unlocked user
				// option with a count above zero.
				owned = QuavaVoAPIUtilities.HasAnyTier(shipID);
			}
			else
			{
				QuavaVoAPIModels.UserOption opt = null;
				Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref shipID, ref opt);

				owned = (opt != null && opt.Unlocked && (opt.Count > 0));
			}

			if (owned)
			{
				// The owned color replaces the unselected color for the rest of this tile's life;
				// it is not restored if ownership is lost.
				frameColorUnselected = frameColorOwned;
			}

			SetMasteryLevel(QuavaVoAPIUtilities.GetMasteryLevel(shipID));
		}

		playerIsDeveloper = GlobalSettings.IsDev;
		// Developer access makes the item count as owned even when shipID is unresolved.
		if (playerIsDeveloper && isDeveloperAccessible)
		{
			owned = true;
		}

		if (owned != isOwned)
		{
			isOwned = owned;
			controlsAreDirty = true;
		}
	}

	public void RefreshCostStatus()
	{
		bool free = false;
		bool sale = false;
		float amount = 0.0f;
		DateTime end = DateTime.MinValue;
		int shipID = GetShipID();

		if (shipID >= 0)
		{
			QuavaVoAPIModels.Option option = null;

			// The free state is worked out only outside Adventure mode, from the lobby free list
			// in a lobby room and from the option's AutoSet flag elsewhere. In Adventure, free
			// stays false.
			if (string.IsNullOrEmpty(GlobalSettings.sAdventureMapName))
			{
				// in the lobby, determine this from the free list
				if (isInLobbyRoom)
				{
					System.Collections.Generic.HashSet<int> copyOfFreeList = null;
					Messenger<System.Collections.Generic.HashSet<int>>.BroadcastToAllListeners(c_GetFreeList[(int)m_Type], ref copyOfFreeList);
					if (copyOfFreeList != null)
					{
						free = copyOfFreeList.Contains(shipID);
					}
				}
				else
				{
					Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref shipID, ref option);
					if (option != null)
					{
						free = option.AutoSet;
					}
				}

				if (restingOverlay != null)
				{
					Utilities.HideAllRecursively(restingOverlay, true);// Always hide resting overly when not in Adventure Mode
				}
			}

			// Lobby and Adventure paths have not fetched the option yet, so it is fetched here for
			// prices.
			if (option == null)
			{
				Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("EndAPI:GetOption", ref shipID, ref option);
			}

			if (option != null)
			{
				sale = option.IsOnSale;

				end = option.EndTime;
				// Example: PcCost 200 and PcSaleCost 150 give 1 - 0.75 = 0.25, a 25% discount.
				amount = sale ? (float)(1.0f - (option.PcSaleCost / (double)option.PcCost)) : 0.0f;

				canBuyWithIgc = false;
				// IGC buying is always off. PC needs a positive cost and platform permission, and
				// IAP is offered only when PC is not.
				canBuyWithPc = option.PcCost > 0 && PlatformExtraInfo.AllowPcPurchasing();
				canBuyWithIap = ((!canBuyWithPc) && (option.IapCost > 0));


				if (buttonBuyIGC != null)
				{
					SpriteText buyIGCButtonText = buttonBuyIGC.GetComponentInChildren<SpriteText>();
					if (null != buyIGCButtonText)
					{
						buyIGCButtonText.Text = option.IgcCost.ToString("N0");
					}
				}

				if (buttonBuyPC != null)
				{
					SpriteText buyPCButtonText = buttonBuyPC.GetComponentInChildren<SpriteText>();
					if (null != buyPCButtonText)
					{
						buyPCButtonText.Text = option.PcCost.ToString("N0");
					}
				}

				if (buttonBuyIAP != null)
				{
					SpriteText buyIAPButtonText = buttonBuyIAP.GetComponentInChildren<SpriteText>();
					if (null != buyIAPButtonText)
					{
						buyIAPButtonText.Text = LocalizationManager.GetLocalizedPrice(option.IapCost);
					}
				}

				if (saleCostPcText != null)
				{
					saleCostPcText.Text = sale ? option.PcSaleCost.ToString("N0") : string.Empty;
				}
			}
		}

		// Each cached value is replaced only on change, so a refresh that finds nothing new leaves
		// the controls clean.
		if (free != isFree)
		{
			isFree = free;
			controlsAreDirty = true;
		}

		if (sale != isOnSale)
		{
			isOnSale = sale;
			controlsAreDirty = true;
		}

		if (end != EndSaleDate)
		{
			EndSaleDate = end;
			controlsAreDirty = true;
		}

		if (amount != saleAmount)
		{
			saleAmount = amount;
			controlsAreDirty = true;
		}
	}

	//
	// Locking
	//
	public bool ComingSoon()
	{
		// A coming-soon item is still usable when it is developer-accessible and the player is a
		// developer.
		return isComingSoon && (!isDeveloperAccessible || !playerIsDeveloper);
	}

	//
	// set when the ship select is used in portrait-only mode
	//
	public void SetPortraitOnlyMode()
	{
		isFree = false;
		isComingSoon = false;
		isOnSale = false;
		isOwned = false;
		
		isDeveloperAccessible = false;
		playerIsDeveloper = false;
		
		// This runs before portraitMode is set, because OnMouseExit returns immediately once
		// portraitMode is true.
		if (isMouseOver)
		{
			OnMouseExit();
		}

		if (null != buttonShip)
		{
			// disable 
			buttonShip.controlIsEnabled = false;
		}

		controlsAreDirty = true;
		portraitMode = true;
	}

	//
	// pass a number starting at zero to set the level, or -1 to disable it
	//
	public void SetMasteryLevel(int level)
	{
		// Repeating the current level is a no-op. Any other level first destroys the old frame,
		// and a level outside the array, such as -1, leaves no frame at all.
		if (null == masteryFrames || 0 == masteryFrames.Length || level == curMasteryFrameLevel)
		{
			return;
		}

		curMasteryFrameLevel = level;

		if (null != masteryFrameInstance)
		{
			// trash the old instance if we have one
			Destroy(masteryFrameInstance);
			masteryFrameInstance = null;
		}
		
		if (level >= 0 && level < masteryFrames.Length &&
		    null != masteryFrames[level])
		{
			// create a new one
			masteryFrameInstance = Instantiate(masteryFrames[level], transform.position + masteryFrameOffset, transform.rotation) as GameObject;
			masteryFrameInstance.transform.parent = this.transform;

			// The prefab's local scale is copied after parenting, so the frame keeps its designed
			// size under this tile's transform.
			masteryFrameInstance.transform.localScale = masteryFrames[level].transform.localScale;

			Utilities.ScanChildrenUpward(this.transform);
		}
	}

	//
	// Set for marketplace, might hide some things
	//
	public void SetForDisplayOnly(bool isForDisplayOnly)
	{
		forDisplayOnly = isForDisplayOnly;
	}

	//
	// Send a message to the scene to return to the last menu
	//
	public void Dismiss()
	{
		Messenger.BroadcastToAllListeners("PlayerClosedMPSelectMenu");
	}

	//
	// add a tier to a ship name
	// useful for marketplace
	//
	public void AddTierToName(int tier)
	{
		// Uses shipID, so LoadShip must already have resolved it. The tiered name survives later
		// LoadShip calls because nameIsWritable is now false.
		nameIsWritable = false;
		shipName = QuavaVoAPIUtilities.GetTieredName(shipID, tier, QuavaVo.Localization.Locale.xx);
		textShipName.Text = shipName;
	}

	public int GetShipID()
	{
		return shipID;
	}


	/// <summary>
	///  Sets up ship options based on shipIndex
	/// </summary>
	void LoadShip()
	{
		// Cleared first so a failed index lookup leaves shipID at -1 rather than the previous
		// item's ID.
		shipID = -1;
		Messenger<int, int>.BroadcastToAllListeners(c_GetIDFromIndex[(int)m_Type], ref shipTypeIndex, ref shipID);

		QuavaVoAPIModels.Option option;
		// With no option the method returns early: name, image, skin buttons and the dirty flag
		// are all left as they were.
		if (!QuavaVoAPIUtilities.GetOption(shipID, out option, QuavaVo.Localization.Locale.xx))
		{
			return;
		}

		if (nameIsWritable)
		{
			shipName = option.Name;
		}

		string thumbnailUrl = (m_ImageType == ImageType.IMAGE ? option.ImageUrl : option.ThumbnailUrl);

		PlayerShipListUI.SShipInfo shipInfo = null;
		Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(c_GetInfoFromID[(int)m_Type], ref shipID, ref shipInfo);

		if (shipInfo != null)
		{
			if (nameIsWritable)
			{
				shipName = shipInfo.option.Name;
			}

			QuavaVoAPIModels.Option skinOption;
			// The selected skin's image replaces the base image only when the skin refers to a
			// different option and that option can be loaded.
			if (selectedSkin >= 0 &&
			    shipInfo.skinInfo != null &&
			    shipInfo.skinInfo.Length > selectedSkin &&
			    shipInfo.skinInfo[selectedSkin] != null &&
			    shipInfo.skinInfo[selectedSkin].optionID != shipID &&
			    QuavaVoAPIUtilities.GetOption(shipInfo.skinInfo[selectedSkin].optionID, out skinOption, QuavaVo.Localization.Locale.xx))
			{
				thumbnailUrl = (m_ImageType == ImageType.IMAGE ? skinOption.ImageUrl : skinOption.ThumbnailUrl);
			}
		}

		if (webThumbnail != null && !string.IsNullOrEmpty(thumbnailUrl))
		{
			webThumbnail.LoadImage(thumbnailUrl);
		}
		
		// Skin buttons receive the list index and the coming-soon state, so they can address this
		// item in their own messages.
		for (int i = 0; i < buttonSkin.Length; ++i)
		{
			if (null != buttonSkin[i])
			{
				buttonSkin[i].m_ShipIsComingSoon = ComingSoon();
				buttonSkin[i].SetShipIndex(shipTypeIndex);
			}
		}
		
		controlsAreDirty = true;
	}
	
	void FetchInitialStatus()
	{
		bool loaded = false;
		// Ownership and prices are read only once the user record exists; before that, the
		// user-loaded events call OnLoadUserOptions later.
		Messenger<bool>.BroadcastToAllListeners("EndAPI:IsUserLoaded", ref loaded);
		if (loaded)
		{
			RefreshOwnedStatus();
			RefreshCostStatus();
		}
		
		bool prevStateSelected = GetStateSelected();
		bool prevStateDisabled = GetStateDisabled();
		
		bool inLobby = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref inLobby);
		controlsAreDirty |= SetValue(ref isInLobbyRoom, inLobby);

		bool isSelected = false;
		bool isLocal = false;
		// The current lobby state is pulled and passed to the same handlers the push messages use,
		// so both paths update the flags the same way.
		Messenger<int, bool, bool>.BroadcastToAllListeners(c_GetSelection[(int)m_Type], ref shipTypeIndex, ref isSelected, ref isLocal);
		OnSetShipSelection(ref shipTypeIndex, ref isSelected, ref isLocal);
		
		bool impendingLaunchLock = false, commitedToLaunch = false;
		float timeRemaining = 0;
		Messenger<bool, bool, float>.BroadcastToAllListeners(MsgKeys.GetLobbyCountdownTimerStatus, ref impendingLaunchLock, ref commitedToLaunch, ref timeRemaining);
		OnLobbyCountdownTimer(ref impendingLaunchLock, ref commitedToLaunch, ref timeRemaining);
		
		//is the color different?
		if (isInLobbyRoom)
		{
			if((prevStateSelected != GetStateSelected()) || (prevStateDisabled != GetStateDisabled()))
			{
				// force refresh control
				controlsAreDirty = true;
			}
		}

		if (isInLobbyRoom)
		{
			//Be sure prices are correct
			RefreshCostStatus();
		}
		
		// Adventure resting state is checked last, after the lobby and price state are in place.
		CheckAdventureLastUsed();
	}

	private void RefreshOnEnable()
	{
		FetchInitialStatus();
	}
	
	private void CheckIfMouseExited()
	{
		// Raycasts the pointer against the button's own collider and calls OnMouseExit on a miss,
		// so hover ends without needing a separate collider.
		if(null != buttonShip && null != buttonShip.RenderCamera)
		{
			// this wants a real mouse position from stereo scripts
			Vector3 mousePos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();

			// find an object in the scene under the mouse
			Ray mouseRay = buttonShip.RenderCamera.ScreenPointToRay(mousePos);
			RaycastHit hit;

			if(!buttonShip.collider.Raycast(mouseRay, out hit, Mathf.Infinity))
			{
				// mouse exited collider
				OnMouseExit();
			}
		}
	}
	
	private void ShowOrHideControlsBasedOnMouseOver()
	{
		if(null != textShipName)
		{
			// The name is visible only on hover unless alwaysShowName is set.
			Utilities.HideAllRecursively(textShipName.gameObject, (!isMouseOver && !alwaysShowName));
		}

		// A locally selected tile keeps its selected frame color instead of switching to hover
		// colors.
		if(null != bgFrame && !isSelectedByLocalPlayer)
		{
			Color frameToUse = (isMouseOver && !ComingSoon()) ? frameColorHover : frameColorUnselected;
			Utilities.SetColorOnParentAndChildrenButtonsSpritesAndText(bgFrame.gameObject, frameToUse);
		}

		if(null != saleRollover)
		{
			Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(saleRollover.gameObject, isMouseOver ? 1.0f : 0.0f);
		}

		if (null != limitedRollover)
		{
			Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(limitedRollover.gameObject, isMouseOver ? 1.0f : 0.0f);
		}

		if (null != forgeStatusPercent)
		{
			Utilities.HideAllRecursively(forgeStatusPercent.gameObject, !isMouseOver);
		}
	}
	
	// buy with igc
	private void OnBuyIgc()
	{
		// Opens the purchase dialog with a fixed currency; the IGC, PC and IAP handlers differ
		// only in the currency passed.
		int purchaseShipIndex = GetShipID();
		if (purchaseShipIndex >= 0)
		{
			PurchaseDialogListener.Currency cur = PurchaseDialogListener.Currency.IGC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref purchaseShipIndex, ref cur);
		}
	}
	
	//Combine button was pressed open the combining panel
	private void OnCombineDragon()
	{
		// Finds the combine panel through the main menu and passes this item's ID and type;
		// nothing is sent if no panel is returned.
		UIPanel combinePanel = null;
      	MainMenuManager.Menu combine = MainMenuManager.Menu.CombinePanel;
		Messenger<MainMenuManager.Menu, UIPanel>.BroadcastToAllListeners("GetPanelFromMainMenu", ref combine, ref combinePanel);
	
		CombiningData data = new CombiningData();
		data.ShipID = GetShipID();
		data.ShipType = this.m_Type;

		if (combinePanel != null)
		{
			combinePanel.gameObject.BroadcastMessage("OpenCombineDragonsPanel", data, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The message box calls ConfirmedForgeCombine by name when the user confirms.
	/// </summary>
	private void OnRequestInstaForge()
	{
        MonoBehaviour script = this;
        string message = "MessageBox_YesNo";
	    string methodCallback = "ConfirmedForgeCombine";
	    string methodParam = string.Empty;
        string text = "Combine three(3) of this weapon to fully upgrade it?";
        string buttons = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes", null), LocalizationManager.Translate("UImainmenuassets_No", null));
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref message, ref script, ref methodCallback, ref methodParam, ref text, ref buttons);
	}

	void ConfirmedForgeCombine()
	{
		int weaponID = GetShipID();
		Messenger<int>.BroadcastToAllListeners("RequestForgeCombine", ref weaponID);
	}
	
	// buy with payment card
	private void OnBuyPc()
	{
		int purchaseShipIndex = GetShipID();
		if (purchaseShipIndex >= 0)
		{
			PurchaseDialogListener.Currency cur = PurchaseDialogListener.Currency.PC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref purchaseShipIndex, ref cur);
		}
	}
	
	// buy with iap
	private void OnBuyIap()
	{
		int purchaseShipIndex = GetShipID();
		if (purchaseShipIndex >= 0)
		{
			PurchaseDialogListener.Currency cur = PurchaseDialogListener.Currency.IAP;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref purchaseShipIndex, ref cur);
		}
	}

	// "go to" this ship in the forge
	private void OnForgeGoto()
	{
		int shipIndex = GetShipID();
		if (shipIndex >= 0)
		{
			bool doActivate = true;
			Messenger<bool, int>.BroadcastToAllListeners("ActivateForge", ref doActivate, ref shipIndex);
		}
	}

	private void OnForgeFinish()
	{
	}

	/// <summary>
	/// Only runs in Adventure mode. The last-used and resting-finished times come from the user
	/// option's extra data for weapons and ships. Avatars have none, so they never rest.
	/// </summary>
	private void CheckAdventureLastUsed()
	{
		if (!string.IsNullOrEmpty(GlobalSettings.sAdventureMapName))
		{
			QuavaVoAPIModels.UserOption userOption = null;
			Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref shipID, ref userOption);

			DateTime readyDate = DateTime.MinValue;
			DateTime finishedDate = DateTime.MaxValue;
			if (userOption != null)
			{
				if (m_Type == Type.WEAPON)
				{
					QuavaVoAPIModels.WeaponExtraData equippedUserExtraData = userOption.DeserializeData<QuavaVoAPIModels.WeaponExtraData>();
					if (null != equippedUserExtraData)
					{
						readyDate = equippedUserExtraData.AdventureLastUsed;
						finishedDate = equippedUserExtraData.AdventureRestingFinished;
					}
				}
				else if (m_Type == Type.SHIP)
				{
					QuavaVoAPIModels.ShipExtraData equippedUserExtraData = userOption.DeserializeData<QuavaVoAPIModels.ShipExtraData>();
					if (null != equippedUserExtraData)
					{
						readyDate = equippedUserExtraData.AdventureLastUsed;
						finishedDate = equippedUserExtraData.AdventureRestingFinished;
					}
				}
			}

			// A missing time, or act 0, means not resting.
			if (readyDate == DateTime.MinValue || finishedDate == DateTime.MaxValue || GlobalSettings.sAdventureAct == 0)
			{
				isRestingAdventure = false;

				if (restingOverlay != null)
				{
					Utilities.HideAllRecursively(restingOverlay, true);
				}
			}
			else
			{
				DateTime lastSync = DateTime.MinValue;
				Messenger<DateTime>.BroadcastToAllListeners("EndAPI:GetGameInfoTimeStamp", ref lastSync);
				
				if (lastSync != DateTime.MinValue)
				{
					// The remaining time is last use plus 24 hours minus the present time,
					// estimated as the last server sync plus Time.time. Example: used at 10:00,
					// synced at 20:00, Time.time 3600 gives 13 hours, 46800 s. Without a sync
					// time, the previous countdown value is kept.
					TimeSpan timeRemaining = readyDate.AddHours(24) - lastSync.AddSeconds(Time.time);
					secondsRemainingForWakeup = (int)timeRemaining.TotalSeconds;
				}
				
				Utilities.HideAllRecursively(restingOverlay, false); // Show resting overlay
				Utilities.SetTransitionAlphaOnParentAndChildrenButtonsSpritesAndText(restingOverlay, 1.0f, true); // force color change
								
				wakeUpFinishTime = finishedDate;
				isRestingAdventure = true;
				Messenger.BroadcastToAllListeners("RestingOptionFound"); // maps use this to disable selection
				
				// Restarting the countdown keeps a single running copy after repeated checks.
				StopCoroutine("UpdateRestingTime");
				StartCoroutine("UpdateRestingTime");
				
				QuavaVoAPIModels.Option skipTimeOption;
				if (restingPriceLabel != null && QuavaVoAPIUtilities.GetOption(wakeUpOptionID, out skipTimeOption, QuavaVo.Localization.Locale.xx))
				{
					restingPriceLabel.Text = skipTimeOption.PcCost.ToString("F0");
				}
			}
		}
	}

	/// <summary>
	/// Compares the wake-up price with the user's PC balance. With enough balance, a confirm box
	/// calls ConfirmedAwakeEquipment; otherwise an offer box calls GetMorePC.
	/// </summary>
	private void OnAwakeEquipmentButtonPressed()
	{
		QuavaVoAPIModels.Option skipTimeOption;
		if (QuavaVoAPIUtilities.GetOption(wakeUpOptionID, out skipTimeOption, QuavaVo.Localization.Locale.xx))
		{
			restingPriceLabel.Text = skipTimeOption.PcCost.ToString("F0");

			QuavaVoAPIModels.UserRecord user = null;
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("EndAPI:GetUserInfo", ref user);
			if (null != user && skipTimeOption.PcCost <= user.PcBalance)
			{
		        MonoBehaviour script = this;
		        string message = "MessageBox_YesNo";
			    string methodCallback = "ConfirmedAwakeEquipment";
			    string methodParam = string.Empty;
				string text = "Spend a Dragonbuck to instantly awaken?";
				string buttons = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes", null), LocalizationManager.Translate("UImainmenuassets_No", null));
				Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref message, ref script, ref methodCallback, ref methodParam, ref text, ref buttons);
			}
			else
			{
				MonoBehaviour script = this;
				string panelName = "MessageBox_YesNo";
				string mesageString = "GetMorePC";
				string moreInfoLink = string.Empty;
				string textToSend = LocalizationManager.Translate("Purchasing_YoudonthaveenoughDragonBucks", null);
				string buttons = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Restock", null), LocalizationManager.Translate("UImainmenuassets_OK", null));

				Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref panelName, ref script, ref mesageString, ref moreInfoLink, ref textToSend, ref buttons);
			}
		}
	}

	/// <summary>
	/// The panel request is delayed half a second after LeaveGamePressed is broadcast.
	/// </summary>
	private void GetMorePC()
	{
		Messenger.BroadcastToAllListeners("LeaveGamePressed");
		Invoke("RequestShowDragonBucksPanel", 0.5f);
	}

	void RequestShowDragonBucksPanel()
	{
		MainMenuManager.Menu requestMenu = MainMenuManager.Menu.Dragonbucks;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref requestMenu);
	}

	/// <summary>
	/// The overlay is hidden and the timer shows zero before the wake-up request goes out.
	/// </summary>
	void ConfirmedAwakeEquipment()
	{
		if (restingOverlay != null)
		{
			Utilities.HideAllRecursively(restingOverlay, true);
			Utilities.UpdateTextOnParentAndChildren(restingTimeRemainingText, Utilities.TimeSpanToHourMinSec(TimeSpan.Zero), false);
		}
		WakeUp();
	}

	/// <summary>
	/// Ships are sent with isPrimaryWeapon true and weapons with false; avatars send nothing.
	/// </summary>
	private void WakeUp()
	{
		bool isPrimaryWeapon = m_Type == Type.SHIP ? true : false;

		isRestingAdventure = false;

		if (m_Type != Type.AVATAR)// No avatar resting
		{
			Messenger<int, bool>.BroadcastToAllListeners("EndAPI:WakeUpRestingOption", ref shipID, ref isPrimaryWeapon);
		}
	}

	/// <summary>
	/// Used when the countdown runs out; it sends a different message from the paid wake-up in
	/// WakeUp.
	/// </summary>
	private void WakeUpElapsedTime()
	{
		bool isPrimaryWeapon = m_Type == Type.SHIP ? true : false;

		isRestingAdventure = false;

		if (m_Type != Type.AVATAR)// No avatar resting
		{
			Messenger<int, bool>.BroadcastToAllListeners("EndAPI:RequestWakeUpRestingOption", ref shipID, ref isPrimaryWeapon);
		}
	}

	/// <summary>
	/// Counts down once per second from secondsRemainingForWakeup. Example: starting at 3, it shows
	/// 2, then 1, then at 0 shows zero, requests the wake-up and resets the sentinel. It exits at
	/// once without a label, a finish time or a countdown.
	/// </summary>
	IEnumerator UpdateRestingTime()
	{
		if (restingTimeRemainingText != null && wakeUpFinishTime != DateTime.MaxValue)
		{
			while (true)
			{
				if (secondsRemainingForWakeup == int.MaxValue)
				{
					yield break;
				}

				--secondsRemainingForWakeup;
				
				if (secondsRemainingForWakeup <= 0)
				{
					Utilities.UpdateTextOnParentAndChildren(restingTimeRemainingText, Utilities.TimeSpanToHourMinSec(TimeSpan.Zero), false);
					WakeUpElapsedTime();

					secondsRemainingForWakeup = int.MaxValue;
					yield break;
				}
				else
				{
					TimeSpan remaining = TimeSpan.FromSeconds(secondsRemainingForWakeup);
					Utilities.UpdateTextOnParentAndChildren(restingTimeRemainingText, Utilities.TimeSpanToHourMinSec(remaining), false);
					yield return new WaitForSeconds(1.0f);
				}
			}
		}
	}

	/// <summary>
	/// Wraps the six-argument MessageBoxCustom broadcast; acceptFunc and cancelFunc are method
	/// names invoked on this tile.
	/// </summary>
	private void ShowMessageBox(string acceptFunc, string cancelFunc, string message, string buttonText)
	{
		MonoBehaviour script = this;
		string panelName = "MessageBox_YesNo";
		
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref panelName, ref script, ref acceptFunc, ref cancelFunc, ref message, ref buttonText);
	}

	/// <summary>
	/// Payload handed to the combine panel through OpenCombineDragonsPanel.
	/// </summary>
	public class CombiningData
	{
		public int ShipID;
		public Type ShipType;
	}
}
