/*
 * Defines the game's input bindings with the cInput library once per run, in three schemes: legacy
 * keyboard and mouse, click-to-move, and joystick. The first instance keeps itself across scene
 * loads and destroys later copies in Awake. Its Start initializes cInput, enables duplicate
 * bindings and calls SetKeys, which runs the three setup methods in turn. Each binding is a cInput
 * SetKey or SetAxis under a name from Constants, followed by InputAdapter.AddKeyName, which files
 * that name under the scheme's InputType and a shared KeyBindID so one action can be looked up per
 * scheme.
 */
using UnityEngine;

public class cInputInitializer : MonoBehaviour {
  //-------------------------------------------------------------------------
  protected static bool sm_IsClickToMove = true;
  /// <summary>
  /// When false, Start skips all input setup on platforms that PlatformExtraInfo.IsMobile(true)
  /// reports as mobile. Unity does not serialize a protected field without SerializeField, so it
  /// stays false unless code sets it.
  /// </summary>
  protected bool m_EnableOnMobile;
  /// <summary>
  /// The one surviving instance. Because it is static, it outlives scene changes along with the
  /// DontDestroyOnLoad object and lets Awake spot duplicates.
  /// </summary>
  protected static cInputInitializer sm_This = null;
  //--------------------------------------------
  void Awake() {
    // A second instance, for example from reloading a scene that holds this object, destroys its
    // whole GameObject at once and returns before touching sm_This. The first instance stays
    // registered, and the destroyed copy never reaches Start, so cInput is not set up twice.
    if(null != sm_This)
    {
      DestroyImmediate(gameObject);
      return;
    }
    sm_This = this;
    DontDestroyOnLoad(gameObject);
  }

  
  //--------------------------------------------
  void Start()
  {
    // The mobile check comes before cInput.Init, so on a skipped platform cInput is never
    // initialized and no names are registered with InputAdapter.
    if (!m_EnableOnMobile && PlatformExtraInfo.IsMobile(true)) {
      return;
    }
    // Init runs before allowDuplicates is set and before any binding is defined.
    cInput.Init();

    // The schemes reuse the same inputs, so duplicates must be allowed before SetKeys. Mouse0
    // serves both KeyFireDragonPrimary and KeyFireDragonPrimaryCTM, and Joy1 Axis 7+ serves both
    // KeyFireHomeJOY and KeyMainMenuNavigateUpJOY.
    cInput.allowDuplicates = true;

    SetKeys();
  }

 
  //-------------------------------------------------------------------------
  static void SetKeys() {

    // All three schemes are registered on every run. The braces around SetClickToMoveKeys form a
    // plain block with no condition, so sm_IsClickToMove is not consulted here.
    SetLegacyKeys();
    {
      SetClickToMoveKeys();
    }
    SetJoystickKeys();
    
  }
  /// <summary>
  /// Each entry sets a cInput key by name with a primary and an optional secondary input, then
  /// registers that name under Input_Legacy with the matching KeyBindID. The axes come last because
  /// SetAxis combines key names that must already exist.
  /// </summary>
  static void SetLegacyKeys() {
    // Registers LeftControl as a cInput modifier. SetClickToMoveKeys makes the same call again.
    cInput.AddModifier(KeyCode.LeftControl);
    string sKeyName = string.Empty;

    sKeyName = Constants.KeyFireDragonPrimary;
    cInput.SetKey(sKeyName, "Mouse0", "Q");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFireDragonPrimary, sKeyName);

