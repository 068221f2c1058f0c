// Job 10: store, currencies, purchases, packs and chests.
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaStoreTests
{
    static PurchaseDialogListener Dialog(out UIButton buyIgc)
    {
        GameObject go = MetaScene.Asleep("dialog");
        go.AddComponent<UIPanel>();
        var dialog = go.AddComponent<PurchaseDialogListener>();
        dialog._igcAmountText = MetaScene.Add<SpriteText>("igc", go);
        dialog._panelBuyWithIgc = MetaScene.Add<UIPanel>("igcPanel", go);
        dialog._panelBuyWithPc = MetaScene.Add<UIPanel>("pcPanel", go);
        dialog._panelBuyWithIgc.deactivateAllOnDismiss = dialog._panelBuyWithPc.deactivateAllOnDismiss = true;
        dialog._buttonBuyWithIgc = buyIgc = MetaScene.Add<UIButton>("buyIgc", go);
        MetaScene.Wake(go);   // OnEnable hooks the buy buttons
        dialog._panelBuyWithIgc.Dismiss(); dialog._panelBuyWithPc.Dismiss();
        return dialog;
    }

    [Fact]
    public void Store_BuyWithCrystals_SendsPurchase_AndBalanceShows()
    {
        MetaScene.Reset();
        MetaScene.Opt(7, "ship", igc: 100);
        MetaScene.User.IgcBalance = 1500;
        var purchases = MetaScene.Record<int, int, QuavaVoAPI.CurrencyType>("EndAPI:PurchaseOption");
        PurchaseDialogListener dialog = Dialog(out UIButton buyIgc);
        var shopItem = MetaScene.Add<DirectPurchase>("shopItem");
        shopItem.m_OptionID = 7;
        UIButton press = MetaScene.Button(shopItem, "OnPress", shopItem.gameObject);
        var balance = MetaScene.Add<SpriteText>("balance");
        balance.gameObject.AddComponent<CurrencyListener>().m_Type = CurrencyListener.Type.IGC;
        UnityEngine.PlayerLoop.RunFrames(1);
        Assert.Equal(1500.ToString("N0"), balance.Text);

        MetaScene.Tap(press);
        Assert.True(dialog._panelBuyWithIgc.gameObject.activeSelf);
        Assert.False(dialog._panelBuyWithPc.gameObject.activeSelf);
        Assert.Equal("100", dialog._igcAmountText.Text);

        MetaScene.Tap(buyIgc);
        Assert.Equal(new[] { (7, 0, QuavaVoAPI.CurrencyType.IGC) }, purchases);
        MetaScene.Tap(press);   // the box closed with the purchase; a second buy in the session opens it again
        MetaScene.Tap(buyIgc);
        Assert.Equal(2, purchases.Count);

        MetaScene.User.IgcBalance = 1400;   // the API's refresh after the purchase
        Messenger.BroadcastToAllListeners("EndAPI:UserInfoRefreshed");
        Assert.Equal(1400.ToString("N0"), balance.Text);
    }

    [Fact]
    public void PurchaseDialog_RefusesWhatCannotBeBought_AndPicksCurrency()
    {
        MetaScene.Reset();
        MetaScene.Opt(1, "ship", igc: 100);
        MetaScene.Opt(2, "ship", igc: 100, owned: true);
        MetaScene.Opt(3, "ship", pc: 5);
        MetaScene.User.IgcBalance = 50;
        var purchases = MetaScene.Record<int, int, QuavaVoAPI.CurrencyType>("EndAPI:PurchaseOption");
        var boxes = MetaScene.Boxes();
        PurchaseDialogListener dialog = Dialog(out UIButton buyIgc);
        UnityEngine.PlayerLoop.RunFrames(1);
        int id; var cur = PurchaseDialogListener.Currency.AUTO;

        id = 9;   // unknown option
        Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref id, ref cur);
        id = 2;   // owned, not repeatable
        Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref id, ref cur);
        Assert.Equal(2, boxes.Count);
        Assert.False(dialog._panelBuyWithIgc.gameObject.activeSelf);

        id = 3;   // AUTO takes the PC price when there is no IGC price
        Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref id, ref cur);
        Assert.True(dialog._panelBuyWithPc.gameObject.activeSelf);
        Assert.Equal(PurchaseDialogListener.Currency.AUTO, cur);

        id = 1;   // too few crystals: a box, no purchase
        Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref id, ref cur);
        Assert.True(dialog._panelBuyWithIgc.gameObject.activeSelf);
        Assert.False(dialog._panelBuyWithPc.gameObject.activeSelf);
        MetaScene.Tap(buyIgc);
        Assert.Empty(purchases);
        Assert.Equal(3, boxes.Count);
    }

    [Fact]
    public void RandomPack_OpenUsesThePack_AndNewDragonFillsASlot()
    {
        MetaScene.Reset();
        MetaScene.Opt(50, "pack", count: 2);
        MetaScene.Opt(11, "ship").Extras["tier"] = "2";
        var uses = MetaScene.Record<int, int>("EndAPI:UseOption");
        var reveal = MetaScene.Add<UIPanel>("packs").gameObject.AddComponent<RandomPackReveal>();
        reveal.m_DragonPackOptionID = 50;
        reveal.m_UnopenedPackObjectHandle = null;
        var slot = MetaScene.Add<RandomPackItem>("slot1", reveal.gameObject);
        slot.m_Identifier = "dragonspot1";
        slot.m_ShipTier = MetaScene.Add<SpriteText>("tier", slot.gameObject);
        reveal.m_Slots = new[] { slot };
        UIButton hatch = MetaScene.Button(reveal, "OnOpenDragonPack", reveal.gameObject);
        UnityEngine.PlayerLoop.RunFrames(1);

        MetaScene.Tap(hatch);
        Assert.Equal(new[] { (50, 0) }, uses);
        var updates = new UserOptionUpdateList();
        updates.Updates.Add(new UserOptionUpdate { UserOption = new UserOption(50), CountDelta = -1 });
        updates.Updates.Add(new UserOptionUpdate { UserOption = new UserOption(11), CountDelta = 1 });
        Messenger<UserOptionUpdateList>.BroadcastToAllListeners("EndAPI:UserOptionsUpdated", ref updates);
        Assert.Equal("II", slot.m_ShipTier.Text);

        // The slot is taken: a second dragon finds no free slot.
        Assert.False(slot.Init(11, 0));
    }
}
