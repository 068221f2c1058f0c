// Beside tests/Menu/DragonTests.cs: the last dragon is not sold.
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
}
