// Start program: the main menu's social pieces — friend rows' buttons, the send-request panel, inbox rows, the player report,
// the chat name options box — the Steam friends the launch names, a zone's achievement definitions with their banner, and the pre-match boosts
// (the menu's boost picker and the zone's boost loadouts, index for index), and the menu bar's gamepad navigation.
using UnityEngine;
using static SceneKit;
using static MenuPanels;
using Menu = MainMenuManager.Menu;
using Entry = MainMenuManager.PanelEntry;

public static class SocialScenes
{
    /// <summary>A Steam friend as the launch names it: "ID" or "ID:NAME", playing this game (--steam-friend) or not (--steam-friend-away).</summary>
    public static void SteamFriend(string arg, bool inGame = true)
    {
        string[] parts = arg.Split(new[] { ':' }, 2);
        ulong id = ulong.Parse(parts[0]);
        ManagedSteam.SteamFriends.FriendIDs.Add(id);
        if (inGame) ManagedSteam.SteamFriends.FriendGames[id] = new ManagedSteam.SteamTypes.AppID(ManagedSteam.SteamUtils.RunningAppID);
        if (parts.Length > 1) ManagedSteam.SteamFriends.PersonaNames[id] = parts[1];
    }

    /// <summary>A friend row: name, status and its invite-to-game, party, gift and endorsement buttons.</summary>
    public static void FriendRow(FriendItem f)
    {
        Add<UIListItemContainer>(f.gameObject);
        f.m_FriendName = Label("Name", f.gameObject); f.m_FriendStatus = Label("Status", f.gameObject);
        f.m_BtnAddFriend = Add<UIButton>(Obj("AddFriend", f.gameObject)); f.m_BtnParty = Add<UIButton>(Obj("Party", f.gameObject));
        f.m_BtnGift = Add<UIButton>(Obj("Gift", f.gameObject)); f.m_BtnRequest = Add<UIButton>(Obj("Request", f.gameObject));
    }

    /// <summary>Whether the player could press on an object: a friend row once it shows its friend online and free to invite (the lobby's status, asked every 10 s).</summary>
    public static bool InView(string name) => name != "FriendRow(Clone)" || GameObject.Find(name).GetComponent<FriendItem>() is FriendItem f && f.m_FriendName.Text.StartsWith(f.m_NamePrefixOnline);

    /// <summary>The inbox: its list with a row per request (title, message, accept and ignore) under a header per request type.</summary>
    public static void Inbox(GameObject p) => Add<PanelInbox>(p, i =>
    {
        i.m_InboxScrollList = Add<UIScrollList>(Obj("Requests", p));
        i.m_ItemHeader = PlayerLoop.MakePrefab("InboxHeader", h => { Add<UIListItemContainer>(h); Label("Title", h); });
        i.m_ItemGeneric = Prefab<InboxItemThumbnail>("InboxRow", r =>
        {
            Add<UIListItemContainer>(r.gameObject);
            r.m_Title = Label("Title", r.gameObject); r.m_Message = Label("Message", r.gameObject);
            r.m_AcceptButton = Add<UIButton>(Obj("Accept", r.gameObject)); r.m_IgnoreButton = Add<UIButton>(Obj("Ignore", r.gameObject));
        });
    });

    /// <summary>The player report box (the menu's, and the match HUD's for its scoreboard): it stays awake to hear "OpenPlayerReport" (from a
    /// report button), and sends the report with its reason.</summary>
    public static void Report(GameObject ui, string reasonEntry)
    {
        GameObject report = Obj("PlayerReport", ui);
        Add<UIPanel>(report);
        Add<PanelPlayerReport>(report, r =>
        {
            r.m_ReportType = PanelPlayerReport.ReportType.REPORT_PLAYER;
            r.m_SubtypeValues = new[] { "Cheating", "Abuse", "Leaving" };
            r.m_EditBox = Add<UITextField>(Obj("Message", report)); r.m_ReportedPlayerName = Label("Player", report); r.m_SubtypeLabel = Label("Reason", report);
            GameObject reasons = Obj("Reasons", report);
            r.m_SubtypeDropdownValues = new PanelPlayerReport.DropdownValues
            {
                m_DropdownSelectionText = Label("Selected", report), m_DropdownParent = reasons, m_DropdownPanelManager = Add<UIPanelManager>(reasons),
                m_DropdownEntryPrefab = Prefab<UIComboBoxEntry>(reasonEntry, e => { e.m_SelectMessage = "PlayerReportSubtypeEntrySelected"; Label("Text", e.gameObject); }),
            };
        });
    }

