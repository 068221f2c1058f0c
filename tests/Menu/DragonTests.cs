// With three copies of a dragon (three egg packs) the player evolves it to tier II from the dragon list (the panel names what each tier adds),
// then sells a copy of the other dragon back, and evolves three tier II copies to tier III; a skin not yet bought is offered for purchase, a bought one is selected on its dragon, and a bought avatar is listed; the evolved dragon has its tier in a match.
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenuDragonTests : MenuTest
{
    // The open box's accept button, as the player presses it.
    static void Accept() => MetaScene.Tap(Object.FindObjectsOfType<PanelMessageBox>().Single(b => b.gameObject.activeInHierarchy).m_AcceptButton);

    // An offline match won with a 250-crystal reward mark, as the match end sends it.
    static void WinWithAMark(HttpClient http, string api, string id)
    {
        string token = System.Text.Json.JsonDocument.Parse(http.GetStringAsync(api + "account/offlineaction?oAction=0&" + id).Result).RootElement.GetProperty("MatchToken").GetString();
        http.GetStringAsync(api + "account/offlineaction?oAction=1&won=true&mark=5&token=" + token + "&" + id).Wait();
    }

    // Egg packs bought in the open store and opened, one at a time: each brings an Ember dragon, the account then owning copies first to last.
    static void BuyAndOpenPacks(int first, int last)
    {
        for (int i = first; i <= last; i++)
        {
            MenuBoot.Press("Dragon egg pack.OnBuyIgc");
            MenuBoot.Press("PurchaseDialog(Clone).OnBuyWithIgc");
            Assert.True(MenuBoot.RunUntil(() => QuavaVoAPIUtilities.GetOptionCount(StorePanels.DragonPack) == 1));
            MenuBoot.Press("PanelPackReveal.OnOpenDragonPack");
            Assert.True(MenuBoot.RunUntil(() => QuavaVoAPIUtilities.GetOptionCount(1102) == i));
        }
    }

    [Fact]
    public void ThreeCopiesEvolveToTierTwo_AndACopySellsBackForItsCrystals()
    {
        MenuBoot.SignIn();
        // Two offline wins with a 250-crystal reward mark (as the match end sends them) and the daily reward pay for the packs.
        string api = QuavaVoAPI.m_Url, id = "ID=" + MenuBoot.User.EndAccountID;
        using (var http = new HttpClient())
            for (int i = 0; i < 2; i++)
                WinWithAMark(http, api, id);
        MenuBoot.Press("ButtonDaily.OnPress");
        MenuBoot.Press("PanelDaily.OnClaim");   // its answer brings the account's balance: 500 + 100
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.User.IgcBalance == 600));
        MenuBoot.Press("MainMenu.OpenShopMenu");
        BuyAndOpenPacks(1, 3);

        MenuBoot.Press("ButtonDragons.OnPress");
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.Find<PanelShipThumbnail>("Ember dragon") != null));
        MenuBoot.Press("Ember dragon.OnCombineDragon");
        PanelCombineDragons combine = MenuBoot.Find<PanelCombineDragons>("PanelCombinePanel");
        Assert.Equal("3", combine.m_CombineTier1.m_TierCountText.Text);
        Assert.Equal(("+10% Armor", "+10% Armor\n-10% Mana Cost"), (combine.m_Tier2UpgradeText.Text, combine.m_Tier3UpgradeText.Text));   // what each tier adds
        MenuBoot.Press("PanelCombinePanel.CombineTier1");
        Accept();
        Assert.True(MenuBoot.RunUntil(() => combine.m_CombineTier2.m_TierCountText.Text == "1"));
        Assert.Equal("1", combine.m_CombineTier1.m_TierCountText.Text);   // the evolved dragon's copy: it stays owned, as the lobby's pick asks
        QuavaVoAPIUtilities.GetOption(1102, out _, out bool owned);
        Assert.True(owned);

        double before = MenuBoot.User.IgcBalance;
        MenuBoot.Press("Frost dragon.OnCombineDragon");
        MenuBoot.Press("Tier1.SellBackSingleItem");
        MenuBoot.Press("MessageBoxSellItem.OnAccept");   // the box's accept, as the README presses it
        Assert.True(MenuBoot.RunUntil(() => QuavaVoAPIUtilities.GetOptionCount(1103) == 2));
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.User.IgcBalance == before + 200));

        // Tier III: two more Tier II evolves (two more packs each, a third won match paying), the Tier II row's evolve disabled with a count needed until three copies, then their evolve.
        using (var http = new HttpClient())
            WinWithAMark(http, api, id);
        for (int copies = 2; copies <= 3; copies++)
        {
            MenuBoot.Press("MainMenu.OpenShopMenu");
            BuyAndOpenPacks(2, 3);
            MenuBoot.Press("ButtonDragons.OnPress");
            MenuBoot.Press("Ember dragon.OnCombineDragon");
            MenuBoot.Press("PanelCombinePanel.CombineTier1");
            Accept();
            Assert.True(MenuBoot.RunUntil(() => combine.m_CombineTier2.m_TierCountText.Text == copies.ToString()));
            Assert.Equal((copies == 3, copies == 3 ? "" : "1 more to evolve"), (combine.m_CombineButton2.controlIsEnabled, combine.m_CombineTier2.m_CombineText.Text));
        }
        MenuBoot.Press("PanelCombinePanel.CombineTier2");
        Accept();
        Assert.True(MenuBoot.RunUntil(() => combine.m_CombineTier3.m_TierCountText.Text == "1"));
        Assert.Equal(("0", "1"), (combine.m_CombineTier2.m_TierCountText.Text, combine.m_CombineTier1.m_TierCountText.Text));

        // The Ember dragon's skin and an avatar, bought in the store: the dragon's skin button offers the skin for purchase, then selects it; the avatars page lists the avatar.
        var offers = new System.Collections.Generic.List<int>();
        Messenger<int>.AddListener(GameObject.Find("MainMenu"), "PurchaseSkinDialog", (ref int skin) => offers.Add(skin));
        MenuBoot.Press("Ember dragon/Skin1.SelectSkin");
        Assert.Equal(new[] { 1106 }, offers);
        MenuBoot.Press("MainMenu.OpenShopMenu");
        foreach (string bought in new[] { "Ember skin", "Knight" })
        {
            MenuBoot.Press(bought + ".OnBuyIgc");
            MenuBoot.Press("PurchaseDialog(Clone).OnBuyWithIgc");
        }
        Assert.True(MenuBoot.RunUntil(() => QuavaVoAPIUtilities.GetOptionCount(1107) == 1));
        var skins = new System.Collections.Generic.List<int>();
        Messenger<int, int>.AddListener(GameObject.Find("MainMenu"), "SelectShipSkinByIndex", (ref int skin, ref int ship) => skins.Add(skin));
        MenuBoot.Press("ButtonDragons.OnPress");
        MenuBoot.Press("Ember dragon/Skin1.SelectSkin");
        Assert.Equal(new[] { 1 }, skins);
        MenuBoot.Press("ButtonAvatarsMobile.OnPress");   // the avatars page opens (through the menu's panel manager)
        Assert.True(MenuBoot.RunUntil(() => MenuBoot.Find<PanelShipThumbnail>("Knight") != null));

        // The evolved dragon, picked in the offline pre-room, has its Tier II effect in the match.
        foreach (string press in new[] { "MainMenu.JoinGameBox_SinglePlayer", "ButtonDragons.OnPress", "Ember dragon.OnShipSelected", "MainMenu.OnReady" }) MenuBoot.Press(press);
        PlayerLoop.Paced = false;   // the match itself runs as fast as the frames go
        var effects = new System.Collections.Generic.List<StatusEffect>();
        Assert.True(MenuBoot.RunUntil(() => ZoneMatch.Ship(ZoneMatch.Players().Find(p => p.m_IsMe)) is GameObject ship
            && Messenger<System.Collections.Generic.List<StatusEffect>>.Broadcast(ship, "GetStatusEffectList", ref effects, true) && effects.Exists(e => e.m_StatusName == "Tier II"), 1800));
        NetworkLobby_Client.sm_OfflinePlayerList = null;   // the room's players, which the lobby client keeps across scenes
    }

    // The avatars page, once in, sends its avatar (none chosen yet) to the local player's preview (the preview without an identifier).
    [Fact]
    public void AvatarsPage_SendsItsAvatarToThePlayersPreview()
    {
        MenuBoot.SignIn();
        var previews = new System.Collections.Generic.List<(string id, NetworkLobby_Client.PlayerInfo info)>();
        Messenger<string, NetworkLobby_Client.PlayerInfo>.AddListener(GameObject.Find("MainMenu"), "ShowPlayerPreview", (ref string id, ref NetworkLobby_Client.PlayerInfo info) => previews.Add((id, info)));
        MenuBoot.Press("ButtonAvatarsMobile.OnPress");
        Assert.True(MenuBoot.RunUntil(() => previews.Count > 0));
        Assert.Equal("", previews[0].id);
        Assert.True(previews[0].info.IsLocalPlayer);
        Assert.Equal(-1, previews[0].info.SelectedAvatar);   // none chosen yet: the page shows no avatar
        Assert.Equal("", MenuBoot.Find<PanelAvatars>("PanelAvatarsMobile").m_SelectedAvatarName.Text);
    }
}
