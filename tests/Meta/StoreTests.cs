// Beside tests/Menu/PackTests.cs: the run/ menu's purchase box refuses what cannot be bought and picks the currency.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaStoreTests
{
    [Fact]
    public void PurchaseDialog_RefusesWhatCannotBeBought_AndPicksCurrency()
    {
        RunMenu.Load();
        MetaScene.Opt(1, "ship", igc: 100);
        MetaScene.Opt(2, "ship", igc: 100, owned: true);
        MetaScene.Opt(3, "ship", pc: 5);
        MetaScene.User.IgcBalance = 50;
        var purchases = MetaScene.Record<int, int, QuavaVoAPI.CurrencyType>("EndAPI:PurchaseOption");
        var boxes = MetaScene.Boxes();
        int id; var cur = PurchaseDialogListener.Currency.AUTO;
        void Ask(int option) { id = option; Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref id, ref cur); }

        Ask(9);   // unknown option
        Ask(2);   // owned, not repeatable
        Assert.Equal(2, boxes.Count);

        Ask(3);   // AUTO takes the PC price when there is no IGC price
        PurchaseDialogListener dialog = Object.FindObjectOfType<PurchaseDialogListener>();
        Assert.True(dialog._panelBuyWithPc.gameObject.activeSelf);
        Assert.False(dialog._panelBuyWithIgc.gameObject.activeSelf);
        Assert.Equal(PurchaseDialogListener.Currency.AUTO, cur);

        Ask(1);   // too few crystals: a box, no purchase
        Assert.True(dialog._panelBuyWithIgc.gameObject.activeSelf);
        Assert.False(dialog._panelBuyWithPc.gameObject.activeSelf);
        RunMenu.Press("PurchaseDialog(Clone).OnBuyWithIgc");
        Assert.Empty(purchases);
        Assert.Equal(3, boxes.Count);
    }
}
