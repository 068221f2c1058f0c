// From the main menu the player reads the featured news (its id saved with the account), claims the daily calendar's reward, and claims a completed mission; a signed session.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenuHomeTests : MenuTest
{
    [Fact]
    public void NewsShowsTheFeaturedItem_DailyClaimPaysTheDayCountInCrystals()
    {
        MenuBoot.SignIn();

        MenuBoot.Press("MainMenu.ShowNewsMenu");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.Find<PanelNewsPage>("Page")?.m_NewsTitle.Text == "Dragon eggs are here"));

        MenuBoot.Press("ButtonDaily.OnPress");
        Assert.Equal("100", MenuBoot.Find<PanelDailyCalendarDay>("Day1").m_Amount.Text);
        double before = MenuBoot.User.IgcBalance;
        MenuBoot.Press("PanelDaily.OnClaim");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.User.IgcBalance == before + 100));
        Assert.False(PanelDailyCalendar.CanClaimDaily(4344));
        // The news seen is saved with the account's settings (the claim's account refresh keeps them), so the next start does not show it again.
        using (var http = new System.Net.Http.HttpClient())
            Assert.True(MenuBoot.RunUntil(() => http.GetStringAsync(QuavaVoAPI.m_Url + "account?ID=" + MenuBoot.User.EndAccountID).Result.Contains("sLastNews\\\":1100")));

        // The first flight, played (as a match's end marks it), is claimed from the mission dialog; the next mission
        // (visit the store) is done by the visit, and its claim pays the mission's crystals.
        MissionManager.CompleteMission(1000);
        UnityEngine.PlayerLoop.RunFrames(60);   // a second, as the start program paces presses (the progress is saved meanwhile)
        MenuBoot.Press("MissionManager.OpenMissionDialog");   // the mission icon
        MenuBoot.Press("PanelMissionDialog.OnClaimReward");
        Assert.True(MenuBoot.RunUntil(() => MissionManager.GetCurrentMission()?.Option.OptionID == 1100));
        MenuBoot.Press("MainMenu.OpenShopMenu");
        UnityEngine.PlayerLoop.RunFrames(60);
        before = MenuBoot.User.IgcBalance;
        MenuBoot.Press("MainMenu.HideMenu");   // closing the store brings up the completed mission
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.Find<MissionDialog>("PanelMissionDialog") != null));
        MenuBoot.Press("PanelMissionDialog.OnClaimReward");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.User.IgcBalance == before + 50));
    }

    // Against a backend started with --secret, the start given the same secret signs its requests and encrypts the sensitive ones: all are accepted.
    [Fact]
    public void AgainstASecretBackend_SignedAndEncryptedRequestsAreAccepted()
    {
        MenuBoot.SignIn(secret: "0123456789abcdef");   // the sign-in's requests (account/create and account encrypted) are accepted: the menu comes up with the account's options
    }
}
