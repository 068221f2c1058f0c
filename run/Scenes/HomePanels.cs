// Start program: the main menu's home panels — featured news, the daily rewards calendar, the mission icon and dialog, and the post-login popups.
using UnityEngine;
using static SceneKit;
using static MenuPanels;
using Menu = MainMenuManager.Menu;

public static class HomePanels
{
    public static void Build(MainMenuManager mm, GameObject ui)
    {
        // News (the home screen): one page cycles through the featured items; its buy buttons show the linked option's prices.
        Panel(mm, ui, Menu.HomeScreen, false, p => Add<PanelNews>(p, n =>
        {
            n.m_PageNumber = Label("PageNumber", p);
            GameObject page = Obj("Page", p);
            Add<UIPanel>(page);
            n.m_PageTemplate = Add<PanelNewsPage>(page, g =>
            {
                g.m_NewsTitle = Label("Title", page); g.m_NewsSummary = Label("Summary", page); g.m_NewsText = Label("Text", page);
                g.m_MainButton = Add<UIButton>(Obj("Main", page));
                g.m_BuyButtonIgc = PriceButton("BuyIgc", page); g.m_BuyButtonPc = PriceButton("BuyPc", page); g.m_BuyButtonIap = PriceButton("BuyIap", page);
            });
            Add<UIButton>(Obj("Next", p), b => { b.scriptWithMethodToInvoke = n; b.methodToInvoke = "Next"; });
        }));
        // Daily rewards: a day panel per reward of the daily option (the menu's m_DailyRewardOptionID); the claim button shows while a claim is open.
        Panel(mm, ui, Menu.Daily, true, p => Add<PanelDailyCalendar>(p, c =>
        {
            c.m_RewardsOptionID = mm.m_DailyRewardOptionID;
            c.m_DayPanels = new PanelDailyCalendarDay[7];
            for (int i = 0; i < c.m_DayPanels.Length; i++)
            {
                GameObject day = Obj("Day" + (i + 1), p);
                c.m_DayPanels[i] = Add<PanelDailyCalendarDay>(day, d =>
                {
                    d.m_DayNumber = Label("Day", day); d.m_Amount = Label("Amount", day);
                    d.m_Border = Add<PackedSprite>(Obj("Border", day)); d.m_Overlay = Add<PackedSprite>(Obj("Overlay", day));
                });
            }
            GameObject claim = Obj("Claim", p);
            Add<UIButton>(claim, b => { b.scriptWithMethodToInvoke = c; b.methodToInvoke = "OnClaim"; });
            c.m_TimerText = Label("Timer", p);
            c.m_ShowForClaim = new[] { claim };
            c.m_HideForClaim = new[] { c.m_TimerText.gameObject };
        }));
        // Missions: the icon (shown while there is a mission) opens the dialog; claim and skip buttons.
        GameObject icon = Obj("ButtonMission", ui);
        Add<UIButton>(icon);
        Add<MissionManager>(Obj("MissionManager", ui), m => { m.m_Icon = icon; m.m_IconAttention = Obj("MissionAttention", icon); });
        Panel(mm, ui, Menu.MissionDialog, false, p => Add<MissionDialog>(p, d =>
        {
            d.m_HeaderText = Label("Header", p); d.m_MissionText = Label("Mission", p); d.m_RewardText = Label("Reward", p);
            d.m_ClaimButton = Add<UIButton>(Obj("Claim", p)); d.m_SkipButton = Add<UIButton>(Obj("Skip", p)); d.m_SkipCostText = Label("SkipCost", p);
            d.m_ProgressHeaderText = Label("ProgressHeader", p); d.m_ProgressText = Label("Progress", p);
            // Once in, it prints what it shows: the mission's title and text, its progress (a mission of several steps) and whether its reward is claimable.
            p.GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionEndDelegate(t => System.Console.WriteLine("[panel] PanelMissionDialog "
                + d.m_HeaderText.Text + ": " + d.m_MissionText.Text + (d.m_ProgressText.gameObject.activeSelf ? " " + d.m_ProgressText.Text : "") + (d.m_ClaimButton.gameObject.activeSelf ? " [Claim]" : "")));
        }));
        // Post-login popups: the director picks at most one on each return to the menu; the panels it opens.
        Add<PopupDirector>(Obj("PopupDirector", ui));
        foreach (Menu popup in new[] { Menu.AdvTutorialComplete, Menu.BasicTutorialComplete, Menu.NonPremiumSaleSplash })
            Panel(mm, ui, popup, false, p => Label("Text", p));
        // The level-up popup stays awake out of view: its DisplayLevelPrefab hears the director's LevelUpdated (and the user info's refreshes) and, at a
        // level above the one it last knew, shows that level's info (a label per level, 0-30) and brings the panel in; Close dismisses it.
        Panel(mm, ui, Menu.LevelUp, false, p =>
        {
            p.SetActive(true);
            p.GetComponent<UIPanel>().deactivateAllOnDismiss = false;
            Add<DisplayLevelPrefab>(p, d =>
            {
                d.LevelInfoPrefabList = new GameObject[31];
                for (int i = 0; i < d.LevelInfoPrefabList.Length; i++) { int level = i; d.LevelInfoPrefabList[i] = Add<SpriteText>(Obj("Level" + i, p), l => l.Text = "Level " + level).gameObject; }
                Add<UIButton>(Obj("Close", p), b => { b.scriptWithMethodToInvoke = d; b.methodToInvoke = "ClosePanel"; });
            });
            // Once in, it prints the level it shows.
            p.GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionEndDelegate(t => System.Console.WriteLine("[panel] PanelLevelUp "
                + string.Join(", ", System.Array.ConvertAll(System.Array.FindAll(p.GetComponentsInChildren<SpriteText>(), l => !l.IsHidden()), l => l.Text))));
        });
        Panel(mm, ui, Menu.SurfaceNewRotation, false, p => Add<SurfaceNewRotation>(p));
    }

    // A buy button with its price label.
    static UIButton PriceButton(string name, GameObject parent)
    {
        UIButton b = Add<UIButton>(Obj(name, parent));
        Label("Price", b.gameObject);
        return b;
    }
}
