using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Drives EZ GUI controls from a gamepad by sending synthetic HOVER, DEHOVER, TAP, PRESS and
/// RELEASE events to the focused control. Focus moves along UIGamepadCompass links.
/// </summary>
public class UIGamepadManager : MonoBehaviour 
{
	public enum GAMEPAD_DIRECTION
	{
		UP 		= 0,
		DOWN	= 1,
		LEFT	= 2,
		RIGHT	= 3,
		NONE	= 4,
	}
	
	public float scrollTimeThreshold = 0.15f;
	
	public float invokeDelayOnTap = 0.15f;
	
	/// <summary>
	/// Focus that was current when a panel opened, pushed by PanelOpened.
	/// </summary>
	private class CompassReturnStack
	{
		public UIGamepadCompass	previousCompass;
		public AutoSpriteControlBase previousControl;
		public UIPanel showingPanel;
	};
	private Stack<CompassReturnStack> m_ShowingPanels = new Stack<CompassReturnStack>();
	
	public bool mirrorCompasses = true;
	
	public EZAnimation.EASING_TYPE listEaseType;
	public float listEaseTime = 0.25f;

	private List<HotkeyInfo> hotkeys;

	private bool useGamepad;
	private bool gamepadAvailable;

	private UIManager uiManager;

	private AutoSpriteControlBase activeControl;
	private UIGamepadCompass activeCompass;


	// this handles a list of instance objects based on select (and hopefully) unique InstanceID keys
	private Dictionary<int, UIGamepadInfo> infoDict;
	public class UIGamepadInfo
	{
		public UIListButton lastHoveredListButton;
	}

	private bool skipInputPolling;

	/// <summary>
	/// One POINTER_INFO is reused for every synthetic event. Each sender calls Reset(0) before
	/// setting evt.
	/// </summary>
	private POINTER_INFO ptr;

	private GameObject firstHoverObject;

	// private buffers for managing stick movement
	private float scrollTimeThresholdVertical;
	private float prevStickVertical = 0.0f;
	private int stickVerticalDir  = 0;
	private float stickVerticalCounter = 0.0f;
	private float scrollTimeThresholdHorizontal;
	private float prevStickHorizontal = 0.0f;
	private int stickHorizontalDir  = 0;
	private float stickHorizontalCounter = 0.0f;
	/// <summary>
	/// Raw axis values strictly between -0.65 and 0.65 count as centred. For example, 0.5 reads as
	/// 0 and 0.7 as a move.
	/// </summary>
	private float deadzone = 0.65f;

	private bool useGamepadIfAvailable = true;

