/*
 * Turns keyboard, mouse, gamepad and touch input into messages sent to one controlled object each
 * frame: thrust, rotation, desired heading, thrust direction, target changes and loadout fire.
 * Update runs HandleInput only while a main camera exists. HandleInput picks the keyboard,
 * joystick, mouse or mobile path from shared mode flags, which the messages registered in OnEnable
 * can also change. It fills per-slot fire state that HandleFireLoadouts turns into press and
 * release edges. Some click work waits for LateUpdate through m_PlayClickFX. Touch thrust curves
 * come from an API option, parsed at Start and again when options finish loading.
 */
using UnityEngine;
using QuavaVo.Localization;
using System.Collections.Generic;

public class InputHandler : MonoBehaviour
{
	/// <summary>
	/// One point on the touch thrust curve: touch magnitudes below maxRange ramp toward
	/// thrustPercent. HandleInput reads the entries in array order, so they should be sorted by
	/// rising maxRange.
	/// </summary>
	[System.Serializable]
	public class TouchRange
	{
		public float maxRange;
		public float thrustPercent;
	}
	
	/// <summary>
	/// Every command message is broadcast to this object, and Get3DMousePositionandAngle reads its
	/// transform, so it must be assigned before the first Update.
	/// </summary>
	public GameObject m_GameObjectToControl;
	public LayerMask m_DragonLordTargetLayerMask;
	public bool m_AllowReverseThrust = true;

	// These are the axis that are associated with Loadout fire keys
	// The action name they correspond to are found in the Loadout script's KeyBindName variable.
	//
	// Add or remove as many keynames to this list as desired (max is 4)
	//
	// Set to NoKey to disable the button from firing
	public Constants.KeyBindID[] m_FireLoadoutAxisNames = new Constants.KeyBindID[4];
	/// <summary>
	/// IsLoadoutFireAxisHeld uses these bindings instead of m_FireLoadoutAxisNames while mouse
	/// controls are on. HasLoadoutFireAxis still checks only the other array for NoKey.
	/// </summary>
	public Constants.KeyBindID[] m_FireLoadoutMouseModeAxisNames = new Constants.KeyBindID[4];
	public int MouseModeMoveButton = 1;
	public float doubleClickTolerance = 0.15f;
	public float m_DragonLordTargetCheckRadius = 1.0f;
	/// <summary>
	/// Ordered thrust curve for touchpad input. The last entry is a catch-all whose thrustPercent
	/// applies to any magnitude that no earlier entry caught. ParseSettings may replace the whole
	/// array.
	/// </summary>
	public TouchRange[] m_TouchThrustRanges = new TouchRange[0];

	/// <summary>
	/// Fire state as of the previous HandleFireLoadouts call. Comparing it with FireTriggers yields
	/// edges, so each press or release is broadcast once. Its size matches the four slots the loops
	/// assume.
	/// </summary>
	bool[] m_LastFireTriggers = new bool[4];
	/// <summary>
	/// Held state of each loadout binding for the current frame. Each unlocked HandleInput pass
	/// clears it and then refills it from the bindings.
	/// </summary>
	bool[] FireTriggers = new bool[4];
	bool m_UseMouseControls = false;
	bool m_ShipFollowsCursorInMouseMode = true;
	bool m_UseDirectionalKeyControls = false;
	/// <summary>
	/// Set when a keyboard axis passes 0.5. Cleared when the mouse moves or the left stick is
	/// touched, so the device moved last takes over.
	/// </summary>
	bool m_UsingKeyboardMovement = false;
	/// <summary>
	/// Set when the stick passes its deadzone and cleared when the cursor moves, so joystick and
	/// mouse hand control back and forth.
	/// </summary>
	bool m_UsingJoystickMovement = false;
	/// <summary>
	/// Lets the stick branch run for one more frame after release, so it can send zero thrust and
	/// broadcast the switch back from mobile controls.
	/// </summary>
	bool m_LeftStickHeldLastFrame = false;
	/// <summary>
	/// Screen position of the cursor last frame. It detects mouse motion, and every screen-to-world
	/// ray in this class is cast from it.
	/// </summary>
	Vector3 m_LastMousePosition = (Vector3)Vector2.zero;
	/// <summary>
	/// World point under the cursor on the controlled object's z plane, written by
	/// Get3DMousePositionandAngle and reused as the click-to-move destination.
	/// </summary>
	Vector3 m_LastMousePosition3D = Vector3.zero;
	Vector3 m_ControlMousePosition;
	bool m_ControlsAreLocked = false;
	bool m_UseMobileControls = false;
	MobileControlFX m_MobileFXObject;
	/// <summary>
	/// Time.fixedTime when the click-to-move key went down, or -1 when no press is tracked. This
	/// makes a release broadcast MouseButtonReleased only once per tracked press.
	/// </summary>
	float m_ClickHeldTime = -1;
	/// <summary>
	/// Static so swivelMode can be read without an instance. Every InputHandler shares this one
	/// value.
	/// </summary>
	static bool m_IsInSwivelMode = false;

	/// <summary>
	/// Option ID checked once in Start; while the option is missing, m_OKToUseSpells stays false
	/// and the spell hotkeys do nothing.
	/// </summary>
	int m_UnlockedSpellsMissionOptionID = 4569;
	bool m_OKToUseSpells = false;
	
	/// <summary>
	/// Target found on the frame the click key went down. A later release keeps a target only if it
	/// matches this one.
	/// </summary>
	GameObject m_ClickTarget;
	/// <summary>
	/// Set in HandleInput and consumed in HandleLateInput, so the click-to-move position is pushed
	/// after this frame's other updates.
	/// </summary>
	bool m_PlayClickFX;
	
