// The game's web API data model: an account (handle, level and XP, balances, flags).
using System;

namespace QuavaVoAPIModels
{
    public class UserRecord
    {
        public long EndAccountID;
        public string Handle;
        public string ImageUrl;
        public string PlatformUserID;
        /// <summary>
        /// UNKNOWN until a platform is set.
        /// </summary>
        public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;
        public string Locale;
        public Currency CurrencyInfo;
        public int TimezoneOffset;
        public short Lvl;
        public int XP;
        public int XPCount;
        public int CurrentLvlXP;
        public int NextLvlXP;
        /// <summary>
        /// XPExpire, IgcExpire and LastDailyPlay are nullable, so a record may carry none.
        /// </summary>
        public DateTime? XPExpire;
        public short Rating;
        public double IgcBalance;
        /// <summary>
        /// PcBalance is a float while IgcBalance is a double, so the two balances differ in
        /// precision.
        /// </summary>
        public float PcBalance;
        public int IgcCount;
        public DateTime? IgcExpire;
        public float Bonus;
        public bool PremiumUser;
        public bool IsDeveloper;
        public bool IsAdmin;
        public int NumOfLogins;
        public DateTime? LastDailyPlay;
        public short DailyConsecutive;
        public int? FavoriteDragonOption;
        public int? FavoriteWeaponOption;
        public string AppSettings;
    }
}
