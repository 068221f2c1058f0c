/*
 * Drives a ship-upgrade button: it finds the local player's current upgrade package and shows its
 * icon, level gauge and tooltip. It also shows, disables or hides a separate upgrade-available
 * button. Broadcast messages keep it current, and player and ship changes tear everything down and
 * rebuild it through OnUpdateUpgradeButtons. Upgrades are not applied here; they are requested by
 * broadcasting SendShipUpgraded. On desktop, tooltips appear on hover after a delay; with
 * m_MobileToolTip set, they open in a full-screen panel on tap.
 */
using UnityEngine;
using System.Collections;

public class UIButtonShipUpgrade : UIButton
{
    public  UIButton            m_ButtonUpgradeAvailable    = null;
    /// <summary>
    /// Shown only while the upgrade-available button is visible and enabled; see CheckButtonStatus.
    /// </summary>
    public  GameObject[]        m_UpgradeButtonHighlights = null;
    public  UIGaugeNumber       m_GaugeUpgradeLevel         = null;
    /// <summary>
    /// When set, each created tooltip is moved to this object's world position.
    /// </summary>
    public  GameObject          m_MyTooltipOffset           = null;

    /// <summary>
    /// Used only together with a known player node; the icon then comes from the selected option's
    /// thumbnail rather than an instantiated prefab.
    /// </summary>
    public  WebUIImage          m_IconWeb                   = null;
    public  PanelUpgradeLoadoutEffect   m_UpgradeEffectPanelPrefab  = null;

    public float m_TooltipDelay         = 0.5f;
    public Vector3 m_IconOffset         = Vector3.zero;

    /// <summary>
    /// Also gates LoadUpgradePackage: while true, no package lookup runs, so UnLoadUpgradePackage
    /// must clear it before a rebuild.
    /// </summary>
    private bool                m_IconLoaded                = false;
    private bool                m_TooltipLoaded             = false;
	private bool			    m_IsMouseOver				= false;

    /// <summary>
    /// Set only for the local player in OnAddedPlayer; nothing here clears it.
    /// </summary>
    private PlayerNode          m_MyPlayerNode              = null;
    /// <summary>
    /// Live ship instance; when null, the package is derived from the ship prefab and the loadout
    /// level instead.
    /// </summary>
    private GameObject          m_MyShipGameObject          = null;
    private GameObject          m_MyIcon                    = null;
    private UITooltip           m_MyTooltip                 = null;
    private ShipUpgradePackage  m_MyUpgradePackage          = null;
    private PanelUpgradeLoadoutEffect m_UpgradeEffectPanel  = null;

    /// <summary>
    /// -1 means no tutorial restriction; any other value except 4 disables the upgrade-available
    /// button.
    /// </summary>
    private int m_TutorialUpgradeRestriction                = -1;

    //--Mobile Variables Below--//
    public UIPanel          m_MobileToolTip                     = null;
    public TextAsset        m_MobileSpriteFont                  = null;
    public Material         m_MobileFontMaterial                = null;
    /// <summary>
    /// Reset on unload so each newly created tooltip gets its fonts converted.
    /// </summary>
    private bool            m_ConvertedMobileFont               = false;


