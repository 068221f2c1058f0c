/*
 * Shows the intro for one act: its name, its header image and description, previews of the
 * act-complete and challenge rewards, and a button set chosen by unlock state. A
 * "BringInActIntroPanel" message runs the whole path. Hidden acts go straight to the act panel.
 * Otherwise the index is stored in m_ShowingActIndex, the reward fields are filled, and the panel
 * comes in. The buy handlers raise purchase dialogs for the stored act, and a matching purchase
 * response re-runs the path so the buttons follow the new unlock state. Reward displays are
 * switched on at bring-in and off once the dismiss transition ends.
 */
using UnityEngine;

public class PanelActIntro : PanelUtility
{
    public WebUIImage m_ActRewardThumbnail;

    public PackedSprite[] m_HeaderImages;
    public SpriteText[] m_ActDescriptions;

    public UIPanelManager m_MyPanelManager;
    
    public SpriteText m_ActNameLabel;

    public GameObject m_BuyItNowLabel;

    public UIBtnChangePanel m_BuyWithIGCButton;
    public SpriteText m_IGCCost;

    public UIBtnChangePanel m_BuyWithPCButton;
    public SpriteText m_PCCost;

    public UIBtnChangePanel m_BuyWithIAPButton;
    public SpriteText m_IAPcost;

    public UIBtnChangePanel m_ContinueButton;

    public UIBtnChangePanel m_LockedButton;

    public GameObject m_CrystalsButtonGroup;
    public GameObject m_NoCrystalsButtonGroup;

    public SpriteText m_ActCompleteRewardLabel;

    public SpriteText m_ChallengeCompleteRewardLabel;

    public GameObject[] m_RewardDisplays;

    /// <summary>
    /// Stays -1 until an act is shown; the buy, continue, locked and purchase-response handlers all
    /// look the act up again from this index.
    /// </summary>
    private int m_ShowingActIndex = -1;

    /// <summary>
    /// Set from the challenge bundle and read again by OnDetailsPanelDismissed. Like the act reward
    /// fields below, it keeps its last value when a later act lacks the matching extra.
    /// </summary>
    private int m_ChallengeRewardOptionID;
    private int m_ChallengeRewardTier;

    private int m_ActRewardOptionID;
    private int m_ActRewardTier;

    /// <summary>
    /// When true, an act whose previous act is incomplete shows only the locked button, even if the
    /// act is already unlocked.
    /// </summary>
    public bool m_ActsMustBePurchasedInOrder = true;

