// Beside tests/Start/StartBootTests.cs: the run/ main menu's navigation (tabs, main panels, popups) and message boxes made from prefabs.
using UnityEngine;
using Xunit;
using Menu = MainMenuManager.Menu;

[Collection("Engine")]
public class BootMenuTests : BootTest
{
    /// <summary>
    /// Two frames let the menu manager open or close panels before anything is checked.
    /// </summary>
    static void Show(Menu m) { Messenger<Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref m); UnityEngine.PlayerLoop.RunFrames(2); }

    /// <summary>
    /// GameObject.Find only finds active objects, so a hidden panel counts as down.
    /// </summary>
    static bool Up(string panel) => GameObject.Find(panel) != null;

    [Fact]
    public void Menu_TabButtonsSwitchMainPanels_PopupsStack_AndNoneClosesTheTopOne()
    {
        RunMenu.Load();
        RunMenu.Press("MainMenu.OpenShopMenu");
        Assert.True(Up("PanelShop"));
        // Main panels replace each other: opening Lord closes Shop.
        RunMenu.Press("ButtonLord.OnPress");
        Assert.True(Up("PanelLord"));
        Assert.False(Up("PanelShop"));

        // Options and Inbox stack over Lord; each None closes only the top one, in the order
        // Inbox, Options, Lord.
        Show(Menu.Options);
        Show(Menu.Inbox);
        Assert.True(Up("PanelInbox"));
        Show(Menu.None);
        Assert.False(Up("PanelInbox"));
        Assert.True(Up("PanelOptions"));
        Show(Menu.None);
        Show(Menu.None);
        Assert.False(Up("PanelOptions"));
        Assert.False(Up("PanelLord"));
    }

    [Fact]
    public void MessageBox_IsMadeFromItsPrefabOnce_NamedByItsId_AndUnknownIdsAreIgnored()
    {
        MainMenuManager mm = RunMenu.Load();
        void Box(string id, string text)
        {
            MonoBehaviour who = mm; string yes = "OnYes", no = "OnNo", buttons = "Yes|No";
            Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref id, ref who, ref yes, ref no, ref text, ref buttons);
        }
        // Boxes the menu already holds are counted first so only new ones show in the total.
        int boxes = Object.FindObjectsOfType<PanelMessageBox>().Length;
        Box("MessageBox_YesNo", "Leave?");
        Box("MessageBox_YesNo", "Again?");
        // An id with no prefab creates no box.
        Box("MessageBox_Unknown", "Lost");

        PanelMessageBox box = Assert.Single(Object.FindObjectsOfType<PanelMessageBox>(), b => b.name == "MessageBox_YesNo");
        Assert.Equal(boxes + 1, Object.FindObjectsOfType<PanelMessageBox>().Length);
        Assert.Equal("Again?", box.m_MessageText.Text);   // the one box shows the latest request
    }
}
