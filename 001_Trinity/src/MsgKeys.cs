/*
 * Holds the string keys that the game's scripts pass to Messenger when they add listeners and send
 * messages, so that sender and receiver share a key without referring to each other's types. The
 * class is not declared static, but every member is a public static string, so code reads each key
 * through the type name. The string value is what Messenger actually receives, and it usually
 * matches the field name, but several values differ from their names and two fields share one
 * value. None of the fields are const or readonly, so any code can reassign a key at runtime.
 * NetworkLobbyPeer shows the pattern: it registers handlers under IsConnectedToLobby and
 * RequestConnectToLobby in OnEnable and removes them in OnDisable.
 */
using UnityEngine;

/// <summary>
/// This static class holds vars that are mostly just strings of a function/var/objhect
/// name.  These vars are sent along *specific* messages to help allow loose-coupling.
/// 
/// These vars are like static function names, so the MsgKeys class should be considered
/// along with an updated list of messages that interact with it.
/// 
/// Typically, these vars should start with a capital letter because they are equiv to
/// object names, which are named uppercase by convention.  An example from Unity is:
/// Transform t = GetComponent&lt;Transform&gt;();
/// </summary>
public class MsgKeys 
{
   //////////////////  Options Menu ////////////////////
   public static string SetAudioMuted = "SetAudioMuted";
   /// <summary>
   /// The value sent is "SetMuteMusic", not the field name. Code that subscribes or sends with a
   /// hand-typed "SetMusicMuted" literal will not meet code that uses this field.
   /// </summary>
   public static string SetMusicMuted = "SetMuteMusic";
   /// <summary>
   /// Each key is only a name. The Messenger call that uses it fixes the argument types, as with
   /// the Messenger&lt;bool&gt; listener in NetworkLobbyPeer, so sender and listener must agree on
   /// the argument types as well as on the string.
   /// </summary>
   public static string PlayBreathSound = "PlayBreathSound";
   /// <summary>
   /// SetFullScreen, SetIsFullScreenAllowed and GetIsFullScreenAllowed are three separate strings,
   /// so a listener for one is not called for messages sent under the others.
   /// </summary>
   public static string SetFullScreen = "SetFullScreen";
   public static string SetMouseMoveMode = "SetMouseMoveMode";
   public static string SetAlwaysFaceMouse = "SetAlwaysFaceMouse";
   public static string SetRightClickThrusts = "SetRightClickThrusts";
   /// <summary>
   /// Absolute and relative key controls use two distinct keys rather than one key with a value, so
   /// each one needs its own listener registration.
   /// </summary>
   public static string SetAbsoluteKeyControls = "SetAbsoluteKeyControls";
   public static string SetRelativeKeyControls = "SetRelativeKeyControls";
   public static string SetMobileControls="SetMobileControls";
   public static string GetMobileControls="GetMobileControls";
   public static string SetRenderQualityLevel="SetRenderQualityLevel";
   public static string SetIsFullScreenAllowed = "SetIsFullScreenAllowed";
   public static string GetIsFullScreenAllowed = "GetIsFullScreenAllowed";
   public static string ToggleOptions = "ToggleOptions";
   public static string HideOptions = "HideOptions";
   public static string SetChatLanguage = "SetChatLanguage";
   /// <summary>
   /// ValueChanged has no menu prefix in its value, so every sender that uses this field shares a
   /// single key, whichever part of the game it belongs to.
   /// </summary>
   public static string ValueChanged = "ValueChanged";
   //////////////////  New Chat Features ///////////////
   public static string ShowStatusBannerMessage = "ShowStatusBannerMessage";
   public static string HideStatusBannerMessage = "HideStatusBannerMessage";
   public static string GetIsTypingChatInput = "GetIsTypingChatInput";
   public static string ChatInputEntered = "ChatInputEntered";
   public static string ChatInputHasFocus = "ChatInputHasFocus";
   public static string LogChatEntryLine = "LogChatEntryLine";
   public static string UnFadeAllMessages = "UnFadeAllMessages";
   public static string HideAllMessages = "HideAllMessages";
   //////////////////  Wayfinder System ////////////////
   public static string GetMinimapCamera = "GetMinimapCamera";
   public static string MoveNextTeamPOI = "MoveNextTeamPOI";
   public static string RequestMoveNextTeamPOI = "RequestMoveNextTeamPOI";
   //////////////////  HUD Menu System /////////////////
   public static string DisplayMenu = "DisplayMenu";
   public static string CreateMenu = "CreateMenu";
   public static string GrayscalePOI = "GrayscalePOI";
   public static string UsePOIFollowerAudio = "UsePOIFollowerAudio";
   public static string BlurMenuBackground = "BlurMenuBackground";
   public static string OpenSendRequestMenu = "OpenSendRequestMenu";
   public static string PlayGoldCollectionFX = "PlayGoldCollectionFX";
   public static string LoadingFinished = "LoadingFinished";
   public static string FocusMenuPOI = "FocusMenuPOI";
   // Dragon Forge
   public static string SetupDragonForLordPanel = "SetupDragonForLordPanel";
   /////////////////// Mobile Objective Popup //////
   public static string MobileObjectivePopupRequest = "MobileObjectivePopupRequest";
   /////////////////////////////////////////////////

