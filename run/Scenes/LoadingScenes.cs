// Start program: the loading screens — the boot panel's progress bar and percent text, and the battle loading panel (Menu.LoadingBattle) that lists
// each player's ship, weapon, name and loading status while a match loads (it stays awake behind the menu to hear the lobby's updates).
using UnityEngine;
using static SceneKit;
using Menu = MainMenuManager.Menu;
using Entry = MainMenuManager.PanelEntry;

public static class LoadingScenes
{
    /// <summary>The start-up's loading panel: its progress bar (with its percent text) and the percent label.</summary>
    public static void Boot(QuavaVoStartup s)
    {
        GameObject panel = s.m_loadingPanel.gameObject;
        s.m_LoadProgressBar = Add<UIProgressBar>(Obj("ProgressBar", panel));
        s.m_loadingPercent = MenuPanels.Label("Percent", panel);
    }

    /// <summary>The battle loading panel, a root of the menu scene (it keeps itself across the match's load).</summary>
    public static void Battle(MainMenuManager mm)
    {
        GameObject go = Obj("PanelLoading");
        UIPanel panel = Add<UIPanel>(go);
        Add<PanelLoading>(go, l =>
        {
            l._friendlies = Add<UIScrollList>(Obj("Friendlies", go));
            l._enemies = Add<UIScrollList>(Obj("Enemies", go));
            l._shipPrefab = PlayerLoop.MakePrefab("LoadingShip", p => Add<PanelShipThumbnail>(p));
            l._weaponPrefab = PlayerLoop.MakePrefab("LoadingWeapon", p => Add<PanelShipThumbnail>(p));
            l._infoPrefab = PlayerLoop.MakePrefab("LoadingStatus", p => MenuPanels.Label("Text", p));
            l._namePrefab = PlayerLoop.MakePrefab("LoadingName", p => MenuPanels.Label("Text", p));
            l._localPlayerName = MenuPanels.Label("LocalName", go);
        });
        mm.m_UIPanels[(int)Menu.LoadingBattle] = new Entry { label = Menu.LoadingBattle.ToString(), scenePanel = panel };
    }
}
