// Start program: the rune (tech) page's parts — the rune catalogue of the options (TechManager), the owned-rune list with its items, the level-gated slots,
// the combiner's slots and its combine offer.
using UnityEngine;
using static SceneKit;
using static MenuPanels;

public static class RunePanels
{
    /// <summary>Fills the rune page p (its PanelTech t): slot unlock levels, the slots, and the list of owned runes (a TechStoreItem each).</summary>
    public static void Tech(PanelTech t, GameObject p)
    {
        // The page stays awake out of view: it hears the pre-room's join and hands the lobby the current page's runes (PanelTech.OnJoinedPreRoom), which the match
        // applies to the ship.
        p.SetActive(true);
        p.GetComponent<UIPanel>().deactivateAllOnDismiss = false;
        Add<TechManager>(Obj("TechManager", p.transform.parent.gameObject));   // awake with the menu: runes are looked up by option from anywhere in it (a zone holds its own)
        // The first two slots open at level 1, then one at level 5 and one at level 10.
        t.m_TechProgressionPrefab = Prefab<TechProgression>("TechProgression", g => g.m_LoadoutTechUnlockLevels = new[] { 1, 1, 5, 10 });
        t.m_LockedTechIcon = PlayerLoop.MakePrefab("LockedTechIcon", go => Add<PackedSprite>(go));
        for (int i = 0; i < t.m_TechProgressionPrefab.m_LoadoutTechUnlockLevels.Length; i++)
        {
            GameObject slot = Obj("TechSlot" + i, p);
            Add<PanelTechSlot>(slot, s => { s.m_SlotIndex = i; s.m_TechPanel = t; });
            Add<UIButton>(slot, b => { b.scriptWithMethodToInvoke = slot.GetComponent<PanelTechSlot>(); b.methodToInvoke = "OnTapTechSlot"; });
        }
        // The combiner: three slots (the loadout's combiner indices -1 to -3) that take runes as the slots above do.
        t.m_CombinerSlots = new UIButton[3];
        for (int i = 0; i < t.m_CombinerSlots.Length; i++)
        {
            GameObject slot = Obj("CombinerSlot" + i, t.m_PreCombineObjects);
            Add<PanelTechSlot>(slot, s => { s.m_SlotIndex = -1 - i; s.m_TechPanel = t; });
            t.m_CombinerSlots[i] = Add<UIButton>(slot, b => { b.scriptWithMethodToInvoke = slot.GetComponent<PanelTechSlot>(); b.methodToInvoke = "OnTapTechSlot"; });
        }
        // The combine offer (three unused copies of a rune with a "next@" result): the rune's and the result's descriptions, its three copies and the result (its own slot indices).
        // A panel of its own beside the page, awake while out of view (it hears the page's opening); its confirm fills the combiner and starts it.
        GameObject offer = Obj("PanelRuneCombine", p.transform.parent.gameObject);
        Add<UIPanel>(offer);
        Add<SurfaceRuneAutomator>(offer, a =>
        {
            a.m_descriptionBefore = Label("RuneBefore", offer); a.m_descriptionAfter = Label("RuneAfter", offer);
            PanelTechSlot Shown(string name, int index) => Add<PanelTechSlot>(Obj(name, offer), s => s.m_SlotIndex = index);
            a.m_slot1 = Shown("OfferSlot1", -100); a.m_slot2 = Shown("OfferSlot2", -101); a.m_slot3 = Shown("OfferSlot3", -102); a.m_result = Shown("OfferResult", -103);
        });
        GameObject item = PlayerLoop.MakePrefab("RuneItem", go =>
        {
            Add<UIListItemContainer>(go);
            Add<TechStoreItem>(go, r =>
            {
                r.m_UsedCount = Label("Used", go); r.m_UnusedCount = Label("Unused", go); r.m_Description = Label("Description", go); r.m_TechTierNumeral = Label("Tier", go);
                r.m_TechButton = Add<UIButton>(Obj("Rune", go), b => { b.scriptWithMethodToInvoke = r; b.methodToInvoke = "OnTechSelected"; });
            });
        });
        Add<TechThumbnailContainer>(t.m_TechScrollList.gameObject, c => { c.m_ThumbnailPrefab = item; c.m_ScrollList = t.m_TechScrollList; c.m_ThumbnailsPerRow = 1; });
    }
}
