/*
 * Holds three sets of fixed strings: relative request paths, message keys, and helpers that
 * rewrite image links. The path and key classes only declare constants, so any value here must be
 * matched exactly by whatever sends or listens for it. The image helpers gather transform pairs
 * into a NameValueCollection, in the order they are added, and hand it to FormatURL. FormatURL
 * writes those pairs into the file name between the base name and the extension. No helper writes
 * the quality argument into the link. A format of MATCH adds nothing, and when no pair is added
 * the link comes back unchanged.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Each value is a relative path with no leading slash and no host, so a base address has to be
/// joined on elsewhere. A few values keep mixed case, such as "adventure/AwakeRestingOption" and
/// "account/AddDisciplineLog", and the text must be kept exactly as written.
/// </summary>
public class QuavaVoAPIFunctions
{
    public const string GAME_INFO = "game";
    public const string OPTIONS = "options";
    public const string NEWS = "news";
    public const string CREATE_ACCOUNT = "account/create";
    public const string USER_INFO = "account";
    public const string SAVE_USER = "account/modify";
    public const string USER_OPTIONS = "account/options";
    public const string SAVE_USER_OPTIONS = "account/saveoptions";
    public const string ACCOUNT_VERIFY = "account/verify";
    public const string IAP_INIT = "iap/init";
    public const string IAP_FINALIZE = "iap/finalize";
    public const string IAP_VERIFY = "iap/verify";
    public const string IAP_REFRESH = "iap/refresh";
    public const string IAP_PURCHASE = "iap/purchase";
    public const string IAP_SELLBACK = "iap/sellback";
    public const string IAP_PROMOCODE = "iap/usepromocode";
    public const string IAP_USE = "iap/use";
    public const string OFFLINE_ACTION = "account/offlineaction";
    public const string USER_FRIENDS = "friends";
    public const string ACCOUNT_ADD_NEIGHBOR = "friends/addneighbor";
    public const string ACCOUNT_REMOVE_NEIGHBOR = "friends/removeneighbor";
    public const string GET_SOCIAL_REQUESTS = "account/getsocialrequests";
    public const string LOG_SOCIAL_REQUEST = "account/logsocialrequest";
    public const string ACCEPT_SOCIAL_REQUEST = "account/acceptsocialrequest";
    public const string LOG_SOCIAL_STREAM_POST = "account/logsocialstreampost";
    public const string ADVENTURE_STAGE_COMPLETE = "adventure/stagecomplete";
    public const string ADVENTURE_STAGE_CONTINUE = "adventure/stagecontinue";
    public const string ADVENTURE_STAGE_CHEST = "adventure/stagechest";
    public const string ADVENTURE_STAGE_REWARD_CHECK = "adventure/stagerewardcheck";
    public const string ADVENTURE_ACT_REWARD_CHECK = "adventure/actrewardcheck";
    public const string ADVENTURE_AWAKE_RESTING_OPTION = "adventure/AwakeRestingOption";
    public const string REQUEST_ADVENTURE_AWAKE_RESTING_OPTION = "adventure/RequestAwakeRestingOption";
    public const string FORGE_UPDATE = "forge/updateforgeloadout";
    public const string FORGE_GET = "forge/getforgeloadout";
    public const string FORGE_OPTION = "forge/forgeoption";
    public const string FORGE_COMBINE = "forge/forgecombinedeductoption";
    public const string FORGE_SMELT = "forge/smeltoption";
    /// <summary>
    /// The metrics paths sit under "metrics/dragon/" and the game data paths under "games/dragon/",
    /// so both groups share that segment.
    /// </summary>
    public const string METRICS_STARTMATCH = "metrics/dragon/startmatch";
    public const string METRICS_SAVEMATCH = "metrics/dragon/savematch";
    public const string METRICS_SAVE = "metrics/dragon/save";
    public const string METRICS_PLAYERREPORT = "metrics/dragon/playerreport";
    public const string DRAGON_SHOPDETAIL = "games/dragon/shopdetail";
    public const string DRAGON_PLAYERSTATS = "games/dragon/playerstats";
    public const string DRAGON_PLAYERMATCHES = "games/dragon/playermatches";
    public const string DRAGON_PLAYERACHIEVEMENTS = "games/dragon/playerachievements";
    public const string DRAGON_MATCH = "games/dragon/match";
    public const string DRAGON_LEADERBOARD = "games/dragon/leaderboard";
    public const string DRAGON_FREEROTATION = "games/dragon/freerotation";
    public const string ACCOUNT_BAN_PLAYER = "account/AddDisciplineLog";
    public const string OPTION_PREVIOUSOVERRIDES = "options/GetPreviousWeekOptionOverrides";
    public const string OPTION_CURRENTOVERRIDES = "options/GetCurrentWeekOptionOverrides";
    public const string COMBINE_TIER = "account/CombineTier";
}
/// <summary>
/// Every value is a prefix and a colon followed by a name. Most use "EndAPI:", so two keys are only
/// equal when their whole text matches, prefix case included.
/// </summary>
public class QuavaVoApiMsgKeys
{
    /// <summary>
    /// Most of the early keys name actions or queries. Keys ending in "Complete", "Error",
    /// "Refreshed", "Updated" or "Saved" appear further down.
    /// </summary>
    public const string Refresh = "EndAPI:Refresh";
    public const string RefreshLocalAccount = "EndAPI:RefreshLocalAccount";
    public const string GetLocalAccountID = "EndAPI:GetLocalAccountID";
    public const string IsUserLoaded = "EndAPI:IsUserLoaded";
    public const string IsAwaitingSceneChangeRefresh = "EndAPI:IsAwaitingSceneChangeRefresh";
    public const string SetApiSettings = "EndAPI:SetExternalInfo";
    public const string GetGameInfo = "EndAPI:GetGameInfo";
    public const string GetGameLevels = "EndAPI:GetGameLevels";
    public const string GetGameLevel = "EndAPI:GetGameLevel";
    public const string GetMasteryLevels = "EndAPI:GetMasteryLevels";
    public const string GetMasteryLevel = "EndAPI:GetMasteryLevel";
    public const string GetGameInfoTimeStamp = "EndAPI:GetGameInfoTimeStamp";
    public const string LoadFriends = "EndAPI:LoadFriends";
    public const string LoadFriendsForUser = "EndAPI:LoadFriendsForUser";
    public const string GetFriends = "EndAPI:GetFriends";
    public const string GetFriendsForUser = "EndAPI:GetFriendsForUser";
    public const string CreateAccount = "EndAPI:CreateAccount";
    public const string CreateAccountError = "EndAPI:CreateAccountError";
    public const string LoadAccount = "EndAPI:LoadAccount";
    public const string UnloadUser = "EndAPI:UnloadUser";
    public const string GetUserInfo = "EndAPI:GetUserInfo";
    public const string GetSpecificUserInfo = "EndAPI:GetSpecificUserInfo";
    public const string GetUserMastery = "EndAPI:GetUserMastery";
    public const string GetSpecificUserMastery = "EndAPI:GetSpecificUserMastery";
    public const string GetUserMasteries = "EndAPI:GetUserMasteries";
    public const string GetSpecificUserMasteries = "EndAPI:GetSpecificUserMasteries";
    public const string GetUserAppointments = "EndAPI:GetUserAppointments";
    public const string GetSpecificUserAppointments = "EndAPI:GetSpecificUserAppointments";
    public const string GetUserRecentRequests = "EndAPI:GetUserRecentRequests";
    public const string SetUserRecentRequests = "EndAPI:SetUserRecentRequests";
    public const string GetUserStreamLockouts = "EndAPI:GetUserStreamLockouts";
    public const string GetUserDisciplines = "EndAPI:GetUserDisciplines";
    public const string GetUserForgeLoadouts = "EndAPI:GetUserForgeLoadouts";
    public const string GetUserForgeLoadout = "EndAPI:GetUserForgeLoadout";
    public const string SetAppSettings = "EndAPI:SetAppSettings";
    public const string SetUserHandle = "EndAPI:SetUserHandle";
    public const string GetUserOptions = "EndAPI:GetUserOptions";
    public const string GetSpecificUserOptions = "EndAPI:GetSpecificUserOptions";
    public const string GetUserOption = "EndAPI:GetUserOption";
    public const string GetSpecificUserOption = "EndAPI:GetSpecificUserOption";
    public const string SetOption = "EndAPI:SetOption";
    public const string SaveOption = "EndAPI:SaveOption";
    public const string SaveUserOptions = "EndAPI:SaveUserOptions";
    public const string SaveAllUserOptions = "EndAPI:SaveAllUserOptions";
    public const string SaveSpecificUserOptions = "EndAPI:SaveSpecificUserOptions";
    public const string SetOptionForUser = "EndAPI:SetOptionForUser";
    public const string HasOption = "EndAPI:HasOption";
    public const string UserHasOption = "EndAPI:UserHasOption";
    public const string SafeSaveUser = "EndAPI:SafeSaveUser";
    public const string SafeSaveMetrics = "EndAPI:SafeSaveMetrics";
    public const string PlayerReport = "EndAPI:PlayerReport";
    public const string LoadDataFile = "EndAPI:LoadDataFile";
    public const string GetSocialRequests = "EndAPI:GetSocialRequests";
    public const string LogSocialRequest = "EndAPI:LogSocialRequest";
    public const string AcceptSocialRequest = "EndAPI:AcceptSocialRequest";
    public const string RequestOfflineAchievement = "EndAPI:RequestOfflineAchievement";
    public const string RequestOfflineMatchStart = "EndAPI:RequestOfflineMatchStart";
    public const string RequestOfflineMatchFinish = "EndAPI:RequestOfflineMatchFinish";
    public const string RequestOnlineMatchFinish = "EndAPI:RequestOnlineMatchFinish";
    public const string RequestHonorPlayer = "EndAPI:RequestHonorPlayer";
    public const string RequestDailyGame = "EndAPI:RequestDailyGame";
    public const string RequestNewDailyGame = "EndAPI:RequestNewDailyGame";
    public const string RequestCombineTech = "EndAPI:RequestCombineTech";
    public const string RequestFinishTechCombine = "EndAPI:RequestFinishTechCombine";
    public const string RequestCollectForgeElement = "EndAPI:RequestCollectForgeElement";
    public const string RequestStageComplete = "EndAPI:RequestStageComplete";
    public const string RequestStageContinue = "EndAPI:RequestStageContinue";
    public const string RequestStageChest = "EndAPI:RequestStageChest";
    public const string OnlineMatchFinished = "EndAPI:OnlineMatchFinished";
    public const string OnlineMatchFinishError = "EndAPI:OnlineMatchFinishError";
    public const string PurchaseOption = "EndAPI:PurchaseOption";
    public const string VerifyPurchase = "EndAPI:VerifyPurchase";
    /// <summary>
    /// The constant name is plural but the value ends in "RefreshPurchase", so the value and the
    /// name cannot be derived from each other.
    /// </summary>
    public const string RefreshPurchases = "EndAPI:RefreshPurchase";
    public const string InitPurchase = "EndAPI:InitPurchase";
    public const string FinalizePurchase = "EndAPI:FinalizePurchase";
    public const string SellbackOption = "EndAPI:SellbackOption";
    public const string RedeemPromoCode = "EndAPI:RedeemPromoCode";
    public const string UseOption = "EndAPI:UseOption";
    public const string GetOption = "EndAPI:GetOption";
    public const string GetOptionsByType = "EndAPI:GetOptionsByType";
    public const string GetAllOptions = "EndAPI:GetAllOptions";
    public const string LoadLocalOptions = "EndAPI:LoadLocalOptions";
    public const string GetNewsByCategory = "EndAPI:GetNewsByCategory";
    public const string UpdateForgeLoadout = "EndAPI:UpdateForgeLoadout";
    public const string UpdateForgeLoadoutLocal = "EndAPI:UpdateForgeLoadoutLocal";
    public const string GetForgeLoadout = "EndAPI:GetForgeLoadout";
    public const string ForgeOption = "EndAPI:ForgeOption";
    public const string ForgeCombineOption = "EndAPI:ForgeCombineOption";
    public const string ForgeSmeltOption = "EndAPI:ForgeSmeltOption";
    public const string MetricsStartSession = "EndAPI:MetricsStartSession";
    public const string MetricsCloseSession = "EndAPI:MetricsCloseSession";
    public const string MetricsStartMatch = "EndAPI:MetricsStartMatch";
    public const string MetricsFinishMatch = "EndAPI:MetricsFinishMatch";
    public const string MetricsSaveMatch = "EndAPI:MetricsSaveMatch";
    public const string MetricsSave = "EndAPI:MetricsSave";
    public const string LoadDragonShopDetail = "EndAPI:LoadDragonShopDetail";
    public const string GetDragonShopDetail = "EndAPI:GetDragonShopDetail";
    public const string LoadDragonPlayerStats = "EndAPI:LoadDragonPlayerStats";
    public const string LoadDragonPlayerMatches = "EndAPI:LoadDragonPlayerMatches";
    public const string LoadDragonPlayerAchievements = "EndAPI:LoadDragonPlayerAchievements";
    public const string LoadDragonMatch = "EndAPI:LoadDragonMatch";
    public const string LoadDragonLeaderboard = "EndAPI:LoadDragonLeaderboard";
    public const string LoadDragonRotations = "EndAPI:LoadDragonRotations";
    public const string BanPlayer = "EndAPI:BanPlayer";
    public const string AddNeighborPlayer = "EndAPI:AddNeighborPlayer";
    public const string RemoveNeighborPlayer = "EndAPI:RemoveNeighborPlayer";
    public const string FavoriteOptionChanged = "EndAPI:FavoriteOptionChanged";
    public const string GetFavoriteOptions = "EndAPI:GetFavoriteOptions";
    public const string WakeUpRestingOption = "EndAPI:WakeUpRestingOption";
    public const string RequestWakeUpRestingOption = "EndAPI:RequestWakeUpRestingOption";
    public const string RequestTierCombineOption = "EndAPI:RequestTierCombineOption";
    public const string CombineTierResponse = "EndAPI:CombineTierResponse";
    public const string ReconcileAdventureRewards = "EndAPI:ReconcileAdventureRewards";
    /// <summary>
    /// From here most keys name results, such as loads that finished or failed. The "ForUser"
    /// variants are separate strings from the plain ones.
    /// </summary>
    public const string PreloadComplete = "EndAPI:PreloadComplete";
    public const string PreloadFailed = "EndAPI:PreloadFailed";
    public const string LoadGameInfoComplete = "EndAPI:LoadGameInfoComplete";
    public const string LoadUserInfoComplete = "EndAPI:LoadUserInfoComplete";
    public const string LoadUserOptionsComplete = "EndAPI:LoadUserOptionsComplete";
    public const string LoadOptionsComplete = "EndAPI:LoadOptionsComplete";
    public const string LoadFriendsComplete = "EndAPI:LoadFriendsComplete";
    public const string LoadUserInfoCompleteForUser = "EndAPI:LoadUserInfoCompleteForUser";
    public const string LoadFriendsCompleteForUser = "EndAPI:LoadFriendsCompleteForUser";
    public const string LoadUserOptionsCompleteForUser = "EndAPI:LoadUserOptionsCompleteForUser";
    public const string UserOptionsSaved = "EndAPI:UserOptionsSaved";
    public const string UserOptionsUpdated = "EndAPI:UserOptionsUpdated";
    public const string UserOptionsUpdatedForUser = "EndAPI:UserOptionsUpdatedForUser";
    public const string UserInfoRefreshed = "EndAPI:UserInfoRefreshed";
    public const string UserInfoRefreshedForUser = "EndAPI:UserInfoRefreshedForUser";
    public const string PurchaseResponse = "EndAPI:PurchaseResponse";
    /// <summary>
    /// These four use the prefix spelled "EndApi:" rather than "EndAPI:". Under a case-sensitive
    /// string comparison they differ from a key built with the other spelling.
    /// </summary>
    public const string UserLeveledUp = "EndApi:UserLeveledUp";
    public const string EndAPIReady = "EndApi:Ready";
    public const string DailyGameSuccess = "EndApi:DailyGameSuccess";
    public const string DailyGameFailure = "EndApi:DailyGameFailure";
    public const string LoadError = "EndAPI:LoadError";
    public const string SaveUserOptionsError = "EndAPI:SaveUserOptionsError";
    public const string LoadGameInfoError = "EndAPI:LoadGameInfoError";
    public const string LoadUserInfoError = "EndAPI:LoadUserInfoError";
    public const string LoadOptionsError = "EndAPI:LoadOptionsError";
    public const string LoadNewsError = "EndAPI:LoadNewsError";
    public const string LoadFriendsError = "EndAPI:LoadFriendsError";
    public const string LoadUserOptionsError = "EndAPI:LoadUserOptionsError";
    public const string MetricsStartSessionComplete = "EndAPI:MetricsStartSessionComplete";
    public const string CurrentRotationOptionsComplete = "EndAPI:CurrentRotationOptionsComplete";
    public const string PreviousRotationOptionsComplete = "EndAPI:PreviousRotationOptionsComplete";
}

/// <summary>
/// Every public builder ends in FormatURL, so the link it returns always follows FormatURL's
/// layout. Each builder adds a given key at most once, so no key in the collection ever holds more
/// than one value.
/// </summary>
public static class QuavaVoAPIImageHelpers
{
    /// <summary>
    /// When a member other than MATCH is chosen, its ToString name is written after the "f" key, so
    /// PNG becomes "fPNG". Renaming a member therefore changes the link text.
    /// </summary>
    public enum ImageFormat
    {
        /// <summary>
        /// MATCH is the only member that is never written. It keeps the source format by adding no
        /// "f" pair.
        /// </summary>
        MATCH,
        JPG,
        GIF,
        PNG,
        BMP,
        DXT1,
        DXT5,
        PVRTC4,
        PVRTCA4,
        ETC1
    }
    /// <summary>
    /// Adds only a format transform, and quality is not written into the link. With MATCH, no
    /// transform is added, so FormatURL returns the link unchanged.
    /// </summary>
    public static string TranscodedImage(string imageUrl, ImageFormat format, int quality)
    {
        NameValueCollection transforms = new NameValueCollection();

        if (format != ImageFormat.MATCH)
        {
            transforms.Add("f", format.ToString());
        }

        return FormatURL(imageUrl, transforms);
    }
    /// <summary>
    /// Passes a quality of 0. Quality is not written into the link, so this returns the same link
    /// as the three-argument form.
    /// </summary>
    public static string TranscodedImage(string imageUrl, ImageFormat format)
    {
        return TranscodedImage(imageUrl, format, 0);
    }

    /// <summary>
    /// Adds up to three pairs in this order: "r" for the resize, "c" for the crop and "f" for the
    /// format. A width, height or crop size of zero or less is treated as not given. Quality never
    /// reaches the link.
    /// </summary>
    public static string ScaledImage(string imageUrl, int width, int height, int cropWidth, int cropHeight, bool constrainProportions, ImageFormat format, int quality)
    {
        NameValueCollection transforms = new NameValueCollection();

        // The "x" separator is always written, with each side present only when that side is
        // positive. Width 200 with height 0 gives "200x", and width 0 with height 150 gives
        // "x150".
        if (width > 0 || height > 0)
        {
            StringBuilder scaleResize = new StringBuilder();
            if (width > 0)
            {
                scaleResize.Append(width);
            }
            scaleResize.Append("x");
            if (height > 0)
            {
                scaleResize.Append(height);
            }
            // A trailing "x" is added only when both sides are positive and constrainProportions
            // is true, so 200 by 150 gives "200x150x" and otherwise "200x150". With only one side
            // given, constrainProportions does not change the output.
            if (width > 0 && height > 0 && constrainProportions)
            {
                scaleResize.Append("x");
            }
            transforms.Add("r", scaleResize.ToString());
        }

        // The crop is built the same way as the resize but never gets a trailing "x". A crop width
        // of 100 with no crop height gives "c100x".
        if (cropWidth > 0 || cropHeight > 0)
        {
            StringBuilder scaleCrop = new StringBuilder();
            if (cropWidth > 0)
            {
                scaleCrop.Append(cropWidth);
            }
            scaleCrop.Append("x");
            if (cropHeight > 0)
            {
                scaleCrop.Append(cropHeight);
            }
            transforms.Add("c", scaleCrop.ToString());
        }

        // The format pair goes last, so a full call gives a segment such as
        // "r200x150x-c100x80-fJPG".
        if (format != ImageFormat.MATCH)
        {
            transforms.Add("f", format.ToString());
        }

        return FormatURL(imageUrl, transforms);
    }
    /// <summary>
    /// The shorter overloads pass no crop, a format of MATCH and a quality of 0. With only a width,
    /// the resize is always "200x"-style whatever constrainProportions is.
    /// </summary>
    public static string ScaledImage(string imageUrl, int width)
    {
        return ScaledImage(imageUrl, width, 0, 0, 0, true, ImageFormat.MATCH, 0);
    }
    /// <summary>
    /// Height is 0 here, so the constrainProportions argument cannot affect the result. This
    /// returns the same link as the width-only form.
    /// </summary>
    public static string ScaledImage(string imageUrl, int width, bool constrainProportions)
    {
        return ScaledImage(imageUrl, width, 0, 0, 0, constrainProportions, ImageFormat.MATCH, 0);
    }
    public static string ScaledImage(string imageUrl, int width, bool constrainProportions, ImageFormat format)
    {
        return ScaledImage(imageUrl, width, 0, 0, 0, constrainProportions, format, 0);
    }
    public static string ScaledImage(string imageUrl, int width, bool constrainProportions, ImageFormat format, int quality)
    {
        return ScaledImage(imageUrl, width, 0, 0, 0, constrainProportions, format, quality);
    }
    /// <summary>
    /// Both sides are given with constrainProportions true, so width 200 and height 150 give
    /// "r200x150x".
    /// </summary>
    public static string ScaledImage(string imageUrl, int width, int height)
    {
        return ScaledImage(imageUrl, width, height, 0, 0, true, ImageFormat.MATCH, 0);
    }
    public static string ScaledImage(string imageUrl, int width, int height, bool constrainProportions)
    {
        return ScaledImage(imageUrl, width, height, 0, 0, constrainProportions, ImageFormat.MATCH, 0);
    }
    public static string ScaledImage(string imageUrl, int width, int height, bool constrainProportions, ImageFormat format)
    {
        return ScaledImage(imageUrl, width, height, 0, 0, constrainProportions, format, 0);
    }

    /// <summary>
    /// The "c" pair is always added, even when width and height are both zero or less; in that case
    /// it is just "x". Then "r" is added for maxWidth and maxHeight, and "f" unless the format is
    /// MATCH. Because "c" is always present, this method never returns the link unchanged.
    /// </summary>
    public static string CroppedImage(string imageUrl, int width, int height, int x, int y, int maxWidth, int maxHeight, ImageFormat format, int quality)
    {
        NameValueCollection transforms = new NameValueCollection();

        StringBuilder crop = new StringBuilder();
        if (width > 0)
        {
            crop.Append(width);
        }
        crop.Append("x");
        if (height > 0)
        {
            crop.Append(height);
        }
        // The offset is written only when x or y is positive. Two more "x" separators then follow
        // the size. Width 100, height 80, x 10 and y 0 give "100x80x10x", and x 0 with y 5 gives
        // "100x80xx5".
        if (x > 0 || y > 0)
        {
            crop.Append("x");
            if (x > 0)
            {
                crop.Append(x);
            }
            crop.Append("x");
            if (y > 0)
            {
                crop.Append(y);
            }
        }
        transforms.Add("c", crop.ToString());

        // The resize follows the size rule in ScaledImage, but here there is no
        // constrainProportions switch. A trailing "x" appears whenever both maxima are positive,
        // so 300 by 200 gives "300x200x".
        if (maxWidth > 0 || maxHeight > 0)
        {
            StringBuilder resize = new StringBuilder();
            if (maxWidth > 0)
            {
                resize.Append(maxWidth);
            }
            resize.Append("x");
            if (maxHeight > 0)
            {
                resize.Append(maxHeight);
            }
            if (maxWidth > 0 && maxHeight > 0)
            {
                resize.Append("x");
            }
            transforms.Add("r", resize.ToString());
        }

        // The pairs here are ordered c, r, f, while ScaledImage orders them r, c, f, so the two
        // methods give different text for the same settings.
        if (format != ImageFormat.MATCH)
        {
            transforms.Add("f", format.ToString());
        }

        return FormatURL(imageUrl, transforms);
    }

    /// <summary>
    /// The overloads pass no offset, no maximum size and a quality of 0. Width 100 alone gives
    /// "c100x", and with MATCH the link ends in "._c100x_" plus the original extension.
    /// </summary>
    public static string CroppedImage(string imageUrl, int width)
    {
        return CroppedImage(imageUrl, width, 0, 0, 0, 0, 0, ImageFormat.MATCH, 0);
    }
    public static string CroppedImage(string imageUrl, int width, int height)
    {
        return CroppedImage(imageUrl, width, height, 0, 0, 0, 0, ImageFormat.MATCH, 0);
    }
    public static string CroppedImage(string imageUrl, int width, int height, ImageFormat format)
    {
        return CroppedImage(imageUrl, width, height, 0, 0, 0, 0, format, 0);
    }
    public static string CroppedImage(string imageUrl, int width, int height, ImageFormat format, int quality)
    {
        return CroppedImage(imageUrl, width, height, 0, 0, 0, 0, format, quality);
    }

    /// <summary>
    /// Rewrites an image link so the transforms sit between the base name and the extension. For
    /// example, "pics/hero.png" with r = "200x" and f = "PNG" becomes "pics/hero._r200x-fPNG_.png".
    /// Each key is followed directly by its value, and pairs are joined by "-". With no transforms
    /// the link is returned unchanged.
    /// </summary>
    public static string FormatURL(string url, NameValueCollection args)
    {
        // Returning early means a link without a "." is only safe when nothing was added.
        // TranscodedImage with MATCH and ScaledImage with no sizes and MATCH both end here.
        if (args.Count == 0)
        {
            return url;
        }
        // The base name runs up to the last "." in the whole string, not just the file name. A
        // link with no "." gives -1 here, and Substring then throws ArgumentOutOfRangeException.
        string chopedURL = url.Substring(0, url.LastIndexOf('.'));
        StringBuilder newArgs = new StringBuilder();
        // NameValueCollection gives its keys in the order they were first added, which sets the
        // order of the pairs in the link. Each value is written directly after its one-letter key,
        // with no separator between them.
        foreach (string k in args.Keys)
        {
            newArgs.Append("-");
            newArgs.Append(k);
            newArgs.Append(args[k]);
        }
        // This drops the "-" written before the first pair.
        newArgs.Remove(0, 1);
        // Path.GetExtension returns the extension with its leading dot, so the result reads as
        // base name, "._", the pairs, "_" and then ".png"-style text. For "pics/hero.png" with c =
        // "100x", that gives "pics/hero._c100x_.png".
        return string.Format("{0}._{1}_{2}", chopedURL, newArgs, Path.GetExtension(url));
    }
}
