// Stand-in for ManagedSteam (C# binding of the Steam client API): no Steam user is logged on unless the host sets one, the overlay is off,
// friends and persona names are those the host names (none by default), there are no avatars, and achievements and rich presence are only kept.
using System.Collections.Generic;

namespace ManagedSteam
{
    using SteamID = SteamTypes.SteamID;
    using AppID = SteamTypes.AppID;
    using OverlayToStoreFlag = SteamTypes.OverlayToStoreFlag;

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

        readonly Dictionary<string, string> m_RichPresence = new Dictionary<string, string>();

        public int GetFriendCount() { return FriendIDs.Count; }
        public SteamID GetFriendByIndex(int index) { return new SteamID(index >= 0 && index < FriendIDs.Count ? FriendIDs[index] : 0); }
        public string GetFriendPersonaName(SteamID id) { string name; return PersonaNames.TryGetValue(id.Value, out name) ? name : string.Empty; }
        public int GetSmallFriendAvatar(SteamID id) { return 0; }
        public int GetMediumFriendAvatar(SteamID id) { return 0; }
        public int GetLargeFriendAvatar(SteamID id) { return 0; }
        public bool SetRichPresence(string key, string value) { m_RichPresence[key] = value; return true; }
        public void ActivateGameOverlayToStore(AppID appID, OverlayToStoreFlag flag) { }
    }

    public class SteamUtils
    {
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