	// managing singleton instances  ( note that this method should not
	// rely on Awake() as Awake is not guaranteed to be called in the order of
	// instances in the scene
	private static UIGamepadManager s_Instance = null;
	public static UIGamepadManager instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof(UIGamepadManager)) as UIGamepadManager;
				if (s_Instance == null && Application.isEditor)
				{
					Debug.LogError("Could not locate a UIGampadManager object. You should have exactly one UIGampadManager in the scene.");
				}
			}
			return s_Instance;
		}
	}

	public static bool Exists()
	{
		if (s_Instance == null)
		{
			s_Instance = FindObjectOfType(typeof(UIGamepadManager)) as UIGamepadManager;
		}
		return (s_Instance != null);
	}
	
	void Awake()
	{
		hotkeys = new List<HotkeyInfo>();

		ptr = new POINTER_INFO();

		// Joysticks are counted only once here. Stick movement in CheckActiveInputMethod can still
		// switch to gamepad mode later.
		gamepadAvailable =  (Input.GetJoystickNames().Length > 0 ? true : false);
		if (useGamepadIfAvailable) {
			useGamepad = gamepadAvailable;
		}
		else
		{
			useGamepad = false;
		}

		scrollTimeThresholdVertical = scrollTimeThreshold;
		scrollTimeThresholdHorizontal = scrollTimeThreshold;

		infoDict = new Dictionary<int, UIGamepadInfo>();
	}

	void Start()
	{
		// The first UIManager found is used. SendTAP_WithFakedDelay dereferences uiManager, so the
		// scene needs one.
		UIManager[] UImans = FindObjectsOfType(typeof(UIManager)) as UIManager[];
		if (UImans.Length > 0) {
			uiManager = UImans[0];
		}
	}
	
	public void RegisterHotkey(string theTrigger, AutoSpriteControlBase theControl)
	{
		hotkeys.Add(new HotkeyInfo(theTrigger, theControl));
	}

	public bool GetIfUsingGamepad()
	{
		return useGamepad;
	}

	/// <summary>
	/// Entries are created on first request and never removed.
	/// </summary>
	public UIGamepadInfo GetUIGamepadInfo(GameObject theGO)
	{
		if (!infoDict.ContainsKey(theGO.GetInstanceID()))
		{
			infoDict.Add(theGO.GetInstanceID(), new UIGamepadInfo());
		}
		return infoDict[theGO.GetInstanceID()];
	}

	// just defines a simple structure that pairs a key string ( the 'trigger') with a target control, mostly used for hotkeys
	// to have a direct access to a given control inside other modules
	public class HotkeyInfo 
	{
		public string trigger;
		public AutoSpriteControlBase control;

		public HotkeyInfo(string theTrigger, AutoSpriteControlBase theControl)
		{
			trigger = theTrigger;
			control = theControl;
		}
	}

	void RemoveHoverFrom(AutoSpriteControlBase unfocusedControl)
	{
		if (unfocusedControl == null) {
			return;
		}

		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.DEHOVER;
		unfocusedControl.OnInput(ptr);
	}

	public void HoverFocusTo(GameObject focusObject)
	{
		// The first object offered is remembered even with the gamepad off. It is the fallback for
		// FindAndHoverToAnActiveControl and for switching into gamepad mode.
		if (firstHoverObject == null)
		{
			firstHoverObject = focusObject;
		}

		if (!useGamepad)
		{
			return;
		}

		if (focusObject == null) {
			return;
		}

		// An inactive target is only activated on this call. Focus moves on a later call.
		if (!focusObject.activeInHierarchy)
		{
			focusObject.SetActive(true);
			return;
		}

		AutoSpriteControlBase oldControl = activeControl;
		
		AutoSpriteControlBase newControl = focusObject.GetComponent<AutoSpriteControlBase>();

		// List elements do not respond to the HOVER event, but instead
		// we're going to redirect our hover calls to the currently hovered control
		// in the list as logged in UIGamepadInfo
		if (newControl == null)
		{
			UIScrollList list = focusObject.GetComponent<UIScrollList>();
			if (list != null) // we found a list component
			{
				// grab the UIGamepadInfo holding the last hovered list button
				UIGamepadInfo ginfo = GetUIGamepadInfo(focusObject);
				// A list is entered at its last hovered button, or else at item 0.
				IUIListObject listElem = list.GetItem(0);
				if (ginfo.lastHoveredListButton != null)
				{
					newControl = ginfo.lastHoveredListButton;
					newControl.gameObject.SetActive(true);
				}
				else if (listElem is AutoSpriteControlBase)
				{
					// try casting the element as an hoverable one
					newControl = (AutoSpriteControlBase) listElem;
					newControl.gameObject.SetActive(true);
				}
				else
				{
					Debug.Log("Unsupported List content hit in UIGamepadManager");
					return;
				}
			}
		}
		// If, even after the list check, we're left with a null pointer for the new 'control',
		// that means we're in a strange UI state that we're not really expecting, so emit an
		// error.
		if (newControl == null)
		{
			Debug.LogError("UIGamepadManager unsupported UIGamepadManager control hit");
			return;
		}

		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.HOVER;
		newControl.OnInput(ptr);

		activeControl = newControl;
		activeCompass = activeControl.gameObject.GetComponent<UIGamepadCompass>();   

		if (activeControl is IUIListObject)
		{
			IUIListObject listChild = (IUIListObject)activeControl;
			UIScrollList theList = activeCompass.parentCompass.scrollList;
			if (theList == null) {
				Debug.LogError("scrollList null");
			} else {
				// Scrolls the owning list to the item and records it, so the list is re-entered at
				// this item.
				theList.ScrollToItem(listChild, listEaseTime, listEaseType);
				UIGamepadInfo inf = GetUIGamepadInfo (theList.gameObject);
				inf.lastHoveredListButton = (UIListButton)activeControl;
			}
		}

		if (oldControl != null)
		{
			RemoveHoverFrom(oldControl);
		}
	}

	void SendTAP(IUIObject uiobject)
	{
		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		uiobject.OnInput(ptr);
	}

	System.Collections.IEnumerator SendTAP_WithFakedDelay(float invokeDelay, UIButton button)
	{
		if (button.soundOnClick != null) {
			button.soundOnClick.PlayOneShot(button.soundOnClick.clip);
		}
		// Polling and UIManager input stay blocked for invokeDelay, so the faked press is visible
		// before the TAP arrives.
		skipInputPolling = true;
		uiManager.blockInput = true;
		
		// FAKE BUTTON DOWN
		button.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
		
		yield return new WaitForSeconds(invokeDelay);
		
		// force a TAP on that button
		AudioSource clickSound_saved = button.soundOnClick;
		// The click was already played above. Clearing it keeps the TAP from playing it a second
		// time.
		button.soundOnClick = null;
		
		SendTAP(button);
		
		button.soundOnClick = clickSound_saved;
		skipInputPolling = false;
		uiManager.blockInput = false;
	}

	void HandleTap(AutoSpriteControlBase control)
	{
		if (control == null) {
			return;
		}

		if (control is UIButton)
		{
			UIButton asbutton = (UIButton) control;

			// special case for repeat buttons, which are sent a PRESS instead of a TAP
			if (asbutton.repeat)
			{
				ptr.Reset(0);
				// Repeat buttons get PRESS on Fire1 down, and ReleaseButton sends RELEASE on Fire1
				// up.
				ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
				((AutoSpriteControlBase)asbutton).OnInput(ptr);
			}
			else
			{
				StartCoroutine(SendTAP_WithFakedDelay(invokeDelayOnTap, asbutton));
			}
		}
		else
		{
			SendTAP(control);

			// preserve currently hovered state for non-button on mouse down
			if (control == activeControl)
			{
				ptr.Reset(0);
				ptr.evt = POINTER_INFO.INPUT_EVENT.HOVER;
				control.OnInput(ptr);
			}
		}
	}

	void ReleaseButton(UIButton button)
	{
		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
		button.OnInput(ptr);

		if (button == activeControl)
		{
			// Only the focused button goes back to HOVER after release.
			button.SetControlState(UIButton.CONTROL_STATE.HOVER);
		}
	}

	GameObject GetNextGameObject(UIGamepadCompass compass, GAMEPAD_DIRECTION dir)
	{
		if (compass == null) {
			return null;
		}
		GameObject nextObj = null;
		if (activeControl != null) {
			if (compass != null)
			{
				return compass.GetNext(dir);
			}
			else
			{
				Debug.LogError("Trying to gamepad navigate away from object that doesn't have a UIGamepadCompass");
			}
		}
		return nextObj;
	}
	
	/// <summary>
	/// Fallback order: the current control, then the current compass, then the first hovered
	/// object, then the first compass not on a list button, then any compass.
	/// </summary>
	void FindAndHoverToAnActiveControl()
	{
		if (activeControl != null)
		{
			HoverFocusTo(activeControl.gameObject);
		} else if (activeCompass != null) {
			HoverFocusTo(activeCompass.gameObject);
		} else if (firstHoverObject != null) {
			HoverFocusTo(firstHoverObject);
		} else {
			// old way
			UnityEngine.Object[] compassObjs = FindObjectsOfType(typeof(UIGamepadCompass));
			for (int i = 0; i < compassObjs.Length; ++i) {
				UIGamepadCompass cmp = (UIGamepadCompass) compassObjs[i];
				
				UIListButton listbut = cmp.gameObject.GetComponent<UIListButton>();
				if (listbut == null)
				{
					HoverFocusTo(cmp.gameObject);
					return;
				}
			}
			
			// still none found, set SOME compass active
			activeCompass = FindObjectOfType(typeof(UIGamepadCompass)) as UIGamepadCompass;
			HoverFocusTo(activeCompass.gameObject);
		}
	}
	
	void MoveGamepadPointer(GAMEPAD_DIRECTION gdir)
	{
		if (activeCompass == null)
		{
			FindAndHoverToAnActiveControl();
		}
		GameObject nextObj = GetNextGameObject(activeCompass, gdir);
		HoverFocusTo(nextObj);
	}

	void MoveVertical(int dir)
	{
		// PollGamepadStick passes -1 for a positive axis, so a positive Vertical value maps to UP.
		GAMEPAD_DIRECTION gdir = (dir > 0) ? GAMEPAD_DIRECTION.DOWN : GAMEPAD_DIRECTION.UP;
		MoveGamepadPointer(gdir);
	}

	void MoveHorizontal(int dir)
	{
		// PollGamepadStick passes -1 for a positive axis, so a positive Horizontal value maps to
		// RIGHT.
		GAMEPAD_DIRECTION gdir = (dir > 0) ? GAMEPAD_DIRECTION.LEFT : GAMEPAD_DIRECTION.RIGHT;
		MoveGamepadPointer(gdir);
	}

	void CheckActiveInputMethod()
	{
		// Any mouse click or touch leaves gamepad mode. Axis movement enters it again.
		if (useGamepad)
		{
			// check for switching to mousing
			
			if (Input.GetMouseButtonDown(0) || 
			    Input.GetMouseButtonDown(1) || 
			    	Input.GetMouseButtonDown(2))
			{
				useGamepad = false;
			}
			// touchscreen
			else if (Input.touchCount > 0)
			{
				useGamepad = false;
			}
		}
		else if (useGamepadIfAvailable)
		{
			// if the gamepad is not in use, and some of the gamepad axes are used this frame,
			// switch the input to the gamepad
			if (Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0)
			{
				if (activeControl == null && firstHoverObject != null)
				{
					activeControl = firstHoverObject.GetComponent<AutoSpriteControlBase>();
				}
				useGamepad = true;
			}
		}
	}

	void Update()
	{
		// While a faked tap is pending the whole update is skipped, including input-method
		// switching.
		if (skipInputPolling)
		{
			return;
		}
		CheckActiveInputMethod();
		
		if (useGamepad)
		{
			PollGamepadStick();

			// check for hotkey hits
			for (int i = 0; i < hotkeys.Count; ++i)
			{
				// Hotkeys fire whatever has focus, and a hotkey and Fire1 can both fire in one
				// frame.
				if (Input.GetButtonDown(hotkeys[i].trigger))
				{
					HandleTap(hotkeys[i].control);
				}
			}

			// redirect 'FIRE1' presses to active control			
			if (Input.GetButtonDown("Fire1")) 
			{
				HandleTap(activeControl);
			}
			else if (Input.GetButtonUp("Fire1")) 
			{
				if (activeControl is UIButton)
			    {
					ReleaseButton((UIButton) activeControl);
				}	
			}

			// 'OtherButton', or Android's menu button ( see Project Settings->Input, and the 'joystick button 6' )
			if (Input.GetButtonUp("Fire2")) 
			{
				MainMenuManager.Menu none = MainMenuManager.Menu.None;
				Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref none);
			}
		}
	}
	
	void PollGamepadStick()
	{
		// handle 'VERTICAL' axis ('vertical scrolling')
		{
			float stickVal = Input.GetAxisRaw("Vertical");
			if (stickVal < deadzone && stickVal > -deadzone)
			{
				stickVal = 0;
			}
			
			if (stickVal != 0)
			{
				// first movement
				if (prevStickVertical == 0f)
				{
					scrollTimeThresholdVertical = scrollTimeThreshold;
					stickVerticalDir = (stickVal > 0) ? -1 : 1;
					// The first push moves at once. Repeats wait for the threshold.
					MoveVertical(stickVerticalDir);
					stickVerticalCounter = 0f;
				}
				// scroll continues
				else
				{
					int currDir = (stickVal > 0) ? -1 : 1;
					if (currDir == stickVerticalDir)
					{
						stickVerticalCounter += Time.deltaTime;
						// Auto-repeat speeds up. With the default 0.15, repeats come 0.15, 0.14,
						// 0.13 s apart and so on, with a floor of 0.03. The loop lets one long
						// frame produce several moves.
						while (stickVerticalCounter > scrollTimeThresholdVertical)
						{
							MoveVertical(stickVerticalDir);
							stickVerticalCounter -= scrollTimeThresholdVertical;
							scrollTimeThresholdVertical -= 0.01f;
							if (scrollTimeThresholdVertical < 0.03f)
							{
								scrollTimeThresholdVertical = 0.03f;
							}
						}
					}
					// direction changed
					else
					{
						scrollTimeThresholdVertical = scrollTimeThreshold;
						stickVerticalCounter = 0f;
						stickVerticalDir = currDir;
						MoveVertical(stickVerticalDir);
					}
				}
			}
			else // no stick movement at all
			{
				// Letting go resets delay and counter, so the next push starts fresh.
				scrollTimeThresholdVertical = scrollTimeThreshold;
				stickVerticalCounter = 0f;
			}
			
			// The deadzoned value is stored, so any reading inside the deadzone counts as a
			// release.
			prevStickVertical = stickVal;
		}
		
		// HORIZONTAL axis
		{
			float stickVal = Input.GetAxisRaw("Horizontal");
			
			if (stickVal < deadzone && stickVal > -deadzone)
			{
				stickVal = 0;
			}
			
			if (stickVal != 0)
			{
				// first movement
				if (prevStickHorizontal == 0f)
				{
					scrollTimeThresholdHorizontal = scrollTimeThreshold;
					stickHorizontalDir = (stickVal > 0) ? -1 : 1;
					// The first push moves at once. Repeats follow the same accelerating timing as
					// the vertical axis.
					MoveHorizontal(stickHorizontalDir);
					stickHorizontalCounter = 0f;
				}
				// scroll continues
				else
				{
					int currDir = (stickVal > 0) ? -1 : 1;
					if (currDir == stickHorizontalDir)
					{
						stickHorizontalCounter += Time.deltaTime;
						while (stickHorizontalCounter > scrollTimeThresholdHorizontal)
						{
							MoveHorizontal(stickHorizontalDir);
							stickHorizontalCounter -= scrollTimeThresholdHorizontal;
							scrollTimeThresholdHorizontal -= 0.01f;
							if (scrollTimeThresholdHorizontal < 0.03f)
							{
								scrollTimeThresholdHorizontal = 0.03f;
							}
						}
					}
					// direction changed
					else
					{
						scrollTimeThresholdHorizontal = scrollTimeThreshold;
						stickHorizontalCounter = 0f;
						stickHorizontalDir = currDir;
						MoveHorizontal(stickHorizontalDir);
					}
				}
			}
			else // no stick movement at all
			{
				scrollTimeThresholdHorizontal = scrollTimeThreshold;
				stickHorizontalCounter = 0f;
			}
			
			prevStickHorizontal = stickVal;
		}
	}
	
	public void PanelOpened(UIPanel panelOpened)
	{
		CompassReturnStack crs = new CompassReturnStack();
		crs.previousCompass = activeCompass;
		crs.previousControl = activeControl;
		crs.showingPanel = panelOpened;

		if (panelOpened != null)
		{
			UIGamepadCompass[] compasses = panelOpened.gameObject.GetComponentsInChildren<UIGamepadCompass>();
			for (int i = 0; i < compasses.Length; ++i)
			{
				// If several compasses are startHovered, the last one found wins. Focus is set
				// without sending HOVER.
				if (compasses[i].startHovered)
				{
					activeCompass = compasses[i];
					activeControl = compasses[i].GetComponent<AutoSpriteControlBase>();
					
				}
			}

			// A null panel pushes nothing. PanelClosed pops unconditionally, and Pop throws on an
			// empty stack.
			m_ShowingPanels.Push(crs);
		}
	}

	public void PanelClosed()
	{
		CompassReturnStack crs = m_ShowingPanels.Pop();
		activeCompass = crs.previousCompass;
		activeControl = crs.previousControl;
	}

}