	// Use this for initialization
	public virtual void Start()
	{
		// Order matters: mouse move mode and cursor-facing are forced on first, then
		// OnSetMobileControls runs last. If mobile controls are reported, it turns both back off.
		bool newMouseMode = true;
		OnSetMouseMoveMode(ref newMouseMode);
		
		newMouseMode = true;
		OnSetAlwaysFaceMouse(ref newMouseMode);

		newMouseMode = true;
		OnSetAbsoluteKeyControls(ref newMouseMode);

		newMouseMode = GlobalSettings.GetIsRightClickThrusts();
		OnSetRightClickThrusts(ref newMouseMode);
		
		bool useMobileControls = false;
		// Any listener answering GetMobileControls fills this ref bool. With no listener it stays
		// false and desktop controls remain.
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetMobileControls, ref useMobileControls);
		OnSetMobileControls(ref useMobileControls);

		// Options may not be loaded yet at Start. OnLoadOptionsComplete reruns ParseSettings once
		// they arrive.
		ParseSettings();
	
		if(QuavaVoAPIUtilities.GetHasOption(m_UnlockedSpellsMissionOptionID))
		{
			m_OKToUseSpells = true;
		}
	}
	
	public void Update()
	{
		// if we have no camera, do not respond to user input
		if(null == Camera.main)
		{
			return;
		}
			
		// HandleInput casts rays through Camera.main, which is why the null check comes first.
		HandleInput();
	}

	public void LateUpdate()
	{
		// No camera check is needed here; HandleLateInput does nothing unless HandleInput set
		// m_PlayClickFX.
		HandleLateInput();
	}
	
	public void OnEnable()
	{
		// Listeners are tied to this GameObject and removed in OnDisable with the same keys and
		// handlers. Adding one here needs a matching removal there.
		Messenger<bool>.AddListener(gameObject, "SetPlayerControlsLocked", OnSetPlayerControlsLocked);
		Messenger<bool>.AddListener(gameObject, MsgKeys.SetMouseMoveMode, OnSetMouseMoveMode);
		Messenger<bool>.AddListener(gameObject, MsgKeys.SetAlwaysFaceMouse, OnSetAlwaysFaceMouse);
		Messenger<bool>.AddListener(gameObject, MsgKeys.SetRightClickThrusts, OnSetRightClickThrusts);
		Messenger<bool>.AddListener(gameObject, MsgKeys.SetAbsoluteKeyControls, OnSetAbsoluteKeyControls);
		Messenger<bool>.AddListener(gameObject, MsgKeys.SetMobileControls, OnSetMobileControls);
		Messenger.AddListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
	}
	
	public void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, "SetPlayerControlsLocked", OnSetPlayerControlsLocked);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.SetMouseMoveMode, OnSetMouseMoveMode);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.SetAlwaysFaceMouse, OnSetAlwaysFaceMouse);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.SetRightClickThrusts, OnSetRightClickThrusts);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.SetAbsoluteKeyControls, OnSetAbsoluteKeyControls);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.SetMobileControls, OnSetMobileControls);
		Messenger.RemoveListener(gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
	}
	
	/// <summary>
	/// Locking clears every trigger and calls HandleFireLoadouts at once, so held loadouts get
	/// their release edge now. HandleInput returns early while locked and would not send it.
	/// Unlocking takes effect on the next frame's input.
	/// </summary>
	void OnSetPlayerControlsLocked(ref bool AreControlsLocked)
	{
		m_ControlsAreLocked = AreControlsLocked;
		
		// if controls are locked, ensure all loadouts will not fire
		if(m_ControlsAreLocked)
		{
			for(int i=0; i<FireTriggers.Length; i++)
			{
				FireTriggers[i] = false;
			}
			HandleFireLoadouts();
		}
	}
	
	void OnSetMouseMoveMode(ref bool IsMouseMoveMode)
	{
		m_UseMouseControls = IsMouseMoveMode;
	}
	
	void OnSetAlwaysFaceMouse(ref bool IsAlwaysFaceMouse)
	{
		m_ShipFollowsCursorInMouseMode = IsAlwaysFaceMouse;
	}
	
	void OnSetRightClickThrusts(ref bool IsRightClickThrusts)
	{
	}
	
	void OnSetAbsoluteKeyControls(ref bool IsAbsoluteKeysMode)
	{
	}
	
	/// <summary>
	/// Makes mobile and mouse modes exclusive. Enabling mobile turns off mouse controls and
	/// cursor-facing; disabling it turns both back on.
	/// </summary>
	void OnSetMobileControls(ref bool IsMobileControlMode)
	{
		m_UseMobileControls = IsMobileControlMode;
		m_UseMouseControls = !IsMobileControlMode;
		m_ShipFollowsCursorInMouseMode = !IsMobileControlMode;
	}

	void OnLoadOptionsComplete()
	{
		ParseSettings();
	}
	
	// handle input and call methods to control our game object
	void HandleInput()
	{
		// Steps run in a fixed order: lock/chat check, keyboard axes, fire triggers, spell
		// hotkeys, mouse-motion detection and input mode, stick, mouse, keyboard heading, touch,
		// swivel, target clear, loadout fire, then pinch zoom. A later step can override a message
		// an earlier step sent in the same frame.
		float thrustVal = 0.0f;
		float rotateVal = 0.0f;
		bool initialState = false;
		bool usedThrustDirection = false;
		bool isChatting = false;
		// Whichever listener answers GetIsTypingChatInput fills this. While chat is being typed,
		// movement keys are not read as ship input.
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsTypingChatInput, ref isChatting);
		
		// swallow input if this control is locked
		if(m_ControlsAreLocked || isChatting)
		{
			// Sends zero thrust and rotation so the object stops instead of holding its last
			// command. FireTriggers and HandleFireLoadouts are left untouched on this path.
			Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref thrustVal, ref initialState);
			Messenger<float>.Broadcast(m_GameObjectToControl, "SetRotate", ref rotateVal);
			
			return;
		}
		
		for(int i=0; i<FireTriggers.Length; i++)
		{
			FireTriggers[i] = false;
		}
		
		bool clickToMove = GlobalSettings.GetClickToMove();
		
		//////////////////////////////////
		//   keyboard control handling  //
		//////////////////////////////////
		thrustVal = InputAdapter.GetAxisRaw(Constants.KeyBindID.KeyThrustAxisName);
		// A nonzero thrust axis clears the keyboard-movement flag. The 0.5 check below sets it
		// again when keyboard axes are pressed firmly.
		if(thrustVal != 0.0f)
		{
			m_UsingKeyboardMovement = false;
		}

		// get rotation value from keyboard
		rotateVal = InputAdapter.GetAxisRaw(Constants.KeyBindID.KeyRotateAxisName);
		
		float joyx = Input.GetAxisRaw("Horizontal");
		float joyz = Input.GetAxisRaw("Vertical");
		Vector2 joyMagnitude = new Vector2(joyx, joyz);
		// A sqrMagnitude of 0.1 is a deadzone of about 0.316 stick length. For example, (0.2, 0.2)
		// gives 0.08 and is ignored.
		if(joyMagnitude.sqrMagnitude > 0.1f)
		{
			m_UsingJoystickMovement = true;
		}
		
		// get thrust level from A or D key
		float keyboardThrustAxis = InputAdapter.GetAxisRaw(Constants.KeyBindID.KeyKeyboardThrustAxisName);

		float keyboardRotateAxis = rotateVal;
		
		// When either keyboard axis passes half, keyboard movement takes over and thrust switches
		// to the keyboard thrust axis. In click-to-move mode the current targets and destination
		// are also cleared, so a pending move order stops competing with the keys.
		if(Mathf.Abs(keyboardThrustAxis) > 0.5f || Mathf.Abs(keyboardRotateAxis) > 0.5f)
		{
			m_UsingKeyboardMovement = true;

			thrustVal = keyboardThrustAxis;
			
			if(clickToMove)
			{
				bool updateClickToMove = false;
				Messenger<bool>.Broadcast(m_GameObjectToControl, "ClearTargets", ref updateClickToMove);
				Messenger.BroadcastToAllListeners(MsgKeys.UpdateClickToMovePositionArrived);
			}
		}
		
		// Only negative thrust is clamped to zero; positive values pass through unchanged.
		if(!m_AllowReverseThrust && thrustVal < 0.0f)
		{
			thrustVal = 0.0f;
		}
		
		// Slots bound to NoKey keep the false value set at the top of this method.
		for(int i=0; i<4; i++)
		{
			if(HasLoadoutFireAxis(i))
			{
				FireTriggers[i] = IsLoadoutFireAxisHeld(i);
			}
		}
		
		initialState = false;
		if(initialState && thrustVal == 0.0f)
		{
			thrustVal = 1.0f;
		}

		// spell hotkeys
		if(m_OKToUseSpells)
		{
			// Spell slot 1's key maps to loadout index 4 and slot 2's to index 5. These are
			// outside the four slots tracked by FireTriggers and are sent as one-shot hotkey
			// messages.
			if(m_UseMouseControls && m_ShipFollowsCursorInMouseMode)
			{
				if(InputAdapter.GetKeyDown(Constants.KeyBindID.KeyUseSpellSlot1AxisName))
				{
					int spellSlot = 4;
					Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref spellSlot);
				}
				if(InputAdapter.GetKeyDown(Constants.KeyBindID.KeyUseSpellSlot2AxisName))
				{
					int spellSlot = 5;
					Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref spellSlot);
				}
			}
			else
			{
				if(InputAdapter.GetKeyDown(Constants.KeyBindID.KeyUseSpellSlot1AxisName))
				{
					int spellSlot = 4;
					Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref spellSlot);
				}
				if(InputAdapter.GetKeyDown(Constants.KeyBindID.KeyUseSpellSlot2AxisName))
				{
					int spellSlot = 5;
					Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref spellSlot);
				}
			}
		}
		
		/////////////////////////////////
		//   mouse control handling    //
		/////////////////////////////////
		bool updateThrustDirection = false;
		float thrustScale = 0.0f;

		// Get the location of the mouse cursor in the 3DScene
		Vector3 mouse3DPos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
		// Any cursor movement hands control back to the mouse. It clears the Dragon Lord target if
		// the stick was in use, tells the object the joystick no longer overrides AI, and turns
		// mouse controls on.
		if(mouse3DPos != m_LastMousePosition)
		{
			if(m_UsingJoystickMovement)
			{
				GameObject target = null;
				Messenger<GameObject>.Broadcast(m_GameObjectToControl, MsgKeys.SetDragonLordModeNewTarget, ref target);
			}
			
			bool joyOverridesAI = false;
			Messenger<bool>.Broadcast(m_GameObjectToControl, "JoystickOverridesAI", ref joyOverridesAI);
			
			m_UsingJoystickMovement = false;
			m_LastMousePosition = mouse3DPos;
			m_UseMouseControls = true;
			m_UsingKeyboardMovement = false;
		}
		
		// Defaults to click-to-move. Joystick use wins; otherwise mouse or directional-key modes
		// choose CTM or Legacy from the click-to-move setting.
		InputAdapter.InputType inputType = InputAdapter.InputType.Input_CTM;
		if(m_UsingJoystickMovement)
		{
			inputType = InputAdapter.InputType.Input_Joystick;
		}
		else if(m_UseMouseControls || m_UseDirectionalKeyControls)
		{
			if(clickToMove)
				inputType = InputAdapter.InputType.Input_CTM;
			else
				inputType = InputAdapter.InputType.Input_Legacy;
		}
		InputAdapter.SetCurrentInputMode(inputType);
		
		// Runs while the stick is in use and for one frame after release, so the release edge
		// below is seen.
		if(m_UsingJoystickMovement || m_LeftStickHeldLastFrame)
		{
			bool isTouchingLeftstick = joyMagnitude.sqrMagnitude > 0.1f;
			// In swivel mode the stick only aims, in the swivel block further down, so thrust here
			// drops to zero.
			if(isTouchingLeftstick && !m_IsInSwivelMode)
			{
				usedThrustDirection = true;
				m_UseMouseControls = false;
				m_UsingKeyboardMovement = false;

				float joyLength = joyMagnitude.magnitude;
				if(joyLength > float.Epsilon)
				{
					// Worked example: stick (0.3, 0.4) has length 0.5 and normalizes to (0.6,
					// 0.8). That gives a heading of about 53.1 degrees and a thrustScale of 0.5.
					joyMagnitude /= joyLength; // normalize the joy magnitude
										
					Messenger<Vector2>.Broadcast(m_GameObjectToControl, "SetThrustDirection", ref joyMagnitude);
					float desiredAngle = AngleFromDirection(joyMagnitude);
					Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref desiredAngle);
				}
				
				// Diagonal stick input can exceed length 1; for example (1, 1) has length 1.414,
				// which is clamped to full thrust.
				thrustScale = Mathf.Clamp01(joyLength);
			}
			else
				thrustScale = 0.0f;
			
			// Runs only on the frame the stick is touched or released. The SetMobileControls
			// broadcast also reaches this handler's own OnSetMobileControls and changes the mouse
			// flags.
			if(isTouchingLeftstick != m_LeftStickHeldLastFrame)
			{
				bool useMobileControls = isTouchingLeftstick || (GlobalSettings.GetClickToMove());
				Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetMobileControls, ref useMobileControls);
				
				if(isTouchingLeftstick)
				{
					// Using mobile and/or left stick controls, so turn on Dragon Lord, or if already on, cancel mouse targeting
					bool initializeForDragonLord = useMobileControls;
					Messenger<bool>.Broadcast(m_GameObjectToControl, MsgKeys.ToggleDragonLordMode, ref initializeForDragonLord);
					
					bool clearAllTargets = false;
					Messenger<bool>.Broadcast(m_GameObjectToControl, "ClearTargets", ref clearAllTargets);
					
					Messenger.BroadcastToAllListeners(MsgKeys.UpdateClickToMovePositionArrived);
				}
				
				// Make sure to let anything that needs to know that the stick is being touched to turn off AI
				Messenger<bool>.Broadcast(m_GameObjectToControl, "JoystickOverridesAI", ref isTouchingLeftstick);
				// On release, Dragon Lord mode is toggled with the click-to-move setting, so
				// click-to-move users stay in the mobile-style mode.
				if(!isTouchingLeftstick)
				{
					// Using the keyboard or mouse, so revert to the expected control mode
					Messenger<bool>.Broadcast(m_GameObjectToControl, MsgKeys.ToggleDragonLordMode, ref useMobileControls);
				}

				// Show the target always face cursor
				m_ShipFollowsCursorInMouseMode = !GlobalSettings.GetClickToMove();
			}

			Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref thrustScale, ref initialState);
			float thrustScale_Full = 1.0f;
			Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotateScale", ref thrustScale_Full);

			m_LeftStickHeldLastFrame = isTouchingLeftstick;
		}
		// only update mouse-relative thrust is we have enabled mouse-directional controls
		if(m_UseMouseControls)
		{
			// check for afterburner
			initialState = checkForAfterburner();

			// The thrust key counts only when no UIManager exists or pointer 0 is not over UI, so
			// clicking buttons does not thrust.
			bool isThrusting = InputAdapter.GetKey(Constants.KeyBindID.KeyThrustName) && (!UIManager.Exists() || !UIManager.instance.DidPointerHitUI(0));
			bool isKeyboardThrusting = InputAdapter.GetKey(Constants.KeyBindID.KeyKeyboardModeThrust);
			bool isReverseThrusting = InputAdapter.GetKey(Constants.KeyBindID.KeyReverseThrustName);
				
			// handle direction towards mouse, if enabled
			if(m_ShipFollowsCursorInMouseMode && !m_UsingKeyboardMovement && !m_UsingJoystickMovement)
			{
				float desiredAngle = 0;
				// This also stores the cursor's world point in m_LastMousePosition3D. If the ray
				// misses the plane, no heading is sent this frame.
				if(Get3DMousePositionandAngle(ref m_LastMousePosition3D, ref desiredAngle))
				{
					Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref desiredAngle);
					updateThrustDirection = true;
				}
			}
			
			// With directional key controls, the mouse path leaves thrust alone. Reverse wins over
			// forward: holding both gives -1 when reverse thrust is allowed.
			if(!m_UseDirectionalKeyControls)
			{
				// update ship thrust if using mouse control and not keyboard
				thrustScale = (isThrusting || isKeyboardThrusting || initialState) ? 1.0f : 0.0f;
				if(m_AllowReverseThrust && isReverseThrusting) thrustScale = -1.0f;
				Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref thrustScale, ref initialState);
			}
		}
		// && binds tighter than ||, so this runs whenever keyboard movement is active. Otherwise
		// it runs only when no cursor heading was sent and mobile controls are off.
		if(!updateThrustDirection && !m_UseMobileControls || m_UsingKeyboardMovement)
		{
			// Override AI (like engage) when using directional commands
			bool joyOverridesAI = true;
			Messenger<bool>.Broadcast(m_GameObjectToControl, "JoystickOverridesAI", ref joyOverridesAI);
			
			// In click-to-move mode, the keys give an absolute compass heading instead of relative
			// thrust and rotation.
			if(m_UsingKeyboardMovement && clickToMove)
			{
				// get thrust level from A or D key
				thrustVal = InputAdapter.GetAxisRaw(Constants.KeyBindID.KeyThrustAxisName);
				// get rotation value from keyboard
				rotateVal = InputAdapter.GetAxisRaw(Constants.KeyBindID.KeyRotateAxisName);

				bool doSetDesiredAngle = true;
				// now get the desiredAngle from the WASD
				float desiredAngle = 0.0f;
				// Eight headings, counterclockwise from +x, matching AngleFromDirection: right 0,
				// up 90, left 180, down 270. For example, rotate +1 with thrust +1 gives 45.
				if(rotateVal > float.Epsilon)
				{
					if(thrustVal > float.Epsilon)
					{
						desiredAngle = 45.0f;
					}
					else if(thrustVal < -float.Epsilon)
					{
						desiredAngle = 315.0f;
					}
					else
					{
						desiredAngle = 0.0f;
					}
				}
				else if(rotateVal < -float.Epsilon)
				{
					if(thrustVal > float.Epsilon)
					{
						desiredAngle = 135.0f;
					}
					else if(thrustVal < -float.Epsilon)
					{
						desiredAngle = 225.0f;
					}
					else
					{
						desiredAngle = 180.0f;
					}
				}
				else if(thrustVal > float.Epsilon)
				{
					desiredAngle = 90.0f;
				}
				else if(thrustVal < -float.Epsilon)
				{
					desiredAngle = 270.0f;
				}
				else
				{
					doSetDesiredAngle = false;
				}
				
				// With no key held, no heading is sent and thrustScale keeps whatever earlier
				// steps left in it.
				if(doSetDesiredAngle)
				{
					// full thrust towards the chosen direction
					thrustScale = 1.0f;
					Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref desiredAngle);
				}

				if(clickToMove)
				{
					// set the direction vector rotation to our thrust value
					Vector2 keyboardDirection = new Vector2(rotateVal, thrustVal);
					Messenger<Vector2>.Broadcast(m_GameObjectToControl, "SetThrustDirection", ref keyboardDirection);
				}
				
				Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref thrustScale, ref initialState);
			}
			else
			{
				// Otherwise the raw axis values go out as relative thrust and rotation, zero when
				// nothing is pressed.
				Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref thrustVal, ref initialState);
				Messenger<float>.Broadcast(m_GameObjectToControl, "SetRotate", ref rotateVal);
			}
		}
		
		
		
		// Deal with mobile controls
		if(m_UseMobileControls)
		{
			bool checkWithArcballController = false;
			bool checkWithTouchpadController = false;
			
			// The touchpad path runs when the touchpad is active and the mobile joystick setting
			// is on. On the WIIU platform it runs regardless.
			if( (TouchpadController.IsActive && GlobalSettings.GetMobileJoystick()) || PlatformExtraInfo.GetPlatform() == PlatformExtraInfo.Platform.WIIU)
			{
				if(TouchpadController.InUse)
				{
					usedThrustDirection = true;
					// Affect the ship's thrust
					float magnitude = Mathf.Clamp01(TouchpadController.LastTouchMagnitude);
					
					float prevThrust = 0.0f;
					float prevMaxRange = 0.0f;
					// Worked example with ranges (0.3→0.2), (0.7→1.0), (1→1.0) and magnitude 0.5.
					// Entry 0 is not hit, so prev becomes (0.3, 0.2). Entry 1 gives Lerp(0.2, 1.0,
					// 0.2/0.4) = 0.6. The first entry ramps from 0. An empty array leaves
					// thrustScale unchanged.
					for(int i=0; i<m_TouchThrustRanges.Length; i++)
					{
						if(i == m_TouchThrustRanges.Length-1)
						{
							thrustScale = m_TouchThrustRanges[i].thrustPercent;
							break;
						}
						
						if(magnitude < m_TouchThrustRanges[i].maxRange)
						{
							// An entry whose maxRange does not exceed the previous one would make
							// the lerp divide by zero or a negative span, so it is used as a flat
							// step.
							if(m_TouchThrustRanges[i].maxRange <= prevMaxRange)
							{
								thrustScale = m_TouchThrustRanges[i].thrustPercent;
							}
							else
							{
								thrustScale = Mathf.Lerp(prevThrust, m_TouchThrustRanges[i].thrustPercent, 
									(magnitude-prevMaxRange) / (m_TouchThrustRanges[i].maxRange-prevMaxRange));
							}
							break;
						}
						
						prevThrust = m_TouchThrustRanges[i].thrustPercent;
						prevMaxRange = m_TouchThrustRanges[i].maxRange;
					}
					
					Vector2 direction = TouchpadController.LastTouchDirection;
					Messenger<Vector2>.Broadcast(m_GameObjectToControl, "SetThrustDirection", ref direction);
				}
				else
				{
					checkWithTouchpadController = true;
				}
				
				bool isSuperThrusting = false;
				Messenger<bool>.Broadcast(m_GameObjectToControl, "IsSuperThrusting", ref isSuperThrusting);
				
				Transform liveTarget = null;
				// During super thrust the live target is not queried, so the touch direction
				// steers instead.
				if(!isSuperThrusting)
				{
					Messenger<Transform>.Broadcast(m_GameObjectToControl, "GetLiveTarget", ref liveTarget);
				}
				
				// A live target's heading takes priority over the touch direction.
				// CalculateAndSetDesiredRotation also sets how much rotation input still applies.
				if(null != liveTarget)
				{
					CalculateAndSetDesiredRotation(liveTarget, m_GameObjectToControl);
				}
				else if(TouchpadController.InUse)
				{
					float desiredAngle = AngleFromDirection(TouchpadController.LastTouchDirection);
					Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref desiredAngle);
					
					// remove rotation scaling
					float thrustScale_Full = 1.0f;
					Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotateScale", ref thrustScale_Full);
				}
				
				// we flow through to still check if anyone is clicking around for UI
				
				Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref thrustScale, ref initialState);
			}
			else if(ArcballController.IsActive && GlobalSettings.GetMobileJoystick())
			{
				// Arcball thrust follows touch magnitude clamped to 0..1, and a heading is sent
				// only while touched. rotateVal is still passed through as relative rotation.
				if(ArcballController.InUse)
				{
					// Affect the ship's thrust
					thrustScale = Mathf.Clamp01(ArcballController.LastTouchMagnitude);

					// Upgraded users don't have rotations excpet through choosing a rotation direction
					float desiredAngle = AngleFromDirection(ArcballController.LastTouchDirection);
					Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref desiredAngle);
				}
				Messenger<float>.Broadcast(m_GameObjectToControl, "SetRotate", ref rotateVal);
				Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref thrustScale, ref initialState);
			}
			else
			{
				// Neither touch controller is driving, so both the tap and the click-to-move
				// handling below apply.
				checkWithArcballController = true;
				checkWithTouchpadController = true;
			}
				
			if(checkWithArcballController || checkWithTouchpadController)
			{
				// Looked up by name each frame until found, then cached.
				if(null == m_MobileFXObject)
				{
					GameObject fxObject = GameObject.Find("MobileControlFX");
					if(null != fxObject)
					{
						m_MobileFXObject = fxObject.GetComponent<MobileControlFX>();
					}
				}
				
				bool isClickHeld = InputAdapter.GetKey(Constants.KeyBindID.KeyCommanderKeyCTM);
				bool clickDown = InputAdapter.GetKeyDown(Constants.KeyBindID.KeyCommanderKeyCTM);
				bool clickUp = InputAdapter.GetKeyUp(Constants.KeyBindID.KeyCommanderKeyCTM);
				
				
				bool isTapping = InputAdapter.GetKeyDown(Constants.KeyBindID.KeySelectTarget);

				if(clickDown)
				{
					m_ClickHeldTime = Time.fixedTime;
				}
				
				if(isTapping || isClickHeld || clickDown || clickUp)
				{
					// Clicks and taps over any UI pointer hit are ignored here, though the
					// press-time bookkeeping below still runs.
					if(!UIManager.Exists() || !UIManager.instance.DidAnyPointerHitUI())
					{
						GameObject foundTarget = null;
						bool isSameAsLastFrame = false;
						// A tap casts a ray from the last cursor position. Listeners fill
						// foundTarget using the check radius and layer mask.
						if(checkWithArcballController)
						{
							if(isTapping)
							{
								Ray ray = Camera.main.ScreenPointToRay (m_LastMousePosition);
								Messenger<Ray, float, LayerMask, GameObject>.Broadcast(m_GameObjectToControl, MsgKeys.DragonLordModeTestTargetClick, ref ray, ref m_DragonLordTargetCheckRadius, ref m_DragonLordTargetLayerMask, ref foundTarget);
							}
							if(clickDown)
							{
								m_ClickTarget = foundTarget;
							}
							
							
							Transform ourCurrentTarget = null;
							Messenger<Transform>.Broadcast(m_GameObjectToControl, "GetLiveTarget", ref ourCurrentTarget);
							// isSameAsLastFrame is true only for a found target that differs from
							// the live target and matches the target pressed on.
							if(null != foundTarget && ourCurrentTarget != foundTarget)
							{
								isSameAsLastFrame = (foundTarget == m_ClickTarget);
							}
							
							// A release over the pressed target ends that press. Otherwise non-tap
							// frames drop foundTarget, so holding or dragging does not retarget.
							if(clickUp && foundTarget == m_ClickTarget)
							{
								m_ClickTarget = null;
							}
							else
							{
								// clear foundTarget since it's not the same target we just mousedown on
								if(!isTapping)
								{
									foundTarget = null;
								}
							}
						}
						
						// Without touchpad checking, as in the arcball-only case, every qualifying
						// frame sends a target, which may be null. The else branch moves the
						// Dragon Lord destination to the cursor's world point.
						if( (isTapping && null != foundTarget) || !checkWithTouchpadController )
						{
							Messenger<GameObject>.Broadcast( m_GameObjectToControl, MsgKeys.SetDragonLordModeNewTarget, ref foundTarget);
						}
						else if(!isSameAsLastFrame && !isTapping)
						{
							float thisUnneededValue = 0;
							Get3DMousePositionandAngle(ref m_LastMousePosition3D, ref thisUnneededValue);
							Messenger<Vector3>.Broadcast(m_GameObjectToControl, MsgKeys.SetDragonLordModePosition, ref m_LastMousePosition3D);
							// MouseButtonReleased fires once, on release of a tracked press. A
							// press or hold instead schedules the click effect for LateUpdate.
							if(m_ClickHeldTime != -1 && clickUp)
							{
								m_ClickHeldTime = -1;
								Messenger.BroadcastToAllListeners(MsgKeys.MouseButtonReleased);
							}
							else if(!isTapping)
							{
								// schedule a click fx to happen late in case a click to move position has updated
								m_PlayClickFX = true;
							}
						}
					}
				}
				
				if(clickUp)
				{
					m_ClickHeldTime = -1;
				}
				
				// A remembered press target is dropped once the click key is neither held, pressed
				// nor released.
				if(null != m_ClickTarget && !isClickHeld && !clickUp && !clickDown)
				{
					m_ClickTarget = null;
				}
			} // if(checkWithArcballController || checkWithTouchpadController)
		} // if(m_UseMobileControls
		
		// add some controls for swivel mode
		bool prevSwivel = m_IsInSwivelMode;
		// While the modifier is held, the heading follows the stick or cursor and targets are
		// cleared every frame. If the cursor ray misses the plane, the angle is 0.
		if(InputAdapter.GetKey(Constants.KeyBindID.KeySwivelModeModifier))
		{
			m_IsInSwivelMode = true;
			float desiredAngle = 0;
			
			// Check for using joystick
			if(m_UsingJoystickMovement)
			{
				// Get direction of joystick and use that instead!
				desiredAngle = AngleFromDirection(joyMagnitude);
			}
			else
			{
				Get3DMousePositionandAngle(ref m_LastMousePosition3D, ref desiredAngle);
			}
			bool clearAllTargets = false;
			Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref desiredAngle);
			Messenger<bool>.Broadcast(m_GameObjectToControl, "ClearTargets", ref clearAllTargets);
		}
		else
		{
			m_IsInSwivelMode = false;
		}
		
		// OK, let listeners know about changes of swivel mode
		if(prevSwivel != m_IsInSwivelMode)
		{
			// Listeners hear only about changes, not every frame of swivel.
			Messenger<bool>.Broadcast(m_GameObjectToControl, "SwivelModeActive", ref m_IsInSwivelMode);
		}

		// Passes true, unlike the other ClearTargets calls in this method, which pass false.
		if(InputAdapter.GetKeyDown(Constants.KeyBindID.KeyGetClosestTarget))
        {
            bool clearAllTargets = true;
            Messenger<bool>.Broadcast(m_GameObjectToControl, "ClearTargets", ref clearAllTargets);
        }
		
		// test for fire loadouts
		if(HandleFireLoadouts() == false && m_UseMobileControls && !usedThrustDirection)
		{
			// HandleFireLoadouts runs on every unlocked frame as the first operand above. Pinch
			// zoom runs only when it reports nothing held, mobile controls are on and no touch
			// thrust was used.
			bool isAnyFiring = false;
			Messenger<bool>.Broadcast(m_GameObjectToControl, "IsAnyLoadoutFiring", ref isAnyFiring);
			// we might be zooming
			if(!isAnyFiring && Input.multiTouchEnabled && Input.touchCount == 2)
			{
				Touch t1 = Input.GetTouch(0);
				Touch t2 = Input.GetTouch(1);
				
				// dist between touches now
				Vector2 distBetweenTouches = t1.position - t2.position;
				// dist between touches last frame
				Vector2 distBetweenPreviousTouches = t1.position - t1.deltaPosition - (t2.position - t2.deltaPosition);
				
				// check how much closer/farther away we are
				float dist = (distBetweenTouches.magnitude - distBetweenPreviousTouches.magnitude) / 200.0f;
				
				// Change in finger distance over 200 pixels. For example, spreading from 300 to
				// 340 px gives 0.2; pinching gives a negative value.
				Messenger<float>.BroadcastToAllListeners("ZoomCamera", ref dist);
			}
		}
	}

	void HandleLateInput()
	{
		// Casts a fresh cursor ray after other updates. If it misses, the stored
		// m_LastMousePosition3D is sent unchanged.
		if(m_PlayClickFX)
		{
			m_PlayClickFX = false;
			if(null != m_MobileFXObject && null != m_MobileFXObject.GetClickToMoveObject())
			{
				Vector3 mouse3DPos = m_LastMousePosition3D;
				float thisUnneededValue = 0;
				Get3DMousePositionandAngle(ref mouse3DPos, ref thisUnneededValue);
				Messenger<Vector3>.BroadcastToAllListeners(MsgKeys.UpdateClickToMovePosition, ref mouse3DPos);
			}
		}
	}
	
	/// <summary>
	/// Broadcasts only slots whose state changed since the last call, and returns true if any slot
	/// is held afterward. A connected client sends the network message before the local trigger.
	/// </summary>
	bool HandleFireLoadouts()
	{
		bool isAnyLoadoutFiring = false;
		for(int i=0; i<4; i++)
		{
			if(FireTriggers[(int)i] != m_LastFireTriggers[(int)i])
			{
				bool newStateIsPressed = FireTriggers[(int)i];
				int loadoutIndex = (int)i;
				bool successfulFire = false;
				
				if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
				{
					Messenger<int, bool>.Broadcast(m_GameObjectToControl, "FireLoadoutNetwork", ref loadoutIndex, ref newStateIsPressed);
				}
				
				Messenger<int, bool, bool>.Broadcast(m_GameObjectToControl, "FireLoadoutTrigger", ref loadoutIndex, ref newStateIsPressed, ref successfulFire);
				m_LastFireTriggers[(int)i] = FireTriggers[(int)i];
			}
			
			if(m_LastFireTriggers[(int)i]) isAnyLoadoutFiring = true;
		}
		
		return isAnyLoadoutFiring;
	}
	
	bool checkForAfterburner()
	{
		bool doAfterburner = false;

		return doAfterburner;
	}
	
	/// <summary>
	/// Checks only m_FireLoadoutAxisNames. axis must be 0 to 3 or the array index throws.
	/// </summary>
	bool HasLoadoutFireAxis(int axis)
	{
		if(Constants.KeyBindID.NoKey == m_FireLoadoutAxisNames[axis])
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Always false while the touchpad joystick is active. Holding the upgrade modifier also
	/// suppresses firing, so the same buttons can be combined with it.
	/// </summary>
	bool IsLoadoutFireAxisHeld(int axis)
	{
		if(TouchpadController.IsActive && GlobalSettings.GetMobileJoystick())
		{
			return false;
		}
		
		bool evaluatingToUpgradeButton = InputAdapter.GetKey(Constants.KeyBindID.KeyJoystickUpgradeButtonModifier);
		Constants.KeyBindID buttonName = m_UseMouseControls ? m_FireLoadoutMouseModeAxisNames[axis] : m_FireLoadoutAxisNames[axis];
		bool isKeyHeld = InputAdapter.GetKey(buttonName) && !evaluatingToUpgradeButton;
	
		return isKeyHeld;
	}
	
	/// <summary>
	/// Intersects the cursor ray with the plane through the object with normal +z, then returns the
	/// hit point and the heading from object to point. For example, object at (0,0,5) and hit at
	/// (0,-2,5) give direction (0,-1), angle 270. Returns false when the ray misses.
	/// </summary>
	bool Get3DMousePositionandAngle(ref Vector3 Position, ref float Angle)
	{
		Vector3 myPos = m_GameObjectToControl.transform.position;
		Plane myPlane = new Plane(new Vector3(0.0f, 0.0f, 1.0f), myPos);
		Ray mouseRay = Camera.main.ScreenPointToRay(m_LastMousePosition);
		float enter;
		if(myPlane.Raycast(mouseRay, out enter))
		{
			Vector3 mouse3DPos = mouseRay.origin + mouseRay.direction * enter;
			Vector2 myPosFlat = new Vector2(myPos.x, myPos.y);
			Vector2 subtractMouse = new Vector2(mouse3DPos.x, mouse3DPos.y) - myPosFlat;
			subtractMouse.Normalize();

			float desiredAngle = AngleFromDirection(subtractMouse);

			Position = mouse3DPos;
		    Angle = desiredAngle;
			return true;
        }
		return false;
	}
	
	/// <summary>
	/// Vector2.Angle gives an unsigned 0 to 180, so negative-y directions are mirrored to make a 0
	/// to 360 counterclockwise angle. For example, (0,-1) gives 90, which becomes 270.
	/// </summary>
	public static float AngleFromDirection(Vector2 direction)
	{
        float desiredAngle = Vector2.Angle(Vector2.right, direction);
        if(direction.y < 0.0f)
        {
           desiredAngle = 360.0f - desiredAngle;
        }
        
        return desiredAngle;
	}
	
	public static bool swivelMode { get{ return m_IsInSwivelMode; } }
	
	/// <summary>
	/// The touchthrust extra holds comma-separated "maxRange/thrustPercent" pairs parsed with
	/// invariant culture; "0.3/0.2,0.7/1" yields two entries. Pieces without exactly one slash are
	/// skipped, a bad number makes float.Parse throw, and the array is replaced only if at least
	/// one pair parsed.
	/// </summary>
	protected void ParseSettings()
	{
		QuavaVoAPIModels.Option settings;
		if(QuavaVoAPIUtilities.GetOption(4537, out settings, Locale.xx))
		{
			if(settings.HasExtra("touchthrust"))
			{
				List<TouchRange> ranges = new List<InputHandler.TouchRange>();
				string[] spaceSep = settings.GetExtra("touchthrust").Split(',');
				
				for(int i=0; i<spaceSep.Length; i++)
				{
					string[] slashSep = spaceSep[i].Split('/');
					
					if(slashSep.Length == 2)
					{
						InputHandler.TouchRange newRange = new InputHandler.TouchRange();
						newRange.maxRange = float.Parse(slashSep[0], System.Globalization.CultureInfo.InvariantCulture);
						newRange.thrustPercent = float.Parse(slashSep[1], System.Globalization.CultureInfo.InvariantCulture);
						
						ranges.Add(newRange);
					}
				}
				
				if(ranges.Count > 0)
				{
					m_TouchThrustRanges = ranges.ToArray();
				}
			}
		}
		
	}
	
	// Public Static funtions
	public static void CalculateAndSetDesiredRotation(Transform target, GameObject objectToMove)
	{
		// calculate desired rotation to live target, if any
		Vector3 normalizedMouse3DPos = target.position - objectToMove.transform.position;
		// Heading is measured in the xy plane only, so depth difference to the target is ignored.
		normalizedMouse3DPos.z = 0.0f;
		normalizedMouse3DPos.Normalize();
		float desiredAngle = AngleFromDirection(new Vector2(normalizedMouse3DPos.x, normalizedMouse3DPos.y));
		Messenger<float>.Broadcast(objectToMove, "SetDesiredRotation", ref desiredAngle);
		
		// determine how much we want to allow for other inputs
		float angleDiffFromTarget = Vector3.Angle(normalizedMouse3DPos, objectToMove.transform.right);
		
		// Rotate scale by angle between the target direction and the object's right vector: 0
		// under 10 degrees, lerped from 10 to 20, and 1 beyond. For example, 15 degrees gives 0.5.
		// On a server both limits are 360, so the scale is always 0.
		float thrustRotScale = 1.0f;
		float range = 10.0f;
		float range2 = 20.0f;
		if(uLink.Network.isServerOrCellServer)
		{
			range = 360.0f;
			range2 = 360.0f;
		}
		if(angleDiffFromTarget < range)
		{
			thrustRotScale = 0.0f;
		}
		else if(angleDiffFromTarget < range2)
		{
			thrustRotScale = Mathf.Lerp(0.0f, 1.0f, (angleDiffFromTarget-range) / (range2-range));
		}
		
		Messenger<float>.Broadcast(objectToMove, "SetDesiredRotateScale", ref thrustRotScale);
	}
}
