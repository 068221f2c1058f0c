/*
 * Routes the local player's global keyboard and mouse input, and the state around it, through
 * Messenger events. When the local player loads, it attaches a clone of the input-handler prefab
 * to that player and leaves dead-input mode. When StartDeadInput arrives, it grayscales points of
 * interest and starts a repeating timer that steps the camera through the dead team's points of
 * interest. That timer runs until a player loads or a kill game over is triggered; a manual
 * request cancels it and moves at once. Each frame, Update turns hotkeys into broadcasts such as
 * zoom and loadout or hull upgrade requests. It also answers queries for mobile controls and
 * auto-spend, and on mobile it spends new upgrade points automatically.
 */
using System;
using UnityEngine;
using static Constants;

public class InputHandlerManager : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned onto each local player as it loads; if it is left unassigned, no handler is
    /// attached and OnLocalPlayerLoaded also skips the lock relay, the grayscale reset and the
    /// timer cancel.
    /// </summary>
    public InputHandler m_InputHandlerPrefabToAttach;
    private InputHandler m_InputHandlerInstance;
    private bool m_ControlsLocked;
    private bool m_UseMobileControls;
    private bool m_AutoSpendUpgradePoints;
    /// <summary>
    /// Team whose points of interest are stepped through while dead; it is -1 until StartDeadInput
    /// arrives, and ChangePOI does nothing while it is -1.
    /// </summary>
    private int m_DeadTeam = -1;
    /// <summary>
    /// Starts true, so input counts as dead until the first local player loads; while true, scroll
    /// zoom ignores UI hits and ChangePOI may run.
    /// </summary>
    private bool m_DeadInput = true;
    /// <summary>
    /// Upgrade the tutorial forces first: 4 takes the ship upgrade path, any other non-negative
    /// value is a loadout index, and -1 means no restriction.
    /// </summary>
    private int m_TutorialUpgradeRestriction = -1;

    /// <summary>
    /// Seconds before the first automatic point-of-interest change while dead, and between each
    /// later one.
    /// </summary>
    public float m_TimeBeforeSwitchingPOI = 3f;
    
    private void Awake()
    {
        // Touch-style controls are on for mobile, for Wii U, or when the click-to-move setting is
        // on; a SetMobileControls message can change this later.
        m_UseMobileControls = (PlatformExtraInfo.IsMobile(true) || PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.WIIU || GlobalSettings.GetClickToMove());
        // Auto-spending of upgrade points follows the mobile check alone, not the click-to-move
        // setting.
        m_AutoSpendUpgradePoints = PlatformExtraInfo.IsMobile(true);
    }
    
    private void OnEnable()
    {
        // Each registration here is mirrored by a removal in OnDisable, so a key added or removed
        // must be changed in both places.
        Messenger<GameObject>.AddListener(this.gameObject, "LocalPlayerLoaded", new Callback<GameObject>(this.OnLocalPlayerLoaded));
        Messenger<GameObject>.AddListener(this.gameObject, "LocalPlayerRemoved", new Callback<GameObject>(this.OnLocalPlayerRemoved));
        Messenger<int>.AddListener(this.gameObject, "StartDeadInput", new Callback<int>(this.OnStartDeadInput));
        Messenger<bool>.AddListener(this.gameObject, "SetPlayerControlsLocked", new Callback<bool>(this.OnSetPlayerControlsLocked));
        Messenger.AddListener(this.gameObject, MsgKeys.RequestMoveNextTeamPOI, new Callback(this.OnRequestMoveNextTeamPOI));
        Messenger<GameObject>.AddListener(this.gameObject, "KillGameOverTriggered", new Callback<GameObject>(this.OnKillGameOverTriggered));
        Messenger<bool>.AddListener(this.gameObject, MsgKeys.SetMobileControls, new Callback<bool>(this.OnSetMobileControls));
        Messenger<bool>.AddListener(this.gameObject, MsgKeys.GetMobileControls, new Callback<bool>(this.OnGetMobileControls));
        Messenger<bool>.AddListener(this.gameObject, "IsAutoSpendUpgradePoints", new Callback<bool>(this.OnIsAutoSpendUpgradePoints));
        Messenger<int>.AddListener(this.gameObject, "TutorialUpgradeRestriction", new Callback<int>(this.OnTutorialUpgradeRestriction));
        Messenger<int>.AddListener(this.gameObject, "LocalPlayerUpgradePointsAltered", new Callback<int>(this.OnLocalPlayerUpgradePointsAltered));
    }
    
    private void OnDisable()
    {
        Messenger<GameObject>.RemoveListener(this.gameObject, "LocalPlayerLoaded", new Callback<GameObject>(this.OnLocalPlayerLoaded));
        Messenger<GameObject>.RemoveListener(this.gameObject, "LocalPlayerRemoved", new Callback<GameObject>(this.OnLocalPlayerRemoved));
        Messenger<int>.RemoveListener(this.gameObject, "StartDeadInput", new Callback<int>(this.OnStartDeadInput));
        Messenger<bool>.RemoveListener(this.gameObject, "SetPlayerControlsLocked", new Callback<bool>(this.OnSetPlayerControlsLocked));
        Messenger.RemoveListener(this.gameObject, MsgKeys.RequestMoveNextTeamPOI, new Callback(this.OnRequestMoveNextTeamPOI));
        Messenger<GameObject>.RemoveListener(this.gameObject, "KillGameOverTriggered", new Callback<GameObject>(this.OnKillGameOverTriggered));
        Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.SetMobileControls, new Callback<bool>(this.OnSetMobileControls));
        Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.GetMobileControls, new Callback<bool>(this.OnGetMobileControls));
        Messenger<bool>.RemoveListener(this.gameObject, "IsAutoSpendUpgradePoints", new Callback<bool>(this.OnIsAutoSpendUpgradePoints));
        Messenger<int>.RemoveListener(this.gameObject, "TutorialUpgradeRestriction", new Callback<int>(this.OnTutorialUpgradeRestriction));
        Messenger<int>.RemoveListener(this.gameObject, "LocalPlayerUpgradePointsAltered", new Callback<int>(this.OnLocalPlayerUpgradePointsAltered));
    }
    
    private void Update()
    {
        HandleGlobalInput();    
    }
    
    /// <summary>
    /// Hands control to a newly loaded local player. The lock is re-sent to the player object
    /// because a SetPlayerControlsLocked that arrived before the player existed only updated
    /// m_ControlsLocked here. Broadcasting m_DeadInput, now false, lifts the point-of-interest
    /// grayscale.
    /// </summary>
    private void OnLocalPlayerLoaded(ref GameObject localPlayer)
    {
        m_DeadInput = false;
        
        if(null != m_InputHandlerPrefabToAttach)
        {
            m_InputHandlerInstance = Instantiate(m_InputHandlerPrefabToAttach) as InputHandler;
            m_InputHandlerInstance.m_GameObjectToControl = localPlayer;
            m_InputHandlerInstance.transform.parent = localPlayer.transform;
            
            if(m_ControlsLocked)
            {
                Messenger<bool>.Broadcast(localPlayer, "SetPlayerControlsLocked", ref m_ControlsLocked);
            }
            
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.GrayscalePOI, ref m_DeadInput);
            
            //stop the timer to change POI faster if we're alive
            base.CancelInvoke("ChangePOI");
        }
    }
    
    private void OnLocalPlayerRemoved(ref GameObject localPlayer)
    {
        if(null != m_InputHandlerInstance)
        {
            Destroy(m_InputHandlerInstance);
            m_InputHandlerInstance = null;
        }
    }
    
    /// <summary>
    /// Enters dead-input mode for the given team. With the default 3 seconds, ChangePOI first runs
    /// 3 seconds after this call and then every 3 seconds until the timer is cancelled.
    /// </summary>
    private void OnStartDeadInput(ref int team)
    {
        m_DeadTeam = team;
        m_DeadInput = true;
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.GrayscalePOI, ref m_DeadInput);
        
        //start timer for POI
        base.InvokeRepeating("ChangePOI", m_TimeBeforeSwitchingPOI, m_TimeBeforeSwitchingPOI);
    }
    
    private void OnSetPlayerControlsLocked(ref bool locked)
    {
        m_ControlsLocked = locked;    
    }
    
    /// <summary>
    /// Cancelling first makes the direct ChangePOI call see IsInvoking as false, so it reports the
    /// change as triggered; the timer is not restarted here.
    /// </summary>
    private void OnRequestMoveNextTeamPOI()
    {
        base.CancelInvoke("ChangePOI");
        ChangePOI();
    }
    
    private void HandleGlobalInput()
    {
        // Mobile platforms get no global hotkeys, screenshot or scroll zoom from this method.
        if(PlatformExtraInfo.IsMobile(true)) { return; }
       
        // The screenshot key is checked before the chat test, so it still works while typing; the
        // file name uses local time down to ten-thousandths of a second, so repeated shots get
        // distinct names.
        if(InputAdapter.GetKeyDown(KeyBindID.KeyTakeScreenshot))
        {
            var currentDate = System.DateTime.Now;
            string name = "screenshot_" + currentDate.ToString("yyyy-MM-dd_HH-mm-ss-ffff") + ".png";
            Application.CaptureScreenshot(name);
            Debug.Log("Screenshot Taken: " + name);   
        }
        
        // A listener sets this to true when chat has focus; it stays false when nobody answers.
        bool isTypingInput = false;
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsTypingChatInput, ref isTypingInput);
        if(isTypingInput) { return; } //don't do key binds when we're typing in chat!
        
        if(InputAdapter.GetKeyDown(KeyBindID.KeyHelp))
        {
            Messenger.BroadcastToAllListeners("ToggleHUDHelp");
        }
        
        // Scroll zoom runs while dead, when no UIManager exists, or when pointer 0 is not over UI,
        // so scrolling over UI does not also zoom the camera.
        if(m_DeadInput || !UIManager.Exists() || !UIManager.instance.DidPointerHitUI(0))
        {
            // Scroll Zoom
            float scrollAxis = Input.GetAxis("Mouse ScrollWheel");
            if(0.0f != scrollAxis)
            {
                Vector3 mousePos = VelsaZoUtilities.GetStereoscopicCameraMousePosition();
                // Zooms only when the stereoscopic cursor position lies inside [0, width) by [0,
                // height) of the screen.
                if(mousePos.x >= 0.0f && mousePos.x < (float)Screen.width && mousePos.y >= 0f && mousePos.y < (float)Screen.height)
                {
                    Messenger<float>.BroadcastToAllListeners("ZoomCamera", ref scrollAxis);
                }
            }
        }
        
        // Indices 0 to 3 are the two dragon and two weapon loadouts, the same indices auto-spend
        // uses below; the hull upgrade has its own message.
        if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeDragonPrimary))
        {
            int loadoutIndex = 0;
            Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadoutIndex);
        }
        if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeDragonSecondary))
        {
            int loadoutIndex = 1;
            Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadoutIndex);          
        }
        if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeWeaponPrimary))
        {
            int loadoutIndex = 2;
            Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadoutIndex);
        }
        if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeWeaponSecondary))
        {
            int loadoutIndex = 3;
            Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadoutIndex);
        }
        if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeHull))
        {
            Messenger.BroadcastToAllListeners("ShipUpgradeButtonHotkeyed");
        }
        
        // Holding the joystick modifier makes the four fire keys and the hull key send the same
        // upgrade requests as the upgrade keys above.
        if(InputAdapter.GetKey(KeyBindID.KeyJoystickUpgradeButtonModifier))
        {
            if(InputAdapter.GetKeyDown(KeyBindID.KeyFireDragonPrimary))
            {
                int loadoutIndex = 0;
                Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadoutIndex);
            }
            if(InputAdapter.GetKeyDown(KeyBindID.KeyFireDragonSecondary))
            {
                int loadoutIndex = 1;
                Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadoutIndex);
            }
            if(InputAdapter.GetKeyDown(KeyBindID.KeyFireWeaponPrimary))
            {
                int loadoutIndex = 2;
                Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadoutIndex);
            }
            if(InputAdapter.GetKeyDown(KeyBindID.KeyFireWeaponSecondary))
            {
                int loadoutIndex = 3;
                Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadoutIndex);
            }
            if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeHull))
            {
                Messenger.BroadcastToAllListeners("ShipUpgradeButtonHotkeyed");
            }
        }
        
        // The upgrade hotkeys above still work with controls locked; only the home and potion
        // actions below are blocked.
        if(m_ControlsLocked) { return; }
        
        // Home and the two potions use loadout indices 6, 7 and 8 on the same
        // LoadoutButtonHotkeyed message.
        if(InputAdapter.GetKeyDown(KeyBindID.KeyFireHome))
        {
            int loadoutIndex = 6;
            Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadoutIndex);
        }
        if(InputAdapter.GetKeyDown(KeyBindID.KeyFirePotionPrimary))
        {
            int loadoutIndex = 7;
            Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadoutIndex);
        }
        if(InputAdapter.GetKeyDown(KeyBindID.KeyFirePotionSecondary))
        {
            int loadoutIndex = 8;
            Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadoutIndex);
        }
    }
    
    /// <summary>
    /// Stops stepping through points of interest once a kill-triggered game over reaches this
    /// client.
    /// </summary>
    private void OnKillGameOverTriggered(ref GameObject killTrigger)
    {
        base.CancelInvoke("ChangePOI");
    }
    
    //change the POIs when it's dead input
    private void ChangePOI()
    {
        // isChangeTriggered is true only when this runs outside the repeating timer, as from
        // OnRequestMoveNextTeamPOI after CancelInvoke; timer-driven calls see IsInvoking as true
        // and send false. Nothing is sent before a dead team is set or after a player loads.
        if(m_DeadInput && m_DeadTeam != -1)
        {
            bool isChangeTriggered = !base.IsInvoking("ChangePOI");
            Messenger<int, bool>.BroadcastToAllListeners(MsgKeys.MoveNextTeamPOI, ref m_DeadTeam, ref isChangeTriggered); //send when we've triggered the change
        }
    }
    
    private void OnSetMobileControls(ref bool enabled)
    {
        m_UseMobileControls = enabled;
    }
    
    /// <summary>
    /// Query handler: the caller passes a bool by ref and reads back the current setting.
    /// </summary>
    private void OnGetMobileControls(ref bool enabled)
    {
        enabled = m_UseMobileControls;
    }
    
    private void OnIsAutoSpendUpgradePoints(ref bool autospend)
    {
        autospend = m_AutoSpendUpgradePoints;
    }
    
    private void OnTutorialUpgradeRestriction(ref int restriction)
    {
        m_TutorialUpgradeRestriction = restriction;
    }
    
    /// <summary>
    /// Auto-spends points on mobile. A tutorial restriction is tried first, and if it cannot be
    /// applied, the lowest-level upgradeable item is chosen instead. Only one upgrade is requested
    /// per call, whatever the point total.
    /// </summary>
    private void OnLocalPlayerUpgradePointsAltered(ref int points)
    {
        if(!m_AutoSpendUpgradePoints || points <= 0) { return; }
        
        PlayerNode currentLocalPlayerNode = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref currentLocalPlayerNode);//should be comingled, so ask for the offline one
        if(currentLocalPlayerNode != null)
        {
            // The restricted upgrade is requested only if it can be applied now; otherwise control
            // falls through to the general choice below.
            if(m_TutorialUpgradeRestriction >= 0)
            {
                if(m_TutorialUpgradeRestriction == 4) //base
                {
                    ShipUpgradePackage shipUpgradePackage = Utilities.GetShipUpgradeForPlayer(currentLocalPlayerNode);
                    if(null != shipUpgradePackage && null != shipUpgradePackage.m_NextUpgradePackagePrefab)
                    {
                        Messenger.BroadcastToAllListeners("SendShipUpgraded");//just try it
                        return;
                    }
                }
                else //loadout
                {
                    Loadout loadout = Utilities.GetLoadoutForPlayer(currentLocalPlayerNode, m_TutorialUpgradeRestriction);
                    // A loadout qualifies only if it has a next level and the player's level meets
                    // that next level's minimum.
                    if(null != loadout && loadout.CanBeUpgraded() && currentLocalPlayerNode.Metrics.Level >= loadout.m_NextLevelLoadoutPrefab.m_MinUpgradeLevel)
                    {
                        Messenger<int>.BroadcastToAllListeners("SendLoadoutUpgraded", ref m_TutorialUpgradeRestriction);//just try it
                        return;
                    }
                }
            }
            
            // Picks the lowest-level upgradeable loadout among indices 0 to 3; the strict < keeps
            // the earlier index on ties. Example: levels 2, 1, 1, 3, all upgradeable, give index
            // 1.
            int lowestLevel = int.MaxValue;
            int upgradeIndex = -1;
            for(int i = 0; i < 4; ++i)
            {
                int loadoutLevel = currentLocalPlayerNode.Metrics.GetLoadoutLevel(i);
                if(loadoutLevel < lowestLevel)
                {
                    Loadout loadout = Utilities.GetLoadoutForPlayer(currentLocalPlayerNode, i);
                    if(null != loadout && loadout.CanBeUpgraded() && currentLocalPlayerNode.Metrics.Level >= loadout.m_NextLevelLoadoutPrefab.m_MinUpgradeLevel)
                    {
                        lowestLevel = loadoutLevel;
                        upgradeIndex = i;
                    }
                }
            }
            
            int shipLevel = currentLocalPlayerNode.Metrics.ShipLevel;
            // The ship wins only when its level is strictly below the best loadout's. With loadout
            // level 1 and ship level 1 the loadout is chosen, while ship level 0 picks the ship;
            // 10 marks the ship choice.
            if(shipLevel < lowestLevel)
            {
                ShipUpgradePackage shipUpgradePackage = Utilities.GetShipUpgradeForPlayer(currentLocalPlayerNode);
                if(null != shipUpgradePackage && null != shipUpgradePackage.m_NextUpgradePackagePrefab)
                {
                    lowestLevel = shipLevel;
                    upgradeIndex = 10;
                }
            }
            
            // -1 means nothing can be upgraded, so no request is sent.
            if(upgradeIndex >= 0)
            {
                if(upgradeIndex == 10)
                {
                    Messenger.BroadcastToAllListeners("SendShipUpgraded");
                }
                else
                {
                    Messenger<int>.BroadcastToAllListeners("SendLoadoutUpgraded", ref upgradeIndex);
                }
            }
        }
    }
}
