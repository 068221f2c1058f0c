// Job 12: the player buys a rune in the store with the daily crystals, finds it in the rune list and sockets it into an open slot; the page is saved with the account.
using System.Net.Http;
using Xunit;

[Collection("Engine")]
public class MenuRuneTests : MenuTest
{
    [Fact]
    public void ABoughtRuneIsListed_AndSocketingItSavesThePage()
    {
        MenuBoot.SignIn();
        MenuBoot.Press("ButtonDaily.OnPress");
        MenuBoot.Press("PanelDaily.OnClaim");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.User.IgcBalance == 100));
        MenuBoot.Press("MainMenu.OpenShopMenu");
        MenuBoot.Press("Rune of vigor.OnBuyIgc");
        MenuBoot.Press("PurchaseDialog(Clone).OnBuyWithIgc");
        Assert.True(MenuBoot.RunUntil(() => QuavaVoAPIUtilities.GetOptionCount(1110) == 1));

        MenuBoot.Press("MainMenu.OnTechMenu");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.Find<TechStoreItem>("Rune of vigor")?.m_UnusedCount.Text == "1"));
        MenuBoot.Press("TechSlot0.OnTapTechSlot");
        MenuBoot.Press("Rune of vigor.MouseOver");
        MenuBoot.Press("Rune of vigor.OnTechSelected");
        Assert.Equal("0", MenuBoot.Find<TechStoreItem>("Rune of vigor").m_UnusedCount.Text);
        using var http = new HttpClient();
        Assert.True(MenuBoot.RunUntil(() => http.GetStringAsync(QuavaVoAPI.m_Url + "account?ID=" + MenuBoot.User.EndAccountID).Result.Contains("1110/0/0")));
    }
}
