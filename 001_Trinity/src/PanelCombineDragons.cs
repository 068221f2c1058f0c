/*
 * Runs the evolve screen for one dragon or weapon, showing its three tiers, their owned counts and
 * what each tier upgrade adds, and sending combine requests. OpenCombineDragonsPanel records the
 * item type, fills the tier items through Populate, moves the camera away from the store and
 * brings the panel in. CloseCombineDragonsPanel reverses this and hides the previews after a
 * delay. Data is fetched and requests are sent through Messenger broadcasts whose ref arguments
 * listeners fill in. m_ShowingOptionID ties these together: Populate sets it, and the
 * option-update refresh, combine requests and combine timers read it.
 */
using UnityEngine;

public class PanelCombineDragons : PanelUtility {
    public PanelCombineDragonsItem m_CombineTier1;
    public PanelCombineDragonsItem m_CombineTier2;
    public PanelCombineDragonsItem m_CombineTier3;
    public SpriteText m_PanelTitleText;
    public SpriteText m_Tier2UpgradeText;
    public SpriteText m_Tier3UpgradeText;
    public UnityEngine.GameObject m_DragonsCombinePanel;
    public UnityEngine.GameObject m_WeaponsCombinePanel;
    public UIButton m_CombineButton1;
    public UIButton m_CombineButton2;
    private PanelShipThumbnail.Type m_ShowingType;
    /// <summary>
    /// Option IDs of the tier 2 and tier 3 children. Populate uses them as keys into the owned
    /// option's Children, and tier 2 combine requests use m_Tier2Option.
    /// </summary>
    public int m_Tier2Option = -1;
    public int m_Tier3Option = -1;
    private int m_ShowingOptionID = -1;
    /// <summary>
    /// Constants.Infinity marks that the store preview's original position hasn't been captured
    /// yet. SetBaseItemVisible replaces it on its first call.
    /// </summary>
    private UnityEngine.Vector3 m_BaseItemOriginalPosition = Constants.Infinity;
    public PanelCombineDragons() {
    }
    /// <summary>
    /// The listeners exist only while the component is enabled, and OnDisable removes the same
    /// three.
    /// </summary>
    public override void OnEnable() {
        base.OnEnable();
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(base.gameObject, "EndAPI:UserOptionsUpdated", new Callback<QuavaVoAPIModels.UserOptionUpdateList>(OnOptionsUpdated));
        Messenger<int, int>.AddListener(base.gameObject, MsgKeys.StartDragonCombiner, new Callback<int, int>(OnStartDragonCombiner));
        Messenger.AddListener(base.gameObject, MsgKeys.EndDragonCombiner, new Callback(OnEndDragonCombiner));
    }
    public override void OnDisable() {
        base.OnDisable();
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(base.gameObject, "EndAPI:UserOptionsUpdated", new Callback<QuavaVoAPIModels.UserOptionUpdateList>(OnOptionsUpdated));
        Messenger<int, int>.RemoveListener(base.gameObject, MsgKeys.StartDragonCombiner, new Callback<int, int>(OnStartDragonCombiner));
        Messenger.RemoveListener(base.gameObject, MsgKeys.EndDragonCombiner, new Callback(OnEndDragonCombiner));
    }
    /// <summary>
    /// Rebuilds all three tier items and the upgrade texts for shipOptionID. It runs on open and
    /// again whenever user options change while the panel is visible.
    /// </summary>
    private void Populate(int shipOptionID) {
        int count;
        int count2;
        int count3;
        count = count2 = count3 = 0;
        QuavaVoAPIModels.UserOption option = null;
        m_ShowingOptionID = shipOptionID;
        // A listener fills option through the ref argument. If none answers, option stays null and
        // all three counts stay 0.
        Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("EndAPI:GetUserOption", ref shipOptionID, ref option);
        if (option != null) {
            QuavaVoAPIModels.UserOption child = null;
            count = option.Count;
            // The tier counts come from the owned option's children, keyed by the tier option IDs.
            // A missing key leaves that count at 0.
            if (option.Children != null && option.Children.TryGetValue(m_Tier2Option, out child)) {
                count2 = child.Count;
            }
            if (option.Children != null && option.Children.TryGetValue(m_Tier3Option, out child)) {
                count3 = child.Count;
            }
        }
        // A single PlayerInfo is reused for the three previews. Only ShipTier changes between the
        // broadcasts, so ship, skins and mastery stay the same across tiers.
        NetworkLobby_Client.PlayerInfo playerInfo = new NetworkLobby_Client.PlayerInfo();
        playerInfo.IsLocalPlayer = true;
        playerInfo.SelectedAvatar = -1;
        playerInfo.SelectedWeaponSkin = -1;
        playerInfo.SelectedAvatarSkin = -1;
        playerInfo.ShipMasteryLevel = 0;
        playerInfo.WeaponMasteryLevel = 0;
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref m_ShowingOptionID, ref playerInfo.SelectedShip);
        if (m_CombineTier1 != null) {
            int tier1Count = count;
            playerInfo.ShipTier = 1;
            // Tier 1 is the ship option itself and gets parent 0. Tiers 2 and 3 get the ship
            // option as their parent, which the item needs to check sellback.
            m_CombineTier1.SetOption(shipOptionID, 0, playerInfo.ShipTier, tier1Count);
            string id = "tier1";
            Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref id, ref playerInfo);
        }
        if (m_CombineTier2 != null) {
            int tier2Count = count2;
            playerInfo.ShipTier = 2;
            m_CombineTier2.SetOption(m_Tier2Option, shipOptionID, playerInfo.ShipTier, tier2Count);
            string id = "tier2";
            Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref id, ref playerInfo);
        }
        if (m_CombineTier3 != null) {
            int tier3Count = count3;
            playerInfo.ShipTier = 3;
            m_CombineTier3.SetOption(m_Tier3Option, shipOptionID, playerInfo.ShipTier, tier3Count);
            string id = "tier3";
            Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref id, ref playerInfo);
        }
        Ship ship = null;
        Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromID, ref m_ShowingOptionID, ref ship);
        if (null != ship) {
            Hardpoints component = ship.GetComponent<Hardpoints>();
            if (null != component) {
                // Each tier loadout describes one upgrade. Index 0 gives the tier 2 text, and
                // index 1 gives the extra text for tier 3.
                string text = (component.m_TierLoadouts.Length <= 0) ? string.Empty : GetTierUpgradeText(component.m_TierLoadouts[0]);
                string tier3Text = (component.m_TierLoadouts.Length <= 1) ? string.Empty : GetTierUpgradeText(component.m_TierLoadouts[1]);
                if (null != m_Tier2UpgradeText) {
                    m_Tier2UpgradeText.Text = text;
                }
                if (null != m_Tier3UpgradeText) {
                    // Tier 3 lists the tier 2 effects as well as its own. For example, "A" and "B"
                    // become "A\nB", and an empty tier 2 text leaves only "B".
                    m_Tier3UpgradeText.Text = ((!string.IsNullOrEmpty(text)) ? (text + "\n" + tier3Text) : tier3Text);
                }
            }
        }
        QuavaVoAPIModels.Option shipOption = null;
        if (QuavaVoAPIUtilities.GetOption(shipOptionID, out shipOption, QuavaVo.Localization.Locale.xx) && m_PanelTitleText != null) {
            m_PanelTitleText.Text = LocalizationManager.Translate("UIMainMenuAssets_PanelCombineDragonTitle", null, shipOption.Name);
        }
    }
    /// <summary>
    /// m_ShowingType must be set before TransitionFromStorePanel, because that method picks the
    /// menu state from it.
    /// </summary>
    private void OpenCombineDragonsPanel(PanelShipThumbnail.CombiningData data) {
        EnableCombinePreviews(true);
        m_ShowingType = data.ShipType;
        if (m_DragonsCombinePanel != null) {
            m_DragonsCombinePanel.SetActive(m_ShowingType == PanelShipThumbnail.Type.SHIP);
        }
        if (m_WeaponsCombinePanel != null) {
            m_WeaponsCombinePanel.SetActive(m_ShowingType == PanelShipThumbnail.Type.WEAPON);
        }
        Populate(data.ShipID);
        TransitionFromStorePanel();
        if (m_MyUIPanel != null) {
            m_MyUIPanel.BringIn();
        }
    }
    /// <summary>
    /// The previews stay on during the camera move back and are hidden by the delayed
    /// HideCombinePreviews that TransitionToStorePanel schedules.
    /// </summary>
    private void CloseCombineDragonsPanel() {
        if (m_MyUIPanel != null) {
            m_MyUIPanel.Dismiss();
        }
        TransitionToStorePanel();
    }
    /// <summary>
    /// The list contents are ignored, and the whole panel is rebuilt for the option it already
    /// shows.
    /// </summary>
    private void OnOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList updateList) {
        if (m_IsVisible) {
            Populate(m_ShowingOptionID);
        }
    }
    private void OnStartDragonCombiner(ref int combinerTier, ref int optionID) {
        EnableCombinePreviews(false);
    }
    /// <summary>
    /// Previews hidden during a combine come back only if the panel is still open.
    /// </summary>
    private void OnEndDragonCombiner() {
        if (m_IsVisible) {
            EnableCombinePreviews(true);
        }
    }
    private void TransitionFromStorePanel() {
        GameObject gameObject = ObjectFetcher.Fetch("DragonEvolveCamPos");
        if (null != gameObject) {
            Vector3 position = gameObject.transform.position;
            Quaternion rotation = gameObject.transform.rotation;
            float duration = 3f;
            Messenger<Vector3, Quaternion, float>.BroadcastToAllListeners("SetCameraPosition", ref position, ref rotation, ref duration);
        }
        // Cancelling first stops a HideCombinePreviews left over from a recent close, which would
        // otherwise hide the previews 3 seconds after reopening.
        CancelTransitionInvokes();
        ClearBaseItem();
        // The weapon type picks a different menu state from the ship type. TransitionToStorePanel
        // ends the same state.
        MenuState menuState = (MenuState)((m_ShowingType == PanelShipThumbnail.Type.WEAPON) ? 3 : 2);
        Messenger<MenuState>.BroadcastToAllListeners("BeginMenuState", ref menuState);
        MainMenuManager.Menu menu = MainMenuManager.Menu.None;
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
    }
    private void TransitionToStorePanel() {
        GameObject gameObject = ObjectFetcher.Fetch("DragonShopCamPos");
        if (null != gameObject) {
            Vector3 position = gameObject.transform.position;
            Quaternion rotation = gameObject.transform.rotation;
            float duration = 3f;
            Messenger<Vector3, Quaternion, float>.BroadcastToAllListeners("SetCameraPosition", ref position, ref rotation, ref duration);
        }
        CancelTransitionInvokes();
        ShowBaseItem();
        MainMenuManager.Menu menu = (MainMenuManager.Menu)((m_ShowingType == PanelShipThumbnail.Type.WEAPON) ? 51 : 50);
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
        MenuState menuState = (MenuState)((m_ShowingType == PanelShipThumbnail.Type.WEAPON) ? 3 : 2);
        Messenger<MenuState>.BroadcastToAllListeners("EndMenuState", ref menuState);
        // The 3-second delay matches the camera move duration, so previews vanish once the camera
        // is back at the shop.
        Invoke("HideCombinePreviews", 3f);
    }
    private void CancelTransitionInvokes() {
        CancelInvoke("HideCombinePreviews");
        CancelInvoke("ShowBaseItem");
        CancelInvoke("HideBaseItem");
    }
    private void ClearBaseItem() {
        SetBaseItemVisible(false);
    }
    private void ShowBaseItem() {
        SetBaseItemVisible(true);
    }
    /// <summary>
    /// Hiding moves the store preview to Constants.Infinity instead of deactivating it. Showing
    /// restores the local position captured on the first call, so the first call must happen while
    /// the object is still in place.
    /// </summary>
    private void SetBaseItemVisible(bool visible) {
        GameObject gameObject = ObjectFetcher.Fetch("DragonStorePreview");
        if (null != gameObject) {
            if (Constants.Infinity == m_BaseItemOriginalPosition) {
                m_BaseItemOriginalPosition = gameObject.transform.localPosition;
            }
            if (visible) {
                gameObject.transform.localPosition = m_BaseItemOriginalPosition;
            } else {
                gameObject.transform.localPosition = Constants.Infinity;
            }
        }
    }
    private void HideCombinePreviews() {
        EnableCombinePreviews(false);
    }
    /// <summary>
    /// Opens a Yes/No box that sends this panel as sender and ConfirmedCombineTier1 as payload. No
    /// request is sent here.
    /// </summary>
    private void CombineTier1() {
        string type = "MessageBox_YesNo";
        MonoBehaviour sender = this;
        string payload = "ConfirmedCombineTier1";
        string secondaryPayload = string.Empty;
        string message = LocalizationManager.Translate("UIMainMenuAssets_EvolveRequiredNumTier1", null);
        string buttonStyles = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes", null), LocalizationManager.Translate("UImainmenuassets_No", null));
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref type, ref sender, ref payload, ref secondaryPayload, ref message, ref buttonStyles);
    }
    /// <summary>
    /// Sends the tier 1 request, then starts the countdown on the tier 1 button with tier 1 and the
    /// shown option.
    /// </summary>
    private void ConfirmedCombineTier1() {
        CombineDragon(1);
        if (m_CombineButton1 != null) {
            DragonCombinerTimer component = m_CombineButton1.GetComponent<DragonCombinerTimer>();
            if (component != null) {
                component.StartTimer(1, m_ShowingOptionID);
            }
        }
    }
    private void CombineTier2() {
        string type = "MessageBox_YesNo";
        MonoBehaviour sender = this;
        string payload = "ConfirmedCombineTier2";
        string secondaryPayload = string.Empty;
        string message = LocalizationManager.Translate("UIMainMenuAssets_EvolveRequiredNumTier2", null);
        string buttonStyles = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes", null), LocalizationManager.Translate("UImainmenuassets_No", null));
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref type, ref sender, ref payload, ref secondaryPayload, ref message, ref buttonStyles);
    }
    private void ConfirmedCombineTier2() {
        CombineDragon(2);
        if (m_CombineButton2 != null) {
            DragonCombinerTimer component = m_CombineButton2.GetComponent<DragonCombinerTimer>();
            if (component != null) {
                component.StartTimer(2, m_ShowingOptionID);
            }
        }
    }
    /// <summary>
    /// Nothing is sent unless both the shown option and the local account ID are known (not -1).
    /// Tier 1 sends the ship option with 0. Tier 2 sends the tier 2 option with the ship option.
    /// Any other tier sends nothing.
    /// </summary>
    private void CombineDragon(int tierToCombine) {
        long accountID = -1L;
        Messenger<long>.BroadcastToAllListeners("EndAPI:GetLocalAccountID", ref accountID);
        if (m_ShowingOptionID != -1 && accountID != -1) {
            int userID = 0;
            if (tierToCombine == 1) {
                Messenger<long, int, int>.BroadcastToAllListeners("EndAPI:RequestTierCombineOption", ref accountID, ref m_ShowingOptionID, ref userID);
            } else if (tierToCombine == 2) {
                Messenger<long, int, int>.BroadcastToAllListeners("EndAPI:RequestTierCombineOption", ref accountID, ref m_Tier2Option, ref m_ShowingOptionID);
            }
        }
    }
    /// <summary>
    /// The active flags change only when they differ. The EnablePlayerPreview broadcasts for all
    /// three IDs go out even when an item field is null.
    /// </summary>
    private void EnableCombinePreviews(bool enable) {
        if (null != m_CombineTier1 && m_CombineTier1.gameObject.activeSelf != enable) {
            m_CombineTier1.gameObject.SetActive(enable);
        }
        if (null != m_CombineTier2 && m_CombineTier2.gameObject.activeSelf != enable) {
            m_CombineTier2.gameObject.SetActive(enable);
        }
        if (null != m_CombineTier3 && m_CombineTier3.gameObject.activeSelf != enable) {
            m_CombineTier3.gameObject.SetActive(enable);
        }
        string id = "tier1";
        Messenger<string, bool>.BroadcastToAllListeners("EnablePlayerPreview", ref id, ref enable);
        id = "tier2";
        Messenger<string, bool>.BroadcastToAllListeners("EnablePlayerPreview", ref id, ref enable);
        id = "tier3";
        Messenger<string, bool>.BroadcastToAllListeners("EnablePlayerPreview", ref id, ref enable);
    }
    /// <summary>
    /// Only LoadoutStatusEffect loadouts give text, and any other loadout returns an empty string.
    /// Non-null originators' descriptors are joined with newlines and null entries are skipped, so
    /// two effects "X" and "Y" give "X\nY".
    /// </summary>
    private string GetTierUpgradeText(Loadout loadout) {
        string text = string.Empty;
        if (loadout is LoadoutStatusEffect) {
            LoadoutStatusEffect loadoutStatusEffect = loadout as LoadoutStatusEffect;
            for (int i = 0; i < loadoutStatusEffect.m_StatusEffectsOriginator.Length; i++) {
                if (!(null == loadoutStatusEffect.m_StatusEffectsOriginator[i])) {
                    if (!string.IsNullOrEmpty(text)) {
                        text += "\n";
                    }
                    text += loadoutStatusEffect.m_StatusEffectsOriginator[i].GetDescriptor("\n");
                }
            }
        }
        return text;
    }
}
