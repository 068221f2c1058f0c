// Start program: the main menu's panels as the "UI - Main Menu" scene holds them — one hidden panel per menu entry, with the game's panel scripts.
using System;
using UnityEngine;
using static SceneKit;
using Menu = MainMenuManager.Menu;
using Entry = MainMenuManager.PanelEntry;

public static class MenuPanels
{
    public static void Build(MainMenuManager mm, GameObject ui)
    {
        Add<UIManager>("UIManager");   // EZ GUI's input focus
        // The menu's managers stay awake behind the panels: chat lines, friends' status and the forge loadout come in at any time.
        GameObject managers = Obj("Managers", ui);
        Add<ChatManager>(managers);
        Add<FriendsManager>(managers);
        Add<ForgeManager>(managers, f => f.m_ForgeDefinition = ForgeScenes.Definition(managers));
        // The store: a tab per shop page (opened by name), each page a thumbnail list of its option type; the crystal balance.
        Panel(mm, ui, Menu.Shop, true, p =>
        {
            Add<PanelStore>(p);
            StoreItemThumbnail thumb = Prefab<StoreItemThumbnail>("StoreThumbnail", t => { t.textName = Label("Name", t.gameObject); t.buttonBuyIGC = Add<UIButton>(Obj("BuyIgc", t.gameObject)); StorePanels.Thumbnail(t); });
            foreach (var (tab, type) in new[] { ("Button - Dragons", "ship"), ("Button - Weapons", "weapon"), ("Button - Skins", "skin"), ("Button - Avatar", "avatar"),
                ("Button - Packs", "pack"), ("Button - Runes", "tech"), ("Button - Forge", "forge") })
            {
                GameObject page = Obj(tab, p);
                Add<UIPanelTab>(page);
                Add<StoreItemThumbnailContainer>(page, c => { c.m_Categories = new[] { type }; c.m_ThumbnailPrefab = thumb; c.m_ScrollList = Add<UIScrollList>(Obj("List", page)); });
            }
            Add<CurrencyListener>(Label("Crystals", p).gameObject, c => c.m_Type = CurrencyListener.Type.IGC);
        });
        // The purchase box, a prefab the menu makes on the first buy: price texts, a part per currency, its buttons.
        UIPanel purchase = Prefab<UIPanel>("PurchaseDialog", PurchaseDialog);
        mm.m_UIPanels[(int)Menu.Purchase] = new Entry { label = "Purchase", prefabPanel = purchase, parentInScene = ui.transform };
        // The commander (profile): name, rating, match stats and the achievements (the catalogue and the player's list).
        Panel(mm, ui, Menu.Lord, true, p => Add<PanelLord>(Add<AchievementList>(p).gameObject, l =>
        {
            l.m_UsernameSpriteText = Label("Name", p); l.m_Rating = Label("Rating", p);
            l.m_Wins = Label("Wins", p); l.m_KDR = Label("KDR", p); l.m_Score = Label("Score", p);
            l.m_AchievementScrollList = Add<UIScrollList>(Obj("Achievements", p));
            l.m_AchievementThumbnailPrefab = Prefab<AchievementThumbnail>("AchievementThumbnail", t =>
            {
                GameObject go = t.gameObject;
                Add<UIListItemContainer>(go); t.textTitle = Label("Title", go);
                // What shows one done: the date it was won, how often (a repeatable one), its progress toward the goal as text and bar.
                t.textUnlockedOn = Label("UnlockedOn", go); t.textUnlockCount = Label("UnlockCount", go); t.textProgress = Label("Progress", go); t.pbProgress = Add<UIProgressBar>(Obj("ProgressBar", go));
            });
            ProfilePanels.Lord(l, p);
        }));
        // Runes: the page name, the rune list and the combiner's before/during parts; ops (the lobby's spell pick) beside it.
        Panel(mm, ui, Menu.Tech, true, p =>
        {
            Add<PanelTech>(p, t =>
            {
                t.m_PageNumberTextOnly = Label("PageName", p); t.m_TechScrollList = Add<UIScrollList>(Obj("Runes", p));
                t.m_PreCombineObjects = Obj("PreCombine", p); t.m_MidCombineObjects = Obj("MidCombine", p);
                t.m_BtnStartCombine = Add<UIButton>(Obj("StartCombine", t.m_PreCombineObjects)); t.m_BtnFinishCombine = Add<UIButton>(Obj("FinishCombine", t.m_MidCombineObjects));
                RunePanels.Tech(t, p);
            });
        });
        Panel(mm, ui, Menu.OpSelect, false, p => Add<PanelOps>(p));
        // The forge: the visit notice and the definition's elements with their locked/unlocked/forging/forged looks, and a weapon thumbnail per weapon whose Forge button opens its forge zone.
        Panel(mm, ui, Menu.Forge, true, p =>
        {
            Add<ForgeUpdateNotification>(p);
            ForgeScenes.Elements(p, managers.GetComponent<ForgeDefinition>());
            PlayerShipList ships = UnityEngine.Object.FindObjectOfType<PlayerShipList>();
            if (ships != null) LobbyScenes.Thumbnails(p, PanelShipThumbnail.Type.WEAPON, "Weapon", ships.m_WeaponPrefabs);
        });
        // Friends (the team page): the list of friend rows.
        Panel(mm, ui, Menu.Team, true, p =>
        {
            Add<PanelTeam>(p);
            FriendItem row = Prefab<FriendItem>("FriendRow", SocialScenes.FriendRow);
            Add<FriendItemListGenerator>(Obj("Friends", p), l => { l._ScrollList = Add<UIScrollList>(Obj("List", l.gameObject)); l._FriendItemPrefab = row; });
        });
        Panel(mm, ui, Menu.Inbox, false, SocialScenes.Inbox);
        // Chat: the log of lines and the input field. The log stays awake behind the panels with the managers (lines come in from login on,
        // the lobby's replay of recent lines first) and fills the panel's list, shown when the panel is brought in; in a room it hides the language filter.
        Panel(mm, ui, Menu.Chat, true, p =>
        {
            ChatLineContainer line = Prefab<ChatLineContainer>("ChatLine", c => c.myText = Label("Text", c.gameObject));
            Add<ChatLog>(Obj("ChatLog", managers), l => { l.m_ChatScrollList = Add<UIScrollList>(Obj("Lines", p)); l.chatLineContainerPrefab = line; l.languageFilterButton = Obj("LanguageFilter", p); });
            GameObject input = Obj("InputPanel", p);
            Add<ChatInputField>(p, c => { c.myTextFieldChatInput = Add<UITextField>(Obj("Input", input)); c.myPanel = Add<UIPanel>(input); });
        });
        Panel(mm, ui, Menu.Stats, true, p => Add<PanelStatsLeaderboard>(p, l =>
        {
            l.m_ScrollList = Add<UIScrollList>(Obj("Leaders", p));
            l.m_ListEntryPrefab = Prefab<LeaderboardEntry>("Leader", e => { Add<UIListItemContainer>(e.gameObject); e.m_Rank = Label("Rank", e.gameObject); e.m_Handle = Label("Handle", e.gameObject); e.m_Rating = Label("Rating", e.gameObject); });
        }));
        // Adventure: the world map's act buttons, an act's stages, a stage's challenges (run/Scenes/AdventureScenes.cs).
        Panel(mm, ui, Menu.Adventure, true, p => AdventureScenes.Map(mm, p));
        // Options: the mute, music and VSync toggles and the close button call the panel's methods, the quality slider sets the render quality;
        // the start program prints the controls once the panel is in (on, off and the quality level).
        Panel(mm, ui, Menu.Options, false, p => Add<PanelOptions>(p, o =>
        {
            o.m_ButtonMuteAudio = Toggle(p, "MuteAudio", o, "OnToggleAudioMute"); o.m_ButtonMuteMusic = Toggle(p, "MuteMusic", o, "OnToggleMusicMute");
            o.m_ButtonVSync = Toggle(p, "VSync", o, "OnToggleVSync");
            o.m_TextUID = Label("UID", p);
            Add<UIButton>(Obj("Close", p), b => { b.scriptWithMethodToInvoke = o; b.methodToInvoke = "OnToggleOptionsPanel"; });
            GameObject quality = Obj("Quality", p);
            Add<UISlider>(quality);
            Add<RenderQualitySlider>(quality);
            ControlScenes.Rebind(mm, ui, o);
            p.GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionEndDelegate(t => Console.WriteLine("[panel] PanelOptions audio "
                + On(o.m_ButtonMuteAudio) + " music " + On(o.m_ButtonMuteMusic) + " vsync " + On(o.m_ButtonVSync) + " quality " + QualitySettings.GetQualityLevel()));
        }));
        HomePanels.Build(mm, ui);
        StorePanels.Build(mm, ui);
        SocialScenes.Build(mm, ui);
        SocialScenes.Gamepad(ui);   // after every menu bar button is made
        LoadingScenes.Battle(mm);
        BoxScenes.Menu(mm, ui);
        DragonPanels.Build(mm, ui);
    }

