// Job 18: pre-match boosts: the grid lists owned boosts first, a click in the pre-room picks one, auto-select draws from owned copies.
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

    // The start program's menu and zone: the boost picker lists the catalogue's boosts (owned first), buys one with premium currency (its list made
    // again once bought), picks the bought one in the pre-room; in the match the picked boost is equipped in the ship's first boost slot.
    [Fact]
    public void BoostPicker_BuysAndPicks_ThePickedBoostIsEquippedInTheMatch()
    {
        RunMenu.Load();
        MetaScene.Opt(1220, "boost", pc: 10);
        MetaScene.Opt(1221, "boost", pc: 10, count: 1);
        MetaScene.User.PcBalance = 25;
        Messenger<bool>.AddListener(MetaScene.Api, "GetIsInPreRoom", (ref bool b) => b = true);   // the lobby client in its pre-room
        var buys = MetaScene.Record<int, PurchaseDialogListener.Currency>("PurchaseDialog");
        var picks = MetaScene.Record<int, int>(MsgKeys.SetUserBoostType);
        PanelBoostThumbnail.SetCurrentSlot(0);
        RunMenu.Press("ButtonBoostSelect.OnPress");
        PanelBoostThumbnail[] thumbs = GameObject.Find("PanelBoostSelect").GetComponentsInChildren<PanelBoostThumbnail>();
        Assert.Equal(new[] { (1, "x1"), (0, "x0") }, System.Array.ConvertAll(thumbs, t => (t.boostIndex, t.textSelectedSlotNumber.Text)));
        MetaScene.Tap(thumbs[1].buttonMain);   // not owned: no pick
        thumbs[1].SendMessage("OnBuyButtonPressed");
        Assert.Equal(new[] { (1220, PurchaseDialogListener.Currency.PC) }, buys);
        MetaScene.Options[1220].UserValues.Count = 1;   // the purchase's answer: the grid is made again from the counts
        int id = 1220; var ok = QuavaVoAPI.PurchaseResponse.SUCCESS; string msg = ""; QuavaVoAPIModels.TransactionResult tr = null;
        Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.BroadcastToAllListeners("EndAPI:PurchaseResponse", ref id, ref ok, ref msg, ref tr);
        UnityEngine.PlayerLoop.RunFrames(2);
        thumbs = GameObject.Find("PanelBoostSelect").GetComponentsInChildren<PanelBoostThumbnail>();
        Assert.Equal(new[] { (0, "x1"), (1, "x1") }, System.Array.ConvertAll(thumbs, t => (t.boostIndex, t.textSelectedSlotNumber.Text)));
        MetaScene.Tap(thumbs[0].buttonMain);
        Assert.Equal(new[] { (0, 0) }, picks);

        var me = new PlayerNode();
        me.m_Boosts[0].Index = picks[0].Item1;   // as the lobby client's offline start hands on the pick
        Messenger<PlayerNode>.AddListener(MetaScene.Api, "GetOfflinePlayerNode", (ref PlayerNode n) => n = me);
        OfflineManager.SetOfflineMode(true);
        GlobalSettings.sAdventureMapName = string.Empty;
        try
        {
            ZoneScenes.Register();
            Object.DontDestroyOnLoad(ZoneScenes.Ships().gameObject);   // the ship registry, which the start scene holds
            Application.LoadLevel("Zone-MOBA");
            UnityEngine.PlayerLoop.RunFrames(120);
        }
        finally { OfflineManager.SetOfflineMode(false); }
        Hardpoints ship = me.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
        Assert.IsType<LoadoutHeal>(ship.GetLoadout((int)Hardpoints.BoostSlot.First));
        Assert.Null(ship.GetLoadout((int)Hardpoints.BoostSlot.Second));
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