    protected override void OnEnable()
    {
        base.OnEnable();

        // Listeners are registered only in builds or in play mode, so editing the scene subscribes
        // nothing. OnDisable uses the same test so the add and remove calls pair up.
        if(!Application.isEditor || Application.isPlaying)
        {
            Messenger<int>.AddListener(this.gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered);
            Messenger.AddListener(this.gameObject, "LocalPlayerShipUpgraded", OnPlayerShipUpgraded);
            Messenger.AddListener(this.gameObject, "UpdateUpgradeButtons", OnUpdateUpgradeButtons);
            Messenger.AddListener(this.gameObject, "ShipUpgradeButtonHotkeyed", OnShipUpgradeButtonHotkeyed);

            Messenger<int>.AddListener(this.gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
            Messenger<int>.AddListener(this.gameObject, "TutorialUpgradeRestriction", OnTutorialUpgradeRestriction);

            Messenger<PlayerNode>.AddListener(gameObject, "AddedPlayer", OnAddedPlayer);
            Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);
            Messenger<GameObject>.AddListener(gameObject, "LocalPlayerRemoved", OnLocalPlayerRemoved);

            Messenger.AddListener(this.gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
        }
    }

    protected override void OnDisable()
    {
        if(!Application.isEditor || Application.isPlaying)
        {
            Messenger<int>.RemoveListener(this.gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered);
            Messenger.RemoveListener(this.gameObject, "LocalPlayerShipUpgraded", OnPlayerShipUpgraded);
            Messenger.RemoveListener(this.gameObject, "UpdateUpgradeButtons", OnUpdateUpgradeButtons);
            Messenger.RemoveListener(this.gameObject, "ShipUpgradeButtonHotkeyed", OnShipUpgradeButtonHotkeyed);

            Messenger<int>.RemoveListener(this.gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
            Messenger<int>.RemoveListener(this.gameObject, "TutorialUpgradeRestriction", OnTutorialUpgradeRestriction);
            Messenger<PlayerNode>.RemoveListener(gameObject, "AddedPlayer", OnAddedPlayer);
            Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
            Messenger<GameObject>.RemoveListener(gameObject, "LocalPlayerRemoved", OnLocalPlayerRemoved);

            Messenger.RemoveListener(this.gameObject, "EndAPI:LoadOptionsComplete", OnLoadOptionsComplete);
        }

        base.OnDisable();
    }

    public override void Start()
    {

        if(!Application.isEditor || Application.isPlaying)
        {
            if(null != m_UpgradeEffectPanelPrefab)
            {
                // The prefab's own position is used as an offset from this button.
                m_UpgradeEffectPanel = Instantiate(m_UpgradeEffectPanelPrefab, this.transform.position + m_UpgradeEffectPanelPrefab.transform.position, this.transform.rotation) as PanelUpgradeLoadoutEffect;
                m_UpgradeEffectPanel.transform.parent = this.transform;
                // Kept hidden until an upgrade effect is played.
                m_UpgradeEffectPanel.gameObject.SetActive(false);
            }
          
            // Uses whatever player or ship is already known; with neither, no package is found and
            // nothing is built.
            LoadUpgradePackage();

            // Pointer moves from the UI input system feed the same hover handlers as OnMouseEnter
            // and OnMouseExit.
            this.AddInputDelegate(OnInputDelegate);
        }

        base.Start();
    }

    /// <summary>
    /// With an upgrade button there are three cases. Upgrade available with no restriction (or
    /// restriction 4): the button is shown, enabled and highlighted. Available but restricted: it
    /// is shown but disabled. Not available: it is hidden. The highlights stay hidden in every case
    /// but the first, and always when there is no upgrade button.
    /// </summary>
    private void CheckButtonStatus()
    {
        bool UpgradeHighlightsShouldBeHidden = true;
        if(null != m_ButtonUpgradeAvailable)
        {
            if(IsUpgradeAvailable())
            {
                if(m_TutorialUpgradeRestriction >= 0 &&
                    m_TutorialUpgradeRestriction != 4)
                {
                    m_ButtonUpgradeAvailable.controlIsEnabled = false;
                    Utilities.HideAllRecursively(m_ButtonUpgradeAvailable.gameObject, false);
                }
                else
                {
                    UpgradeHighlightsShouldBeHidden = false;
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

        // turn on/off the button highlights based on state of the upgrade button.
        if (m_UpgradeButtonHighlights != null)
        {
            for (int i = 0; i < m_UpgradeButtonHighlights.Length; ++i)
            {
                Utilities.HideAllRecursively(m_UpgradeButtonHighlights[i], UpgradeHighlightsShouldBeHidden);
            }
        }
    }

    public void OnMouseEnter()
    {
        // Hovering while a mouse button is held does not start a tooltip.
        if(Input.GetMouseButton(0) ||
            Input.GetMouseButton(1))
            return;

        m_IsMouseOver = true;
        
        // With a mobile panel, tooltips are opened by tap instead of hover.
        if(m_MobileToolTip == null)
            StartCoroutine("DisplayTooltip");
    }

    public void OnMouseExit()
    {
		m_IsMouseOver = false;

        if(m_MobileToolTip == null)
            HideTooltip();
    }


    /// <summary>
    /// This is called even during a Drag Scroll on Mobile.
    /// </summary>
    private void OnInputDelegate(ref POINTER_INFO ptr)
    {
        if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
        {
            // MOVE arrives repeatedly, and the flag lets only the first one start the tooltip
            // coroutine until MOVE_OFF clears it.
            if(!m_IsMouseOver)
                OnMouseEnter();
        }
        else if(ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
        {
            OnMouseExit();
        }
    }

    public void OnPlayerLevelUp(ref int Level)
    {
        if(null != m_MyTooltip)
        {
            // -1 is passed as the option id when no local player node is known.
            int LoadoutEquip = m_MyPlayerNode != null ? m_MyPlayerNode.Metrics.ShipOptionID : -1;
            m_MyTooltip.UpdateTooltipValues(m_MyUpgradePackage, Level, LoadoutEquip);
        }
    }

    public void OnTutorialUpgradeRestriction(ref int Loadout)
    {
        m_TutorialUpgradeRestriction = Loadout;
        CheckButtonStatus();
    }

    public void OnAddedPlayer(ref PlayerNode node)
    {
        // Only the local player's node is kept; other players are ignored.
        if(!node.m_IsMe)
            return;

        m_MyPlayerNode = node;
        // Without a spawned ship instance, the ship field is left unchanged.
        if(m_MyPlayerNode.m_SpawnedObject != null && null != m_MyPlayerNode.m_SpawnedObject.m_ShipInstance)
        {
            m_MyShipGameObject = m_MyPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject;
        }

        OnUpdateUpgradeButtons();
    }

    protected void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
    {
        // Acts only for the local player while a ship is cached. Dropping it makes the rebuild
        // derive the package from the ship prefab and the loadout level.
        if(null != DeadPlayerNode && DeadPlayerNode.m_IsMe && null != m_MyShipGameObject)
        {
            m_MyShipGameObject = null;
            OnUpdateUpgradeButtons();
        }
    }

    public void OnLocalPlayerRemoved(ref GameObject playerObj)
    {
        // Runs only while a ship is cached. It clears the ship and package at once but rebuilds a
        // frame later; the player node stays set, so the rebuild can still find a package from the
        // prefab.
        if(null != m_MyShipGameObject)
        {
            m_MyShipGameObject = null;
            m_MyUpgradePackage = null;
            StartCoroutine(OnLocalPlayerRemoved_Delayed());
        }
    }

    protected IEnumerator OnLocalPlayerRemoved_Delayed()
    {    
        yield return null;
        OnUpdateUpgradeButtons();
    }

    public void OnLoadOptionsComplete()
    {
        // Retries the icon, since UpdateIcon leaves m_IconLoaded false when the option lookup
        // fails.
        if (!m_IconLoaded && (null != m_MyUpgradePackage))
        {
            UpdateIcon();
        }
    }

    private void OnLoadoutUpgrade()
    {
		// Only requests an upgrade; the upgrade itself is done by whichever listener handles
		// SendShipUpgraded.
		if(IsUpgradeAvailable())
         Messenger.BroadcastToAllListeners("SendShipUpgraded");
	}

    private void OnTAP()
    {
        bool IsInToolTipMode = false;
        // Listeners answer through the ref flag. If none does, it stays false and the tap requests
        // an upgrade.
        Messenger<bool>.BroadcastToAllListeners("GetIsInShowTooltipMode", ref IsInToolTipMode);

        if(!IsInToolTipMode)
        {
            OnLoadoutUpgrade();
        }
        else if(m_MobileToolTip != null)
        {
            // On mobile the tooltip object is activated and the full-screen panel brought in;
            // closing reverses both.
            m_MyTooltip.gameObject.SetActive(true);
            m_MobileToolTip.BringIn();

            Messenger.BroadcastToAllListeners("ToolTipAbilitySelected");
        }
    }

    private void OnCloseFullScreenToolTip()
    {
        if(m_MobileToolTip != null)
        {
            m_MyTooltip.gameObject.SetActive(false);
            m_MobileToolTip.Dismiss();
            Messenger.BroadcastToAllListeners("FullScreenToolTipClosed");
        }
    }

    /// <summary>
    /// True only when there is a package, a local node with more than zero points, and a package
    /// that can still be upgraded, and then only while auto-spend is off.
    /// </summary>
    private bool IsUpgradeAvailable()
    {
        if(null != m_MyUpgradePackage &&
            m_MyPlayerNode != null && m_MyPlayerNode.Metrics.UpgradePoints > 0 &&
            m_MyUpgradePackage.CanBeUpgraded())
        {
            bool IsAutoSpendSet = false;
            // Listeners set the flag; with none, auto-spend counts as off.
            Messenger<bool>.BroadcastToAllListeners("IsAutoSpendUpgradePoints", ref IsAutoSpendSet);

            return !IsAutoSpendSet;
        }
        return false;
    }

    private bool HasUpgradePoints()
    {
        return (m_MyPlayerNode != null && m_MyPlayerNode.Metrics.UpgradePoints > 0);
    }

    private void LoadUpgradePackage()
    {
        // Skipped while an icon is loaded, so repeated calls do nothing until UnLoadUpgradePackage
        // clears the flag.
        if(!m_IconLoaded)
        {
            if(null != m_MyShipGameObject)
            {
                // A live ship reports its current package directly.
                Hardpoints hardpoints           = m_MyShipGameObject.GetComponent<Hardpoints>();
                m_MyUpgradePackage              = hardpoints.GetUpgradePackage();
            }
            else if(m_MyPlayerNode != null)
            {
                Ship foundShip = null;
                // Asks a listener for the ship prefab matching the player's ship type; foundShip
                // stays null if nobody answers.
                Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref m_MyPlayerNode.Metrics.ShipType, ref foundShip);
                if(null != foundShip)
                {
                    Hardpoints hardpoints       = foundShip.GetComponent<Hardpoints>();
                    ShipUpgradePackage toUsePackage = hardpoints.m_ShipUpgradePackagePrefab;
                    int upgradeLevel = m_MyPlayerNode.Metrics.GetLoadoutLevel(10);
                    // Walks the chain from the base package until its level reaches the loadout
                    // level or the chain ends. Example: with packages at levels 1, 2 and 3, a
                    // loadout level of 2 stops at the second, and a loadout level of 7 stops at
                    // the third.
                    while(null != toUsePackage && (null != toUsePackage.m_NextUpgradePackagePrefab) &&
                        (toUsePackage.GetUpgradeLevel() < upgradeLevel))
                    {
                        toUsePackage = toUsePackage.m_NextUpgradePackagePrefab;
                    }
                    m_MyUpgradePackage              = toUsePackage;
                }
            }

            // Icon, tooltip and gauge are built only when a package was found.
            if(null != m_MyUpgradePackage)
            {
                UpdateIcon();
                UpdateTooltip();
                UpdateUpgrade();
            }
        }
    }

    /// <summary>
    /// Destroys the created icon and tooltip and clears all load flags, so the next
    /// LoadUpgradePackage rebuilds everything.
    /// </summary>
    private void UnLoadUpgradePackage()
    {
        if(null != m_MyIcon)
        {
            Destroy(m_MyIcon);
        }

        if(null != m_MyTooltip)
        {
            Destroy(m_MyTooltip.gameObject);
        }
        m_MyUpgradePackage  = null;
        m_IconLoaded = false;
        m_TooltipLoaded = false;
        m_ConvertedMobileFont = false;
    }

    private void OnPlayerUpgradePointsAltered(ref int Upgrades)
    {
        CheckButtonStatus();
    }

    private void OnPlayerShipUpgraded()
    {
        if(null != m_UpgradeEffectPanel)
        {
            m_UpgradeEffectPanel.PlayEffect(false);
        }
    }

    private void OnUpdateUpgradeButtons()
    {
        // Unloading first is required, because LoadUpgradePackage does nothing while m_IconLoaded
        // is true.
        UnLoadUpgradePackage();
        LoadUpgradePackage();
    }

    private void OnShipUpgradeButtonHotkeyed()
    {
        if(m_ButtonUpgradeAvailable != null)
        {
            // The hotkey follows the button's enabled state, so a tutorial restriction that
            // disables the button also blocks the hotkey.
            if(m_ButtonUpgradeAvailable.controlIsEnabled)
            {
                OnLoadoutUpgrade();
            }
        }
        else
        {
            // Without an upgrade-available button, the hotkey acts like a tap.
            OnTAP();
        }
    }

    private void UpdateIcon()
    {
        if(null == m_MyUpgradePackage || m_IconLoaded)
            return;

        // Two icon sources: the selected option's thumbnail when a player node and web image
        // exist, otherwise an instance of the package's icon prefab.
        if(m_MyPlayerNode != null && null != m_IconWeb)
        {
            int choice = m_MyPlayerNode.Metrics.ShipOptionID;
            QuavaVoAPIModels.Option data = null;
            // On a failed lookup m_IconLoaded stays false, which lets OnLoadOptionsComplete try
            // again.
            if (QuavaVoAPIUtilities.GetOption(choice, out data, QuavaVo.Localization.Locale.xx))
            {
                // Skips reloading when the same URL is already shown.
                if (m_IconWeb.m_URL != data.ThumbnailUrl)
                {
                    m_IconWeb.LoadImage(data.ThumbnailUrl);
                }

                if (null != m_UpgradeEffectPanel)
                {
                    m_UpgradeEffectPanel.SetFromLoadout(data.Name, data.ThumbnailUrl);
                }
                m_IconLoaded = true;
            }   
        }
        else
        {
            GameObject iconPrefab = m_MyUpgradePackage.GetIconPrefab();
            if(null != iconPrefab)
            {
                // Placed at this button plus m_IconOffset and parented so it moves with the
                // button.
                m_MyIcon                    = Instantiate(iconPrefab, this.transform.position + m_IconOffset, iconPrefab.transform.rotation) as GameObject;
                m_MyIcon.transform.parent   = this.transform;
                m_IconLoaded                = true;
            }
            else
            {
                Debug.LogWarning("Upgrade Package " +  m_MyUpgradePackage + " is missing a UI Icon prefab link.  Please set this in the ShipUpgradePackage component.");
            }
        }
    }

    private void UpdateTooltip()
    {
        if(null == m_MyUpgradePackage)
            return;

        UITooltip prefab = m_MyUpgradePackage.GetTooltipPrefab();
        if(null != prefab)
        {
            m_MyTooltip                     = Instantiate(prefab, transform.position, prefab.transform.rotation) as UITooltip;
            if(m_MobileToolTip != null)
            {
                // On mobile the tooltip lives under the full-screen panel and gets the mobile
                // fonts.
                m_MyTooltip.transform.parent    = m_MobileToolTip.transform;
                m_MyTooltip.transform.localScale = new Vector3(1, 1, 1); //Mobile Full Screen ToolTips should be a 1, 1, 1 scale.
                ConvertFontForMobileTooltips();
            }
            else
            {
                m_MyTooltip.transform.parent    = this.transform;
            }
            if(null != m_MyTooltipOffset)
            {
                m_MyTooltip.transform.position  = m_MyTooltipOffset.transform.position;
            }
            // Without a local node the tooltip is filled with level 0 and option id -1.
            int currentPlayerLevel = m_MyPlayerNode != null ? m_MyPlayerNode.Metrics.Level : 0;
            int loadoutEquip = m_MyPlayerNode != null ? m_MyPlayerNode.Metrics.ShipOptionID : -1;
            m_MyTooltip.UpdateTooltipValues(m_MyUpgradePackage, currentPlayerLevel, loadoutEquip);

            if(null == m_MobileToolTip)     //On Mobile leave the tooltip on, if not turn it off.
            {
                m_MyTooltip.gameObject.SetActive(false);
            }

            // Marks the tooltip ready for DisplayTooltip and HideTooltip.
            m_TooltipLoaded                 = true;
        }
        else
        {
            Debug.LogWarning("Upgrade Package " + m_MyUpgradePackage + " is missing a UI Tooltip prefab link.  Please set this in the Loadout component.");
        }
    }

    private void ConvertFontForMobileTooltips()
    {
        // Runs at most once for each tooltip.
        if(m_ConvertedMobileFont)
            return;

        // Set before converting, so the conversion is not retried for this tooltip even when the
        // font assets are unset.
        m_ConvertedMobileFont = true;

        SpriteText[] AllTexts = m_MyTooltip.gameObject.GetComponentsInChildren<SpriteText>();
        for(int i = 0; i < AllTexts.Length; ++i)
        {
            // Nothing changes unless both the font asset and the material are set; a separate
            // SpriteFont is built for each text.
            if(m_MobileSpriteFont != null && m_MobileFontMaterial != null)
            {
                SpriteText itemText = AllTexts[i];
                SpriteFont newFont = new SpriteFont(m_MobileSpriteFont);

                itemText.SetFont(newFont, m_MobileFontMaterial);
            }
        }
    }

    private void UpdateUpgrade()
    {
        if(null != m_MyUpgradePackage && null != m_GaugeUpgradeLevel )
        {
            // The gauge shows the package's own upgrade level.
            int val = m_MyUpgradePackage.GetUpgradeLevel();
            m_GaugeUpgradeLevel.SetValue(val);
        }
    }

    private IEnumerator DisplayTooltip()
    {
        //only display tooltip after some time unless player has upgrade points to spend
        if( !HasUpgradePoints())
        {
            yield return new WaitForSeconds(m_TooltipDelay);
        }

        //once the mouse is off then just set the tooltip active to false
        //we don't "unload" it so that it's quicker to show again later
        if(m_IsMouseOver && m_TooltipLoaded && null != m_MyTooltip)
        {
            // The hover flag is checked after the delay, so leaving before the delay ends shows
            // nothing.
            m_MyTooltip.gameObject.SetActive(true);
        }
    }

    private void HideTooltip()
    {
        // Stopping by name works because OnMouseEnter starts the coroutine by name.
        StopCoroutine("DisplayTooltip");

        if(m_TooltipLoaded && null != m_MyTooltip)
        {
            m_MyTooltip.gameObject.SetActive(false);
        }
    }
}
