// Job 9: on the commander page the player renames, and loads the match history with each match's crystals.
using System.Net.Http;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenuProfileTests : MenuTest
{
    [Fact]
    public void RenameSetsTheHandle_MatchHistoryRowsShowTheMatchCrystals()
    {
        MenuBoot.SignIn();
        // An offline match of 5 minutes won with a reward mark of 250 crystals (as the match end sends it), plus 4 crystals a minute.
        string api = QuavaVoAPI.m_Url, id = "ID=" + MenuBoot.User.EndAccountID;
        using (var http = new HttpClient())
        {
            string start = http.GetStringAsync(api + "account/offlineaction?oAction=0&" + id).Result;
            string token = System.Text.Json.JsonDocument.Parse(start).RootElement.GetProperty("MatchToken").GetString();
            http.GetStringAsync(api + "account/offlineaction?oAction=1&won=true&elapsed=300&score=40&mark=5&token=" + token + "&" + id).Wait();
        }

        MenuBoot.Press("ButtonLord.OnPress");
        MenuBoot.Press("PanelLord.LoadMatches");
        UIScrollList list = MenuBoot.Find<UIScrollList>("Matches");
        Assert.True(MenuBoot.RunUntil(() => list.Count == 1));
        Assert.Equal("270", list.GetItem(0).gameObject.GetComponent<PlayerMatchThumbnail>().textIGC.Text);

        MenuBoot.Find<UIButton>("ButtonEditProfile").OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });   // the player's hand, as --press ...Tap
        MenuBoot.Press("PanelLordEdit.OnEdit");
        Input.TypeText("Renamed\n");
        PlayerLoop.RunFrames(3);
        MenuBoot.Press("PanelLordEdit.OnContinue");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.User.Handle == "Renamed"));
    }
}
