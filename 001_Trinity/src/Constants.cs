/*
 * Holds game-wide numbers and names: enums with explicit values for key bindings, achievements,
 * appointments, options, social requests, zones and missions, plus math, colour-channel and marker
 * constants and the string names of the key bindings in a plain, a CTM and a JOY group. The only
 * member with behaviour is Infinity, which builds a new vector on each read. ControllerBase uses
 * Infinity as its "not yet computed" marker for cached screen coordinates. Everything else is a
 * value that other code compares against or looks up by.
 */
using UnityEngine;

/// <summary>
/// The class is static, so it is never instantiated, and every member is reached through the class
/// name, such as Constants.KeyBindID.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Members run without gaps from NoKey at 0 to 47, so a value can index an array of 48 slots.
    /// Further members keep that property only if they continue at 48. NoKey is also what an unset
    /// field of this type holds, because 0 is the enum default.
    /// </summary>
    public enum KeyBindID
    {
        NoKey = 0,

        KeyUpgradeDragonPrimary             = 1,
        KeyUpgradeDragonSecondary           = 2,
        KeyUpgradeWeaponPrimary             = 3,
        KeyUpgradeWeaponSecondary           = 4,
        KeyUpgradeHull                      = 5,
        KeyUseSpellSlot1AxisName            = 6,
        KeyUseSpellSlot2AxisName            = 7,
        KeyFireHome                         = 8,
        KeyFirePotionPrimary                = 9,
        KeyFirePotionSecondary              = 10,
        KeyThrustAxisName                   = 11,
        KeyRotateAxisName                   = 12,
        KeyThrustName                       = 13,
        KeyReverseThrustName                = 14,
        KeyRotateLeft                       = 15,
        KeyRotateRight                      = 16,
        KeyFireDragonPrimary                = 17,
        KeyFireDragonSecondary              = 18,
        KeyFireWeaponPrimary                = 19,
        KeyFireWeaponSecondary              = 20,
        KeyClickModifierPingMiniMap         = 21,
        KeyToggleFullScreen                 = 22,
        KeyToggleUI                         = 23,
        KeyTakeScreenshot                   = 24,
        KeyHelp                             = 25,        
        KeyCommanderKeyCTM                  = 26,
        KeyFireDragonPrimaryAxisName        = 27,
        KeyFireDragonSecondaryAxisName      = 28,
        KeyFireWeaponPrimaryAxisName        = 29,
        KeyFireWeaponSecondaryAxisName      = 30,

        KeySwivelModeModifier               = 31,
        KeyGetClosestTarget                 = 32,

        KeyJoystickXAxis                    = 33,
        KeyJoystickYAxis                    = 34,
        KeyJoystickUpgradeButtonModifier    = 35,
    
        KeySelectTarget                     = 36,

        KeyKeyboardModeThrust               = 37,
        KeyKeyboardModeReverseThrust        = 38,
        KeyKeyboardThrustAxisName           = 39,


        KeyJoystickMainMenuUp                   = 40,
        KeyJoystickMainMenuDown                 = 41,
        KeyJoystickMainMenuLeft                 = 42,
        KeyJoystickMainMenuRight                = 43,
        KeyJoystickPopupPrev                    = 44,
        KeyJoystickPopupNext                    = 45,
        KeyJoystickConfirm                      = 46,
        KeyJoystickCancel                       = 47,


    }

    /// <summary>
    /// Members are listed mostly in alphabetical order, not numeric order. The values are sparse:
    /// every number from 25 to 69 is used, then 94, 173, 4424, 4523 to 4528 and 4530 to 4532. No
    /// two of the 58 members share a value, so casting a stored int back gives exactly one name.
    /// </summary>
    public enum Achievements
    {
        FiftyShadesOfDrone  = 28,
        Advanced            = 173,
        ALittleStabby       = 48,
        ATOMHound           = 35,
        AttackOfTheDrones   = 43,
        BaseHunter          = 27,
        BestPractices       = 69,
        BouncetheDroneys    = 41,
        BronzeMedal         = 36,
        CleanFinish         = 31,
        CoreStrength        = 60,
        CriticalHeal        = 4528,
        DimeBank            = 25,
        Domination          = 4527,
        DominoEffect        = 26,
        DroneWars           = 34,
        DroneySeeDroneyDie  = 44,
        FirstWinOfTheDay    = 57,
        FiveOfAKind         = 4524, 
        ForTheWin           = 64,
        FullyOperational    = 46,
        GetDroneOnIt        = 42,
        GoldMedal           = 30,
        HitSquad            = 67,
        HoardSweetHoard     = 4525,
        InTheBlack          = 32,
        KeepsOnGoing        = 61,
        KillingSpree        = 49,
        KindOfABigDeal      = 56,
        Legend              = 68,
        MadDoctor           = 66,
        Massacre            = 4526,
        MyLittleDroney      = 40,
        NiceGuy             = 50,
        OneShotOneKill      = 47,
        Peacebringer        = 4523, 
        Proven              = 94,
        PvP                 = 4424,  
        Recreational        = 51,
        SemiPro             = 52,
        ShieldSapper        = 38,
        ShieldStriker       = 62,
        Sidekick            = 58,
        SilverMedal         = 37,
        SkillsToPayTheBills = 54,
        Stalker             = 29,
        StayinAlive         = 55,
        TheDronePercent     = 45,
        TopGun              = 33,
        TowerDefense        = 59,
        TowerDestroyerI     = 4530,
        TowerDestroyerII    = 4531,
        TowerDestroyerIII   = 4532,
        TowerTickler        = 63,
        Veteran             = 53,
        VictoryMedal        = 39,
        VorpAde             = 65,
        INVALID             = 0,    // none set (a field's default)
    }
    /// <summary>
    /// There are five members with gaps between them and none at 0, so a default(Appointments)
    /// value matches no member and its ToString gives "0".
    /// </summary>
    public enum Appointments
    {
        BattleMark          = 2,
        TechCombineL1       = 5,
        TechCombineL2       = 6,
        TechCombineL3       = 7,
        AdventureStageUnlock= 9,        
    }
    /// <summary>
    /// The values are fixed by hand and do not follow declaration order. The store tutorial flags
    /// take 244 to 251 while BasicTutorialComplete is 172, the four Honor members span 258 to 261
    /// out of order, and the later entries jump to 4342 and above. As with Appointments, no member
    /// is 0.
    /// </summary>
    public enum Options
    {
        Founder                          = 280,
        BattleMark                       = 127,
        EpicWarMark                      = 128,
        BasicTutorialComplete            = 172,
        RuneTutorialComplete             = 244,
        WarTitanTutorialComplete         = 245,
        StoreDragonsTutorialComplete     = 246,
        StoreWeaponsTutorialComplete     = 247,
        StoreBundlesTutorialComplete     = 248,
        StoreWarMarksTutorialComplete    = 249,
        StoreDragonBucksTutorialComplete = 250,
        StoreSkinsTutorialComplete       = 251,
        
        HonorFriendly                    = 258,
        HonorHelpful                     = 260,
        HonorOpponent                    = 261,
        HonorTeamwork                    = 259,
        ForgeIngot                       = 4342,
        AdventureDifficultyAdjustMobile  = 4446,
        AdventureContinue                = 4513,
        Settings                         = 4537,
        TitanPass                        = 5733,
        TitanPass1YearSubscribe          = 5734,
    }