   public static string MissionTimerUpdate = "MissionTimerUpdate";
   
   /////////////////// Match Mechanics /////////////
   public static string UpdateClickToMovePosition = "UpdateClickToMovePosition";
   public static string UpdateTargetObject = "UpdateTargetObject";
   public static string UpdateClickToMovePositionArrived = "UpdateClickToMovePositionArrived";
   public static string MouseButtonReleased = "MouseButtonReleased";
   public static string GameModeLoaded = "GameModeLoaded";
   public static string GetLocalTeam = "GetLocalTeam";
   /////////////////////////////////////////////////

   /////////////////// Adventure Loader /////////
   public static string LoadZoneForMatch = "LoadZoneForMatch";

   ////////////////// Dev Options ///////////////
   public static string SetSpeedAdjust = "SetSpeedAdjust";
   public static string SetLockRotationFactor = "SetLockRotationFactor";
   public static string SetRotateAdjust = "SetRotateAdjust";
   public static string SetLockThrustersFactor = "SetLockThrustersFactor";
   public static string DisableRotation = "DisableRotation";
   public static string DisableThrusters = "DisableThrusters";
   public static string DisableLoadout = "DisableLoadout";
   public static string SetAOEPulseAdjust = "SetAOEPulseAdjust";

   /////////////////// Ship Tutorial //////////////
   public static string Alert = "Alert";
   public static string GetAlertByType = "GetAlertByType";
   //////////// Ping System ////////////////////
   public static string ShowPing = "ShowPing";
   public static string ShowPingFromWorldSpace = "ShowPingFromWorldSpace";
   //////////// Player Stats ///////////////////
   public static string GetPlayerLevel = "GetPlayerLevel";
   public static string PlayerLevelUp = "PlayerLevelUp";
   //////////// Energy System /////////////////
   public static string PreEnergyPoolDepleted = "PreEnergyPoolDepleted";
   public static string EnergyPoolDepleted = "EnergyPoolDepleted";
   //////////// ATOMS /////////////////////////
   public static string AlterATOMs = "AlterATOMs";
   public static string AlterDepositedScrap = "AlterDepositedScrap";
   //////////// Bounty ////////////////////////
   public static string KillsScored = "KillsScored";
   public static string RewardTeamBounty = "RewardTeamBounty";
   //////////// Invulnerability /////////////////
   public static string SetInvulnerable = "SetInvulnerable";
   public static string GetInvulnerable = "GetInvulnerable";
   public static string GetDepotInvulnerable = "GetDepotInvulnerable";
   //////////// Team Coordination/////////
   public static string TeamCoordinateReq = "TeamCoordinateReq";
   /// <summary>
   /// This key differs from TeamCoordinateReq only in its final letter, so a slip between the two
   /// sends to the other key without any compile error.
   /// </summary>
   public static string TeamCoordinateRes = "TeamCoordinateRes";

   //////////// Shield Battery ////////////////////////////////////////