    public static SpriteText Label(string name, GameObject parent) => Add<SpriteText>(Obj(name, parent));

    static UIStateToggleBtn Toggle(GameObject parent, string name, MonoBehaviour script, string method) =>
        Add<UIStateToggleBtn>(Obj(name, parent), b => { b.scriptWithMethodToInvoke = script; b.methodToInvoke = method; });

    static string On(UIStateToggleBtn toggle) => toggle.StateNum == 1 ? "on" : "off";

    /// <summary>The purchase box on its panel: price texts, a part per currency, its buttons.</summary>
    public static void PurchaseDialog(UIPanel p) => Add<PurchaseDialogListener>(p.gameObject, d =>
    {
        GameObject go = p.gameObject;
        d._itemNameText = Label("Name", go); d._igcAmountText = Label("Igc", go); d._pcAmountText = Label("Pc", go);
        d._panelBuyWithIgc = Add<UIPanel>(Obj("WithIgc", go), x => x.deactivateAllOnDismiss = true); d._panelBuyWithPc = Add<UIPanel>(Obj("WithPc", go), x => x.deactivateAllOnDismiss = true);
        d._buttonBuyWithIgc = Add<UIButton>(Obj("BuyWithIgc", d._panelBuyWithIgc.gameObject)); d._buttonBuyWithPc = Add<UIButton>(Obj("BuyWithPc", d._panelBuyWithPc.gameObject));
        d._buttonCancel = Add<UIButton>(Obj("Cancel", go));
        StorePanels.Purchase(d);
    });

    public static T Prefab<T>(string name, Action<T> build) where T : Component
    {
        T c = null;
        PlayerLoop.MakePrefab(name, go => build(c = Add<T>(go)));
        return c;
    }

    public static void Panel(MainMenuManager mm, GameObject ui, Menu menu, bool main, Action<GameObject> fill)
    {
        GameObject go = Obj("Panel" + menu, ui);
        go.SetActive(false);   // out of view until brought in, and again when dismissed
        UIPanel panel = Add<UIPanel>(go, x => x.deactivateAllOnDismiss = true);
        fill(go);
        mm.m_UIPanels[(int)menu] = new Entry { label = menu.ToString(), scenePanel = panel, type = main ? Entry.Type.MAIN_PANEL : Entry.Type.POPUP };
        // The menu bar's button that opens it (a press: Button<Menu>.OnPress).
        Add<PrefabLoaderButton>(Obj("Button" + menu, ui), b => b.m_MenuToLoadOnPress = menu);
    }
}
