// Start program: the rune (tech) page's parts — the rune catalogue of the options (TechManager), the owned-rune list with its items, and the level-gated slots.
using UnityEngine;
using static SceneKit;
using static MenuPanels;

public static class RunePanels
{
    /// <summary>Fills the rune page p (its PanelTech t): slot unlock levels, the slots, and the list of owned runes (a TechStoreItem each).</summary>
    public static void Tech(PanelTech t, GameObject p)
    {
        Add<TechManager>(Obj("TechManager", p.transform.parent.gameObject));   // awake with the menu: runes are looked up by option from anywhere
        // The first two slots open at level 1, then one at level 5 and one at level 10.
        t.m_TechProgressionPrefab = Prefab<TechProgression>("TechProgression", g => g.m_LoadoutTechUnlockLevels = new[] { 1, 1, 5, 10 });
        t.m_LockedTechIcon = PlayerLoop.MakePrefab("LockedTechIcon", go => Add<PackedSprite>(go));
        for (int i = 0; i < t.m_TechProgressionPrefab.m_LoadoutTechUnlockLevels.Length; i++)
        {
            GameObject slot = Obj("TechSlot" + i, p);
            Add<PanelTechSlot>(slot, s => { s.m_SlotIndex = i; s.m_TechPanel = t; });
            Add<UIButton>(slot, b => { b.scriptWithMethodToInvoke = slot.GetComponent<PanelTechSlot>(); b.methodToInvoke = "OnTapTechSlot"; });
        }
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
