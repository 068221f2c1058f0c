// Start program: the message boxes — the menu's MessageBox_* entries (box prefabs the menu makes on the first request) and the boxes of a scene without the menu (Zone-Startup's login box).
using System.Collections.Generic;
using UnityEngine;
using static SceneKit;
using Menu = MainMenuManager.Menu;
using Entry = MainMenuManager.PanelEntry;

public static class BoxScenes
{
    // The boxes the code asks for by ID, with their own text where the callers send none.
    static readonly (string id, string text)[] s_Boxes =
    {
        ("MessageBox_YesNo", ""), ("MessageBox_Controls", "Use the new controls?"), ("MessageBoxSellItem", ""),
        ("MessageBox_TutorialSkip", "Skip the tutorial?"), ("MessageBox_Login", ""), ("MessageBox_FullScreenPrompt", "Play in full screen?"),
        ("Panel - In Party", "You joined the team: the leader picks the match."),   // a party member's wait (its cancel leaves the party)
        // the store's buy boxes
        ("MessageBox_ConfirmIapBuy", ""), ("MessageBox_ConfirmIgcBuy", ""), ("MessageBox_ConfirmPcBuy", ""), ("MessageBox_InsufficientIapFunds", ""),
        ("MessageBox_InsufficientIgcFunds", ""), ("MessageBox_InsufficientPcFunds", ""), ("MessageBox_IapBuyFailed", ""),
    };

    /// <summary>The menu's box entries: a Menu value's own entry where the enum has one, else one past the enum (the inspector's panel array was longer).</summary>
    public static void Menu(MainMenuManager mm, GameObject ui)
    {
        var entries = new List<Entry>(mm.m_UIPanels);
        foreach (var (id, text) in s_Boxes)
        {
            var entry = new Entry { label = id, prefabPanel = PlayerLoop.MakePrefab(id, go => Box(go, text)).GetComponent<UIPanel>(), parentInScene = ui.transform };
            if (System.Enum.TryParse(id.Replace("_", ""), out Menu menu)) entries[(int)menu] = entry;
            else entries.Add(entry);
        }
        mm.m_UIPanels = entries.ToArray();
    }

    /// <summary>A scene's own box (no menu to make it): awake from the start so that it hears its requests, hidden by its panel manager.</summary>
    public static void SceneBox(string id)
    {
        GameObject boxes = Obj("Boxes");
        Add<UIPanelManager>(boxes, m => m.deactivateAllButInitialAtStart = true);
        Box(Obj(id, boxes), s_Boxes[System.Array.FindIndex(s_Boxes, b => b.id == id)].text);
    }

    // A box: its panel, text, and accept / cancel buttons (Yes / No unless the request labels them).
    static void Box(GameObject go, string text)
    {
        Add<UIPanel>(go, p => p.deactivateAllOnDismiss = true);
        Add<PanelMessageBox>(go, b =>
        {
            b.m_MessageText = Add<SpriteText>(Obj("Text", go), t => t.Text = text);
            b.m_AcceptButton = Add<UIButton>(Obj("Accept", go), a => a.Text = "Yes");
            b.m_CancelButton = Add<UIButton>(Obj("Cancel", go), c => c.Text = "No");
        });
    }
}