    sKeyName = Constants.KeyFireDragonSecondary;
    cInput.SetKey(sKeyName, "W", "X");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFireDragonSecondary, sKeyName);

    sKeyName = Constants.KeyFireWeaponPrimary;
    cInput.SetKey(sKeyName, "E", "C");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFireWeaponPrimary, sKeyName);

    sKeyName = Constants.KeyFireWeaponSecondary;
    cInput.SetKey(sKeyName, "R", "V");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFireWeaponSecondary, sKeyName);

    sKeyName = Constants.KeyThrustName;
    // Thrust takes the right mouse button, with LeftShift as the alternative. In the click-to-move
    // set those two inputs go to the commander key and the swivel modifier instead.
    cInput.SetKey(sKeyName, "Mouse1", "LeftShift");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyThrustName, sKeyName);

    sKeyName = Constants.KeyReverseThrustName;
    cInput.SetKey(sKeyName, "Space");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyReverseThrustName, sKeyName);

    sKeyName = Constants.KeyRotateLeft;
    cInput.SetKey(sKeyName, "LeftArrow");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyRotateLeft, sKeyName);

    sKeyName = Constants.KeyRotateRight;
    cInput.SetKey(sKeyName, "RightArrow");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyRotateRight, sKeyName);

		sKeyName = Constants.KeyClickModifierPingMiniMap;
		// Both Alt keys are bound, one per slot, so either side works as the minimap ping
		// modifier.
		cInput.SetKey(sKeyName, "LeftAlt", "RightAlt");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyClickModifierPingMiniMap, sKeyName);

		sKeyName = Constants.KeyUseSpellSlot1AxisName;
    cInput.SetKey(sKeyName, "D");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUseSpellSlot1AxisName, sKeyName);

    sKeyName = Constants.KeyUseSpellSlot2AxisName;
    cInput.SetKey(sKeyName, "F");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUseSpellSlot2AxisName, sKeyName);

    sKeyName = Constants.KeyFirePotionPrimary;
    cInput.SetKey(sKeyName, "G");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFirePotionPrimary, sKeyName);

    sKeyName = Constants.KeyFirePotionSecondary;
    cInput.SetKey(sKeyName, "H");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFirePotionSecondary, sKeyName);

    sKeyName = Constants.KeyUpgradeDragonPrimary;
    cInput.SetKey(sKeyName, "Alpha1");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUpgradeDragonPrimary, sKeyName);

    sKeyName = Constants.KeyUpgradeDragonSecondary;
    cInput.SetKey(sKeyName, "Alpha2");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUpgradeDragonSecondary, sKeyName);

    sKeyName = Constants.KeyUpgradeWeaponPrimary;
    cInput.SetKey(sKeyName, "Alpha4");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUpgradeWeaponPrimary, sKeyName);

    sKeyName = Constants.KeyUpgradeWeaponSecondary;
    cInput.SetKey(sKeyName, "Alpha5");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUpgradeWeaponSecondary, sKeyName);

    sKeyName = Constants.KeyUpgradeHull;
    cInput.SetKey(sKeyName, "Alpha3");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUpgradeHull, sKeyName);

    sKeyName = Constants.KeyFireHome;
    cInput.SetKey(sKeyName, "T");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFireHome, sKeyName);

    sKeyName = Constants.KeyHelp;
    cInput.SetKey(sKeyName, "F1");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyHelp, sKeyName);

    sKeyName = Constants.KeyToggleFullScreen;
    cInput.SetKey(sKeyName, "F9");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyToggleFullScreen, sKeyName);

    sKeyName = Constants.KeyToggleUI;
    cInput.SetKey(sKeyName, "BackQuote");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyToggleUI, sKeyName);

    sKeyName = Constants.KeyTakeScreenshot;
    cInput.SetKey(sKeyName, "F12");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyTakeScreenshot, sKeyName);

    sKeyName = Constants.KeyKeyBoardModeThrust;
    cInput.SetKey(sKeyName, "UpArrow");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyKeyboardModeThrust, sKeyName);

    sKeyName = Constants.KeyKeyBoardModeReverseThrust;
    cInput.SetKey(sKeyName, "DownArrow");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyKeyboardModeReverseThrust, sKeyName);

    sKeyName = Constants.KeyKeyBoardModeThrustAxisName;
    // SetAxis takes the negative key name before the positive one. Here reverse thrust drives the
    // axis below zero and thrust drives it above, and the same order makes rotate left negative
    // and rotate right positive.
    cInput.SetAxis(sKeyName, Constants.KeyKeyBoardModeReverseThrust, Constants.KeyKeyBoardModeThrust);
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyKeyboardThrustAxisName, sKeyName);

    sKeyName = Constants.KeyThrustAxisName;
    cInput.SetAxis(sKeyName, Constants.KeyReverseThrustName, Constants.KeyThrustName);
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyThrustAxisName, sKeyName);

    sKeyName = Constants.KeyRotateAxisName;
    cInput.SetAxis(sKeyName, Constants.KeyRotateLeft, Constants.KeyRotateRight);
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyRotateAxisName, sKeyName);
  }
  /// <summary>
  /// Builds the click-to-move scheme with CTM-suffixed names but the same KeyBindID values as the
  /// legacy set. InputAdapter therefore resolves one action ID to a different cInput entry
  /// depending on the InputType.
  /// </summary>
  static void SetClickToMoveKeys() {
    cInput.AddModifier(KeyCode.LeftControl);
		string sKeyName = string.Empty;

    sKeyName = Constants.KeyFireDragonPrimaryCTM;
    cInput.SetKey(sKeyName, "Mouse0", "Q");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFireDragonPrimary, sKeyName);

    sKeyName = Constants.KeyFireDragonSecondaryCTM;
    cInput.SetKey(sKeyName, "W");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFireDragonSecondary, sKeyName);

    sKeyName = Constants.KeyFireWeaponPrimaryCTM;
    cInput.SetKey(sKeyName, "E");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFireWeaponPrimary, sKeyName);

    sKeyName = Constants.KeyFireWeaponSecondaryCTM;
    cInput.SetKey(sKeyName, "R");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFireWeaponSecondary, sKeyName);

    sKeyName = Constants.KeyThrustNameCTM;
    // Thrust and reverse thrust move to the arrow keys here, which frees Mouse1, LeftShift and
    // Space for the commander, swivel and closest-target bindings near the end of this method.
    cInput.SetKey(sKeyName, "UpArrow");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyThrustName, sKeyName);

    sKeyName = Constants.KeyReverseThrustNameCTM;
    cInput.SetKey(sKeyName, "DownArrow");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyReverseThrustName, sKeyName);

    sKeyName = Constants.KeyRotateLeftCTM;
    cInput.SetKey(sKeyName, "LeftArrow");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyRotateLeft, sKeyName);

    sKeyName = Constants.KeyRotateRightCTM;
    cInput.SetKey(sKeyName, "RightArrow");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyRotateRight, sKeyName);

		sKeyName = Constants.KeyClickModifierPingMiniMapCTM;
		cInput.SetKey(sKeyName, "LeftAlt", "RightAlt");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyClickModifierPingMiniMap, sKeyName);

		sKeyName = Constants.KeyUseSpellSlot1AxisNameCTM;
    cInput.SetKey(sKeyName, "D");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUseSpellSlot1AxisName, sKeyName);

    sKeyName = Constants.KeyUseSpellSlot2AxisNameCTM;
    cInput.SetKey(sKeyName, "F");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUseSpellSlot2AxisName, sKeyName);

    sKeyName = Constants.KeyFirePotionPrimaryCTM;
    cInput.SetKey(sKeyName, "G");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFirePotionPrimary, sKeyName);

    sKeyName = Constants.KeyFirePotionSecondaryCTM;
    cInput.SetKey(sKeyName, "H");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFirePotionSecondary, sKeyName);

    sKeyName = Constants.KeyUpgradeDragonPrimaryCTM;
    cInput.SetKey(sKeyName, "Alpha1");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUpgradeDragonPrimary, sKeyName);

    sKeyName = Constants.KeyUpgradeDragonSecondaryCTM;
    cInput.SetKey(sKeyName, "Alpha2");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUpgradeDragonSecondary, sKeyName);

    sKeyName = Constants.KeyUpgradeWeaponPrimaryCTM;
    cInput.SetKey(sKeyName, "Alpha4");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUpgradeWeaponPrimary, sKeyName);

    sKeyName = Constants.KeyUpgradeWeaponSecondaryCTM;
    cInput.SetKey(sKeyName, "Alpha5");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUpgradeWeaponSecondary, sKeyName);

    sKeyName = Constants.KeyUpgradeHullCTM;
    cInput.SetKey(sKeyName, "Alpha3");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUpgradeHull, sKeyName);

    sKeyName = Constants.KeyFireHomeCTM;
    cInput.SetKey(sKeyName, "T");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFireHome, sKeyName);

    sKeyName = Constants.KeyHelpCTM;
    cInput.SetKey(sKeyName, "F1");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyHelp, sKeyName);

    sKeyName = Constants.KeyToggleFullScreenCTM;
    cInput.SetKey(sKeyName, "F9");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyToggleFullScreen, sKeyName);

    sKeyName = Constants.KeyToggleUICTM;
    cInput.SetKey(sKeyName, "BackQuote");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyToggleUI, sKeyName);

    sKeyName = Constants.KeyTakeScreenshotCTM;
    cInput.SetKey(sKeyName, "F12");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyTakeScreenshot, sKeyName);

    sKeyName = Constants.KeyCommanderKeyCTM;
    cInput.SetKey(sKeyName, "Mouse1");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyCommanderKeyCTM, sKeyName);

    sKeyName = Constants.KeySwivelModeModifierCTM;
    cInput.SetKey(sKeyName, "LeftShift");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeySwivelModeModifier, sKeyName);

    sKeyName = Constants.KeyGetClosestTargetCTM;
    cInput.SetKey(sKeyName, "Space");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyGetClosestTarget, sKeyName);

    sKeyName = Constants.KeySelectTargetCTM;
    // "None" fills the primary slot and Mouse0 goes in the secondary slot. Mouse0 is also the
    // primary input of KeyFireDragonPrimaryCTM, which works only because allowDuplicates is on.
    cInput.SetKey(sKeyName, "None", "Mouse0");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeySelectTarget, sKeyName);

    // These three entries reuse the legacy names rather than CTM ones. SetKey and SetAxis are
    // called again on the same cInput entries with the same inputs, and both InputTypes then point
    // at them.
    sKeyName = Constants.KeyKeyBoardModeThrust;
    cInput.SetKey(sKeyName, "UpArrow");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyKeyboardModeThrust, sKeyName);

    sKeyName = Constants.KeyKeyBoardModeReverseThrust;
    cInput.SetKey(sKeyName, "DownArrow");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyKeyboardModeReverseThrust, sKeyName);

    sKeyName = Constants.KeyKeyBoardModeThrustAxisName;
    cInput.SetAxis(sKeyName, Constants.KeyKeyBoardModeReverseThrust, Constants.KeyKeyBoardModeThrust);
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyKeyboardThrustAxisName, sKeyName);

    // Built from the CTM thrust keys, so DownArrow drives the axis negative and UpArrow drives it
    // positive.
    sKeyName = Constants.KeyThrustAxisNameCTM;
    cInput.SetAxis(sKeyName, Constants.KeyReverseThrustNameCTM, Constants.KeyThrustNameCTM);
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyThrustAxisName, sKeyName);

    sKeyName = Constants.KeyRotateAxisNameCTM;
    cInput.SetAxis(sKeyName, Constants.KeyRotateLeftCTM, Constants.KeyRotateRightCTM);
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyRotateAxisName, sKeyName);
  }

  /// <summary>
  /// Builds the joystick scheme. In Unity's KeyCode naming, JoystickButtonN means button N on any
  /// joystick, while Joystick1ButtonN names only the first joystick. In a Joy1 Axis name, the + or
  /// - suffix picks one direction of that axis, so one axis can drive two bindings, as axis 3 does
  /// for KeyFireDragonPrimaryJOY (3-) and KeyUpgradeButtonModifierJOY (3+).
  /// </summary>
  static void SetJoystickKeys() {
		string sKeyName = string.Empty;

    sKeyName = Constants.KeyFireDragonPrimaryJOY;
    cInput.SetKey(sKeyName, "Joy1 Axis 3-", "JoystickButton2");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFireDragonPrimary, sKeyName);

    sKeyName = Constants.KeyFireDragonSecondaryJOY;
    cInput.SetKey(sKeyName, "JoystickButton3");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFireDragonSecondary, sKeyName);

    sKeyName = Constants.KeyFireWeaponPrimaryJOY;
    cInput.SetKey(sKeyName, "JoystickButton0");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFireWeaponPrimary, sKeyName);

    sKeyName = Constants.KeyFireWeaponSecondaryJOY;
    cInput.SetKey(sKeyName, "JoystickButton1");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFireWeaponSecondary, sKeyName);

    sKeyName = Constants.KeyUseSpellSlot1AxisNameJOY;
    cInput.SetKey(sKeyName, "JoystickButton4");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyUseSpellSlot1AxisName, sKeyName);

    sKeyName = Constants.KeyUseSpellSlot2AxisNameJOY;
    cInput.SetKey(sKeyName, "JoystickButton5");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyUseSpellSlot2AxisName, sKeyName);

    sKeyName = Constants.KeyFirePotionPrimaryJOY;
    // Each direction of axes 6 and 7 serves one gameplay action here and one main menu move
    // further down: 6+ is potion primary and menu right, 7- is potion secondary and menu down, 7+
    // is home and menu up, and 6- is hull and menu left.
    cInput.SetKey(sKeyName, "Joy1 Axis 6+");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFirePotionPrimary, sKeyName);

    sKeyName = Constants.KeyFirePotionSecondaryJOY;
    cInput.SetKey(sKeyName, "Joy1 Axis 7-");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFirePotionSecondary, sKeyName);

    sKeyName = Constants.KeyFireHomeJOY;
    cInput.SetKey(sKeyName, "Joy1 Axis 7+");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFireHome, sKeyName);

    sKeyName = Constants.KeyUpgradeButtonModifierJOY;
    cInput.SetKey(sKeyName, "Joy1 Axis 3+");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickUpgradeButtonModifier, sKeyName);

    sKeyName = Constants.KeySwivelModeModifierJOY;
    cInput.SetKey(sKeyName, "JoystickButton9");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeySwivelModeModifier, sKeyName);

    sKeyName = Constants.KeyGetClosestTargetJOY;
    cInput.SetKey(sKeyName, "JoystickButton8");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyGetClosestTarget, sKeyName);

    sKeyName = Constants.KeyUpgradeHullJOY;
    cInput.SetKey(sKeyName, "Joy1 Axis 6-");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyUpgradeHull, sKeyName);

    sKeyName = Constants.KeyMainMenuNavigateUpJOY;
    cInput.SetKey(sKeyName, "Joy1 Axis 7+");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickMainMenuUp, sKeyName);

    sKeyName = Constants.KeyMainMenuNavigateDownJOY;
    cInput.SetKey(sKeyName, "Joy1 Axis 7-");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickMainMenuDown, sKeyName);

    sKeyName = Constants.KeyMainMenuNavigateLeftJOY;
    cInput.SetKey(sKeyName, "Joy1 Axis 6-");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickMainMenuLeft, sKeyName);

    sKeyName = Constants.KeyMainMenuNavigateRightJOY;
    cInput.SetKey(sKeyName, "Joy1 Axis 6+");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickMainMenuRight, sKeyName);

    sKeyName = Constants.KeyNavigateConfirmJOY;
    // Confirm and cancel are bound to buttons 0 and 1 of joystick 1 only. When that joystick is
    // used, these are the same buttons that KeyFireWeaponPrimaryJOY and KeyFireWeaponSecondaryJOY
    // match through JoystickButton0 and JoystickButton1.
    cInput.SetKey(sKeyName, "Joystick1Button0");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickConfirm, sKeyName);

    sKeyName = Constants.KeyNavigateCancelJoy;
    cInput.SetKey(sKeyName, "Joystick1Button1");
    InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickCancel, sKeyName);

    // forbid joystick app must to control, so can not distinguish them
    for (int joystickIndex = 2; joystickIndex <= 4; ++joystickIndex) {
      // Passes ForbidKey the names of buttons 0 to 9 on joysticks 2 to 4 inclusive, which is 3 ×
      // 10 = 30 names from Joystick2Button0 to Joystick4Button9.
      for (int joystickKeyIndex = 0; joystickKeyIndex < 10; ++joystickKeyIndex) {
        cInput.ForbidKey("Joystick" + joystickIndex.ToString() + "Button" + joystickKeyIndex.ToString());
      }
    }


  }
}
