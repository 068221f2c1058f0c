// Job 7: main-menu navigation (tabs, main panels, popups) and message boxes made from prefabs.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Menu = MainMenuManager.Menu;
using Entry = MainMenuManager.PanelEntry;

// The script a message-box prefab carries in these tests: it keeps what the menu manager sends it.
public class BootBoxRecorder : MonoBehaviour
{
    public List<string> Got = new List<string>();
    public MonoBehaviour Who;
    public string Yes;
    void OnEnable() => Messenger<string, MonoBehaviour, string, string, string, string>.AddListener(gameObject, "MessageBoxCustom",
        (ref string id, ref MonoBehaviour who, ref string yes, ref string no, ref string text, ref string buttons) =>
        { if (id == name) { Got.Add(yes + "|" + text + "|" + buttons); Who = who; Yes = yes; } });
}

[Collection("Engine")]
public class BootMenuTests : BootTest
{
    internal static UIPanel Panel(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        var p = go.AddComponent<UIPanel>();
        p.deactivateAllOnDismiss = true;
        go.SetActive(false);
        return p;
    }

    // The main-menu scene's manager with the given panel entries.
    internal static MainMenuManager MainMenu(params (Menu menu, Entry entry)[] entries)
    {
        var go = new GameObject("MainMenu");
        go.SetActive(false);
        var mm = go.AddComponent<MainMenuManager>();
        mm.m_SpecialOfferPlatforms = new PlatformExtraInfo.Platform[0];
        mm.m_ExcludeInboxFor = new PlatformExtraInfo.Platform[0];
        mm.m_ShowNewsAtStart = mm.m_ShowInboxAtStart = mm.m_ShowDailyAtStart = MainMenuManager.ShowAtStart.NEVER;
        foreach (var e in entries) mm.m_UIPanels[(int)e.menu] = e.entry;
        go.SetActive(true);
        return mm;
    }

    static void Show(Menu m) => Messenger<Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref m);

    [Fact]
    public void Menu_TabButtonsSwitchMainPanels_PopupsStack_AndNoneClosesTheTopOne()
    {
        BootScene.Reset();
        UIPanel shop = Panel("Shop"), lord = Panel("Lord"), news = Panel("Currencies"), inbox = Panel("Purchase");
        var mm = MainMenu((Menu.Shop, new Entry { scenePanel = shop, type = Entry.Type.MAIN_PANEL }),
                          (Menu.Lord, new Entry { scenePanel = lord, type = Entry.Type.MAIN_PANEL }),
                          (Menu.Currencies, new Entry { scenePanel = news }), (Menu.Purchase, new Entry { scenePanel = inbox }));
        var tab = new GameObject("ShopTab").AddComponent<UIButton>();
        tab.scriptWithMethodToInvoke = mm;
        tab.methodToInvoke = "OpenShopMenu";
        PlayerLoop.RunFrames(1);

        BootScene.Tap(tab);
        Assert.True(shop.gameObject.activeSelf);
        Show(Menu.Lord);
        Assert.True(lord.gameObject.activeSelf);
        Assert.False(shop.gameObject.activeSelf);

        Show(Menu.Currencies);
        Show(Menu.Purchase);
        Show(Menu.None);
        Assert.False(inbox.gameObject.activeSelf);
        Assert.True(news.gameObject.activeSelf);
        Show(Menu.None);
        Show(Menu.None);
        Assert.False(news.gameObject.activeSelf);
        Assert.False(lord.gameObject.activeSelf);
    }

    [Fact]
    public void MessageBox_IsMadeFromItsPrefabOnce_NamedByItsId_AndUnknownIdsAreIgnored()
    {
        BootScene.Reset();
        var prefab = PlayerLoop.MakePrefab("MessageBox_YesNo", go => { go.AddComponent<UIPanel>(); go.AddComponent<BootBoxRecorder>(); });
        var mm = MainMenu((Menu.MessageBoxYesNo, new Entry { prefabPanel = prefab.GetComponent<UIPanel>() }));
        PlayerLoop.RunFrames(1);

        void Box(string id, string text)
        {
            MonoBehaviour who = mm; string yes = "OnYes", no = "OnNo", buttons = "Yes|No";
            Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref id, ref who, ref yes, ref no, ref text, ref buttons);
        }
        Box("MessageBox_YesNo", "Leave?");
        Box("MessageBox_YesNo", "Again?");
        Box("MessageBox_Unknown", "Lost");

        var boxes = Object.FindObjectsOfType<BootBoxRecorder>();
        Assert.Single(boxes);
        Assert.Equal("MessageBox_YesNo", boxes[0].name);
        Assert.Equal("OnYes|Leave?|Yes|No", boxes[0].Got[0]);
        Assert.Empty(prefab.GetComponent<BootBoxRecorder>().Got);
    }
}