   public static string ShieldBatteryDestroyed = "ShieldBatteryDestroyed";
   /// <summary>
   /// The battery and emitter keys form parallel pairs (Destroyed, Count, ByID, Created, Updated)
   /// that differ only in the word Battery or Emitter. A listener for one kind does not receive the
   /// other.
   /// </summary>
   public static string ShieldEmitterDestroyed = "ShieldEmitterDestroyed";
   public static string GetShieldBatteryCount = "GetShieldBatteryCount";
   public static string GetShieldEmitterCount = "GetShieldEmitterCount";
   public static string GetShieldBatteryByID = "GetShieldBatteryByID";
   public static string GetShieldEmitterByID = "GetShieldEmitterByID";
   public static string ShieldBatteryCreated = "ShieldBatteryCreated";
   public static string ShieldEmitterCreated = "ShieldEmitterCreated";
   public static string ShieldBatteryUpdated = "ShieldBatteryUpdated";
   public static string ShieldEmitterUpdated = "ShieldEmitterUpdated";
   public static string CapitalShieldsDown = "CapitalShieldsDown";
   public static string CapitalShieldsAltered = "CapitalShieldsAltered";
   public static string GetCapitalShields = "GetCapitalShields";
   public static string CapitalShieldsCreated = "CapitalShieldsCreated";

   //////////// Special Effects ////////////////////////////////////////
   public static string PlaySpecialHitEffect = "PlaySpecialHitEffect";

   //////////// Scoreboard / Match End Reward ///////////////////////////
   public static string GetWinningTeam = "GetWinningTeam";
   public static string SendMatchRewardResponse = "SendMatchRewardResponse";
   public static string DisplayRewardSelectPanel = "DisplayRewardSelectPanel";
   public static string DisplayMatchEndScoreboard = "DisplayMatchEndScoreboard";
   public static string DisplayVictoryOrDefeat = "DisplayVictoryOrDefeat";

   //////////// Capture Points ///////////////////////////////////////
   public static string CapturePointUpdate = "CapturePointUpdate";
   public static string RegisterCapturePoint = "RegisterCapturePoint";
   public static string UnregisterCapturePoint = "UnregisterCapturePoint";
   public static string CaptureStatusUpdate = "CaptureStatusUpdate";
   public static string CapturePointCaptured = "CapturePointCaptured";

   ///////////// Juggernaut Camera ////////////////////////
   public static string RotateCameraForTeam = "RotateCameraForTeam";
   /// <summary>
   /// The word order differs between SetCameraIsRotated and GetIsCameraRotated, so the getter's
   /// name cannot be formed by swapping Set for Get.
   /// </summary>
   public static string SetCameraIsRotated = "SetCameraIsRotated";
   public static string GetIsCameraRotated = "GetIsCameraRotated";

   ////////////////// Dragon Lord /////////////////////
   public static string ToggleDragonLordMode = "ToggleDragonLordMode";
   public static string SetDragonLordModePosition = "SetDragonLordModePosition";
   public static string SetDragonLordModeNewTarget = "SetDragonLordModeNewTarget";
   public static string DragonLordModeTestTargetClick = "DragonLordModeTestTargetClick";

   //////////// The Forge Specific /////////////
   public static string SpawnForgeElement = "SpawnForgeElement";
   public static string DestroyedMissionObject = "DestroyedMissionObject";
   
