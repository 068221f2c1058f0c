// Job 11 (its job test is tests/Menu/DragonTests.cs): the last dragon is not sold; skins.
using System.Collections.Generic;
using QuavaVoAPIModels;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MetaDragonTests
{
    // The run/ menu's evolve panel, opened for a dragon (option 1102) as its thumbnail's Evolve button opens it.
    [Fact]
    public void Dragons_TheLastDragonCannotBeSold()
    {
        RunMenu.Load();
        MetaScene.Opt(1102, "ship").Extras["sellback"] = "40";
        MetaScene.Opt(DragonPanels.Tier2, "dragontier").Extras["sellback"] = "90";
        MetaScene.Options[1102].UserValues = new UserOption(1102) { Count = 2, Children = new Dictionary<int, UserOption> { { DragonPanels.Tier2, new UserOption(DragonPanels.Tier2) } } };
        var panel = GameObject.Find("PanelCombinePanel").GetComponent<PanelCombineDragons>();
        panel.gameObject.BroadcastMessage("OpenCombineDragonsPanel", new PanelShipThumbnail.CombiningData { ShipID = 1102, ShipType = PanelShipThumbnail.Type.SHIP });
        Assert.False(panel.m_CombineTier1.m_SellButton.IsHidden());
        Assert.True(panel.m_CombineTier2.m_SellButton.IsHidden());   // no tier-2 copy

        MetaScene.Options[1102].UserValues.Count = 1;   // one dragon left in all tiers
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
