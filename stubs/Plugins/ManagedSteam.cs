// Stand-in for ManagedSteam (C# binding of the Steam client API): no Steam user is logged on unless the host sets one, the overlay is off,
// friends, persona names and the games friends play are those the host names (none by default), there are no avatars, and achievements and rich presence are only kept.
using System.Collections.Generic;

namespace ManagedSteam
{
    using SteamID = SteamTypes.SteamID;
    using AppID = SteamTypes.AppID;
    using OverlayToStoreFlag = SteamTypes.OverlayToStoreFlag;
    using FriendGameInfo = SteamTypes.FriendGameInfo;

    public static class SteamTypes
    {
        public struct SteamID
        {
            public readonly ulong Value;
            public SteamID(ulong value) { Value = value; }
            public override string ToString() { return Value.ToString(); }
        }

        public struct AppID
        {
            public readonly uint Value;
            public AppID(ulong value) { Value = (uint)value; }
            public override string ToString() { return Value.ToString(); }
        }

        public enum OverlayToStoreFlag { None, AddToCart, AddToCartAndShow }

        public struct FriendGameInfo
        {
            public AppID GameID;
        }
    }

    public class Steam
    {
        public readonly SteamUser User = new SteamUser();
        public readonly SteamFriends Friends = new SteamFriends();
        public readonly SteamUtils Utils = new SteamUtils();
        public readonly SteamUserStats Stats = new SteamUserStats();
        public readonly SteamApps Apps = new SteamApps();

        public static Steam Initialize() { return new Steam(); }
    }

    public class SteamUser
    {
        /// <summary>The Steam client's logged-on user as the machine has it (0: none); only a start program or test sets it.</summary>
        public static ulong LoggedOnUser;
        public bool IsLoggedOn() { return LoggedOnUser != 0; }
        public SteamID GetSteamID() { return new SteamID(LoggedOnUser); }
    }

    public class SteamFriends
    {
        /// <summary>The Steam user's friends and the persona names (the user's own too) as the Steam client has them; only a start program or test sets them.</summary>
        public static readonly List<ulong> FriendIDs = new List<ulong>();
        public static readonly Dictionary<ulong, string> PersonaNames = new Dictionary<ulong, string>();
        /// <summary>The game each friend plays as the Steam client sees it (none: not in a game); only a start program or test sets it.</summary>
        public static readonly Dictionary<ulong, AppID> FriendGames = new Dictionary<ulong, AppID>();

        readonly Dictionary<string, string> m_RichPresence = new Dictionary<string, string>();

        public int GetFriendCount() { return FriendIDs.Count; }
        public SteamID GetFriendByIndex(int index) { return new SteamID(index >= 0 && index < FriendIDs.Count ? FriendIDs[index] : 0); }
        public string GetFriendPersonaName(SteamID id) { string name; return PersonaNames.TryGetValue(id.Value, out name) ? name : string.Empty; }
        public bool GetFriendGamePlayed(SteamID id, out FriendGameInfo info)
        {
            info = new FriendGameInfo();
            return FriendGames.TryGetValue(id.Value, out info.GameID);
        }
        public int GetSmallFriendAvatar(SteamID id) { return 0; }
        public int GetMediumFriendAvatar(SteamID id) { return 0; }
        public int GetLargeFriendAvatar(SteamID id) { return 0; }
        public bool SetRichPresence(string key, string value) { m_RichPresence[key] = value; return true; }
        public void ActivateGameOverlayToStore(AppID appID, OverlayToStoreFlag flag) { }
    }

    public class SteamUtils
    {
        /// <summary>The app ID the Steam client started the game under; only a start program or test sets it.</summary>
        public static uint RunningAppID;
        public AppID GetAppID() { return new AppID(RunningAppID); }
        public bool IsOverlayEnabled() { return false; }

        public bool GetImageSize(int image, out uint width, out uint height)
        {
            width = height = 0;
            return false;
        }

        public bool GetImageRGBA(int image, byte[] buffer) { return false; }
    }

    public class SteamUserStats
    {
        readonly HashSet<string> m_Achievements = new HashSet<string>();

        public bool SetAchievement(string name) { m_Achievements.Add(name); return true; }
        public bool StoreStats() { return true; }
    }

    public class SteamApps
    {
        public string GetCurrentGameLanguage() { return "english"; }
    }
}
