using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Drop this on a UIButton to connect it to a loadout button!
/// </summary>
public class UIButtonLoadout : UIButton
{
    /// <summary>
    /// The index of the loadout on the ship's hardpoints.
    /// </summary>
    public int m_HardpointIndex;

    public UIButton m_ButtonUpgradeAvailable;

    public GameObject[] m_UpgradeButtonHighlights;

    public float m_TooltipDelay = 0.5f;

    public UIGaugeNumber m_GaugeCharges;

    public UIGaugeNumber m_GaugeUpgradeLevel;

    public UIGaugeTime m_GaugeCooldown;

    public PackedSprite m_SpriteChargesPlate;

    public GameObject m_MyTooltipOffset;

    public bool m_TapToFire = false;

    /// <summary>
    /// Make the button behave as if the mouse is directly over it, until something or someone else gains exclusive over.
    /// </summary>
    public bool m_ExclusiveOver;

    public bool m_PressWorksInExclusiveOver = true;

    /// <summary>
    /// Offset for the icon position
    /// </summary>
    public Vector3 m_IconOffset = Vector3.zero;

    public SpriteText m_HotkeyText;

    public WebUIImage m_IconWeb;

    public bool m_UseThumbnailWebImage = false;

    /// <summary>
    /// Upgrade effect panel prefab object
    /// </summary>
    public PanelUpgradeLoadoutEffect m_UpgradeEffectPanelPrefab;

    /// <summary>
    /// To be used for Mobile tooltips. Set these in Inspector to
    /// the appropriate objects. If not specified, uses normal
    /// tooltip that appears next to the button.
    /// </summary>
    public UIPanel m_MobileToolTip;
    public TextAsset m_MobileSpriteFont;
    public Material m_MobileFontMaterial;

    /// <summary>
    /// Whether we have loaded the icon object or not.
    /// </summary>
    bool m_IconLoaded = false;

    /// <summary>
    /// Whether we have loaded the tooltip object or not.
    /// </summary>
    bool m_TooltipLoaded = false;

    /// <summary>
    /// Did the mouse enter us?
    /// </summary>
    bool m_IsMouseOver = false;

    /// <summary>
    /// Remember the last cooldown Elapsed state to know when it changes
    /// </summary>
    bool m_LastCooldownIsElapsed = true;

    /// <summary>
    /// Player node of the local player.
    /// </summary>
    PlayerNode m_MyPlayerNode;

    /// <summary>
    /// Ship game object for local player
    /// </summary>
    GameObject m_MyShipGameObject;

    /// <summary>
    /// The loadout's in-game icon instance, if any.
    /// </summary>
    GameObject m_MyIcon;

    /// <summary>
    /// The loadout's in-game tooltip instance, if any.
    /// </summary>
    UITooltip m_MyTooltip;

    /// <summary>
    /// The loadout we represent.
    /// </summary>
    Loadout m_MyLoadout;

    /// <summary>
    /// The perk we represent.
    /// </summary>
    Perk m_MyPerk;

    /// <summary>
    /// Whether the KillAll trigger has gone off.
    /// </summary>
    bool m_GameOver = false;

    /// <summary>
    /// Web image name.
    /// </summary>
    string m_NameFromWeb = null;

    /// <summary>
    /// Web image description.
    /// </summary>
    string m_DescriptionFromWeb = null;

    /// <summary>
    /// Loadout consumed flag
    /// </summary>
    bool m_LoadoutConsumed = false;

    /// <summary>
    /// Known collider
    /// </summary>
    private Collider m_Collider;

    /// <summary>
    /// Firing exclusive over
    /// </summary>
    private bool m_FiringExclusiveOver;

    private bool m_FiringOnPress = false;

    private bool m_ProcessTouch = false;

    /// <summary>
    /// Upgrade effect panel instance created from the prefab 
    /// </summary>
    private PanelUpgradeLoadoutEffect m_UpgradeEffectPanel;

    /// <summary>
    /// A flag so we don't convert the fonts many times. 
    /// </summary>
    bool m_ConvertedMobileFont = false;

    /// <summary>
    /// If set, a different loadout is allowed to be spent in tutorial because level up happened
    /// </summary>
    int m_TutorialUpgradeRestriction = -1;

