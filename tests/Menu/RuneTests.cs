// The player buys a rune in the store with the daily crystals, finds it in the rune list and sockets it into an open slot; the page is saved with the account;
// three runes combine into one.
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

        MenuBoot.Press("MainMenu.OnTechMenu");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.Find<TechStoreItem>("Rune of vigor")?.m_UnusedCount.Text == "1"));
        MenuBoot.Press("TechSlot0.OnTapTechSlot");
        MenuBoot.Press("Rune of vigor.MouseOver");
        MenuBoot.Press("Rune of vigor.OnTechSelected");
        Assert.Equal("0", MenuBoot.Find<TechStoreItem>("Rune of vigor").m_UnusedCount.Text);
        using var http = new HttpClient();
        Assert.True(MenuBoot.RunUntil(() => http.GetStringAsync(QuavaVoAPI.m_Url + "account?ID=" + MenuBoot.User.EndAccountID).Result.Contains("1110/0/0")));

        // In a match the socketed rune is on the player's ship: the Rune of vigor's +25 health (the watch line's hp1025).
        using var zone = new ZoneMatch();   // its cleanup: the room forgotten
        ModeScenes.Register();
        MatchScene.Listen();
        MenuBoot.Press("MainMenu.JoinGameBox_SinglePlayer");
        UnityEngine.PlayerLoop.RunFrames(57);   // one press a second, as the start program makes them
        MenuBoot.Press("MainMenu.OnReady");
        UnityEngine.PlayerLoop.Paced = false;
        Assert.True(MenuBoot.RunUntil(() => (ZoneMatch.Me = ZoneMatch.Players().Find(p => p.m_IsMe)) != null && ZoneMatch.Ship(ZoneMatch.Me) != null, 900));
        float Health(string key)
        {
            var type = EnergyPool.Type.HEALTH; float value = 0f;
            Messenger<EnergyPool.Type, float>.Broadcast(ZoneMatch.Ship(ZoneMatch.Me), key, ref type, ref value, true);
            return value;
        }
        Assert.Equal(1025f, Health("GetMaxEnergy"));
        Assert.True(MenuBoot.RunUntil(() => Health("GetCurrentEnergy") == 1025f, 300));
    }

    // Three unused copies of a rune: opening the rune page offers to combine them into its next@ rune; the offer's confirm fills the
    // combiner and starts it, its finish gives the tier-2 rune.
    [Fact]
    public void ThreeRunesCombineIntoTheirNextRune()
    {
        MenuBoot.SignIn();
        string api = QuavaVoAPI.m_Url, id = "ID=" + MenuBoot.User.EndAccountID;   // two offline wins' crystals (as a match end sends them)
        using (var http = new HttpClient())
            for (int i = 0; i < 2; i++)
            {
                string token = System.Text.Json.JsonDocument.Parse(http.GetStringAsync(api + "account/offlineaction?oAction=0&" + id).Result).RootElement.GetProperty("MatchToken").GetString();
                http.GetStringAsync(api + "account/offlineaction?oAction=1&won=true&mark=5&token=" + token + "&" + id).Wait();
            }
        MenuBoot.Press("ButtonDaily.OnPress");
        MenuBoot.Press("PanelDaily.OnClaim");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.User.IgcBalance == 600));
        MenuBoot.Press("MainMenu.OpenShopMenu");
        for (int i = 1; i <= 3; i++)
        {
            MenuBoot.Press("Rune of vigor.OnBuyIgc");
            MenuBoot.Press("PurchaseDialog(Clone).OnBuyWithIgc");
            Assert.True(MenuBoot.RunUntil(() => QuavaVoAPIUtilities.GetOptionCount(1110) == i));
        }
        MenuBoot.Press("MainMenu.OnTechMenu");
        MenuBoot.Press("PanelRuneCombine.ConfirmCombineBtnPressed");
        Assert.True(MenuBoot.RunUntil(() => QuavaVoAPIUtilities.GetOptionCount(1110) == 0));
        MenuBoot.RunUntil(() => false, 60);   // the appointment the combine made is read with the account
        MenuBoot.Press("PanelTech.OnBtnFinishCombine");
        Assert.True(MenuBoot.RunUntil(() => QuavaVoAPIUtilities.GetOptionCount(1112) == 1));
    }
}
