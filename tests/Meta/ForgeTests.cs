// Job 13: forge: the forge scene shows a weapon's elements from the lobby's loadout, starts forging one, and shows it forging and forged.
using System;
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaForgeTests
{
    static ForgeElement Element(string name, params GameObject[] requires)
    {
        ForgeElement e = MetaScene.Add<ForgeElement>(name);
        e.m_ElementName = name;
        e.m_IsForgebale = true;
        e.m_RequiredElements = requires;
        e.m_RequireAllElements = true;
        e.m_LockedState = new GameObject("locked"); e.m_LockedState.transform.parent = e.transform;
        var unlocked = MetaScene.Add<ForgeElementUI>("unlocked", e.gameObject);
        unlocked.m_OptionID = 401;
        MetaScene.Button(unlocked, "Forge", unlocked.gameObject);
        e.m_UnlockedState = unlocked.gameObject;
        var forging = MetaScene.Add<ForgeElementUI>("forging", e.gameObject);
        forging.m_ProgressText = MetaScene.Add<SpriteText>("time", forging.gameObject);
        e.m_ForgeingState = forging.gameObject;
        e.m_ForgedState = new GameObject("forged"); e.m_ForgedState.transform.parent = e.transform;
        return e;
    }

    static void Delta(string change) => Messenger<string>.BroadcastToAllListeners("QueueForgeElementChange", ref change);

    [Fact]
    public void Forge_TheLobbyHoldsTheDefinition_TheMenuPageShowsItsElements_StartsOne_ShowsItForgingThenUnlocksTheNext()
    {
        // The lobby server's scene holds the forge definition; its elements spend catalogue options.
        UnityEngine.PlayerLoop.Reset();
        ServerScenes.Register(new BootScenes.Options());
        Application.LoadLevel(ServerScenes.Lobby);
        UnityEngine.PlayerLoop.RunFrames(1);
        ForgeDefinition lobbyForge = UnityEngine.Object.FindObjectOfType<NetworkLobby_Lobby>().m_ForgeDefinition;
        var catalogue = new Backend.Store(null, "127.0.0.1").Options;
        Assert.All(lobbyForge.m_Elements, e => Assert.True(catalogue.ContainsKey(e.OptionID)));

        RunMenu.Load();
        MetaScene.Opt(1120, "forge", count: 1);
        Messenger<bool>.AddListener(MetaScene.Api, MsgKeys.IsConnectedToLobby, (ref bool c) => c = true);
        var upgrades = MetaScene.Record<int, string>("RequestUpgradeForgeElement");
        ForgeManager.ActiveWeaponID = 12;
        RunMenu.Press("ButtonForge.OnPress");
        ForgeElement ember = GameObject.Find("Ember").GetComponent<ForgeElement>(), frost = GameObject.Find("Frost").GetComponent<ForgeElement>();

        var loadout = new ForgeLoadout("");   // the lobby's answer: nothing forged yet
        Messenger<ForgeLoadout>.BroadcastToAllListeners("SetCurrentForgeLoadout", ref loadout);
        Assert.True(ember.m_UnlockedState.activeSelf);
        Assert.True(frost.m_LockedState.activeSelf);

        RunMenu.Press("EmberUnlocked.Forge");
        Assert.Equal(new[] { (12, "Ember") }, upgrades);

        Delta("Ember:1/" + (DateTime.UtcNow + TimeSpan.FromHours(1)).Ticks);
        UnityEngine.PlayerLoop.RunFrames(30);
        Assert.Equal(ForgeElement.State.FORGING, ember.ElementState);
        Assert.StartsWith("00:59:", ember.m_ForgeingState.GetComponent<ForgeElementUI>().m_ProgressText.Text);
        Assert.True(frost.m_LockedState.activeSelf);

        Delta("Ember:");
        UnityEngine.PlayerLoop.RunFrames(30);
        Assert.True(ember.m_ForgedState.activeSelf);
        Assert.Equal(ForgeElement.State.UNLOCKED, frost.ElementState);
        ForgeManager.ActiveWeaponID = -1;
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

    [Fact]
    public void ForgeButtons_OtherWeaponForgingBlocksStart_FinishNowNeedsAToken()
    {
        MetaScene.Reset();
        MetaScene.Opt(401, "forgeelement", count: 1);
        MetaScene.Opt(4342, "forgetoken");
        Messenger<bool>.AddListener(MetaScene.Api, MsgKeys.IsConnectedToLobby, (ref bool c) => c = true);
        var upgrades = MetaScene.Record<int, string>("RequestUpgradeForgeElement");
        var finishes = MetaScene.Record<int, string>("RequestFinishForgeElement");
        var boxes = MetaScene.Boxes();
        ForgeManager.ActiveWeaponID = 12;
        MetaScene.Add<ForgeManager>("forge").m_LoadDefaultLoadout = false;
        ForgeElement a = Element("a");
        UnityEngine.PlayerLoop.RunFrames(1);
        var loadout = new ForgeLoadout("");
        Messenger<ForgeLoadout>.BroadcastToAllListeners("SetCurrentForgeLoadout", ref loadout);
        // The lobby's loadout of another weapon has an element still forging.
        long acc = -1; int other = 13; string forging = "b:1/" + (DateTime.UtcNow + TimeSpan.FromHours(1)).Ticks;
        Messenger<long, int, string>.BroadcastToAllListeners("EndAPI:UpdateForgeLoadoutLocal", ref acc, ref other, ref forging);

        MetaScene.Tap(a.m_UnlockedState.GetComponentInChildren<UIButton>());
        Assert.Empty(upgrades);
        Assert.Single(boxes);

        var ui = a.m_ForgeingState.GetComponent<ForgeElementUI>();
        ui.m_ElementName = "a";
        UIButton finish = MetaScene.Button(ui, "FinishNow", ui.gameObject);
        MetaScene.Tap(finish);
        Assert.Empty(finishes);
        Assert.Equal(2, boxes.Count);
        MetaScene.Options[4342].UserValues.Count = 1;
        MetaScene.Tap(finish);
        Assert.Equal(new[] { (12, "a") }, finishes);
        ForgeManager.ActiveWeaponID = -1;
    }
}