    public static void Build(MainMenuManager mm, GameObject ui)
    {
        Boosts(mm, ui);
        // Send a request (invite, gift, endorsement) to friends: the friends to pick from and the picked ones, the filter, the request's texts.
        Panel(mm, ui, Menu.SendRequest, false, p => Add<PanelSendRequest>(p, s =>
        {
            SendRequestItem Row(string name) => Prefab<SendRequestItem>(name, r =>
            {
                Add<UIListItemContainer>(r.gameObject);
                r.m_TargetName = Label("Name", r.gameObject); r.m_ListButton = Add<UIButton>(Obj("Pick", r.gameObject));
            });
            s.m_SourceList = Add<UIScrollList>(Obj("Friends", p)); s.m_SendList = Add<UIScrollList>(Obj("SendTo", p));
            s.m_SourceItemPrefab = Row("SendSource"); s.m_SendItemPrefab = Row("SendTarget");
            s.m_Prompt = Label("Prompt", p); s.m_Title = Label("Title", p); s.m_Message = Label("Message", p);
            s.m_SendButton = Add<UIButton>(Obj("Send", p)); s.m_CloseButton = Add<UIButton>(Obj("Close", p));
            s.m_FilterTextField = Add<UITextField>(Obj("Filter", p)); s.m_FilterAll = Add<UIRadioBtn>(Obj("FilterAll", p));
            s.m_FilterGameFriends = Add<UIRadioBtn>(Obj("FilterGameFriends", p));
        }));
        Report(ui, "ReasonEntry");
        // A chat name's options (invite to party, friend, ignore; the admin's mute, kick and ban): a box the menu makes on the first click.
        foreach (bool admin in new[] { false, true })
        {
            Menu menu = admin ? Menu.ChatOptionsAdmin : Menu.ChatOptions;
            UIPanel box = Prefab<UIPanel>("Panel" + menu, p => Add<TeamInviteMessageBox>(p.gameObject, b =>
            {
                p.deactivateAllOnDismiss = false;   // stays live when hidden, so a mute's delayed kick runs
                GameObject go = p.gameObject;
                b.AdminOnly = admin;
                b.m_PlayerToInvite = Label("Player", go);
                b.m_TextFieldReason = Add<UITextField>(Obj("Reason", go));
                b.m_BtnDuration_15min = Add<UIRadioBtn>(Obj("15min", go)); b.m_BtnDuration_1hr = Add<UIRadioBtn>(Obj("1hr", go)); b.m_BtnDuration_1day = Add<UIRadioBtn>(Obj("1day", go));
                b.m_BtnDuration_Indefinite = Add<UIRadioBtn>(Obj("Indefinite", go));
                b.m_BtnKick = Add<UIButton>(Obj("Kick", go)); b.m_BtnBan = Add<UIButton>(Obj("Ban", go));
            }));
            mm.m_UIPanels[(int)menu] = new Entry { label = menu.ToString(), prefabPanel = box, parentInScene = ui.transform };
        }
    }

    /// <summary>A zone's achievement definitions (one per achievement option of the backend's catalogue), the banner that shows an award, and the boosts.</summary>
    public static void Zone()
    {
        BoostList();
        Add<AchievementList>("AchievementList", l => l.m_AchievementList = new[]
        {
            Value<Achievement>(a => { a.m_Title = "Repeatable feat"; a.m_OptionIndex = (Constants.Achievements)5; a.m_AchievementType = Achievement.AchievementType.Kill; a.m_KillCount = 1; }),
            Value<Achievement>(a => { a.m_Title = "Fully operational"; a.m_OptionIndex = Constants.Achievements.FullyOperational; a.m_AchievementType = Achievement.AchievementType.Energy; a.m_EnergyMinPercent = 100f; a.m_EnergyTime = 20f; }),
            Value<Achievement>(a => { a.m_Title = "Clean finish"; a.m_OptionIndex = Constants.Achievements.CleanFinish; a.m_AchievementType = Achievement.AchievementType.MatchEnd; }),
            Value<Achievement>(a => { a.m_Title = "ATOM hound"; a.m_OptionIndex = Constants.Achievements.ATOMHound; a.m_AchievementType = Achievement.AchievementType.Deposit; a.m_DepositAmount = 300; }),
        });
        Add<AchievementManager>("AchievementBanner", m =>
        {
            m.m_MasterPanel = Add<UIPanel>(Obj("Banner", m.gameObject), p => p.deactivateAllOnDismiss = true);
            m.m_TextHeader = Label("Title", m.m_MasterPanel.gameObject); m.m_TextBangAmount = Label("Crystals", m.m_MasterPanel.gameObject);
            m.m_MasterPanel.gameObject.SetActive(false);
        });
    }

