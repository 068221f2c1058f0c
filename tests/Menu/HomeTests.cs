// Job 8: from the main menu the player reads the featured news, claims the daily calendar's reward, and claims a completed mission.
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
    }
}