   //////////////// Debug Console ////////////////
   // Show all debug options uintil map is loaded and map loader says to hide it
   public static string ShowDebugOptions = "ShowDebugOptions";
   // Sends FPS
   public static string UpdateFPS = "UpdateFPS";
   public static string UpdateLatency = "UpdateLatency";
   /////////////// Network Lobby Systems //////////////////////
   public static string GetLoginInfo = "GetLoginInfo";
   /// <summary>
   /// NetworkLobbyPeer answers this key through a listener that writes its result into a ref bool
   /// supplied by the sender.
   /// </summary>
   public static string IsConnectedToLobby = "IsConnectedToLobby";
   /// <summary>
   /// NetworkLobbyPeer's listener for this key calls ConnectToLobby. That call declines while a
   /// lobby connection is already open or still opening.
   /// </summary>
   public static string RequestConnectToLobby = "RequestConnectToLobby";
   public static string RequestDisconnectFromLobby = "RequestDisconnectFromLobby"; 
   public static string RequestJoinQueue = "RequestJoinQueue"; 
   public static string RequestJoinOfflineQueue = "RequestJoinOfflineQueue";
   public static string RequestJoinPreRoom = "RequestJoinPreRoom"; 
   public static string RequestLeavePreRoom = "RequestLeavePreRoom"; 
   public static string JoinedPreRoom = "JoinedPreRoom"; 
   public static string SetReadyForMatch = "SetReadyForMatch"; 
   public static string ConnectedToLobby = "ConnectedToLobby"; 
   public static string DisconnectedFromLobby = "DisconnectedFromLobby"; 
   public static string JoinedLobbyQueue = "JoinedLobbyQueue";
   public static string CancelledLobbyQueue = "CancelledLobbyQueue";
   public static string JoinedLobbyRoom = "JoinedLobbyRoom";
   public static string PlayerAddedToTeam = "PlayerAddedToTeam";
   public static string PlayerRemovedFromTeam = "PlayerRemovedFromTeam";
   public static string LobbyPlayerUpdated = "LobbyPlayerUpdated";
   public static string LobbyQueueUpdated = "LobbyQueueUpdated"; 
   public static string LobbyCountdownTimer = "LobbyCountdownTimer";
   public static string LobbyErrorStatus = "LobbyErrorStatus"; 
   public static string GetLobbyCountdownTimerStatus = "GetLobbyCountdownTimerStatus";
   public static string GetFreeShipList = "GetFreeShipList"; 
   public static string GetFreeWeaponList = "GetFreeWeaponList";
   public static string GetFreeAvatarList = "GetFreeAvatarList";
   public static string SetUserShipType = "SetUserShipType";
   public static string SetShipSelection = "SetShipSelection";
   public static string SetWeaponSelection = "SetWeaponSelection";
   public static string SetAvatarSelection = "SetAvatarSelection";
   public static string GetShipSelection = "GetShipSelection";
   public static string GetWeaponSelection = "GetWeaponSelection";
   public static string GetAvatarSelection = "GetAvatarSelection";
   public static string SetUserOpType = "SetUserOpType";
   public static string SetOpsSelection = "SetOpsSelection";
   public static string SetUserBoostType = "SetUserBoostType";
   /// <summary>
   /// The sent value is the singular "SetBoostSelection", although the field name has "Boosts".
   /// </summary>
   public static string SetBoostsSelection = "SetBoostSelection";
   public static string SetUserTech = "SetUserTech";
  
   ////////////// Backdoor Browser///////////////////
   public static string HtmlDialogOpened = "HtmlDialogOpened";
   public static string HtmlDialogClosed = "HtmlDialogClosed";
   public static string BrowserBeforeClose = "BrowserBeforeClose";
   public static string BrowserClose = "BrowserClose";

   /////////////////// Social Lib
   public static string RequestFriendStatus = "RequestFriendStatus";
   public static string OpenInbox = "OpenInbox";
   public static string CloseInbox = "CloseInbox";
   public static string SocialInbox = "SocialInbox";
   public static string InboxCount = "InboxCount";

