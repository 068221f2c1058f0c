// Job 18: pre-match boosts: the grid lists owned boosts first, a click in the pre-room picks one, auto-select draws from owned copies.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaBoostTests
{
    static BoostThumbnailContainer Grid(int[] owned)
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
        return grid;
    }

    static PanelBoostThumbnail[] Thumbs(BoostThumbnailContainer grid) => grid.GetComponentsInChildren<PanelBoostThumbnail>();

    [Fact]
    public void Boosts_GridListsOwnedFirst_ClickPicksOwnedOnly()
    {
        MetaScene.Reset();
        var picks = MetaScene.Record<int, int>(MsgKeys.SetUserBoostType);
        BoostThumbnailContainer grid = Grid(new[] { 2, 0, 1 });
        PanelBoostThumbnail[] thumbs = Thumbs(grid);
        Assert.Equal(new[] { 0, 2, 1 }, System.Array.ConvertAll(thumbs, t => t.boostIndex));
        Assert.Equal(new[] { "x2", "x1", "x0" }, System.Array.ConvertAll(thumbs, t => t.textSelectedSlotNumber.Text));

        MetaScene.Tap(thumbs[2].buttonMain);   // not owned
        MetaScene.Tap(thumbs[1].buttonMain);
        Assert.Equal(new[] { (2, 0) }, picks);
    }

    [Fact]
    public void Boosts_AutoSelectDrawsFromOwnedCopies_AndFollowsPurchases()
    {
        MetaScene.Reset();
        var picks = MetaScene.Record<int, int>(MsgKeys.SetUserBoostType);
        BoostThumbnailContainer grid = Grid(new[] { 1, 0, 0 });
        Messenger.BroadcastToAllListeners("DoAutoSelectBoost");
        Assert.Equal(new[] { (0, 0) }, picks);   // one copy owned: only slot 0 is filled

        MetaScene.Options[501].UserValues.Count = 3;   // bought three of boost 1
        int id = 501; var ok = QuavaVoAPI.PurchaseResponse.SUCCESS; string msg = ""; QuavaVoAPIModels.TransactionResult tr = null;
        Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.BroadcastToAllListeners("EndAPI:PurchaseResponse", ref id, ref ok, ref msg, ref tr);
        UnityEngine.PlayerLoop.RunFrames(1);
        Assert.Equal(new[] { "x1", "x3", "x0" }, System.Array.ConvertAll(Thumbs(grid), t => t.textSelectedSlotNumber.Text));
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