    // The boosts of the backend's catalogue (options 1220, 1221): the menu lists them by these indices, the zone equips the loadout of the same index.
    static readonly int[] BoostOptions = { 1220, 1221 };

    /// <summary>The menu's boosts: the list the picker asks (awake all along) and the boost picker, a thumbnail per boost with its count, buy and pick.</summary>
    public static void Boosts(MainMenuManager mm, GameObject ui)
    {
        Add<BoostListUI>(Obj("BoostListUI", ui), l => l.m_BoostInfo = System.Array.ConvertAll(BoostOptions, id => Value<BoostListUI.SBoostInfo>(b => b.optionID = id)));
        PanelBoostThumbnail thumb = Prefab<PanelBoostThumbnail>("BoostThumb", t =>
        {
            t.buttonMain = Add<UIButton>(Obj("Pick", t.gameObject), b => { b.scriptWithMethodToInvoke = t; b.methodToInvoke = "OnBoostClicked"; }); t.textSelectedSlotNumber = Label("Count", t.gameObject);
            t.m_BoostDescriptionText = Label("Description", t.gameObject); t.m_BuyCostText = Label("Cost", t.gameObject);
            t.m_BuyButton = Add<UIButton>(Obj("Buy", t.gameObject), b => { b.scriptWithMethodToInvoke = t; b.methodToInvoke = "OnBuyButtonPressed"; }).gameObject;
        });
        // One list for the menu bar's boosts and the pre-room's, awake out of view: it hears the pre-room's join and fills both slots, once, from the boosts owned (DoAutoSelectBoost).
        Add<PrefabLoaderButton>(Obj("ButtonBoostSelector", ui), b => b.m_MenuToLoadOnPress = Menu.BoostSelector);
        Panel(mm, ui, Menu.BoostSelect, false, p =>
        {
            p.SetActive(true);
            p.GetComponent<UIPanel>().deactivateAllOnDismiss = false;
            HudScenes.Track(p.GetComponent<UIPanel>());   // its thumbnails pressed only while it is in view
            UIScrollList list = Add<UIScrollList>(Obj("List", p));   // the grid is the list's item: its thumbnails lie under the list, which a rebuild clears
            Add<BoostThumbnailContainer>(Obj("Grid", list.gameObject), c => { c.m_ScrollList = list; c.m_ThumbnailsPerRow = 4; c.m_ThumbnailPrefab = thumb; });
        });
        mm.m_UIPanels[(int)Menu.BoostSelector] = mm.m_UIPanels[(int)Menu.BoostSelect];
    }

    /// <summary>The zone's boost loadouts, by the menu's boost index: a healing draught and a cooldown charm, each with its perk (its option, consumable:
    /// a use spends one copy).</summary>
    public static void BoostList() => Add<BoostList>("BoostList", l => l.m_Boosts = new Loadout[]
    {
        Prefab<LoadoutHeal>("BoostHeal", h => { h.m_DisplayName = "Healing draught"; h.m_EnergyHealType = EnergyPool.Type.HEALTH; h.m_PercentageHeal = 0.25f; BoostPerk(h, 0); }),
        Prefab<LoadoutCooldown>("BoostCooldown", c => { c.m_DisplayName = "Cooldown charm"; BoostPerk(c, 1); }),
    });
    static void BoostPerk(Loadout l, int index) => Add<Perk>(l.gameObject, k => { k.m_OptionID = BoostOptions[index]; k.m_IsConsumable = true; });

    /// <summary>Gamepad navigation of the menu bar: the manager, and on each menu bar button its button (the press) and its compass, linked left to right.</summary>
    public static void Gamepad(GameObject ui)
    {
        Add<UIGamepadManager>(Obj("UIGamepadManager", ui));
        UIGamepadCompass previous = null;
        foreach (Transform child in ui.transform)
        {
            PrefabLoaderButton bar = child.GetComponent<PrefabLoaderButton>();
            if (bar == null) continue;
            Add<UIButton>(child.gameObject, b => { b.scriptWithMethodToInvoke = bar; b.methodToInvoke = "OnPress"; });
            UIGamepadCompass compass = Add<UIGamepadCompass>(child.gameObject, c => c.startHovered = previous == null);
            if (previous != null) previous.nextRight = child.gameObject;
            previous = compass;
        }
    }

