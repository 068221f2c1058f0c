// Start program: the matchmaking parts of the scenes — the lobby server's ship registry and bot presets, the servers' metrics (the match saves),
// and the menu's character select (with the room's leave and the leaver panel) and map vote panels.
using UnityEngine;
using static SceneKit;
using static MenuPanels;
using Menu = MainMenuManager.Menu;

public static class LobbyScenes
{
    /// <summary>The lobby server's parts: the ship registry its pick checks count, and bot presets for the room fill (ZoneScenes.RoomBots).</summary>
    public static void Lobby(NetworkLobby_Lobby lobby)
    {
        ZoneScenes.Ships();
        lobby.m_BotDefinitions = ZoneScenes.RoomBots(lobby.gameObject);
    }

    /// <summary>Every server's metrics: the game server's match start and save go through it to the web API.</summary>
    public static void Server() => Add<MetricsAPI>("MetricsAPI");

    /// <summary>The menu's character select — a thumbnail per ship and weapon of the registry, named by its option (a press: Ship1301.OnShipSelected) —
    /// and the map vote: a toggle row per zone option (MapRow), with the OK button that sends the confirmed queue message.</summary>
    public static void Menus(MainMenuManager mm, GameObject ui)
    {
        PlayerShipList ships = Object.FindObjectOfType<PlayerShipList>();
        Panel(mm, ui, Menu.CharacterSelect, true, p =>
        {
            Add<PanelShips>(p);
            // The room's leave button: its message goes through the in-lobby panel as the game's leave, which the leaver panel asks about.
            GameObject leave = Obj("LeaveRoom", p);
            Add<UIButton>(leave, b => { b.scriptWithMethodToInvoke = Add<PrefabLoaderButton>(leave, l => { l.m_SendDisplayMenu = false; l.m_MessageToSendOnPress = "LeaveCharacterSelect"; }); b.methodToInvoke = "OnPress"; });
            if (ships == null) return;
            Thumbnails(p, PanelShipThumbnail.Type.SHIP, "Ship", ships.m_ShipPrefabs);
            Thumbnails(p, PanelShipThumbnail.Type.WEAPON, "Weapon", ships.m_WeaponPrefabs);
        });
        // The map vote panel stays awake while out of view: it listens for the queue's request to show it. What it holds (the rows,
        // OK) is in view only while the panel is brought in, so no one whose queue did not show it presses a row.
        Panel(mm, ui, Menu.MapVote, false, p =>
        {
            p.SetActive(true);
            UIPanel panel = p.GetComponent<UIPanel>();
            panel.deactivateAllOnDismiss = false;
            foreach (var (mode, shown) in new[] { (UIPanelManager.SHOW_MODE.BringInForward, true), (UIPanelManager.SHOW_MODE.BringInBack, true),
                (UIPanelManager.SHOW_MODE.DismissForward, false), (UIPanelManager.SHOW_MODE.DismissBack, false) })
                panel.GetTransition(mode).AddTransitionStartDelegate(t => { foreach (Transform c in p.transform) c.gameObject.SetActive(shown); });
            MapVotePanel vote = Add<MapVotePanel>(p, v => v.m_InstructionsLabel = Label("Instructions", p));
            vote.m_OKButton = Add<UIBtnChangePanel>(Obj("OK", p), b => { b.scriptWithMethodToInvoke = vote; b.methodToInvoke = "OnOKButtonPressed"; });
            GameObject maps = Obj("Maps", p);
            Add<MapVoteScrollList>(maps, l =>
            {
                l.m_MapVoteScrollList = Add<UIScrollList>(maps);
                l.m_MapVoteContainerPrefab = Prefab<MapVoteItemContainer>("MapRow", r =>
                {
                    Add<UIStateToggleBtn>(r.gameObject);
                    r.m_DropDownEntry = Add<PanelZoneDropdownEntry>(r.gameObject);
                    r.m_MapImage = Add<WebUIImage>(r.gameObject);
                    r.m_MapTitle = Label("Title", r.gameObject);
                    r.m_MapDescription = Label("Description", r.gameObject);
                });
            });
            foreach (Transform c in p.transform) c.gameObject.SetActive(false);
        });
        // The in-lobby panel stays awake (it hears the room's leave); the leaver panel: leave (with the leaver's ban) or stay in the room.
        Add<PanelInLobby>(Add<UIPanel>(Obj("PanelInLobby", ui)).gameObject);
        Panel(mm, ui, Menu.Leaver, false, p =>
        {
            SpriteText message = HudScenes.Leaver(p, "Leaving during team setup bans you from matches for 5 minutes. Leave?");
            p.GetComponent<UIPanel>().GetTransition(UIPanelManager.SHOW_MODE.BringInForward).AddTransitionEndDelegate(t => System.Console.WriteLine("[panel] PanelLeaver " + message.Text));
        });
    }

    // One thumbnail per registry entry (its index the lobby pick), its button selecting it; a weapon's Forge button opens its forge.
    public static void Thumbnails(GameObject panel, PanelShipThumbnail.Type type, string name, GameObject[] prefabs)
    {
        for (int i = 0; i < prefabs.Length; i++)
        {
            int index = i;
            GameObject go = Obj(name + prefabs[i].GetComponent<SkinList>().m_ShipOptionID, panel);
            Add<PanelShipThumbnail>(go, t =>
            {
                t.m_Type = type;
                t.shipTypeIndex = index;
                t.textShipName = Label("Name", go);
                t.buttonShip = Add<UIButton>(Obj("Button", go), b => { b.scriptWithMethodToInvoke = t; b.methodToInvoke = "OnShipSelected"; });
                if (type == PanelShipThumbnail.Type.WEAPON) t.buttonForgeGoto = Add<UIButton>(Obj("Forge", go));
            });
        }
    }
}