#region Socia/Endorsements
    /// <summary>
    /// The member names are lower case and run from 0 to 4, and ToString returns them exactly as
    /// written, so any text compared with them must use the same casing.
    /// </summary>
    public enum SocialRequestType
    {
        invite = 0,
        gift = 1,
        help = 2,
        other = 3,
        ask =4,
    }
    /// <summary>
    /// The values are not in declaration order; for example, EndorsementRequest is 174 but is
    /// listed after IgcRequest at 177.
    /// </summary>
    public enum Requests
    {
        IgcGift             = 105,
        EndorsementGift     = 176,
        IgcRequest          = 177,
        EndorsementRequest  = 174,
        FriendInvite        = 175,
        ForgeElementReqeust = 4349,
    }
#endregion Social/Endorsements
#region zones
    /// <summary>
    /// The enum has only two named members, both negative. Because of the explicit int base, any
    /// other int can be cast to this type and compared against ZoneAny or ZoneUninitialized.
    /// </summary>
    public enum ZoneMapID : int
    {
        ZoneAny             = -1,
        ZoneUninitialized   = -2,
    }

#endregion zones
    /// <summary>
    /// Missions has a single member at 4538, and 0, which an unset field of this type holds, has no
    /// name.
    /// </summary>
    public enum Missions
    {
        Act01               = 4538
    }

	/// <summary>
	/// Each const below is copied into every use at compile time, so changing one affects only code
	/// compiled afterwards.
	/// </summary>
	public const int s_SafetyLoopCount = 32;

    public const float s_SmallDelta = 0.0001f;
    /// <summary>
    /// 0.30103 is log10(2) to five places, so log10(x) is about log2(x) * s_Log2 for any positive
    /// x. For example, log2(1024) = 10 gives 3.0103, which is log10(1024).
    /// </summary>
    public const float s_Log2       = 0.30103f;
    /// <summary>
    /// Mathf.PI is itself a const float, so both products are folded at compile time: s_HalfPi is
    /// about 1.5708 rad (90 degrees) and s_TwoPi is about 6.2832 rad (360 degrees).
    /// </summary>
    public const float s_HalfPi     = Mathf.PI * 0.5f;
    public const float s_TwoPi      = Mathf.PI * 2.0f;

    /// <summary>
    /// These are the degree versions of s_TwoPi and Mathf.PI; for example, 180 / Mathf.PI, about
    /// 57.2958, converts radians to degrees.
    /// </summary>
    public const float s_DegreesInCircle = 360.0f;
    public const float s_HalfDegreesInCircle = 180.0f;

    /// <summary>
    /// The two values are distinct non-zero ints, so an int field left at 0 matches neither.
    /// </summary>
    public const int s_AI               = 1;
    public const int s_Player           = 2;
    /// <summary>
    /// This is an int, not a float. It is promoted when compared with float values and stays exact,
    /// because 250000 is well below 2^24, the largest range in which float holds every integer.
    /// </summary>
    public const int s_CullDistance     = 250000;

    /// <summary>
    /// This is the 0 to 255 range of one 8-bit colour channel, as in Color32. Dividing by s_MaxRGBA
    /// maps a channel into the 0..1 range that Color uses; for example, 128 / 255 is about 0.502.
    /// </summary>
    public const int s_MinRGBA          = 0;
    public const int s_MaxRGBA          = 255;
    
    public const int s_ForgeSkinID      = -99;

    /// <summary>
    /// Because the vector is built on every read, no caller can alter a shared copy. Unity's == on
    /// Vector3 compares approximately, but -99999 on every axis is still far from ordinary screen
    /// coordinates, so the marker test in ControllerBase stays reliable.
    /// </summary>
    public static Vector3 Infinity
    {
        get
        {
            return new Vector3( -99999.0f, -99999.0f, -99999.0f );
        }
    }
    
    /// <summary>
    /// These are static fields, not consts, so their text is read at run time and any code can
    /// reassign them. The trailing number counts each field's position from 0 in declaration order
    /// and is separate from the KeyBindID values; for example, KeyUpgradeDragonPrimary is 1 in the
    /// enum but 0 here.
    /// </summary>
    public static string    KeyUpgradeDragonPrimary                 = "KeyBind_UpgradeDragonPrimary";           //  0+
    public static string    KeyUpgradeDragonSecondary               = "KeyBind_UpgradeDragonSecondary";         //  1+
    public static string    KeyUpgradeWeaponPrimary                 = "KeyBind_UpgradeWeaponPrimary";           //  2+
    public static string    KeyUpgradeWeaponSecondary               = "KeyBind_UpgradeWeaponSecondary";         //  3+
    public static string    KeyUpgradeHull                          = "KeyBind_UpgradeHull";                    //  4+
    public static string    KeyUseSpellSlot1AxisName                = "KeyBind_UseSlot1Spell";                  //  5+
    public static string    KeyUseSpellSlot2AxisName                = "KeyBind_UseSlot2Spell";                  //  6+
    public static string    KeyFireHome                             = "KeyBind_FireHome";                       //  7+
    public static string    KeyFirePotionPrimary                    = "KeyBind_FirePotionPrimary";              //  8+
    public static string    KeyFirePotionSecondary                  = "KeyBind_FirePotionSecondary";            //  9+
    public static string    KeyThrustAxisName                       = "KeyBind_ThrustAxis";                     // 10+
    public static string    KeyRotateAxisName                       = "KeyBind_RotateAxis";                     // 11+
    public static string    KeyThrustName                           = "KeyBind_ThrustForward";                  // 12+
    public static string    KeyReverseThrustName                    = "KeyBind_ThrustReverse";                  // 13+
    /// <summary>
    /// The three KeyBoardMode fields sit between the thrust and rotate names, which pushes the
    /// trailing number of KeyRotateLeft to 17 while its KeyBindID is 15.
    /// </summary>
    public static string    KeyKeyBoardModeThrust                   = "KeyBind_ThrustForwardKBMode";            // 14+
    public static string    KeyKeyBoardModeReverseThrust            = "KeyBind_ThrustReverseKBMode";            // 15+
    public static string    KeyKeyBoardModeThrustAxisName           = "KeyBind_ThrustKBModeAxisName";           // 16+
    public static string    KeyRotateLeft                           = "KeyBind_RotateLeft";                     // 17+
    public static string    KeyRotateRight                          = "KeyBind_RotateRight";                    // 18+
    public static string    KeyFireDragonPrimary                    = "KeyBind_FireDragonPrimary";              // 19+
    public static string    KeyFireDragonSecondary                  = "KeyBind_FireDragonSecondary";            // 20+
    public static string    KeyFireWeaponPrimary                    = "KeyBind_FireWeaponPrimary";              // 21+
    public static string    KeyFireWeaponSecondary                  = "KeyBind_FireWeaponSecondary";            // 22+
    public static string    KeyClickModifierPingMiniMap             = "KeyBind_KeyClickModifier";               // 23+ 
    public static string    KeyToggleFullScreen                     = "KeyBind_ToggleFullScreen";               // 24+ 
    public static string    KeyToggleUI                             = "KeyBind_ToggleUI";                       // 25+ 
    public static string    KeyTakeScreenshot                       = "KeyBind_TakeScreenShot";                 // 26+ 
    public static string    KeyHelp                                 = "KeyBind_Help";                           // 27+ 
    
    /// <summary>
    /// The CTM group, numbered 28 to 56, repeats the first group with CTM appended to both the
    /// field name and the text. It drops the three KeyBoardMode entries and adds
    /// KeyCommanderKeyCTM, KeySwivelModeModifierCTM, KeyGetClosestTargetCTM and KeySelectTargetCTM,
    /// giving 29 entries.
    /// </summary>
    public static string    KeyUpgradeDragonPrimaryCTM              = "KeyBind_UpgradeDragonPrimaryCTM";        // 28+
    public static string    KeyUpgradeDragonSecondaryCTM            = "KeyBind_UpgradeDragonSecondaryCTM";      // 29+
    public static string    KeyUpgradeWeaponPrimaryCTM              = "KeyBind_UpgradeWeaponPrimaryCTM";        // 30+
    public static string    KeyUpgradeWeaponSecondaryCTM            = "KeyBind_UpgradeWeaponSecondaryCTM";      // 31+
    public static string    KeyUpgradeHullCTM                       = "KeyBind_UpgradeHullCTM";                 // 32+
    public static string    KeyUseSpellSlot1AxisNameCTM             = "KeyBind_UseSlot1SpellCTM";               // 33+
    public static string    KeyUseSpellSlot2AxisNameCTM             = "KeyBind_UseSlot2SpellCTM";               // 34+
    public static string    KeyFireHomeCTM                          = "KeyBind_FireHomeCTM";                    // 35+
    public static string    KeyFirePotionPrimaryCTM                 = "KeyBind_FirePotionPrimaryCTM";           // 36+
    public static string    KeyFirePotionSecondaryCTM               = "KeyBind_FirePotionSecondaryCTM";         // 37+
    public static string    KeyThrustAxisNameCTM                    = "KeyBind_ThrustAxisCTM";                  // 38+
    public static string    KeyRotateAxisNameCTM                    = "KeyBind_RotateAxisCTM";                  // 39+
    public static string    KeyThrustNameCTM                        = "KeyBind_ThrustForwardCTM";               // 40+
    public static string    KeyReverseThrustNameCTM                 = "KeyBind_ThrustReverseCTM";               // 41+
    public static string    KeyRotateLeftCTM                        = "KeyBind_RotateLeftCTM";                  // 42+
    public static string    KeyRotateRightCTM                       = "KeyBind_RotateRightCTM";                 // 43+
    public static string    KeyFireDragonPrimaryCTM                 = "KeyBind_FireDragonPrimaryCTM";           // 44+
    public static string    KeyFireDragonSecondaryCTM               = "KeyBind_FireDragonSecondaryCTM";         // 45+
    public static string    KeyFireWeaponPrimaryCTM                 = "KeyBind_FireWeaponPrimaryCTM";           // 46+
    public static string    KeyFireWeaponSecondaryCTM               = "KeyBind_FireWeaponSecondaryCTM";         // 47+
    /// <summary>
    /// The field name and its text differ in stem here (CommanderKey against ClickToMove), so
    /// neither can be derived from the other by adding or removing a suffix.
    /// </summary>
    public static string    KeyCommanderKeyCTM                      = "KeyBind_ClickToMoveCTM";                 // 48+
    public static string    KeyClickModifierPingMiniMapCTM          = "KeyBind_KeyClickModifierCTM";            // 49+
    public static string    KeyToggleFullScreenCTM                  = "KeyBind_ToggleFullScreenCTM";            // 50+
    public static string    KeyToggleUICTM                          = "KeyBind_ToggleUICTM";                    // 51+
    public static string    KeyTakeScreenshotCTM                    = "KeyBind_TakeScreenShotCTM";              // 52+
    public static string    KeyHelpCTM                              = "KeyBind_HelpCTM";                        // 53+
    public static string    KeySwivelModeModifierCTM                = "KeyBind_SwivelModeCTM";                  // 54+
    public static string    KeyGetClosestTargetCTM                  = "KeyBind_GetClosestTargetCTM";            // 55+
    public static string    KeySelectTargetCTM                      = "KeyBind_SelectTargetCTM";                // 56+


    /// <summary>
    /// The JOY group, numbered 57 to 85, has 29 entries. It has no dragon or weapon upgrade names
    /// but adds an upgrade-button modifier, two raw joystick axes whose text carries no JOY suffix,
    /// and eight menu and popup navigation names.
    /// </summary>
    public static string    KeyJoystickXAxis                        = "KeyBind_JoystickXAxis";                  // 57+
    public static string    KeyJoystickYAxis                        = "KeyBind_JoystickYAxis";                  // 58+
    public static string    KeyUpgradeButtonModifierJOY             = "KeyBind_UpgradeButtonModifierJOY";       // 59+
    public static string    KeyUpgradeHullJOY                       = "KeyBind_UpgradeHullJOY";                 // 60+
    public static string    KeyUseSpellSlot1AxisNameJOY             = "KeyBind_UseSlot1SpellJOY";               // 61+
    public static string    KeyUseSpellSlot2AxisNameJOY             = "KeyBind_UseSlot2SpellJOY";               // 62+
    public static string    KeyFireHomeJOY                          = "KeyBind_FireHomeJOY";                    // 63+
    public static string    KeyFirePotionPrimaryJOY                 = "KeyBind_FirePotionPrimaryJOY";           // 64+
    public static string    KeyFirePotionSecondaryJOY               = "KeyBind_FirePotionSecondaryJOY";         // 65+
    public static string    KeyThrustAxisNameJOY                    = "KeyBind_ThrustAxisJOY";                  // 66+
    public static string    KeyRotateAxisNameJOY                    = "KeyBind_RotateAxisJOY";                  // 67+
    public static string    KeyThrustNameJOY                        = "KeyBind_ThrustForwardJOY";               // 68+
    public static string    KeyReverseThrustNameJOY                 = "KeyBind_ThrustReverseJOY";               // 69+
    public static string    KeyRotateLeftJOY                        = "KeyBind_RotateLeftJOY";                  // 70+
    public static string    KeyRotateRightJOY                       = "KeyBind_RotateRightJOY";                 // 71+
    public static string    KeyFireDragonPrimaryJOY                 = "KeyBind_FireDragonPrimaryJOY";           // 72+
    public static string    KeyFireDragonSecondaryJOY               = "KeyBind_FireDragonSecondaryJOY";         // 73+
    public static string    KeyFireWeaponPrimaryJOY                 = "KeyBind_FireWeaponPrimaryJOY";           // 74+
    public static string    KeyFireWeaponSecondaryJOY               = "KeyBind_FireWeaponSecondaryJOY";         // 75+
    public static string    KeySwivelModeModifierJOY                = "KeyBind_SwivelModeJOY";                  // 76+
    public static string    KeyGetClosestTargetJOY                  = "KeyBind_GetClosestTargetJOY";            // 77+
    public static string    KeyMainMenuNavigateUpJOY                = "KeyBind_MainMenuNavigateUpJOY";          // 78+
    public static string    KeyMainMenuNavigateDownJOY              = "KeyBind_MainMenuNavigateDownJOY";        // 79+
    public static string    KeyMainMenuNavigateLeftJOY              = "KeyBind_MainMenuNavigateLeftJOY";        // 80+
    public static string    KeyMainMenuNavigateRightJOY             = "KeyBind_MainMenuNavigateRightJOY";       // 81+
    public static string    KeyPopupNavigatePreviousJOY             = "KeyBind_PopupNavigatePrevJOY";           // 82+
    public static string    KeyPopupNavigateNextJOY                 = "KeyBind_PopupNavigateNextJOY";           // 83+
    public static string    KeyNavigateConfirmJOY                   = "KeyBind_NavigateConfirmJOY";             // 84+
    /// <summary>
    /// The field name ends in Joy, but its text ends in JOY like the rest of the group.
    /// </summary>
    public static string    KeyNavigateCancelJoy                    = "KeyBind_NavigateCancelJOY";              // 85+
    


};
