// Start program: the dragons page — the dragon list (headed by the dragon pack) with a thumbnail per dragon, the evolve panel with a row per tier,
// the sell-back box's item, the skin choice of a thumbnail and the avatar page.
using UnityEngine;
using static SceneKit;
using static MenuPanels;
using Menu = MainMenuManager.Menu;

public static class DragonPanels
{
    public const int Tier2 = 1104, Tier3 = 1105;   // the catalogue's dragon tier options

    public static void Build(MainMenuManager mm, GameObject ui)
    {
        // A dragon's thumbnail: name, copies owned, buy buttons per currency, the evolve button (three copies) and its skin buttons.
        PanelShipThumbnail thumb = Prefab<PanelShipThumbnail>("DragonThumbnail", t =>
        {
            GameObject go = t.gameObject;
            Add<UIListItemContainer>(go);
            t.m_Type = PanelShipThumbnail.Type.SHIP; t.m_Tier2Option = Tier2; t.m_Tier3Option = Tier3; t.hasRolloverPopup = false;
            t.textShipName = Label("Name", go); t.amountOwned = Label("Owned", go);
            t.buttonShip = Add<UIButton>(Obj("Dragon", go));
            foreach (UIButton b in new[] { t.buttonBuyIGC = Add<UIButton>(Obj("BuyIgc", go)), t.buttonBuyPC = Add<UIButton>(Obj("BuyPc", go)), t.buttonBuyIAP = Add<UIButton>(Obj("BuyIap", go)) })
                Label("Price", b.gameObject);
            t.m_CombineButton = Add<UIButton>(Obj("Evolve", go), b => { b.scriptWithMethodToInvoke = t; b.methodToInvoke = "OnCombineDragon"; });
            t.buttonSkin = new[] { Skin("Skin0", go, 0), Skin("Skin1", go, 1) };
        });
        // The dragons page: the list snaps to the pressed entry (the pack's thumbnail brings in its reveal).
        Panel(mm, ui, Menu.Dragons, true, p =>
        {
            GameObject list = Obj("DragonList", p);
            Add<ShipThumbnailContainer>(list, c =>
            {
                c.m_Type = ShipThumbnailContainer.Type.SHIPS; c.m_ThumbnailPrefab = thumb; c.m_BuyPackThumbnailPrefab = StorePanels.PackThumbnail();
                c.m_ScrollList = Add<UIScrollList>(list); c.m_CenterSelectionMode = true; c.m_ShipsPerRow = 1;
            });
        });
        // Evolve: a row per tier with its copies, evolve buttons for tiers 1 and 2 (asked through a box), sell-back per row.
        GameObject evolve = null;
        Panel(mm, ui, Menu.CombinePanel, false, p => Add<PanelCombineDragons>(evolve = p, c =>
        {
            c.m_Tier2Option = Tier2; c.m_Tier3Option = Tier3;
            c.m_PanelTitleText = Label("Title", p); c.m_Tier2UpgradeText = Label("Tier2Upgrade", p); c.m_Tier3UpgradeText = Label("Tier3Upgrade", p);
            c.m_DragonsCombinePanel = Obj("Dragons", p); c.m_WeaponsCombinePanel = Obj("Weapons", p);
            c.m_CombineButton1 = Add<UIButton>(Obj("EvolveTier1", p), b => { b.scriptWithMethodToInvoke = c; b.methodToInvoke = "CombineTier1"; });
            c.m_CombineButton2 = Add<UIButton>(Obj("EvolveTier2", p), b => { b.scriptWithMethodToInvoke = c; b.methodToInvoke = "CombineTier2"; });
            // The tier 1 and 2 rows hold their tier's evolve button (disabled under three copies, the row telling how many more are needed).
            c.m_CombineTier1 = Row("Tier1", c.m_DragonsCombinePanel, c.m_CombineButton1); c.m_CombineTier2 = Row("Tier2", c.m_DragonsCombinePanel, c.m_CombineButton2); c.m_CombineTier3 = Row("Tier3", c.m_DragonsCombinePanel, null);
            // Once in, it prints what it shows: its title, what each tier adds (Tier III's text holds Tier II's too) and each row's copies (with the count still needed to evolve).
            p.GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionStartDelegate(t => System.Console.WriteLine("[panel] PanelCombinePanel "
                + c.m_PanelTitleText.Text + "; Tier II: " + c.m_Tier2UpgradeText.Text.Replace("\n", ", ") + "; Tier III: " + c.m_Tier3UpgradeText.Text.Replace("\n", ", ") + "; copies "
                + string.Join(", ", System.Array.ConvertAll(new[] { c.m_CombineTier1, c.m_CombineTier2, c.m_CombineTier3 }, r => r.m_TierCountText.Text + (string.IsNullOrEmpty(r.m_CombineText.Text) ? "" : " (" + r.m_CombineText.Text + ")")))));
        }));
        evolve.SetActive(true);   // in the scene from the start: a thumbnail's evolve button sends to it before it is brought in
        // The sell-back box shows the item sold and its crystals (the box the menu makes from its MessageBoxSellItem entry, which the item's name must match).
        foreach (MainMenuManager.PanelEntry e in mm.m_UIPanels)
            if (e != null && e.label == "MessageBoxSellItem")
            {
                GameObject box = e.prefabPanel.gameObject;
                Add<PanelSellItem>(box, s => s.m_SellReward = Label("Reward", box));
            }
        // Avatars: the avatars of the registry, and the chosen one's name and description.
        PanelShipThumbnail avatar = Prefab<PanelShipThumbnail>("AvatarThumbnail", t =>
        {
            Add<UIListItemContainer>(t.gameObject);
            t.m_Type = PanelShipThumbnail.Type.AVATAR; t.hasRolloverPopup = false; t.textShipName = Label("Name", t.gameObject); t.buttonShip = Add<UIButton>(Obj("Avatar", t.gameObject));
        });
        Panel(mm, ui, Menu.AvatarsMobile, false, p =>
        {
            Add<PanelAvatars>(p, a => { a.m_SelectedAvatarName = Label("Name", p); a.m_SelectedAvatarDescription = Label("Description", p); });
            GameObject list = Obj("AvatarList", p);
            Add<ShipThumbnailContainer>(list, c => { c.m_Type = ShipThumbnailContainer.Type.AVATARS; c.m_ThumbnailPrefab = avatar; c.m_ScrollList = Add<UIScrollList>(list); c.m_ShipsPerRow = 1; });
        });
    }

    // A skin button of a thumbnail (its lock image shows until the skin is owned).
    static UISkinSelect Skin(string name, GameObject parent, int index)
    {
        GameObject go = Obj(name, parent);
        Add<UIButton>(go);
        return Add<UISkinSelect>(go, s => { s.m_SkinIndex = index; s.m_LockImage = Add<PackedSprite>(Obj("Lock", go)); });
    }

    static PanelCombineDragonsItem Row(string name, GameObject parent, UIButton evolve)
    {
        GameObject go = Obj(name, parent);
        return Add<PanelCombineDragonsItem>(go, r =>
        {
            r.m_CombineButton = evolve; r.m_CombineText = Label("Evolve", go); r.m_TierCountText = Label("Count", go);
            r.m_SellButton = Add<UIButton>(Obj("Sell" + name, go), b => { b.scriptWithMethodToInvoke = r; b.methodToInvoke = "SellBackSingleItem"; });
            Label("Price", r.m_SellButton.gameObject);
        });
    }
}