   //////////////////// Mission System
   public static string MissionComplete = "MissionComplete";
   public static string MissionUpdate = "MissionUpdate";
   public static string MissionAvailable = "MissionAvailable";
   public static string MissionSet = "MissionSet";
   //////////////////// Msgs about Ships
   public static string GetShipSpawnableFromID = "GetShipSpawnableFromID";
   /// <summary>
   /// The ship group has two Spawnable keys that the weapon and avatar groups lack. Its other seven
   /// suffixes (FromID, FromIndex, InfoFromID, InfoFromIndex, IDFromIndex, IndexFromID, Count)
   /// repeat in the two groups below.
   /// </summary>
   public static string GetShipSpawnableFromIndex = "GetShipSpawnableFromIndex";
   public static string GetShipFromID = "GetShipFromID";
   public static string GetShipFromIndex = "GetShipFromIndex";
   public static string GetShipInfoFromID = "GetShipInfoFromID";
   public static string GetShipInfoFromIndex = "GetShipInfoFromIndex";
   public static string GetShipIDFromIndex = "GetShipIDFromIndex";
   public static string GetShipIndexFromID = "GetShipIndexFromID";
   public static string GetShipCount = "GetShipCount";
   //////////////////// Msgs about Weapons;
   public static string GetWeaponFromID = "GetWeaponFromID";
   /// <summary>
   /// These keys use the same seven suffixes as the non-Spawnable ship keys, so the weapon, avatar
   /// and ship groups line up name for name.
   /// </summary>
   public static string GetWeaponFromIndex = "GetWeaponFromIndex";
   public static string GetWeaponInfoFromID = "GetWeaponInfoFromID";
   public static string GetWeaponInfoFromIndex = "GetWeaponInfoFromIndex";
   public static string GetWeaponIDFromIndex = "GetWeaponIDFromIndex";
   public static string GetWeaponIndexFromID = "GetWeaponIndexFromID";
   public static string GetWeaponCount = "GetWeaponCount";
   //////////////////// Msgs about Avatars;
   public static string GetAvatarFromID = "GetAvatarFromID";
   public static string GetAvatarFromIndex = "GetAvatarFromIndex";
   public static string GetAvatarInfoFromID = "GetAvatarInfoFromID";
   public static string GetAvatarInfoFromIndex = "GetAvatarInfoFromIndex";
   public static string GetAvatarIDFromIndex = "GetAvatarIDFromIndex";
   public static string GetAvatarIndexFromID = "GetAvatarIndexFromID";
   public static string GetAvatarCount = "GetAvatarCount";

   //////////////// Dragon Combiner
   public static string StartDragonCombiner = "StartDragonCombiner";
   public static string EndDragonCombiner = "EndDragonCombiner";

