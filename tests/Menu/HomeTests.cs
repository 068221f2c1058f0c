// Job 8: from the main menu the player reads the featured news.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenuHomeTests : MenuTest
{
    [Fact]
    public void NewsShowsTheFeaturedItem()
    {
        MenuBoot.SignIn();

        MenuBoot.Press("MainMenu.ShowNewsMenu");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.Find<PanelNewsPage>("Page")?.m_NewsTitle.Text == "Dragon eggs are here"));
    }
}
