// On the commander page the player renames, and loads the match history with each match's crystals; a row's details open.
// An online co-op match (the player and bots against bots) is no player-versus-player match in its history row.
using System.Linq;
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
            // The game server's save of a lost one-minute co-op match: 5 XP, no PvP bonus (its row counts the humans, 1v0).
            string match = System.Text.Json.JsonDocument.Parse(http.GetStringAsync(api + "metrics/dragon/startmatch?agent=Server").Result).RootElement.GetProperty("MatchID").ToString();
            string players = "{\"ID\":" + MenuBoot.User.EndAccountID + ",\"Team\":0}" + string.Concat(Enumerable.Range(1, 9).Select(i => ",{\"IsBot\":true,\"Team\":" + (i < 5 ? 0 : 1) + "}"));
            http.GetStringAsync(api + "metrics/dragon/savematch?agent=Server&match=" + System.Uri.EscapeDataString("{\"MatchID\":" + match + ",\"Length\":60,\"WinningTeam\":1,\"Players\":[" + players + "]}")).Wait();
            string start = http.GetStringAsync(api + "account/offlineaction?oAction=0&" + id).Result;
            string token = System.Text.Json.JsonDocument.Parse(start).RootElement.GetProperty("MatchToken").GetString();
            http.GetStringAsync(api + "account/offlineaction?oAction=1&won=true&elapsed=300&score=40&mark=5&token=" + token + "&" + id).Wait();
        }

        MenuBoot.Press("ButtonLord.OnPress");
        MenuBoot.Press("PanelLord.LoadMatches");
        UIScrollList list = MenuBoot.Find<UIScrollList>("Matches");
        Assert.True(MenuBoot.RunUntil(() => list.Count == 2));
        PlayerMatchThumbnail offline = list.GetItem(0).gameObject.GetComponent<PlayerMatchThumbnail>(), coop = list.GetItem(1).gameObject.GetComponent<PlayerMatchThumbnail>();
        Assert.Equal(("270", "1v0"), (offline.textIGC.Text, offline.textPlayers.Text));   // the player, the one human
        Assert.Equal(("1v0", "5"), (coop.textPlayers.Text, coop.textXP.Text));
        offline.buttonDetails.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });   // the offline match's details, found though only its history holds it
        PanelMatchDetails details = MenuBoot.Find<PanelMatchDetails>("PanelMatchDetails");
        Assert.True(MenuBoot.RunUntil(() => details.m_TextMatchID.Text == "Match " + offline.matchID));
        Assert.Equal(("Team 1 won", offline.textDate.Text, "05:00"), (details.m_TextMatchWinner.Text, details.m_TextMatchEndTime.Text, details.m_TextMatchDuration.Text));   // the saved match's end and length

        MenuBoot.Find<UIButton>("ButtonEditProfile").OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });   // the player's hand, as --press ...Tap
        MenuBoot.Press("PanelLordEdit.OnEdit");
        Input.TypeText("Renamed\n");
        PlayerLoop.RunFrames(3);
        MenuBoot.Press("PanelLordEdit.OnContinue");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.User.Handle == "Renamed"));
        ulong steamUser = ManagedSteam.SteamUser.LoggedOnUser;
        ManagedSteam.SteamFriends.PersonaNames[steamUser] = "Persona";   // the platform's name, sent at every login
        MenuBoot.SignIn(steamUser, sameBackend: true);   // the player's next start: the chosen name stays
        ManagedSteam.SteamFriends.PersonaNames.Remove(steamUser);
        Assert.Equal("Renamed", MenuBoot.User.Handle);
    }

    [Fact]
    public void RenameToAnEmptyName_IsRefused_AndTheHandleStays()
    {
        ManagedSteam.SteamFriends.PersonaNames[9777] = "Ann";   // the platform's name, the new account's handle
        MenuBoot.SignIn(9777);
        ManagedSteam.SteamFriends.PersonaNames.Remove(9777);
        string handle = MenuBoot.User.Handle;
        Assert.Equal("Ann", handle);
        MenuBoot.Press("ButtonLord.OnPress");
        MenuBoot.Find<UIButton>("ButtonEditProfile").OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
        MenuBoot.Press("PanelLordEdit.OnEdit");
        Input.TypeText(new string('\b', handle.Length) + "\n");   // the player clears the name field
        PlayerLoop.RunFrames(3);
        MenuBoot.Press("PanelLordEdit.OnContinue");
        Assert.True(MenuBoot.RunUntil(() => Object.FindObjectsOfType<PanelMessageBox>().Any(b => b.gameObject.activeInHierarchy && b.m_MessageText.Text == "That name is not allowed.")));
        Assert.Equal(handle, MenuBoot.User.Handle);
    }
}