   //////////////// Lobby, menu, API and match keys
   public static string ARAMRerollSinglePlayer = "ARAMRerollSinglePlayer";
   /// <summary>
   /// The keys in this block are ordered by field name in ordinal order, with capitals before lower
   /// case, which is why ARAMReroll comes before AddedPlayer and EndAPI_ before EndApi_.
   /// </summary>
   public static string ARAMRerollToServer = "ARAMRerollToServer";
   public static string ARAMRerollsRemaining = "ARAMRerollsRemaining";
   public static string AddedPlayer = "AddedPlayer";
   public static string AvailableShipsLoaded = "AvailableShipsLoaded";
   public static string BeginOfflineMatchImmediate = "BeginOfflineMatchImmediate";
   public static string BringInHonorPanel = "BringInHonorPanel";
   public static string ChallengeTimeFailed = "ChallengeTimeFailed";
   public static string ChangeTeamTexture = "ChangeTeamTexture";
   public static string Cloak = "Cloak";
   public static string Decloaked = "Decloaked";
   public static string DismissHonorPanel = "DismissHonorPanel";
   public static string DismissMessageBox = "DismissMessageBox";
   public static string DoAutoSelectBoost = "DoAutoSelectBoost";
   public static string EnablePlayerPreview = "EnablePlayerPreview";
   /// <summary>
   /// Colons cannot appear in C# identifiers. The field names therefore use an underscore where the
   /// sent value has a colon after the EndAPI prefix.
   /// </summary>
   public static string EndAPI_CombineTierResponse = "EndAPI:CombineTierResponse";
   public static string EndAPI_FavoriteOptionChanged = "EndAPI:FavoriteOptionChanged";
   public static string EndAPI_GetFavoriteOptions = "EndAPI:GetFavoriteOptions";
   public static string EndAPI_GetGameInfo = "EndAPI:GetGameInfo";
   public static string EndAPI_GetLocalAccountID = "EndAPI:GetLocalAccountID";
   public static string EndAPI_GetOptionsByType = "EndAPI:GetOptionsByType";
   public static string EndAPI_GetUserForgeLoadout = "EndAPI:GetUserForgeLoadout";
   public static string EndAPI_GetUserInfo = "EndAPI:GetUserInfo";
   public static string EndAPI_GetUserOption = "EndAPI:GetUserOption";
   public static string EndAPI_LoadAccount = "EndAPI:LoadAccount";
   public static string EndAPI_PurchaseResponse = "EndAPI:PurchaseResponse";
   public static string EndAPI_SetUserHandle = "EndAPI:SetUserHandle";
   public static string EndAPI_UpdateForgeLoadoutLocal = "EndAPI:UpdateForgeLoadoutLocal";
   public static string EndAPI_UserOptionsUpdated = "EndAPI:UserOptionsUpdated";
   /// <summary>
   /// These two values begin with "EndApi:" rather than "EndAPI:". Under a case-sensitive
   /// comparison they do not share a prefix with the keys above.
   /// </summary>
   public static string EndApi_DailyGameFailure = "EndApi:DailyGameFailure";
   public static string EndApi_DailyGameSuccess = "EndApi:DailyGameSuccess";
   public static string FacebookLoggedIn = "FacebookLoggedIn";
   public static string FacebookLoggedOut = "FacebookLoggedOut";
   public static string FullScreenToolTipClosed = "FullScreenToolTipClosed";
   /// <summary>
   /// The sent value is "OnGetAlreadyFriend", which differs from the field name both in its "On"
   /// prefix and in its ending.
   /// </summary>
   public static string GetAlreadyFriended = "OnGetAlreadyFriend";
   public static string GetCurrentBang = "GetCurrentBang";
   public static string GetCurrentQueueType = "GetCurrentQueueType";
   public static string GetGameTimeElapsed = "GetGameTimeElapsed";
   public static string GetIsInLobby = "GetIsInLobby";
   public static string GetIsInParty = "GetIsInParty";
   public static string GetIsInPreRoom = "GetIsInPreRoom";
   public static string GetIsInQueue = "GetIsInQueue";
   public static string GetIsPlayerInParty = "GetIsPlayerInParty";
   public static string GetLobbyAvatarType = "GetLobbyAvatarType";
   public static string GetLobbyShipType = "GetLobbyShipType";
   public static string GetLobbyWeaponType = "GetLobbyWeaponType";
   public static string GetOfflinePlayerNode = "GetOfflinePlayerNode";
   public static string GetPanelFromMainMenu = "GetPanelFromMainMenu";
   public static string GetPartySize = "GetPartySize";
   public static string GetTargetGameMode = "GetTargetGameMode";
   public static string GetTeam = "GetTeam";
   public static string GetUserAvatarSkinType = "GetUserAvatarSkinType";
   public static string GetUserAvatarType = "GetUserAvatarType";
   public static string GetUserShipSkinType = "GetUserShipSkinType";
   public static string GetUserShipType = "GetUserShipType";
   public static string GetUserWeaponSkinType = "GetUserWeaponSkinType";
   public static string GetUserWeaponType = "GetUserWeaponType";
   public static string IgnorePlayer = "IgnorePlayer";
   public static string IsMessageBoxOpen = "IsMessageBoxOpen";
   public static string JavascriptRequestedRefresh = "JavascriptRequestedRefresh";
   public static string KickPlayer = "KickPlayer";
   public static string LeaderboardRefreshed = "LeaderboardRefreshed";
   public static string LoadGameScene = "LoadGameScene";
   public static string LoadTutorial = "LoadTutorial";
   public static string LobbyPlayerStatus = "LobbyPlayerStatus";
   public static string LocaleChanged = "LocaleChanged";
   public static string MaintenanceMessage = "MaintenanceMessage";
   public static string MapPrefsChanged = "MapPrefsChanged";
   public static string MessageBox = "MessageBox";
   public static string MessageBoxCustom = "MessageBoxCustom";
   public static string NewSceneLoading = "NewSceneLoading";
   public static string NextMapUpdated = "NextMapUpdated";
   public static string OnBannedPlayer = "OnBannedPlayer";
   public static string OnPressedDragonPreselect = "OnPressedDragonPreselect";
   public static string OnPressedWeaponPreselect = "OnPressedWeaponPreselect";
   public static string OpenedSpells = "OpenedSpells";
   public static string OuyaLoggedIn = "OuyaLoggedIn";
   public static string PartyCreate = "PartyCreate";
   public static string PlayerDied = "PlayerDied";
   public static string PlayerDisconnected = "PlayerDisconnected";
   public static string PlayerLevelAltered = "PlayerLevelAltered";
   public static string PlayerSpeed = "PlayerSpeed";
   public static string PlayersConnected = "PlayersConnected";
   public static string ProcessedUpdatedStatsString = "ProcessedUpdatedStatsString";
   public static string PurchaseResult = "PurchaseResult";
   public static string RequestCurrentForgeLoadout = "RequestCurrentForgeLoadout";
   public static string RequestFinishForgeElement = "RequestFinishForgeElement";
   public static string RequestForgeCombine = "RequestForgeCombine";
   public static string RequestInviteToParty = "RequestInviteToParty";
   public static string RequestLeaveParty = "RequestLeaveParty";
   public static string RequestLobbyPlayerStatus = "RequestLobbyPlayerStatus";
   public static string RequestLobbyPlayerStatusByPlatformID = "RequestLobbyPlayerStatusByPlatformID";
   public static string RequestPartyInfo = "RequestPartyInfo";
   public static string RequestUpgradeForgeElement = "RequestUpgradeForgeElement";
   public static string RestingOptionFound = "RestingOptionFound";
   public static string RestoreStats = "RestoreStats";
   public static string SendLobbyPurchaseNotification = "SendLobbyPurchaseNotification";
   public static string SetCurrentBang = "SetCurrentBang";
   public static string SetCurrentForgeLoadout = "SetCurrentForgeLoadout";
   public static string SetForgeRequiresVisitList = "SetForgeRequiresVisitList";
   public static string SetLobbyAvatarSkin = "SetLobbyAvatarSkin";
   public static string SetLobbyAvatarType = "SetLobbyAvatarType";
   public static string SetLobbyShipSkin = "SetLobbyShipSkin";
   public static string SetLobbyShipType = "SetLobbyShipType";
   public static string SetLobbyWeaponSkin = "SetLobbyWeaponSkin";
   public static string SetLobbyWeaponType = "SetLobbyWeaponType";
   public static string SetLocalTeam = "SetLocalTeam";
   public static string SetMinLevelForSoloPractice = "SetMinLevelForSoloPractice";
   public static string SetPilotName = "SetPilotName";
   public static string SetTargetGameMode = "SetTargetGameMode";
   public static string SetTeam = "SetTeam";
   public static string SetUserAvatarSkinType = "SetUserAvatarSkinType";
   public static string SetUserAvatarType = "SetUserAvatarType";
   public static string SetUserShipSkinType = "SetUserShipSkinType";
   public static string SetUserWeaponSkinType = "SetUserWeaponSkinType";
   public static string SetUserWeaponType = "SetUserWeaponType";
   public static string ShowMapVotePanel = "ShowMapVotePanel";
   public static string ShowPartyInvite = "ShowPartyInvite";
   public static string ShowPlayerPreview = "ShowPlayerPreview";
   public static string SinglePlayerMapSelected = "SinglePlayerMapSelected";
   /// <summary>
   /// The sent value carries an "On" prefix that the field name lacks: "OnSpawnableDestroyed".
   /// </summary>
   public static string SpawnableDestroyed = "OnSpawnableDestroyed";
   public static string SteamLoggedIn = "SteamLoggedIn";
   /// <summary>
   /// The sent value has no underscore: "ToolTipAbilitySelected".
   /// </summary>
   public static string ToolTip_AbilitySelected = "ToolTipAbilitySelected";
   public static string TurnOffPilotName = "TurnOffPilotName";
   /// <summary>
   /// This field has the same value as UpdateSelectionStages. A message sent through either field
   /// reaches listeners registered through both, and listeners cannot tell which field the sender
   /// used.
   /// </summary>
   public static string UICurrentMapIDUpdated = "UpdateSelectionStages";
   public static string UIShowStartupLeaderboard = "UIShowStartupLeaderboard";
   public static string UpdateLoadingShip = "UpdateLoadingShip";
   public static string UpdatePlayerStats = "UpdatePlayerStats";
   public static string UpdateSelectionStages = "UpdateSelectionStages";
   public static string WiiULoggedIn = "WiiULoggedIn";

   // NOTE: ENDTagIsA is a project specific key, but is here because the key is so often used
   public static string ENDTagIsA = "ENDTagIsA";
}
