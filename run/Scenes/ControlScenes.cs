// Start program: the key bindings — cInput's bindings made in Zone-Startup (kept for the menu and the matches), and the options panel's
// key-bind button with the rebind panel (Menu.RebindControls): a row per binding, whose buttons wait for the next key.
using UnityEngine;
using static SceneKit;
using Menu = MainMenuManager.Menu;
using Entry = MainMenuManager.PanelEntry;

public static class ControlScenes
{
    /// <summary>Zone-Startup's input singletons: the scheme adapter and the bindings (saved rebindings win over the defaults).</summary>
    public static void Bindings()
    {
        Add<InputAdapter>("InputAdapter");
        Add<cInputInitializer>("cInputInitializer");
    }

    /// <summary>The options panel's key-bind button and the rebind panel it brings in.</summary>
    public static void Rebind(MainMenuManager mm, GameObject ui, PanelOptions options)
    {
        GameObject go = Obj("PanelRebindControls", ui);
        go.SetActive(false);   // out of view until brought in
        UIPanel panel = Add<UIPanel>(go, p => p.deactivateAllOnDismiss = true);
        PanelRebindControls rebind = Add<PanelRebindControls>(go);
        Button(go, "Defaults", rebind, "DefaultsButtonPressed");
        Button(go, "Close", rebind, "OnDismissPressed");
        RebindControlsItemContainer row = MenuPanels.Prefab<RebindControlsItemContainer>("RebindRow", r =>
        {
            r.m_KeyNameText = MenuPanels.Label("Name", r.gameObject);
            r.m_PrimaryKeyNameText = MenuPanels.Label("PrimaryKey", r.gameObject);
            r.m_SecondaryKeyNameText = MenuPanels.Label("SecondaryKey", r.gameObject);
            r.m_PrimaryButton = Button(r.gameObject, "Primary", r, "OnRequestRebindPrimaryKey");
            r.m_SecondaryButton = Button(r.gameObject, "Secondary", r, "OnRequestRebindSecondaryKey");
        });
        Add<RebindControlsScrollList>(go, l => { l.m_ItemPrefab = row; l.m_KeysScrollList = Add<UIScrollList>(Obj("Keys", go)); });
        mm.m_UIPanels[(int)Menu.RebindControls] = new Entry { label = Menu.RebindControls.ToString(), scenePanel = panel };
        options.m_PanelRebindControls = panel;
        options.m_KeyBindButton = Button(options.gameObject, "KeyBind", options, "BringInControlsPanel");
    }

    static UIButton Button(GameObject parent, string name, MonoBehaviour script, string method) =>
        Add<UIButton>(Obj(name, parent), b => { b.scriptWithMethodToInvoke = script; b.methodToInvoke = method; });
}
