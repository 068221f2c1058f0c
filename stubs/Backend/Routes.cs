// Stand-in for the game's web API server: the route table, one small handler per function path the client requests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend
{
    public class Routes
    {
        public readonly Store Store;
        readonly Dictionary<string, Func<Req, JsonObject>> m_Routes;

        public Routes(Store store)
        {
            Store = store;
            m_Routes = new Dictionary<string, Func<Req, JsonObject>>(StringComparer.OrdinalIgnoreCase)
            {
                ["game"] = GameInfo, ["options"] = OptionList, ["news"] = News,
                ["options/GetPreviousWeekOptionOverrides"] = r => new JsonObject { ["Options"] = new JsonArray() },
                ["options/GetCurrentWeekOptionOverrides"] = r => new JsonObject { ["Options"] = new JsonArray() },
                ["account/create"] = Create, ["account"] = AccountInfo, ["account/verify"] = r => { Authed(r); return new JsonObject(); },
                ["account/modify"] = Modify, ["account/options"] = r => new JsonObject { ["UserOptions"] = Store.List(Acc(r).Options.Values) },
                ["account/saveoptions"] = SaveOptions, ["account/offlineaction"] = OfflineAction, ["account/AddDisciplineLog"] = Discipline,
                ["account/CombineTier"] = CombineTier, ["account/getsocialrequests"] = GetSocial, ["account/logsocialrequest"] = LogSocial,
                ["account/acceptsocialrequest"] = AcceptSocial, ["account/logsocialstreampost"] = r => { Acc(r); return new JsonObject(); },
                ["friends"] = Friends, ["friends/addneighbor"] = r => Neighbor(r, true), ["friends/removeneighbor"] = r => Neighbor(r, false),
                ["iap/purchase"] = Purchase, ["iap/sellback"] = Sellback, ["iap/use"] = Use, ["iap/init"] = Unpaid, ["iap/finalize"] = Unpaid,
                ["iap/verify"] = Unpaid, ["iap/refresh"] = Unpaid, ["iap/usepromocode"] = r => throw new ApiError(5, "Unknown promo code"),
                ["adventure/stagecomplete"] = StageComplete, ["adventure/stagecontinue"] = StageContinue, ["adventure/stagechest"] = StageChest,
                ["adventure/stagerewardcheck"] = StageReward, ["adventure/actrewardcheck"] = ActReward,
                ["adventure/AwakeRestingOption"] = r => Awaken(r, false), ["adventure/RequestAwakeRestingOption"] = r => Awaken(r, true),
                ["forge/updateforgeloadout"] = r => { Acc(r).Loadouts[r.I("OptionID")] = r.S("Loadout"); return new JsonObject(); },
                ["forge/getforgeloadout"] = GetLoadout, ["forge/forgeoption"] = ForgeOption, ["forge/forgecombinedeductoption"] = ForgeOption,
                ["forge/smeltoption"] = Smelt,
                ["metrics/dragon/startmatch"] = StartMatch, ["metrics/dragon/savematch"] = SaveMatch, ["metrics/dragon/save"] = Report,
                ["metrics/dragon/playerreport"] = Report,
                ["games/dragon/shopdetail"] = ShopDetail, ["games/dragon/playerstats"] = PlayerStats, ["games/dragon/playermatches"] = PlayerMatches,
                ["games/dragon/playerachievements"] = PlayerAchievements, ["games/dragon/match"] = Match, ["games/dragon/leaderboard"] = Leaderboard,
                ["games/dragon/freerotation"] = FreeRotation,
            };
        }

        public JsonObject Handle(Req r) =>
            m_Routes.TryGetValue(r.Path, out var handler) ? handler(r) : throw new ApiError(1, "Unknown function: " + r.Path);

        // ---- helpers ----

        Account Acc(Req r) => Store.Account(r.L(r.S("ID") != null ? "ID" : "endAccountID"));

        // The account, when the request carries its user token (or the account has none).
        Account Authed(Req r)
        {
            Account a = Acc(r);
            if (!string.IsNullOrEmpty(a.Token) && r.S("UserToken") != a.Token) throw new ApiError(4, "Bad user token");
            return a;
        }

        static void ServerOnly(Req r)
        {
            if (r.Agent != "Server") throw new ApiError(9, "Only the server agent may do this");
        }

        // Adds n of an option (checking its MaxCount), credits its rewards; the reply lists the changed options.
        JsonObject Grant(Account a, int id, int parent, int n, JsonObject reply = null)
        {
            JsonObject o = Store.Option(id);
            UserOpt u = a.Opt(id, parent, true);
            int max = Store.Num(o, "MaxCount");
            if (max > 0 && u.Count + n > max) throw new ApiError(7, "Already owned: " + id);
            u.Count += n;
            u.Unlocked = true;
            u.DateObtained = DateTime.UtcNow;
            a.Igc += Store.Num(o, "IgcReward") * n;
            a.Pc += (float)((double?)o["PcReward"] ?? 0) * n;
            reply ??= new JsonObject();
            reply["UserOptions"] ??= new JsonArray();
            reply["Transaction"] ??= new JsonObject { ["Unlocks"] = new JsonObject(), ["Unlocked"] = new JsonObject() };
            reply["UserOptions"].AsArray().Add(u.ToJson());
            reply["Transaction"]["Unlocks"][id.ToString()] = n;
            reply["Transaction"]["Unlocked"][id.ToString()] = u.Count;
            return reply;
        }

        static void Require(bool condition, int code, string message)
        {
            if (!condition) throw new ApiError(code, message);
        }

        UserOpt Owned(Account a, int id, int parent, int n = 1)
        {
            UserOpt u = a.Opt(id, parent);
            Require(u != null && u.Count >= n, 10, "Not enough of option " + id);
            return u;
        }

        static UserOpt Take(UserOpt u, int n)
        {
            u.Count -= n;
            u.Unlocked = u.Count > 0;
            return u;
        }

        void AddXp(Account a, int xp)
        {
            a.XP += xp;
            a.XPCount++;
        }

        static JsonNode Parse(string json) => string.IsNullOrEmpty(json) ? null : JsonNode.Parse(json);

        // ---- game, options, news ----

        JsonObject GameInfo(Req r) => new JsonObject
        {
            ["GameInfo"] = Lang(Store.Game.DeepClone().AsObject(), r.S("lang")),
            ["Levels"] = r.B("GetLevels") ? new JsonArray(Store.Levels.Select(l => (JsonNode)new JsonObject { ["Lvl"] = l.Lvl, ["XP"] = l.XP }).ToArray()) : null,
            ["MasteryLevels"] = r.B("GetMasteryLevels") ? new JsonArray(Store.MasteryLevels.Select(l => (JsonNode)new JsonObject { ["Lvl"] = l.Lvl, ["XP"] = l.XP }).ToArray()) : null,
            ["ServerUTCTime"] = DateTime.UtcNow,
        };

        // The game info names the language file for the request's language when the stand-in ships one.
        static JsonObject Lang(JsonObject game, string lang)
        {
            if (game["LanguageFile"] == null && Program.LangFile("lang/" + lang + ".json") != null) game["LanguageFile"] = "lang/" + lang + ".json";
            return game;
        }

        JsonObject OptionList(Req r)
        {
            string category = r.S("Category");
            var list = Store.Options.Values.Where(o => category == null || string.Equals((string)o["Type"], category, StringComparison.OrdinalIgnoreCase));
            return new JsonObject { ["Options"] = new JsonArray(list.Select(o => o.DeepClone()).ToArray()) };
        }

        JsonObject News(Req r)
        {
            IEnumerable<JsonObject> items = Store.News;
            if (r.S("Category") != null) items = items.Where(n => (string)n["Category"] == r.S("Category"));
            if (r.S("NewsID") != null) items = items.Where(n => Store.Num(n, "NewsID") == r.I("NewsID"));
            if (r.S("Featured") != null) items = items.Where(n => Store.Flag(n, "Featured") == r.B("Featured"));
            if (r.S("MaxResults") != null) items = items.Take(r.I("MaxResults"));
            return new JsonObject { ["NewsItems"] = new JsonArray(items.Select(n => n.DeepClone()).ToArray()) };
        }

        // ---- accounts ----

        // Makes an account for a new platform user id, or logs in the one that has it.
        JsonObject Create(Req r)
        {
            string platformId = r.S("PlatformUserID");
            Require(!string.IsNullOrEmpty(platformId), 2, "Missing PlatformUserID");
            Account a = Store.ByPlatformId(platformId);
            if (a == null)
            {
                a = new Account { Id = Store.NextId(), PlatformUserID = platformId, Igc = Store.StartIgc, Pc = Store.StartPc, Rating = 0 };
                Store.Accounts[a.Id] = a;
                if (Store.Held.Remove(platformId, out List<JsonObject> held)) a.Inbox.AddRange(held);
                // It owns the starter (AutoSet) weapons, which the forge upgrades.
                foreach (JsonObject o in Store.Options.Values) if ((bool?)o["AutoSet"] == true && (string)o["Type"] == "weapon") a.Opt((int)o["OptionID"], create: true).Unlocked = true;
                Console.WriteLine("account " + a.Id + " created for " + platformId);
            }
            a.PlatformUserID2 = r.S("PlatformUserID2") ?? a.PlatformUserID2;
            a.Token = r.S("UserToken") ?? a.Token;
            string handle64 = r.S("Handle64");   // the platform's persona name names a new account (or one with no name yet); a name the player chose stays
            if (handle64 != null && string.IsNullOrEmpty(a.Handle)) a.Handle = handle64.Length > 0 ? Encoding.UTF8.GetString(Convert.FromBase64String(handle64)) : "";
            a.ImageUrl = r.S("ImageUrl") ?? a.ImageUrl;
            a.Locale = r.S("Locale") ?? a.Locale;
            a.Email = r.S("Email") ?? a.Email;
            a.TimezoneOffset = r.I("TimezoneOffset", a.TimezoneOffset);
            a.Logins++;
            return new JsonObject { ["EndAccountID"] = a.Id, ["Transaction"] = null };
        }

        JsonObject AccountInfo(Req r)
        {
            Account a = Acc(r);
            var reply = new JsonObject { ["UserInfo"] = Store.Record(a) };
            if (r.B("GetOptions")) reply["UserOptions"] = Store.List(a.Options.Values);
            if (r.B("GetMasteries"))
                reply["UserMasteries"] = new JsonArray(a.Masteries.Select(m => (JsonNode)new JsonObject { ["OptionID"] = m.Key, ["XP"] = m.Value }).ToArray());
            if (r.B("GetAppointments"))
                reply["UserAppointments"] = new JsonArray(a.Appointments.Select(p => (JsonNode)new JsonObject
                {
                    ["UserAppointmentID"] = p.UserAppointmentID, ["AppointmentID"] = p.AppointmentID, ["ExtraOptionID"] = p.ExtraOptionID,
                    ["FinishDuration"] = Math.Max(0, (p.Finish - DateTime.UtcNow).TotalSeconds),
                }).ToArray());
            if (r.B("GetRecentRequests")) reply["UserRecentRequests"] = new JsonObject();
            if (r.B("GetStreamLockouts")) reply["UserStreamLockouts"] = new JsonArray();
            if (r.B("GetDisciplines"))
                reply["UserDisciplines"] = new JsonArray(a.Disciplines.Where(d => (DateTime)d["DisciplineEndDate"] > DateTime.UtcNow).Select(d => d.DeepClone()).ToArray());
            if (r.B("GetForgeLoadouts"))
                reply["UserForgeLoadouts"] = new JsonArray(a.Loadouts.Select(l => (JsonNode)new JsonObject { ["OptionID"] = l.Key, ["Loadout"] = l.Value }).ToArray());
            return reply;
        }

        // Settings and handle from the player; progression values only from the server agent.
        JsonObject Modify(Req r)
        {
            Account a = Acc(r);
            short before = Store.Level(a.XP, Store.Levels).Lvl;
            bool progression = r.S("XP") != null || r.S("Rating") != null;
            if (progression) ServerOnly(r);
            if (r.P.ContainsKey("AppSettings")) a.AppSettings = r.S("AppSettings");
            if (!string.IsNullOrEmpty(r.S("Handle"))) a.Handle = r.S("Handle");
            if (progression)
            {
                a.XP = r.I("XP", a.XP);
                a.XPCount = r.I("XPCount", a.XPCount);
                a.IgcCount = r.I("IgcCount", a.IgcCount);
                a.Rating = (short)r.I("Rating", a.Rating);
            }
            return new JsonObject { ["UserInfo"] = Store.Record(a), ["DidLevelUp"] = Store.Level(a.XP, Store.Levels).Lvl > before };
        }

        // Catalogue options that are not UserSettable keep count and unlock (purchase or reward only), but a boost may be saved with fewer copies (used);
        // the game server (server agent) saves its players' awards (achievements): one that unlocks a non-repeatable award pays its crystals once, as Grant
        // does offline (a repeatable award's are in the match's Igc); progress and data are saved.
        JsonObject SaveOptions(Req r)
        {
            Account a = Acc(r);
            JsonArray list = Parse(Program.Payload(r.S("UserOptions")))?.AsArray() ?? throw new ApiError(2, "Missing UserOptions");
            foreach (JsonNode n in list)
            {
                var sent = n.Deserialize<UserOpt>(new JsonSerializerOptions { IncludeFields = true });
                UserOpt u = a.Opt(sent.OptionID, sent.ParentOptionID, true);
                bool known = Store.Options.TryGetValue(sent.OptionID, out JsonObject o), award = known && r.Agent == "Server" && (string)o["Type"] == "achievement";
                if (!known || Store.Flag(o, "UserSettable") || award)
                {
                    if (award && sent.Unlocked && !u.Unlocked && !Store.Flag(o, "IsRepeatable")) Grant(a, sent.OptionID, sent.ParentOptionID, 1);
                    else if (sent.Unlocked && !u.Unlocked) u.DateObtained = DateTime.UtcNow;   // dated by the save that unlocks it, as Grant dates
                    u.Count = sent.Count;
                    u.Unlocked = sent.Unlocked;
                }
                else if ((string)o["Type"] == "boost" && sent.Count < u.Count) u.Count = sent.Count;   // copies used (fired in a match): the count goes down, never up
                // A mission saved as claimed (progress -1) pays its reward once per claim.
                if (o != null && (string)o["Type"] == "missions" && sent.Progress == -1f && u.Progress != -1f)
                    Grant(a, sent.OptionID, sent.ParentOptionID, 1);
                u.Progress = sent.Progress;
                u.Data = sent.Data;
            }
            return new JsonObject { ["UserOptions"] = Store.List(a.Options.Values) };
        }

        // A ban or mute on the account "id": the lobby sends it (server agent) for a room leaver, a client (user agent) from an
        // admin's chat box, taken only when its user token is a developer's or admin's, or the player's own (a leave during team
        // setup); the lobby reads it at the account's next login.
        JsonObject Discipline(Req r)
        {
            Account caller = Store.Accounts.Values.FirstOrDefault(a => !string.IsNullOrEmpty(a.Token) && a.Token == r.S("UserToken")), target = Acc(r);
            Require(r.Agent == "Server" || caller != null && (caller == target || Store.Developers.Contains(caller.PlatformUserID)), 9, "Only the server agent, an admin or the account's own player may do this");
            target.Disciplines.Add(new JsonObject
            {
                ["DisciplineAction"] = r.I("DisciplineAction"), ["DisciplineEndDate"] = DateTime.UtcNow.AddMinutes(r.I("BanTimeMinutes")),
                ["DisciplineMessage"] = r.S("BanMessage"),
            });
            return new JsonObject();
        }

        // Evolve: "combine" (extra, default 3) copies make one of the next "dragontier" option (by id), kept under the base option.
        JsonObject CombineTier(Req r)
        {
            Account a = Acc(r);
            int id = r.I("CombineTierOptionID"), parent = r.I("ParentOptionID");
            JsonObject o = Store.Option(id);
            int need = int.TryParse(Store.Extra(o, "combine"), out int c) ? c : 3;
            List<int> tiers = Store.Options.Values.Where(t => (string)t["Type"] == "dragontier").Select(t => Store.Num(t, "OptionID")).OrderBy(t => t).ToList();
            int index = parent > 0 ? tiers.IndexOf(id) + 1 : 0;
            Require(index < tiers.Count && (parent <= 0 || index > 0), 5, "No next tier for option " + id);
            UserOpt u = Owned(a, id, parent, need);
            JsonObject reply = Grant(a, tiers[index], parent > 0 ? parent : id, 1);   // a refused grant takes no copies
            reply["UserOptions"].AsArray().Add(Take(u, parent > 0 ? need : need - 1).ToJson());   // the evolved dragon keeps a copy of its base: it is picked with one
            return reply;
        }

        // ---- offline actions: match start/finish, achievements, honor, daily, tech combine, forge elements ----

        JsonObject OfflineAction(Req r)
        {
            Account a = Acc(r);
            var reply = new JsonObject { ["Igc"] = 0, ["XP"] = 0, ["UserOptions"] = new JsonArray() };
            double igcBefore = a.Igc;
            switch (r.I("oAction", -1))
            {
                case 0:
                    reply["MatchToken"] = a.MatchToken = Guid.NewGuid().ToString("N");
                    break;
                case 1:
                    Require(a.MatchToken != null && r.S("token") == a.MatchToken, 4, "No offline match started with this token");
                    a.MatchToken = null;
                    long matchId = Store.NextId();
                    int length = (int)float.Parse(r.S("elapsed") ?? "0", System.Globalization.CultureInfo.InvariantCulture), minutes = length / 60;
                    // The match's rewards as the end screen shows them: 5 XP a minute (10 at most) and 25 for a win; 4 crystals a minute (80 at most).
                    int xp = 5 * Math.Min(minutes, 10) + (r.B("won") ? 25 : 0), igc = Math.Min(4 * minutes, 80);
                    a.Matches.Add(new JsonObject
                    {
                        ["MatchID"] = matchId, ["TimeEnded"] = DateTime.UtcNow, ["MatchLength"] = length,
                        ["Team"] = 0, ["WinningTeam"] = r.B("won") ? 0 : 1, ["Score"] = r.I("score"), ["RewardOptionID"] = r.I("mark"), ["Xp"] = xp,
                        ["Team0Players"] = 1, ["Team1Players"] = 0,   // the player, the one human (the bots are not counted)
                    });
                    a.Stat("Matches", 1); a.Stat("Wins", r.B("won") ? 1 : 0); a.Stat("TotalScore", r.I("score"));
                    a.Igc += igc;
                    AddXp(a, xp);
                    foreach (string k in new[] { "ShipOptionID", "WeaponOptionID" })
                        if (r.I(k) > 0) a.Masteries[r.I(k)] = a.Masteries.GetValueOrDefault(r.I(k)) + xp;
                    reply["XP"] = xp;
                    if (Store.Options.ContainsKey(r.I("mark"))) Grant(a, r.I("mark"), 0, 1, reply);
                    a.Matches[^1]["Igc"] = (int)(a.Igc - igcBefore);
                    Console.WriteLine("match " + matchId + " saved for account " + a.Id + ": " + (r.B("won") ? "won" : "lost") + ", " + length + " s, " + xp + " XP, " + a.Matches[^1]["Igc"] + " crystals");
                    break;
                case 2:
                    // One achievement, or a batch {optionID: times}; a non-repeatable one pays once.
                    var batch = r.S("oBatch") != null
                        ? JsonNode.Parse(Program.Payload(r.S("oBatch"))).AsObject().ToDictionary(k => int.Parse(k.Key), k => (int)k.Value)
                        : new Dictionary<int, int> { [r.I("optionID")] = 1 };
                    foreach (var kv in batch)
                    {
                        JsonObject o = Store.Option(kv.Key);
                        bool repeatable = Store.Flag(o, "IsRepeatable");
                        if (!repeatable && a.Opt(kv.Key)?.Unlocked == true) continue;
                        a.Opt(kv.Key, 0, true).Progress = -1f;
                        Grant(a, kv.Key, 0, repeatable ? kv.Value : 1, reply);
                    }
                    break;
                case 3:
                    reply = ClaimMatch(a, r.L("matchID"), r.I("mark"), reply);
                    break;
                case 4:
                    Account target = Store.Account(r.L("targetAccountID"));
                    Require(target.Id != a.Id, 10, "Cannot honor yourself");
                    Grant(target, r.I("optionID"), 0, 1);
                    break;
                case 5:
                    Daily(a, r.I("optionID", -1), reply);
                    break;
                case 6:
                    // Three techs of one kind go in; the first's "next@ID" option (else a random option of that type) comes out when the appointment is finished.
                    int[] techs = { r.I("TechID0"), r.I("TechID1"), r.I("TechID2") };
                    foreach (var g in techs.GroupBy(t => t)) Owned(a, g.Key, 0, g.Count());
                    foreach (int t in techs) Take(a.Opt(t), 1);
                    string type = (string)Store.Option(techs[0])["Type"], next = Store.Option(techs[0])["Extras"]?.AsObject().Select(e => e.Key).FirstOrDefault(k => k.StartsWith("next@"));
                    int[] pool = next != null ? new[] { int.Parse(next.Substring(5)) } : Store.Options.Values.Where(o => (string)o["Type"] == type).Select(o => Store.Num(o, "OptionID")).ToArray();
                    a.Appointments.Add(new Appointment { UserAppointmentID = Store.NextId(), AppointmentID = 5, ExtraOptionID = pool[Random.Shared.Next(pool.Length)], Finish = DateTime.UtcNow });
                    break;
                case 7:
                    Appointment p = a.Appointments.FirstOrDefault(x => x.UserAppointmentID == r.L("TargetAccountID")) ?? throw new ApiError(10, "No such appointment");
                    Require(p.Finish <= DateTime.UtcNow, 10, "Appointment not finished");
                    a.Appointments.Remove(p);
                    Grant(a, p.ExtraOptionID, 0, 1, reply);
                    Console.WriteLine("combine finished for account " + a.Id + ": " + Store.Option(p.ExtraOptionID)["Name"]);
                    break;
                case 8:
                    Require(a.MatchToken != null && r.S("token") == a.MatchToken, 4, "No match started with this token");
                    Grant(a, r.I("optionID"), 0, 1, reply);
                    break;
                default:
                    throw new ApiError(2, "Unknown oAction " + r.S("oAction"));
            }
            if (r.I("oAction") != 3) reply["Igc"] = a.Igc - igcBefore;
            return reply;
        }

        // The reward the game server saved for this player in a match (IGC, XP, mastery), once, plus the chosen mark.
        JsonObject ClaimMatch(Account a, long matchId, int mark, JsonObject reply)
        {
            JsonObject match = Store.Matches.TryGetValue(matchId, out var m) ? m : throw new ApiError(10, "No saved match " + matchId);
            JsonObject player = match["Players"]?.AsArray().Select(p => p.AsObject()).FirstOrDefault(p => (long)p["ID"] == a.Id)
                ?? throw new ApiError(10, "Account was not in match " + matchId);
            Require(a.ClaimedMatches.Add(matchId), 10, "Match reward already claimed");
            int igc = Store.Num(player, "Igc"), xp = Store.Num(player, "Xp");
            a.Igc += igc;
            AddXp(a, xp);
            foreach (string k in new[] { "Ship", "Weapon" })
                if (Store.Num(player, k) > 0) a.Masteries[Store.Num(player, k)] = a.Masteries.GetValueOrDefault(Store.Num(player, k)) + xp;
            if (mark > 0 && Store.Options.ContainsKey(mark)) Grant(a, mark, 0, 1, reply);
            reply["Igc"] = igc;
            reply["XP"] = xp;
            Console.WriteLine("match " + matchId + " reward claimed by account " + a.Id + ": " + xp + " XP, " + igc + " crystals");
            return reply;
        }

        // One claim per UTC day: a daily option's reward of the day (extra "daily"), or the plain daily play; MatchToken's length = days in a row.
        void Daily(Account a, int optionId, JsonObject reply)
        {
            DateTime today = DateTime.UtcNow.Date;
            if (optionId > 0)
            {
                JsonObject o = Store.Option(optionId);
                UserOpt u = a.Opt(optionId, 0, true);
                JsonObject data = Parse(u.Data)?.AsObject() ?? new JsonObject();
                DateTime? last = (DateTime?)data["Last"];
                Require(last == null || last.Value.Date < today, 10, "Daily reward already claimed today");
                int days = last?.Date == today.AddDays(-1) ? Store.Num(data, "Days") + 1 : 1;
                JsonObject rewards = Parse(Store.Extra(o, "daily"))?["Rewards"]?.AsObject();
                Require(rewards != null && rewards.Count > 0, 5, "Option " + optionId + " has no daily rewards");
                JsonNode reward = rewards[(((days - 1) % rewards.Count) + 1).ToString()] ?? rewards.Last().Value;
                a.Igc += Store.Num(reward.AsObject(), "Count");   // the client's day reward is a crystal count
                u.Data = new JsonObject { ["Days"] = days, ["Last"] = DateTime.UtcNow }.ToJsonString();
                u.Unlocked = true;
                reply["UserOptions"].AsArray().Add(u.ToJson());
                reply["MatchToken"] = new string('*', days);
                return;
            }
            Require(a.LastDailyPlay == null || a.LastDailyPlay.Value.Date < today, 10, "Daily game already played today");
            a.DailyConsecutive = (short)(a.LastDailyPlay?.Date == today.AddDays(-1) ? a.DailyConsecutive + 1 : 1);
            a.LastDailyPlay = DateTime.UtcNow;
            // One die (a digit 0-5) per day in a row, up to the seven the client shows; a face under 5 pays face+1 crystals, a 5 pays 25.
            string dice = "";
            for (int i = 0; i < Math.Min((int)a.DailyConsecutive, 7); i++) dice += Random.Shared.Next(6);
            a.Igc += dice.Sum(c => c - '0' < 5 ? c - '0' + 1 : 25);
            reply["MatchToken"] = dice;
        }

        // ---- social ----

        JsonObject Friends(Req r)
        {
            Account a = Acc(r);
            return new JsonObject
            {
                ["FriendInfo"] = new JsonArray(a.Friends.Select(Store.Account).Select(f => (JsonNode)new JsonObject
                {
                    ["EndAccountID"] = f.Id, ["PlatformUserID"] = f.PlatformUserID, ["PlatformUserID2"] = f.PlatformUserID2, ["Handle"] = f.Handle,
                    ["Locale"] = f.Locale, ["ImageUrl"] = f.ImageUrl, ["IsAppUser"] = true, ["IsFriend"] = true, ["IsNeighborOnly"] = false,
                }).ToArray()),
            };
        }

        JsonObject Neighbor(Req r, bool add)
        {
            Account from = Store.ByPlatformId(r.S("SenderPlatformID")) ?? Acc(r);
            Account to = Store.ByPlatformId(r.S("ReceiverPlatformID")) ?? throw new ApiError(3, "No account for " + r.S("ReceiverPlatformID"));
            if (add) { from.Friends.Add(to.Id); to.Friends.Add(from.Id); }
            else { from.Friends.Remove(to.Id); to.Friends.Remove(from.Id); }
            return new JsonObject();
        }

        JsonObject GetSocial(Req r)
        {
            Account a = Acc(r);
            var list = a.Inbox.Where(s => r.S("RequestID") == null || (string)s["requestID"] == r.S("RequestID"));
            return new JsonObject { ["SocialRequests"] = new JsonArray(list.Select(s => s.DeepClone()).ToArray()) };
        }

        // Puts a request (invite, gift, help, ...) in the inbox of each addressed player (keys of Requests: platform ids).
        JsonObject LogSocial(Req r)
        {
            Account from = Store.ByPlatformId(r.S("PlayerID")) ?? throw new ApiError(3, "No account for " + r.S("PlayerID"));
            JsonObject to = Parse(r.S("Requests"))?.AsObject() ?? throw new ApiError(2, "Missing Requests");
            // A friend without an account gets it when the account is made (kept under the friend's platform id until then).
            foreach (var kv in to)
            {
                List<JsonObject> inbox = Store.ByPlatformId(kv.Key)?.Inbox ?? (Store.Held.TryGetValue(kv.Key, out var held) ? held : Store.Held[kv.Key] = new List<JsonObject>());
                inbox.Add(new JsonObject
                {
                    ["requestID"] = Store.NextId().ToString(), ["from"] = from.PlatformUserID, ["fromID"] = from.Id, ["title"] = r.S("Title"),
                    ["message"] = r.S("Message"), ["type"] = r.S("Type"), ["data"] = r.S("Data"), ["OptionID"] = r.I("OptionID"),
                });
            }
            return new JsonObject();
        }

        // Accepting takes the request's gift option (and an invite makes friends); AcceptAndSend sends the same back.
        JsonObject AcceptSocial(Req r)
        {
            Account a = Acc(r);
            JsonObject s = a.Inbox.FirstOrDefault(x => (string)x["requestID"] == r.S("RequestID")) ?? throw new ApiError(10, "No such request");
            a.Inbox.Remove(s);
            string action = r.S("sAction");
            if (action == "Ignore") return new JsonObject();
            Account sender = Store.Accounts.GetValueOrDefault((long)s["fromID"]);
            if ((string)s["type"] == "invite" && sender != null) { a.Friends.Add(sender.Id); sender.Friends.Add(a.Id); }
            JsonObject reply = Store.Options.ContainsKey(Store.Num(s, "OptionID")) ? Grant(a, Store.Num(s, "OptionID"), 0, 1) : new JsonObject();
            if (action == "AcceptAndSend" && sender != null)
            {
                var back = (JsonObject)s.DeepClone();
                back["requestID"] = Store.NextId().ToString();
                back["from"] = a.PlatformUserID;
                back["fromID"] = a.Id;
                sender.Inbox.Add(back);
            }
            return reply;
        }

        // ---- store ----

        // In-game currency only: IGC (IgcStore) or PC (PcStore) the account has. Real money is never paid here.
        JsonObject Purchase(Req r)
        {
            Account a = Authed(r);
            int id = r.I("OptionID"), parent = r.I("ParentOptionID");
            JsonObject o = Store.Option(id);
            UserOpt owned = a.Opt(id, parent);
            int max = Store.Num(o, "MaxCount");
            Require(max <= 0 || owned == null || owned.Count < max, 7, "Already owned: " + id);
            switch (r.S("pAgent"))
            {
                case "IgcStore":
                    int igc = Store.Num(o, "IgcCost");
                    Require(igc > 0, 5, "Option " + id + " is not sold for IGC");
                    Require(a.Igc >= igc, 6, "Not enough IGC: " + a.Igc + " < " + igc);
                    a.Igc -= igc;
                    break;
                case "PcStore":
                    double pc = Store.Flag(o, "IsOnSale") && (double?)o["PcSaleCost"] > 0 ? (double)o["PcSaleCost"] : Store.Num(o, "PcCost");
                    Require(pc > 0, 5, "Option " + id + " is not sold for PC");
                    Require(a.Pc >= pc, 6, "Not enough PC: " + a.Pc + " < " + pc);
                    a.Pc -= (float)pc;
                    break;
                default:
                    throw new ApiError(8, "Payment required: no real-money payment was made");
            }
            return Grant(a, id, parent, 1);
        }

        JsonObject Unpaid(Req r)
        {
            Acc(r);
            throw new ApiError(8, "Payment required: no real-money payment was made");
        }

        // Sells one back for the option's "sellback" extra in IGC.
        JsonObject Sellback(Req r)
        {
            Account a = Authed(r);
            int id = r.I("OptionID"), parent = r.I("ParentOptionID");
            Require(int.TryParse(Store.Extra(Store.Option(id), "sellback"), out int price), 5, "Option " + id + " cannot be sold back");
            UserOpt u = Take(Owned(a, id, parent), 1);
            a.Igc += price;
            return new JsonObject { ["UserOptions"] = new JsonArray(u.ToJson()), ["Transaction"] = new JsonObject { ["Unlocks"] = new JsonObject { [id.ToString()] = -1 } } };
        }

        JsonObject Use(Req r)
        {
            Account a = Authed(r);
            int id = r.I("OptionID"), parent = r.I("ParentOptionID");
            UserOpt u = Take(Owned(a, id, parent), 1);
            u.Progress = -3f;
            var reply = new JsonObject { ["UserOptions"] = new JsonArray(u.ToJson()), ["Transaction"] = null };
            // A pack gives what its "bundle" extra lists (after a '*' when there is one): "id" or "id@count" entries.
            string bundle = Store.Extra(Store.Option(id), "bundle");
            foreach (string entry in (bundle ?? "").Split('*').Last().Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] part = entry.Trim().Split('@');
                Grant(a, int.Parse(part[0]), 0, part.Length > 1 ? int.Parse(part[1]) : 1, reply);
            }
            return reply;
        }

        // ---- adventure: stage progress is kept in the stage option's data ({"Difficulty":[{"Stars","Chests","BestTimes"}]}) ----

        JsonObject StageOption(int act, int stage)
        {
            JsonObject actOption = Store.Options.Values.FirstOrDefault(o => (string)o["Type"] == "act" && Store.Extra(o, "act") == act.ToString())
                ?? throw new ApiError(5, "No act " + act);
            int actId = Store.Num(actOption, "OptionID");
            return Store.Options.Values.FirstOrDefault(o => (string)o["Type"] == "stage" && Store.Num(o, "ParentOptionID") == actId && Store.Extra(o, "stage") == stage.ToString())
                ?? throw new ApiError(5, "No stage " + act + "-" + stage);
        }

        (UserOpt u, JsonObject progress, JsonObject diff, int slot) Progress(Account a, JsonObject stage, Req r)
        {
            UserOpt u = a.Opt(Store.Num(stage, "OptionID"), Store.Num(stage, "ParentOptionID"), true);
            JsonObject progress = Parse(u.Data)?.AsObject();
            if (progress == null)
            {
                JsonNode Zeros() => new JsonArray(0, 0, 0, 0, 0);
                progress = new JsonObject { ["Difficulty"] = new JsonArray(Enumerable.Range(0, 3).Select(_ => (JsonNode)new JsonObject { ["Stars"] = Zeros(), ["Chests"] = Zeros(), ["BestTimes"] = Zeros() }).ToArray()) };
            }
            int d = r.I("difficulty"), slot = r.I("challenge");
            Require(d >= 0 && d < 3 && slot >= 0 && slot < 5, 2, "Bad difficulty or challenge");
            return (u, progress, progress["Difficulty"][d].AsObject(), slot);
        }

        static int Stars(JsonObject progress) => progress["Difficulty"].AsArray().Sum(d => d["Stars"].AsArray().Count(s => (int)s != 0));

        JsonObject StageComplete(Req r)
        {
            Account a = Acc(r);
            Require(a.MatchToken != null && r.S("token") == a.MatchToken, 4, "No match started with this token");
            JsonObject stage = StageOption(r.I("act"), r.I("stage"));
            var (u, progress, diff, slot) = Progress(a, stage, r);
            bool already = (int)diff["Stars"][slot] != 0;
            diff["Stars"][slot] = 1;
            u.Data = progress.ToJsonString();
            u.Unlocked = true;
            int igc = already ? 0 : Store.Num(stage, "IgcReward");
            a.Igc += igc;
            return new JsonObject { ["AlreadyComplete"] = already, ["IgcReward"] = igc, ["XpReward"] = 0, ["ExtraIgc"] = 0, ["ExtraRewards"] = new JsonArray(), ["UpdatedData"] = u.Data };
        }

        // A continue costs the PC price of the continue option (4513 in the client).
        JsonObject StageContinue(Req r)
        {
            Account a = Acc(r);
            StageOption(r.I("act"), r.I("stage"));
            int cost = Store.Num(Store.Option(4513), "PcCost");
            Require(a.Pc >= cost, 6, "Not enough PC for a continue");
            a.Pc -= cost;
            return new JsonObject();
        }

        // A completed challenge's chest opens once and gives the stage's "chest" extra options (comma list).
        JsonObject StageChest(Req r)
        {
            Account a = Acc(r);
            JsonObject stage = StageOption(r.I("act"), r.I("stage"));
            var (u, progress, diff, slot) = Progress(a, stage, r);
            Require((int)diff["Stars"][slot] != 0, 10, "Challenge not complete");
            var reply = new JsonObject { ["AlreadyOpened"] = (int)diff["Chests"][slot] != 0, ["RewardOptionIDs"] = new JsonArray() };
            if ((bool)reply["AlreadyOpened"]) return reply;
            diff["Chests"][slot] = 1;
            u.Data = progress.ToJsonString();
            foreach (string s in (Store.Extra(stage, "chest") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                Grant(a, int.Parse(s), 0, 1);
                reply["RewardOptionIDs"].AsArray().Add(int.Parse(s));
            }
            return reply;
        }

        JsonObject StageReward(Req r)
        {
            Account a = Acc(r);
            JsonObject stage = Store.Option(r.I("option"));
            UserOpt u = a.Opt(Store.Num(stage, "OptionID"), Store.Num(stage, "ParentOptionID"));
            var reply = new JsonObject { ["UserOptions"] = new JsonArray() };
            if (u != null && Parse(u.Data) is JsonObject p && Stars(p) > 0 && int.TryParse(Store.Extra(stage, "reward"), out int reward) && a.Opt(reward)?.Unlocked != true)
                Grant(a, reward, 0, 1, reply);
            return reply;
        }

        // An act's rewards "r1", "r2", ... come with 1, 2, ... stars over its stages.
        JsonObject ActReward(Req r)
        {
            Account a = Acc(r);
            int actId = r.I("actOptionID");
            JsonObject act = Store.Option(actId);
            int stars = a.Options.Values.Where(u => u.ParentOptionID == actId && Parse(u.Data) is JsonObject).Sum(u => Stars(Parse(u.Data).AsObject()));
            var reply = new JsonObject { ["UserOptions"] = new JsonArray() };
            for (int i = 1; i <= stars; i++)
                if (int.TryParse(Store.Extra(act, "r" + i), out int reward) && a.Opt(reward)?.Unlocked != true)
                    Grant(a, reward, 0, 1, reply);
            return reply;
        }

        // Ends a dragon's or weapon's adventure rest (its data: AdventureLastUsed, AdventureRestingFinished); "elapsed" only once the rest is over.
        JsonObject Awaken(Req r, bool elapsed)
        {
            Account a = Acc(r);
            int id = r.I("restingOptionID");
            UserOpt u = Owned(a, id, 0);
            JsonObject data = Parse(u.Data)?.AsObject() ?? new JsonObject();
            Require(!elapsed || data["AdventureRestingFinished"] == null || (DateTime)data["AdventureRestingFinished"] <= DateTime.UtcNow, 10, "Still resting");
            data["AdventureRestingFinished"] = DateTime.UtcNow;
            u.Data = data.ToJsonString();
            return new JsonObject { ["OptionIDAwoken"] = id };
        }

        // ---- forge ----

        JsonObject GetLoadout(Req r)
        {
            Account a = Acc(r);
            int id = r.I("optionID");
            return new JsonObject { ["OptionID"] = id, ["Loadout"] = a.Loadouts.GetValueOrDefault(id) };
        }

        // Changes an option's count by delta (forging spends with a negative delta); never below zero.
        JsonObject ForgeOption(Req r)
        {
            Account a = Acc(r);
            int id = r.I("optionID"), delta = r.I("delta");
            Store.Option(id);
            UserOpt u = a.Opt(id, 0, true);
            Require(u.Count + delta >= 0, 10, "Not enough of option " + id);
            u.Count += delta;
            u.Unlocked = u.Count > 0;
            u.Progress = -1f;
            if (r.S("extra") != null) u.Data = r.S("extra");
            return new JsonObject { ["NewCount"] = u.Count, ["UserOptions"] = new JsonArray(u.ToJson()) };
        }

        // Smelting melts one option into one forge ingot (option 4342 in the client).
        JsonObject Smelt(Req r)
        {
            Account a = Acc(r);
            UserOpt u = Take(Owned(a, r.I("optionIDToSmelt"), 0), 1);
            JsonObject reply = Grant(a, 4342, 0, 1);
            reply["UserOptions"].AsArray().Add(u.ToJson());
            return reply;
        }

        // ---- metrics and match records ----

        JsonObject StartMatch(Req r)
        {
            long id = Store.NextId();
            Store.Matches[id] = new JsonObject { ["MatchID"] = id, ["GameType"] = r.S("gameType"), ["MapID"] = r.I("mapID"), ["Started"] = DateTime.UtcNow };
            return new JsonObject { ["MatchID"] = id };
        }

        // The game server's match result: kept for the match page and rewards; each player's rating and history change.
        JsonObject SaveMatch(Req r)
        {
            ServerOnly(r);
            JsonObject match = Parse(r.S("match"))?.AsObject() ?? throw new ApiError(2, "Missing match");
            long id = (long)match["MatchID"];
            Require(Store.Matches.TryGetValue(id, out JsonObject started), 10, "Match " + id + " was not started");
            Require(started["Players"] == null, 10, "Match " + id + " already saved");
            foreach (var kv in match.ToList()) { match.Remove(kv.Key); started[kv.Key] = kv.Value; }
            started["TimeEnded"] = DateTime.UtcNow;
            foreach (JsonObject p in started["Players"].AsArray().Select(n => n.AsObject()))
            {
                if (Store.Flag(p, "IsBot") || !Store.Accounts.TryGetValue((long)p["ID"], out Account a)) continue;
                a.Rating = (short)(a.Rating + Store.Num(p, "RatingDelta"));
                bool won = Store.Num(p, "Team") == Store.Num(started, "WinningTeam");
                a.Stat("Matches", 1); a.Stat("Wins", won ? 1 : 0); a.Stat("TotalScore", Store.Num(p, "Score"));
                JsonObject metrics = p["Metrics"] as JsonObject;
                foreach (string k in new[] { "KillsPlayer", "KillsStructures", "KillsAI", "AssistsPlayer", "AssistsStructures", "AssistsAI", "DeathsPlayer", "DeathsStructures", "DeathsAI" })
                    if (metrics != null) a.Stat(k, Store.Num(metrics, k));
                a.Matches.Add(new JsonObject
                {
                    ["MatchID"] = id, ["TimeEnded"] = started["TimeEnded"].DeepClone(), ["MatchLength"] = Store.Num(started, "Length"), ["Team"] = Store.Num(p, "Team"),
                    ["WinningTeam"] = Store.Num(started, "WinningTeam"), ["Conceded"] = Store.Flag(started, "Conceded"), ["Score"] = Store.Num(p, "Score"), ["Igc"] = Store.Num(p, "Igc"),
                    ["Team0Players"] = started["Players"].AsArray().Count(x => Store.Num(x.AsObject(), "Team") == 0 && !Store.Flag(x.AsObject(), "IsBot")),   // humans: both teams' make it PvP
                    ["Team1Players"] = started["Players"].AsArray().Count(x => Store.Num(x.AsObject(), "Team") == 1 && !Store.Flag(x.AsObject(), "IsBot")),
                });
            }
            return new JsonObject();
        }

        JsonObject Report(Req r)
        {
            Store.Reports.Add(new JsonObject(r.P.Select(kv => new KeyValuePair<string, JsonNode>(kv.Key, kv.Value))) { ["Function"] = r.Path });
            return new JsonObject();
        }

        // ---- pages: shop details, stats, matches, achievements, leaderboard, free rotation ----

        JsonObject ShopDetail(Req r)
        {
            int only = r.I("optionID", -1);
            var details = Store.Options.Values.Where(o => only > 0 ? Store.Num(o, "OptionID") == only : (string)o["Type"] is "ship" or "weapon").Select(o => (JsonNode)new JsonObject
            {
                ["OptionID"] = Store.Num(o, "OptionID"), ["Name"] = (string)o["Name"], ["NamePart"] = (string)o["LongName"], ["Role"] = Store.Extra(o, "role"),
                ["ImageUrl"] = (string)o["ImageUrl"], ["ShortDescription"] = r.B("getText") ? Store.Extra(o, "short") : null,
                ["Description"] = r.B("getText") ? (string)o["Description"] : null,
            });
            return new JsonObject { ["Details"] = new JsonArray(details.ToArray()) };
        }

        JsonObject PlayerStats(Req r)
        {
            Account a = Acc(r);
            long S(string k) => a.Stats.GetValueOrDefault(k);
            var stats = new JsonObject { ["EndAccountID"] = a.Id };
            foreach (string k in new[] { "Matches", "Wins", "Leaves", "KillsPlayer", "KillsStructures", "KillsAI", "AssistsPlayer", "AssistsStructures", "AssistsAI", "DeathsPlayer", "DeathsStructures", "DeathsAI" })
                stats[k] = S(k);
            stats["TotalScore"] = S("TotalScore");
            stats["WinRatio"] = S("Matches") > 0 ? (double)S("Wins") / S("Matches") : 0;
            stats["AvgScore"] = S("Matches") > 0 ? (double)S("TotalScore") / S("Matches") : 0;
            stats["KdRatio"] = (double)S("KillsPlayer") / Math.Max(1, S("DeathsPlayer"));
            return new JsonObject { ["Stats"] = stats };
        }

        JsonObject PlayerMatches(Req r) =>
            new JsonObject { ["Matches"] = new JsonArray(Acc(r).Matches.AsEnumerable().Reverse().Select(m => m.DeepClone()).ToArray()) };

        JsonObject PlayerAchievements(Req r)
        {
            Account a = Acc(r);
            return new JsonObject
            {
                ["Achievements"] = new JsonArray(Store.Options.Values.Where(o => (string)o["Type"] == "achievement").Select(o =>
                {
                    UserOpt u = a.Opt(Store.Num(o, "OptionID"));
                    return (JsonNode)new JsonObject
                    {
                        ["OptionID"] = Store.Num(o, "OptionID"), ["IsUnlocked"] = u?.Unlocked == true, ["IsRepeatable"] = Store.Flag(o, "IsRepeatable"),
                        ["Unlocks"] = u?.Count ?? 0, ["Progress"] = u?.Progress ?? 0, ["DateObtained"] = u?.Unlocked == true ? u.DateObtained : null,
                    };
                }).ToArray()),
            };
        }

        JsonObject Match(Req r)
        {
            long id = r.L("matchID");
            JsonObject m = Store.Matches.TryGetValue(id, out var x) && x["Players"] != null ? x : Offline(id);
            JsonArray Team(int team) => new JsonArray(m["Players"].AsArray().Select(n => n.AsObject()).Where(p => Store.Num(p, "Team") == team).Select(p => (JsonNode)new JsonObject
            {
                ["Handle"] = (string)p["Handle"], ["MatchRank"] = Store.Num(p, "Rank"), ["Lvl"] = Store.Num(p, "Lvl"), ["Score"] = Store.Num(p, "Score"),
                ["KillsStructures"] = p["Metrics"] is JsonObject k ? Store.Num(k, "KillsStructures") : 0,
                ["KillsPlayer"] = p["Metrics"] is JsonObject k2 ? Store.Num(k2, "KillsPlayer") : 0,
                ["DeathsTotal"] = p["Metrics"] is JsonObject k3 ? Store.Num(k3, "DeathsPlayer") + Store.Num(k3, "DeathsStructures") + Store.Num(k3, "DeathsAI") : 0,
                ["ShipOptionID"] = Store.Num(p, "Ship"), ["WeaponOptionID"] = Store.Num(p, "Weapon"),
            }).ToArray());
            return new JsonObject
            {
                ["Match"] = new JsonObject { ["MatchID"] = id, ["TimeEnded"] = m["TimeEnded"]?.DeepClone(), ["MatchLength"] = Store.Num(m, "Length"), ["WinningTeam"] = Store.Num(m, "WinningTeam"), ["Conceded"] = Store.Flag(m, "Conceded") },
                ["Team0"] = Team(0), ["Team1"] = Team(1),
            };
        }

        // An offline match is kept in its player's history only: its details are its row's, the player alone on team 0.
        JsonObject Offline(long id)
        {
            foreach (Account a in Store.Accounts.Values)
                if (a.Matches.FirstOrDefault(h => (long)h["MatchID"] == id) is JsonObject row)
                    return new JsonObject
                    {
                        ["Length"] = Store.Num(row, "MatchLength"), ["WinningTeam"] = Store.Num(row, "WinningTeam"), ["TimeEnded"] = row["TimeEnded"].DeepClone(),
                        ["Players"] = new JsonArray(new JsonObject { ["Handle"] = a.Handle, ["Team"] = 0, ["Score"] = Store.Num(row, "Score") }),
                    };
            throw new ApiError(10, "No saved match " + id);
        }

        JsonObject Leaderboard(Req r)
        {
            int rank = 0;
            return new JsonObject
            {
                ["Leaders"] = new JsonArray(Store.Accounts.Values.OrderByDescending(a => a.Rating).ThenByDescending(a => a.XP).Take(100).Select(a => (JsonNode)new JsonObject
                {
                    ["Rank"] = ++rank, ["EndAccountID"] = a.Id, ["Handle"] = a.Handle, ["ImageUrl"] = a.ImageUrl, ["Lvl"] = Store.Level(a.XP, Store.Levels).Lvl, ["Rating"] = a.Rating,
                }).ToArray()),
            };
        }

        // The store's weekly lists, taken in turn by ISO week.
        JsonObject FreeRotation(Req r)
        {
            int n = Store.FreeRotation.Count, week = System.Globalization.ISOWeek.GetWeekOfYear(DateTime.UtcNow);
            return new JsonObject
            {
                ["ThisWeek"] = Store.Ints(n > 0 ? Store.FreeRotation[week % n] : new int[0]),
                ["LastWeek"] = Store.Ints(n > 0 ? Store.FreeRotation[(week + n - 1) % n] : new int[0]),
            };
        }
    }
}
