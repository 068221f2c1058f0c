// Beside tests/Menu/RuneTests.cs: the rune combiner refuses mixed tiers, and buying pages.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaRuneTests
{
    static PanelTech Panel()
    {
        GlobalSettings.GetTechPage(0);
        GlobalSettings.SetTechPage(0, "");
        // Page 1 holds rune 9 in slots 7 and 8 and 0 elsewhere. Only one 9 is owned, so slot 8
        // comes back as 0 at the end.
        GlobalSettings.SetTechPage(1, "0/0/0/0/0/0/0/9/9");
        MetaScene.Opt(331, "techpage", pc: 10);   // extra pages bought: its count
        // Tiers come from the Extras key: 300 and 301 are tier 1, 302 is tier 2.
        MetaScene.Opt(300, "tech", owned: true, count: 2).Extras["tier@1"] = "";
        MetaScene.Opt(301, "tech", owned: true, count: 1).Extras["tier@1"] = "";
        MetaScene.Opt(302, "tech", owned: true, count: 1).Extras["tier@2"] = "";
        MetaScene.Opt(9, "tech", owned: true, count: 1);
        GameObject go = MetaScene.Asleep("tech");
        go.AddComponent<UIPanel>();
        var panel = go.AddComponent<PanelTech>();
        panel.m_BtnStartCombine = MetaScene.Add<UIButton>("combine", go);
        panel._purchasePanel = MetaScene.Add<UIPanel>("buyPage", go);
        panel._purchasePanel.deactivateAllOnDismiss = true;
        MetaScene.Wake(go);
        UnityEngine.PlayerLoop.RunFrames(40);   // the page's runes are announced one a frame
        return panel;
    }

    static void Send(string key, int a, int b) => Messenger<int, int>.BroadcastToAllListeners(key, ref a, ref b);

    [Fact]
    public void Runes_MixedTiersDoNotCombine_AndUnboughtPageOffersPurchase()
    {
        MetaScene.Reset();
        var combines = MetaScene.Record<int[]>("EndAPI:RequestCombineTech");
        var boxes = MetaScene.Boxes();
        var buys = MetaScene.Record<int, PurchaseDialogListener.Currency>("PurchaseDialog");
        var sockets = MetaScene.Record<int, int>("SocketTechSuccessful");
        PanelTech panel = Panel();
        Send("AttemptToSocketTech", 300, -1);
        Send("AttemptToSocketTech", 301, -2);
        Send("AttemptToSocketTech", 302, -3);
        MetaScene.Tap(panel.m_BtnStartCombine);
        // Mixing tiers 1 and 2 sends no combine request and shows one message box instead.
        Assert.Empty(combines);
        Assert.Single(boxes);

        int page = 1;
        Messenger<int>.BroadcastToAllListeners("TechPageSelected", ref page);
        // Page 1 is not bought yet (count 0 on 331), so the purchase panel shows.
        Assert.True(panel._purchasePanel.gameObject.activeSelf);
        panel.PurchaseRunePage();
        Assert.Equal(new[] { (331, PurchaseDialogListener.Currency.PC) }, buys);

        MetaScene.Options[331].UserValues.Count = 1;   // the page was bought
        Messenger.BroadcastToAllListeners("EndAPI:LoadOptionsComplete");
        // Cleared so only the sockets from reopening page 1 are checked.
        sockets.Clear();
        Messenger<int>.BroadcastToAllListeners("TechPageSelected", ref page);
        Assert.False(panel._purchasePanel.gameObject.activeSelf);
        UnityEngine.PlayerLoop.RunFrames(40);
        Assert.Contains((9, 7), sockets);
        Assert.Contains((0, 8), sockets);   // only one copy of rune 9 is owned
    }
}
