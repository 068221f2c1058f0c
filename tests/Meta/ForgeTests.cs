// Forge: a bought ore is forged in a weapon's forge through the lobby; the definition's rules; the forge page's buttons.
using System;
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaForgeTests
{
    // The start's roles: the player buys an ore, opens a weapon's forge (the forge zone, whose loadout the lobby sends) and forges the
    // ore there; the lobby, holding the same definition, spends it through the backend.
    [Fact]
    public void Forge_ABoughtOreIsForgedInTheWeaponsForge_TheLobbySpendsIt()
    {
        using var host = new RunHost();
        host.Start("lobby");
        RunWorld client = host.Start("client", 4343);
        foreach (string press in new[] { "ButtonDaily.OnPress", "PanelDaily.OnClaim", "MainMenu.OpenShopMenu", "Ember ore.OnBuyIgc", "PurchaseDialog(Clone).OnBuyWithIgc", "ButtonForge.OnPress", "Weapon6.OnForgeGoto" })
            Assert.True(host.Press(press, client), press);
        Assert.True(host.UntilLogged("Received Forge Loadout (6)"), host.Log);
        Assert.Equal(1, (int)client.Call(nameof(RunSide.OptionCount), 1120));
        Assert.True(host.Until(() => (bool)client.Call(nameof(RunSide.Press), "EmberUnlocked.Forge")));
        Assert.True(host.UntilLogged("/forge/forgeoption -> ok"), host.Log);
        // A desktop lobby forges at once (no phone timer): the loadout it saves holds Ember done, and Frost, its ore not bought, is refused in a box.
        Assert.True(host.UntilLogged("/forge/updateforgeloadout -> ok"), host.Log);
        using (var http = new System.Net.Http.HttpClient())
            Assert.Contains("\"Loadout\":\"Ember\"", http.GetStringAsync(host.Api + "forge/getforgeloadout?ID=1001&optionID=6").Result);
        Assert.True(host.Until(() => (bool)client.Call(nameof(RunSide.Press), "FrostUnlocked.Forge")));
        Assert.True(host.UntilLogged("Message box MessageBox_YesNo: You need to have at least 1 Frost ore to forge."), host.Log);
        // The lobby's notice of the spent ore goes to the panels; the count the client's web API keeps is left to that API (as the notice's note means).
        Assert.Equal(1, (int)client.Call(nameof(RunSide.OptionCount), 1120));
    }

    [Fact]
    public void ForgeDefinition_StartNeedsPrereqsCopiesAndNoOtherWeapon_ThenCompletes()
    {
        MetaScene.Reset();
        var weapon = new UserOption(12) { Unlocked = true };
        var element = new UserOption(401) { Count = 1 };
        var stored = new Dictionary<int, UserForgeLoadout> { { 12, new UserForgeLoadout { OptionID = 12, Loadout = "" } } };
        Messenger<long, int, UserOption>.AddListener(MetaScene.Api, "EndAPI:GetSpecificUserOption", (ref long acc, ref int id, ref UserOption u) => u = id == 12 ? weapon : id == 401 ? element : null);
        Messenger<long, Dictionary<int, UserForgeLoadout>>.AddListener(MetaScene.Api, "EndAPI:GetUserForgeLoadouts", (ref long acc, ref Dictionary<int, UserForgeLoadout> d) => d = stored);
        Messenger<long, int, string>.AddListener(MetaScene.Api, "EndAPI:UpdateForgeLoadout", (ref long acc, ref int id, ref string l) => stored[id].Loadout = l);
        var spends = MetaScene.Record<long, int, int, string>("EndAPI:ForgeOption");
        GameObject go = MetaScene.Asleep("def");
        var def = go.AddComponent<ForgeDefinition>();
        def.m_MinutesToUpgrade = def.m_MinutesToUpgradeMobile = 60;
        def.m_Elements = new[] { new ForgeDefinition.ElementDefinition { Name = "a", OptionID = 401, Prereqs = new string[0] } };
        def.m_Rewards = new[] { new ForgeDefinition.RewardDefinition { Name = "r", OptionID = 402, Prereqs = new[] { "a" }, RequiresAllPrereqs = true } };
        MetaScene.Wake(go);

        Assert.False(def.UpgradeForgeEntry(5, 12, "r", false, out int spent, out List<string> changed));   // a is not forged
        Assert.False(def.UpgradeForgeEntry(5, 12, "a", true, out spent, out changed));    // another weapon is forging
        Assert.True(def.UpgradeForgeEntry(5, 12, "a", false, out spent, out changed));
        Assert.Equal(401, spent);
        Assert.Equal((5L, 401, -1, "12:a"), spends[0]);
        Assert.StartsWith("a:1/", stored[12].Loadout);
        Assert.StartsWith("a:1/" + TimeSpan.FromMinutes(60).Ticks, changed[0]);
        Assert.False(def.UpgradeForgeEntry(5, 12, "a", false, out spent, out changed));   // already started

        stored[12].Loadout = "a";   // finished
        Assert.False(def.IsCompletelyForged(stored[12].Loadout));
        Assert.True(def.UpgradeForgeEntry(5, 12, "r", false, out spent, out changed));
        Assert.True(def.IsCompletelyForged(stored[12].Loadout));
    }

    // The run/ menu's forge page.
    [Fact]
    public void ForgeButtons_OtherWeaponForgingBlocksStart_FinishNowNeedsAToken()
    {
        RunMenu.Load();
        MetaScene.Opt(1120, "forge", count: 1);
        MetaScene.Opt(4342, "forgetoken");
        Messenger<bool>.AddListener(MetaScene.Api, MsgKeys.IsConnectedToLobby, (ref bool c) => c = true);
        var upgrades = MetaScene.Record<int, string>("RequestUpgradeForgeElement");
        var finishes = MetaScene.Record<int, string>("RequestFinishForgeElement");
        var boxes = MetaScene.Boxes();
        ForgeManager.ActiveWeaponID = 12;
        RunMenu.Press("ButtonForge.OnPress");
        var loadout = new ForgeLoadout("");
        Messenger<ForgeLoadout>.BroadcastToAllListeners("SetCurrentForgeLoadout", ref loadout);
        // The lobby's loadout of another weapon has an element still forging.
        long acc = -1; int other = 13; string forging = "Frost:1/" + (DateTime.UtcNow + TimeSpan.FromHours(1)).Ticks;
        Messenger<long, int, string>.BroadcastToAllListeners("EndAPI:UpdateForgeLoadoutLocal", ref acc, ref other, ref forging);

        RunMenu.Press("EmberUnlocked.Forge");
        Assert.Empty(upgrades);
        Assert.Single(boxes);

        string change = "Ember:1/" + (DateTime.UtcNow + TimeSpan.FromHours(1)).Ticks;   // the lobby's change: forging
        Messenger<string>.BroadcastToAllListeners("QueueForgeElementChange", ref change);
        UnityEngine.PlayerLoop.RunFrames(30);
        RunMenu.Press("EmberForging.FinishNow");
        Assert.Empty(finishes);
        Assert.Equal(2, boxes.Count);
        MetaScene.Options[4342].UserValues.Count = 1;
        RunMenu.Press("EmberForging.FinishNow");
        Assert.Equal(new[] { (12, "Ember") }, finishes);
        ForgeManager.ActiveWeaponID = -1;
    }
}
