/*
 * Shows the star-milestone rewards for one act and brings the panel in when a
 * "BringInActDetailsPanel" message names an act. OnEnable and OnDisable pair every subscription,
 * so the handlers run only while the component is enabled. Opening first asks listeners whether
 * map controls are enabled. It then stores the act index in m_ShowingActIndex, which the buy,
 * continue, locked and purchase-response handlers all read later. Reward text comes from
 * GetRewards, which resolves a reward option and, through its "bundle" extra, an optional ship and
 * tier. A purchase response for the shown act re-runs the whole opening path to refresh the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelActDetails : PanelUtility
{
    public WebUIImage m_ActRewardThumbnail;

    public UIPanelManager m_MyPanelManager;
    
    public SpriteText m_ActNameLabel;

    public SpriteText[] m_IgcRewardsByDifficulty;
    public SpriteText[] m_XpRewardsByDifficulty;

    public SpriteText m_50StarReward;
    public SpriteText m_100StarReward;
    public SpriteText m_150StarReward;
    
    /// <summary>
    /// Stays -1 until an act is shown; every handler looks the act up again from this index instead
    /// of keeping the option.
    /// </summary>
    private int m_ShowingActIndex = -1;

    private int m_ChallengeRewardOptionID;

	public override void OnEnable () 
    {
        base.OnEnable();
        Messenger<int>.AddListener(gameObject, "BringInActDetailsPanel", OnBringInActDetailsPanel);
        Messenger.AddListener(gameObject, "OnContinuePressed", OnContinuePressed);
        Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);
	}

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<int>.RemoveListener(gameObject, "BringInActDetailsPanel", OnBringInActDetailsPanel);
        Messenger.RemoveListener(gameObject, "OnContinuePressed", OnContinuePressed);
        Messenger<int, QuavaVoAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "EndAPI:PurchaseResponse", OnPurchaseResponse);
    }

    private void OnBringInActDetailsPanel(ref int actIndex)
    {
        bool areMapControlsEnabled = true;
        // The flag starts true, and listeners may overwrite it through the ref, so the panel opens
        // if nobody answers; a false answer drops the request silently.
        Messenger<bool>.BroadcastToAllListeners("AreMapControlsEnabled", ref areMapControlsEnabled);
        if (!areMapControlsEnabled)
        {
            return;
        }

        // The index is stored only after the act option is found, so an unknown index logs a
        // warning and leaves the previously shown act in place.
        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(actIndex);
        if (actOption == null)
        {
            Debug.LogWarning("Trying to open details panel for nonexistent Act (" + actIndex + ")");
            return;
        }

        m_ShowingActIndex = actIndex;

        PopulateStarRewards(actOption);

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
    /// Each label is filled only when its field is assigned and the act carries the matching extra:
    /// 50 stars reads "actComplete", 100 stars "r75" and 150 stars "r150". A label whose extra is
    /// missing, or whose GetRewards call returns false, keeps its old text. int.Parse throws on a
    /// non-numeric extra, and nothing here catches it.
    /// </summary>
    private void PopulateStarRewards(QuavaVoAPIModels.Option actOption)
    {
        QuavaVoAPIModels.Option option;
        int tier;
        double igc;

        if (m_50StarReward != null && actOption.HasExtra("actComplete"))
        {
            string actCompleteID = actOption.GetExtra("actComplete");
            int actCompleteOptionID = int.Parse(actCompleteID);
            if (GetRewards(actCompleteOptionID, out option, out tier, out igc))
            {
                if (option != null && option.Type == "ship")
                {
                    m_50StarReward.Text = QuavaVoAPIUtilities.GetTieredName(option.OptionID, tier);
                }
                else
                {
                    // Non-ship rewards, including a bundle whose target is not a ship, show the
                    // igc amount with group separators, e.g. 12500 as "12,500" under an en-US
                    // culture.
                    m_50StarReward.Text = igc.ToString("N0");
                }
            }
        }

        if (m_100StarReward != null && actOption.HasExtra("r75"))
        {
            string actR75ID = actOption.GetExtra("r75");
            int actR75OptionID = int.Parse(actR75ID);
            if (GetRewards(actR75OptionID, out option, out tier, out igc))
            {
                if (option != null && option.Type == "ship")
                {
                    m_100StarReward.Text = QuavaVoAPIUtilities.GetTieredName(option.OptionID, tier);
                }
                else
                {
                    m_100StarReward.Text = igc.ToString("N0");
                }
            }
        }

        if (m_150StarReward != null && actOption.HasExtra("r150"))
        {
            string actR150ID = actOption.GetExtra("r150");
            int actR150OptionID = int.Parse(actR150ID);
            if (GetRewards(actR150OptionID, out option, out tier, out igc))
            {
                if (option != null && option.Type == "ship")
                {
                    m_150StarReward.Text = QuavaVoAPIUtilities.GetTieredName(option.OptionID, tier);

                    // Builds a local-player info with no avatar or skin choices and zero mastery,
                    // carrying only the reward tier. The first broadcast lets a listener write the
                    // ship index into SelectedShip through the ref, and the second announces the
                    // player as updated.
                    NetworkLobby_Client.PlayerInfo playerInfo = new NetworkLobby_Client.PlayerInfo();
                    playerInfo.IsLocalPlayer = true;
                    playerInfo.SelectedAvatar = -1;
                    playerInfo.SelectedWeaponSkin = -1;
                    playerInfo.SelectedAvatarSkin = -1;
                    playerInfo.ShipMasteryLevel = 0;
                    playerInfo.WeaponMasteryLevel = 0;
                    playerInfo.SelectedShipSkin = -1;
                    playerInfo.ShipTier = tier;
                    // Copied to a local because the broadcast takes it by ref, so listeners can
                    // change only the copy and not option.OptionID.
                    int rewardID = option.OptionID;
                    Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref rewardID, ref playerInfo.SelectedShip);
                    Messenger<NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
                }
            }
        }
    }

    /// <summary>
    /// Resolves a reward option into an igc amount and, when it is or bundles a ship, the ship
    /// option and tier. It returns false, with option null, tier 1 and igc 0, only when the reward
    /// option is not found. Without a "bundle" extra, option is the reward itself, whatever its
    /// type. With one, igc is the reward's own amount plus the ship's: "5*5658" gives option 5658
    /// at tier 1, and "5*0#5658" gives 5658 with the tier from GetTierFromOptionID(0). A bundle
    /// with no '*' keeps option null and tier 1 but still returns true.
    /// </summary>
    public static bool GetRewards(int rewardOptionID, out QuavaVoAPIModels.Option option, out int tier, out double igc)
    {
        option = null;
        tier = 1;
        igc = 0;

        QuavaVoAPIModels.Option rewardOption;
        if (QuavaVoAPIUtilities.GetOption(rewardOptionID, out rewardOption))
        {
            igc = rewardOption.IgcReward;
            if (rewardOption.HasExtra("bundle"))
            {
                string bundleString = rewardOption.GetExtra("bundle");
                string[] tokens = bundleString.Split('*');
                if (tokens.Length >= 2)
                {
                    string[] rightTokens = tokens[1].Split('#');
                    int bundleRewardOptionID = rightTokens.Length > 1 ? int.Parse(rightTokens[1]) : int.Parse(rightTokens[0]);
                    // If the bundled option exists but is not a ship, the out value can still hold
                    // it while igc and tier stay unchanged, which is why callers check option.Type
                    // again.
                    if (QuavaVoAPIUtilities.GetOption(bundleRewardOptionID, out option) && option.Type == "ship")
                    {
                        igc += option.IgcReward;
                        tier = rightTokens.Length > 1 ? QuavaVoAPIUtilities.GetTierFromOptionID(int.Parse(rightTokens[0])) : 1;
                    }
                }
            }
            else
            {
                option = rewardOption;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// True only when every child of type "stage" has user data whose StageProgress has a non-zero
    /// TotalCount. Other child types are skipped, so an act with no stage children counts as
    /// complete, and an unknown act index counts as incomplete.
    /// </summary>
    private bool IsActComplete(int actIndex)
    {
        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(actIndex);

        if (actOption == null)
        {
            return false;
        }

        foreach (KeyValuePair<int, QuavaVoAPIModels.Option> levelPair in actOption.Children)
        {
            if (!levelPair.Value.Type.Equals("stage"))
            {
                continue;
            }

            QuavaVoAPIModels.UserOption userStageOption = levelPair.Value.GetSiblingValues(levelPair.Value.OptionID);
            if (userStageOption == null)
            {
                // Level has not been played.
                return false;
            }

            StageProgress stageProgress = userStageOption.DeserializeData<StageProgress>();
            if (stageProgress == null || stageProgress.TotalCount() == 0)
            {
                // Stage Progress is invalid.
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Both buy handlers send the act's option ID and the chosen currency by ref on
    /// "PurchaseDialog", and they do nothing if the shown act cannot be found.
    /// </summary>
    private void OnBuyWithIAPPressed()
    {
        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(m_ShowingActIndex);
        if (actOption != null)
        {
            PurchaseDialogListener.Currency transitionIn = PurchaseDialogListener.Currency.IAP;
            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref actOption.OptionID, ref transitionIn);
        }
    }

    private void OnBuyWithPCPressed()
    {
        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(m_ShowingActIndex);
        if (actOption != null)
        {
            PurchaseDialogListener.Currency transitionIn = PurchaseDialogListener.Currency.PC;
            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref actOption.OptionID, ref transitionIn);
        }
    }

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

    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        bool mapControlsEnabled = false;
        Messenger<bool>.BroadcastToAllListeners("MapControlsEnabled", ref mapControlsEnabled);
    }

    public override void OnDismissStart(EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);
    }

    /// <summary>
    /// Only the option ID is compared, not the response or transaction, so any result for the shown
    /// act refreshes the star rewards by running the opening path again.
    /// </summary>
    private void OnPurchaseResponse(ref int optionID, ref QuavaVoAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult transaction)
    {
        QuavaVoAPIModels.Option actOption = QuavaVoAPIUtilities.GetActOption(m_ShowingActIndex);
        if (actOption != null && optionID == actOption.OptionID)
        {
            OnBringInActDetailsPanel(ref m_ShowingActIndex);
        }       
    }
}
