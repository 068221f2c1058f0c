// The player buys the dragon egg pack with the daily crystals, opens it from the dragon list, and hatches the two dragons it holds.
using System.Linq;
using Xunit;

[Collection("Engine")]
public class MenuPackTests : MenuTest
{
    [Fact]
    public void ABoughtPackOpensFromTheDragonList_AndHatchesTheDragonsTheBackendGrants()
    {
        MenuBoot.SignIn();
        MenuBoot.Press("ButtonDaily.OnPress");
        MenuBoot.Press("PanelDaily.OnClaim");
        // The purchase spends these crystals, so the claim must land before the shop is opened.
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.User.IgcBalance == 100));
        MenuBoot.Press("MainMenu.OpenShopMenu");
        MenuBoot.Press("Dragon egg pack.OnBuyIgc");
        MenuBoot.Press("PurchaseDialog(Clone).OnBuyWithIgc");

        MenuBoot.Press("ButtonDragons.OnPress");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.Find<PanelPackThumbnail>("PackThumbnail(Clone)") != null));
        MenuBoot.Press("PackThumbnail(Clone).OnBuyPackPressed");
        RandomPackReveal reveal = MenuBoot.Find<RandomPackReveal>("PanelPackReveal");
        // One unopened pack is shown before opening.
        Assert.Equal("1", reveal.m_DragonPackRemainingCount.Text);
        Assert.False(reveal.m_HatchButton.IsHidden());

        MenuBoot.Press("PanelPackReveal.OnOpenDragonPack");
        // Slot names fill in once the backend grants the dragons; empty text means not yet.
        Assert.True(MenuBoot.RunUntil(() => reveal.m_Slots.All(s => s.m_ShipName.Text != "")));
        Assert.Equal(new[] { "Ember dragon", "Frost dragon" }, reveal.m_Slots.Select(s => s.m_ShipName.Text).OrderBy(n => n));
        // Opening uses the pack up, so its option count drops to zero.
        Assert.Equal(0, QuavaVoAPIUtilities.GetOptionCount(StorePanels.DragonPack));
        MenuBoot.Press("Open1.OnButtonPress");
        MenuBoot.Press("Open2.OnButtonPress");
        Assert.True(MenuBoot.RunUntil(() => !reveal.m_DoneHatchingButton.IsHidden()));
    }
}
