/*
 * One entry in a zone dropdown, bound to a zone ID by SetZoneID. Online, a tap adds or removes the
 * zone in the stored map preferences and broadcasts "MapPrefsChanged", which every entry answers
 * by refreshing its collider lock. "UpdateMapPrefsItems" also resets each toggle's state from the
 * preferences. Offline, a tap leaves the preferences alone and broadcasts this zone's ID for
 * single-player selection instead.
 */
using UnityEngine;
using System.Collections.Generic;
using QuavaVo.Localization;

public class PanelZoneDropdownEntry : PanelUtility
{
    private UIStateToggleBtn toggleBtn = null;
    /// <summary>
    /// -1 means no zone has been assigned yet; while online, OnSelect ignores taps until SetZoneID
    /// runs.
    /// </summary>
    protected int m_ZoneID = -1;

    public override void OnEnable()
    {
        Messenger.AddListener(gameObject, "MapPrefsChanged", new Callback(OnMapPrefsChanged));
        Messenger.AddListener(gameObject, "UpdateMapPrefsItems", new Callback(OnUpdateMapPrefsItems));
    }

    public override void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "MapPrefsChanged", new Callback(OnMapPrefsChanged));
        Messenger.RemoveListener(gameObject, "UpdateMapPrefsItems", new Callback(OnUpdateMapPrefsItems));
    }

    public override void Start()
    {
        base.Start();
    }

    public void SetZoneID(int zoneID)
    {
        m_ZoneID = zoneID;
        if (toggleBtn == null)
        {
            toggleBtn = GetComponent<UIStateToggleBtn>();
        }

        if (toggleBtn != null)
        {
            // Starts in state 1, the state OnSelect treats as adding the zone, until
            // UpdateToggleButton(true) syncs it with the stored preferences.
            toggleBtn.SetToggleState(1);
            toggleBtn.AddInputDelegate(HandleMouseInput);
        }
    }

    void HandleMouseInput(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && toggleBtn != null)
        {
            OnSelect(toggleBtn);
        }
    }

    void OnSelect(IUIObject obj)
    {
        // Do not vote an alternative zone when in singleplayer mode.
        bool isOffline = OfflineManager.IsOfflineMode();

        if (!isOffline)
        {
            if (obj == toggleBtn && m_ZoneID != -1)
            {
                List<int> mapPrefs = GlobalSettings.GetMapPreferences();
                // State 0 removes the zone and state 1 adds it. Removal is refused while this zone
                // is the only preference, so this path never empties the list.
                if (toggleBtn.StateNum == 0)
                {
                    if (mapPrefs.Contains(m_ZoneID) && mapPrefs.Count > 1)
                    {
                        mapPrefs.Remove(m_ZoneID);
                    }
                }
                else if (toggleBtn.StateNum == 1)
                {
                    if (mapPrefs.Contains(m_ZoneID) == false)
                    {
                        mapPrefs.Add(m_ZoneID);
                    }
                }
                GlobalSettings.SetMapPreferences(mapPrefs);
                Messenger.BroadcastToAllListeners("MapPrefsChanged");
            }
        }
        else
        {
            // State 1 announces this zone as the single-player pick; UpdateSelectionStages is
            // broadcast with the zone ID in either state.
            if (toggleBtn.StateNum == 1)
            {
                Messenger<int>.BroadcastToAllListeners("SinglePlayerMapSelected", ref m_ZoneID);
            }
            Messenger<int>.BroadcastToAllListeners("UpdateSelectionStages", ref m_ZoneID);
        }
    }

    void OnMapPrefsChanged()
    {
        UpdateToggleButton(false);
    }

    void OnUpdateMapPrefsItems()
    {
        UpdateToggleButton(true);
    }

    void UpdateToggleButton(bool setToggleState)
    {
        if (toggleBtn == null)
        {
            toggleBtn = GetComponent<UIStateToggleBtn>();
        }

        if (toggleBtn != null)
        {
            bool isOffline = OfflineManager.IsOfflineMode();
            List<int> mapPrefs = GlobalSettings.GetMapPreferences();

            // Offline, every zone counts as not preferred, so the toggle is set to state 1 and the
            // collider stays enabled.
            bool isInPrefs = mapPrefs.Contains(m_ZoneID) && (!isOffline);
            if (setToggleState)
            {
                toggleBtn.SetToggleState(isInPrefs ? 0 : 1);
            }

            BoxCollider collider = toggleBtn.GetComponent<BoxCollider>();
            if (collider != null)
            {
                // If player is online, lock selection of the last remaining zone.
                if (isInPrefs && mapPrefs.Count <= 1)
                {
                    collider.enabled = false;
                }
                else
                {
                    collider.enabled = true;
                }
            }
        }
    }
}
