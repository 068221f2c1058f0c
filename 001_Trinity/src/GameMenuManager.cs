using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows a nested menu from the serialized m_Menu tree. SubMenu pushes a breadcrumb, Back returns
/// to the previous level.
/// </summary>
public class GameMenuManager : MonoBehaviour
{
    [System.Serializable]
    public class GameMenuItemProperties
    {
        // The name of the menu item
        public string Name;
        // The description of the menu item
        public string Description;
        // What this item does
        public string Action;
        // If the item is a sub menu, this is the list of its child items
        public GameMenuItemProperties[] Menu;
    }

    // The UI list that displays the menu items
    public UIScrollList m_MenuList;
    // The prefab that represents a menu item
    public GameObject m_MenuItemPrefab;
    // The menu structure
    public GameMenuItemProperties[] m_Menu;
    // The UI Panel Manager
    public UIPanelManager m_PanelManager;
    // Sound when an item is highlighted
    public AudioSource m_SoundOnOver;
    // Sound when an item is selected
    public AudioSource m_SoundOnClick;

    // Panel that contains the menu
    private UIPanel m_Panel;

    // The list of menus we've taken to get here (like a web page back button)
    private List<GameMenuItemProperties> m_Breadcrumbs;

    private void Start()
    {
        m_Panel = GetComponent<UIPanel>();
        m_Breadcrumbs = new List<GameMenuItemProperties>();
        PopulateMenu(m_Menu);
    }

    private void PopulateMenu(GameMenuItemProperties[] items)
    {
        // A null or empty submenu does nothing, so the current menu stays on screen.
        if (null == items || items.Length == 0)
        {
            return;
        }
        
        // If a panel is showing, the list is rebuilt only when the dismiss transition calls back,
        // then brought in again.
        if (null == m_PanelManager.CurrentPanel)
        {
            _PopulateMenu(items);
        }
        else
        {
            m_Panel.AddTempTransitionDelegate(
                delegate(UIPanelBase p, EZTransition t)
                {
                    _PopulateMenu(items);
                    return;
                });
            m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
        }
    }

    private void _PopulateMenu(GameMenuItemProperties[] items)
    {
        // true destroys the old item objects instead of just detaching them.
        m_MenuList.ClearList(true);

        foreach (GameMenuItemProperties item in items)
        {
            AddItem(item);
        }
        // The panel rescans so the new items take part in its transitions before BringIn.
        m_Panel.ScanChildren();

        m_PanelManager.BringIn(m_Panel, UIPanelManager.MENU_DIRECTION.Forwards);
    }

    private void AddItem(GameMenuItemProperties item)
    {
        // Every item is created with the same placeholder text. The visible text comes from
        // GameMenuItem.SetProperties.
        UIListItem listItem = m_MenuList.CreateItem(m_MenuItemPrefab, "test") as UIListItem;
        listItem.soundOnClick = m_SoundOnClick;
        listItem.soundOnOver = m_SoundOnOver;
        GameMenuItem menuItem = listItem.GetComponent<GameMenuItem>();
        menuItem.SetProperties(item);
        Debug.Log("add item: " + item.Name);
    }

    public void OnItemSelected()
    {
        if (null == m_MenuList.SelectedItem)
        {
            return;
        }

        // Get the item that was selected from the menu list
        GameMenuItem menuItem = m_MenuList.SelectedItem.gameObject.GetComponent<GameMenuItem>();
        if(null == menuItem)
        {
            return;
        }
        GameMenuItemProperties selectedItem = menuItem.GetProperties();

        // At this point, assume that we should be able to pass the selectedItem.Action as an enum
        // to the MainMenuManager
        if (null == selectedItem)
        {
            return;
        }

        try
        {
            // Enum.Parse is case-sensitive and throws on a null or unknown Action. The catch below
            // logs and the selection is still cleared.
            MainMenuManager.Menu action = (MainMenuManager.Menu)System.Enum.Parse(typeof(MainMenuManager.Menu), selectedItem.Action);
            switch (action)
            {
                case MainMenuManager.Menu.SubMenu:
                    {
                        m_Breadcrumbs.Add(selectedItem);
                        PopulateMenu(selectedItem.Menu);
                        break;
                    }

                case MainMenuManager.Menu.Back:
                    {
                        // With breadcrumbs [A, B, C], reversing gives [C, B, A]. prevMenu is B and
                        // C is removed, leaving [A, B], and B's children are shown. With one
                        // breadcrumb or none, the root menu is shown.
                        if (m_Breadcrumbs.Count > 1)
                        {
                            m_Breadcrumbs.Reverse();
                            GameMenuItemProperties prevMenu = m_Breadcrumbs[1];
                            m_Breadcrumbs.RemoveAt(0);
                            m_Breadcrumbs.Reverse();
                            PopulateMenu(prevMenu.Menu);
                        }
                        else
                        {
                            m_Breadcrumbs.Clear();
                            PopulateMenu(m_Menu);
                        }
                        break;
                    }

                default:                    
                    // Any other action goes to MainMenuManager through DisplayMenu.
                    Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref action);
                    break;
            } // end switch
        }
        catch // in case the parse doesn't succeed, or something else goes wrong
        {
            Debug.Log("Menu Action not found: " + selectedItem.Action);
        }
        // Clearing the selection lets the same item be chosen again.
        m_MenuList.SelectedItem = null;
    }
} // end class GameMenuManager