    /// <summary>
    /// The one time setup.
    /// </summary>
    public override void Start()
    {
        // Runs only in play mode or in a built player, so edit-time instances register nothing and
        // spawn nothing.
        if (!Application.isEditor || Application.isPlaying)
        {
            m_Collider = collider;
            m_ProcessTouch = GlobalSettings.UseTouch();
            if (m_ProcessTouch) 
            {
                // Multi-touch lets UpdateExclusiveOver test every finger, not just the first.
                Input.multiTouchEnabled = true;
            }
            
            if (null != m_UpgradeEffectPanelPrefab)
            {
                // create upgrade effect panel instance
                m_UpgradeEffectPanel = Instantiate(m_UpgradeEffectPanelPrefab, transform.position + m_UpgradeEffectPanelPrefab.transform.position, transform.rotation) as PanelUpgradeLoadoutEffect;

                // reparent to this button
                m_UpgradeEffectPanel.transform.parent = transform;

                // disable the new instance
                m_UpgradeEffectPanel.gameObject.SetActive(false);
            }

            // The loadout must be loaded before CheckButtonStatus, which needs m_MyLoadout. At
            // Start the player node is usually unknown, so this often loads nothing until
            // AddedPlayer arrives.
            LoadLoadout();
            CheckButtonStatus();

            // Set up the tooltip refresh to use ez input delegates.
            this.AddInputDelegate(OnInputDelegate);
        }
        base.Start();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (!Application.isEditor || Application.isPlaying)
        {
            // Each listener added here has a matching removal in OnDisable. Add or remove messages
            // in both places.
            Messenger<Loadout>.AddListener(this.gameObject, "CheckChargesForUI", OnCheckCharges);
            Messenger.AddListener(this.gameObject, "UpdateUpgradeButtons", OnUpdateUpgradeButtons);
            Messenger<int>.AddListener(this.gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered);
            Messenger<int>.AddListener(this.gameObject, "LocalPlayerLoadoutUpgraded", OnPlayerLoadoutUpgraded);
            Messenger<int>.AddListener(this.gameObject, "LoadoutButtonHotkeyed", OnLoadoutButtonHotkeyed);
            Messenger<bool>.AddListener(this.gameObject, MsgKeys.SetMouseMoveMode, OnControlPreferencesChanged);
            Messenger<bool>.AddListener(this.gameObject, MsgKeys.SetRightClickThrusts, OnControlPreferencesChanged);
            Messenger<bool>.AddListener(this.gameObject, MsgKeys.SetAbsoluteKeyControls, OnControlPreferencesChanged);
            Messenger<int>.AddListener(this.gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
            Messenger<int>.AddListener(this.gameObject, "TutorialUpgradeRestriction", OnTutorialUpgradeRestriction);

            Messenger<PlayerNode>.AddListener(this.gameObject, "AddedPlayer", OnAddedPlayer);
            Messenger<GameObject, PlayerNode, float>.AddListener(this.gameObject, "PlayerDied", OnPlayerDied);
            Messenger<GameObject>.AddListener(this.gameObject, "LocalPlayerRemoved", OnLocalPlayerRemoved);
            Messenger<GameObject>.AddListener(this.gameObject, "KillGameOverTriggered", OnKillGameOverTriggered);
            Messenger<int>.AddListener(this.gameObject, "ConsumableFired", OnConsumableFired);
        }
    }

    protected override void OnDisable()
    {
        if (!Application.isEditor || Application.isPlaying)
        {
            Messenger<Loadout>.RemoveListener(this.gameObject, "CheckChargesForUI", OnCheckCharges);
            Messenger.RemoveListener(this.gameObject, "UpdateUpgradeButtons", OnUpdateUpgradeButtons);
            Messenger<int>.RemoveListener(this.gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered);
            Messenger<int>.RemoveListener(this.gameObject, "LocalPlayerLoadoutUpgraded", OnPlayerLoadoutUpgraded);
            Messenger<int>.RemoveListener(this.gameObject, "LoadoutButtonHotkeyed", OnLoadoutButtonHotkeyed);
            Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.SetMouseMoveMode, OnControlPreferencesChanged);
            Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.SetRightClickThrusts, OnControlPreferencesChanged);
            Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.SetAbsoluteKeyControls, OnControlPreferencesChanged);
            Messenger<int>.RemoveListener(this.gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
            Messenger<int>.RemoveListener(this.gameObject, "TutorialUpgradeRestriction", OnTutorialUpgradeRestriction);

            Messenger<PlayerNode>.RemoveListener(this.gameObject, "AddedPlayer", OnAddedPlayer);
            Messenger<GameObject, PlayerNode, float>.RemoveListener(this.gameObject, "PlayerDied", OnPlayerDied);
            Messenger<GameObject>.RemoveListener(this.gameObject, "LocalPlayerRemoved", OnLocalPlayerRemoved);
            Messenger<GameObject>.RemoveListener(this.gameObject, "KillGameOverTriggered", OnKillGameOverTriggered);
            Messenger<int>.RemoveListener(this.gameObject, "ConsumableFired", OnConsumableFired);
        }
        base.OnDisable();
    }


    public virtual void Update()
    {
        if (!Application.isEditor || Application.isPlaying)
        {
            UpdateCooldown();
            UpdateExclusiveOver();
        }
    }
    /// <summary>
    /// Triggered by the mouse entering our mouse area.
    /// </summary>
    public void OnMouseEnter()
    {
        // Entering with a mouse button held, as in a drag, does not count as hovering, so no
        // tooltip starts.
        if(Input.GetMouseButton(0) || Input.GetMouseButton(1))
            return;
        m_IsMouseOver = true;

        // if no mobile tooltip specified, use regular tooltips activation routine
        if (m_MobileToolTip == null)
            StartCoroutine("DisplayTooltip");
    }

    /// <summary>
    /// Triggered by the mouse exiting our mouse area.
    /// </summary>
    public void OnMouseExit()
    {
        m_IsMouseOver = false;

        // if no mobile tooltip specified, use regular tooltips go away.
        if (m_MobileToolTip == null)
            HideTooltip();
    }
    public void OnInputDelegate(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
        {
            // MOVE repeats while over the button. Only the first one starts the tooltip timer.
            if (! m_IsMouseOver)
            {
                OnMouseEnter();
            }
        }
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
        {
            OnMouseExit();
        }
    }

    public void OnPlayerLevelUp(ref int Level)
    {
        // level increase destroys old tooltips, so update it here
        if (null != m_MyTooltip)
        {
            m_MyTooltip.UpdateTooltipValues(m_MyLoadout, m_MyPlayerNode, m_HardpointIndex);

            // Push any Web data overrides back into the tooltip that may have been
            // cleared when it was recreated.
            UpdateTooltipFromWeb();
        }
    }

    /// <summary>
    /// The tutorial multi loadout upgrade can ask that only a specific slot can be upgraded
    /// </summary>
    /// <param name="Loadout"></param>
    public void OnTutorialUpgradeRestriction(ref int Loadout)
    {
        // A negative value lifts the restriction, because CheckButtonStatus only applies it when
        // it is 0 or more.
        m_TutorialUpgradeRestriction = Loadout;
        CheckButtonStatus();
    }

    /// <summary>
    /// Add the player node if it is me.
    /// </summary>
    public void OnAddedPlayer(ref PlayerNode node)
    {
        // Only the local player's node is kept.
        if (!node.m_IsMe)
        {
            return;
        }

        m_MyPlayerNode = node;

        // Remember the ship instance if it has already spawned.
        if (m_MyPlayerNode.m_SpawnedObject != null && null != m_MyPlayerNode.m_SpawnedObject.m_ShipInstance)
        {
          m_MyShipGameObject = m_MyPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject;
        }
        OnUpdateUpgradeButtons();  //load the state, we have to use this specific call to allow for reloading (because of missile silo)
    }

    /// <summary>
    /// Need to take care to reload things after missile silo death or anyone dying actually..
    /// </summary>
    /// <param name="DeadPlayer"></param>
    /// <param name="DeadPlayerNode"></param>
    /// <param name="RespawnTime"></param>
    protected void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
    {
        // Clearing the ship makes the reload use the prefab path. That path lets perk cooldowns
        // count down while dead.
        if (DeadPlayerNode != null && DeadPlayerNode.m_IsMe && null != m_MyShipGameObject)
        {
            m_MyShipGameObject = null;
            OnUpdateUpgradeButtons(); //allows reload of icons for missile silo
        }
    }
    /// <summary>
    /// Null out the object..
    /// </summary>
    /// <param name="playerObj"></param>
    public void OnLocalPlayerRemoved(ref GameObject playerObj)
    {
        if (null != m_MyShipGameObject)
        {
            m_MyShipGameObject = null;
            m_MyLoadout = null;
            m_MyPerk = null;
            StartCoroutine(OnLocalPlayerRemoved_Delayed());
        }
    }

    /// <summary>
    /// Need to delay to make sure Silo ship is gone.
    /// Weapon type is fetched there..
    /// </summary>
    /// <returns></returns>
    protected IEnumerator OnLocalPlayerRemoved_Delayed()
    {
        // Waits one frame.
        yield return null;
        OnUpdateUpgradeButtons();
    }

    /// <summary>
    /// Disable any effects after the killgame is triggered.
    /// </summary>
    /// <param name="killTrigger"></param>
    protected void OnKillGameOverTriggered(ref GameObject killTrigger)
    {
        m_GameOver = true;
    }

    /// <summary>
    /// Call when we click to upgrade this loadout.
    /// </summary>
    public void OnLoadoutUpgrade()
    {
        if (IsUpgradeAvailable())
        {
            Messenger<int>.BroadcastToAllListeners("SendLoadoutUpgraded", ref m_HardpointIndex);
        }
    }

    public void OnTAP()
    {
        bool visible = false;
        // A visible scoreboard swallows the input. Like the other broadcast queries here, a
        // missing listener leaves the default false.
        Messenger<bool>.BroadcastToAllListeners("IsScoreboardVisible", ref visible);
        if (visible)
            return;

        bool showTooltip = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsInShowTooltipMode", ref showTooltip);
        // When not tap-to-fire, a tap spends an upgrade point on this slot instead of firing.
        if (!m_TapToFire && !showTooltip)
        {
            OnLoadoutUpgrade();
        }
        else if (null != m_MyShipGameObject && !showTooltip)
        {
            // A tap is a start immediately followed by a stop, giving one activation.
            FireLoadout(true, m_MyShipGameObject);
            FireLoadout(false, m_MyShipGameObject);
        }
    }

    public void OnPress()
    {
        // With exclusive over and this flag off, press and release are ignored and input comes
        // only through UpdateExclusiveOver.
        if (m_ExclusiveOver && !m_PressWorksInExclusiveOver)
            return;
        
        bool visible=false;
        Messenger<bool>.BroadcastToAllListeners("IsScoreboardVisible", ref visible);
        if (visible)
            return;

        bool showTooltip = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsInShowTooltipMode", ref showTooltip);
        // Press starts firing and release stops it. m_FiringOnPress makes UpdateExclusiveOver
        // stand aside so the two paths do not both drive the trigger. Clearing
        // m_FiringExclusiveOver keeps that path from sending its own stop.
        if (m_TapToFire && m_MyShipGameObject && !showTooltip)
        {
            FireLoadout(true, m_MyShipGameObject);
            m_FiringOnPress = true;
            m_FiringExclusiveOver = false;
        }
        else if (m_MobileToolTip != null) 
        {
            // for MOBILE: show the tooltip if it is aviable
            if (null != m_MyTooltip)
                m_MyTooltip.gameObject.SetActive(showTooltip);
            if (showTooltip)
            {
                m_MobileToolTip.BringIn();
                Messenger.BroadcastToAllListeners("ToolTipAbilitySelected");
            }
        }
    }

    public void OnRelease()
    {
        if (m_ExclusiveOver && !m_PressWorksInExclusiveOver)
            return;
        bool visible = false;
        Messenger<bool>.BroadcastToAllListeners("IsScoreboardVisible", ref visible);
        if (visible)
            return;

        bool showTooltip = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsInShowTooltipMode", ref showTooltip);
        if (!m_TapToFire && !showTooltip)
        {
            if (IsUpgradeAvailable())
            {
                Messenger<int>.BroadcastToAllListeners("SendLoadoutUpgraded", ref m_HardpointIndex);
            }
        }
        else if (null != m_MyShipGameObject || showTooltip)
        {
            FireLoadout(false, m_MyShipGameObject);
            m_FiringOnPress = false;
        }
    }

    /// <summary>
    /// Disable the button when the consumable is fired.
    /// </summary>
    /// <param name="hardPointIndex">Index of the loadout that was fired</param>
    private void OnConsumableFired(ref int hardPointIndex)
    {
        if (hardPointIndex == m_HardpointIndex && null != m_MyPerk && m_MyPerk.m_IsConsumable)
        {
            m_LoadoutConsumed = true;
            // Same as an empty slot: deactivating the button also drops its listeners. The
            // consumed flag makes later reloads and FireLoadout calls leave the slot hidden and
            // inert.
            gameObject.SetActive(false);
        }
    }

    private void OnCloseFullScreenToolTip()
    {
        if (m_MobileToolTip != null)
        {
            m_MobileToolTip.Dismiss();
            Messenger.BroadcastToAllListeners("FullScreenToolTipClosed");
        }
    }

    /// <summary>
    /// Fires the loadout.
    /// </summary>
    /// <param name="Fire">Whether to start or stop firing.</param>
    private void FireLoadout(bool Fire, GameObject ShipObject)
    {
        // Consumed loadouts ignore both start and stop.
        if(m_LoadoutConsumed)
            return;

        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            // Only a connected client forwards the fire state over the network. The local trigger
            // below is sent in every case.
            Messenger<int, bool>.Broadcast(ShipObject, "FireLoadoutNetwork", ref m_HardpointIndex, ref Fire, true);
        }

        bool stopTrigger = false;
        Messenger<int, bool, bool>.Broadcast(ShipObject, "FireLoadoutTrigger", ref m_HardpointIndex, ref Fire, ref stopTrigger, true);
    }

    private void CheckButtonStatus()
    {
        bool hiddenHightlights = true;

        if (null != m_ButtonUpgradeAvailable)
        {
            if (IsUpgradeAvailable())
            {
                // A non-negative restriction lets only the matching slot show its upgrade button.
                // Other slots are hidden and disabled, and their highlights stay hidden.
                if (m_TutorialUpgradeRestriction >= 0 && m_HardpointIndex != m_TutorialUpgradeRestriction)
                {
                    m_ButtonUpgradeAvailable.controlIsEnabled = false;
                    Utilities.HideAllRecursively(m_ButtonUpgradeAvailable.gameObject, false);
                }
                else
                {
                    hiddenHightlights = false;
                    m_ButtonUpgradeAvailable.controlIsEnabled = true;
                    m_ButtonUpgradeAvailable.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                    Utilities.HideAllRecursively(m_ButtonUpgradeAvailable.gameObject, false);
                }
            }
            else
            {
                m_ButtonUpgradeAvailable.controlIsEnabled = true;
                m_ButtonUpgradeAvailable.SetControlState(UIButton.CONTROL_STATE.NORMAL);
                Utilities.HideAllRecursively(m_ButtonUpgradeAvailable.gameObject, true);
            }
        }

        // Highlights are shown only when an upgrade is available and allowed by the tutorial
        // restriction.
        if (null != m_UpgradeButtonHighlights)
        {
            for (int iJ = 0; iJ < m_UpgradeButtonHighlights.Length; ++iJ)
            {
                Utilities.HideAllRecursively(m_UpgradeButtonHighlights[iJ], hiddenHightlights);
            }
        }
    }

    /// <summary>
    /// Whether the loadout can be upgraded by hand right now.
    /// </summary>
    /// <returns>Returns true if the loadout can be upgraded and points are not spent automatically.</returns>
    private bool IsUpgradeAvailable()
    {
        // Manual upgrade needs a next-level prefab, a player level at or above its minimum, at
        // least one upgrade point and CanBeUpgraded.
        if (null != m_MyLoadout &&
            null != m_MyPlayerNode &&
            null != m_MyLoadout.m_NextLevelLoadoutPrefab &&    
            (m_MyPlayerNode.Metrics.Level >= m_MyLoadout.m_NextLevelLoadoutPrefab.m_MinUpgradeLevel) &&
            0 < m_MyPlayerNode.Metrics.UpgradePoints && m_MyLoadout.CanBeUpgraded())
        {
            //check auto upgrade setting
            bool autoUpgrade = false;
            // With auto-spend on, points are spent elsewhere, so the manual button stays hidden.
            // If no listener answers, the value stays false.
            Messenger<bool>.BroadcastToAllListeners("IsAutoSpendUpgradePoints", ref autoUpgrade);

            return !autoUpgrade;
        }

        return false;
    }

    /// <summary>
    /// Return whether the player has upgrade points left to spend
    /// </summary>
    /// <returns></returns>
    private bool HasUpgradePoints()
    {
        if (null != m_MyLoadout &&
             null != m_MyPlayerNode &&
             null != m_MyLoadout.m_NextLevelLoadoutPrefab &&
             0 < m_MyPlayerNode.Metrics.UpgradePoints)
        {
            return true;
        }
        return false;
    }

    private void OnUpdateUpgradeButtons()
    {
        UnLoadLoadout();
        LoadLoadout();

        //reseet cooldown meter
        if (null != m_GaugeCooldown)
        {
            // Red marks the gauge when no loadout is loaded.
            Color c = (m_MyLoadout == null) ? Color.red : m_MyLoadout.GetTimerColor();
            m_GaugeCooldown.UpdateGaugeColor(c);
        }
    }
    /// <summary>
    /// Loads us up automatically, only if the perk is enabled or not.
    /// </summary>
    private void LoadLoadout()
    {
        // Loading is skipped once an icon is loaded. A refresh has to go through UnLoadLoadout
        // first, as OnUpdateUpgradeButtons does.
        if (!m_IconLoaded)
        {
            // Wait until we can load it...
            if (m_MyShipGameObject != null)
            {
                // With a spawned ship, the live loadout is read from its hardpoints. Otherwise it
                // is rebuilt from prefabs using the player's metrics.
                Hardpoints hardpoints = m_MyShipGameObject.GetComponent<Hardpoints>();
                m_MyLoadout = hardpoints.GetLoadout(m_HardpointIndex);
                m_MyPerk = null != m_MyLoadout ? m_MyLoadout.GetComponent<Perk>() : null;
                // Deactivating the button runs OnDisable, which removes every message listener.
                // The button then hears nothing more, including spawn and death, until something
                // else reactivates it.
                if (m_MyLoadout == null)
                {                 
                    //disable the specific button...
                    gameObject.SetActive(false);
                    return;
                }
            }
            else if (m_MyPlayerNode != null)
            {
                Ship ship = null;
                Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref m_MyPlayerNode.Metrics.ShipType, ref ship);

                GameObject weaponObject = null;
                Messenger<int, GameObject>.BroadcastToAllListeners(MsgKeys.GetWeaponFromIndex, ref m_MyPlayerNode.Metrics.WeaponType, ref weaponObject);

                if (null != ship && null != weaponObject)
                {
                    Weapon weapon = weaponObject.GetComponent<Weapon>();
                    Hardpoints ship_hardpoints = ship.GetComponent<Hardpoints>();

                    int ship_count = ship_hardpoints.m_LoadoutPrefabs.Length;
                    int weapon_count = weapon.m_Loadouts.Length;
                    int perk_count = m_MyPlayerNode.m_Perks.Length;
                    int boost_count = m_MyPlayerNode.m_Boosts.Length;

                    Loadout loadoutPrefab = null;
                    // Hardpoint indices are laid out in blocks: the ship's own loadouts first,
                    // then the weapon's, then the player's perks, then boosts. For example, with 2
                    // ship, 2 weapon, 2 perk and 1 boost loadouts, index 5 is perk 1 (5 - 2 - 2)
                    // and index 6 is boost 0. An index past the last block leaves loadoutPrefab
                    // null, so no loadout is shown.
                    if (m_HardpointIndex < ship_count)
                    {
                        loadoutPrefab = ship_hardpoints.GetPrefabLoadout(m_HardpointIndex);
                    }
                    else if (m_HardpointIndex < ship_count + weapon_count)
                    {
                        loadoutPrefab = weapon.m_Loadouts[m_HardpointIndex - ship_count];
                    }
                    else if (m_HardpointIndex < ship_count + weapon_count + perk_count)
                    {
                        int perkIndex = m_MyPlayerNode.m_Perks[m_HardpointIndex - ship_count - weapon_count].Index;
                        Messenger<int, Loadout>.BroadcastToAllListeners("GetPerkFromIndex", ref perkIndex, ref loadoutPrefab);
                    }
                    else if (m_HardpointIndex < ship_count + weapon_count + perk_count + boost_count)
                    {
                        int boostIndex = m_MyPlayerNode.m_Boosts[m_HardpointIndex - ship_count - weapon_count - perk_count].Index;
                        Messenger<int, Loadout>.BroadcastToAllListeners("GetBoostFromIndex", ref boostIndex, ref loadoutPrefab);
                        // A boost consumed earlier stays hidden after a reload, because
                        // m_LoadoutConsumed is never cleared.
                        if (loadoutPrefab != null && m_LoadoutConsumed)
                        {
                            loadoutPrefab.isConsumed = true;
                            gameObject.SetActive(false);
                        }
                    }

                    int upgradeLevel = m_MyPlayerNode.Metrics.GetLoadoutLevel(m_HardpointIndex);
                    // Walk the upgrade chain from the base prefab until it reaches the level the
                    // player has stored for this slot. If the stored level is beyond the chain, it
                    // stops at the last prefab. A null base prefab skips the loop.
                    while (null != loadoutPrefab && null != loadoutPrefab.m_NextLevelLoadoutPrefab && loadoutPrefab.GetUpgradeLevel() < upgradeLevel)
                    {
                        loadoutPrefab = loadoutPrefab.m_NextLevelLoadoutPrefab;
                    }
                    m_MyLoadout = loadoutPrefab;
                    m_MyPerk = null != m_MyLoadout ? m_MyLoadout.GetComponent<Perk>() : null;
                }
            }

            // Make sure we have our loadout!
            if (null != m_MyLoadout)
            {
                UpdateIconAndTooltip();
                UpdateUpgrade();
                UpdateCharges();
                UpdateCooldown();

                bool newState = false;
                // The flag value is ignored by the handler. The call refreshes the tooltip values
                // and the hotkey label.
                OnControlPreferencesChanged(ref newState);
            }
        }
    }
    private void UnLoadLoadout()
    {
        if (null != m_MyIcon)
        {
            Destroy(m_MyIcon);
        }
        if (null != m_MyTooltip)
        {
            Destroy(m_MyTooltip.gameObject);
        }
        m_MyLoadout = null;
        m_MyPerk = null;
        m_IconLoaded = false;
        m_TooltipLoaded = false;
        m_ConvertedMobileFont = false;
    }

    private void OnControlPreferencesChanged(ref bool NewState)
    {
        if (null != m_MyLoadout)
        {
            if (null != m_MyTooltip)
            {
                m_MyTooltip.UpdateTooltipValues(m_MyLoadout, m_MyPlayerNode, m_HardpointIndex);

                // Push any Web data overrides back into the tooltip that may have been
                // cleared when it was recreated.
                UpdateTooltipFromWeb();
            }
            Utilities.UpdateTextOnParentAndChildren(m_HotkeyText, m_MyLoadout.GetHotkeyDisplayString(true, m_HardpointIndex), false);
        }
    }

    private void OnLoadoutButtonHotkeyed(ref int Index)
    {
        if (Index == m_HardpointIndex)
        {
            // With an upgrade button, the hotkey only spends a point, and only while that button
            // is enabled. Without one it acts as a tap.
            if (null != m_ButtonUpgradeAvailable)
            {
                if (m_ButtonUpgradeAvailable.controlIsEnabled)
                {
                    OnLoadoutUpgrade();
                }
            }
            else
            {
                OnTAP();
            }
        }
    }

    private void OnPlayerUpgradePointsAltered(ref int Upgrades)
    {
        CheckButtonStatus();
    }

    private void OnPlayerLoadoutUpgraded(ref int Loadout)
    {
        if (m_HardpointIndex != Loadout)
        {
            return;
        }

        // play upgrade effect, any loadout is custom for this
        if (null != m_UpgradeEffectPanel)
        {
            bool restoredFromUnlockedState = false;
            if (null != m_MyLoadout)
            {
                // The effect is told it is a restore when the current loadout is at level 0.
                restoredFromUnlockedState = (m_MyLoadout.GetUpgradeLevel() == 0);
            }

            m_UpgradeEffectPanel.PlayEffect(restoredFromUnlockedState);
        }      
    }

    private void OnCheckCharges(ref Loadout FiringLoadout)
    {
        if (FiringLoadout == m_MyLoadout)
        {
            UpdateCharges();
        }
    }

    private void UpdateCharges()
    {
        if (null != m_MyLoadout && null != m_GaugeCharges)
        {
            bool hasCharges = false;
            int chargesRemaining = 0;
            m_MyLoadout.GetChargesInfo(ref hasCharges, ref chargesRemaining);

            // Charges are shown when the loadout has charges or limited uses. Charges take
            // priority over uses for the number.
            if (hasCharges || m_MyLoadout.IsActiveUsesLimited())
            {
                m_GaugeCharges.Hide(false);

                if (null != m_SpriteChargesPlate)
                {
                    m_SpriteChargesPlate.Hide(false);
                }

                m_GaugeCharges.SetValue(hasCharges ? chargesRemaining : m_MyLoadout.GetUsesRemaining());
            }
            else
            {
                m_GaugeCharges.Hide(true);

                if (null != m_SpriteChargesPlate)
                {
                    m_SpriteChargesPlate.Hide(true);
                }
            }
        }
    }

    private void UpdateIconAndTooltip()
    {
        if (null == m_MyLoadout)
        {
            return;
        }

        // Perk version has data in backend.
        if (null != m_MyPerk && null != m_IconWeb)
        {
            int optionID = m_MyPerk.m_OptionID;
            // Only positive option IDs are looked up. Otherwise, or when GetOption fails, this
            // branch creates neither web icon nor tooltip.
            if (optionID > 0)
            {
                QuavaVoAPIModels.Option optionForImage = null;
                if (QuavaVoAPIUtilities.GetOption(optionID, out optionForImage))
                {
                    string imageUrl = GetImageUrl(optionForImage);
                    if (null != m_IconWeb && !string.IsNullOrEmpty(imageUrl))
                    {
                        if (m_IconWeb.m_URL != imageUrl)
                        {
                            m_IconWeb.LoadImage(imageUrl);
                        }
                        UpdateIconColor();
                        m_IconLoaded = true;
                    }

                    // setup upgrade effects panel too, to get the image
                    if (null != m_UpgradeEffectPanel)
                    {
                        m_UpgradeEffectPanel.SetFromLoadout(optionForImage.Name, imageUrl);
                    }

                    CreateTooltipFromLoadout();

                    // setup the name and description overrides.
                    m_NameFromWeb = optionForImage.Name;
                    m_DescriptionFromWeb = optionForImage.Description;
                    UpdateTooltipFromWeb();
                }
            }
        }

        // Loadouts have data in DragonShopDetail
        // So call to central... race with options load is not a concern.
        else if (null != m_MyPlayerNode && null != m_IconWeb)
        {           
            int optionID = -1;
            // Hardpoints 0-1 take the ship's option and 2-3 the weapon's. Any higher index queries
            // with -1.
            if (m_HardpointIndex < 2)
            {
                optionID = m_MyPlayerNode.Metrics.ShipOptionID;
            }
            else if (m_HardpointIndex < 4)
            {
                optionID = m_MyPlayerNode.Metrics.WeaponOptionID;
            }

            QuavaVoAPIModels.DragonShopDetail Data = null;
            // Try a synchronous lookup first. If no listener fills Data, request a load, and the
            // icon and tooltip are set later in OnDragonShopDetailComplete.
            Messenger<int, QuavaVoAPIModels.DragonShopDetail>.BroadcastToAllListeners("EndAPI:GetDragonShopDetail", ref optionID, ref Data);
            if (Data != null)
            {
                SetDataFromDragonShopDetail(Data);
            }
            else
            {
                QuavaVoAPIModels.ResponseDelegate Callback = OnDragonShopDetailComplete;
                Messenger<int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("EndAPI:LoadDragonShopDetail", ref optionID, ref Callback);
            }
        }
        else
        {
            // look for and create an in-game icon
            GameObject iconPrefab = m_MyLoadout.GetIconPrefab();
            if (null != iconPrefab)
            {
                m_MyIcon = Instantiate(iconPrefab, transform.position + m_IconOffset, iconPrefab.transform.rotation) as GameObject;
                m_MyIcon.transform.parent = transform;
                UpdateIconColor();
                m_IconLoaded = true;
            }
            else
            {
                Debug.LogWarning("Loadout " + m_MyLoadout + " is missing a UI Icon prefab link.  Please set this in the Loadout component.");
            }

            // look for and create an UITooltip based on it
            CreateTooltipFromLoadout();
        }
    }

    void OnDragonShopDetailComplete(object response)
    {
        QuavaVoAPIModels.DragonShopDetailsModel Data = response as QuavaVoAPIModels.DragonShopDetailsModel;
        if (Data == null || Data.Details == null || Data.Details.Length == 0)
            return;
        // Only the first returned detail is used. A null response, a response of another type or
        // an empty result leaves the icon and tooltip unset.
        SetDataFromDragonShopDetail(Data.Details[0]);
    }


    private void ConvertFontForMobileTooltips()
    {
        if (m_ConvertedMobileFont) 
        {
            return;
        }
        m_ConvertedMobileFont = true;

        SpriteText[] spriteTextObjs = m_MyTooltip.GetComponentsInChildren<SpriteText>();
        for (int j = 0; j < spriteTextObjs.Length; j++)
        {
            if (m_MobileSpriteFont != null && m_MobileFontMaterial != null)
            {
                // Convert Font
                SpriteText st = spriteTextObjs[j];
                // Each text object gets its own SpriteFont built from the mobile font asset.
                SpriteFont spriteFontCurrent = new SpriteFont(m_MobileSpriteFont);
                st.SetFont(spriteFontCurrent, m_MobileFontMaterial);
            }
        }
    }

    private void CreateTooltipFromLoadout()
    {
        UITooltip tooltipPrefab = m_MyLoadout.GetTooltipPrefab();
        if (null != tooltipPrefab)
        {
            //instantiate our tooltip..
            m_MyTooltip = Instantiate(tooltipPrefab, transform.position, tooltipPrefab.transform.rotation) as UITooltip;
            if (m_MobileToolTip != null)
            {
                // Mobile tooltips are parented under the shared panel with scale reset to 1. Their
                // visibility is set in OnPress, not here.
                m_MyTooltip.transform.parent = m_MobileToolTip.transform;
                m_MyTooltip.transform.localScale = new Vector3(1, 1, 1);
                ConvertFontForMobileTooltips();
            }
            else
            {
                m_MyTooltip.transform.parent = transform;
            }

            if (null != m_MyTooltipOffset)
            {
                // When an offset object is set, its position overrides the spawn position.
                m_MyTooltip.transform.position = m_MyTooltipOffset.transform.position;
            }

            // Desktop tooltips are filled and hidden now, then shown by DisplayTooltip after the
            // delay.
            if (m_MobileToolTip == null)
            {
                m_MyTooltip.UpdateTooltipValues(m_MyLoadout, m_MyPlayerNode, m_HardpointIndex);
                m_MyTooltip.gameObject.SetActive(false);
            }
            m_TooltipLoaded = true;
        }
        else
        {
            Debug.LogWarning("Loadout " + m_MyLoadout + " is missing a UI Tooltip prefab link.  Please set this in the Loadout component.");
        }
    }

    private void UpdateUpgrade()
    {
        if (null != m_MyLoadout && null != m_GaugeUpgradeLevel)
        {
            int upgradeLevel = m_MyLoadout.GetUpgradeLevel();
            m_GaugeUpgradeLevel.SetValue(upgradeLevel);
        }
    }

    private void UpdateCooldown()
    {
        if (null != m_MyLoadout && null != m_GaugeCooldown)
        {
            float cooldown       = m_MyLoadout.GetCooldownRemaining();
            float totalCooldown  = m_MyLoadout.GetTotalCooldown();
            bool  cooldownElapsed = m_MyLoadout.GetIsCooldownElapsed();
            
            // After game over the gauge is pinned at zero. The elapsed flag keeps its previous
            // value so the flip check below cannot fire an effect.
            if(m_GameOver) //stop the process if the game has ended
            {
                cooldown = 0.0f;
                totalCooldown = 0.0f;
                cooldownElapsed = m_LastCooldownIsElapsed;
            }          
            else if (m_MyShipGameObject == null && m_MyPlayerNode != null)
            {
                Perk myperk = m_MyLoadout.gameObject.GetComponent<Perk>();
                if (null != myperk)
                {
                    if (m_HardpointIndex == 4 || m_HardpointIndex == 5)
                    {
                        // Only hardpoints 4 and 5 read the cooldown from the player node while no
                        // ship exists. They map to m_Perks[0] and m_Perks[1].
                        cooldown = m_MyPlayerNode.m_Perks[m_HardpointIndex - 4].CoolDown;
                        if (m_MyPlayerNode.m_LastDiedTime > 0.0f)
                        {
                            // Count down from the time of death. For example, a stored cooldown of
                            // 30 with death 12 s ago gives 18. The result is clamped at 0, and a
                            // non-positive death time means no time is subtracted.
                            cooldown = Mathf.Max(cooldown - (Time.time - m_MyPlayerNode.m_LastDiedTime), 0.0f);
                        }
                        totalCooldown = m_MyLoadout.m_Cooldown;
                        cooldownElapsed = (cooldown < float.Epsilon);
                    }
                }
            }

            m_GaugeCooldown.SetValue(cooldown, totalCooldown);

            // look for cooldown elapsed flips and play an effect
            if (!m_LastCooldownIsElapsed && cooldownElapsed) {
                // Assume loadout objects are always parented to true root object
                // (collider caching works better that way)
                BasicEffect.PlayEffect(gameObject, m_MyLoadout.m_CooldownElapsedEffect);
            }
            m_LastCooldownIsElapsed = cooldownElapsed;
        }
    }


    /// <summary>
    /// Our tooltip timer.
    /// </summary>
    /// <returns></returns>
    private IEnumerator DisplayTooltip()
    {
        //make the delay shorter if we have upgrade points to spend
        if (!HasUpgradePoints())
        {
            // With upgrade points to spend, the wait is skipped so the tooltip appears at once.
            yield return new WaitForSeconds(m_TooltipDelay);
        }

        // Do not make visible if we've gone away in the interim!
        // we are specifically excluding the loadout tooltip controls from hiding other tooltips
        if (m_IsMouseOver && m_TooltipLoaded && null != m_MyTooltip)
        {
            m_MyTooltip.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hide the tooltip, and stop the timer if still running.
    /// </summary>
    private void HideTooltip()
    {
        // Stopping by name works only because the coroutine was started by name in OnMouseEnter.
        StopCoroutine("DisplayTooltip");
        if (m_TooltipLoaded && null != m_MyTooltip && m_MobileToolTip == null) // for mobile we are not deactivating tooltip
        {
            m_MyTooltip.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Called after the icon and tool tip are loaded.
    /// </summary>
    /// <param name="detail"></param>
    private void SetDataFromDragonShopDetail(QuavaVoAPIModels.DragonShopDetail detail)
    {
        if (detail == null)
        {
            return;
        }

        // Subdetails are. Ship by default, or alternating primary and secondary weapon.
        // Which is why we can just mod mod our index here.
        int subIndex = m_HardpointIndex % 2;
        if (subIndex < detail.SubDetails.Length)
        {
            // Update icon immediately here, as we have it.
            if (null != m_IconWeb)
            {
                if (m_IconWeb.m_URL != detail.SubDetails[subIndex].ImageUrl)
                {
                    m_IconWeb.LoadImage(detail.SubDetails[subIndex].ImageUrl);
                }
                UpdateIconColor();
                m_IconLoaded = true;
            }

            // setup upgrade effects panel too, to get the image
            if (null != m_UpgradeEffectPanel)
            {
                m_UpgradeEffectPanel.SetFromLoadout(detail.SubDetails[subIndex].Name, detail.SubDetails[subIndex].ImageUrl);
            }

            CreateTooltipFromLoadout();

            // Loadouts use shortdescription, but vars yuse description...
            m_NameFromWeb = detail.SubDetails[subIndex].Name;
            m_DescriptionFromWeb = detail.SubDetails[subIndex].ShortDescription;
            UpdateTooltipFromWeb();
        }
    }

    /// <summary>
    /// Push anything that's been updated, override whatever the perk/loadout has oin it's own.
    /// </summary>
    private void UpdateTooltipFromWeb()
    {
        if (null != m_MyTooltip)
        {
            if (null != m_NameFromWeb)
            {
                // With no loadout, level 0 is shown.
                m_MyTooltip.UpdateTooltipName(m_NameFromWeb, null != m_MyLoadout ? m_MyLoadout.m_UpgradeLevel : 0);
            }
            if (null != m_DescriptionFromWeb)
            {
                m_MyTooltip.UpdateTooltipDescription(m_DescriptionFromWeb);
            }
        }
    }

    /// <summary>
    /// Set the icon based on whether or not we are a placeholder loadout.
    /// </summary>
    private void UpdateIconColor()
    {
        if (null != m_MyLoadout)
        {
            // Placeholder icons are dimmed to 25% grey with full alpha. Real loadouts use plain
            // white.
            Color color = m_MyLoadout.m_IsPlaceholder ? new Color(0.25f, 0.25f, 0.25f, 1.0f) : Color.white;
            if (null != m_IconWeb)
            {
                m_IconWeb.EndColor = color;
            }
            if (null != m_MyIcon)
            {
                PackedSprite sprite = m_MyIcon.GetComponent<PackedSprite>();
                if (null != sprite)
                {
                    sprite.Color = color;
                }
            }
        }
    }

    /// <summary>
    /// Retrieves Url by which to load the icon image.
    /// </summary>
    /// <param name="optionForImage"></param>
    /// <returns></returns>
    private string GetImageUrl(QuavaVoAPIModels.Option optionForImage)
    {
        // make sure to load a thumbnail
        if (m_UseThumbnailWebImage)
            return optionForImage.ThumbnailUrl;

        return optionForImage.ImageUrl;
    }

    /// <summary>
    /// Fire weapon or wait for tap if they are holding down over an exclusive over area.
    /// </summary>
    protected void UpdateExclusiveOver()
    {
        if (!m_ExclusiveOver || m_FiringOnPress)
            return;

        if (UIManager.Exists() && UIManager.instance.uiCameras.Length > 0)
        {
            bool foundRaycast = false;
            // Mouse input counts as a single input, and only while the left button is held. With
            // touch, every active touch is tested.
            int inputCount = m_ProcessTouch ? Input.touchCount : (Input.GetMouseButton(0) ? 1 : 0);
            for (int inputIdx = 0; inputIdx < inputCount; ++inputIdx)
            {
                // Get whatever the position of the input is..
                Vector3 touchPosition = GetTouchPosition(inputIdx);

                //  cast a ray from the camera
                Ray ray = UIManager.instance.uiCameras[0].camera.ScreenPointToRay(touchPosition);

                RaycastHit hit;
                // raycast just against our collider.
                if (m_Collider.Raycast(ray, out hit, Mathf.Infinity))
                {
                    foundRaycast = true;
                    break;
                }
            }
            
            // Process exclusive over hit.
            if (foundRaycast)
            {
                // Start firing the weapon.
                if (!m_FiringExclusiveOver)
                {
                    if (!m_TapToFire)
                    {
                        if (IsUpgradeAvailable())
                        {
                            Messenger<int>.BroadcastToAllListeners("SendLoadoutUpgraded", ref m_HardpointIndex);
                        }                        
                    }
                    else if (null != m_MyShipGameObject)
                    {
                        bool showTooltip = false;
                        Messenger<bool>.BroadcastToAllListeners("GetIsInShowTooltipMode", ref showTooltip);

                        bool visible = false;
                        Messenger<bool>.BroadcastToAllListeners("IsScoreboardVisible", ref visible);
                        if (visible)
                            return;

                        if (!showTooltip && !visible)
                        {
                            FireLoadout(true, m_MyShipGameObject);
                            m_FiringExclusiveOver = true;
                        }
                    }
                }
            }

            // Release fire because they aren't exclusively over us.
            else if (m_FiringExclusiveOver && m_TapToFire && null != m_MyShipGameObject)
            {
                FireLoadout(false, m_MyShipGameObject);
                m_FiringExclusiveOver = false;
            }
        }
    }

    protected Vector3 GetTouchPosition(int touchIndex)
    {
        // Make sure the input is in the right coordinates for both mouse input and touch input handling.
        Vector3 touchPosition;
        if (m_ProcessTouch)
        {
            Vector2 screenPos = Input.GetTouch(touchIndex).position;
            touchPosition = new Vector3(screenPos.x, screenPos.y, 0.0f);
        }
        else
        {
            touchPosition = Input.mousePosition;
        }
        VelsaZoUtilities.GetStereoscopicCameraScreenPosition(ref touchPosition);
        return touchPosition;
    }
}
