// Start program: the store's pack parts — the dragon pack's reveal panel with its hatch slots, the new-items list, and the crystal / dragon buck / real-money buttons of the thumbnails and purchase box.
using UnityEngine;
using static SceneKit;
using static MenuPanels;
using Menu = MainMenuManager.Menu;

public static class StorePanels
{
    public const int DragonPack = 1101;   // the catalogue's dragon egg pack

    /// <summary>A store thumbnail's dragon buck and real-money buttons (their price labels beside the crystal one's).</summary>
    public static void Thumbnail(StoreItemThumbnail t)
    {
        foreach (UIButton b in new[] { t.buttonBuyIGC, t.buttonBuyPC = Add<UIButton>(Obj("BuyPc", t.gameObject)), t.buttonBuyIAP = Add<UIButton>(Obj("BuyIap", t.gameObject)) })
            Label("Price", b.gameObject);
    }

    /// <summary>The purchase box's real-money part: its price text and buy button.</summary>
    public static void Purchase(PurchaseDialogListener d)
    {
        GameObject go = d.gameObject;
        d._iapAmountText = Label("Iap", go);
        d._panelBuyWithIap = Add<UIPanel>(Obj("WithIap", go), x => x.deactivateAllOnDismiss = true);
        d._buttonBuyWithIap = Add<UIButton>(Obj("BuyWithIap", d._panelBuyWithIap.gameObject));
    }

    public static void Build(MainMenuManager mm, GameObject ui)
    {
        // The dragon pack's reveal: stays in the scene listening for "ShowPackPanel"; hatch opens a pack (the web API's use),
        // each slot shows one of the dragons that came out and opens on its button; buy buttons per currency.
        GameObject reveal = Obj("PanelPackReveal", ui);
        Add<UIPanel>(reveal);
        Add<RandomPackReveal>(reveal, r =>
        {
            r.m_DragonPackOptionID = DragonPack; r.m_PackType = PanelPackThumbnail.PackType.SHIP; r.m_UnopenedPackObjectHandle = "";
            r.m_DragonPackRemainingCount = Label("Remaining", reveal); r.m_ClickToOpenText = Label("ClickToOpen", reveal);
            r.m_PackCostIgc = Label("CostIgc", reveal); r.m_PackCostPc = Label("CostPc", reveal); r.m_PackCostIap = Label("CostIap", reveal);
            r.m_HatchButton = Button("Hatch", reveal, r, "OnOpenDragonPack"); r.m_DoneHatchingButton = Button("DoneHatching", reveal, r, "OnDoneHatchingPressed");
            Button("BuyPackIgc", reveal, r, "OnPurchaseDragonsPressed_IGC"); Button("BuyPackPc", reveal, r, "OnPurchaseDragonsPressed_PC"); Button("BuyPackIap", reveal, r, "OnPurchaseDragonsPressed_IAP");
            r.m_Slots = new RandomPackItem[2];
            for (int i = 0; i < r.m_Slots.Length; i++)
            {
                string id = "dragonspot" + (i + 1);
                GameObject slot = Obj(id, reveal);
                r.m_Slots[i] = Add<RandomPackItem>(slot, s =>
                {
                    s.m_Identifier = id; s.m_ShowPlayerPreviewOnReveal = false;
                    s.m_ShipName = Label("Name", slot); s.m_ShipTier = Label("Tier", slot);
                    s.m_DragonUnrevealed = Obj("Egg", slot); s.m_ItemRevealed = Obj("Revealed", slot);
                    s.m_OpenButton = Add<UIButton>(Obj("Open" + (i + 1), slot));
                    Add<RandomPackItemButton>(s.m_OpenButton.gameObject, o => o.m_Identifier = id);
                    s.m_OpenButton.scriptWithMethodToInvoke = s.m_OpenButton.GetComponent<RandomPackItemButton>(); s.m_OpenButton.methodToInvoke = "OnButtonPress";
                });
            }
        });
        // What a purchase, pack or reward unlocked: a row per item in the list.
        Panel(mm, ui, Menu.NewItems, false, p => Add<NewItemList>(p, l =>
        {
            Add<UIScrollList>(Obj("Items", p));
            l._defaultPrefab = PlayerLoop.MakePrefab("NewItem", go => { Add<UIListItemContainer>(go); Label("Name", go); });
        }));
    }

    /// <summary>The dragon pack's thumbnail that heads the dragon list: pressing it scrolls the list to it, which brings in the reveal.</summary>
    public static PanelPackThumbnail PackThumbnail() => Prefab<PanelPackThumbnail>("PackThumbnail", t =>
    {
        Add<UIListItemContainer>(t.gameObject);
        t.m_OptionID = DragonPack; t.m_Type = PanelPackThumbnail.PackType.SHIP; t.m_ButtonShip = Add<UIButton>(Obj("Buy", t.gameObject));
    });

    static UIButton Button(string name, GameObject parent, MonoBehaviour script, string method) =>
        Add<UIButton>(Obj(name, parent), b => { b.scriptWithMethodToInvoke = script; b.methodToInvoke = method; });
}
