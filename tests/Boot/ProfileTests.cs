// Beside tests/Menu/ProfileTests.cs: on the run/ menu over the signed-in API, the leaderboard.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BootProfileTests : BootTest
{
    // The run/ menu, over the signed-in API.
    static void Menu()
    {
        // Default options; the leaderboard reply comes from the signed-in server below.
        BootScenes.Register(new BootScenes.Options());
        Application.LoadLevel("UI - Main Menu");
        PlayerLoop.RunFrames(2);
    }

    [Fact]
    public void Leaderboard_RowsComeInRankOrder_AndReopeningWithinTheRefreshTimeAsksNothing()
    {
        BootScene.Reset();
        using var server = BootScene.SignIn("", (path, q, b) => path == "games/dragon/leaderboard" ?
            "{\"success\":true,\"Leaders\":[{\"Rank\":2,\"Handle\":\"Amy\",\"Rating\":1500},{\"Rank\":1,\"Handle\":\"Zed\",\"Rating\":1700}]}" : null);
        Menu();
        RunMenu.Press("ButtonStats.OnPress");
        UIScrollList list = GameObject.Find("PanelStats/Leaders").GetComponent<UIScrollList>();
        Assert.True(BootScene.RunUntil(() => list.Count == 2));
        var names = new List<string>();
        for (int i = 0; i < 2; i++) names.Add(list.GetItem(i).gameObject.GetComponent<LeaderboardEntry>().m_Handle.Text);
        Assert.Equal(new[] { "Zed", "Amy" }, names);

        RunMenu.Press("MainMenu.OpenShopMenu");
        Assert.Null(GameObject.Find("PanelStats"));
        // The API cache is flushed, so a single request shows that the panel's own refresh time
        // kept it from asking again.
        QuavaVoAPICache.FlushAll();
        RunMenu.Press("ButtonStats.OnPress");
        // Thirty frames give a second request time to go out if one were made.
        PlayerLoop.RunFrames(30);
        Assert.NotNull(GameObject.Find("PanelStats"));
        Assert.Equal(1, server.Count("games/dragon/leaderboard"));
    }
}
