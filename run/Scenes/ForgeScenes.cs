// Start program: the forge's one definition (held by the lobby server, the menu and the forge zone) and the forge page's elements built from it.
using UnityEngine;
using static SceneKit;
using static MenuPanels;
using Def = ForgeDefinition;

public static class ForgeScenes
{
    /// <summary>A weapon's forge: the Ember ore (option 1120), then the Frost ore (1121), then the damage upgrade they open (instant forging).</summary>
    public static ForgeDefinition Definition(GameObject go) => Add<ForgeDefinition>(go, d =>
    {
        d.m_Elements = new[]
        {
            new Def.ElementDefinition { Name = "Ember", OptionID = 1120, Prereqs = new string[0] },
            new Def.ElementDefinition { Name = "Frost", OptionID = 1121, Prereqs = new[] { "Ember" } },
        };
        d.m_AbilityBonuses = new[] { new Def.AbilityBonusDefinition { Name = "Fury", Message = "AddDamageIncrease", Value = 0.05f } };
        d.m_Upgrades = new[] { new Def.UpgradeDefinition { Name = "UFury", AbilityBonus = "Fury", Prereqs = new[] { "Ember", "Frost" }, RequiresAllPrereqs = true } };
    });

    /// <summary>The forge page: an element per definition element (its ore's option) and upgrade, each needing the elements its prerequisites name.</summary>
    public static void Elements(GameObject page, ForgeDefinition def)
    {
        var made = new System.Collections.Generic.Dictionary<string, ForgeElement>();
        void Element(Def.BaseDefinition b, int optionId)
        {
            GameObject go = Obj(b.Name, page);
            made[b.Name] = Add<ForgeElement>(go, e =>
            {
                e.m_ElementName = b.Name; e.m_OptionID = optionId; e.m_IsForgebale = true; e.m_RequireAllElements = b.RequiresAllPrereqs;
                e.m_RequiredElements = System.Array.ConvertAll(b.Prereqs, p => made[p].gameObject);
                e.m_LockedState = Obj(b.Name + "Locked", go); e.m_ForgedState = Obj(b.Name + "Forged", go);
                e.m_UnlockedState = Add<ForgeElementUI>(Obj(b.Name + "Unlocked", go), u => u.m_OptionID = optionId).gameObject;
                Add<UIButton>(Obj("Forge", e.m_UnlockedState), f => { f.scriptWithMethodToInvoke = e.m_UnlockedState.GetComponent<ForgeElementUI>(); f.methodToInvoke = "Forge"; });
                e.m_ForgeingState = Add<ForgeElementUI>(Obj(b.Name + "Forging", go), u => { u.m_OptionID = optionId; u.m_ProgressText = Label("Progress", u.gameObject); }).gameObject;
            });
        }
        foreach (Def.ElementDefinition el in def.m_Elements) Element(el, el.OptionID);
        foreach (Def.UpgradeDefinition up in def.m_Upgrades) Element(up, 0);
    }
}
