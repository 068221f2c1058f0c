// Stand-in for the game's web API server: its in-memory store (option catalogue, accounts with their options, currencies, loadouts, matches, friends).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
    public class UserOpt
    {
        public int OptionID, ParentOptionID, Count;
        public float Progress;
        public bool Unlocked;
        public string Data;
        public DateTime DateObtained;

        public JsonObject ToJson() => new JsonObject
        {
            ["OptionID"] = OptionID, ["ParentOptionID"] = ParentOptionID, ["Count"] = Count, ["Progress"] = Progress,
            ["Unlocked"] = Unlocked, ["Data"] = Data, ["DateObtained"] = DateObtained,
        };
    }

    public class Appointment
    {
        public long UserAppointmentID;
        public int AppointmentID, ExtraOptionID;
        public DateTime Finish;
    }

    public class Account
    {
        public long Id;
        public string PlatformUserID, PlatformUserID2, Token, Handle, ImageUrl, Locale, Email, AppSettings, MatchToken;
        public int TimezoneOffset, XP, XPCount, IgcCount, Logins;
        public short Rating, DailyConsecutive;
        public double Igc;
        public float Pc;
        public DateTime? LastDailyPlay;
        public int? FavoriteDragon, FavoriteWeapon;
        public readonly Dictionary<(int parent, int id), UserOpt> Options = new Dictionary<(int, int), UserOpt>();
        public readonly Dictionary<int, int> Masteries = new Dictionary<int, int>();
        public readonly List<Appointment> Appointments = new List<Appointment>();
        public readonly Dictionary<int, string> Loadouts = new Dictionary<int, string>();
        public readonly List<JsonObject> Disciplines = new List<JsonObject>();
        public readonly HashSet<long> Friends = new HashSet<long>();
        public readonly List<JsonObject> Inbox = new List<JsonObject>();
        public readonly List<JsonObject> Matches = new List<JsonObject>();
        public readonly HashSet<long> ClaimedMatches = new HashSet<long>();
        public readonly Dictionary<string, long> Stats = new Dictionary<string, long>();

        public UserOpt Opt(int id, int parent = 0, bool create = false)
        {
            if (parent < 0) parent = 0;
            if (!Options.TryGetValue((parent, id), out UserOpt o) && create)
                Options[(parent, id)] = o = new UserOpt { OptionID = id, ParentOptionID = parent };
            return o;
        }

        public void Stat(string key, long delta) => Stats[key] = Stats.GetValueOrDefault(key) + delta;
    }

    public class Store
    {
        public readonly Dictionary<int, JsonObject> Options = new Dictionary<int, JsonObject>();
        public readonly Dictionary<long, Account> Accounts = new Dictionary<long, Account>();
        public readonly Dictionary<long, JsonObject> Matches = new Dictionary<long, JsonObject>();
        public readonly List<JsonObject> News = new List<JsonObject>(), Reports = new List<JsonObject>();
        public readonly List<(short Lvl, int XP)> Levels = new List<(short, int)>(), MasteryLevels = new List<(short, int)>();
        public readonly List<int[]> FreeRotation = new List<int[]>();
        public readonly HashSet<string> Developers = new HashSet<string>();   // platform user ids of developer accounts
        public JsonObject Game;
        public double StartIgc;
        public float StartPc;
        long m_NextId = 1000;

        // data: {"Options","News","Game","Levels","MasteryLevels","FreeRotation":[[ids per week]],"StartIgc","StartPc","Developers":[platform user ids]}; else a small catalogue.
        public Store(string data, string lobbyAddress)
        {
            JsonObject d = data != null ? JsonNode.Parse(data).AsObject() : new JsonObject
            {
                ["Options"] = new JsonArray(
                    Opt(1, "ship", "Starter dragon", igc: 0, autoSet: true),
                    Opt(6, "weapon", "Starter weapon", igc: 0, autoSet: true),   // the forge's default weapon (ForgeManager.m_DefaultWeaponID)
                    Opt(3, "ship", "Store dragon", igc: 500, extras: new JsonObject { ["sellback"] = "250" }),
                    Opt(4, "pack", "Gem pack", iap: 199, pcReward: 50, repeatable: true),   // premium currency, for real money only (the pack a shortfall of it offers)
                    Opt(5, "achievement", "Repeatable feat", igcReward: 250, repeatable: true, extras: new JsonObject { ["All"] = "" }),
                    Opt(4344, "daily", "Daily rewards", extras: new JsonObject { ["daily"] = "{\"Rewards\":{\"1\":{\"Count\":100},\"2\":{\"Count\":200},\"3\":{\"Count\":300}}}" }),
                    // boot: the first-flight mission, current for a new player until played (the start offers the tutorial while it is)
                    Key(Text(Opt(1000, "missions", "First flight", extras: new JsonObject { ["first"] = "1", ["mission"] = "play*all@1" }), "First flight", "Play a match, online or against bots."), "FirstFlight"),
                    Opt(172, "tutorial", "Basic tutorial complete", userSettable: true),   // the ID the code fixes (Constants.Achievements.BasicTutorialComplete)
                    // social: the friend invite and the inbox's ask-friends row (ids the game's code fixes)
                    Text(Opt(175, "request", "Invite friends to play", extras: new JsonObject { ["type"] = "invite" }), "{handle} invites you to play", "Accept to become friends."),
                    Text(Opt(189, "request", "Ask friends", extras: new JsonObject { ["type"] = "ask" }), "Ask your friends for help", "Invite friends to fill your inbox."),
                    // achievements the zone's list defines (ids of the game's achievement list), for any ship and mode
                    Opt(46, "achievement", "Fully operational", igcReward: 25, extras: new JsonObject { ["All"] = "" }),
                    Opt(31, "achievement", "Clean finish", igcReward: 50, extras: new JsonObject { ["All"] = "" }),
                    Opt(35, "achievement", "ATOM hound", igcReward: 75, extras: new JsonObject { ["All"] = "" }),
                    // adventure: the world map, act 1 with two stages (first challenge: finish within a time, the others: finish), the paid continue (4513 in the client)
                    Opt(1200, "worldmap", "World map"),
                    Text(Opt(1210, "act", "Act 1", autoSet: true, extras: new JsonObject { ["act"] = "1" }), "The Ember Coast", ""),
                    Text(Opt(1211, "stage", "Stage 1", igcReward: 100, autoSet: true, parent: 1210, extras: new JsonObject { ["stage"] = "1", ["cA1"] = "time@45", ["chest"] = "1220" }), "Landfall", ""),
                    Text(Opt(1212, "stage", "Stage 2", igcReward: 150, pc: 10, parent: 1210, extras: new JsonObject { ["stage"] = "2", ["cA1"] = "time@240" }), "The Cliffs", ""),
                    Opt(4513, "continue", "Continue", pc: 20),
                    // pre-match boosts (the menu's and the zone's boost lists hold them in this order)
                    Text(Opt(1220, "boost", "Healing draught", pc: 10, repeatable: true), "", "Heals a quarter of your health."),
                    Text(Opt(1221, "boost", "Cooldown charm", pc: 10, repeatable: true), "", "Resets your cooldowns."),
                    // Menu (1100-1199): a menu mission, a dragon egg pack of two dragons, dragon tiers for evolving, a skin and an avatar, runes, forge ores.
                    Opt(4426, "namechange", "Name change", autoSet: true, repeatable: true),
                    Key(Text(Opt(1100, "missions", "Visit the store", igcReward: 50, extras: new JsonObject { ["mission"] = "menu*shop" }), "Visit the store", "Open the store from the main menu."), "VisitStore"),
                    Opt(1101, "pack", "Dragon egg pack", igc: 100, pc: 30, iap: 299, repeatable: true, extras: new JsonObject { ["bundle"] = "2*1102,1103" }),
                    Opt(1102, "ship", "Ember dragon", igc: 400, pc: 40, repeatable: true, extras: new JsonObject { ["sellback"] = "200" }),
                    Opt(1103, "ship", "Frost dragon", igc: 400, pc: 40, repeatable: true, extras: new JsonObject { ["sellback"] = "200" }),
                    Opt(1104, "dragontier", "Tier II", repeatable: true, extras: new JsonObject { ["tier"] = "2" }),   // kept as the dragon's copies are: three evolve to Tier III
                    Opt(1105, "dragontier", "Tier III", extras: new JsonObject { ["tier"] = "3" }),
                    Opt(1106, "skin", "Ember skin", igc: 150, parent: 1102),
                    Opt(1107, "avatar", "Knight", igc: 100),
                    // runes: three of a tier-1 rune combine into its "next@" rune (the extras' keys the combiner reads)
                    Text(Opt(1110, "tech", "Rune of vigor", igc: 100, repeatable: true, extra: "tier@1|msg@AddMaxHealth|val@25|icon@vigor", extras: new JsonObject { ["tier@1"] = "", ["next@1112"] = "" }), "Rune of vigor", "+25 max health."),
                    Text(Opt(1111, "tech", "Rune of haste", igc: 100, repeatable: true, extra: "tier@1|msg@AddMaxSpeed|val@5|icon@haste", extras: new JsonObject { ["tier@1"] = "", ["next@1113"] = "" }), "Rune of haste", "+5 max speed."),
                    Text(Opt(1112, "tech", "Greater rune of vigor", repeatable: true, extra: "tier@2|msg@AddMaxHealth|val@60|icon@vigor", extras: new JsonObject { ["tier@2"] = "" }), "Greater rune of vigor", "+60 max health."),
                    Text(Opt(1113, "tech", "Greater rune of haste", repeatable: true, extra: "tier@2|msg@AddMaxSpeed|val@12|icon@haste", extras: new JsonObject { ["tier@2"] = "" }), "Greater rune of haste", "+12 max speed."),
                    Opt(1120, "forge", "Ember ore", igc: 50, repeatable: true),
                    Opt(1121, "forge", "Frost ore", igc: 50, repeatable: true),
                    // lobby: the avatar, a second free ship and weapon, the ships and weapons bots fill rooms with, and the zones (MetricKey: the zone's scene).
                    Opt(1300, "avatar", "Starter avatar", autoSet: true),
                    Opt(1301, "ship", "Wing dragon", autoSet: true), Opt(1302, "ship", "Storm dragon", igc: 800), Opt(1303, "ship", "Sky dragon", igc: 800),
                    Opt(1310, "weapon", "Wing weapon", autoSet: true), Opt(1311, "weapon", "Storm weapon", igc: 300),
                    Opt(1312, "weapon", "Ember weapon", igc: 300), Opt(1313, "weapon", "Frost weapon", igc: 300),
                    Zone(1320, "Arena 3v3", "Zone-MOBA-3v3"), Zone(1321, "Arena", "Zone-MOBA"),
                    // modes: the capture zone, and the ARAM zone (all random: its "rndship" draws each player's ship)
                    Zone(1330, "Capture", "Zone-Capture"), Zone(1331, "All random", "Zone-ARAM", new JsonObject { ["rndship"] = "" }),
                    // match spells: the zone's perks (the pre-room's picks 0 and 1, on D and F), and the mark that unlocks their keys (InputHandler's 4569), every player's
                    Opt(1340, "perk", "Haste", autoSet: true), Opt(1341, "perk", "Shield", autoSet: true), Opt(4569, "unlock", "Spells unlocked", autoSet: true),
                    // hud: the basic tutorial's completion mark, which the client sets itself when the tutorial ends
                    Settable(Opt(172, "achievement", "Basic tutorial complete"))),
                ["News"] = new JsonArray(new JsonObject
                {
                    ["NewsID"] = 1100, ["Category"] = "unity_featured", ["Featured"] = true, ["Subject"] = "Dragon eggs are here",
                    ["Summary"] = "Two dragons in every egg pack.", ["Body"] = "Open an egg pack in the store to hatch an Ember and a Frost dragon.", ["Extra"] = "1101",
                }),
            };
            foreach (JsonNode o in d["Options"]?.AsArray() ?? new JsonArray())
                Options[(int)o["OptionID"]] = o.AsObject();
            // objectives (1500-1599): the name parts of the built-in ships and weapons (the shop details' NamePart), a bot's name being its ship's then its weapon's.
            if (data == null)
                foreach (var (id, part) in new[] { (1, "Ash"), (3, "Gold"), (1301, "Wing"), (1302, "Storm"), (1303, "Sky"), (1102, "Ember"), (1103, "Frost"), (6, "fang"), (1310, "claw"), (1311, "bolt"), (1312, "flare"), (1313, "shard") })
                    Options[id]["LongName"] = part;
            foreach (JsonNode n in d["News"]?.AsArray() ?? new JsonArray())
                News.Add(n.AsObject());
            foreach (JsonNode n in d["Levels"]?.AsArray() ?? new JsonArray())
                Levels.Add(((short)n["Lvl"], (int)n["XP"]));
            foreach (JsonNode n in d["MasteryLevels"]?.AsArray() ?? new JsonArray())
                MasteryLevels.Add(((short)n["Lvl"], (int)n["XP"]));
            foreach (JsonNode n in d["Developers"]?.AsArray() ?? new JsonArray())
                Developers.Add(n.ToString());
            foreach (JsonNode n in d["FreeRotation"]?.AsArray() ?? new JsonArray())
                FreeRotation.Add(n.AsArray().Select(x => (int)x).ToArray());
            Levels.Sort((a, b) => a.XP.CompareTo(b.XP));
            StartIgc = (double?)d["StartIgc"] ?? 0;
            StartPc = (float?)d["StartPc"] ?? 0;
            Game = d["Game"]?.AsObject() ?? new JsonObject { ["GameID"] = 1, ["CdnPath"] = "", ["SecureCdnPath"] = "", ["LanguageFile"] = null };
            Game["PlatformSettings"] ??= new JsonObject { ["SceneBundle"] = "" };
            Game["PlatformSettings"]["MPServerIP"] ??= lobbyAddress;
        }

        static JsonObject Opt(int id, string type, string name, int igc = 0, int iap = 0, int igcReward = 0, bool autoSet = false,
            bool repeatable = false, JsonObject extras = null, int pc = 0, int parent = 0, string extra = null, bool userSettable = false, double pcReward = 0) => new JsonObject
        {
            ["OptionID"] = id, ["ParentOptionID"] = parent, ["Type"] = type, ["Name"] = name, ["IgcCost"] = igc, ["PcCost"] = pc, ["Extra"] = extra, ["PcReward"] = pcReward,
            ["IapCost"] = iap, ["IgcReward"] = igcReward, ["AutoSet"] = autoSet, ["IsRepeatable"] = repeatable, ["Visible"] = true,
            ["IsActive"] = true, ["UserSettable"] = userSettable, ["MaxCount"] = repeatable ? 0 : 1, ["Extras"] = extras ?? new JsonObject(),
            ["AchievementAmount"] = type == "missions" ? 1 : 0,   // a mission's saved progress (0) stays below it until the claim (-1)
        };

        static JsonObject Text(JsonObject o, string longName, string description) { o["LongName"] = longName; o["Description"] = description; return o; }

        static JsonObject Zone(int id, string name, string scene, JsonObject extras = null)
        {
            JsonObject o = Opt(id, "zone", name, extras: extras);
            o["MetricKey"] = scene;
            return o;
        }

        // A mission's metric key (its analytics events name it: Mission:Complete:<key>).
        static JsonObject Key(JsonObject o, string key) { o["MetricKey"] = key; return o; }

        static JsonObject Settable(JsonObject o) { o["UserSettable"] = true; return o; }

        public long NextId() => ++m_NextId;

        public JsonObject Option(int id) => Options.TryGetValue(id, out JsonObject o) ? o : throw new ApiError(5, "No option " + id);

        public static int Num(JsonObject o, string key) =>
            o[key] is JsonValue v ? (v.TryGetValue(out int i) ? i : v.TryGetValue(out double f) ? (int)f : 0) : 0;
        public static bool Flag(JsonObject o, string key) => o[key] != null && (bool)o[key];
        public static string Extra(JsonObject o, string key) => o["Extras"]?[key]?.ToString();

        public Account Account(long id) => Accounts.TryGetValue(id, out Account a) ? a : throw new ApiError(3, "No account " + id);

        public Account ByPlatformId(string platformId) => Accounts.Values.FirstOrDefault(a => a.PlatformUserID == platformId);

        // Social requests to platform users with no account yet, handed to the account when it is made.
        public readonly Dictionary<string, List<JsonObject>> Held = new Dictionary<string, List<JsonObject>>();

        // Level from XP with the level table (1 when there is none).
        public (short Lvl, int Cur, int Next) Level(int xp, List<(short Lvl, int XP)> table)
        {
            (short Lvl, int XP) cur = (1, 0), next = (1, 0);
            foreach (var l in table) { if (l.XP <= xp) cur = l; else { next = l; break; } }
            return (cur.Lvl, cur.XP, next.Lvl > cur.Lvl ? next.XP : cur.XP);
        }

        public JsonObject Record(Account a)
        {
            var lvl = Level(a.XP, Levels);
            return new JsonObject
            {
                ["EndAccountID"] = a.Id, ["Handle"] = a.Handle, ["ImageUrl"] = a.ImageUrl, ["PlatformUserID"] = a.PlatformUserID,
                ["Locale"] = a.Locale, ["TimezoneOffset"] = a.TimezoneOffset, ["Lvl"] = lvl.Lvl, ["XP"] = a.XP, ["XPCount"] = a.XPCount,
                ["CurrentLvlXP"] = lvl.Cur, ["NextLvlXP"] = lvl.Next, ["Rating"] = a.Rating, ["IgcBalance"] = a.Igc, ["PcBalance"] = a.Pc,
                ["IgcCount"] = a.IgcCount, ["Bonus"] = 0, ["PremiumUser"] = false, ["IsDeveloper"] = Developers.Contains(a.PlatformUserID), ["IsAdmin"] = false,
                ["NumOfLogins"] = a.Logins, ["LastDailyPlay"] = a.LastDailyPlay, ["DailyConsecutive"] = a.DailyConsecutive,
                ["FavoriteDragonOption"] = a.FavoriteDragon, ["FavoriteWeaponOption"] = a.FavoriteWeapon, ["AppSettings"] = a.AppSettings,
            };
        }

        public static JsonArray List(IEnumerable<UserOpt> opts) => new JsonArray(opts.Select(o => (JsonNode)o.ToJson()).ToArray());

        public static JsonArray Ints(IEnumerable<int> ids) => new JsonArray(ids.Select(i => (JsonNode)i).ToArray());
    }
}