	public override void OnEnable () 
    {
        base.OnEnable();
        Messenger<int>.AddListener(gameObject, "BringInActIntroPanel", OnBringInActIntroPanel);
        Messenger.AddListener(gameObject, "OnContinuePressed", OnContinuePressed);
        Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);
        Messenger.AddListener(gameObject, "ShipDetailsPanelDismissed", OnDetailsPanelDismissed);
	}

    public override void OnDisable()
    {       
        base.OnDisable();
        Messenger<int>.RemoveListener(gameObject, "BringInActIntroPanel", OnBringInActIntroPanel);
        Messenger.RemoveListener(gameObject, "OnContinuePressed", OnContinuePressed);
        Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);
        Messenger.RemoveListener(gameObject, "ShipDetailsPanelDismissed", OnDetailsPanelDismissed);
    }

    private void OnBringInActIntroPanel(ref int actIndex)
    {
        bool areMapControlsEnabled = true;
        Messenger<bool>.BroadcastToAllListeners("AreMapControlsEnabled", ref areMapControlsEnabled);
        if (!areMapControlsEnabled)
        {
            return;
        }

        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(actIndex);
        if (actOption == null)
        {
            Debug.LogWarning("Trying to open details panel for nonexistent Act (" + actIndex + ")");
            return;
        }

        // A hidden act skips the intro; the request is forwarded as "BringInActPanel" with the
        // same index, and m_ShowingActIndex is not updated.
        if (!actOption.Visible)
        {
            Messenger<int>.BroadcastToAllListeners("BringInActPanel", ref actIndex);
            return;
        }

        m_ShowingActIndex = actIndex;

        EnableRewardDisplays(true);

        if (m_CrystalsButtonGroup != null)
        {
            // This is a first pass on the crystal groups keyed to IgcCost. The unlocked branch
            // below hides both again, while the locked and buy branches leave this choice in
            // place.
            m_CrystalsButtonGroup.SetActive(actOption.IgcCost != 0);
        }
        if (m_NoCrystalsButtonGroup != null)
        {
            m_NoCrystalsButtonGroup.SetActive(actOption.IgcCost == 0);
        }

        // The act reward is read only when the thumbnail field is assigned, and its tier is always
        // 1.
        if (actOption.HasExtra("actComplete") && m_ActRewardThumbnail != null)
        {
            string actCompleteString = actOption.GetExtra("actComplete");
            m_ActRewardOptionID = int.Parse(actCompleteString);
            m_ActRewardTier = 1;

            QuavaVoAPIModels.Option rewardOption;
            if (QuavaVoAPIUtilities.GetOption(m_ActRewardOptionID, out rewardOption))
            {
                // The slot names "reward1" and "reward3" are passed unchanged to the
                // "ShowPlayerPreview" listeners.
                ShowRewardPreview("reward1", m_ActRewardOptionID, m_ActRewardTier);

                if (m_ActCompleteRewardLabel != null)
                {
                    // The label argument is the option name, a space, and Utilities.ToRoman of the
                    // tier.
                    m_ActCompleteRewardLabel.Text = LocalizationManager.Translate("UIMainMenuAssets_CompleteActReward", null, new object[] { rewardOption.Name + " " + Utilities.ToRoman(m_ActRewardTier) });
                }
            }
        }

        if (actOption.HasExtra("challengeComplete"))
        {
            string challengeRewardString = actOption.GetExtra("challengeComplete");
            int challengeRewardOptionID = int.Parse(challengeRewardString);

            QuavaVoAPIModels.Option challengeRewardOption;
            if (QuavaVoAPIUtilities.GetOption(challengeRewardOptionID, out challengeRewardOption))
            {
                // The "bundle" extra names the ship the player gets for completing this Act's challenge, in the form "5*5658" or "5*0#5658".
                // The left side of the asterisk is the ship list type.  Without a pound sign the right side is the ship ID and the default tier is used;
                // with one, the left side of the pound sign gives the option the tier is taken from and the right side the ship ID.
                if (challengeRewardOption.HasExtra("bundle"))
                {
                    string bundleString = challengeRewardOption.GetExtra("bundle");
                    string[] tokens = bundleString.Split('*');
                    if (tokens.Length >= 2)
                    {
                        string[] rightTokens = tokens[1].Split('#');
                        m_ChallengeRewardOptionID = rightTokens.Length > 1 ? int.Parse(rightTokens[1]) : int.Parse(rightTokens[0]);
                        // These values are kept in fields for later use. A bundle without '*'
                        // leaves both fields at their previous values, and a non-numeric part
                        // makes int.Parse throw.
                        m_ChallengeRewardTier = rightTokens.Length > 1 ? QuavaVoAPIUtilities.GetTierFromOptionID(int.Parse(rightTokens[0])) : 1;

                        QuavaVoAPIModels.Option rewardOption = null;
                        if (QuavaVoAPIUtilities.GetOption(m_ChallengeRewardOptionID, out rewardOption))
                        {
                            ShowRewardPreview("reward3", m_ChallengeRewardOptionID, m_ChallengeRewardTier);

                            if (m_ChallengeCompleteRewardLabel != null)
                            {
                                m_ChallengeCompleteRewardLabel.Text = LocalizationManager.Translate("UIMainMenuAssets_CompleteChallengeActReward", null, new object[] { rewardOption.Name + " " + Utilities.ToRoman(m_ChallengeRewardTier) });
                            }
                        }
                    }
                }
            }
        }

        if (m_ActNameLabel != null)
        {
            m_ActNameLabel.Text = actOption.LongName;
        }
        // Every header and description is hidden first, and then only the entry at actIndex is
        // revealed, so switching acts never leaves two visible. The bounds checks mean an index of
        // -1, or one past either array, reveals none of them.
        HideAllHeaderImages();
        HideAllActDescriptionss();

        if (actIndex > -1 && actIndex < m_HeaderImages.Length && m_HeaderImages[actIndex] != null)
        {
            Utilities.HideAllRecursively(m_HeaderImages[actIndex].gameObject, false);
        }
        if (actIndex > -1 && actIndex < m_ActDescriptions.Length && m_ActDescriptions[actIndex] != null)
        {
            Utilities.HideAllRecursively(m_ActDescriptions[actIndex].gameObject, false);
        }

        // An act counts as unlocked when the player holds its option or when it is marked AutoSet.
        bool actUnlocked = QuavaVoAPIUtilities.GetOptionUnlocked(actOption.OptionID) || actOption.AutoSet;

        // Act 1 on a non-mobile platform is treated as having a complete predecessor. Otherwise
        // the previous index is checked; for example, showing act 3 asks
        // QuavaVoAPIUtilities.IsActComplete(2).
        bool isPreviousActComplete = ((m_ShowingActIndex == 1) && !PlatformExtraInfo.IsMobile(true)) || QuavaVoAPIUtilities.IsActComplete(m_ShowingActIndex - 1);

        // This check comes before the unlock check, so it takes priority. It sets only the locked,
        // continue, PC and IAP buttons; the IGC button, the buy-it-now label and the crystal
        // groups keep whatever state they already had.
        if (!isPreviousActComplete && m_ActsMustBePurchasedInOrder)
        {
            // Previous Act is not complete, so we can't purchase this one yet.
            if (m_LockedButton != null)
            {
                m_LockedButton.gameObject.SetActive(true);
            }
            if (m_ContinueButton != null)
            {
                m_ContinueButton.gameObject.SetActive(false);
            }
            if (m_BuyWithPCButton != null)
            {
                m_BuyWithPCButton.gameObject.SetActive(false);
            }
            if (m_BuyWithIAPButton != null)
            {
                m_BuyWithIAPButton.gameObject.SetActive(false);
            }
        }
        else if (actUnlocked)
        {
            // Act is unlocked, so we can show the Continue button.
            if (m_ContinueButton != null)
            {
                m_ContinueButton.gameObject.SetActive(true);
            }
            if (m_BuyWithPCButton != null)
            {
                m_BuyWithPCButton.gameObject.SetActive(false);
            }
            if (m_BuyWithIAPButton != null)
            {
                m_BuyWithIAPButton.gameObject.SetActive(false);
            }
            if (m_LockedButton != null)
            {
                m_LockedButton.gameObject.SetActive(false);
            }
            if (m_BuyWithIGCButton != null)
            {
                // An unlocked act still shows the IGC button whenever its IgcCost is non-zero.
                m_BuyWithIGCButton.gameObject.SetActive(actOption.IgcCost != 0);
            }
            if (m_BuyItNowLabel != null)
            {
                m_BuyItNowLabel.gameObject.SetActive(false);
            }
            if (m_CrystalsButtonGroup != null)
            {
                // Both crystal groups are hidden here, overriding the choice made from IgcCost
                // above.
                m_CrystalsButtonGroup.SetActive(false);
            }
            if (m_NoCrystalsButtonGroup != null)
            {
                m_NoCrystalsButtonGroup.SetActive(false);
            }
        }
        else
        {
            // Act is not unlocked, so we must show the buy buttons.
            if (m_ContinueButton != null)
            {
                m_ContinueButton.gameObject.SetActive(false);
            }
            if (m_BuyWithPCButton != null)
            {
                m_BuyWithPCButton.gameObject.SetActive(true);
                // Each cost is written only when both the button and its label are assigned. PC
                // and IGC costs use plain ToString, and the IAP cost goes through
                // LocalizationManager.GetLocalizedPrice.
                if (m_PCCost != null)
                {
                    m_PCCost.Text = actOption.PcCost.ToString();
                }
            }
            if (m_BuyWithIAPButton != null)
            {
                m_BuyWithIAPButton.gameObject.SetActive(true);
                if (m_IAPcost != null)
                {
                    m_IAPcost.Text = LocalizationManager.GetLocalizedPrice(actOption.IapCost);
                }
            }
            if (m_LockedButton != null)
            {
                m_LockedButton.gameObject.SetActive(false);
            }
            if (m_BuyWithIGCButton != null)
            {
                // A zero IgcCost hides the button, but its cost label is still written.
                m_BuyWithIGCButton.gameObject.SetActive(actOption.IgcCost != 0);
                if (m_IGCCost != null)
                {
                    m_IGCCost.Text = actOption.IgcCost.ToString();
                }
            }
            if (m_BuyItNowLabel != null)
            {
                m_BuyItNowLabel.gameObject.SetActive(true);
            }
        }

        // With a panel manager, the manager runs the transition; otherwise the inherited BringIn
        // does.
        if (null != m_MyPanelManager)
        {
            m_MyPanelManager.BringIn(m_MyUIPanel, UIPanelManager.MENU_DIRECTION.Auto);
        }
        else
        {
            BringIn();
        }
    }

    /// <summary>
    /// Builds a local-player info with no avatar or skin choices and zero mastery, carrying only
    /// the given tier. The first broadcast lets a listener write the ship index for rewardOptionID
    /// into SelectedShip through the ref, and the second asks for a preview in the named slot.
    /// rewardOptionID is a by-value parameter, so the ref broadcast cannot alter the caller's
    /// field.
    /// </summary>
    private void ShowRewardPreview(string rewardName, int rewardOptionID, int rewardTier)
    {
        NetworkLobby_Client.PlayerInfo playerInfo = new NetworkLobby_Client.PlayerInfo();
        playerInfo.IsLocalPlayer = true;
        playerInfo.SelectedAvatar = -1;
        playerInfo.SelectedWeaponSkin = -1;
        playerInfo.SelectedAvatarSkin = -1;
        playerInfo.ShipMasteryLevel = 0;
        playerInfo.WeaponMasteryLevel = 0;
        playerInfo.SelectedShipSkin = -1;
        playerInfo.ShipTier = rewardTier;
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref rewardOptionID, ref playerInfo.SelectedShip);
        Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref rewardName, ref playerInfo);
    }

    /// <summary>
    /// Called with true for every entry here, and with false only for the entry revealed in
    /// OnBringInActIntroPanel; null slots are skipped.
    /// </summary>
    private void HideAllHeaderImages()
    {
        for (int i = 0; i < m_HeaderImages.Length; ++i )
        {
            if (m_HeaderImages[i] != null)
            {
                Utilities.HideAllRecursively(m_HeaderImages[i].gameObject, true);
            }
        }        
    }

    private void HideAllActDescriptionss()
    {
        for (int i = 0; i < m_ActDescriptions.Length; ++i)
        {
            if (m_ActDescriptions[i] != null)
            {
                Utilities.HideAllRecursively(m_ActDescriptions[i].gameObject, true);
            }
        }        
    }

    /// <summary>
    /// The three buy handlers differ only in the currency sent with the act's option ID on
    /// "PurchaseDialog", and each does nothing if the shown act cannot be found.
    /// </summary>
    private void OnBuyWithIAPPressed()
    {
        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(m_ShowingActIndex);
        if( actOption != null )
        {
            PurchaseDialogListener.Currency transitionIn = PurchaseDialogListener.Currency.IAP;
            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref actOption.OptionID, ref transitionIn);
        }
    }

    private void OnBuyWithPCPressed()
    {
        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(m_ShowingActIndex);
        if( actOption != null )
        {
            PurchaseDialogListener.Currency transitionIn = PurchaseDialogListener.Currency.PC;
            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners( "PurchaseDialog", ref actOption.OptionID, ref transitionIn );
        }
    }

    private void OnBuyWithIGCPressed()
    {
        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption( m_ShowingActIndex );
        if ( actOption != null )
        {
            PurchaseDialogListener.Currency transitionIn = PurchaseDialogListener.Currency.IGC;
            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners( "PurchaseDialog", ref actOption.OptionID, ref transitionIn );
        }
    }

    /// <summary>
    /// Dismisses this panel before asking for the act panel at the same index, which is passed by
    /// ref straight from the field.
    /// </summary>
    private void OnContinuePressed()
    {
        m_MyUIPanel.Dismiss();
        Messenger<int>.BroadcastToAllListeners("BringInActPanel", ref m_ShowingActIndex);
    }

    /// <summary>
    /// The message's argument is the previous act's index, e.g. 2 when act 3 is shown. The buttons
    /// string is '|' followed by the translated OK text. Every value is placed in a local because
    /// the broadcast takes all six by ref.
    /// </summary>
    private void OnLockedButtonPressed()
    {
        MonoBehaviour owner = this;
        string title = string.Empty;
        string subtitle = string.Empty;
        string messageBoxType = "MessageBox_YesNo";
        string message = LocalizationManager.Translate("Error_ToCompleteThisAct", null, new object[] 
        {
            m_ShowingActIndex - 1
        });
        string buttons = "|" + LocalizationManager.Translate("UImainmenuassets_OK", null, new object[0]);
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref messageBoxType, ref owner, ref title, ref subtitle, ref message, ref buttons);
    }

    /// <summary>
    /// Requests the ship-details menu, then sends the act-complete reward ID on "OpenWebDetails".
    /// The local copy keeps the ref broadcast from changing m_ActRewardOptionID.
    /// </summary>
    void OnGetShipDetails()
    {
        MainMenuManager.Menu menu = MainMenuManager.Menu.ShipDetails;
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.CreateMenu, ref menu);
        int rewardOptionID = m_ActRewardOptionID;
        Messenger<int>.BroadcastToAllListeners("OpenWebDetails", ref rewardOptionID);
    }

    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        // Reward displays are enabled here as well as in OnBringInActIntroPanel, so they are on at
        // the start of every bring-in transition; OnDismissEnd turns them off again.
        EnableRewardDisplays(true);

        bool mapControlsEnabled = false;
        Messenger<bool>.BroadcastToAllListeners("MapControlsEnabled", ref mapControlsEnabled);
    }

    public override void OnDismissStart(EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);
    }

    public override void OnDismissEnd(EZTransition EZTFinished)
    {
        base.OnDismissEnd(EZTFinished);

        EnableRewardDisplays(false);
    }

    /// <summary>
    /// Only the option ID is compared, not the response, so any result for the shown act re-runs
    /// the opening path, which swaps the buy buttons for Continue once the act counts as unlocked.
    /// </summary>
    private void OnPurchaseResponse(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult transaction)
    {
        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(m_ShowingActIndex);
        if (actOption != null && optionID == actOption.OptionID)
        {
            OnBringInActIntroPanel(ref m_ShowingActIndex);
        }       
    }

    /// <summary>
    /// Uses the challenge reward ID, not the act reward ID, and unlike ShowRewardPreview it does
    /// not set ShipTier.
    /// </summary>
    private void OnDetailsPanelDismissed()
    {
        // Reset the ship in the player info
        NetworkLobby_Client.PlayerInfo playerInfo = new NetworkLobby_Client.PlayerInfo();
        playerInfo.IsLocalPlayer = true;
        playerInfo.SelectedAvatar = -1;
        playerInfo.SelectedWeaponSkin = -1;
        playerInfo.SelectedAvatarSkin = -1;
        playerInfo.ShipMasteryLevel = 0;
        playerInfo.WeaponMasteryLevel = 0;
        playerInfo.SelectedShipSkin = -1;
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref m_ChallengeRewardOptionID, ref playerInfo.SelectedShip);
        Messenger<NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
    }

    /// <summary>
    /// Null entries are skipped, and SetActive is called only when an object's state actually
    /// changes.
    /// </summary>
    private void EnableRewardDisplays(bool enabled)
    {
        for (int i = 0; i < m_RewardDisplays.Length; ++i)
        {
            if (null != m_RewardDisplays[i])
            {
                if (m_RewardDisplays[i].activeSelf != enabled)
                {
                    m_RewardDisplays[i].SetActive(enabled);
                }
            }
        }
    }
}
