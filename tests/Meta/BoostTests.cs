// Pre-match boosts: the grid lists owned boosts first, a click in the pre-room picks one, auto-select draws from owned copies.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaBoostTests
{
    static void Grid(int[] owned)
    {
        var list = MetaScene.Add<BoostListUI>("boosts");
        list.m_BoostInfo = new BoostListUI.SBoostInfo[owned.Length];
        for (int i = 0; i < owned.Length; i++)
        {
            MetaScene.Opt(500 + i, "boost", pc: 10 + i, count: owned[i]);
            list.m_BoostInfo[i] = new BoostListUI.SBoostInfo { optionID = 500 + i };
        }
        Messenger<bool>.AddListener(MetaScene.Api, "GetIsInPreRoom", (ref bool b) => b = true);
        PanelBoostThumbnail.SetCurrentSlot(0);
        PanelBoostThumbnail prefab = null;
        PlayerLoop.MakePrefab("thumb", go =>
        {
            prefab = go.AddComponent<PanelBoostThumbnail>();
            prefab.textSelectedSlotNumber = MetaScene.Add<SpriteText>("count", go);
            prefab.buttonMain = MetaScene.Button(prefab, "OnBoostClicked", go);
        });
        GameObject go2 = MetaScene.Asleep("grid");
        var grid = go2.AddComponent<BoostThumbnailContainer>();
        grid.m_ThumbnailPrefab = prefab;
        grid.m_ThumbnailsPerRow = 3;
        grid.m_ScrollList = MetaScene.Add<UIScrollList>("scroll");
        MetaScene.Wake(go2);
        UnityEngine.PlayerLoop.RunFrames(1);
    }

    // The start program's menu and zone against the backend stand-in: a player whose first adventure stage's chest held a healing draught
    // (premium currency, the store's way to a boost, comes for real money only) sees the catalogue's boosts, the owned one first, picks it
    // in the pre-room, and in the match it is equipped in the ship's first boost slot.
    [Fact]
    public void BoostPicker_ListsTheOwnedBoostFirst_ThePickedBoostIsEquippedInTheMatch()
    {
        using var zone = new ZoneMatch();   // its cleanup: the backend shut, the room forgotten
        MatchScene.Reset();
        MenuBoot.SignIn();
        string stage = QuavaVoAPI.m_Url + "{0}?ID=" + MenuBoot.User.EndAccountID + "&act=1&stage=1&difficulty=0&challenge=0&token=";
        using (var http = new System.Net.Http.HttpClient())
        {
            string token = (string)System.Text.Json.Nodes.JsonNode.Parse(http.GetStringAsync(string.Format(stage, "account/offlineaction") + "&oAction=0").Result)["MatchToken"];
            foreach (string route in new[] { "adventure/stagecomplete", "adventure/stagechest" })
                Assert.Contains("\"success\":true", http.GetStringAsync(string.Format(stage, route) + token).Result);
        }
        MenuBoot.SignIn(ManagedSteam.SteamUser.LoggedOnUser, sameBackend: true);   // the player's next start
        ModeScenes.Register();
        MatchScene.Listen();
        var picks = MatchScene.Record<int, int>(MsgKeys.SetUserBoostType);
        foreach (string press in new[] { "MainMenu.JoinGameBox_SinglePlayer", "ButtonBoostSelector.OnPress", "BoostThumb(Clone).OnBoostClicked", "MainMenu.OnReady" })
        {
            PlayerLoop.RunFrames(57);   // one press a second, as the start program makes them
            bool opens = press == "ButtonBoostSelector.OnPress";
            if (opens) Assert.Equal(new[] { (0, 0) }, picks);   // joining filled the first slot, once, from the one copy owned, the list never opened
            if (opens) Assert.False(HudScenes.InView(Object.FindObjectOfType<BoostThumbnailContainer>().gameObject));   // its presses wait until it is brought in
            MenuBoot.Press(press);
            if (!opens) continue;   // the menu bar's list, first opened here, is brought in and lists the owned boost first
            Assert.True(HudScenes.InView(Object.FindObjectOfType<BoostThumbnailContainer>().gameObject));
            Assert.Equal(new[] { (0, "x1"), (1, "x0") }, System.Array.ConvertAll(Object.FindObjectsOfType<PanelBoostThumbnail>(), t => (t.boostIndex, t.textSelectedSlotNumber.Text)));
        }
        Assert.Contains((0, 0), picks);
        PlayerLoop.Paced = false;
        Assert.True(PlayerLoop.RunUntil(() => (ZoneMatch.Me = ZoneMatch.Players().Find(p => p.m_IsMe)) != null && ZoneMatch.Ship(ZoneMatch.Me) != null, 900));
        Hardpoints ship = ZoneMatch.Ship(ZoneMatch.Me).GetComponent<Hardpoints>();
        Assert.IsType<LoadoutHeal>(ship.GetLoadout((int)Hardpoints.BoostSlot.First));
        Assert.Null(ship.GetLoadout((int)Hardpoints.BoostSlot.Second));

        // Out of the base (its depot locks loadouts) the boost key (G) uses it: the copy is spent and saved, and a second press does nothing.
        var saves = MatchScene.Record<long>("EndAPI:SaveSpecificUserOptions");
        Input.SetKey(KeyCode.UpArrow, true);
        MatchScene.Run(3f);
        Input.SetKey(KeyCode.UpArrow, false);
        SceneKit.Key("G");
        Assert.Equal(0, QuavaVoAPIUtilities.GetOptionCount(1220));
        Assert.Single(saves);
        MatchScene.Run(10f);
        SceneKit.Key("G");
        Assert.Single(saves);
        using (var http = new System.Net.Http.HttpClient())
            Assert.True(PlayerLoop.RunUntil(() => http.GetStringAsync(QuavaVoAPI.m_Url + "account?GetOptions=True&ID=" + MenuBoot.User.EndAccountID).Result.Contains("\"OptionID\":1220,\"ParentOptionID\":0,\"Count\":0"), 300));
    }

    [Fact]
    public void Boosts_AutoSelectDrawsFromOwnedCopies_AndFollowsPurchases()
    {
        MetaScene.Reset();
        var picks = MetaScene.Record<int, int>(MsgKeys.SetUserBoostType);
        Grid(new[] { 1, 0, 0 });
        Messenger.BroadcastToAllListeners("DoAutoSelectBoost");
        Assert.Equal(new[] { (0, 0) }, picks);   // one copy owned: only slot 0 is filled

        MetaScene.Options[501].UserValues.Count = 3;   // bought three of boost 1
        int id = 501; var ok = QuavaVoAPI.PurchaseResponse.SUCCESS; string msg = ""; QuavaVoAPIModels.TransactionResult tr = null;
        Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.BroadcastToAllListeners("EndAPI:PurchaseResponse", ref id, ref ok, ref msg, ref tr);
        UnityEngine.PlayerLoop.RunFrames(1);
        picks.Clear();
        Messenger.BroadcastToAllListeners("DoAutoSelectBoost");
        Assert.Equal(2, picks.Count);
        Assert.All(picks, p => Assert.Contains(p.Item1, new[] { 0, 1 }));
        Assert.Equal(new[] { 0, 1 }, picks.ConvertAll(p => p.Item2));
    }

    [Fact]
    public void BoostExcluder_HidesBoostsInPvpMatches_ButNotInCoopOrSinglePlayer()
    {
        MetaScene.Reset();
        var mode = Arbiter.PlayerMode.Multiplayer;
        Messenger<Arbiter.PlayerMode>.AddListener(MetaScene.Api, "GetPlayerMode", (ref Arbiter.PlayerMode m) => m = mode);
        var slot = new GameObject("boostSlot");
        var excluder = MetaScene.Add<BoostExcluder>("boosts");
        excluder.m_OnlyTargetExcludeListItems = true;
        excluder.m_TargetItemsToExclude = new[] { slot };
        NetworkObject.SetMatchType(NetworkLobbyBase.MatchTypes.PVP);
        bool joined = true;
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.JoinedPreRoom, ref joined);
        Assert.False(slot.activeSelf);
        NetworkObject.SetMatchType(NetworkLobbyBase.MatchTypes.COOP);
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.JoinedPreRoom, ref joined);
        Assert.True(slot.activeSelf);
        NetworkObject.SetMatchType(NetworkLobbyBase.MatchTypes.PVP);
        mode = Arbiter.PlayerMode.Singleplayer;
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.JoinedPreRoom, ref joined);
        NetworkObject.SetMatchType(NetworkLobbyBase.MatchTypes.COOP);
        Assert.True(slot.activeSelf);
    }
}
