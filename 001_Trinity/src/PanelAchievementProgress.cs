/*
 * Shows the achievement table for the player's current ship, driven entirely by messages. Opening
 * the panel asks for the user's ship type and rebroadcasts it as SetUserShipType. That handler
 * maps the ship index to an option ID in m_CurrentShipOptionID and requests that ship's
 * achievements, with this GameObject as the destination. When ShipAchievementsLoaded arrives, the
 * user's child options for that ship are collected and the table rows are rebuilt.
 * m_CurrentShipOptionID links the request to the later load, so the load handler depends on
 * SetUserShipType having run first.
 */
using QuavaVoAPIModels;
using System.Collections.Generic;
using UnityEngine;

public class PanelAchievementProgress : PanelUtility
{
    public AchievementTable m_AchievementTable;

    /// <summary>
    /// Stays -1 until OnSetUserShipType passes it by ref to the GetShipIDFromIndex listener.
    /// </summary>
    private int m_CurrentShipOptionID = -1;

    public override void OnEnable()
    {
        Messenger.AddListener(gameObject, "DisplayAchievementPanel", OnToggle);
        Messenger<int>.AddListener(gameObject, MsgKeys.SetUserShipType, OnSetUserShipType);
        Messenger<Dictionary<int, Option>>.AddListener(gameObject, "ShipAchievementsLoaded", OnShipAchievementsLoaded);

        base.OnEnable();
    }

    public override void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "DisplayAchievementPanel", OnToggle);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.SetUserShipType, OnSetUserShipType);
        Messenger<Dictionary<int, Option>>.RemoveListener(gameObject, "ShipAchievementsLoaded", OnShipAchievementsLoaded);

        base.OnDisable();
    }

    void OnSetUserShipType(ref int ShipType)
    {
        // m_CurrentShipOptionID is passed by ref for the listener to fill, and the request below
        // reads it, so these two broadcasts must stay in this order.
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref ShipType, ref m_CurrentShipOptionID);
        {
            GameObject destinationGameObject = this.gameObject;
            Messenger<int, GameObject>.BroadcastToAllListeners("LoadAchievementsForShip", ref m_CurrentShipOptionID, ref destinationGameObject);
        }
    }

    void OnShipAchievementsLoaded(ref Dictionary<int, Option> OptionsDict)
    {
        // Keys are the child option keys as strings; for example, child key 12 becomes "12",
        // mapped to that child's OptionID and Count. If the user has no entry for the ship, this
        // stays empty and the table is rebuilt with no entries from the user.
        Dictionary<string, MetricsManager.UnlockedAchievement> LoadedAchievements = new Dictionary<string, MetricsManager.UnlockedAchievement>();
        Dictionary<int, UserOption> userActOption = null;
        Messenger<Dictionary<int, UserOption>>.BroadcastToAllListeners("EndAPI:GetUserOptions", ref userActOption);
        if (null != userActOption && userActOption.ContainsKey(m_CurrentShipOptionID))
        {
            Dictionary<int, UserOption> ShipPartList = userActOption[m_CurrentShipOptionID].Children;
            if (null != ShipPartList)
            {
                foreach (KeyValuePair<int, UserOption> ShipPart in ShipPartList)
                {
                    LoadedAchievements[ShipPart.Key.ToString()] = new MetricsManager.UnlockedAchievement { OptionID = ShipPart.Value.OptionID, Count = ShipPart.Value.Count };
                }
            }
        }

        // Old rows are destroyed before new ones are created, so repeated loads do not stack rows.
        m_AchievementTable.DestroyRows();
        m_AchievementTable.CreateRows(LoadedAchievements, m_CurrentShipOptionID);
    }

    public override void OnToggle()
    {
        Debug.Log("Toggled PanelAchievement");

        base.OnToggle();

        if (null != m_AchievementTable)
        {
            // When not visible, this starts the load chain by fetching the ship type and
            // rebroadcasting it, which also reaches OnSetUserShipType on this panel; otherwise the
            // rows are cleared.
            if (!m_IsVisible)
            {
                int PlayerShip = 0;
                Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref PlayerShip);
                Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserShipType, ref PlayerShip);
            }
            else
            {
                m_AchievementTable.DestroyRows();
            }
        }
    }
}