    /// <summary>The player's gamepad as the start program's --press gives it: "AXIS=VALUE" flicks a stick axis, "BUTTON" presses a button, each for a few frames.</summary>
    public static void Pad(string press)
    {
        string[] axis = press.Split('=');
        if (axis.Length == 2) Input.SetAxis(axis[0], float.Parse(axis[1], System.Globalization.CultureInfo.InvariantCulture));
        else Input.SetButton(press, true);
        PlayerLoop.RunFrames(3);
        if (axis.Length == 2) Input.SetAxis(axis[0], 0f);
        else Input.SetButton(press, false);
    }

    static string s_Hovered, s_Banner, s_Boosts, s_SendRows;
    static readonly System.Collections.Generic.HashSet<TeamInviteMessageBox> s_ChatOptions = new System.Collections.Generic.HashSet<TeamInviteMessageBox>();
    static readonly System.Collections.Generic.HashSet<ChatLineContainer> s_ChatLines = new System.Collections.Generic.HashSet<ChatLineContainer>();

    /// <summary>What the player sees of these parts, printed when it changes: the menu bar's button under the gamepad's focus, an achievement's banner,
    /// a chat name's options box as it comes in, the send-request panel's friends and those picked, a chat panel's line as it comes in or, come while the panel was out, when it is brought in (as the line shows it, masked by the profanity filter),
    /// the act map's lists, the match history's rows, the boosts in the local ship's boost slots.</summary>
    public static void Show()
    {
        AdventureScenes.Show();
        ProfilePanels.Show();
        PanelSendRequest send = Object.FindObjectOfType<PanelSendRequest>();
        string Rows(UIScrollList list) => string.Join(", ", System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, list.Count), i => list.GetItem(i).gameObject.GetComponent<SendRequestItem>().m_TargetName.Text.Trim()));
        string rows = send != null && send.gameObject.activeInHierarchy ? Rows(send.m_SourceList) + "; send to " + Rows(send.m_SendList) : null;
        if (rows != s_SendRows && (s_SendRows = rows) != null) System.Console.WriteLine("[panel] PanelSendRequest Friends " + rows);
        foreach (ChatLog log in System.Array.FindAll(Object.FindObjectsOfType<ChatLog>(), l => l.m_ChatScrollList.gameObject.activeInHierarchy))
            for (int i = log.m_ChatScrollList.Count - 1; i >= 0; i--)
                if (log.m_ChatScrollList.GetItem(i) is ChatLineContainer line && s_ChatLines.Add(line))
                    System.Console.WriteLine("[panel] " + log.m_ChatScrollList.transform.parent.name + " Line " + System.Text.RegularExpressions.Regex.Replace(line.myText.Text, @"\[#\w+#\]", ""));
        // The first click on a name makes the box and brings it in; each later click brings it in again.
        foreach (TeamInviteMessageBox box in Object.FindObjectsOfType<TeamInviteMessageBox>())
            if (s_ChatOptions.Add(box))
            {
                System.Action options = () => System.Console.WriteLine("[panel] " + box.name + " Player " + box.m_PlayerToInvite.Text);
                options();
                box.GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionStartDelegate(t => options());
            }
        InputHandler hand = Object.FindObjectOfType<InputHandler>();
        Hardpoints ship = hand != null && hand.m_GameObjectToControl != null ? hand.m_GameObjectToControl.GetComponent<Hardpoints>() : null;
        string boosts = ship == null ? null : string.Join(", ", System.Array.ConvertAll(new[] { Hardpoints.BoostSlot.First, Hardpoints.BoostSlot.Second },
            slot => ship.GetLoadout((int)slot) is Loadout l && l != null ? l.m_DisplayName : "-"));
        if (boosts != s_Boosts && (s_Boosts = boosts) != null) System.Console.WriteLine("[boost] slots " + boosts);
        UIGamepadCompass over = System.Array.Find(Object.FindObjectsOfType<UIGamepadCompass>(), c => c.GetComponent<UIButton>()?.controlState == UIButton.CONTROL_STATE.OVER);
        if (over != null && over.name != s_Hovered) System.Console.WriteLine("[gamepad] focus " + (s_Hovered = over.name));
        AchievementManager banner = Object.FindObjectOfType<AchievementManager>();
        string shown = banner != null && banner.m_MasterPanel.gameObject.activeInHierarchy ? banner.m_TextHeader.Text + " +" + banner.m_TextBangAmount.Text : null;
        if (shown != s_Banner && (s_Banner = shown) != null) System.Console.WriteLine("[achievement] " + shown);
    }
}
