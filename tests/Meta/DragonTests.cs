// Job 11 (its job test is tests/Menu/DragonTests.cs): evolving needs three copies, the last dragon is not sold, skins.
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaDragonTests
{
    static PanelCombineDragonsItem Row(PanelCombineDragons panel, string name, string combineMethod)
    {
        var row = MetaScene.Add<PanelCombineDragonsItem>(name, panel.gameObject);
        row.m_TierCountText = MetaScene.Add<SpriteText>("count", row.gameObject);
        row.m_CombineButton = MetaScene.Button(panel, combineMethod, row.gameObject);
        row.m_SellButton = MetaScene.Button(row, "SellBackSingleItem", row.gameObject);
        return row;
    }

    static PanelCombineDragons Evolve(int copies, int tier2Copies)
    {
        MetaScene.Opt(20, "ship").Extras["sellback"] = "40";
        MetaScene.Opt(21, "dragontier").Extras["sellback"] = "90";
        var mine = new UserOption(20) { Count = copies, Children = new Dictionary<int, UserOption> { { 21, new UserOption(21) { Count = tier2Copies } } } };
        MetaScene.Options[20].UserValues = mine;
        Messenger<long>.AddListener(MetaScene.Api, "EndAPI:GetLocalAccountID", (ref long a) => a = 5);
        var panel = MetaScene.Add<UIPanel>("combine").gameObject.AddComponent<PanelCombineDragons>();
        panel.m_Tier2Option = 21;
        panel.m_CombineTier1 = Row(panel, "tier1", "CombineTier1");
        panel.m_CombineTier2 = Row(panel, "tier2", "CombineTier2");
        UnityEngine.PlayerLoop.RunFrames(1);
        // The store thumbnail's Evolve button opens the panel this way.
        panel.gameObject.BroadcastMessage("OpenCombineDragonsPanel", new PanelShipThumbnail.CombiningData { ShipID = 20, ShipType = PanelShipThumbnail.Type.SHIP });
        return panel;
    }

    [Fact]
    public void Dragons_TooFewCopiesToCombine_AndLastDragonCannotBeSold()
    {
        MetaScene.Reset();
        var combines = MetaScene.Record<long, int, int>("EndAPI:RequestTierCombineOption");
        PanelCombineDragons panel = Evolve(2, 0);
        Assert.False(panel.m_CombineTier1.m_CombineButton.controlIsEnabled);
        MetaScene.Tap(panel.m_CombineTier1.m_CombineButton);
        Assert.Empty(combines);
        Assert.False(panel.m_CombineTier1.m_SellButton.IsHidden());
        Assert.True(panel.m_CombineTier2.m_SellButton.IsHidden());   // no tier-2 copy

        MetaScene.Options[20].UserValues.Count = 1;   // one dragon left in all tiers
        var updates = new UserOptionUpdateList();
        Messenger<UserOptionUpdateList>.BroadcastToAllListeners("EndAPI:UserOptionsUpdated", ref updates);
        Assert.Equal("1", panel.m_CombineTier1.m_TierCountText.Text);
        Assert.True(panel.m_CombineTier1.m_SellButton.IsHidden());
    }

    [Fact]
    public void Skins_OwnedIsSelected_UnownedOffersPurchase_HiddenOnesIgnored()
    {
        MetaScene.Reset();
        var selects = MetaScene.Record<int, int>("SelectShipSkinByIndex");
        var buys = MetaScene.Record<int>("PurchaseSkinDialog");
        MetaScene.Opt(61, "skin", pc: 5, count: 1).Visible = true;
        MetaScene.Opt(62, "skin", pc: 5).Visible = true;
        MetaScene.Opt(63, "skin", pc: 5);   // not shown in the store
        GameObject ship = PlayerLoop.MakePrefab("dragon");
        SkinList skins = ship.AddComponent<SkinList>();
        skins.m_ShipOptionID = 20;
        skins.m_Skins = new[] { new SkinList.Skin(), new SkinList.Skin { m_OptionID = 61 }, new SkinList.Skin { m_OptionID = 62 }, new SkinList.Skin { m_OptionID = 63 } };
        MetaScene.Add<PlayerShipList>("ships").m_ShipPrefabs = new[] { ship };
        var buttons = new UISkinSelect[4];
        for (int i = 0; i < 4; i++)
        {
            GameObject go = MetaScene.Asleep("skin" + i);
            buttons[i] = go.AddComponent<UISkinSelect>();
            buttons[i].m_SkinIndex = i;
            UIButton own = go.AddComponent<UIButton>();
            own.scriptWithMethodToInvoke = buttons[i];
            own.methodToInvoke = "SelectSkin";
            MetaScene.Wake(go);
            buttons[i].SetShipIndex(0);   // the dragon page shows its skins
        }
        foreach (UISkinSelect b in buttons) MetaScene.Tap(b.GetComponent<UIButton>());
        Assert.Equal(new[] { (0, 0), (1, 0) }, selects);
        Assert.Equal(new[] { 62 }, buys);
        Assert.True(buttons[3].GetComponent<UIButton>().IsHidden());
    }
}
